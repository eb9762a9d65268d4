/*
 * A resource's product-matrix settings: which category and products to use, and whether catalog
 * numbers and descriptions appear.
 */
namespace VerticalPlatform.Core.Web.Dto.Articles
{
	public class HorizontalMatrixResource : Resource
	{
		public string CategoryId { get; set; }
		public string ProductIds { get; set; }
		public bool DisplayCatalogNumber { get; set; }
		public bool HideProductDescription { get; set; }
		public bool DisplayCategoryDescription { get; set; }
		/// <summary>
		/// This length is held as text, not as a number.
		/// </summary>
		public string DescriptionTruncationLength { get; set; }
	}
}
