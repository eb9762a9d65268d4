namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A media item shown in a product's gallery.</summary>
	public class ProductMultimediaItem
	{
		public int Id { get; set; }
		public int ProductId { get; set; }
		public int MultimediaEntryId { get; set; }
		public int SortOrder { get; set; }
	}
}
