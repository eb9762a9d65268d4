/*
 * Typed list of ArticleResourceAttribute entities with no members of its own.
 */
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class ArticleResourceAttributeCollection : VerticalPlatform.Core.Collections.Collection<ArticleResourceAttribute>
	{
	}
}
