/*
 * Holds a browse's state as plain settable values: page index, selected browse index, begin and
 * end search options, results per page and search group id.
 */
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.CompositeEntities
{
	public class BrowseSearchOptionInformation
	{
		public int PageIndex { get; set; }
		public string SelectedBrowseIndex { get; set; }
		public SearchOption BeginSearchOption { get; set; }
		public SearchOption EndSearchOption { get; set; }
		public int ResultsPerPage { get; set; }
		public int SearchGroupId { get; set; }
	}
}
