namespace VerticalPlatform.Core.Data.Entities
{
	public class PrebuiltGuidedBrowse
	{
	}
}
