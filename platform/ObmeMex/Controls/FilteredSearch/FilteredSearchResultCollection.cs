/*
 * A collection type for FilteredSearchResult items that adds no members.
 */
namespace ObmeMex.Controls.FilteredSearch
{
	public class FilteredSearchResultCollection : VerticalPlatform.Core.Collections.Collection<FilteredSearchResult>
	{
	}
}
