/*
 * Typed list of ReviewType entities; AddRange ignores a null sequence.
 */
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class ReviewTypeCollection : VerticalPlatform.Core.Collections.Collection<ReviewType>
	{
	}
}
