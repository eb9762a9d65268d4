namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A setting of a fixed URL by key (such as the "Password" that gates its page).</summary>
	public class FixedUrlSetting
	{
		public int Id { get; set; }
		public int FixedUrlId { get; set; }
		public string FixedUrlSettingKey { get; set; }
		public string FixedUrlSettingValue { get; set; }
	}
}
