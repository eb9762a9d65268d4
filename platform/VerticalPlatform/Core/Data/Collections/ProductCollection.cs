using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class ProductCollection : VerticalPlatform.Core.Collections.Collection<Product>
	{
		/// <summary>All matching rows when the collection holds one page of them.</summary>
		public int? TotalCount { get; set; }
	}
}
