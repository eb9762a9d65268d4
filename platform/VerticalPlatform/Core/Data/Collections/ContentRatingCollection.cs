/*
 * Typed list of ContentRating items; it adds no members to Collection.
 */
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class ContentRatingCollection : VerticalPlatform.Core.Collections.Collection<ContentRating>
	{
	}
}
