namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>An ad format: the size of its frame.</summary>
	public class AdvertisementType
	{
		public int Id { get; set; }
		public string Name { get; set; }
		public int Width { get; set; }
		public int Height { get; set; }
	}
}
