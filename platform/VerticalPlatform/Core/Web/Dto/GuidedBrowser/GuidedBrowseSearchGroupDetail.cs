/*
 * Links a search group, by id and by entity, to its guided-browse entry and a search option
 * string.
 */
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Web.Dto.GuidedBrowser
{
	public class GuidedBrowseSearchGroupDetail
	{
		public int SearchGroupId { get; set; }
		public SearchGroup SearchGroup { get; set; }
		public GuidedBrowseSearchGroup GuidedBrowseSearchGroup { get; set; }
		public string SearchOption { get; set; }
	}
}
