/*
 * Typed list of ArticleType entities; AddRange ignores a null sequence.
 */
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class ArticleTypeCollection : VerticalPlatform.Core.Collections.Collection<ArticleType>
	{
	}
}
