/*
 * Typed list of ArticleCommentNode items with no members beyond Collection's.
 */
using VerticalPlatform.Core.Data.CompositeEntities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class ArticleCommentNodeCollection : VerticalPlatform.Core.Collections.Collection<ArticleCommentNode>
	{
	}
}
