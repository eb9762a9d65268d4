/*
 * Holds the filters and score weights that category product searches share; the page search adds
 * paging and sorting to it, and the featured-product search adds a minimum score.
 */
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Services.Request
{
	/// <summary>What a category product search filters and scores by.</summary>
	public abstract class CategorySearchCriteria
	{
		protected CategorySearchCriteria()
		{
			// Both collections start empty rather than null, and their setters are private, so
			// callers add items to these instances rather than replace them.
			AspectContents = new CategorySearchAspectContentCollection();
			SearchOptions = new SearchOptionCollection();
		}

		public string Index { get; set; }
		public string SearchText { get; set; }
		public int Size { get; set; }
		public double CompletenessMultiplier { get; set; }
		public double BusinessValueMultiplier { get; set; }
		public Country Country { get; set; }
		public Category Category { get; set; }
		public string FilterVendorIds { get; set; }
		public bool EnableShowInMatrixFilter { get; set; }
		public CategorySearchAspectContentCollection AspectContents { get; private set; }
		public SearchOptionCollection SearchOptions { get; private set; }
		public bool Debug { get; set; }
		public bool DisableScripts { get; set; }
		public bool RetrieveUniqueVendors { get; set; }
	}
}
