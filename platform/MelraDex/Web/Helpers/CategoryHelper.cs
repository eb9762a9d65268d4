/*
 * Extension method telling whether a category is of the trunk type.
 */
using VerticalPlatform.Core.Data.Entities;

namespace MelraDex.Web.Helpers
{
	public static class CategoryHelper
	{
		public static bool IsTrunk(this Category category)
		{
			return category.Type == CategoryType.Trunk;
		}
	}
}
