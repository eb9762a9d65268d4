using VerticalPlatform.Core.Data.CompositeEntities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class ListArticleInformationCollection : VerticalPlatform.Core.Collections.Collection<ListArticleInformation>
	{
		/// <summary>All matching rows when the collection holds one page of them.</summary>
		public int? TotalCount { get; set; }
	}
}
