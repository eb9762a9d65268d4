using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class CategoryCollection : VerticalPlatform.Core.Collections.Collection<Category>
	{
		/// <summary>All matching rows when the collection holds one page of them.</summary>
		public int? TotalCount { get; set; }
	}
}
