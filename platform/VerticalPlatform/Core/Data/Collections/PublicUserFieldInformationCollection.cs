/*
 * Typed list of PublicUserFieldInformation items; its AddRange skips a null sequence.
 */
using VerticalPlatform.Core.Data.CompositeEntities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class PublicUserFieldInformationCollection : VerticalPlatform.Core.Collections.Collection<PublicUserFieldInformation>
	{
	}
}
