/*
 * A typed collection of posted form field values (FieldInfo) that adds no members of its own.
 */
namespace VerticalPlatform.UI.Forms.Core
{
	public class FieldInfoCollection : VerticalPlatform.Core.Collections.Collection<FieldInfo>
	{
	}
}
