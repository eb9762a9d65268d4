/*
 * The two kinds of category; CategoryParent stores the parent's kind here.
 */
namespace VerticalPlatform.Core.Data.Entities
{
	public enum CategoryType
	{
		Trunk = 1,
		ProductCategory = 2,
	}
}
