using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Services.Request;

namespace VerticalPlatform.Core.Data.CompositeEntities
{
	/// <summary>A progressive filter's question: which vendors (ContentType Vendor), or which options of a search group
	/// (ContentType SearchOption, ContentId the group), still find products of the search.</summary>
	public class ProgressiveFilterInformation
	{
		public ContentType ContentType { get; set; }
		public int ContentId { get; set; }
		public CategorySearchInformation SearchInfo { get; set; }
	}
}
