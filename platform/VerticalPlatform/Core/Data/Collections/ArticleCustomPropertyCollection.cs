/*
 * Typed list of ArticleCustomProperty entities; AddRange ignores a null sequence.
 */
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class ArticleCustomPropertyCollection : VerticalPlatform.Core.Collections.Collection<ArticleCustomProperty>
	{
	}
}
