using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class CitationCollection : VerticalPlatform.Core.Collections.Collection<Citation>
	{
		/// <summary>All matching rows when the collection holds one page of them.</summary>
		public int? TotalCount { get; set; }
	}
}
