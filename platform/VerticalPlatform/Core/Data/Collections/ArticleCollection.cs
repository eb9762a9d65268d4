using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class ArticleCollection : VerticalPlatform.Core.Collections.Collection<Article>
	{
	}
}
