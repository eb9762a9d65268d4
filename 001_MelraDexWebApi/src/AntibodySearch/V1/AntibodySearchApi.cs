/*
 * Handles antibody search API requests. Dispatch picks a handler by operation name; the handler
 * reads query parameters, validates them and calls SearchHelper or the product and category
 * services, and SendResponse then writes mainDocument as JSON. All handlers share mainDocument and
 * the errors list, and a handler that finds problems puts the errors on mainDocument.Error instead
 * of filling Body. Search and competitor requests build a MatrixSettings with category, vendor
 * filter, options, page size and a 1-based start index before running the search. An unknown
 * operation still gets a response: the document as it was constructed.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using VerticalPlatform.Core;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Helpers;
using VerticalPlatform.Core.Services;
using MelraDex.Web.Api.AntibodySearch.Configuration;
using MelraDex.Web.Api.AntibodySearch.Document;
using MelraDex.Web.Api.AntibodySearch.SearchResult;

#endregion

namespace MelraDex.Web.Api.AntibodySearch.V1
{
    internal class AntibodySearchApi : ApiBase
    {
        private const char Separator = ',';
        private const string USIsoCode = "US";

        private ProductService _productService = ServiceFactory.CreateService<ProductService>();
        private MainDoc mainDocument = new MainDoc();
        private IList<ErrorDoc> errors = new List<ErrorDoc>();

        /// <summary>
        /// Every operation, recognized or not, ends in SendResponse, so exactly one JSON body is
        /// written per Dispatch.
        /// </summary>
        public override void Dispatch(string operation)
        {
            switch (operation)
            {
                case "suggest":
                    SendSearchSuggestions();
                    break;
                case "categorydetails":
                    SendSearchCategoryDetails();
                    break;
                case "search":
                    SendSearchResults();
                    break;
                case "product":
                    SendProductDetails();
                    break;
                case "competitor":
                    SendCompetitorProducts();
                    break;
                case "productlist":
                    SendProductListDetails();
                    break;
            }
            SendResponse();
        }

        private void SendResponse()
        {
            Response.ContentType = "application/json";
            // The document is serialized on one line, exactly as the handler left it.
            Response.Write(JsonConvert.SerializeObject(mainDocument, Newtonsoft.Json.Formatting.None));
        }

        private void SendSearchSuggestions()
        {
            string prefix = Parameters["prefix"];
            string vendors = Parameters["vendors"];
            // Suggestions are capped at ten and may be narrowed by vendor ids; both parameters are
            // passed on without validation.
            mainDocument.Body = SearchHelper.GetSearchSuggestions(prefix, vendors, 10);
        }

        private void SendSearchCategoryDetails()
        {
            var categoryService = ServiceFactory.CreateService<CategoryService>();
            int antibodySearchCategoryId = AntibodySearchConfiguration.Settings.AntibodySearchCategoryId;
            Category searchCategory = categoryService.GetById(antibodySearchCategoryId);
            // The configured category must exist and be flagged as a search category; otherwise
            // error 100 is returned and no groups are looked up.
            if (searchCategory == null || !searchCategory.IsSearchCategory)
            {
                errors.Add(new ErrorDoc
                {
                    Id = 100,
                    Name = "Invalid anti-body category id"
                });
                mainDocument.Error = errors;
                return;
            }

            string vendors = Parameters["vendors"];

            mainDocument.Body = SearchHelper.GetSearchableGroups(searchCategory.Id, vendors);
        }

        private void SendSearchResults()
        {
            int searchAspectId;
            var matrixSettings = new MatrixSettings();
            // A missing keyword becomes an empty search text rather than null.
            string keyword = Parameters["keyword"] ?? string.Empty;
            matrixSettings.SearchText = keyword;

            int page;
            // A missing or non-numeric page falls back to the first page.
            if (!int.TryParse(Parameters["page"], out page))
                page = 1;

            string options = Parameters["options"];
            if (!string.IsNullOrEmpty(options))
            {
                matrixSettings.SearchOptionIds = options;
            }

            string vendors = Parameters["vendors"];
            if (!string.IsNullOrEmpty(vendors))
            {
                matrixSettings.FilterVendorIds = vendors;
            }

            bool compressVendors;
            // Only a parsed "true" turns compression on; "false", an unparseable or missing value
            // leaves it false.
            if (bool.TryParse(Parameters["compressVendors"], out compressVendors) && compressVendors)
            {
                string feature = Parameters["feature"];
                if (!string.IsNullOrEmpty(feature))
                {
                    // Featured vendor ids are read only when compression is on. Each
                    // comma-separated entry goes through int.Parse, so a non-numeric entry throws
                    // FormatException instead of adding an error.
                    matrixSettings.FeaturedVendors =
                        feature.Split(',').Select(int.Parse).ToList();
                }
            }
            matrixSettings.VendorCompressionEnabled = compressVendors;

            // Compressed results use their own configured page size, which is separate from the
            // normal PageSize.
            if (matrixSettings.VendorCompressionEnabled)
            {
                matrixSettings.NumberOfRecordsPerPage = AntibodySearchConfiguration.Settings.VendorCompressedSize;
            }
            else
            {
                matrixSettings.NumberOfRecordsPerPage = AntibodySearchConfiguration.Settings.PageSize;
            }

            // Converts the 1-based page into a 1-based start row: page 3 with 20 records per page
            // gives 3*20-20+1 = 41.
            matrixSettings.StartIndex = ((page * matrixSettings.NumberOfRecordsPerPage) -
                                                      matrixSettings.NumberOfRecordsPerPage) + 1;

            CategoryService categoryService = ServiceFactory.CreateService<CategoryService>();
            var antibodySearchCategoryId = AntibodySearchConfiguration.Settings.AntibodySearchCategoryId;
            var searchCategory = categoryService.GetById(antibodySearchCategoryId);
            // An invalid category only records error 100. The aspect check below still runs, and
            // the error count check later skips the search itself.
            if (searchCategory == null || !searchCategory.IsSearchCategory)
            {
                errors.Add(new ErrorDoc
                {
                    Id = 100,
                    Name = "Invalid anti-body category id"
                });
            }
            else
            {
                matrixSettings.Category = searchCategory;
            }

            matrixSettings.SearchAspectId = 0;
            var searchCategoryService = ServiceFactory.CreateService<SearchCategoryService>();
            // A requested aspect is kept only if it belongs to the configured search category; an
            // unknown or unparsable id leaves SearchAspectId at 0.
            if (int.TryParse(Parameters["searchAspectId"], out searchAspectId))
            {
                var searchAspectIds = searchCategoryService.GetSearchAspectsByCategoryId(antibodySearchCategoryId)
                    .FirstOrDefault(x => x.Id == searchAspectId);
                if (searchAspectIds != null) matrixSettings.SearchAspectId = searchAspectId;
            }

            matrixSettings.SortBy = "Relevancy";

            if (errors.Count == 0)
            {

                //process the result. verify always before doing so
                SearchResultResponse searchResultResponse = SearchHelper.GetSearchResults(matrixSettings,
                    AntibodySearchConfiguration.Settings);
                mainDocument.Body = searchResultResponse.Body;
                mainDocument.Header = searchResultResponse.Header;
                // The vendor summary is sent only for compressed searches.
                if (matrixSettings.VendorCompressionEnabled) mainDocument.Vendors = searchResultResponse.Vendors;

            }
            else
            {
                mainDocument.Error = errors;
            }
        }

        private void SendProductDetails()
        {
            ProductDetailDoc productDetails = null;
            int pid;
            // A missing or non-numeric pid records error 200 and skips the lookup.
            if (!int.TryParse(Parameters["pid"], out pid))
            {
                errors.Add(new ErrorDoc
                {
                    Id = 200,
                    Name = "Invalid product id"
                });
            }

            if (errors.Count == 0)
            {
                // Details are fetched with the fixed US ISO code. A null result leaves Body
                // untouched and records no error.
                productDetails = SearchHelper.GetProductDetails(pid, AntibodySearchConfiguration.Settings, USIsoCode);
                if (productDetails != null) mainDocument.Body = productDetails;
            }
            else
            {
                mainDocument.Error = errors;
            }
        }

        private void SendProductListDetails()
        {
            SearchResultResponse productDetails = null;
            string pids = Parameters["pids"];
            // Only a missing pids parameter is rejected; an empty or malformed list is passed to
            // SearchHelper as it is.
            if (pids == null)
            {
                errors.Add(new ErrorDoc
                {
                    Id = 200,
                    Name = "Invalid product ids"
                });
            }

            if (errors.Count == 0)
            {
                productDetails = SearchHelper.GetProductDetailsList(pids, AntibodySearchConfiguration.Settings,
                    USIsoCode);
                if (productDetails != null) mainDocument.Body = productDetails.Body;
            }
            else
            {
                mainDocument.Error = errors;
            }
        }

        /// <summary>
        /// Searches for products comparable to a given catalog item among the chosen vendors. The
        /// item's search options, limited to the requested groups, become the filter, and one of
        /// its specification values becomes the search text. Every validation failure here uses
        /// error id 300, and all checks run before the error count is tested, so several errors can
        /// be returned together.
        /// </summary>
        private void SendCompetitorProducts()
        {
            var matrixSettings = new MatrixSettings();

            var searchGroups = new List<int>();
            var searchOptions = new List<int>();

            string groups = Parameters["groups"];
            if (!string.IsNullOrEmpty(groups))
            {
                // Non-numeric group entries are skipped silently; only an absent or empty groups
                // parameter is an error.
                foreach (string group in groups.Split(Separator))
                {
                    int searchGroup;
                    if (int.TryParse(group, out searchGroup))
                        searchGroups.Add(searchGroup);
                }
            }
            else
            {
                errors.Add(new ErrorDoc
                {
                    Id = 300,
                    Name = "Invalid search group ids"
                });
            }

            string catalog = Parameters["catalog"];
            if (!string.IsNullOrEmpty(catalog))
            {
                // The site code is parsed as an integer with the invariant culture and passed with
                // the catalog number. A product Id of 0 or less counts as not found.
                Product product = _productService.GetProductByCatalogNumber(catalog,
                    int.Parse(SiteContext.Current.Site.Code, System.Globalization.CultureInfo.InvariantCulture));
                if (product.Id > 0)
                {
                    Dictionary<int, VerticalPlatform.Core.Data.Collections.SearchOptionCollection> searchOptionDictionary =
                        _productService.GetSearchOptionsByProductIdList(
                            product.Id.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    // Options are kept only if their group was requested. For example, with groups
                    // 4,9 and product options in groups 4, 7 and 9, the options of groups 4 and 9
                    // are kept.
                    if (searchOptionDictionary.ContainsKey(product.Id))
                    {
                        var searchOptionCollection = new VerticalPlatform.Core.Data.Collections.SearchOptionCollection();
                        searchOptionCollection.AddRange(
                            searchOptionDictionary[product.Id].Where(x => searchGroups.Contains(x.SearchGroupId)));
                        searchOptions = searchOptionCollection.Select(x => x.Id).ToList();
                    }

                    VerticalPlatform.Core.Data.Entities.Specification productName = _productService.GetSpecification(
                        VerticalPlatform.Core.Data.Entities.ContentType.Product, product.Id, 10194); //PRODUCT_NAME   
                    // Without that specification the search text stays unset, and only the options
                    // filter the search.
                    if (productName != null)
                    {
                        matrixSettings.SearchText = productName.SpecificationValue;
                    }
                }
                else
                {
                    errors.Add(new ErrorDoc
                    {
                        Id = 300,
                        Name = "Invalid catalog number"
                    });
                }
            }

            // searchOptions stays empty when no catalog is given or the product has no options in
            // the requested groups.
            matrixSettings.SearchOptionIds = StringHelper.GetCommaSeparatedString(searchOptions);

            string vendors = Parameters["vendors"];
            if (!string.IsNullOrEmpty(vendors))
            {
                matrixSettings.FilterVendorIds = vendors;
            }
            else
            {
                // Unlike the general search, a vendor filter is required here.
                errors.Add(new ErrorDoc
                {
                    Id = 300,
                    Name = "Invalid vendor id"
                });
            }

            CategoryService categoryService = ServiceFactory.CreateService<CategoryService>();
            var antibodySearchCategoryId = AntibodySearchConfiguration.Settings.AntibodySearchCategoryId;
            var searchCategory = categoryService.GetById(antibodySearchCategoryId);
            if (searchCategory == null || !searchCategory.IsSearchCategory)
            {
                errors.Add(new ErrorDoc
                {
                    Id = 300,
                    Name = "Invalid anti-body category id"
                });
            }
            else
            {
                matrixSettings.Category = searchCategory;
            }

            // Page defaults to 1 as in SendSearchResults. Competitor results always use the normal
            // PageSize and never the compressed size.
            int page;
            if (!int.TryParse(Parameters["page"], out page))
                page = 1;

            if (errors.Count == 0)
            {
                //process the result. verify always before doing so
                matrixSettings.SortBy = "Relevancy";
                matrixSettings.SearchAspectId = 0;
                matrixSettings.NumberOfRecordsPerPage = AntibodySearchConfiguration.Settings.PageSize;
                matrixSettings.StartIndex = ((page * matrixSettings.NumberOfRecordsPerPage) -
                                             matrixSettings.NumberOfRecordsPerPage) + 1;

                SearchResultResponse searchResultResponse = SearchHelper.GetSearchResults(matrixSettings,
                    AntibodySearchConfiguration.Settings);
                // The option ids actually used are echoed in the header under "so", because the
                // client sent groups and a catalog number rather than option ids.
                searchResultResponse.Header["so"] = matrixSettings.SearchOptionIds;
                mainDocument.Body = searchResultResponse.Body;
                mainDocument.Header = searchResultResponse.Header;
            }
            else
            {
                mainDocument.Error = errors;
            }
        }
    }
}
