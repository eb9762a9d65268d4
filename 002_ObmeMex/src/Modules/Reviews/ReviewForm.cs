/*
 * Runs a multi-page review submission form. OnInit reads the form definition chosen by the cid
 * query value and renders the page named by a posted hidden field. Each valid submit either
 * creates the review article on page 0 or updates it on later pages, uploads attached files, then
 * renders the next page or redirects to a thank-you URL. The article id is kept in both a hidden
 * field and view state, and updates and uploads run only when the two agree. Product and vendor
 * ids come from the query string or submitted fields and pre-fill content pickers and the
 * thank-you URL.
 */
namespace ObmeMex.Modules.Reviews
{
    #region

    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    using VerticalPlatform.Core.Constants;
    using VerticalPlatform.Core.Data;
    using VerticalPlatform.Core.Data.CompositeEntities;
    using VerticalPlatform.Core.Data.Collections;
    using VerticalPlatform.Core.Data.Entities;
    using VerticalPlatform.Core.Databases;
    using VerticalPlatform.Core.Helpers;
    using VerticalPlatform.Core.Services;
    using VerticalPlatform.Core.Web;
    using VerticalPlatform.UI.Forms.Core;
    using MelraDex.Web;
    using MelraDex.Web.Providers;

    using ObmeMex.Modules.Forms;

    using Form = VerticalPlatform.Core.Data.Entities.Form;
    using Field = VerticalPlatform.Core.Data.Entities.Field;

    #endregion

    public class ReviewForm : BaseForm, IBreadcrumbProvider
    {
        #region Private Members

        /// <summary>
        /// The same instance is returned on every GetBreadcrumb call, so the values set there
        /// persist on it.
        /// </summary>
        private Breadcrumb _breadcrumb = new Breadcrumb();
        public const string ProductFieldName = "Product";
        private const string VendorFieldName = "Vendor";
        private Form _currentForm;
        /// <summary>
        /// Null means no explicit choice was made, and IsCreateRegisteredUserForAuthor then falls
        /// back to a site setting.
        /// </summary>
        private bool? _createRegisteredUserForAuthor;

        protected PlaceHolder reviewForm;
        protected HiddenField contentIdField;
        protected HiddenField currentPageField;
        protected HiddenField productIdField;
        protected HiddenField vendorIdField;

        /// <summary>
        /// Page index from the posted hidden field, 0 on a first request or when the posted value
        /// isn't numeric. It reads Request rather than the field, so after NextPage writes page 2
        /// into the field, this still returns the posted 1 for the rest of the request.
        /// </summary>
        private int CurrentPage
        {
            get
            {
                int currentPage = 0;
                int pageFieldValue;
                if (IsPostBack && Int32.TryParse(Request[this.currentPageField.UniqueID], out pageFieldValue))
                {
                    currentPage = pageFieldValue;
                }

                return currentPage;
            }
        }

        /// <summary>
        /// Loads the definition once per request instance; a null result is cached as null too, so
        /// RetrieveForm runs again on each access until it finds a form.
        /// </summary>
        private Form CurrentForm
        {
            get
            {
                if (this._currentForm == null)
                {
                    this._currentForm = this.RetrieveForm();
                }

                return this._currentForm;
            }
        }
        /// <summary>
        /// A missing cid counts as "1". The result is passed to the article service as the review
        /// type id.
        /// </summary>
        private int ContentId
        {
            get
            {
                int currentContentId = 0;
                var cid = Request.QueryString["cid"] ?? "1";

                if (!string.IsNullOrWhiteSpace(cid))
                {
                    currentContentId = Int32.Parse(cid, CultureInfo.InvariantCulture);
                }

                return currentContentId;
            }
        }

        /// <summary>
        /// The product id if it was bound to the product tied with the review added on the review form
        /// </summary>
        private int? ProductId
        {
            // Once the hidden field holds a value, the posted field wins over the query string.
            // Otherwise "pid" is parsed and copied into the field, so it survives postbacks. For
            // example, pid=42 stores "42" and returns 42, while a missing or non-numeric pid
            // clears the field and returns null.
            get
            {
                if (string.IsNullOrEmpty(productIdField.Value))
                {
                    int pid;
                    string productId = Request.QueryString["pid"];
                    if (int.TryParse(productId, out pid))
                    {
                        productIdField.Value = pid.ToString(CultureInfo.InvariantCulture);
                        return Int32.Parse(productIdField.Value, CultureInfo.InvariantCulture);
                    }

                    productIdField.Value = null;
                    return null;
                }

                return Int32.Parse(productIdField.Value, CultureInfo.InvariantCulture);
            }
            set
            {
                // Null, zero and negative values are ignored, leaving any earlier id in place.
                if (value > 0)
                {
                    productIdField.Value = value.ToString();
                }
            }
        }

        /// <summary>
        /// The vendor id if it was bound to the vendor tied with the review added on the review form
        /// </summary>
        private int? VendorId
        {
            // Same pattern as ProductId, but taken from the "vendor" query key and kept in its own
            // hidden field.
            get
            {
                if (string.IsNullOrEmpty(vendorIdField.Value))
                {
                    int vid;
                    string vendorId = Request.QueryString["vendor"];
                    if (int.TryParse(vendorId, out vid))
                    {
                        vendorIdField.Value = vid.ToString(CultureInfo.InvariantCulture);
                        return Int32.Parse(vendorIdField.Value, CultureInfo.InvariantCulture);
                    }

                    vendorIdField.Value = null;
                    return null;
                }

                return Int32.Parse(vendorIdField.Value, CultureInfo.InvariantCulture);
            }
            set
            {
                if (value > 0)
                {
                    vendorIdField.Value = value.ToString();
                }
            }
        }

        public bool? CreateRegisteredUserForAuthor
        {
            get { return _createRegisteredUserForAuthor; }
            set { _createRegisteredUserForAuthor = value; }
        }

        /// <summary>
        /// An explicit CreateRegisteredUserForAuthor wins. Otherwise the site setting must be
        /// exactly "True", so "true" or "TRUE" give false.
        /// </summary>
        public bool IsCreateRegisteredUserForAuthor
        {
            get
            {
                var isCreateRegisteredUserForAuthor = false;
                if (CreateRegisteredUserForAuthor.HasValue)
                {
                    isCreateRegisteredUserForAuthor = CreateRegisteredUserForAuthor.Value;
                }
                else
                {
                    string settingValue = GetSetting("CreateRegisteredUserForAuthor", "False");
                    if (!string.IsNullOrEmpty(settingValue) && settingValue == "True")
                    {
                        isCreateRegisteredUserForAuthor = true;
                    }
                }

                return isCreateRegisteredUserForAuthor;
            }
        }

        #endregion

        protected override void OnInit(EventArgs e)
        {
            // Title, form type and the upload limit are set before RenderForm, so they are in
            // place when the form controls are built. Building the controls during Init lets their
            // posted values load on postback.
            base.OnInit(e);

            Title = "Write a review.";
            FormType = ContentType.Review;
            MaxFilesInFileuploader = 5;
            RenderForm();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        #region Private Methods

        private Form RetrieveForm()
        {
            Form retrievedForm = null;

            // A non-numeric cid leaves the form null, and RenderForm then renders nothing.
            var cid = Request.QueryString["cid"] ?? "1";

            int currentContentId;
            if (!string.IsNullOrWhiteSpace(cid) && Int32.TryParse(cid, out currentContentId))
            {
                retrievedForm = ServiceFactory.CreateService<FormService>().RetrieveForm(ContentType.Review, currentContentId);
            }

            return retrievedForm;
        }

        private void RenderForm()
        {
            if (CurrentForm != null)
            {
                FormPlaceholder = reviewForm;
                // The stored definition is deserialized into the UI form model before the page
                // given by CurrentPage is rendered into the placeholder.
                VerticalPlatform.UI.Forms.Core.Form form = VerticalPlatform.UI.Forms.Core.Form.Deserialize(CurrentForm.Definition);
                RenderForm(form, CurrentPage);
            }
        }

        // Logic to use if the form has multipages
        protected override void Submit()
        {
            // For a three-page form, page 0 creates the article, page 1 updates it, and page 2
            // updates it and then redirects because _numberOfPages equals 2 + 1. Uploads run after
            // the create or update, because they need the article id that step records.
            if (ValidateAndReadPostBackData())
            {
                if (CurrentPage == 0)
                {
                    CreateArticle(formData);
                }
                else
                {
                    UpdateArticle(formData);
                }

                UploadFiles();
                NextPage();
            }
            else
            {
                // The validation messages are encoded and embedded inside a single-quoted script
                // string.
                string script = string.Format("VP.Forms.BaseForm.ShowPageError('{0}');",
                                              HttpUtility.JavaScriptStringEncode("Validation Failed. " + validationMessages));
                SiteContext.Current.PageScripts.Add("ReviewForm", script);
            }
        }

        // Method to create the article for first page
        private void CreateArticle(Dictionary<int, FieldInfo> submittedFormData)
        {
            // The new id goes into the hidden field for the next postback and into view state so
            // UpdateArticle and UploadFiles can check that the posted id is the one this form
            // created.
            if (this.ContentId > 0)
            {
                int reviewId = this.GenerateReviewArticle(null, this.ContentId, submittedFormData);
                contentIdField.Value = reviewId.ToString(CultureInfo.InvariantCulture);
                ViewState["ReviewId"] = reviewId;
            }
        }

        // Method to update the article for other pages
        private void UpdateArticle(Dictionary<int, FieldInfo> submittedFormData)
        {
            int reviewId;
            // A posted id that differs from the one in view state, or a missing one, causes no
            // update.
            if (Int32.TryParse(contentIdField.Value, out reviewId) && reviewId > 0 && this.ContentId > 0
                && ViewState["ReviewId"] as int? == reviewId)
            {
                this.GenerateReviewArticle(reviewId, ContentId, submittedFormData);
            }
        }

        private void NextPage()
        {
            // CurrentPage is still the posted page here, so on the last page CurrentPage + 1
            // equals the page count. Otherwise the next index is written to the hidden field and
            // that page is rendered in place.
            if (_numberOfPages == CurrentPage + 1) // if there is no next page, i.e. this is the last page...
            {
                // NOTE: ProductId and VendorId will be null / zero if the review form was submitted without a product
                Response.Redirect(UrlBuilder.GetReviewFormThankYouUrl(ProductId, VendorId));
            }
            else
            {
                var page = CurrentPage + 1;
                currentPageField.Value = page.ToString(CultureInfo.InvariantCulture);
                VerticalPlatform.UI.Forms.Core.Form form = VerticalPlatform.UI.Forms.Core.Form.Deserialize(CurrentForm.Definition);
                RenderForm(form, page);
            }
        }

        private void UploadFiles()
        {
            int contentId;
            // Uploads are skipped until an article id exists, and for an id other than the one this
            // form created. Each file is sent under that content id using its uploadedFiles key as
            // the name.
            if (int.TryParse(contentIdField.Value, out contentId) && contentId > 0
                && ViewState["ReviewId"] as int? == contentId)
            {
                using (var client = new VPMedia.VpMediaService())
                {
                    client.AuthenticationValue = new VPMedia.Authentication()
                    {
                        Token = System.Configuration.ConfigurationManager.AppSettings["MediaSiteAuthToken"]
                    };

                    var srcCode = SiteContext.Current.Site.Code;

                    // Each uploaded file is sent separately under the same content id.
                    foreach (string key in uploadedFiles.Keys)
                    {
                        client.UploadImageToContentFolder(srcCode, 4, contentId, key, uploadedFiles[key]);
                    }
                }
            }
        }
        /// <summary>
        /// Generates a review article based on the articleId.
	    ///
	    /// If the articleId is 0 or null, it generate a new article.  IF the ID is passed, it creates and instance on
	    /// that Id and overwrites the existing one.
	    /// </summary>
	    /// <param name="articleId">Nullable integer value to represent the Article ID</param>
        public int GenerateReviewArticle(int? articleId, int reviewTypeId, Dictionary<int, FieldInfo> submittedFormData)
        {
            // The submitted dictionary's keys are dropped, and only the FieldInfo values reach the
            // article service.
            var articlService = ServiceFactory.CreateService<ArticleService>();
	    var fieldInfoCollection = new FieldInfoCollection();

	    foreach (var kvp in submittedFormData.Values)
	    {
		fieldInfoCollection.Add(kvp);
	    }

	    // In the case where either product id or vendor id is specified
	    // then update the product id and / or vendor id for the form.
	    var productFieldInfo = fieldInfoCollection.FirstOrDefault(x => x.FieldEntity.FieldText == ProductFieldName);
	    if(productFieldInfo != null)
	    {
		int prodId;
		if(int.TryParse(productFieldInfo.FieldValue, out prodId))
		{
		    this.ProductId = prodId;
		}
	    }

	    // Vendor ids follow the same rules as the product lookup above, matching the "Vendor"
	    // field text.
	    var vendorFieldInfo = fieldInfoCollection.FirstOrDefault(x => x.FieldEntity.FieldText == VendorFieldName);
	    if(vendorFieldInfo!= null)
	    {
		int vendorId;
		if(int.TryParse(vendorFieldInfo.FieldValue, out vendorId))
		{
		    this.VendorId = vendorId;
		}
	    }

	    // The returned id is the one the service created or updated. CreateArticle stores it, and
	    // UpdateArticle ignores it.
	    return articlService.GenerateReviewArticle(articleId, reviewTypeId, fieldInfoCollection, this._userFieldInformationCollection, IsCreateRegisteredUserForAuthor, GetProfileEditUrl());
        }

        private string GetProfileEditUrl()
        {

            string profileEditUrl = null;

            if (IsCreateRegisteredUserForAuthor)
            {
                profileEditUrl = string.Format("{0}://{1}{2}",
                                               Request.Url.Scheme,
                                               Request.Url.Authority,
                                               UrlProvider.GenerateNavigateUrl("UserProfile", null, SiteContext.Current.Site.Id)
                                               );
            }

            return profileEditUrl;
        }

        #endregion

        protected override void PopulateContentPickerValues(VerticalPlatform.UI.Forms.Core.Field field, TextBox textBox, HiddenField hiddenField)
        {
            // The base picker values are set first, and then a product or vendor known from the
            // query or a submitted field overwrites them.
            base.PopulateContentPickerValues(field, textBox, hiddenField);

            if (FormType == ContentType.Review)
            {
                // Only pickers for product content are filled, and only for a positive id. The
                // visible text is the product name with HTML tags removed and entities decoded,
                // and the hidden field gets the id.
                if (this.ProductId != null && this.ProductId.Value > 0 && field.ContentTypeId == (int)ContentType.Products)
                {
                    Product product = this._productService.GetProduct(this.ProductId.Value);
                    if (product != null)
                    {
                        textBox.Text = HttpUtility.HtmlDecode(StringHelper.RemoveHtmlTags(product.Name));
                        hiddenField.Value = product.Id.ToString(CultureInfo.InvariantCulture);
                    }
                }
            }

            if (FormType == ContentType.Review)
            {
                if (this.VendorId != null && this.VendorId.Value > 0 && field.ContentTypeId == (int)ContentType.Vendors)
                {
                    Vendor vendor = this._productService.GetVendor(this.VendorId.Value);
                    if (vendor != null)
                    {
                        textBox.Text = HttpUtility.HtmlDecode(StringHelper.RemoveHtmlTags(vendor.Name));
                        hiddenField.Value = vendor.Id.ToString(CultureInfo.InvariantCulture);
                    }
                }
            }
        }

        protected override void LoadReviewAuthor()
        {
            base.LoadReviewAuthor();

            // Runs only when the base left no author. The placeholder Author is replaced for a
            // profile with a positive Id by the first author on this site whose email matches the
            // public user's. That lookup may set ReviewAuthor back to null, and with no public
            // user the email searched is an empty string.
            if (ReviewAuthor == null)
            {
                ReviewAuthor = new Author();

                var articleService = ServiceFactory.CreateService<ArticleService>();

                // When no profile is loaded yet, InitializeUserProfile runs before the profile's
                // Id is read.
                if (_userProfile == null)
                {
                    InitializeUserProfile();
                }
                if (_userProfile.Id > 0)
                {
                    var puser = _userService.GetPublicUser(_userProfile.PublicUserId);
                    ReviewAuthor = articleService.GetAuthors(puser == null ? string.Empty : puser.Email)
                        .FirstOrDefault(a => a.SiteId == SiteId);
                }
            }
        }

        protected override void SetReviewAuthorData(TextBox control, Field field)
        {
            base.SetReviewAuthorData(control, field);

            // Authors without a positive Id, such as the placeholder created in LoadReviewAuthor,
            // leave the base values untouched. Only the four predefined field types below are
            // overwritten.
            if (ReviewAuthor != null && ReviewAuthor.Id > 0)
            {
                if (FormType == ContentType.Review)
                {
                    switch ((PredefinedFieldType)field.PredefinedFieldId.Value)
                    {
                        case PredefinedFieldType.FirstName:
                            control.Text = ReviewAuthor.FirstName;
                            break;
                        case PredefinedFieldType.LastName:
                            control.Text = ReviewAuthor.LastName;
                            break;
                        case PredefinedFieldType.Organization:
                            control.Text = ReviewAuthor.Organization;
                            break;
                        case PredefinedFieldType.Email:
                            control.Text = ReviewAuthor.Email;
                            break;
                    }
                }
            }
        }

        protected override void SetReviewAuthorData(DropDownList control, Field field)
        {
            base.SetReviewAuthorData(control, field);

            // A selection is made only when the salutation text or the country id resolves to a
            // stored item; otherwise the base selection stays.
            if (ReviewAuthor != null && ReviewAuthor.Id > 0)
            {
                if (FormType == ContentType.Review)
                {
                    switch ((PredefinedFieldType)field.PredefinedFieldId.Value)
                    {
                        case PredefinedFieldType.Salutation:
                            var salutation = _userService.GetSalutationBySalutaionText(ReviewAuthor.Title);
                            if (salutation != null)
                            {
                                control.SelectedValue = salutation.Id.ToString(CultureInfo.InvariantCulture);
                            }
                            break;
                        case PredefinedFieldType.Country:
                            if (ReviewAuthor.CountryId.HasValue)
                            {
                                var country = _locationService.GetCountry(ReviewAuthor.CountryId.Value);
                                if (country != null)
                                {
                                    control.SelectedValue = country.Id.ToString(CultureInfo.InvariantCulture);
                                }
                            }
                            break;
                    }
                }
            }
        }

        public Breadcrumb GetBreadcrumb()
        {
            // Uses the current page's name and keeps it from being shown as a trailing item.
            _breadcrumb.CurrentPage = SiteContext.Current.CurrentPage.Name;
            _breadcrumb.IsDisplayCurrentPageAtTheEnd = false;

            return _breadcrumb;
        }
    }
}
