/*
 * Typed list of ProductMultimediaItem entities with no members of its own.
 */
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class ProductMultimediaItemCollection : VerticalPlatform.Core.Collections.Collection<ProductMultimediaItem>
	{
	}
}
