/*
 * Matrix kinds; some names share a number, so VendorMatrix equals VerticalMatrix.
 */
namespace VerticalPlatform.Core.Data.Entities
{
	public enum MatrixType
	{
		VendorMatrix = 1,
		DirectLinkToProduct = 901,
		Product = 1001,
		Service = 1002,
		Column = 2,
		VerticalMatrix = 1,
		Dynamic = 4,
		MatrixProductType = 1001,
		MatrixProductCategoryType = 1003,
	}
}
