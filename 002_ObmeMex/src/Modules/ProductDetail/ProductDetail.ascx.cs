/*
 * Renders a product detail page from the query string. It reads the product id, the category id
 * and an optional navigated category id, fills a shared parameter set from site, category and
 * product settings, and then builds the specification table row by row. Each striped row flips the
 * shared _isAlternate flag, so the order of the rendering calls decides the striping.
 * ShowProductDetail has to run before SetWebAnalyticsData, because it sets _manufacturer, which
 * the analytics code reads. The breadcrumb, analytics and metadata members hand out values built
 * from the fields that OnLoad sets.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

using Address = VerticalPlatform.Core.Data.Entities.Address;
using Category = VerticalPlatform.Core.Data.Entities.Category;
using Country = VerticalPlatform.Core.Data.Entities.Country;
using Product = VerticalPlatform.Core.Data.Entities.Product;
using Vendor = VerticalPlatform.Core.Data.Entities.Vendor;
using Url = VerticalPlatform.Core.Data.Entities.Url;
using ContactInformation = VerticalPlatform.Core.Data.CompositeEntities.ContactInformation;
using ProductVendorInformation = VerticalPlatform.Core.Data.CompositeEntities.ProductVendorInformation;
using ProductVendorPriceInformation = VerticalPlatform.Core.Data.CompositeEntities.ProductVendorPriceInformation;
using ProductVendorInformationCollection = VerticalPlatform.Core.Data.Collections.ProductVendorInformationCollection;
using SearchOptionCollection = VerticalPlatform.Core.Data.Collections.SearchOptionCollection;
using SearchOption = VerticalPlatform.Core.Data.Entities.SearchOption;
using SpecificationInformation = VerticalPlatform.Core.Data.CompositeEntities.SpecificationInformation;
using SpecificationInformationCollection = VerticalPlatform.Core.Data.Collections.SpecificationInformationCollection;
using DisplayStatus = VerticalPlatform.Core.Data.Entities.DisplayStatus;
using CategoryParameter = VerticalPlatform.Core.Data.Entities.Parameters.CategoryParameter;
using ParameterType = VerticalPlatform.Core.Data.Entities.ParameterType;
using NavigationLink = MelraDex.Web.NavigationLink;

using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Entities.Parameters;
using VerticalPlatform.Core.Helpers;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Web.Providers;
using MelraDex.Web;
using MelraDex.Web.Helpers;
using MelraDex.Web.Providers;
using MelraDex.Web.UI;
using ObmeMex.BreadCrumb;
using ObmeMex.Controls;
using ObmeMex.Modules.Articles;

namespace ObmeMex.Modules.ProductDetail
{
	public class ProductDetail : ModuleBase, IBreadcrumbProvider, IWebAnalyticsProvider, IContentMetadataProvider
	{
		#region Members

		private ProductService _productService = ServiceFactory.CreateService<ProductService>();
		private CategoryService _categoryService = ServiceFactory.CreateService<CategoryService>();
		private UrlService _urlService = ServiceFactory.CreateService<UrlService>();
		private SiteService _siteService = ServiceFactory.CreateService<SiteService>();
		private ContentService _contentService = ServiceFactory.CreateService<ContentService>();
		private PageService _pageService = ServiceFactory.CreateService<PageService>();
		private FixedUrlService _fixedUrlService = ServiceFactory.CreateService<FixedUrlService>();
		/// <summary>
		/// Holds the site, category and product parameters set in OnLoad, plus a vendor's
		/// parameters once RenderPriceInformation adds them; the rendering methods read lead form
		/// button texts, display statuses and link settings from it.
		/// </summary>
		private VerticalPlatform.Core.Data.CompositeEntities.Parameters _parameters = new VerticalPlatform.Core.Data.CompositeEntities.Parameters();

		private Category _category;
		private Product _product;
		/// <summary>
		/// Set in ShowProductDetail from the product's vendor information; GetParentVendor, the
		/// analytics code and the website lead link all read it afterwards.
		/// </summary>
		private Vendor _manufacturer;
		private Vendor _parentVendor;
		/// <summary>
		/// Caches the generated lead form link HTML, so the top link, the price row and the bottom
		/// row all show the same markup.
		/// </summary>
		private string _requestInfoHtml;
		/// <summary>
		/// Decides whether the next striped row gets the alternatingRow class; each striped render
		/// method flips it after adding its row.
		/// </summary>
		private bool _isAlternate;
		/// <summary>
		/// Raw comma-separated value of the soids query parameter, or null when that parameter is
		/// missing or empty.
		/// </summary>
		private string _matrixSearchOptions;
		/// <summary>
		/// Keeps its default value until RenderPriceInformation reads a vendor-level display
		/// status; the request info rows depend on it becoming Display.
		/// </summary>
		private DisplayStatus _requestInfoButtonDisplayStatus;
		private WebAnalytics _webAnalytics = new WebAnalytics();
		/// <summary>
		/// Category from the ncatid query parameter; it stays null when that parameter is missing
		/// or not an integer, and then specification settings come from _category.
		/// </summary>
		private Category _navigatedCategory;
		private Breadcrumb _breadCrumb = new Breadcrumb();

		protected HtmlGenericControl spanProductDetailHeaderImage;
		protected System.Web.UI.WebControls.Image imgProduct;
		protected Literal ltlRating;
		protected HyperLink lnkCompanyProductPage;
		protected HtmlGenericControl requestInfoTop;
		protected HtmlGenericControl relatedContent;
		protected Literal ltlRelatedContent;
		protected Table tblSpecification;
		protected Tags tagProduct;
		protected ContentArticleList productArticleList;
		#endregion


		/// <summary>
		/// get value to check whether featured item is rendered outside featured block 
		/// (if featured item from the site is being rendered as normal profile (with key used for featured block)
		/// value set as 'true' makes sure that rank is not reset due to featured item common logic executed on page load for featured profile.
		/// </summary>
		private bool FeaturedItemRenderedOutsideFeaturedBlock
		{
			// Any non-empty firofb value counts, so "0" or "false" also give true; only a missing
			// or empty parameter gives false.
			get
			{
				bool flag = false;
				if (!string.IsNullOrEmpty(Request.QueryString["firofb"]))
				{
					flag = true;
				}
				return flag;
			}
		}
		/// <summary>
		/// Returns an empty string when no country is found for the id, so the address block writes
		/// an empty line instead of failing.
		/// </summary>
		private static string GetCountryName(int countryId)
		{
			Country countryObj = ServiceFactory.CreateService<LocationService>().GetCountry(countryId);
			if (countryObj != null)
			{
				return countryObj.Name;
			}

			return string.Empty;
		}
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// Must run first, because the parameter calls and every render step below use the
			// _product and _category ids it loads.
			SetQueryStringData();
			_siteService.SetSiteParameters(_parameters, SiteContext.Current.Site.Id);
			_productService.SetCategoryParameters(_parameters, _category.Id);
			_productService.SetProductParameters(_parameters, _product.Id);

			// Sets _manufacturer and _requestInfoButtonDisplayStatus, which SetWebAnalyticsData
			// and the request info rows read later.
			ShowProductDetail();
			SetPageTitle();
			SetWebAnalyticsData();

			SetTagModuleProperties();
			SetArticleListModuleProperties();
			AddPageViewEntry(_product.Id);
			UpdateDependentModules();
		}

		/// <summary>
		/// Loads the page state from the query string: pid and catid are required integers, and a
		/// missing or non-integer value throws ModuleException. A disabled product throws an HTTP
		/// 404. An ncatid that is missing or not an integer leaves _navigatedCategory null instead
		/// of failing.
		/// </summary>
		private void SetQueryStringData()
		{
			int productId;
			string productIdText = Request.QueryString["pid"];
			if (!string.IsNullOrEmpty(productIdText))
			{
				if (!Int32.TryParse(productIdText, out productId))
				{
					throw new ModuleException(string.Concat("Invalid product id"));
				}
			}
			else
			{
				throw new ModuleException(string.Concat("Product id not specified"));
			}

			int categoryId;
			string categoryIdText = Request.QueryString["catid"];
			if (!string.IsNullOrEmpty(categoryIdText))
			{
				if (!Int32.TryParse(categoryIdText, out categoryId))
				{
					throw new ModuleException(string.Concat("Invalid category id"));
				}
			}
			else
			{
				throw new ModuleException(string.Concat("category id not specified"));
			}

			int navigatedCategoryId;
			string navigatedCategoryIdText = Request.QueryString["ncatid"];
			if (!string.IsNullOrEmpty(navigatedCategoryIdText))
			{
				if (Int32.TryParse(navigatedCategoryIdText, out navigatedCategoryId))
				{
					// GetById may also give null for an unknown id; later code treats that like a
					// missing ncatid.
					_navigatedCategory = _categoryService.GetById(navigatedCategoryId);
				}
				else
				{
					_navigatedCategory = null;
				}
			}
			else
			{
				_navigatedCategory = null;
			}

			_product = _productService.GetProduct(productId);
			if (_product == null)
			{
				throw new ModuleException(string.Concat("Invalid product"));
			}

			if (!_product.Enabled)
			{
				throw new HttpException(404, "Page not found", 404);
			}

			_category = _categoryService.GetById(categoryId);
			if (_category == null)
			{
				throw new ModuleException(string.Concat("Invalid category"));
			}

			// The value is stored as given; SetWebAnalyticsData later turns its commas into
			// colons.
			if (!string.IsNullOrEmpty(Request.QueryString["soids"]))
			{
				_matrixSearchOptions = Request.QueryString["soids"];
			}
		}
		private void SetPageTitle()
		{
			if (_product != null && _category != null)
			{
				// Title gets the detail header text, while the page title gets the SEO tag text;
				// both are built from the product and category pair.
				Title = _productService.GetProductDetailHeaderContent(_product.Id, _category.Id);
				SiteContext.Current.CurrentPage.Title = _productService.GetProductSeoTagContent(_product.Id, _category.Id);
			}
		}
		/// <summary>
		/// Fills the analytics object that GetWebAnalytics returns. It reads _manufacturer, so it
		/// needs ShowProductDetail to have run.
		/// </summary>
		private void SetWebAnalyticsData()
		{
			// Ranks 3 and 4 are lowered to 2 only when firofb is present. This changes the loaded
			// product object itself, so any later code on this request sees rank 2.
			if (_product.Rank == 3 || _product.Rank == 4)
			{               
				if (this.FeaturedItemRenderedOutsideFeaturedBlock)
				{
					_product.Rank = 2;
				}
			}

			//Record SearchOptions
			Dictionary<int, SearchOptionCollection> processingOptionCollection = _productService.GetSearchOptionsByProductIdList(_product.Id.ToString());
			//Record Category
			_webAnalytics.CategoryId = _category.Id.ToString(CultureInfo.InvariantCulture);
			_webAnalytics.CategoryName = WebAnalytics.FormatWebAnalyticsVariable(_category.Name);
			//Record Product
			_webAnalytics.ProductId = _product.Id.ToString(CultureInfo.InvariantCulture);
			this._webAnalytics.Products.Add(this._product);
			this._webAnalytics.ProductName = WebAnalytics.FormatWebAnalyticsVariable(_product.Name);
			//Record Vendor
			_webAnalytics.VendorId = _manufacturer.Id.ToString(CultureInfo.InvariantCulture);
			this._webAnalytics.Vendors.Add(this._product.Id, this._manufacturer);
			this._webAnalytics.VendorName = WebAnalytics.FormatWebAnalyticsVariable(_manufacturer.Name);
			if (!string.IsNullOrEmpty(_matrixSearchOptions))
			{
				// For example, soids "12,15" is recorded as "12:15".
				_webAnalytics.SearchOptionIds = _matrixSearchOptions.Replace(",", ":");
			}
			// The dictionary is keyed by product id and may have no entry for products without
			// search options; in that case ProductSearchOptionIds is left unset.
			if (processingOptionCollection.ContainsKey(_product.Id))
			{
				_webAnalytics.ProductSearchOptionIds = StringHelper.GetSeparatedString(processingOptionCollection[_product.Id], option => option.Id, ":");
			}
			if (Request.UrlReferrer != null && !string.IsNullOrEmpty(Request.UrlReferrer.AbsolutePath))
			{
				// A referrer at the site root maps to the Home page. Any other path is looked up
				// as a fixed URL, and when nothing matches, PreviousPage is left unset.
				if (Request.UrlReferrer.AbsolutePath == "/")
				{
					_webAnalytics.PreviousPage = _siteService.GetPage(SiteContext.Current.Site.Id, "Home");
				}
				else
				{
					FixedUrl fixedUrl = _fixedUrlService.GetFixedUrl(Request.UrlReferrer.AbsolutePath);
					if (fixedUrl != null)
					{
						_webAnalytics.PreviousPage = _pageService.GetPage(fixedUrl.PageId);
					}
				}
			}
		}


		private void SetTagModuleProperties()
		{
			tagProduct.TagContentId = _product.Id;
			tagProduct.TagContentType = ContentType.Product;
		}

        private void SetArticleListModuleProperties()
        {
            productArticleList.ContentType = ContentType.Product;
            productArticleList.ContentId = _product.Id;

        }

		/// <summary>
		/// When the product is flagged as having an image but no path comes back, only the image is
		/// hidden and its header span stays visible; when it has no image at all, both are hidden.
		/// </summary>
		private void DisplayProductImage()
		{
			if (_product.HasImage)
			{
				string productImagePath = ServiceFactory.CreateService<MediaService>().GetContentImage(SiteContext.Current.Site, ContentType.Product, _product.Id);
				if (string.IsNullOrEmpty(productImagePath))
				{
					imgProduct.Visible = false;
					return;
				}
				imgProduct.ImageUrl = productImagePath;
				imgProduct.AlternateText = _product.Name;
				imgProduct.ToolTip = _product.Name;
			}
			else
			{
				imgProduct.Visible = false;
				spanProductDetailHeaderImage.Visible = false;
			}
		}
		/// <summary>
		/// Builds the specification table in a fixed order: related content, the general header,
		/// the top lead link, Item, White Papers, Company, Catalog Number, Price, the enabled
		/// specifications, an optional company page link, the description section, the bottom lead
		/// link, and one contact block for each enabled vendor.
		/// </summary>
		private void ShowProductDetail()
		{
			ProductVendorInformationCollection productVendorInformation = _productService.GetProductVendorInformationByProductId(_product.Id);
			_manufacturer = productVendorInformation.GetManufacturer();
			// Needs _manufacturer from the line above; it fills _parentVendor, which the Company
			// row shows in place of the manufacturer itself.
			this.GetParentVendor();
			SpecificationInformationCollection specifications = _productService.GetSpecificationInformation(ContentType.Product, _product.Id);

			if (_product != null)
			{
				DisplayProductImage();
				RenderRelatedContentList(_product);
				RenderSectionHeader("General Product Information");
				// This adds the top link before the display status is known; if the status is not
				// Display afterwards, the whole requestInfoTop container is hidden further down.
				this.requestInfoTop.Controls.Add(new LiteralControl(GetPrimaryLeadFormLinkHtml(_product.Id, _category.Id)));

				RenderSpecificationRow("Item", _product.Name, string.Empty);
				this.RenderDocumentList(this._product);
				RenderManufacturerRow(_parentVendor);

				RenderSpecificationRow("Catalog Number", _product.CatalogNumber, string.Empty);

				//Rendering product price information
				RenderPriceInformation(_product.Id, _category.Id, productVendorInformation);

				SpecificationInformation descriptionSpecification = null;
				// Text shown in place of empty specification values, read from the category or
				// site parameters.
				string blankSpecificationText = _parameters.GetParameterValue(SiteContext.Current.Site.Id, _category.Id, ParameterType.CategoryProductSpecificationTypeBlankText);
				foreach (SpecificationInformation specificationInformation in specifications)
				{
					if (specificationInformation.SpecificationType.Enabled && specificationInformation.Specification.Enabled)
					{
						int tempCatId;

						// Category-level display settings come from the category the visitor
						// navigated through when there is one, and from the page category
						// otherwise.
						if (_navigatedCategory != null)
						{
							tempCatId = _navigatedCategory.Id;
						}
						else
						{
							tempCatId = _category.Id;
						}
						specificationInformation.CategorySpecificationType = _categoryService.GetCategoryProductSpecificationTypeByCategoryIdSpecTypeId(tempCatId, specificationInformation.SpecificationType.Id);
						// A description specification is held back and drawn as its own section
						// after the other rows; when there are several, only the last one in the
						// loop is kept.
						if (specificationInformation.SpecificationType.IsDescription)
						{
							//Handling description column; to be rendered at the end
							descriptionSpecification = specificationInformation;
						}
						else
						{
							// The category display name is used when the category setting is
							// enabled and has a name. The generic specification type name is used
							// when there is no category setting, or when it is enabled but has no
							// name. A disabled category setting leaves the specification out.
							if (specificationInformation.CategorySpecificationType != null && specificationInformation.CategorySpecificationType.Enabled && !string.IsNullOrEmpty(specificationInformation.CategorySpecificationType.DisplayName))
							{
								RenderSpecificationRow(specificationInformation.CategorySpecificationType.DisplayName, specificationInformation.Specification.SpecificationValue, blankSpecificationText);
							}
							else if ((specificationInformation.CategorySpecificationType == null || specificationInformation.CategorySpecificationType.Enabled))
							{
								RenderSpecificationRow(specificationInformation.SpecificationType.SpecType, specificationInformation.Specification.SpecificationValue, blankSpecificationText);
							}
						}
					}
				}
				// The setting is compared as the exact text "True", so "true" in any other casing
				// leaves the link off.
				if (GetSetting("ProductDetailEnableCompanyProductPageLinks", "False") == "True")
				{
					Url url = _productService.GetProductUrl(_product.Id, SiteContext.Current.CurrentUser.Location);
					if (url != null)
					{
						// The link goes through an internal redirect URL built from the URL id and
						// the manufacturer id; the URL text itself is only shown in the tooltip.
						string redirectionUrl = UrlBuilder.GetExternalUrl(url.Id, _manufacturer.Id);
						RenderCompanyProductPage(redirectionUrl, url.UrlText);
					}
				}

				// Restarts the striping so the description section starts unstriped, whatever the
				// number of rows above it.
				_isAlternate = false;
				if (descriptionSpecification != null)
				{
					string descriptionHeaderDisplayName = "Description";
					if (descriptionSpecification.CategorySpecificationType != null && !string.IsNullOrEmpty(descriptionSpecification.CategorySpecificationType.DisplayName))
					{
						descriptionHeaderDisplayName = descriptionSpecification.CategorySpecificationType.DisplayName;
					}

					RenderSectionHeader(descriptionHeaderDisplayName);
					TableRow descriptionRow = new TableRow();
					descriptionRow.CssClass = "productDetailSpecRow";
					TableCell descriptionCell = new TableCell();
					// The description fills both columns and has no header cell; its value is set
					// as raw cell text.
					descriptionCell.ColumnSpan = 2;
					descriptionCell.Text = descriptionSpecification.Specification.SpecificationValue;
					descriptionRow.Cells.Add(descriptionCell);
					tblSpecification.Rows.Add(descriptionRow);

					_isAlternate = !_isAlternate;
				}
				// Check the setting for show primary request information
				if (this._requestInfoButtonDisplayStatus == DisplayStatus.Display)
				{
					RenderRequestInformationBottom(_product.Id, _category.Id);
				}
				else
				{
					this.requestInfoTop.Visible = false;
				}

				//Rendering contact information
				_isAlternate = false;
				foreach (ProductVendorInformation pv in productVendorInformation)
				{
					// A vendor's contact block is shown only when both the product-vendor link and
					// the vendor itself are enabled.
					if (pv.ProductVendor.Enabled && pv.Vendor.Enabled)
					{
						RenderContactInformation(pv.Vendor);
					}
				}
			}
		}
		/// <summary>
		/// Get Vendor Data
		/// </summary>
		private void GetParentVendor()
		{
			if (!_manufacturer.ParentVendorId.HasValue)
			{
				_parentVendor = _manufacturer;
			}
			else
			{
				_parentVendor = _productService.GetVendor(_manufacturer.ParentVendorId.Value);
			}
		}
		/// <summary>
		/// Renders the manufacturer name and price together with the request
		/// information link in the price row.
		/// </summary>
		private void RenderPriceInformation(int productId, int categoryId, ProductVendorInformationCollection vendors)
		{
			StringBuilder pricingLinkText = new StringBuilder();

			//render vendor's data
			ProductVendorInformation manufacturer2 = vendors.FirstOrDefault(v => v.ProductVendor.IsManufacturer);
			if (manufacturer2 != null && manufacturer2.PriceInformations.Count > 0)
			{
				// Formats the price as currency in the current culture; for example, 12.5 under
				// en-US gives "$12.50", and the cell text becomes "Name - $12.50<br />".
				string priceText = string.Format(CultureInfo.CurrentCulture, "{0:C}", manufacturer2.PriceInformations[0].Price.Price);
				pricingLinkText.Append(string.Format(CultureInfo.CurrentCulture, "{0} - {1}<br />", manufacturer2.Vendor.Name, priceText));
				// Vendor parameters have to be added to _parameters before the vendor-level
				// display status below can be read.
				this._productService.SetVendorParameters(_parameters, manufacturer2.Vendor.Id);
				if (_requestInfoButtonDisplayStatus != DisplayStatus.Display)
				{
					_requestInfoButtonDisplayStatus = this._parameters.GetDisplayStatusAtVendorLevel(productId, manufacturer2.Vendor.Id, ParameterType.ProductVendorDisplayRequestInformation);
				}
			}

			// The lead link is added to the price cell only when the status is Display. With no
			// manufacturer price, the row still appears and can be empty.
			if (_requestInfoButtonDisplayStatus == DisplayStatus.Display)
			{
				pricingLinkText.Append(GetPrimaryLeadFormLinkHtml(productId, categoryId));
			}

			TableRow priceRow = new TableRow();
			if (_isAlternate)
			{
				priceRow.CssClass = "productDetailSpecRow alternatingRow";
			}
			else
			{
				priceRow.CssClass = "productDetailSpecRow";
			}
			_isAlternate = !_isAlternate;

			TableHeaderCell priceHeaderCell = new TableHeaderCell();
			priceHeaderCell.Text = "Price";
			TableCell priceCell = new TableCell();
			priceCell.Controls.Add(new LiteralControl(pricingLinkText.ToString()));
			priceRow.Cells.Add(priceHeaderCell);
			priceRow.Cells.Add(priceCell);
			tblSpecification.Rows.Add(priceRow);
		}

		/// <summary>
		/// Generates the href value to an external or internal Request Information page
		/// </summary>
		private string GetPrimaryLeadFormLinkHtml(int productId, int categoryId)
		{
			if (string.IsNullOrEmpty(this._requestInfoHtml))
			{
				bool useWebsiteUrl = false;

				// check the category level setting to see if the primary lead form should redirect to the vendor's website
				CategoryParameter categoryParamUseUrlForEmailClick = this._categoryService.GetCategoryParameter(categoryId, ParameterType.CategoryUseWebsiteUrlForEmailClickThrough);
				if (categoryParamUseUrlForEmailClick != null && !string.IsNullOrEmpty(categoryParamUseUrlForEmailClick.ParameterValue))
				{
					// Convert.ToBoolean accepts only "true" or "false" in any casing; any other
					// non-empty text throws FormatException.
					useWebsiteUrl = Convert.ToBoolean(categoryParamUseUrlForEmailClick.ParameterValue, CultureInfo.InvariantCulture);
				}

				string navUrl = string.Empty;
				string buttonText = string.Empty;
				string cssClass = string.Empty;
				if (useWebsiteUrl)
				{
					// get the vendor's website url
					navUrl = this._urlService.GetProductWebsiteUrl(this._product.Id, this._manufacturer.Id, SiteContext.Current.CurrentUser.Location);
					string parameterValue = this._parameters.GetParameterValueAtSiteLevel(SiteContext.Current.Site.Id, ParameterType.SiteLeadClickThroughButtonText);
					// "Request Info" is the fallback when the site has no click-through button
					// text configured.
					if (string.IsNullOrEmpty(parameterValue))
					{
						buttonText = "Request Info";
					}
					else
					{
						buttonText = parameterValue;
					}
					cssClass = "leadClickThrough";
				}

				//directs user to either internal primary lead form page if we can't get a valid website url
				if (!useWebsiteUrl || string.IsNullOrEmpty(navUrl))
				{
					navUrl = UrlBuilder.GetLeadFormUrl(SiteContext.Current.Site.Id, "PrimaryLeadForm", productId.ToString(CultureInfo.InvariantCulture), categoryId, null, string.Empty);
					// This uses _category instead of the categoryId argument; the two are the same
					// for every call in this control.
					string parameterValue = this._parameters.GetParameterValue(SiteContext.Current.Site.Id, _category.Id, ParameterType.CategoryLeadDefaultFormButtonText);
					if (string.IsNullOrEmpty(parameterValue))
					{
						// "Get Quote" is the fallback when the category has no default button
						// text.
						buttonText = "Get Quote";
					}
					else
					{
						buttonText = parameterValue;
					}
					cssClass = "requestInfo primary";
				}

				// Wraps the link in a span with the same CSS class as the anchor, so the button
				// text doubles as the title.
				StringBuilder sb = new StringBuilder();
				sb.Append(string.Concat("<span class=\"", cssClass, "\">"));
				sb.Append(string.Concat("<a title=\"", buttonText, "\" href=\"", navUrl, "\" class=\"", cssClass, "\">"));
				sb.Append(buttonText);
				sb.Append("</a>");
				sb.Append("</span>");
				this._requestInfoHtml = sb.ToString();
			}
			return this._requestInfoHtml;
		}

		/// <summary>
		/// Adds a full-width row with the cached lead link; it takes part in the striping like the
		/// specification rows.
		/// </summary>
		private void RenderRequestInformationBottom(int productId, int categoryId)
		{
			TableRow requestInfoRow = new TableRow();
			if (_isAlternate)
			{
				requestInfoRow.CssClass = "productDetailSpecRow alternatingRow";
			}
			else
			{
				requestInfoRow.CssClass = "productDetailSpecRow";
			}
			_isAlternate = !_isAlternate;

			TableCell requestInfoCell = new TableCell();
			requestInfoCell.ColumnSpan = 2;
			requestInfoCell.Controls.Add(
						 new LiteralControl(
							 GetPrimaryLeadFormLinkHtml(productId, categoryId)
							 )

						 );

			requestInfoRow.Cells.Add(requestInfoCell);
			tblSpecification.Rows.Add(requestInfoRow);
		}

		private void RenderContactInformation(Vendor vendor)
		{
			// The contact HTML is written into a string writer and then placed into a single
			// full-width row as raw cell text.
			ContactInformation contactInformation = ServiceFactory.CreateService<ContactService>().GetContactInformation(ContactEntityType.Vendor, vendor.Id);
			StringWriter contactInformationHtml = new StringWriter(CultureInfo.CurrentCulture);
			HtmlTextWriter writer = new HtmlTextWriter(contactInformationHtml);

			// The section header and the contact paragraph, phones included, are written only when
			// the vendor has at least one address.
			if (contactInformation != null && contactInformation.Addresses.Count > 0)
			{
				RenderSectionHeader(string.Format(CultureInfo.CurrentCulture, "{0} Contact Information", vendor.Name));

				// write the html string
				writer.WriteBeginTag("p");
				writer.WriteAttribute("class", "contactInfo");
				writer.Write(HtmlTextWriter.TagRightChar);

				foreach (AddressInformation addressInformation in contactInformation.Addresses)
				{
					Address address = addressInformation.Address;

					if (!string.IsNullOrEmpty(address.Address1))
					{
						writer.WriteEncodedText(address.Address1);
						writer.WriteBreak();
					}

					if (!string.IsNullOrEmpty(address.Address2))
					{
						writer.WriteEncodedText(address.Address2);
						writer.WriteBreak();
					}

					// For example, City "Austin", State "TX" and PostalCode "78701" give "Austin,
					// TX 78701". A null postal code writes an empty string, so the line still ends
					// with a break.
					if (!string.IsNullOrEmpty(address.City) || !string.IsNullOrEmpty(address.State) || !string.IsNullOrEmpty(address.PostalCode))
					{
						//output city, state and postal code separated by ", " and " "
						if (!string.IsNullOrEmpty(address.City))
						{
							writer.WriteEncodedText(address.City);
							writer.WriteEncodedText(", ");
						}
						if (!string.IsNullOrEmpty(address.State))
						{
							writer.WriteEncodedText(address.State);
							writer.WriteEncodedText(" ");
						}
						writer.WriteEncodedText(address.PostalCode ?? string.Empty);
						writer.WriteBreak();
					}

					//Render country based on country id
					if (address.Country != 0)
					{
						writer.WriteEncodedText(GetCountryName(address.Country));
						writer.WriteBreak();
					}
				}

				foreach (PhoneInformation phoneInformation in contactInformation.Phones)
				{
					// Only entries whose contact type is Phone are written; other contact types in
					// Phones are skipped.
					if (phoneInformation.Phone.ContactType == ContactType.Phone)
					{
						writer.WriteEncodedText(phoneInformation.Phone.Number);
						writer.WriteBreak();
					}
				}

				writer.WriteEndTag("p");
			}
			//Add Image into table; but render it after contact info
			if (vendor.HasImage)
			{
				string vendorImagePath = ServiceFactory.CreateService<MediaService>().GetContentImage(SiteContext.Current.Site, ContentType.Vendor, vendor.Id);
				if (!string.IsNullOrEmpty(vendorImagePath))
				{
					writer.WriteBeginTag("img");
					writer.WriteAttribute("class", "vendorImage");
					writer.WriteAttribute("src", vendorImagePath);
					writer.WriteAttribute("alt", vendor.Name);
					writer.WriteAttribute("title", vendor.Name);
					writer.Write(HtmlTextWriter.TagRightChar);
					writer.WriteEndTag("img");
				}
			}
			// write contact information row
			TableRow vendorRow = new TableRow();
			// Contact rows always use the plain row class and do not flip _isAlternate.
			vendorRow.CssClass = "productDetailSpecRow";

			TableCell vendorCell = new TableCell();
			vendorCell.ColumnSpan = 2;
			// The text is read before the writers are disposed, so disposing them afterwards does
			// not affect the cell.
			vendorCell.Text = contactInformationHtml.ToString();

			vendorRow.Cells.Add(vendorCell);
			contactInformationHtml.Dispose();
			writer.Dispose();
			tblSpecification.Rows.Add(vendorRow);
		}
		/// <summary>
		/// Adds one striped two-cell row. A null or empty value shows blankSpecificationText; for
		/// example, an empty "Weight" value with a blank text of "N/A" renders as "Weight | N/A".
		/// </summary>
		private void RenderSpecificationRow(string title, string value, string blankSpecificationText)
		{
			TableRow row = new TableRow();
			if (_isAlternate)
			{
				row.CssClass = "productDetailSpecRow alternatingRow";
			}
			else
			{
				row.CssClass = "productDetailSpecRow";
			}

			_isAlternate = !_isAlternate;

			TableHeaderCell category = new TableHeaderCell();
			category.Text = title;

			TableCell specification = new TableCell();
			if (string.IsNullOrEmpty(value))
			{
				specification.Text = blankSpecificationText;
			}
			else
			{
				specification.Text = value;
			}

			row.Cells.Add(category);
			row.Cells.Add(specification);
			tblSpecification.Rows.Add(row);
		}
		/// <summary>
		/// A disabled vendor adds no row and leaves _isAlternate unchanged, so the striping of the
		/// rows below does not shift.
		/// </summary>
		private void RenderManufacturerRow(Vendor manufacturer)
		{
			if (manufacturer.Enabled)
			{
				TableRow row = new TableRow();
				if (_isAlternate)
				{
					row.CssClass = "productDetailSpecRow alternatingRow";
				}
				else
				{
					row.CssClass = "productDetailSpecRow";
				}
				_isAlternate = !_isAlternate;

				TableHeaderCell category = new TableHeaderCell();
				category.Text = "Company";

				TableCell specification = new TableCell();
				DisplayStatus vendorLinking = _parameters.GetDisplayStatusAtCategoryLevel(_category.Id, ParameterType.CategoryProductDetailPageVendorLinking);
				// Comparing the two ToString results gives the same outcome as comparing the enum
				// values directly.
				if (DisplayStatus.Display.ToString() == vendorLinking.ToString())
				{
					HyperLink vendorHyperLink = new HyperLink();
					vendorHyperLink.Text = manufacturer.Name;
					// The vendor link points to the vendor detail page in the context of the page
					// category.
					vendorHyperLink.NavigateUrl = UrlBuilder.GetVendorDetailPageUrl(manufacturer.Id, _category.Id);
					vendorHyperLink.ToolTip = manufacturer.Name;
					specification.Controls.Add(vendorHyperLink);
				}
				else
				{
					specification.Controls.Add(new LiteralControl(manufacturer.Name));
				}

				row.Cells.Add(category);
				row.Cells.Add(specification);
				tblSpecification.Rows.Add(row);
			}
		}
		/// <summary>
		/// Header rows span both columns and do not flip _isAlternate, so striping continues across
		/// sections.
		/// </summary>
		private void RenderSectionHeader(string headerText)
		{
			TableRow sectionTableRow = new TableRow();
			sectionTableRow.CssClass = "productDetailSectionHeader";
			TableHeaderCell p = new TableHeaderCell();
			p.ColumnSpan = 2;
			p.Text = headerText;
			sectionTableRow.Cells.Add(p);
			tblSpecification.Rows.Add(sectionTableRow);
		}
		/// <summary>
		/// Moves the lnkCompanyProductPage control declared in the markup into the new table cell
		/// and fills in its text, URL and tooltip.
		/// </summary>
		private void RenderCompanyProductPage(string redirectionUrl, string externalUrl)
		{
			TableRow row = new TableRow();
			if (_isAlternate)
			{
				row.CssClass = "productDetailSpecRow alternatingRow";
			}
			else
			{
				row.CssClass = "productDetailSpecRow";
			}
			_isAlternate = !_isAlternate;

			TableHeaderCell category = new TableHeaderCell();
			category.Text = "More Information";
			TableCell specification = new TableCell();
			lnkCompanyProductPage.Visible = true;
			lnkCompanyProductPage.Text = "Company Product Page";
			lnkCompanyProductPage.NavigateUrl = redirectionUrl;
			lnkCompanyProductPage.ToolTip = "Visit " + externalUrl;

			// Convert.ToBoolean turns a null value into false, so with no site setting the link
			// opens in the same window.
			bool openInNewTab = Convert.ToBoolean(_parameters.GetParameterValueAtSiteLevel(SiteContext.Current.Site.Id, ParameterType.SiteAlwaysOpenExternalLinkInNewWindow), CultureInfo.InvariantCulture);
			//Open external url in new tab if Always open external link in new tab is set to true at site parameters
			if (openInNewTab)
			{
				lnkCompanyProductPage.Target = "_blank";
			}

			specification.Controls.Add(lnkCompanyProductPage);
			row.Cells.Add(category);
			row.Cells.Add(specification);
			tblSpecification.Rows.Add(row);
		}

		/// <summary>
		/// Looks up the manufacturer again from the product id, records the request IP in text and
		/// numeric form, and queues the view through the messaging service.
		/// </summary>
		private void AddPageViewEntry(int productId)
		{
			MessagingService messagingService = ServiceFactory.CreateService<MessagingService>();
			Vendor manufacturerVendor = _productService.GetProductVendorInformationByProductId(productId).GetManufacturer();

			//Insert page view information
			ContentPageView contentPageView = new ContentPageView();
			contentPageView.SiteId = _product.SiteId;
			contentPageView.PageId = SiteContext.Current.CurrentPage.Id;
			contentPageView.VendorId = manufacturerVendor.Id; 
			contentPageView.ContentTypeId = ContentType.Product;
			contentPageView.ContentId = productId;
			// IPNumeric is derived from the IP string above, so the two fields always describe the
			// same address.
			contentPageView.IP = IPAddressHelper.GetRequestIP(Request);
			contentPageView.IPNumeric = IPAddressHelper.IPAddressToNumber(contentPageView.IP);
			messagingService.QueueContentPageViewDetails(contentPageView);
		}

		#region IBreadcrumbProvider Members

		/// <summary>
		/// Builds the breadcrumb from _product and _category, so it needs OnLoad to have set them.
		/// The manager also writes the breadcrumb cookie on the response.
		/// </summary>
		public Breadcrumb GetBreadcrumb()
		{
			BreadcrumbManager breadCrumbManager = new BreadcrumbManager(this.Request, this.Response);
			breadCrumbManager.PopulateBreadcrumbItems(this._product, this._category);
			breadCrumbManager.SetBreadcrumbCookie();

			_breadCrumb.NavigationLinkList.AddRange(breadCrumbManager.GetNavigationLinks());
			// The current page is named as a fixed page key and is not shown at the end of the
			// trail.
			_breadCrumb.CurrentPage = "ProductDirectoryBranch";
			_breadCrumb.IsDisplayCurrentPageAtTheEnd = false;

			return _breadCrumb;
		}

		#endregion

		#region IWebAnalyticsProvider Members

		public WebAnalytics GetWebAnalytics()
		{
			// Returns the object that SetWebAnalyticsData filled during OnLoad.
			return _webAnalytics;
		}

		#endregion

		/// <summary>
		/// Render the related article content list on product detail page.
		/// </summary>
		/// <param name="product">Product.</param>
		private void RenderRelatedContentList(Product product)
		{
			// The related content HTML comes from the article list helper; an empty result hides
			// the literal.
			string relatedContentTypeList = RelatedArticleTypeList.GetRelatedContentTypeList(product, true, false, null);
			if (string.IsNullOrEmpty(relatedContentTypeList))
			{
				ltlRelatedContent.Visible = false;
			}
			else
			{
				ltlRelatedContent.Text = relatedContentTypeList.ToString();
			}
		}

		private void RenderDocumentList(Product product)
		{
			// The as cast gives null if the loaded control is not an AssociatedDocuments; then no
			// documents row is drawn.
			AssociatedDocuments documents = LoadControl("~/Controls/AssociatedDocuments.ascx") as AssociatedDocuments;

			if (documents != null)
			{
				documents.TargetContentType = ContentType.Product;
				documents.ContentId = product.Id;
				// Documents have to be rendered before IsEmpty is checked, so the check reflects
				// what was actually loaded.
				documents.RenderAssociatedDocuments();
				// The White Papers row is added, and _isAlternate flipped, only when at least one
				// document exists.
				if (!documents.IsEmpty)
				{
					TableRow row = new TableRow();
					if (_isAlternate)
					{
						row.CssClass = "productDetailSpecRow alternatingRow";
					}
					else
					{
						row.CssClass = "productDetailSpecRow";
					}
					_isAlternate = !_isAlternate;

					TableHeaderCell category = new TableHeaderCell();
					category.Text = "White Papers";

					TableCell specification = new TableCell();
					specification.Controls.Add(documents);

					row.Cells.Add(category);
					row.Cells.Add(specification);
					tblSpecification.Rows.Add(row);
				}
			}
		}

		#region IContentMetadataProvider Members

		public ContentMetadata GetContentMetadata()
		{

			// Metadata is keyed by the product, the page category and the current page id; it
			// needs OnLoad to have loaded _product and _category.
			return _contentService.GetProductMetadata(_product.Id, _category.Id, SiteContext.Current.CurrentPage.Id);

		}

		#endregion
	}
}
