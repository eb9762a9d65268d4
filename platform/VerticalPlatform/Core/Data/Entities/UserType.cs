namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>The paid listings a product's or vendor's Rank stands for.</summary>
	public enum UserType
	{
		Advertiser = 3,
		CustomLogo = 4,
	}
}
