/*
 * Mutable action flags and a website URL for one product; ProductModel.PopulateActionParameters
 * fills the flags.
 */
namespace MelraDex.Web.Api.AntibodySearch.SearchResult {
	public class MatrixAction {
		#region Properties

		public bool LeadEnabled { get; set; }

		public bool PrimaryLeadEnabled { get; set; }

		public bool AllActionsDisabled { get; set; }

		public bool AllActionsDisabledForProduct { get; set; }

		public bool AllActionsDisabledForManufacturer { get; set; }

		public string ProductWebsiteUrl { get; set; }
		
		#endregion
	}
}
