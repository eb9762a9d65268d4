namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>Kinds of owners of contact records.</summary>
	public enum ContactEntityType
	{
		Vendor = 1,
		VendorProductDirectory = 1,
	}
}
