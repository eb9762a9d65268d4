/*
 * Carries a product matrix's counts, category wording, search text and chosen search options and
 * groups as one object for templates to read.
 */
using System.Collections.Generic;
using VerticalPlatform.Core.Data.Entities;

namespace MelraDex.Web
{
	/// <summary>Matrix figures offered to templates as "context".</summary>
	public class VerticalMatrixDetail
	{
		public int FilteredProductCount { get; set; }
		public int ReviewCount { get; set; }
		public int CurrentPageProductCount { get; set; }
		public string CategoryDescriptionSingular { get; set; }
		public string CategoryDescriptionPlural { get; set; }
		public Category Category { get; set; }
		public int VendorCount { get; set; }
		public string SearchText { get; set; }
		/// <summary>
		/// Both lists start empty and are filled in place, since they have no setter.
		/// </summary>
		public List<SearchOption> SearchOption { get; } = new List<SearchOption>();
		public List<SearchGroup> SearchGroup { get; } = new List<SearchGroup>();
	}
}
