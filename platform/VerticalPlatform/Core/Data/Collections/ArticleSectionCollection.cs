/*
 * Typed list of ArticleSection entities with no members of its own.
 */
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class ArticleSectionCollection : VerticalPlatform.Core.Collections.Collection<ArticleSection>
	{
	}
}
