namespace VerticalPlatform.Core.Data.Entities
{
	public enum MatrixType
	{
		VendorMatrix = 1
	}
}
