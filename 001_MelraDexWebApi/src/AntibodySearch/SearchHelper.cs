/*
 * Builds the payloads of the antibody search API from platform services: product name suggestions,
 * searchable groups with their options, search result lists and per-product detail documents.
 * Result lists come from an ElasticsearchDataManager run over the given settings, and each product
 * model becomes a ProductDoc. Detail documents are put together from product, vendor, contact,
 * media, specification, price and search-option lookups. The result path and the detail path both
 * use GetActionsEnabledStatus as a gate before GetActionUrl, and fall back to an empty supplier
 * URL. Services are created inside each call through ServiceFactory, and the class holds no
 * fields.
 */
namespace MelraDex.Web.Api.AntibodySearch
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Web;
	using VerticalPlatform.Core.Data.Collections;
	using VerticalPlatform.Core.Data.CompositeEntities;
	using VerticalPlatform.Core.Data.Entities;
	using VerticalPlatform.Core.Services;
	using MelraDex.Web.Api.AntibodySearch.Configuration;
	using MelraDex.Web.Api.AntibodySearch.Document;
	using MelraDex.Web.Api.AntibodySearch.SearchResult;

	/// <summary>
	/// Implements various methods for antibody search.
	/// </summary>
	internal static class SearchHelper
	{
		#region Private Methods

		/// <summary>
		/// Gets Action URL.
		/// </summary>
		/// <param name="productId">Product ID.</param>
		/// <param name="manufacturerId">Manufacturer ID.</param>
		/// <param name="categoryId">Category ID.</param>
		/// <param name="siteId">Site ID.</param>
		/// <param name="actionName">Action name.</param>
		/// <returns>Referrer URL.</returns>
		private static string GetActionUrl(int productId, int manufacturerId, int categoryId, int siteId, string actionName)
		{
			LeadService leadService = ServiceFactory.CreateService<LeadService>();

			// The named Referral action is looked up against all four contexts at once, so the
			// same product gives different lookups under a different manufacturer, category or
			// site id.
			Dictionary<ContentType, int> actionContextDictionary = new Dictionary<ContentType, int>
			{
				{ ContentType.Product, productId },
				{ ContentType.Manufacturer, manufacturerId },
				{ ContentType.Category, categoryId },
				{ ContentType.Site, siteId },
			};

			ActionInformation actionInformation = leadService.GetActionInformation(
				actionContextDictionary,
				ActionType.Referral,
				actionName);

			// Stays null when there is no action information, no action URL, or an empty Url. Both
			// callers turn null into string.Empty.
			string supplierUrl = null;

			if (actionInformation != null && actionInformation.ActionUrl != null && !string.IsNullOrEmpty(actionInformation.ActionUrl.Url))
			{
				supplierUrl = actionInformation.ActionUrl.Url;
			}

			return supplierUrl;
		}

		/// <summary>
		/// Gets actions enabled status.
		/// </summary>
		/// <param name="productId">Product ID.</param>
		/// <returns>status enable or not.</returns>
		private static bool GetActionsEnabledStatus(int productId)
		{
			IProductService productService = ServiceFactory.CreateService<ProductService>();
			// True only when the product itself is not all-actions-disabled and at least one of
			// its vendors is not all-actions-disabled. A product with no vendor information gives
			// false.
			bool isActionsEnabled = false;
			if (!productService.IsAllActionsDisableProduct(productId))
			{
				foreach (ProductVendorInformation productVendorInformation in productService.GetProductVendorInformationByProductId(productId))
				{
					if (!productService.IsAllActionsDisable(productVendorInformation.ProductVendor.VendorId))
					{
						isActionsEnabled = true;
						// One enabled vendor is enough, so the loop stops and makes no more
						// service calls.
						break;
					}
				}
			}

			return isActionsEnabled;
		}
		#endregion

		#region Friend Methods

		public static IEnumerable<string> GetSearchSuggestions(string prefix, string vendorIds, int maxResults)
		{
			// The category comes from the configuration singleton, not from a parameter, so
			// suggestions always stay within the configured antibody category.
			int antibodyCategory = AntibodySearchConfiguration.Settings.AntibodySearchCategoryId;
			ProductService productService =
				ServiceFactory.CreateService<ProductService>();

			// A null or empty vendorIds runs the unrestricted name query. Any other value is
			// passed on unchanged as a vendor restriction.
			if (string.IsNullOrEmpty(vendorIds))
			{
				return productService.GetProductsByCategoryIdLikeProductName(antibodyCategory, prefix, maxResults);
			}
			else
			{
				return productService.GetProductsByCategoryIdVendorIdsLikeProductName(antibodyCategory, vendorIds, prefix, maxResults);
			}
		}

		/// <summary>
		/// Gets list of searchable groups.
		/// </summary>
		/// <param name="categoryId">Antibody category ID.</param>
		/// <returns>List of searchable groups.</returns>
		public static IEnumerable<SearchGroupDoc> GetSearchableGroups(int categoryId, string vendorIds)
		{
			// This is an iterator, so none of these service calls run until the caller enumerates
			// the result, and each group is fetched and mapped only when it is reached. Only
			// groups that are enabled, searchable and have a SearchSortOrder above zero are kept,
			// in ascending order. A sort order of 0 hides a group.
			SearchCategoryService searchCategoryService = ServiceFactory.CreateService<SearchCategoryService>();

			// get antibody group list
			var antibodyGroups =
			searchCategoryService
					.GetCategorySearchGroupsByCategoryId(categoryId)
					.Where(o => o.Enabled && o.Searchable && o.SearchSortOrder > 0)
					.OrderBy(s => s.SearchSortOrder);

			// initialize automapper
			AutoMapper.Mapper mapper =
			new AutoMapper.Mapper(SearchHelperAutoMapperProfile.InitializeAutoMapper());

			// iterate trough antibody groups
			foreach (CategorySearchGroup antibodyCategorySearchGroup in antibodyGroups)
			{
				// The full SearchGroup is fetched separately for each category group, which costs
				// one service call per yielded group.
				SearchGroup searchGroupEntity =
				searchCategoryService.GetSearchGroup(antibodyCategorySearchGroup.SearchGroupId);
				SearchGroupDoc searchGroupDoc =
				mapper.Map<SearchGroup, SearchGroupDoc>(searchGroupEntity);

				// Both branches keep only enabled options with a SortOrder above zero. The vendor
				// branch asks the service for options restricted to vendorIds. No further sorting
				// is done here.
				SearchOptionCollection searchOptions = new SearchOptionCollection();

				// search for options based on if there is a VendorSearchOptionRestriction
				if (string.IsNullOrEmpty(vendorIds))
				{
					searchOptions.AddRange(
					searchCategoryService.GetSearchOptionsByCategorySearchGroupId(antibodyCategorySearchGroup.Id)
					.Where(o => o.SortOrder > 0 && o.Enabled));
				}
				else
				{
					searchOptions.AddRange(
					searchCategoryService.GetSearchOptionsByCategorySearchGroupIdVendorIds(antibodyCategorySearchGroup.Id, vendorIds)
					.Where(o => o.SortOrder > 0 && o.Enabled));
				}

				foreach (SearchOption searchOptionEntity in searchOptions)
				{
					SearchOptionDoc searchOptionDoc =
					mapper.Map<SearchOption, SearchOptionDoc>(searchOptionEntity);

					// A group is still yielded when no option passes the filter, with an empty
					// option list.
					searchGroupDoc.SearchOptions.Add(searchOptionDoc);
				}

				// yield return searchGroupDoc for each group in every loop
				yield return searchGroupDoc;
			}
		}

		/// <summary>
		/// Gets search results.
		/// </summary>
		/// <param name="settings">Search settings.</param>
		/// <returns>Search result response.</returns>
		public static SearchResultResponse GetSearchResults(MatrixSettings settings, AntibodySearchConfiguration antibodySearchConfig)
		{
			var productService = ServiceFactory.CreateService<ProductService>();
			var dm = new ElasticsearchDataManager(settings);
			// GetProducts runs the query, and TotalProductCount and Vendors are read only after
			// it, for the header count and the vendor list.
			ProductModelCollection models = dm.GetProducts();

			SearchResultResponse response = new SearchResultResponse();

			// response header
			response.Header["pc"] = dm.TotalProductCount.ToString(System.Globalization.CultureInfo.InvariantCulture);

			// The vendor list is copied into the response only when vendor compression is on.
			// Otherwise Vendors stays empty.
			if (settings.VendorCompressionEnabled)
			{
				response.Vendors.AddRange(dm.Vendors);
			}

			// Computed once and reused for every model. A category specification type is kept only
			// if its SpecType is a key in the configured Specifications.
			IList<SpecificationType> specTypes = productService.GetSpecificationTypeByCategoryId(settings.Category.Id).Where(s => antibodySearchConfig.Specifications.Keys.Contains(s.SpecType)).ToList();

			// loop trough models
			foreach (ProductModel model in models)
			{
				ProductDoc productDoc = new ProductDoc();

				// get content id
				productDoc.ContentId = model.Product.Id;

				// get content name
				productDoc.ContentName = model.Product.Name;

				// get featured relevancy flag
				productDoc.RelevancyFeatured = model.IsFeaturedProduct;

				// get manufacturer info
				productDoc.VendorId = model.Manufacturer.Id;
				productDoc.VendorName = model.Manufacturer.Name;

				// get catalog number
				productDoc.CatalogNumber = model.Product.CatalogNumber;

				foreach (var specType in specTypes)
				{
					// Expects at most one specification of each type per model. With none, the
					// pair is left out. With more than one, SingleOrDefault throws
					// InvalidOperationException.
					var spec = model.SpecificationList.SingleOrDefault(s => s.SpecificationTypeId == specType.Id);
					if (spec != null)
						productDoc.Specifications.Add(new NameValueDoc() { Name = specType.SpecType, Value = spec.SpecificationValue });
				}

				string supplierUrl = string.Empty;

				// The supplier URL stays empty unless the product and at least one vendor allow
				// actions. A null from GetActionUrl is also turned into empty, so SupplierUrl is
				// never null.
				if (GetActionsEnabledStatus(productDoc.ContentId))
				{
					supplierUrl = GetActionUrl(
						  productDoc.ContentId,
						  model.Manufacturer.Id,
						  antibodySearchConfig.AntibodySearchCategoryId,
						  SiteContext.Current.Site.Id,
						  antibodySearchConfig.SupplierPageAction);

					if (supplierUrl == null)
					{
						supplierUrl = string.Empty;
					}
				}

				productDoc.SupplierUrl = supplierUrl;

				// add product doc
				response.Body.Add(productDoc);
			}

			return response;
		}

		/// <summary>
		/// Gets product details.
		/// </summary>
		/// <param name="productId">Product ID.</param>
		/// <returns>Product details doc.</returns>
		public static ProductDetailDoc GetProductDetails(int productId, AntibodySearchConfiguration antibodySearchConfig, string isoCode)
		{
			// Returns null for an unknown product id, and GetProductDetailsList adds that null to
			// the response body as it is.
			ProductDetailDoc doc = new ProductDetailDoc();

			ProductService productService = ServiceFactory.CreateService<ProductService>();

			// get product
			Product product = productService.GetProduct(productId);

			if (product == null)
			{
				return null;
			}

			doc.ContentId = product.Id;
			doc.ContentName = product.Name;
			doc.CatalogNumber = product.CatalogNumber;
			// Only Rank values 3 and 4 set the featured flag. For example, Rank 2 gives false.
			doc.RelevancyFeatured = product.Rank == 3 || product.Rank == 4;

			// get vendor info
			Vendor vendor = productService.GetManufacturer(productId);

			doc.VendorId = vendor.Id;
			doc.VendorName = vendor.Name;

			// get vendor url
			ContactInformationCollection vendorContactInformations =
				ServiceFactory.CreateService<ContactService>()
					.GetVendorContactInformation(ContactEntityType.Vendor, vendor.Id, GeoLocation.World);

			// Only the first contact information and its first website are used. A missing link
			// anywhere in that chain gives an empty VendorUrl instead of null.
			if (vendorContactInformations != null &&
				vendorContactInformations.Count > 0 &&
				vendorContactInformations[0] != null &&
				vendorContactInformations[0].Websites.Count > 0 &&
				vendorContactInformations[0].Websites[0] != null &&
				vendorContactInformations[0].Websites[0].Url != null)
			{
				doc.VendorUrl = vendorContactInformations[0].Websites[0].Url.UrlText;
			}
			else
			{
				doc.VendorUrl = string.Empty;
			}

			// get vendor image
			MediaService mediaService = ServiceFactory.CreateService<MediaService>();

			// Asks for the manufacturer's medium-size image. A null result is replaced with an
			// empty string below.
			var imageUrl =
				mediaService.GetContentImage(
					SiteContext.Current.Site,	// this is site entity, _NOT_ site context
					ContentType.Manufacturer,
					vendor.Id,
					ThumbImagesSize.Medium);

			doc.VendorImageUrl = imageUrl;

			if (doc.VendorImageUrl == null)
			{
				doc.VendorImageUrl = string.Empty;
			}

			// Get action URL
			string supplierUrl = string.Empty;

			// Same gate and null-to-empty fallback as in GetSearchResults, so both endpoints
			// report supplier URLs the same way.
			if (GetActionsEnabledStatus(productId))
			{
				supplierUrl = GetActionUrl(
						  productId,
						  vendor.Id,
						  antibodySearchConfig.AntibodySearchCategoryId,
						  SiteContext.Current.Site.Id,
						  antibodySearchConfig.SupplierPageAction);

				if (supplierUrl == null)
				{
					supplierUrl = string.Empty;
				}
			}

			doc.SupplierUrl = supplierUrl;

			// get product's specifications
			foreach (SpecificationInformation specificationInformation in productService.GetSpecificationInformation(ContentType.Product, productId))
			{
				// A specification is shown only if its type is enabled and visible, the
				// specification is enabled, and the ProductDetail bit is set in DisplayOptions.
				// The bitwise test lets other display bits be set as well.
				if (specificationInformation.SpecificationType != null &&
					specificationInformation.SpecificationType.Enabled &&
					specificationInformation.SpecificationType.IsVisible &&
					specificationInformation.Specification != null &&
					specificationInformation.Specification.Enabled &&
					(specificationInformation.Specification.DisplayOptions & (int)SpecificationDisplayMode.ProductDetail) == (int)SpecificationDisplayMode.ProductDetail)
				{
					// add product specification
					doc.Specifications.Add(
						new NameValueDoc
						{
							Name = specificationInformation.SpecificationType.SpecType,
							Value = specificationInformation.Specification.SpecificationValue,
						}
					);
				}
			}

			// set product price
			decimal price;
			// GetProductPrice returns null or a "#.##" string. For example, 19.5 gives "19.5", but
			// a price of 0 formats as an empty string, so TryParse fails and Price keeps its
			// default.
			string strPrice = GetProductPrice(product.Id, isoCode);

			if (decimal.TryParse(strPrice, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out price))
			{
				doc.Price = price;
			}

			// set product category search aspect
			int categoryId = AntibodySearchConfiguration.Settings.AntibodySearchCategoryId;
			SearchCategoryService searchCategoryService = ServiceFactory.CreateService<SearchCategoryService>();

			// The aspect names belong to the configured antibody category, not to the product's
			// own categories, so every product gets the same comma-separated string.
			CategorySearchAspectCollection antibodyCategorySearchAspects = searchCategoryService.GetSearchAspectsByCategoryId(categoryId);

			doc.ProductCategorySearchAspect =
				VerticalPlatform.Core.Helpers.StringHelper.GetCommaSeparatedString(
					antibodyCategorySearchAspects,
					x => x.AspectName);

			// get product's search options
			Dictionary<int, SearchOptionCollection> searchOptionsDictionary =
				productService.GetSearchOptionsByProductIdList(productId.ToString(System.Globalization.CultureInfo.InvariantCulture));

			// The three dictionaries are created only when the product has search options.
			// Otherwise they are left as ProductDetailDoc sets them.
			if (searchOptionsDictionary.ContainsKey(productId))
			{
				// initialize dictionaries
				doc.SearchGroups = new Dictionary<int, string>();
				doc.SearchOptions = new Dictionary<int, string>();
				doc.SearchGroupSearchOptions = new Dictionary<int, List<int>>();

				foreach (var searchOption in searchOptionsDictionary[productId])
				{
					// add search group if it doesn't exist yet
					if (!doc.SearchGroups.ContainsKey(searchOption.SearchGroupId))
					{
						// The group name is fetched once for each distinct SearchGroupId. The
						// group's option list is created in the same step, so the Add below always
						// finds it.
						doc.SearchGroups.Add(
							searchOption.SearchGroupId,
							searchCategoryService.GetSearchGroup(searchOption.SearchGroupId).Name);

						doc.SearchGroupSearchOptions.Add(
							searchOption.SearchGroupId,
							new List<int>());
					}

					// add search option if it doesn't exist yet
					if (!doc.SearchOptions.ContainsKey(searchOption.Id))
					{
						doc.SearchOptions.Add(
							searchOption.Id,
							searchOption.Name);

						// Each option id is added to its group's list once, because duplicates are
						// skipped by the SearchOptions key check above.
						doc.SearchGroupSearchOptions[searchOption.SearchGroupId].Add(searchOption.Id);
					}
				}
			}

			return doc;
		}

		/// <summary>
		/// Gets product details list.
		/// </summary>
		/// <returns> response.</returns>
		public static SearchResultResponse GetProductDetailsList(string productIds, AntibodySearchConfiguration antibodySearchConfig, string isoCode)
		{
			SearchResultResponse response = new SearchResultResponse();

			// ToList parses every id before any lookup. A non-numeric or empty entry, as in
			// "12,,34", makes int.Parse throw before any details are fetched. Results keep the
			// input order, and repeated ids give repeated entries.
			foreach (var productId in productIds.Split(',').Select<string, int>(int.Parse).ToList())
			{
				// get product details
				var productDetailDoc = GetProductDetails(productId, antibodySearchConfig, isoCode);

				// add product doc
				response.Body.Add(productDetailDoc);
			}

			return response;
		}

		/// <summary>
		/// Looks up the country for isoCode and builds the GeoLocation from its four flags. Only
		/// the first vendor-information entry is searched for a manufacturer vendor. A price is
		/// returned only when ProductIsConsumable is On for that product and vendor, and then it is
		/// the first price information's value.
		/// </summary>
		private static string GetProductPrice(int productId, string isoCode)
		{
			var productService = ServiceFactory.CreateService<ProductService>();

			var lService = ServiceFactory.CreateService<LocationService>();
			var country = lService.GetCountryByIsoCode(isoCode);
			var geo = new VerticalPlatform.Core.Data.Entities.GeoLocation(country.Flag1, country.Flag2, country.Flag3, country.Flag4, 0L);

			ProductVendorsInformationCollection pvis = productService.GetProductVendorsInformation(productId.ToString(System.Globalization.CultureInfo.InvariantCulture), geo);
			// Without an enabled manufacturer vendor in the product's vendor information, no price
			// is returned.
			ProductVendorInformation firstVendorFound = pvis.FirstOrDefault().VendorInformation.FirstOrDefault(p => p.ProductVendor.IsManufacturer);
			if (firstVendorFound == null)
			{
				return null;
			}

			// The parameter manager is keyed by site, product and manufacturer vendor, all given
			// as invariant-culture strings.
			var paramManager = new MelraDex.Web.Api.AntibodySearch.SearchResult.ParameterManager(SiteContext.Current.Site.Id, productId.ToString(System.Globalization.CultureInfo.InvariantCulture), firstVendorFound.Vendor.Id.ToString(System.Globalization.CultureInfo.InvariantCulture));

			if (paramManager.GetHierarchicalProductDisplayStatusParameter(productId, firstVendorFound.Vendor.Id, ParameterType.ProductIsConsumable) == DisplayStatus.On)
			{
				if (firstVendorFound.PriceInformations.Count > 0)
				{
					// Formats with at most two decimals and invariant culture, so
					// GetProductDetails can parse the string back with InvariantCulture.
					return firstVendorFound.PriceInformations[0].Price.Price.ToString("#.##", System.Globalization.CultureInfo.InvariantCulture);
				}
			}

			return null;
		}
		#endregion
	}
}
