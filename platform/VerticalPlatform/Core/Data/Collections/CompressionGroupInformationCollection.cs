/*
 * Typed list of CompressionGroupInformation items; it adds nothing to the List-based Collection
 * base.
 */
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class CompressionGroupInformationCollection : VerticalPlatform.Core.Collections.Collection<CompressionGroupInformation>
	{
	}
}
