/*
 * Typed list of ContentSpecificationTypeInformation items with no members beyond Collection's.
 */
using VerticalPlatform.Core.Data.CompositeEntities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class ContentSpecificationTypeInformationCollection : VerticalPlatform.Core.Collections.Collection<ContentSpecificationTypeInformation>
	{
	}
}
