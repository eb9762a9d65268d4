/*
 * Typed list of ArticleResource entities; AddRange ignores a null sequence.
 */
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class ArticleResourceCollection : VerticalPlatform.Core.Collections.Collection<ArticleResource>
	{
	}
}
