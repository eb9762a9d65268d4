using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	/// <summary>A page of exhibitions; TotalCount is the count of all of them.</summary>
	public class ExhibitionCollection : VerticalPlatform.Core.Collections.Collection<Exhibition>
	{
		public int? TotalCount { get; set; }
	}
}
