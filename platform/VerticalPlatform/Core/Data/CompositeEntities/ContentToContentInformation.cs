using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.CompositeEntities
{
	/// <summary>A content link with the associated product or vendor it points to (the other one null).</summary>
	public class ContentToContentInformation
	{
		public ContentToContent ContentToContent { get; set; }
		public Product Product { get; set; }
		public Vendor Vendor { get; set; }
	}
}
