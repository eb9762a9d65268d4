/*
 * A sort direction, stored as a number: ascending 1, descending 2.
 */
namespace VerticalPlatform.Core.Data.Entities
{
	public enum SortOrder
	{
		Ascending = 1,
		Descending = 2,
	}
}
