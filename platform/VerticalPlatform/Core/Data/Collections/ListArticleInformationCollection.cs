using VerticalPlatform.Core.Data.CompositeEntities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class ListArticleInformationCollection : VerticalPlatform.Core.Collections.Collection<ListArticleInformation>
	{
	}
}
