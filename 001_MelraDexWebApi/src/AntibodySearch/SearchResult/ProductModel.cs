/*
 * Wraps one product with its vendor, article and specification collections and works out which
 * actions may be offered for it. PopulateActionParameters folds per-vendor lead flags and
 * display-status parameters from a ParameterManager into a MatrixAction. Product must be set and
 * the manager must hold rows for this product and its vendors, because its lookups search only
 * what it loaded.
 */
using System.Linq;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;

namespace MelraDex.Web.Api.AntibodySearch.SearchResult {
	public class ProductModel	{
		private ProductVendorInformationCollection productVendorInformationList = new ProductVendorInformationCollection();
		private ProductArticleInformationCollection productArticleInformationList = new ProductArticleInformationCollection();
		private SpecificationCollection specificationList = new SpecificationCollection();
		
		#region Properties

		public Product Product { get; set; }

		public ProductVendorInformationCollection ProductVendorInformationList {
			get { return this.productVendorInformationList; }
		}

		public ProductArticleInformationCollection ProductArticleInformationList {
			get { return this.productArticleInformationList; }
		}

		public SpecificationCollection SpecificationList {
			get { return this.specificationList; }
		}

		/// <summary>
		/// The first vendor entry flagged as manufacturer, or null when there is none;
		/// ManufacturerInformation runs the same search but returns the whole entry.
		/// </summary>
		public Vendor Manufacturer {
			get {
				Vendor manufacturer = null;

				var vendorInformation = this.productVendorInformationList.FirstOrDefault(v => v.ProductVendor.IsManufacturer);

				if(vendorInformation != null) {
					manufacturer = vendorInformation.Vendor;
				}

				return manufacturer;
			}
		}

		public ProductVendorInformation ManufacturerInformation {
			get { return this.productVendorInformationList.FirstOrDefault(v => v.ProductVendor.IsManufacturer); }
		}

		public bool IsAdditionalProduct { get; set; }

	    public bool IsFeaturedProduct { get; set; }

		#endregion

		#region Methods

		/// <summary>
		/// Both disable flags start true and are cleared per vendor. Any vendor whose
		/// AllActionsDisplayStatus resolves to Off clears AllActionsDisabled, and a manufacturer
		/// resolving to Off also clears AllActionsDisabledForManufacturer. Example: a manufacturer
		/// at On and a reseller at Off give AllActionsDisabled false but leave the manufacturer
		/// flag true.
		/// </summary>
		public void PopulateActionParameters(MatrixAction matrixAction, ParameterManager parameterManager) {
			matrixAction.AllActionsDisabled = true;
			matrixAction.AllActionsDisabledForManufacturer = true;
			// True only when the product's own row parses to On; there is no vendor or site
			// fallback here.
			matrixAction.AllActionsDisabledForProduct = parameterManager.GetBooleanParameterValue(ContentType.Product, this.Product.Id, ParameterType.UsAllActionsOff);

			foreach(var productVendorInformation in this.productVendorInformationList) {
				// LeadEnabled and PrimaryLeadEnabled are only ever set to true, so a true value
				// already on matrixAction persists, and one enabled vendor is enough.
				if(!matrixAction.LeadEnabled) {
					matrixAction.LeadEnabled = productVendorInformation.ProductVendor.LeadEnabled;
				}

				if(!matrixAction.PrimaryLeadEnabled && parameterManager.GetBooleanParameterValue(ContentType.Vendor, productVendorInformation.Vendor.Id, ParameterType.PrimaryLeadsText)) {
					matrixAction.PrimaryLeadEnabled = true;
				}

				if(parameterManager.GetVendorDisplayStatusParameter(productVendorInformation.Vendor.Id, ParameterType.AllActionsDisplayStatus) == DisplayStatus.Off) {
					if(matrixAction.AllActionsDisabled) {
						matrixAction.AllActionsDisabled = false;
					}

					if(productVendorInformation.ProductVendor.IsManufacturer) {
						matrixAction.AllActionsDisabledForManufacturer = false;
					}
				}
			}
		}

		#endregion
	}
}
