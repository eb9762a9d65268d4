/*
 * Renders a public product list as HTML into a literal, with optional top and bottom pagers.
 * OnLoad runs a fixed sequence. Settings are read into fields, then an optional sub-home title
 * prefix is applied. The pagers are configured before the product query, because the query takes
 * its row range from the top pager. Products are then fetched and rendered, and the pager title
 * and totals are set afterwards from the count that rendering stored. Each row's content and order
 * come from a pipe-delimited display-settings string. The title link comes from the detail-page
 * setting plus vendor and action lookups. Click-through tracking objects gathered while titles
 * render are turned into one page script at the end.
 */
#region Namespace declarations
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Dao.Implementations;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Utilities;
using VerticalPlatform.Core.Web.UI;
using VerticalPlatform.Extensibility;
using MelraDex.Web;
using MelraDex.Web.UI;
using ObmeMex.Controls;
using ObmeMex.Modules.Articles;
using System.Diagnostics;
#endregion

namespace ObmeMex.Modules.ProductDetail
{
    /// <summary>
    /// 	Public Product List Module
    /// </summary>
    public class ProductList : ModuleBase
    {
        #region "member variables"

        /// <summary>
        /// Each service is created by the factory once per control instance and reused for every
        /// product rendered in this request.
        /// </summary>
        private ProductService _productService = ServiceFactory.CreateService<ProductService>();
        private MediaService _mediaService = ServiceFactory.CreateService<MediaService>();
        private LeadService _leadService = ServiceFactory.CreateService<LeadService>();
        private CategoryService _categoryService = ServiceFactory.CreateService<CategoryService>();
        
        /// <summary>
        /// Pipe-delimited integer ProductDisplaySetting values. Order decides render order within a
        /// row, and an empty value renders only the title.
        /// </summary>
        private string _productDisplaysettings = string.Empty;
        /// <summary>
        /// Trimmed detail-page setting. "ProductDetail" links titles straight to the detail page,
        /// any other non-empty value goes through vendor and action lookup, and empty also links to
        /// the detail page.
        /// </summary>
        private string _redirectUrl = string.Empty;
        /// <summary>
        /// Set only under manual filtering when the featured setting is exactly "True"; passed to
        /// the query as ManualProductIds.
        /// </summary>
        private string _displayFeatureProducts = string.Empty;
        /// <summary>
        /// Page size used when ProductListPageSize is missing, zero or not a number.
        /// </summary>
        const int DefualtPageSize = 10;
        /// <summary>
        /// Description cut-off used when ProductListProductDescriptionLength parses to 0 or fails
        /// to parse.
        /// </summary>
        const int DefualtDescriptionSize = 200;
        /// <summary>
        /// Written by RenderPublicProductList from the collection's TotalCount and read by the
        /// pager methods, so they must run after rendering.
        /// </summary>
        int _productCount = 0;
        int _pageSize = 0;
        int _productDescriptionLength = 0;
        /// <summary>
        /// Raw integer cast to ThumbImagesSize; empty keeps ImageXSmall.
        /// </summary>
        string _productImageSize = string.Empty;
        const char Delimiter = '|';
        /// <summary>
        /// Manual category ids taken as-is from the ProductListCategories setting.
        /// </summary>
        string _catergoryFilterIds = String.Empty;
        /// <summary>
        /// Built by PopulateAutoFilterValues with a delimiter after every id, e.g. categories 4 and
        /// 9 give "4|9|".
        /// </summary>
        string _autoCatergoryFilterIds = String.Empty;
        string _rankFilter = String.Empty;
        string _vendorFilterIds = String.Empty;
        string _productListAutoFilter = String.Empty;
        /// <summary>
        /// Stays null when ProductListEnablePaging is absent, so pager setup is skipped and the
        /// query's PagingEnabled is left unset.
        /// </summary>
        bool? _pagingEnabled = null;
        bool _displaySubHomeTitle = false;
        /// <summary>
        /// Prefix used only when no enabled sub-home is resolved and the sub-home title setting is
        /// on.
        /// </summary>
        string _defaultTitlePrefix;
        bool _subHomeFilteringEnabled = false;
        /// <summary>
        /// Related-content HTML per product, keyed by the invariant product id string;
        /// GetRelatedContent fills it and RenderRelatedContentCell reads it.
        /// </summary>
        Dictionary<string, string> _relatedContents = new Dictionary<string, string>();
        /// <summary>
        /// Resolved from the shid query parameter in PopulateProductListSettings, or lazily by the
        /// SubHome property.
        /// </summary>
        SubHome _subHome;
        /// <summary>
        /// Holds the first category of the product last passed to SetCurrentCategory. It is not
        /// cleared between products, so a product with no categories keeps the previous product's
        /// value.
        /// </summary>
        Category _currentcategory;
        /// <summary>
        /// Parsed as an integer sort field id when the query is built; text that does not parse
        /// gives 0.
        /// </summary>
        private string _productSortBy;
        /// <summary>
        /// Collects tracking objects during title rendering; AddStartupScripts reads the finished
        /// code after all rows are done.
        /// </summary>
        ClickThroughTrackingCodeBuilder clickThroughTracking = new ClickThroughTrackingCodeBuilder();
        
        /// <summary>
        /// Gets the records per page.
        /// </summary>
        /// <value>The records per page.</value>
        public int RecordsPerPage { get; set; }
        /// <summary>
        /// Builds the detail link from the product id alone, passing an empty parameter dictionary.
        /// </summary>
        private static string GetProductDetailPageUrl(Product product)
        {
            StringDictionary additionalParameters = null;
            additionalParameters = new StringDictionary();

            return UrlBuilder.GetProductDetailPageUrl(product.Id, additionalParameters);
        }
        /// <summary>
        /// Set to true only when the query's total count is zero; reported through IsEmpty.
        /// </summary>
        private bool _isEmpty = false;
        /// <summary>
        /// Stays null for a missing or whitespace-only setting, which makes GetPublicProducts fall
        /// back to 20 products.
        /// </summary>
        private string _productListMaxNumberofProducts;
        public override bool IsEmpty
        {
            get
            {
                return _isEmpty;
            }
        }

        /// <summary>
        /// Lazily resolves the sub-home from shid. A missing, non-numeric, zero or negative value
        /// leaves it null, and every later access repeats the read.
        /// </summary>
        private SubHome SubHome
        {
            get
            {
                if (_subHome == null)
                {
                    //We need to read the subhome from the query string.
                    string subHomeQueryParam = Request.QueryString["shid"];
                    int subHomeId = 0;
                    if (!String.IsNullOrEmpty(subHomeQueryParam))
                    {
                        if (Int32.TryParse(subHomeQueryParam, out subHomeId))
                        {
                            // Only positive ids are looked up for the current site; the service
                            // may still return null.
                            if (subHomeId > 0)
                            {
                                //Now we check if this SubHome ID is Valid for the site we are in.
                                _subHome = _categoryService.GetSubHome(SiteContext.Current.Site.Id, subHomeId);
                            }
                        }
                    }
                }

                return _subHome;
            }
        }

        /// <summary>
        /// Sets the sub home title
        /// </summary>
        private void SetSubHomeTitle()
        {
            // With no resolved sub-home, a prefix set and the display setting on, the default
            // prefix is used: "Top" and Title "Pumps" give "Top Pumps". Otherwise an enabled
            // sub-home's display name is prefixed instead.
            if ((_subHome == null) && (!string.IsNullOrEmpty(_defaultTitlePrefix)) && (_displaySubHomeTitle))
            {
                Title = String.Format(CultureInfo.CurrentCulture, "{0} {1}", _defaultTitlePrefix, Title);
            }
            else if ((_displaySubHomeTitle) && (SubHome != null) && (SubHome.Enabled))
            {
                Title = String.Format(CultureInfo.CurrentCulture, "{0} {1}", _subHome.DisplayName, Title);
            }
        }

        /// <summary>
        /// growets the number of displaying pages
        /// </summary>
        /// <param name="pageNumber"></param>
        /// <returns></returns>
        private int GetNumberOfDisplayingPages(int pageNumber)
        {
            int totalRecord = _productCount;
            if (totalRecord >= pageNumber * RecordsPerPage)
            {
                return RecordsPerPage;
            }
            else
            {
                return totalRecord - (pageNumber - 1) * RecordsPerPage;
            }
        }

        #endregion

        #region Method
        /// <summary>
        /// Handles the Load event of the Page control.
        /// </summary>
        /// <param name="e">The <see cref="T:System.EventArgs"/> instance containing the event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            // Times the whole load; the elapsed milliseconds are passed to LogTime under "Load".
            Stopwatch s = Stopwatch.StartNew();

            base.OnLoad(e);
            
            // Must run first, because every later step reads the fields it fills.
            PopulateProductListSettings();
            
            SetSubHomeTitle();
            
            // Runs before rendering because GetPublicProducts takes StartIndex and EndIndex from
            // pagerTop.
            SetPagerValuesBeforeRetrievingProducts();
            
            RenderPublicProductList();
            
            // Runs after rendering because it needs _productCount.
            SetPagerValuesAfterRetrievingProducts();


            // Runs after rendering so the tracking code includes every click-through link that was
            // written.
            AddStartupScripts();
            
            UpdateDependentModules();
            s.Stop();
            LogTime((int)s.ElapsedMilliseconds,"Load",null);

        }

        /// <summary>
        /// Sets the pager values before product retrieve to get the pageing rows from database
        /// </summary>
        void SetPagerValuesBeforeRetrievingProducts()
        {
            // Runs only when the paging setting was present and exactly "True".
            if ((_pagingEnabled != null) && ((bool)_pagingEnabled))
            {
                // The module instance id is appended so several lists on one page page
                // independently; instance 42 uses "plpi42".
                string pageIndexParameter = "plpi" + ModuleInstanceId.ToString(CultureInfo.InvariantCulture);
                
                if (_pageSize != 0)
                {
                    RecordsPerPage = _pageSize;
                }
                else
                {
                    RecordsPerPage = DefualtPageSize;
                }

                // Both pagers share one page size and one query parameter, so they always show the
                // same page.
                pagerTop.RecordsPerPage = RecordsPerPage;
                
                pagerBottom.RecordsPerPage = RecordsPerPage;
                
                pagerTop.PageIndexParameter = pageIndexParameter;
                pagerBottom.PageIndexParameter = pageIndexParameter;
            }
        }

        void SetPagerValuesAfterRetrievingProducts()
        {
            // Uses the same paging condition as the setup step, so the pagers are only labelled
            // when they were configured.
            if ((_pagingEnabled != null) && ((bool)_pagingEnabled))
            {
                string pagerTitle = string.Empty;
                int totalRecord = _productCount;
                // Page 1 is assumed when the query string has no page value.
                int curentPage = 1;
                // A page value that is not an integer throws ModuleException. Numeric values
                // outside the range are not checked here.
                if ((!String.IsNullOrEmpty(Request.QueryString[pagerTop.PageIndexParameter])) && (!Int32.TryParse(Request.QueryString[pagerTop.PageIndexParameter], out curentPage)))
                {
                    throw new ModuleException("Invalid page id.pageNumber");
                }
                Debug.Assert(pagerTop!=null,"pagerTop is null");
                int displayingNumberOfResult = GetNumberOfDisplayingPages(curentPage);
                int displayingStartingRecordIndex = 0;
                int displayingEndingRecordIndex = 0;
                // With 23 products at 10 per page on page 3, start is 21 and end is 20 + 3 = 23,
                // giving "21 - 23 of 23 products."; a page showing a single record, like 21 of 21,
                // uses the shorter form.
                displayingStartingRecordIndex = (curentPage - 1) * RecordsPerPage + 1;
                displayingEndingRecordIndex = (curentPage - 1) * RecordsPerPage + displayingNumberOfResult;
                if (displayingStartingRecordIndex == displayingEndingRecordIndex)
                {
                    pagerTitle = String.Format(CultureInfo.CurrentCulture, "{0} of {1} products.", displayingStartingRecordIndex, totalRecord);
                }
                else
                {
                    pagerTitle = String.Format(CultureInfo.CurrentCulture, "{0} - {1} of {2} products.", displayingStartingRecordIndex, displayingEndingRecordIndex, totalRecord);
                }
                pagerTop.PagerTitle = pagerTitle;
                pagerBottom.PagerTitle = pagerTitle;
                pagerTop.TotalRecords=totalRecord;
                pagerBottom.TotalRecords = totalRecord;
            }


            
        }


        private void RenderPublicProductList()
        {

            // Rows are built in a string writer and assigned to the literal in one step once all
            // rows are done.
            StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture);
            HtmlTextWriter htmlTextWriter = new HtmlTextWriter(stringWriter);
            ProductCollection productCollection = new ProductCollection();
            productCollection = GetPublicProducts();
            // TotalCount is stored, not Count, because this value becomes the pagers'
            // TotalRecords.
            _productCount = productCollection.TotalCount.Value;
            Debug.Assert(ltlProductList != null,"ltlProductList is null");
            // With a zero count no markup is written, the literal is left untouched and the module
            // reports itself empty.
            if (_productCount > 0)
            {
                // The tracking script is opened before the rows so AddTrackingObject calls made
                // while titles render fall inside it, and it is closed after them.
                clickThroughTracking.BeginTrackingScript(ModuleInstanceId);
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "productListTable");
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                foreach (Product product in productCollection)
                {
                    RenderProduct(htmlTextWriter, product);
                }
                htmlTextWriter.RenderEndTag();
                ltlProductList.Text = stringWriter.ToString();
                clickThroughTracking.EndTrackingScript();
            }
            else
            {
                _isEmpty = true;
            }



        }

        /// <summary>
        /// Renders the product.
        /// </summary>
        private void RenderProduct(HtmlTextWriter htmlTextWriter, Product product)
        {
            // Each product gets its own row div; its contents come from the display settings.
            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "productRow module standard");
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            PopulateDisplaySettings(htmlTextWriter, product);
            htmlTextWriter.RenderEndTag();

        }

        /// <summary>
        /// This method will placecontent in each cell based on Product Display stettings
        /// </summary>
        /// <param name="htmlTextWriter"></param>
        /// <param name="product"></param>
        private void PopulateDisplaySettings(HtmlTextWriter htmlTextWriter, Product product)
        {
            // The split happens before the empty check, but an empty setting never reaches the
            // loop and renders the title only.
            string[] settingArray = _productDisplaysettings.Split(Delimiter);
            if (!string.IsNullOrEmpty(_productDisplaysettings))
            {
                foreach (string element in settingArray)
                {

                    // Each element is parsed as an integer, so a non-numeric element throws
                    // FormatException. Values without a case render nothing, and a repeated value
                    // renders twice.
                    switch ((ProductDisplaySetting)int.Parse(element, CultureInfo.InvariantCulture))
                    {
                        case ProductDisplaySetting.DisplayName:
                            RenderProductTitle(htmlTextWriter, product);
                            break;
                        case ProductDisplaySetting.Vendor:
                            RenderProductManufacturer(htmlTextWriter, product);
                            break;
                        case ProductDisplaySetting.Description:
                            RenderProductDescription(htmlTextWriter, product);
                            break;
                        case ProductDisplaySetting.Url:
                            RenderProductUrl(htmlTextWriter, product);
                            break;
                        case ProductDisplaySetting.RelatedContent:
                            // The related content is fetched and cached first; a cell is written
                            // only when this product's result is non-empty.
                            string result = GetRelatedContent(product);

                            if ((_relatedContents.Count > 0) && (!string.IsNullOrEmpty(result)))
                            {
                                RenderRelatedContentCell(htmlTextWriter, product.Id);
                            }
                            break;
                        case ProductDisplaySetting.Image:
                            RenderProductImage(htmlTextWriter, product);
                            break;
                    }
                }
            }
            else
            {
                RenderProductTitle(htmlTextWriter, product);
            }
        }

        /// <summary>
        /// Renders the product image.
        /// </summary>
        private void RenderProductImage(HtmlTextWriter htmlTextWriter, Product product)
        {
            string productImageThumbnailUrl = string.Empty;
            // Falls back to ImageXSmall when no size setting is given.
            ThumbImagesSize imageSize = ThumbImagesSize.ImageXSmall;
            if (!string.IsNullOrEmpty(_productImageSize))
            {
                imageSize = (ThumbImagesSize)Int32.Parse(_productImageSize, CultureInfo.InvariantCulture);
            }
            // The manufacturer is looked up even when the product has its own image. A product
            // without a manufacturer falls through to the default image.
            Vendor manufacturer = _productService.GetManufacturer(product.Id);
            // Image precedence is the product's own image, then its manufacturer's image, then the
            // site default product image.
            if (product.HasImage)
            {
                productImageThumbnailUrl = _mediaService.GetContentImage(SiteContext.Current.Site, ContentType.Product, product.Id, imageSize);
            }
            else if (manufacturer != null && manufacturer.HasImage)
            {
                productImageThumbnailUrl = _mediaService.GetContentImage(SiteContext.Current.Site, ContentType.Vendor, manufacturer.Id, imageSize);
            }
            else
            {
                productImageThumbnailUrl = _mediaService.GetProductDefaultImage(SiteContext.Current.Site.Id);
            }

            // When no URL is found, nothing is written for the image, not even the holder div.
            if (!string.IsNullOrEmpty(productImageThumbnailUrl))
            {
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "imageHolder");
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "imageProductList");
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Src, productImageThumbnailUrl);
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Img);
                htmlTextWriter.RenderEndTag();
                htmlTextWriter.RenderEndTag();
            }
        }

        /// <summary>
        /// Fills the special list that can be used in the setting.
        /// </summary>
        private void PopulateProductListSettings()
        {


            // A failed parse leaves 0, which the paging and description code later replace with
            // the defaults.
            int.TryParse(GetSetting("ProductListPageSize"), out _pageSize);
            int.TryParse(GetSetting("ProductListProductDescriptionLength"), out _productDescriptionLength);
            string productDisplaysettings = GetSetting("ProductListDisplaySettings");

            if (!string.IsNullOrEmpty(productDisplaysettings))
            {
                _productDisplaysettings = productDisplaysettings;
            }

            // Whitespace-only values are ignored, so the query later uses 20.
            string MaxValue = GetSetting("ProductListMaxNumberOfProducts");
            if (!string.IsNullOrWhiteSpace(MaxValue))
            {
                _productListMaxNumberofProducts = MaxValue;
            }

            string productListSortingParameters = GetSetting("ProductListSortingParameters");
            if (!string.IsNullOrEmpty(productListSortingParameters))
            {
                _productSortBy = productListSortingParameters;
            }

            _productImageSize = GetSetting("ProductListThumbnailImageSize");
            string detailPageSelection = GetSetting("ProductListItemDetailPage");
            if (!string.IsNullOrEmpty(detailPageSelection))
            {
                _redirectUrl = detailPageSelection.Trim();
            }
            //calateGory  filter.
            if (GetSetting("ProductListFilteringMethod") == "Automatic")
            {
                _productListAutoFilter = string.Empty;
                _productListAutoFilter = GetSetting("ProductListAutomaticFilter", string.Empty);
                PopulateAutoFilterValues();
            }
            else
            {
                if (GetSetting("ProductListDisplayFeaturedProducts") == "True")
                {
                    _displayFeatureProducts = GetSetting("ProductListFeaturedProducts");
                }

                _catergoryFilterIds = String.Empty;
                _rankFilter = String.Empty;

                _catergoryFilterIds = GetSetting("ProductListCategories");
                _rankFilter = GetSetting("ProductListRank");
            }
            // Only exactly "True" turns paging on; any other non-empty value turns it off, and
            // empty leaves it null.
            String PagingEnabled = GetSetting("ProductListEnablePaging");
            if (!String.IsNullOrEmpty(PagingEnabled))
            {
                if (PagingEnabled.Equals("True"))
                {
                    _pagingEnabled = true;
                }
                else
                {
                    _pagingEnabled = false;
                }
            }



            //We need to read the subhome from the query string.
            string subHomeQueryParam = Request.QueryString["shid"];
            int subHomeId = 0;
            if (!String.IsNullOrEmpty(subHomeQueryParam))
            {
                if (Int32.TryParse(subHomeQueryParam, out subHomeId))
                {
                    if (subHomeId > 0)
                    {
                        _subHome = _categoryService.GetSubHome(SiteContext.Current.Site.Id, subHomeId);
                    }
                }
            }

            // The fields' current values are passed as the second argument to both lookups.
            _displaySubHomeTitle = GetBooleanSetting("ProductListDisplaySubHomePrefix", _displaySubHomeTitle);
            _subHomeFilteringEnabled = GetBooleanSetting("ProductListSubHomeFiltering", _subHomeFilteringEnabled);

            _defaultTitlePrefix = GetSetting("ProductListDefaultTitlePrefix", _defaultTitlePrefix);


        }

        /// <summary>
        /// Populates all of the content associated to this content type.
        /// </summary>
        private void PopulateAutoFilterValues()
        {
            // The setting is a pipe list of ContentType integers. Category appends the article
            // filter's category ids and Vendor appends its vendor ids, while other types and empty
            // elements are skipped. Listing a type twice appends its ids twice.
            if (!string.IsNullOrEmpty(_productListAutoFilter))
            {

                string[] allowedContentTypes = _productListAutoFilter.Split(Delimiter);
                foreach (string contentTypeId in allowedContentTypes)
                {
                    if (!string.IsNullOrEmpty(contentTypeId))
                    {
                        ContentType contentType = (ContentType)Int32.Parse(contentTypeId, CultureInfo.InvariantCulture);
                        switch (contentType)
                        {
                            case ContentType.Category:
                                if (SiteContext.Current.ArticleFilter.CategoryIdList.Count > 0)
                                {
                                    foreach (int categoryId in SiteContext.Current.ArticleFilter.CategoryIdList)
                                    {
                                        _autoCatergoryFilterIds += categoryId.ToString(CultureInfo.InvariantCulture);
                                        _autoCatergoryFilterIds += Delimiter;
                                    }
                                }
                                break;
                            case ContentType.Vendor:
                                if (SiteContext.Current.ArticleFilter.VendorIdList.Count > 0)
                                {
                                    foreach (int vendorId in SiteContext.Current.ArticleFilter.VendorIdList)
                                    {
                                        _vendorFilterIds += vendorId.ToString(CultureInfo.InvariantCulture);
                                        _vendorFilterIds += Delimiter;
                                    }
                                }
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Renders the product title.
        /// </summary>
        private void RenderProductTitle(HtmlTextWriter htmlTextWriter, Product product)
        {
            // Writes the title div and one anchor around the product name; the href, class, id and
            // target depend on the detail-page setting and the vendor and action lookups.
            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "title");
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            string urlText = string.Empty;
            string cssClass = string.Empty;
            bool newWindow = false;
            string trackingFieldId = string.Empty;
            // Without a detail-page setting the title always links to the product detail page.
            if (!string.IsNullOrEmpty(_redirectUrl))
            {
                if (_redirectUrl == "ProductDetail")
                {

                    urlText = GetProductDetailPageUrl(product);

                }
                else
                {
                    // Any value other than "ProductDetail" scans the vendor rows. The last
                    // manufacturer row becomes the primary vendor, and leads count as enabled if
                    // any vendor row enables them.
                    bool leadEnabled = false;
                    Vendor primaryVendor = null;
                    ProductVendorInformationCollection companies = _productService.GetProductVendorInformationByProductId(product.Id);
                    foreach (var company in companies)
                    {
                        if (company.ProductVendor != null)
                        {
                            if (company.Vendor != null)
                            {
                                if (company.ProductVendor.IsManufacturer)
                                {
                                    primaryVendor = company.Vendor;
                                }

                                if (_productService.LeadEnabled(company.ProductVendor.VendorId, company.ProductVendor.ProductId))
                                {
                                    leadEnabled = true;
                                }
                            }

                        }
                    }

                    // With no manufacturer among the vendors, urlText stays empty and the anchor
                    // is written with an empty href.
                    if (primaryVendor != null)
                    {
                        bool isAllActionsDisableProduct = _productService.IsAllActionsDisableProduct(product.Id);
                        bool isAllActionsDisableVendor = _productService.IsAllActionsDisable(primaryVendor.Id);
                        // If actions are disabled for either the product or its primary vendor,
                        // the title links to the detail page.
                        if (!isAllActionsDisableVendor && !isAllActionsDisableProduct)
                        {
                            // Must precede GetDefaultActionInformation, which reads
                            // _currentcategory to add the category attribute.
                            SetCurrentCategory(product.Id);
                            ActionInformation actionInformation = GetDefaultActionInformation(product.Id, primaryVendor.Id);
                            // With no default action, the title goes to the "PrimaryLeadForm" lead
                            // form when leads are enabled, otherwise to the detail page.
                            if (actionInformation == null)
                            {
                                if (leadEnabled)
                                {
                                    urlText = UrlBuilder.GetLeadFormUrl(SiteContext.Current.Site.Id, "PrimaryLeadForm", product.Id.ToString(CultureInfo.InvariantCulture), string.Empty);
                                }
                                else
                                {
                                    urlText = GetProductDetailPageUrl(product);
                                }
                            }
                            else if ((actionInformation.ActionContent != null) && (actionInformation.Action != null) && (actionInformation.ActionContent.Enabled))
                            {
                                // A click-through records tracking objects, links to the action
                                // URL with the "clickthrough" class and an id from the lead
                                // service, and opens a new window if the URL asks for one. If
                                // ActionUrl is null, urlText stays empty.
                                if (actionInformation.Action.ActionType == ActionType.Clickthrough)
                                {
                                    if (actionInformation.ActionUrl != null)
                                    {
                                        clickThroughTracking.AddTrackingObject(_currentcategory, product, primaryVendor, 0, null, 0, false,0);
                                        clickThroughTracking.AddTrackingObject(actionInformation.Action, false, false);
                                        urlText = actionInformation.ActionUrl.Url;
                                        cssClass = "clickthrough";
                                        trackingFieldId = _leadService.CreateClickthroughLinkId(product.Id, actionInformation.Action.Id, ModuleInstanceId, false, false);
                                        newWindow = actionInformation.ActionUrl.NewWindow;

                                    }
                                }
                                else if ((actionInformation.Action.ActionType == ActionType.LeadForm) && (leadEnabled))
                                {
                                    urlText = UrlBuilder.GetLeadFormUrl(SiteContext.Current.Site.Id, actionInformation.Action.Name, product.Id.ToString(CultureInfo.InvariantCulture), string.Empty);
                                }
                                else
                                {
                                    urlText = GetProductDetailPageUrl(product);
                                }
                            }
                            else
                            {
                                urlText = GetProductDetailPageUrl(product);
                            }
                        }
                        else
                        {
                            urlText = GetProductDetailPageUrl(product);
                        }
                    }
                }
            }
            else
            {
                urlText = GetProductDetailPageUrl(product);
            }
            // Only click-through links get an id, so the tracking script can find them.
            if (!string.IsNullOrEmpty(trackingFieldId))
            {
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Id, trackingFieldId);
            }
            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Href, urlText);
            // The class attribute is always written, and it is empty for non-click-through links.
            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, cssClass);
            if (newWindow)
            {
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Target, "_blank");
            }
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.A);
            htmlTextWriter.Write(product.Name);
            htmlTextWriter.RenderEndTag();
            htmlTextWriter.RenderEndTag();
        }

        /// <summary>
        /// Renders the product provider.
        /// </summary>
        private void RenderProductManufacturer(HtmlTextWriter htmlTextWriter, Product product)
        {
            
            // The vendor anchor has no href and is written even when no vendor name follows.
            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "vendorProductList");
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.A);

            // The vendor shown is the manufacturer's parent if it has one and that parent exists;
            // otherwise it is the manufacturer itself. Without a manufacturer no name is written.
            Vendor manufacturer = _productService.GetManufacturer(product.Id);
            Vendor parentVendor;
            // A manufacturer whose parent id points to a vendor that cannot be loaded falls back
            // to the manufacturer itself.
            if (manufacturer != null && manufacturer.ParentVendorId != null)
            {
                parentVendor = _productService.GetVendor(manufacturer.ParentVendorId.Value);
                if(parentVendor==null)
                {
                    parentVendor = manufacturer;
                }
             }
            else
            {
                parentVendor = manufacturer;
            }
            if (parentVendor != null)
            {
                htmlTextWriter.Write(parentVendor.Name);
            }
            htmlTextWriter.RenderEndTag();

        }

        /// <summary>
        /// Renders the product description.
        /// </summary>
        private void RenderProductDescription(HtmlTextWriter htmlTextWriter, Product product)
        {
            
            htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "descriptionProductList");
            htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.P);

            // Reads the product's "description" specification. A " - " placeholder keeps the
            // layout when it is missing.
            Specification specification = _productService.GetSpecification(ContentType.Product, product.Id, "description");
            if (specification != null)
            {
                // The default length is applied the first time a description is found and then
                // kept for the remaining products.
                if (_productDescriptionLength == 0)
                {
                    _productDescriptionLength = DefualtDescriptionSize;
                }

                // With a length of 200, a 250-character description prints its first 200
                // characters plus "...", while one of exactly 200 prints whole.
                if (specification.SpecificationValue.Length > _productDescriptionLength)
                {
                    htmlTextWriter.Write(specification.SpecificationValue.Substring(0, _productDescriptionLength));
                    htmlTextWriter.Write("...");
                }
                else
                {
                    htmlTextWriter.Write(specification.SpecificationValue);
                }
            }
            else
            {
                //Empty Rendering to make the column stay in its place.
                htmlTextWriter.Write(" - ");
            }
            htmlTextWriter.RenderEndTag();
            
        }

        /// <summary>
        /// Renders the product URL.
        /// </summary>
        private void RenderProductUrl(HtmlTextWriter htmlTextWriter, Product product)
        {
            // Fetches the URL for the current user's location; nothing is written when it is
            // missing or disabled.
            VerticalPlatform.Core.Data.Entities.Url productUrl = _productService.GetProductUrl(product.Id, SiteContext.Current.CurrentUser.Location);
            if (productUrl != null && (productUrl.Enabled))
            {
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Class, "url");
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Href, productUrl.UrlText);
                htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.A);
                htmlTextWriter.Write(productUrl.UrlName);
                htmlTextWriter.RenderEndTag();
                htmlTextWriter.RenderEndTag();
            }
        }

        /// <summary>
        /// Gets the content types that have been associated to this content.
        /// </summary>
        private string GetRelatedContent(Product product)
        {
            // Gets related-content HTML for the product and caches it when non-empty, so
            // RenderRelatedContentCell can write it.
            string urlString = RelatedArticleTypeList.GetRelatedContentTypeList(product, true, false,null);
            if (!string.IsNullOrEmpty(urlString))
            {
                // Dictionary.Add throws ArgumentException if the same product id is added twice in
                // one render.
                _relatedContents.Add(product.Id.ToString(CultureInfo.InvariantCulture), urlString);
            }
            return urlString;
        }

        /// <summary>
        /// Renders the related content cell.
        /// </summary>
        /// <param name="htmlWriter">The HTML writer.</param>
        /// <param name="productId">The product id.</param>
        private void RenderRelatedContentCell(HtmlTextWriter htmlWriter, int productId)
        {
            // Writes the cached HTML for this product inside a relatedContent div; with no cache
            // entry the div is empty.
            string key = productId.ToString(CultureInfo.InvariantCulture);
            string rowHtml = string.Empty;
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "relatedContent");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            if (_relatedContents.ContainsKey(key))
            {
                rowHtml = _relatedContents[key];
                htmlWriter.Write(rowHtml);
            }
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Gets the default action information.
        /// </summary>
        /// <param name="productId">The product id.</param>
        /// <param name="vendorId">The vendor id.</param>
        /// <returns></returns>
        private ActionInformation GetDefaultActionInformation(int productId, int vendorId)
        {
            // The action lookup is keyed by product, vendor, site and, when one was resolved, the
            // current category.
            Dictionary<ContentType, int> attributes = new Dictionary<ContentType, int>();
            attributes.Add(ContentType.Product, productId);
            attributes.Add(ContentType.Vendor, vendorId);
            if (_currentcategory != null)
            {
                attributes.Add(ContentType.Category, _currentcategory.Id);
            }
            attributes.Add(ContentType.Site, SiteContext.Current.Site.Id);
            return _leadService.GetDefaultActionInformation(attributes, SiteContext.Current.CurrentUser.Location, productId);
        }

        /// <summary>
        /// Create the startup scripts.
        /// </summary>
        private void AddStartupScripts()
        {
            // Registers the tracking code once per page under the key "ProductList"; if that key
            // is already present, this instance's code is not added.
            string script = clickThroughTracking.GetTrackingCode();
            if (!string.IsNullOrEmpty(script))
            {
                string key = "ProductList";
                if (!SiteContext.Current.PageScripts.ContainsKey(key))
                {
                    // On document ready, the clickThroughTrack plugin is attached to elements with
                    // class productListModule, followed by the collected tracking code.
                    string clicktrackScript = "$(document).ready(function() {$(\".productListModule\").clickThroughTrack({});});" + script;
                    SiteContext.Current.PageScripts.Add(key, clicktrackScript);
                }
            }
        }

        /// <summary>
        /// Sets the current category information.
        /// </summary>
        /// <param name="productId">The product id.</param>
        private void SetCurrentCategory(int productId)
        {
            // Takes the product's first category. When the product has none, _currentcategory
            // keeps its previous value.
            int categoryId = 0;
            ProductCategoryCollection productCategories = _categoryService.GetProductCategoriesForProduct(productId);
            if (productCategories.Count > 0)
            {
                categoryId = productCategories[0].CategoryId;
                _currentcategory = _categoryService.GetById(categoryId);
            }
        }


        private ProductCollection GetPublicProducts()
        {
            // Builds the query parameter from the filter fields. The empty collection with
            // TotalCount 0 is what callers get when no query runs.
            PublicProductListQueryParameter parameter = new PublicProductListQueryParameter();
            ProductCollection productCollection = new ProductCollection();
            productCollection.TotalCount = 0;
            parameter.SiteId = SiteContext.Current.Site.Id;
            // The query runs only when this becomes true. A missing max setting always sets it,
            // while a max of 0 or less sets it only if some filter is present.
            bool hasValidQueryParameters = false;

            // An enabled sub-home with filtering on limits results to its category and that
            // category's type.
            if ((_subHomeFilteringEnabled) && (_subHome != null) && (_subHome.Enabled))
            {
                parameter.SubHomeCategoryId = _subHome.CategoryId;
                Category subHomeCategory = _categoryService.GetById(_subHome.CategoryId);
                parameter.CategoryTypeId = (int)subHomeCategory.Type;
            }

            if (!string.IsNullOrEmpty(_autoCatergoryFilterIds))
            {
                parameter.AutoCategoryIds = _autoCatergoryFilterIds;
                hasValidQueryParameters = true;
            }

            if (!string.IsNullOrEmpty(_vendorFilterIds))
            {
                parameter.AutoVendorIds = _vendorFilterIds;
                hasValidQueryParameters = true;
            }

            if (!string.IsNullOrEmpty(_catergoryFilterIds))
            {
                parameter.ManualCategoryIds = _catergoryFilterIds;
                hasValidQueryParameters = true;
            }

            if (!string.IsNullOrEmpty(_displayFeatureProducts))
            {
                parameter.ManualProductIds = _displayFeatureProducts;
                hasValidQueryParameters = true;
            }

            if (!string.IsNullOrEmpty(_rankFilter))
            {
                parameter.ManualRanks = _rankFilter;
                hasValidQueryParameters = true;
            }

            // PagingEnabled is passed only when the paging setting was present.
            if (_pagingEnabled != null)
            {
                parameter.PagingEnabled = _pagingEnabled;
            }

            if (!string.IsNullOrWhiteSpace(_productSortBy))
            {
                int sortByFieldId = 0;
                // A sort value that does not parse sends 0 as the sort field id.
                Int32.TryParse(_productSortBy, out sortByFieldId);
                parameter.SortByFieldId = sortByFieldId;
            }

            if (!string.IsNullOrWhiteSpace(_productListMaxNumberofProducts))
            {
                int maxnumberofproducts = 0;
                Int32.TryParse(_productListMaxNumberofProducts, out maxnumberofproducts);
                parameter.MaxNumberOfProducts = maxnumberofproducts;
                if (maxnumberofproducts > 0)
                {
                    hasValidQueryParameters = true;
                }
            }
            else
            {
                parameter.MaxNumberOfProducts = 20;
                hasValidQueryParameters = true;
            }
            // The current user's location country flags are passed to the query.
            parameter.Flag1 = SiteContext.Current.CurrentUser.Location.CountryFlag1;
            parameter.Flag2 = SiteContext.Current.CurrentUser.Location.CountryFlag2;
            parameter.Flag3 = SiteContext.Current.CurrentUser.Location.CountryFlag3;
            parameter.Flag4 = SiteContext.Current.CurrentUser.Location.CountryFlag4;
            // The row range comes from the top pager, which SetPagerValuesBeforeRetrievingProducts
            // configures only when paging is enabled.
            parameter.StartIndex = pagerTop.StartingRowNumber;
            parameter.EndIndex = pagerTop.EndingRowNumber;
            if (hasValidQueryParameters)
            {
                productCollection = _productService.GetPublicProducts(parameter);
            }

            // If nothing matched under sub-home filtering, the query is retried with the sub-home
            // category as the automatic category filter, replacing any earlier value; the other
            // criteria are kept.
            if ((productCollection.Count == 0) && (hasValidQueryParameters) && (_subHomeFilteringEnabled) && (_subHome != null) && (_subHome.Enabled))
            {
                parameter.AutoCategoryIds = _subHome.CategoryId.ToString(CultureInfo.InvariantCulture);
                productCollection = _productService.GetPublicProducts(parameter);
            }

            return productCollection;
        }
        #endregion

        /// <summary>
        /// These fields are bound by ASP.NET to the server controls with matching ids in the
        /// control's markup.
        /// </summary>
        protected Pager pagerTop;
        protected Literal ltlSortSectionTop;
        protected Literal ltlProductList;
        protected Pager pagerBottom;
    }
}
