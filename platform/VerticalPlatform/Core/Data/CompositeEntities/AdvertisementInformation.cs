using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.CompositeEntities
{
	/// <summary>An advertisement with the URL its frame shows.</summary>
	public class AdvertisementInformation
	{
		public int AdvertisementId { get; set; }
		public Url AdUrl { get; set; }
	}
}
