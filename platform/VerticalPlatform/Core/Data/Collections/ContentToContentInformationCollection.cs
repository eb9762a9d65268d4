/*
 * Typed list of ContentToContentInformation items; its AddRange skips a null sequence.
 */
using VerticalPlatform.Core.Data.CompositeEntities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class ContentToContentInformationCollection : VerticalPlatform.Core.Collections.Collection<ContentToContentInformation>
	{
	}
}
