/*
 * Adds nothing to RenderingParameters, so it carries only the current site id.
 */
namespace VerticalPlatform.Core.Web.UI.Articles.Parameters
{
	public class MetadataRenderingParameters : RenderingParameters
	{
	}
}
