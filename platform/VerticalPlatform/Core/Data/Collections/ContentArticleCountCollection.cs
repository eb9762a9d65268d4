/*
 * Typed list of ContentArticleCount items with no members beyond Collection's.
 */
using VerticalPlatform.Core.Data.CompositeEntities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class ContentArticleCountCollection : VerticalPlatform.Core.Collections.Collection<ContentArticleCount>
	{
	}
}
