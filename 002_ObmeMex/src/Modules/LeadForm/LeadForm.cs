using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using MelraDex.Web;
using VerticalPlatform.UI.Forms.Core;
using MelraDex.Web.UI;
using VerticalPlatform.Core;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Collections.ParameterCollections;
using VerticalPlatform.Core.Data;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Web;
using VerticalPlatform.Core.Web.Providers;
using VerticalPlatform.Core.Data.Entities.Parameters;
using VerticalPlatform.Core.Helpers;
using VerticalPlatform.Messaging.Models;
using MelraDex.Web.Providers;
using VerticalPlatform.Caching;
using VerticalPlatform.Core.Services;
using System.Globalization;
using System.IO;
using Action = VerticalPlatform.Core.Data.Entities.Action;
using Panel = VerticalPlatform.UI.Forms.Core.Panel;
using Form = VerticalPlatform.UI.Forms.Core.Form;
using Field = VerticalPlatform.Core.Data.Entities.Field;
using FormField = VerticalPlatform.UI.Forms.Core.Field;

namespace ObmeMex.Modules.LeadForm
{
    /// <summary>
    /// Page module that drives the lead form; it also supplies a breadcrumb for product requests
    /// and the analytics object collected while the request runs.
    /// </summary>
    public class LeadForm : BaseForm, IBreadcrumbProvider, IWebAnalyticsProvider
    {
        /// <summary>
        /// Prefix for the page-script keys added in AddVendorwiseScripts, so each vendor tracking
        /// script gets a distinct key.
        /// </summary>
        private const string JavascriptKey = "LeadForm";

        private LeadService _leadService = ServiceFactory.CreateService<LeadService>();
        /// <summary>
        /// Zero means not yet resolved; the CategoryId getter replaces it with the catid value or
        /// with -1 when catid is absent.
        /// </summary>
        private int _categoryId = 0;
        private Category _category;
        /// <summary>
        /// Zero means not yet resolved; the LeadTypeId getter fills it from the module setting or
        /// the ltid query value.
        /// </summary>
        private int _leadTypeActionId = 0;
        private Action _leadTypeAction;
        private int _pageId;
        private int _formId;
        /// <summary>
        /// Product id to position pairs parsed from the ppim query value on first use by
        /// ProductMatrixPosition.
        /// </summary>
        private Dictionary<int, int> _matrixPosition = new Dictionary<int, int>();
        /// <summary>
        /// Set by RenderPlaceholder when the selected-products checkboxes were rendered;
        /// ValidateAndReadPostBackData then reads the checkboxes instead of taking every product.
        /// </summary>
        private bool _isSelectedProductsRendered;
        private VerticalPlatform.Core.Data.Entities.LeadForm _leadForm;
        private string _contentIdsString;
        private bool _isUserLogged = false;
        /// <summary>
        /// Holds a generated password only when registration is required and no password was
        /// posted; EmailPassword sends it to the new user.
        /// </summary>
        private string _password;
        private bool _registrationRequired;
        /// <summary>
        /// Nullable overrides: null means the matching module setting decides, a value wins over
        /// the setting.
        /// </summary>
        private bool? _registrationRequiredToSubmitLead;
        private bool? _isClientSidePagingEnabled;
        private bool? _sendConfirmationEmail;
        private string _redirectUrl;
        /// <summary>
        /// Cached stored information of the signed-in user; stays null for anonymous visitors.
        /// </summary>
        private PublicUserInformation _userInformation;
        /// <summary>
        /// User information built from the posted form during SubmitLead and used by the save,
        /// emails and cookies that follow.
        /// </summary>
        private PublicUserInformation _updateUserInformation;
        private LeadInformation _leadInformation;
        private ProductCollection _products;
        private ProductCollection _selectedProducts;
        /// <summary>
        /// Ensures the panels collected in _blankPanels are rendered as editable panels only once
        /// per request.
        /// </summary>
        private bool _isBlankPanelsAddedToForm;
        /// <summary>
        /// Panels of a signed-in user's stored-info section that had an empty input; they are
        /// rendered again as normal editable panels so the user can fill the gaps.
        /// </summary>
        private List<Panel> _blankPanels = new List<Panel>();
        /// <summary>
        /// Cache for LeadRequestContentType; null until the first read.
        /// </summary>
        private ContentType? _leadRequestType;
        private VendorCollection _leadRequestedVendors;
        /// <summary>
        /// Set when no lead form could be found, which makes IsEmpty report true.
        /// </summary>
        private bool _isEmpty;
        protected PlaceHolder phDownloadContent;
        protected PlaceHolder phContent;
        protected Label lblMessage;
        protected HiddenField hdnLeadIds;
        protected HiddenField hdnUserId;
        protected HiddenField hdnLeadForm;
        protected HiddenField hdnCurrentPage;
        protected Button btnHiddenLeadSubmit;
        protected HiddenField hdnIsNewUser;
        private EmailService _emailService = ServiceFactory.CreateService<EmailService>();
        private MediaService _mediaService = ServiceFactory.CreateService<MediaService>();
        private CategoryService _categoryService = ServiceFactory.CreateService<CategoryService>();
        private WebAnalytics _webAnalytics = new WebAnalytics();
        private Breadcrumb _breadCrumb = new Breadcrumb();

        /// <summary>
        /// Category of the request. Example: catid=12 gives 12; no catid gives -1, which tells
        /// SetCategory to derive the category from the first enabled product.
        /// </summary>
        public int CategoryId
        {
            get
            {
                if (_categoryId == 0)
                {
                    if (!String.IsNullOrEmpty(Request.QueryString["catid"]))
                    {
                        // int.Parse throws FormatException when catid is not a number. A catid of
                        // 0 leaves the field at 0, so the query is parsed again on each read.
                        _categoryId = int.Parse(Request.QueryString["catid"], CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        _categoryId = -1;
                    }
                }
                return _categoryId;
            }
            set
            {
                _categoryId = value;
            }
        }

        /// <summary>
        /// Null makes SetIsRegistrationRequired read the LeadFormRegisterRequiredToLeadSubmit
        /// setting and the rnr query value instead.
        /// </summary>
        public bool? RegistrationRequiredToSubmitLead
        {
            get
            {
                return _registrationRequiredToSubmitLead;
            }
            set
            {
                _registrationRequiredToSubmitLead = value;
            }
        }

        /// <summary>
        /// Null makes SetBaseClassProperties fall back to the LeadFormPagingOnClientSide setting;
        /// InjectModuleInfo sets this to true.
        /// </summary>
        public bool? ClientSidePagingEnabled
        {
            get
            {
                return _isClientSidePagingEnabled;
            }
            set
            {
                _isClientSidePagingEnabled = value;
            }
        }

        /// <summary>
        /// Null makes IsSendConfirmationEmail use the LeadFormSendConfirmationEmail setting.
        /// </summary>
        public bool? ConfirmationEmailSend
        {
            get
            {
                return _sendConfirmationEmail;
            }
            set
            {
                _sendConfirmationEmail = value;
            }
        }

        /// <summary>
        /// When set, RedirectToLeadSubmitLandingPage uses this URL ahead of the redirect setting
        /// and the action's landing page.
        /// </summary>
        public string RedirectUrl
        {
            get
            {
                return _redirectUrl;
            }
            set
            {
                _redirectUrl = value;
            }
        }

        /// <summary>
        /// When set, it is shown as a download link to new users between pages, and it makes
        /// absolute redirect URLs receive the lead parameters.
        /// </summary>
        public string DownloadContentUrl { get; set; }

        /// <summary>
        /// Passed on as the aid parameter when redirecting to a configured URL.
        /// </summary>
        public int EmbeddedArticleId { get; set; }

        public override bool IsEmpty
        {
            get { return _isEmpty; }
        }

        public string DownloadContentLinkText { get; set; }

        /// <summary>
        /// Comma-separated content ids (or "All") the lead is for. The LeadFormContentType setting
        /// chooses the query key: pid for products, vendor for vendors, catid for categories, the
        /// site id for home; when this gives nothing, cids is used.
        /// </summary>
        public string ContentIdsString
        {
            get
            {
                // Only a non-empty result is cached, so an empty result is worked out again on
                // each read.
                if (string.IsNullOrEmpty(_contentIdsString))
                {
                    var contentType = GetSetting("LeadFormContentType");
                    int contentTypeValue;
                    if ((!string.IsNullOrEmpty(contentType)) && int.TryParse(contentType, out contentTypeValue) && contentTypeValue != 0)
                    {
                        switch ((ContentType)contentTypeValue)
                        {
                            case ContentType.Product:
                                _contentIdsString = Request.QueryString["pid"];
                                break;
                            case ContentType.Vendor:
                                _contentIdsString = Request.QueryString["vendor"];
                                break;
                            case ContentType.Category:
                                _contentIdsString = Request.QueryString["catid"];
                                break;
                            case ContentType.Home:
                                // For the home content type the site id itself is the content id.
                                _contentIdsString = SiteId.ToString(CultureInfo.InvariantCulture);
                                break;
                        }
                    }
                    if (string.IsNullOrEmpty(_contentIdsString))
                    {
                        _contentIdsString = Request.QueryString["cids"];
                    }
                }
                return _contentIdsString;
            }
            set
            {
                _contentIdsString = value;
            }
        }

        /// <summary>
        /// Parses ppim as comma-separated productId_position pairs. Example: "101_3,205_7" gives
        /// {101: 3, 205: 7}; malformed pairs are skipped, and a repeated product id makes
        /// Dictionary.Add throw ArgumentException.
        /// </summary>
        public Dictionary<int, int> ProductMatrixPosition
        {
            get
            {
                // Parsing runs again on later reads whenever the dictionary is still empty, such
                // as when every pair was malformed.
                if (_matrixPosition.Count == 0 && !string.IsNullOrEmpty(Request.QueryString["ppim"]))
                {
                    string[] pairs = Request.QueryString["ppim"].Split(new char[] { ',' });
                    foreach (string pair in pairs)
                    {
                        int productId;
                        int pos;
                        string[] keyVal = pair.Split(new char[] { '_' });
                        if (keyVal.Length == 2 && int.TryParse(keyVal[0], out productId) && int.TryParse(keyVal[1], out pos))
                        {
                            _matrixPosition.Add(productId, pos);
                        }
                    }
                }
                return _matrixPosition;
            }
        }

        /// <summary>
        /// Lead action id: a positive LeadFormLeadType setting wins, else the ltid query value,
        /// else 0. With 0, GetLeadForm does nothing and no form is rendered.
        /// </summary>
        public int LeadTypeId
        {
            get
            {
                if (_leadTypeActionId == 0)
                {
                    string leadTypeActionId = GetSetting("LeadFormLeadType");
                    int typeActionId;
                    if ((!string.IsNullOrEmpty(leadTypeActionId)) && int.TryParse(leadTypeActionId, out typeActionId) && typeActionId > 0)
                    {
                        _leadTypeActionId = typeActionId;
                    }
                    else if (!String.IsNullOrEmpty(Request.QueryString["ltid"]))
                    {
                        // int.Parse throws FormatException for a non-numeric ltid.
                        _leadTypeActionId = int.Parse(Request.QueryString["ltid"], CultureInfo.InvariantCulture);
                    }
                    else //RequestService action
                    {
                        _leadTypeActionId = 0;
                    }
                }
                return _leadTypeActionId;
            }
            set
            {
                _leadTypeActionId = value;
            }
        }

        public bool RemovePageTitle { get; set; }

        public bool IsEmbeddedInArticle { get; set; }

        #region Properties

        /// <summary>
        /// Single vendor id from the vendor query value; zero or negative gives null. A non-numeric
        /// or comma-separated value makes int.Parse throw.
        /// </summary>
        public int? VendorId
        {
            get
            {
                if (!String.IsNullOrEmpty(Request.QueryString["vendor"]))
                {
                    int vendorId = int.Parse(Request.QueryString["vendor"], CultureInfo.InvariantCulture);
                    if (vendorId <= 0)
                    {
                        return null;
                    }
                    return vendorId;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Reads cids as one model id; zero or negative gives null, and a non-numeric value makes
        /// int.Parse throw.
        /// </summary>
        public int? ModelId
        {
            get
            {
                if (!String.IsNullOrEmpty(Request.QueryString["cids"]))
                {
                    int modelId = int.Parse(Request.QueryString["cids"], CultureInfo.InvariantCulture);
                    if (modelId <= 0)
                    {
                        return null;
                    }
                    return modelId;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Defaults to true. Without a property value, only the exact setting text "False" turns
        /// the email off; "false" or anything else keeps it on.
        /// </summary>
        public bool IsSendConfirmationEmail
        {
            get
            {
                bool isSendConfirmationEmail = true;
                if (ConfirmationEmailSend.HasValue)
                {
                    isSendConfirmationEmail = ConfirmationEmailSend.Value;
                }
                else
                {
                    var moduleValue = GetSetting("LeadFormSendConfirmationEmail", "True");
                    if (!string.IsNullOrEmpty(moduleValue) && moduleValue == "False")
                    {
                        isSendConfirmationEmail = false;
                    }
                }

                return isSendConfirmationEmail;
            }
        }

        /// <summary>
        /// True only when the ilt query value parses as a boolean true; it skips the content-level
        /// action check in ValidateRenderingSelectedProducts and GetProductLeadFormInformation.
        /// </summary>
        private bool IgonreLeadTypeValidation
        {
            get
            {
                if (!string.IsNullOrEmpty(Request.QueryString["ilt"]))
                {
                    bool result = false;
                    if (bool.TryParse(Request.QueryString["ilt"], out result))
                    {
                        return result;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Fetched once per request; a null result from GetAction is fetched again on the next
        /// read.
        /// </summary>
        private Action LeadTypeAction
        {
            get
            {
                if (_leadTypeAction == null)
                {
                    _leadTypeAction = _leadService.GetAction(LeadTypeId);
                }
                return _leadTypeAction;
            }
        }

        /// <summary>
        /// Content type the lead is for: a non-zero LeadFormContentType setting wins, then a
        /// numeric ctid value, else Product. The value is cached on first read, and any integer is
        /// cast without checking that it names a ContentType.
        /// </summary>
        private ContentType LeadRequestContentType
        {
            get
            {
                if (_leadRequestType == null)
                {
                    _leadRequestType = ContentType.Product;
                    var contentType = Request.QueryString["ctid"];
                    var moduleContentType = GetSetting("LeadFormContentType");
                    int contentTypeValue;

                    if ((!String.IsNullOrEmpty(moduleContentType)) && int.TryParse(moduleContentType, out contentTypeValue) && contentTypeValue != 0)
                    {
                        _leadRequestType = (ContentType)contentTypeValue;
                    }
                    else
                    {
                        int queryStringcontentTypeValue;
                        if ((!String.IsNullOrEmpty(contentType)) && int.TryParse(contentType, out queryStringcontentTypeValue))
                        {
                            _leadRequestType = (ContentType)queryStringcontentTypeValue;
                        }
                    }
                }

                return (ContentType)_leadRequestType;
            }
        }

        /// <summary>
        /// Null until PopulateLeadRequestedVendors runs, which OnInit does only for vendor
        /// requests.
        /// </summary>
        private VendorCollection LeadRequestedVendors
        {
            get { return _leadRequestedVendors; }
        }

        /// <summary>
        /// Builds the vendor list once from ContentIdsString: non-numeric ids are skipped, and only
        /// existing vendors that pass LeadEnabled(Vendor) are kept. Example: "4,x,9" looks up
        /// vendors 4 and 9.
        /// </summary>
        private void PopulateLeadRequestedVendors()
        {
            if (_leadRequestedVendors == null)
            {
                _leadRequestedVendors = new VendorCollection();
                foreach (var vendorId in ContentIdsString.Split(new char[] { ',' }))
                {
                    int id;
                    if (int.TryParse(vendorId, out id))
                    {
                        Vendor v = _productService.GetVendor(id);
                        if (v != null && LeadEnabled(v))
                        {
                            _leadRequestedVendors.Add(v);
                        }
                    }
                }
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Resolves the request in a fixed order: registration rule, content (products, model,
        /// vendors or category), category, base-class settings, current page, then the form itself
        /// and vendor scripts. An empty ContentIdsString ends in a 404; the elapsed time is logged
        /// as "Init" only when no exception is thrown.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            var stopWatch = new System.Diagnostics.Stopwatch();
            stopWatch.Start();
            base.OnInit(e);

            if (!String.IsNullOrEmpty(ContentIdsString))
            {
                SetIsRegistrationRequired();
                // Products are loaded before SetCategory because the category may be derived from
                // the first enabled product.
                if (LeadRequestContentType == ContentType.Product)
                {
                    SetProducts();
                    // A 404 here means later code that reads _products[0] always has at least one
                    // product.
                    if (_products.Count(p => p.Enabled) == 0)
                    {
                        throw new HttpException(404, "Page not found", 404);
                    }
                    SetCategory();

                    // Analytics are set only on the first request; on a submit GetLeadInformation
                    // sets them again with the selected products.
                    if (!IsPostBack)
                    {
                        SetWebAnalyticsVariables(_products, LeadOriginType.Category);
                        _webAnalytics.Events.Add("event7");
                    }
                }
                else if (LeadRequestContentType == ContentType.Model)
                {
                    SetModelProducts();

                    SetCategory();

                    if (!IsPostBack)
                    {
                        SetWebAnalyticsVariables(_products, LeadOriginType.Category);
                        _webAnalytics.Events.Add("event7");
                    }
                }
                else if (LeadRequestContentType == ContentType.Vendor)
                {
                    PopulateLeadRequestedVendors();
                    if (!IsPostBack)
                    {
                        SetVendorWebAnalyticsVariables();
                        _webAnalytics.Events.Add("event7");
                    }
                }
                else if (LeadRequestContentType == ContentType.Category)
                {
                    SetCategory();
                    // Category requests get an empty product list so later code that counts
                    // products does not meet null.
                    _products = new ProductCollection();
                }
                // Must run before RenderLeadForm, because it assigns the placeholder the form
                // renders into and the paging mode.
                SetBaseClassProperties();
                SetPageId();
                RenderLeadForm();
                // Runs after rendering, so the product checkboxes already exist when it reads the
                // posted data.
                AddVendorwiseScripts();
            }
            else
            {
                throw new HttpException(404, "Page not found", 404);
            }
            stopWatch.Stop();
            LogTime((int)stopWatch.ElapsedMilliseconds, "Init");
        }
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The title is set in OnLoad, after OnInit has chosen the form and products it depends
            // on.
            SetPageTitle();
        }

        /// <summary>
        /// For a signed-in user, panels flagged LoggedIn show the stored values read-only inside a
        /// "module storedInfo" item. Any other panel first triggers a one-time render of the
        /// collected blank panels (parent ids "bp_0", "bp_1" and so on) and is then rendered as an
        /// editable panel.
        /// </summary>
        protected override void RenderPanel(Panel panel, int level, int elementIndex, string pageId, string listId, string parentId)
        {
            if (_isUserLogged && panel.LoggedIn)
            {
                var cssClass = "module storedInfo";
                if (!String.IsNullOrEmpty(panel.CssClass))
                {
                    cssClass = cssClass + " " + panel.CssClass;
                }
                phContent.Controls.Add(new LiteralControl("<li class=\"" + cssClass + "\">"));
                RenderElementsForLoggedInUser(panel.Children, 1);
                phContent.Controls.Add(new LiteralControl("</li>"));
            }
            else
            {
                // Blank panels are collected while stored-info panels render, so they appear
                // before the first editable panel that comes after a stored-info panel.
                if (!_isBlankPanelsAddedToForm)
                {
                    for (int i = 0; i < _blankPanels.Count; i++)
                    {
                        base.RenderPanel(_blankPanels[i], 0, 0, pageId, string.Empty, "bp_" + i);
                    }
                    _isBlankPanelsAddedToForm = true;
                }
                base.RenderPanel(panel, level, elementIndex, pageId, listId, parentId);
            }
        }

        /// <summary>
        /// Writes one field of a stored-info panel as text. Input fields show the stored value with
        /// option texts rather than ids; hints and the wrapped information-text label appear only
        /// at level 1; a literal-text field becomes an "Update Your Information" link to the
        /// profile page unless the form is embedded in an article.
        /// </summary>
        private void RenderFieldForLoggedInUser(FormField formField, int level)
        {
            switch (formField.FieldType)
            {
                case FieldType.InformationText:
                    if (level == 1)
                    {
                        FormPlaceholder.Controls.Add(new LiteralControl("<label class=\"description\" >"));
                        FormPlaceholder.Controls.Add(new LiteralControl((formField.FieldText)));
                        FormPlaceholder.Controls.Add(new LiteralControl("</label>"));
                    }
                    else
                    {
                        FormPlaceholder.Controls.Add(new LiteralControl("<span>" + formField.FieldText + "</span>"));
                    }
                    break;
                case FieldType.TextBox:
                case FieldType.DropDownList:
                case FieldType.CheckBoxList:
                case FieldType.CheckBox:
                case FieldType.TextArea:
                case FieldType.RadioButtonList:
                    // Field metadata is loaded by id; a missing field writes nothing.
                    var f = _fieldService.GetField(formField.Id);
                    if (f != null)
                    {
                        FormPlaceholder.Controls.Add(new LiteralControl(GetUserFieldValue(f, false)));
                    }
                    break;
                case FieldType.Hint:
                    if (level == 1)
                    {
                        FormPlaceholder.Controls.Add(new LiteralControl("<p class=\"helper\">"));
                        FormPlaceholder.Controls.Add(new LiteralControl(formField.FieldText));
                        FormPlaceholder.Controls.Add(new LiteralControl("</p>"));
                    }
                    break;
                case FieldType.LiteralText:
                    Field literalField = _fieldService.GetField(formField.Id);
                    if (IsEmbeddedInArticle == false)
                    {
                        if (literalField != null)
                        {
                            string userProfileEditURL =
                                UrlProvider.GenerateNavigateUrl("UserProfile", null,
                                                                SiteContext.Current.Site.Id);
                            // The link carries ltid, cids and catid so the profile page can return
                            // to this lead form; it uses the backing fields, which hold the values
                            // resolved earlier in OnInit.
                            string categoryIds = string.Empty;
                            if (!(string.IsNullOrEmpty(Request.QueryString["cids"])))
                            {
                                categoryIds = HttpUtility.UrlEncode(Request.QueryString["cids"]);
                            }
                            phContent.Controls.Add(
                            new LiteralControl(string.Concat("<a href=" + "\"" + userProfileEditURL, "?ltid=",
                            _leadTypeActionId.ToString(), "&cids=", categoryIds,
                            "&catid=" + _categoryId.ToString() + "\">Update Your Information</a>")));
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Recursive renderer for a signed-in user's stored-info panel. Level 1 panels open a div
        /// and list; level 2 panels become list items, with a single literal-text child marked
        /// "update"; deeper panels only recurse, and fields go to RenderFieldForLoggedInUser.
        /// </summary>
        protected void RenderElementsForLoggedInUser(FormElement[] elements, int level)
        {
            for (int elementIndex = 0; elementIndex < elements.Length; elementIndex++)
            {
                if (elements[elementIndex] is Panel)
                {
                    Panel subPanel = elements[elementIndex] as Panel;
                    if (level == 1)
                    {
                        FormPlaceholder.Controls.Add(new LiteralControl("<div class=\"inputElements module\" >"));
                        FormPlaceholder.Controls.Add(new LiteralControl("<ul class=\"storedInfoList\" >"));
                    }

                    bool isBlankPanel = false;
                    if (level == 2)
                    {
                        // Means this is a secondary panel, render children inside li tags
                        if (subPanel.Children.Length == 1)
                        {
                            var field = subPanel.Children[0] as FormField;
                            if (field != null && field.FieldType == FieldType.LiteralText)
                            {
                                FormPlaceholder.Controls.Add(new LiteralControl("<li class=\"update\">"));
                            }
                            else
                            {
                                FormPlaceholder.Controls.Add(new LiteralControl("<li>"));
                            }
                        }
                        else
                        {
                            // A level 2 panel with several children that has any empty input is
                            // not shown here; IsPanelContainsBlankFields queues it for editable
                            // rendering instead.
                            isBlankPanel = IsPanelContainsBlankFields(subPanel);
                            if (!isBlankPanel)
                            {
                                FormPlaceholder.Controls.Add(new LiteralControl("<li>"));
                            }
                        }
                    }
                    // A skipped blank panel adds neither content nor its closing tag, which keeps
                    // the list items balanced.
                    if (!isBlankPanel && subPanel.Children.Length != 0)
                    {
                        RenderElementsForLoggedInUser(subPanel.Children, level + 1);
                    }
                    if (level == 1)
                    {
                        FormPlaceholder.Controls.Add(new LiteralControl("</ul></div>"));
                    }
                    if (level == 2 && !isBlankPanel)
                    {
                        FormPlaceholder.Controls.Add(new LiteralControl("</li>"));
                    }
                }
                else if (elements[elementIndex] is FormField)
                {
                    var field = elements[elementIndex] as FormField;
                    if (field != null)
                    {
                        RenderFieldForLoggedInUser(field, level);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true at the first direct child input field whose stored value is empty, adding
        /// the panel to _blankPanels exactly once before stopping. Non-input fields and nested
        /// panels are not inspected, and a panel with no children is never blank.
        /// </summary>
        private bool IsPanelContainsBlankFields(Panel panel)
        {
            bool isBlankPanel = false;
            if (panel.Children.Length != 0)
            {
                foreach (var element in panel.Children)
                {
                    var field = element as FormField;
                    if (field != null)
                    {
                        Field formFieldEntity;
                        switch (field.FieldType)
                        {
                            case FieldType.TextBox:
                            case FieldType.DropDownList:
                            case FieldType.CheckBoxList:
                            case FieldType.CheckBox:
                            case FieldType.TextArea:
                            case FieldType.RadioButtonList:
                                formFieldEntity = _fieldService.GetField(field.Id);
                                if (string.IsNullOrEmpty(GetUserFieldValue(formFieldEntity, false)))
                                {
                                    isBlankPanel = true;
                                    _blankPanels.Add(panel);
                                }
                                break;
                        }
                    }
                    if (isBlankPanel)
                    {
                        break;
                    }
                }

            }
            return isBlankPanel;
        }

        /// <summary>
        /// Handles only the selected-products placeholder, and only for non-vendor requests with
        /// products: it writes the product list with checkboxes and registers the client validation
        /// for it. isRequired is always false here.
        /// </summary>
        protected override void RenderPlaceholder(FormField formField, string listId, string parentId, out bool isRequired)
        {
            isRequired = false;
            Field formFieldEntity = _fieldService.GetField(formField.Id);
            if (formFieldEntity != null && LeadRequestContentType != ContentType.Vendor)
            {
                if (formFieldEntity.PredefinedFieldId == (int)PredefinedFormFieldId.SelectedProducts && _products.Count > 0)
                {
                    phContent.Controls.Add(new LiteralControl("<div class=\"leadFormProductList\">"));
                    phContent.Controls.Add(new LiteralControl("<h3>Selected Products</h3>"));

                    // The GetSetting defaults "2", "100" and "5" normally win; the literal 2, 200
                    // and 5 below apply only if a setting comes back empty. A non-numeric setting
                    // makes Convert.ToInt32 throw.
                    string numberOfRelatedProductsWithImages = GetSetting("NumberOfSelectedProductsWithImagesInLeadForm", "2");
                    string descriptionLengthSetting = GetSetting("LeadFormSelectedProductsDescriptionLength", "100");
                    string numberOfProductsToRenderSetting = GetSetting("LeadFormNumberOfProductsToShowInitially", "5");
                    int numberOfProductsToRender = 5;
                    int relatedProductsWithImages = 2;
                    int descriptionLength = 200;
                    IEnumerable<Product> relatedProducts = new ProductCollection();
                    IEnumerable<Product> remainingProducts = new ProductCollection();
                    if (!string.IsNullOrEmpty(numberOfRelatedProductsWithImages))
                    {
                        relatedProductsWithImages = System.Convert.ToInt32(numberOfRelatedProductsWithImages, CultureInfo.InvariantCulture);
                    }
                    if (!string.IsNullOrEmpty(descriptionLengthSetting))
                    {
                        descriptionLength = System.Convert.ToInt32(descriptionLengthSetting, CultureInfo.InvariantCulture);
                    }
                    if (!string.IsNullOrEmpty(numberOfProductsToRenderSetting))
                    {
                        numberOfProductsToRender = System.Convert.ToInt32(numberOfProductsToRenderSetting, CultureInfo.InvariantCulture);
                    }

                    // Example: 8 products with 5 shown first puts products 1 to 5 in the main list
                    // and 3 to 8... that is, the last 3, in the collapsible "more" block with its
                    // toggle link.
                    if (_products.Count > numberOfProductsToRender)
                    {
                        relatedProducts = _products.Take(numberOfProductsToRender);
                        // Skip then Take of the remaining count yields every product after the
                        // first numberOfProductsToRender.
                        remainingProducts = _products.Skip(numberOfProductsToRender).Take(_products.Count - numberOfProductsToRender);
                    }
                    else
                    {
                        relatedProducts = _products;
                    }

                    foreach (var product in relatedProducts)
                    {
                        ValidateRenderingSelectedProducts(product, relatedProductsWithImages, descriptionLength);
                    }
                    if (remainingProducts.Any())
                    {
                        phContent.Controls.Add(new LiteralControl("<div class=\"leadFormMoreProductList\">"));
                        foreach (var product in remainingProducts)
                        {
                            ValidateRenderingSelectedProducts(product, relatedProductsWithImages, descriptionLength);
                        }
                        phContent.Controls.Add(new LiteralControl("</div>"));
                        phContent.Controls.Add(new LiteralControl("<div class=\"leadFormSelectedProductListActions\"><a href=\"#\" class=\"leadFormMoreProductListMoreLink\" onclick=\"VP.Forms.LeadForm.ToggleMoreProducts(); return false;\">More</a></div>"));
                    }
                    
                    phContent.Controls.Add(new LiteralControl("</div>"));
                    // listId and parentId let the client code find this list; the required message
                    // is JavaScript-encoded because it sits inside a quoted string.
                    _clientScripts.Append("isValid = VP.Forms.LeadForm.ValidateSelectedProductList('" + listId + "','" + parentId + "','" + HttpUtility.JavaScriptStringEncode(formField.RequiredErrorMessage) + "') && isValid;");
                    // Tells ValidateAndReadPostBackData that the visitor may have unticked
                    // products.
                    _isSelectedProductsRendered = true;
                }
            }
        }

        /// <summary>
        /// Renders a product only when it is enabled, its actions are not all disabled, at least
        /// one vendor link has actions and leads enabled, and, unless ilt is true, the lead action
        /// is enabled at product, manufacturer, category and site level.
        /// </summary>
        public void ValidateRenderingSelectedProducts(Product product, int numberOfRelatedProductsWithImages, int descriptionLength)
        {
            if (product.Enabled)
            {
                int manufacturerId = 0;
                bool rendered = false;

                ProductVendorCollection productVendors = _productService.GetProductVendorsByProductId(product.Id);
                rendered = false;
                if (!_productService.IsAllActionsDisableProduct(product.Id))
                {
                    foreach (ProductVendor productVendor in productVendors)
                    {
                        if (productVendor.IsManufacturer)
                        {
                            // With several manufacturer links the last one in the list wins.
                            manufacturerId = productVendor.VendorId;
                        }
                        if (!_productService.IsAllActionsDisable(productVendor.VendorId) && _productService.LeadEnabled(productVendor.VendorId, productVendor.ProductId))
                        {
                            rendered = true;
                        }
                    }
                }
                if (rendered && !IgonreLeadTypeValidation && !IsLeadActionEnableInContentLevels(product.Id, manufacturerId))
                {
                    rendered = false;
                }
                if (rendered)
                {
                    RenderSelectedProducts(phContent, product, numberOfRelatedProductsWithImages, descriptionLength);
                }
            }
        }

        /// <summary>
        /// Writes one product row: name, a pre-checked checkbox with id "chkProduct_{productId}"
        /// that ValidateAndReadPostBackData finds by that id, then the optional parts listed in
        /// LeadFormSelectedProductsDisplaySettings.
        /// </summary>
        private void RenderSelectedProducts(PlaceHolder phContentData, Product product, int noOfProductsWithImages, int descriptionLength)
        {
            // Position in the full product list, not among rendered rows; with 2 image slots only
            // products at list positions 0 and 1 can show an image.
            int index = _products.IndexOf(product);
            string[] displaySettings = null;
            string settingValue = GetSetting("LeadFormSelectedProductsDisplaySettings");

            if (!string.IsNullOrEmpty(settingValue))
            {
                // The setting is a pipe-separated list of integer codes; each is parsed and cast
                // to ProductDisplaySetting, and their order sets the output order. A non-numeric
                // part makes int.Parse throw.
                displaySettings = settingValue.Split(new char[] { '|' });
            }

            CheckBox checkBox = new CheckBox
            {
                ID = "chkProduct_" + product.Id.ToString(),
                Checked = true,
                CssClass = "selectedProduct"
            };

            phContentData.Controls.Add(new LiteralControl("<div class=\"leadFormProductListItem\">"));
            phContentData.Controls.Add(new LiteralControl("<span class=\"productCol\">"));
            phContentData.Controls.Add(new LiteralControl(product.Name));
            phContentData.Controls.Add(new LiteralControl("</span>"));
            phContentData.Controls.Add(new LiteralControl("<span class=\"checkboxCol\">"));
            phContentData.Controls.Add(checkBox);
            phContentData.Controls.Add(new LiteralControl("</span>"));
            
            if (displaySettings != null)
            {
                foreach (var setting in displaySettings)
                {
                    ProductDisplaySetting displaySetting = (ProductDisplaySetting)int.Parse(setting, CultureInfo.InvariantCulture);
                    switch (displaySetting)
                    {
                        case ProductDisplaySetting.Description:
                            Specification spec = _productService.GetSpecification(ContentType.Product, product.Id, "description");
                            if (spec != null)
                            {
                                // Longer descriptions are cut to descriptionLength by the
                                // HTML-aware truncation and followed by "...".
                                if (spec.SpecificationValue.Length > descriptionLength)
                                {
                                    phContentData.Controls.Add(new LiteralControl("<p>" + VerticalPlatform.Core.Web.UI.HtmlHelper.TruncateHtml(spec.SpecificationValue, descriptionLength, "") + "...</p>"));
                                }
                                else
                                {
                                    phContentData.Controls.Add(new LiteralControl("<p>" + spec.SpecificationValue + "</p>"));
                                }
                            }
                            break;
                        case ProductDisplaySetting.ImageThumb:
                            if (index < noOfProductsWithImages)
                            {
                                string imageSource = string.Empty;
                                string noImageHeight = "232";

                                var mediaSite = SiteContext.Current.Site;
                                // Image choice falls back from the product image to the
                                // manufacturer image to the site's default matrix image.
                                if (product.HasImage)
                                {
                                    imageSource = _mediaService.GetContentImage(mediaSite, ContentType.Product,
                                                                   product.Id,ThumbImagesSize.Medium);
                                }
                                else
                                {
                                    Vendor manufacturer = _productService.GetManufacturer(product.Id);
                                    if (manufacturer.HasImage)
                                    {
                                        imageSource = _mediaService.GetContentImage(mediaSite, ContentType.Vendor,
                                                                       manufacturer.Id, ThumbImagesSize.Medium);
                                    }
                                    else
                                    {
                                        const string path = "matrixdefault";
                                        string defaultResultImage = _mediaService.GetPublicSiteMediaContentImageAppPath(SiteContext.Current.Site.Code, path, ThumbImagesSize.Medium);
                                        imageSource = ResolveUrl(defaultResultImage);
                                    }
                                }

                                if (!string.IsNullOrEmpty(imageSource))
                                {
                                    phContentData.Controls.Add(new LiteralControl("<img src=\"" + imageSource + "\" alt=\"" + product.Name + "\" width=\"" + noImageHeight +
                                                       "\">"));
                                }
                            }
                            break;
                    }
                }
            }
            phContentData.Controls.Add(new LiteralControl("</div>"));
        }

        /// <summary>
        /// Prefills a text box only for custom (non-predefined) fields whose content type is
        /// PublicUser, using the signed-in user's stored value.
        /// </summary>
        protected override void SetTextBoxValue(Field field, TextBox txtControl)
        {
            if (field.FieldContentType.HasValue)
            {
                if (!(field.PredefinedFieldId.HasValue))
                {
                    if (field.FieldContentType.Value == ContentType.PublicUser)
                    {
                        txtControl.Text = GetUserFieldValue(field, false);
                    }
                }
            }
        }

        /// <summary>
        /// Stored option ids come back comma-separated, e.g. "4,9", and each checkbox whose option
        /// id matches is ticked. The checkbox at index i is taken to belong to fieldOptions[i].
        /// </summary>
        protected override void SetCheckBoxListStatuses(Field field, FieldOptionCollection fieldOptions, System.Collections.ObjectModel.Collection<CheckBox> controlCollection)
        {
            string[] idArray = null;

            if (field.FieldContentType.HasValue)
            {
                if (!(field.PredefinedFieldId.HasValue))
                {
                    if (field.FieldContentType.Value == ContentType.PublicUser)
                    {
                        string fieldValue = GetUserFieldValue(field, true);

                        if (!string.IsNullOrEmpty(fieldValue))
                        {
                            idArray = fieldValue.Split(",".ToCharArray());
                        }

                        for (int i = 0; i < fieldOptions.Count; i++)
                        {
                            if (idArray != null)
                            {
                                if (idArray.Contains(fieldOptions[i].Id.ToString(CultureInfo.InvariantCulture)))
                                {
                                    controlCollection[i].Checked = true;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Selects the option whose value equals the stored option id; no stored value gives an
        /// empty selection.
        /// </summary>
        protected override void SetDropDownListValue(Field field, DropDownList control)
        {
            if (field.FieldContentType.HasValue)
            {
                if (!(field.PredefinedFieldId.HasValue))
                {
                    if (field.FieldContentType.Value == ContentType.PublicUser)
                    {
                        control.SelectedValue = GetUserFieldValue(field, true);
                    }
                }
            }
        }

        /// <summary>
        /// The client validator receives the visible and the hidden submit button ids; returning
        /// false from onclick stops the postback.
        /// </summary>
        protected override void SetLeadSubmitButtonClientEvents(Button control, string pageId)
        {
            string getClientCode = "return VP.Forms.LeadForm.ValidateLeadSubmit(false,'" + pageId + "','" + control.ClientID + "','" + btnHiddenLeadSubmit.ClientID + "')";
            control.Attributes.Add("onclick", getClientCode);
        }

        /// <summary>
        /// Ticks the first radio button whose option id equals the stored id; radio buttons line up
        /// with fieldOptions by index.
        /// </summary>
        protected override void SetRadioButtonListStatus(Field field, FieldOptionCollection fieldOptions, System.Collections.ObjectModel.Collection<RadioButton> controlCollection)
        {
            string fieldValue = string.Empty;

            if (field.FieldContentType.HasValue)
            {
                if (!(field.PredefinedFieldId.HasValue))
                {
                    if (field.FieldContentType.Value == ContentType.PublicUser)
                    {
                        fieldValue = GetUserFieldValue(field, true);

                        for (int i = 0; i < fieldOptions.Count; i++)
                        {
                            if (fieldOptions[i].Id.ToString(CultureInfo.InvariantCulture) == fieldValue)
                            {
                                controlCollection[i].Checked = true;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The email check on blur is added only for anonymous visitors when registration is
        /// required, the case where an existing login blocks submission.
        /// </summary>
        protected override void AddEmailValidation(TextBox txtControl, string listId)
        {
            if (!_isUserLogged && _registrationRequired)
            {
                txtControl.Attributes.Add("onblur", "VP.Forms.LeadForm.CheckEmail('" + txtControl.ClientID + "')");
            }
        }
        /// <summary>
        /// This method is used to get the corresponding value of the field entity.
        /// It is used to populate a textbox, dropdown etc.
        /// </summary>
        /// <param name="field"></param>
        /// <param name="isAddIdAsValue"></param>
        /// <returns></returns>
        protected override string GetUserFieldValue(Field field, bool isAddIdAsValue)
        {
            // Stays empty when no user is signed in or the field is null, so anonymous visitors
            // get blank fields.
            string fieldValueText = string.Empty;
            if (UserInformation != null && field != null)
            {
                if (!field.PredefinedFieldId.HasValue)
                {
                    fieldValueText = GetCustomUserFieldValue(field, isAddIdAsValue);
                }
                else
                {
                    fieldValueText = GetPredefinedUserFieldValue(field);
                }
            }
            return fieldValueText;
        }
        /// <summary>
        /// Reads the posted page, saves the user's custom fields (only once LeadUserId is known
        /// from an earlier submit) and moves to the next page.
        /// </summary>
        protected override void ShowNextPage()
        {
            var validatedAndReadPostBackData = ValidateAndReadPostBackData();

            SaveUserFields();

            NextPage();
        }

        /// <summary>
        /// Steps back one server-side page, records it in the hidden page field and renders it
        /// again, keeping the logged-out form when hdnLeadForm is "0". Page 0 does nothing.
        /// </summary>
        protected override void ShowPreviousPage()
        {
            if (_pageId > 0)
            {
                _pageId--;
                hdnCurrentPage.Value = _pageId.ToString(CultureInfo.InvariantCulture);
                bool isUseLoggedOutForm = false;
                if (hdnLeadForm.Value == "0")
                {
                    isUseLoggedOutForm = true;
                }
                RenderLeadForm(_pageId, isUseLoggedOutForm);
            }
        }

        /// <summary>
        /// Validates the posted page, then updates the stored profile and custom fields of the user
        /// from an earlier submit and advances; errors are shown by prepending an item to the form
        /// list.
        /// </summary>
        protected override void Submit()
        {
            var key = "LeadFormSubmit";

            var validatedAndReadPostBackData = ValidateAndReadPostBackData();

            // Product requests need a selected-product list before anything is saved.
            if (_selectedProducts == null && LeadRequestContentType == ContentType.Product)
            {
                var script = "$(\".formList\").prepend(\"<li id='errorMessage'>Leads Disabled for the product(s).</li>\");";
                // One fixed script key per message, so at most one error script of this kind is
                // added per request.
                SiteContext.Current.PageScripts.Add(key, script);
                return;
            }

            if (validatedAndReadPostBackData)
            {
                UpdateUserData();

                SaveUserFields();

                NextPage();
            }
            else
            {
                var script = "$(\".formList\").prepend(\"<li id='errorMessage'>Validation Failed.</li>\");";
                SiteContext.Current.PageScripts.Add(key, script);
            }
        }

        /// <summary>
        /// For anonymous, registration-required submissions on the two configured legacy sites,
        /// finds an existing user by the posted email and copies its user, profile and field record
        /// ids into the new information, so it refers to the stored records.
        /// </summary>
        private void MergeUserDataForLegacySites()
        {
            if (!_isUserLogged && _registrationRequired)
            {
                if (SiteId == Configuration.DCSiteId || SiteId == Configuration.OWebSiteId) //DC-OWEB
                {
                    string email = _updateUserInformation.Login.Email;
                    var user = _userService.GetPublicUser(SiteId, email);

                    if (user != null)
                    {
                        _updateUserInformation.Login.PublicUserId = user.Id;
                        _updateUserInformation.User.Id = user.Id;

                        PublicUserProfile profile = _userService.GetUserProfile(user.Id);
                        if (profile != null)
                        {
                            _updateUserInformation.Profile.Id = profile.Id;
                        }

                        _updateUserInformation.Profile.PublicUserId = user.Id;
                        foreach (var userField in _updateUserInformation.Fields)
                        {
                            PublicUserField publicUserField = _userService.GetPublicUserField(user.Id, userField.UserField.FieldId);
                            if (publicUserField != null)
                            {
                                userField.UserField.Id = publicUserField.Id;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Strips single quotes, commas and line breaks so a message fits in the single-quoted
        /// argument of ShowPageError. Example: "Can't save,\nretry" becomes "Cant saveretry".
        /// </summary>
        private string FormatJavascriptArgument(string arg)
        {
            var result = new System.Text.StringBuilder(arg);
            result.Replace("'", String.Empty);
            result.Replace(",", String.Empty);
            result.Replace("\r\n", string.Empty);
            result.Replace("\n", string.Empty);

            return result.ToString();
        }

        /// <summary>
        /// Final submission: builds user and lead information, merges legacy user ids, saves,
        /// stores the marketing value, does the post-submit work and queues vendor deployment, then
        /// advances. ModuleException, DataException and NullReferenceException are logged and shown
        /// on the page without advancing; other exceptions propagate.
        /// </summary>
        protected override void SubmitLead()
        {
            var validatedAndReadPostBackData = ValidateAndReadPostBackData();
            const string key = "LeadFormSubmitLead";
            if (validatedAndReadPostBackData)
            {
                bool hasError = false;
                try
                {
                    _updateUserInformation = GetUserInformation();
                    _leadInformation = GetLeadInformation();
                    MergeUserDataForLegacySites();

                    if (_isUserLogged)
                    {
                        // The third argument is false for signed-in users and true for anonymous
                        // visitors.
                        _leadService.SaveLeadInformation(_updateUserInformation, _leadInformation, false);
                    }
                    else
                    {
                        _leadService.SaveLeadInformation(_updateUserInformation, _leadInformation, true);
                        if (_numberOfPages > 1 && _registrationRequired && IsEmbeddedInArticle == false)
                        {
                            // Recorded only for multi-page forms that require registration and are
                            // not embedded in an article.
                            _webAnalytics.Events.Add("event2");//Register user when reg is mandatory
                        }
                    }
                    ReadAndUpdateMarketingUrlText();

                    DoPostLeadSubmitWork();
                    DeployLeadVendor(_leadInformation);
                }
                catch (ModuleException ex)
                {
                    Log.Error(ex);
                    hasError = true;
                    var script = "VP.Forms.BaseForm.ShowPageError('" + FormatJavascriptArgument(ex.Message) + "');";
                    SiteContext.Current.PageScripts.Add(key, script);
                }
                catch (DataException ex)
                {
                    Log.Error(ex);
                    hasError = true;
                    var script = "VP.Forms.BaseForm.ShowPageError('" + FormatJavascriptArgument(ex.Message) + "');";
                    SiteContext.Current.PageScripts.Add(key, script);
                }
                catch (NullReferenceException ex)
                {
                    Log.Error(ex);
                    hasError = true;
                    var script = "VP.Forms.BaseForm.ShowPageError('" + FormatJavascriptArgument(ex.Message) + "');";
                    SiteContext.Current.PageScripts.Add(key, script);
                }
                // NextPage sits outside the try block, so its redirect is not caught by the
                // handlers above.
                if (!hasError)
                {
                    NextPage();
                }
            }
            else
            {
                // A product request with every product unticked gets the leads-disabled message
                // instead of the generic one.
                if (_selectedProducts != null && _selectedProducts.Count == 0 && LeadRequestContentType == ContentType.Product)
                {
                    var script = "VP.Forms.BaseForm.ShowPageError('Leads Disabled for the product(s).');";
                    SiteContext.Current.PageScripts.Add(key, script);
                    return;
                }
                var scriptNew = "VP.Forms.BaseForm.ShowPageError('Validation Failed.');";
                SiteContext.Current.PageScripts.Add(key, scriptNew);
            }
        }

        /// <summary>
        /// When mkt is present, stores its value in the site's custom user field whose text is
        /// exactly "Marketing Url String", creating the user field record if needed. It looks the
        /// user up by email, so it runs after the lead save; an empty mkt value is stored as empty.
        /// </summary>
        private void ReadAndUpdateMarketingUrlText()
        {
            string marketingUrlValue = Request.QueryString["mkt"];

            if (marketingUrlValue != null)
            {
                var field =
                         _fieldService.GetCustomUserFields(SiteId).FirstOrDefault(f => f.FieldText == "Marketing Url String");

                if (field != null)
                {

                    PublicUser user = _userService.GetPublicUser(this.SiteId, _updateUserInformation.User.Email);

                    if (user != null)
                    {

                        PublicUserField userfield = _userService.GetPublicUserField(user.Id, field.Id);
                        if (userfield == null)
                        {
                            userfield = new PublicUserField();

                            userfield.FieldId = field.Id;
                            userfield.Enabled = true;
                            userfield.PublicUserId = user.Id;

                        }
                        userfield.FieldValue = marketingUrlValue;
                        _userService.SavePublicUserField(userfield);
                    }
                }

            }
        }

        /// <summary>
        /// Postback target of the hidden button whose client id the submit button's onclick passes
        /// to the client validator.
        /// </summary>
        protected void btnHiddenLeadSubmit_Click(object sender, EventArgs e)
        {
            SubmitLead();
        }

        #endregion

        #region Methods
        /// <summary>
        /// Reads posted values per content type and returns whether the page is valid. Product
        /// requests first decide the selected products: ticked checkboxes when the list was
        /// rendered, else every product; none selected is invalid and skips the base validation.
        /// Model requests need a model id.
        /// </summary>
        protected override bool ValidateAndReadPostBackData()
        {
            bool isValid = true;
            if (LeadRequestContentType == ContentType.Product)
            {
                if (_isSelectedProductsRendered)
                {
                    _selectedProducts = new ProductCollection();
                    for (int index = 0; index < _products.Count; index++)
                    {
                        CheckBox checkBox = this.FindControl("chkProduct_" + _products[index].Id.ToString()) as CheckBox;
                        if (checkBox != null && checkBox.Checked)
                        {
                            _selectedProducts.Add(_products[index]);
                        }
                    }
                }
                else
                {
                    // Without the rendered list, the selected collection is the same object as
                    // _products.
                    _selectedProducts = _products;
                }
                if (_selectedProducts.Count == 0)
                {
                    isValid = false;
                }
                else
                {
                    isValid = base.ValidateAndReadPostBackData();
                }
            }
            else if (LeadRequestContentType == ContentType.Model)
            {
                if (ModelId != null)
                {
                    isValid = base.ValidateAndReadPostBackData();
                }
                else
                {
                    isValid = false;
                }
            }
            else if (LeadRequestContentType == ContentType.Vendor)
            {
                isValid = base.ValidateAndReadPostBackData();
            }
            else if (LeadRequestContentType == ContentType.Category)
            {
                isValid = base.ValidateAndReadPostBackData();
            }

            // A password mismatch fails the page even when every field passed.
            isValid &= ValidatePassword();

            return isValid;
        }

        /// <summary>
        /// Fails only when both password entries are non-blank and differ. Example: "abc"/"abd"
        /// fails; "abc" with a blank confirmation passes.
        /// </summary>
        private bool ValidatePassword()
        {
            bool isValid = true;
            if (!string.IsNullOrWhiteSpace(_userPassword) && !string.IsNullOrWhiteSpace(_userConfirmPassword)
                && _userPassword != _userConfirmPassword)
            {
                isValid = false;
            }
            return isValid;
        }

        /// <summary>
        /// Points the base form at phContent and sets paging: the ClientSidePagingEnabled property
        /// wins, then a setting of exactly "True", otherwise server-side paging.
        /// </summary>
        private void SetBaseClassProperties()
        {
            FormPlaceholder = phContent;
            if (ClientSidePagingEnabled.HasValue)
            {
                IsClientSidePaging = ClientSidePagingEnabled.Value;
            }
            else if (GetSetting("LeadFormPagingOnClientSide", "False") == "True")
            {
                IsClientSidePaging = true;
            }
            else
            {
                IsClientSidePaging = false;
            }
        }

        /// <summary>
        /// On postback the current page comes from the hidden field; a missing or non-numeric value
        /// makes Int32.Parse throw.
        /// </summary>
        private void SetPageId()
        {
            if (IsPostBack)
            {
                _pageId = Int32.Parse(Request[hdnCurrentPage.UniqueID], CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// A positive CategoryId loads that category. With -1 (no catid) the category is the first
        /// enabled category of the first enabled product and CategoryId is updated to it; 0 or
        /// other negative values leave _category null.
        /// </summary>
        private void SetCategory()
        {
            if (CategoryId > 0)
            {
                _category = _categoryService.GetById(CategoryId);
            }
            else if (CategoryId == -1 && _products.Count > 0)
            {
                Product product = _products.FirstOrDefault(P => P.Enabled);
                if (product != null)
                {
                    _category = GetCategoryForProduct(product.Id);
                    if (_category != null)
                    {
                        CategoryId = _category.Id;
                    }
                }
            }
        }

        /// <summary>
        /// Loads the request's products. "All" (any case) takes the category's products for the
        /// visitor's location and keeps only lead-eligible ones; otherwise each comma-separated id
        /// is loaded and missing products are skipped. A non-numeric id makes int.Parse throw.
        /// </summary>
        private void SetProducts()
        {

            var primaryProductCollection = new ProductCollection();
            var leadActionCollection = new List<ContentLeadActionLocation>();

            _products = new ProductCollection();

            if (string.Equals(this.ContentIdsString, "All", StringComparison.OrdinalIgnoreCase))
            {
                ProductCollection products = _productService.GetProductsByCategoryId(this.CategoryId, SiteContext.Current.CurrentUser.Location);
                primaryProductCollection = GetLeadEnabledProductCollection(products);
            }
            else
            {
                _products = new ProductCollection();

                this.ContentIdsString.Split(new char[] { ',' }).ToList()
               .ForEach(cid =>
               {
                   var product = _productService.GetProduct(int.Parse(cid, CultureInfo.InvariantCulture));

                   if (product != null)
                   {
                       primaryProductCollection.Add(product);
                   }
               });
            }

            //Read the location specific lead types from "ContentLeadActionLocation" and filter the products.
            leadActionCollection = _productService.GetLeadActionLocationCollectionByProductIdList(StringHelper.GetCommaSeparatedString<int>((primaryProductCollection.Select(p => p.Id)).ToList()))
                                    .Where(la => la.ActionId == LeadTypeAction.Id).ToList();

            primaryProductCollection
                .ToList()
                .ForEach(ppc =>
                {
                    var leadAction = leadActionCollection.FirstOrDefault(lac => lac.ContentId == ppc.Id);

                    if (leadAction != null)
                    {
                        // A product with a location rule for this lead action is kept only when
                        // some country flag word overlaps the visitor's; e.g. rule Flag1 = 4 and
                        // visitor CountryFlag1 = 6 gives 4 & 6 = 4, so it is kept. Products
                        // without a rule are always kept.
                        if (((leadAction.Flag1 & SiteContext.Current.CurrentUser.Location.CountryFlag1) > 0) ||
                        ((leadAction.Flag2 & SiteContext.Current.CurrentUser.Location.CountryFlag2) > 0) ||
                        ((leadAction.Flag3 & SiteContext.Current.CurrentUser.Location.CountryFlag3) > 0) ||
                        ((leadAction.Flag4 & SiteContext.Current.CurrentUser.Location.CountryFlag4) > 0))
                        {
                            _products.Add(ppc);
                        }
                    }
                    else
                    {
                        _products.Add(ppc);
                    }
                });
        }

        /// <summary>
        /// Model requests use the model's product as the only product and title the page "product
        /// name - catalog number". ModelId.Value throws InvalidOperationException when cids has no
        /// positive id.
        /// </summary>
        private void SetModelProducts()
        {
            _products = new ProductCollection();
            Model model = _productService.GetModel(ModelId.Value);
            Product product = _productService.GetProduct(model.ProductId);
            Title = product.Name + " - " + model.CatalogNumber;
            SiteContext.Current.CurrentPage.Title = Title;
            _products.Add(product);
        }

        /// <summary>
        /// The property wins when set. Otherwise a setting of "True" requires registration and
        /// rnr=true turns it off again; rnr=false or an invalid rnr leaves the setting's result.
        /// </summary>
        private void SetIsRegistrationRequired()
        {
            if (RegistrationRequiredToSubmitLead == null)
            {
                if (GetSetting("LeadFormRegisterRequiredToLeadSubmit", "False") == "True")
                {
                    _registrationRequired = true;
                }
                var registrationNotRequired = Request.QueryString["rnr"];
                bool registrationNotRequiredValue;
                if (!string.IsNullOrWhiteSpace(registrationNotRequired) && bool.TryParse(registrationNotRequired, out registrationNotRequiredValue))
                {
                    if (registrationNotRequiredValue)
                    {
                        _registrationRequired = false;
                    }
                }
            }
            else
            {
                _registrationRequired = RegistrationRequiredToSubmitLead.Value;
            }
        }

        /// <summary>
        /// Loaded lazily for the user id SecurityManager reports; while no user is signed in it
        /// stays null and is queried again on each read.
        /// </summary>
        private PublicUserInformation UserInformation
        {
            get
            {
                if (_userInformation == null)
                {
                    var securityManager = new SecurityManager();
                    var userId = securityManager.UserId;
                    if (userId > 0)
                    {
                        _userInformation = _userService.GetUserInformation(userId, this.SiteId);
                    }
                }
                return _userInformation;
            }
        }

        /// <summary>
        /// Chooses the lead form from the most specific level down: product or model preferences,
        /// the category, or the first requested vendor; then the default of the action's site; then
        /// the application default. A disabled form counts as none. _leadForm is not cleared first,
        /// so an earlier result in the same request stays unless a lookup replaces it.
        /// </summary>
        private void GetLeadForm(bool isUseLoggedOutForm)
        {
            if (this.LeadTypeId > 0)
            {
                bool loggedIn = _isUserLogged;
                // A signed-in user whose form was switched to logged-out mode (hdnLeadForm "0")
                // gets the logged-out variant.
                if (_isUserLogged && isUseLoggedOutForm)
                {
                    loggedIn = !isUseLoggedOutForm;
                }
                if (LeadRequestContentType == ContentType.Product)
                {
                    GetPreferenceLeadFormForProductType(loggedIn);
                }
                if (LeadRequestContentType == ContentType.Model)
                {
                    GetPreferenceLeadFormForModelType(loggedIn);
                }
                if (LeadRequestContentType == ContentType.Category)
                {
                    _leadForm = _leadService.GetLeadForm(LeadTypeId, ContentType.Category, _categoryId, loggedIn);
                }
                if (LeadRequestContentType == ContentType.Vendor && LeadRequestedVendors.Any())
                {
                    _leadForm = _leadService.GetLeadForm(LeadTypeId, ContentType.Vendor, LeadRequestedVendors[0].Id, loggedIn);
                }

                //If no lead form return/allocated then get the default lead form for the site
                if (_leadForm == null || !_leadForm.Enabled)
                {
                    Action action = _leadService.GetAction(LeadTypeId);
                    _leadForm = _leadService.GetLeadForm(LeadTypeId, ContentType.Home, action.SiteId, loggedIn);
                }
                
                //If no lead form return/allocated then get the default lead form for the application
                if (_leadForm == null || !_leadForm.Enabled)
                {
                    _leadForm = _leadService.GetApplicationLeadForm(loggedIn);
                }

                //If the no vendor profiles to render then don't display the default leadform
                if (LeadRequestContentType == ContentType.Vendor && LeadRequestedVendors.Any() &&
                    !_productService.ShouldRenderVendorProfileModule(LeadRequestedVendors[0].Id, VendorProfileDisplaySettings.LeadFormModule, SiteContext.Current.CurrentPage.Name))
                {
                    _leadForm = null;
                }
            }
        }

        /// <summary>
        /// Product preference chain: the product's own form when exactly one product was requested,
        /// then the vendor's form when the first product has exactly one enabled vendor, then the
        /// category's form, then for dynamic-matrix categories the site form of the
        /// "RequestService" lead action.
        /// </summary>
        private void GetPreferenceLeadFormForProductType(bool userLogged)
        {
            if (_products != null && _products.Count == 1)
            {
                _leadForm = _leadService.GetLeadForm(LeadTypeId, ContentType.Product, _products[0].Id, userLogged);
            }

            if (_leadForm == null || !_leadForm.Enabled)
            {
                VendorCollection vendors = _productService.GetVendorsByProductId(_products[0].Id);
                if (vendors.Count(V => V.Enabled) == 1)
                {
                    Vendor vendor = vendors.FirstOrDefault(V => V.Enabled);
                    _leadForm = _leadService.GetLeadForm(LeadTypeId, ContentType.Vendor, vendor.Id, userLogged);
                }
            }

            if (_leadForm == null || !_leadForm.Enabled)
            {
                _leadForm = _leadService.GetLeadForm(LeadTypeId, ContentType.Category, CategoryId, userLogged);
            }

            if (_leadForm == null || !_leadForm.Enabled)
            {
                if (_category != null && _category.MatrixType == MatrixType.Dynamic)
                {
                    Action action = _leadService.GetAction(SiteId, ActionType.Lead, "RequestService");
                    if (action != null)
                    {
                        _leadForm = _leadService.GetLeadForm(action.Id, ContentType.Home, SiteId, userLogged);
                    }
                }
            }
        }

        /// <summary>
        /// Model preference chain: the model's form, the product's form, the vendor's form when the
        /// product has exactly one enabled vendor, the category's form, then the "RequestService"
        /// site form for dynamic-matrix categories.
        /// </summary>
        private void GetPreferenceLeadFormForModelType(bool userLogged)
        {
            if (this.ModelId != null)
            {
                _leadForm = _leadService.GetLeadForm(LeadTypeId, ContentType.Model, (int)this.ModelId, userLogged);
            }

            if (_leadForm == null || !_leadForm.Enabled)
            {
                if (_products != null && _products.Count == 1)
                {
                    _leadForm = _leadService.GetLeadForm(LeadTypeId, ContentType.Product, _products[0].Id, userLogged);
                }
            }

            if (_leadForm == null || !_leadForm.Enabled)
            {
                VendorCollection vendors = _productService.GetVendorsByProductId(_products[0].Id);
                if (vendors.Count(V => V.Enabled) == 1)
                {
                    Vendor vendor = vendors.FirstOrDefault(V => V.Enabled);
                    _leadForm = _leadService.GetLeadForm(LeadTypeId, ContentType.Vendor, vendor.Id, userLogged);
                }
            }

            if (_leadForm == null || !_leadForm.Enabled)
            {
                _leadForm = _leadService.GetLeadForm(LeadTypeId, ContentType.Category, CategoryId, userLogged);
            }

            if (_leadForm == null || !_leadForm.Enabled)
            {
                if (_category != null && _category.MatrixType == MatrixType.Dynamic)
                {
                    Action action = _leadService.GetAction(SiteId, ActionType.Lead, "RequestService");
                    if (action != null)
                    {
                        _leadForm = _leadService.GetLeadForm(action.Id, ContentType.Home, SiteId, userLogged);
                    }
                }
            }
        }

        /// <summary>
        /// Entry render for OnInit: takes the current page and logged-out flag from the posted
        /// hidden fields and marks the user as signed in when stored information exists. Code that
        /// runs before this call sees _isUserLogged as false.
        /// </summary>
        private void RenderLeadForm()
        {
            int pageId = 0;
            if (IsPostBack)
            {
                pageId = Int32.Parse(Request[hdnCurrentPage.UniqueID], CultureInfo.InvariantCulture);
            }

            bool isUseLoggedOutLeadForm = false;
            if (IsPostBack && Request[hdnLeadForm.UniqueID] == "0")
            {
                isUseLoggedOutLeadForm = true;
            }
            if ((UserInformation != null))
            {
                _isUserLogged = true;
            }
            RenderLeadForm(pageId, isUseLoggedOutLeadForm);
        }

        /// <summary>
        /// Loads the chosen form, replaces the "[user]" token in its definition with the user's
        /// nickname or "first last" name, remembers the form id for the redirect's fid parameter
        /// and renders the requested page. Without a form the module is marked empty.
        /// </summary>
        private void RenderLeadForm(int pageId, bool isUseLoggedOutLeadForm)
        {
            GetLeadForm(isUseLoggedOutLeadForm);
            if (_leadForm != null)
            {
                if ((UserInformation != null))
                {
                    string userNickName = UserInformation.Nickname != null ?
                         UserInformation.Nickname.Nickname :
                         UserInformation.Profile.FirstName + ' ' + UserInformation.Profile.LastName;
                    _leadForm.Definition = _leadForm.Definition.Replace("[user]", userNickName);
                }
                _formId = _leadForm.Id;
                Form form = Form.Deserialize(_leadForm.Definition);
                RenderForm(form, pageId);
            }
            else
            {
                _isEmpty = true;
            }
        }

        /// <summary>
        /// First enabled category of the product, or null when it has none.
        /// </summary>
        private Category GetCategoryForProduct(int productId)
        {
            CategoryCollection categories = _categoryService.GetCategoriesByProductId(productId);
            if (categories.Count > 0)
            {
                return categories.FirstOrDefault(C => C.Enabled);
            }
            return null;
        }

        /// <summary>
        /// For product requests, unless LeadFormModifyPageTitle is false: several products with a
        /// titled form use that title; otherwise "product from manufacturer", using the parent
        /// vendor's name when the manufacturer has a parent that can be loaded; with no enabled
        /// product, the category name.
        /// </summary>
        private void SetPageTitle()
        {
            bool modifyPageTitle = GetBooleanSetting("LeadFormModifyPageTitle", true);

            if (LeadRequestContentType == ContentType.Product && modifyPageTitle)
            {
                if (_products.Count > 1 && !string.IsNullOrEmpty(_leadForm.Title))
                {
                    Title = _leadForm.Title;
                    SiteContext.Current.CurrentPage.Title = Title;
                }
                else
                {
                    Product product = _products.FirstOrDefault(P => P.Enabled);
                    if (product != null)
                    {
                        Vendor inputManufacturer = _productService.GetManufacturer(product.Id);

                        Vendor manufacturer;

                        if (inputManufacturer.ParentVendorId.HasValue)
                        {
                            manufacturer = _productService.GetVendor(inputManufacturer.ParentVendorId.Value);

                            if (manufacturer == null)
                            {
                                manufacturer = inputManufacturer;
                            }
                        }
                        else
                        {
                            manufacturer = inputManufacturer;
                        }

                        Title = product.Name + " from " + manufacturer.Name;
                        SiteContext.Current.CurrentPage.Title = Title;
                    }
                    else if (_category != null)
                    {
                        Title = _category.Name;
                        SiteContext.Current.CurrentPage.Title = _category.Name;
                    }
                }
            }
        }

        /// <summary>
        /// Adds each enabled product to the analytics, then the category and lead action.
        /// </summary>
        private void SetWebAnalyticsVariables(ProductCollection products, LeadOriginType origin)
        {
            foreach (var product in products)
            {
                if (product.Enabled)
                {
                    SetWebAnalyticsVariables(product, origin);
                }
            }

            SetCommonWebAnalyticsVariables();
        }

        /// <summary>
        /// Every call adds the product to the product list, while the vendor and origin
        /// dictionaries keep only the first entry per product id, so a product seen again keeps its
        /// first origin.
        /// </summary>
        private void SetWebAnalyticsVariables(Product product, LeadOriginType origin)
        {
            _webAnalytics.Products.Add(product);

            if (ProductMatrixPosition.ContainsKey(product.Id))
            {
                _webAnalytics.MatrixPosition.Add(product.Id, ProductMatrixPosition[product.Id]);
            }

            var vendor = _productService.GetManufacturer(product.Id);

            if (vendor != null && !_webAnalytics.Vendors.ContainsKey(product.Id))
            {
                _webAnalytics.Vendors.Add(product.Id, vendor);
            }

            if (!_webAnalytics.LeadOrigins.ContainsKey(product.Id))
            {
                _webAnalytics.LeadOrigins.Add(product.Id, origin);
            }
        }

        /// <summary>
        /// Model counterpart of the product overload, keyed by model id and using the manufacturer
        /// of the model's product.
        /// </summary>
        private void SetWebAnalyticsVariables(Model model, LeadOriginType origin)
        {
            _webAnalytics.Models.Add(model);
            var vendor = _productService.GetManufacturer(model.ProductId);

            if (vendor != null && !_webAnalytics.Vendors.ContainsKey(model.Id))
            {
                _webAnalytics.Vendors.Add(model.Id, vendor);
            }

            if (!_webAnalytics.LeadOrigins.ContainsKey(model.Id))
            {
                _webAnalytics.LeadOrigins.Add(model.Id, origin);
            }
        }

        private void SetCommonWebAnalyticsVariables()
        {
            if (_category != null)
            {
                _webAnalytics.CategoryId = _category.Id.ToString(CultureInfo.InvariantCulture);
                _webAnalytics.CategoryName = WebAnalytics.FormatWebAnalyticsVariable(_category.Name);
            }

            _webAnalytics.Action = this.LeadTypeAction;
        }

        /// <summary>
        /// Each vendor is represented by a placeholder product. The dictionaries use Add without a
        /// key check, so each placeholder product id must occur once per request.
        /// </summary>
        private void SetVendorWebAnalyticsVariables()
        {
            SetCommonWebAnalyticsVariables();

            foreach (var vendor in LeadRequestedVendors)
            {
                var product = _productService.GetDummyProductForVendor(vendor.Id);
                if (product != null)
                {
                    _webAnalytics.Products.Add(product);
                    _webAnalytics.Vendors.Add(product.Id, vendor);
                    _webAnalytics.LeadOrigins.Add(product.Id, LeadOriginType.Vendor);
                }
            }
        }

        /// <summary>
        /// Predefined fields come from the profile when there is one; without a profile only Email
        /// can be filled, from the login.
        /// </summary>
        private string GetPredefinedUserFieldValue(Field field)
        {
            string userFieldValue = string.Empty;
            if (UserInformation.Profile != null)
            {
                userFieldValue = GetUserFieldValue(field);
            }
            else
            {
                if (UserInformation.Login != null)
                {
                    if (field.PredefinedFieldId == (int)PredefinedFormFieldId.Email)
                    {
                        userFieldValue = UserInformation.Login.Email;
                    }
                }
                else
                {
                    userFieldValue = string.Empty;
                }
            }
            return userFieldValue;
        }

        /// <summary>
        /// Maps a predefined field id to the profile value; salutation and country ids are turned
        /// into their display text and unlisted ids give an empty string. Callers pass only fields
        /// whose PredefinedFieldId has a value, as the cast requires one.
        /// </summary>
        private string GetUserFieldValue(Field field)
        {
            var userValue = String.Empty;
            switch ((PredefinedFormFieldId)field.PredefinedFieldId)
            {
                case PredefinedFormFieldId.Salutation:
                    if (UserInformation.Profile.Salutation.HasValue)
                    {
                        var salutation = _userService.GetSalutation(UserInformation.Profile.Salutation.Value);
                        if (salutation != null)
                        {
                            userValue = salutation.Text;
                        }
                    }
                    break;
                case PredefinedFormFieldId.FirstName:
                    userValue = UserInformation.Profile.FirstName;
                    break;
                case PredefinedFormFieldId.LastName:
                    userValue = UserInformation.Profile.LastName;
                    break;

                case PredefinedFormFieldId.Address1:
                    userValue = UserInformation.Profile.AddressLine1;
                    break;
                case PredefinedFormFieldId.Address2:
                    userValue = UserInformation.Profile.AddressLine2;
                    break;
                case PredefinedFormFieldId.City:
                    userValue = UserInformation.Profile.City;
                    break;
                case PredefinedFormFieldId.State:
                    userValue = UserInformation.Profile.State;
                    break;
                case PredefinedFormFieldId.Country:
                    if (UserInformation.Profile.CountryId.HasValue)
                    {
                        var country = _locationService.GetCountry(UserInformation.Profile.CountryId.Value);
                        if (country != null)
                        {
                            userValue = country.Name;
                        }
                    }
                    break;
                case PredefinedFormFieldId.Email:
                    userValue = UserInformation.Login.Email;
                    break;
                case PredefinedFormFieldId.PostalCode:
                    userValue = UserInformation.Profile.PostalCode;
                    break;
                case PredefinedFormFieldId.PhoneNumber:
                    userValue = UserInformation.Profile.PhoneNumber;
                    break;
                case PredefinedFormFieldId.Company:
                    userValue = UserInformation.Profile.Company;
                    break;
            }
            return userValue;
        }

        /// <summary>
        /// Finds the user's stored record for this field. Option fields give the chosen options
        /// comma-joined, as ids when isAddIdAsValue is true (e.g. "4,9") or as option values
        /// otherwise; options that no longer exist are skipped. Other fields give the stored text.
        /// </summary>
        private string GetCustomUserFieldValue(Field field, bool isAddIdAsValue)
        {
            var userFieldValue = string.Empty;

            if (UserInformation.Fields != null)
            {
                var fieldInformation = UserInformation.Fields.FirstOrDefault(U => U.UserField.FieldId == field.Id);
                if (fieldInformation != null && fieldInformation.UserField != null)
                {
                    if (fieldInformation.UserField.IsFieldOption)
                    {
                        var sb = new System.Text.StringBuilder();
                        foreach (var publicUserFieldOption in fieldInformation.UserFieldOptions)
                        {
                            FieldOption option = _fieldService.GetFieldOption(publicUserFieldOption.FieldOptionId);
                            if (option != null)
                            {
                                if (!string.IsNullOrEmpty(sb.ToString()))
                                {
                                    sb.Append(",");
                                }

                                if (isAddIdAsValue)
                                {
                                    sb.Append(option.Id);
                                }
                                else
                                {
                                    sb.Append(option.FieldOptionValue);
                                }
                            }
                        }

                        userFieldValue = sb.ToString();
                    }
                    else
                    {
                        userFieldValue = fieldInformation.UserField.FieldValue;
                    }
                }
            }

            return userFieldValue;
        }

        /// <summary>
        /// With client-side paging every page is already on the client, so any advance ends in the
        /// redirect. With server paging, the last page redirects and an earlier one renders the
        /// next. Example: 3 pages at _pageId 2 redirects; at _pageId 0 page 1 is rendered.
        /// </summary>
        private void NextPage()
        {
            if (this.IsClientSidePaging)
            {
                RedirectToLeadSubmitLandingPage();
            }
            else
            {
                if (_numberOfPages == (_pageId + 1))
                {
                    RedirectToLeadSubmitLandingPage();
                }
                else if (_numberOfPages > (_pageId + 1))
                {
                    _pageId++;
                    hdnCurrentPage.Value = _pageId.ToString(CultureInfo.InvariantCulture);

                    bool isUseLoggedOutForm = false;
                    if (hdnLeadForm.Value == "0")
                    {
                        isUseLoggedOutForm = true;
                    }
                    if (IsEmbeddedInArticle == true)
                    {
                        _webAnalytics.Events.Add("event10");
                    }
                    // Adds the download link before the next page renders, once a new user was
                    // created by the submit.
                    AddDownloadContentScript();
                    RenderLeadForm(_pageId, isUseLoggedOutForm);
                }
            }
        }

        /// <summary>
        /// Sends the visitor on after the final page. When the bl query value is present it only
        /// reloads the current URL; otherwise it builds the lead parameters and redirects to the
        /// configured URL or to a thank-you page.
        /// </summary>
        private void RedirectToLeadSubmitLandingPage()
        {
            // web UI tests cylce if processed.
            if (string.IsNullOrEmpty(Request.QueryString["bl"]))
            {
                string url = string.Empty;
                // URL precedence: RedirectUrl property, then the LeadFormLeadSubmittedRedirectUrl
                // setting, then the landing page of the lead action.
                if (RedirectUrl != null)
                {
                    url = RedirectUrl;
                }
                else
                {
                    url = GetSetting("LeadFormLeadSubmittedRedirectUrl", string.Empty);
                    if (string.IsNullOrEmpty(url))
                    {
                        if (this.LeadTypeAction.LandingPageId != null)
                        {
                            url = UrlProvider.GenerateNavigateUrl(ContentType.Page, (int)this.LeadTypeAction.LandingPageId, this.SiteId);
                        }
                    }
                }
                var urlParams = new StringDictionary
                                     {
                                         {"lids", hdnLeadIds.Value},
                                         {"s", "1"},
                                         {"fid", (_formId.ToString(CultureInfo.InvariantCulture))},
                                         {"ctid", ((int) LeadRequestContentType).ToString(CultureInfo.InvariantCulture)},
                                         {"ltid", (this.LeadTypeId.ToString(CultureInfo.InvariantCulture))},
                                         {"ppim", Request.QueryString["ppim"]}
                                     };

                if (LeadRequestContentType == ContentType.Model)
                {
                    // Model requests need a loaded category here; a null _category makes this line
                    // throw NullReferenceException.
                    urlParams.Add("cid", this.ModelId.Value.ToString(CultureInfo.InvariantCulture));
                    urlParams.Add("catid", _category.Id.ToString(CultureInfo.InvariantCulture));
                }

                if (_numberOfPages > 1)
                {
                    urlParams.Add("lset", "1");
                }

                // Added only for single-page forms submitted anonymously when registration is
                // required.
                if (!_isUserLogged && _numberOfPages == 1 && _registrationRequired)
                {
                    urlParams.Add("tnur", "1");
                }

                // Product and model requests each add catid once; StringDictionary.Add would throw
                // on a repeated key.
                if (LeadRequestContentType == ContentType.Product)
                {
                    urlParams.Add("catid", _categoryId.ToString(CultureInfo.InvariantCulture));
                }

                // Both flags depend on LeadUserId, which DoPostLeadSubmitWork sets during the
                // submit.
                if (SubscribedToBulkEmails("LeadFormNewsletterOption"))
                {
                    urlParams.Add("stn", Boolean.TrueString);
                }

                if (SubscribedToBulkEmails("LeadFormOptinOption"))
                {
                    urlParams.Add("sto", Boolean.TrueString);
                }

                if (string.IsNullOrEmpty(url))
                {
                    if (!string.IsNullOrEmpty(Request.QueryString["leadtype"]))
                    {
                        // Without any configured URL the thank-you page is used, the secondary one
                        // when a leadtype query value exists.
                        Response.Redirect(UrlBuilder.GetLeadFormSecondaryThankYouPage(urlParams));
                    }
                    else
                    {
                        Response.Redirect(UrlBuilder.GetLeadFormThankYouPage(urlParams));
                    }
                }
                else
                {
                    // Added for every configured URL, as "0" when no article id was set.
                    urlParams.Add("aid", EmbeddedArticleId.ToString());

                    if (IsEmbeddedInArticle == true && _pageId == 0)
                    {
                        urlParams.Add("alfp", Boolean.TrueString);
                    }
                    else
                        if (IsEmbeddedInArticle == true && _pageId == 1)
                        {
                            urlParams.Add("alsp", Boolean.TrueString);
                        }

                    if (IsEmbeddedInArticle == true && hdnIsNewUser.Value.Equals("1"))
                    {
                        urlParams.Add("inur", Boolean.TrueString);
                    }

                    // Relative URLs are resolved with the parameters; absolute URLs (both "http"
                    // and "https" start with "http") get the parameters only when
                    // DownloadContentUrl is set. Response.Redirect(string) also ends the response.
                    if (!url.ToLowerInvariant().StartsWith("http", StringComparison.InvariantCulture))
                    {
                        url = UrlProvider.GenerateNavigateUrlFromFixedUrl(url, urlParams, this.SiteId);
                    }
                    else if (!String.IsNullOrEmpty(DownloadContentUrl))
                    {
                        url = UrlProvider.AppendParametersToUrl(url, urlParams);
                    }
                    Response.Redirect(url);
                }
            }
            else
            {
                Response.Redirect(Request.RawUrl);
            }
        }

        /// <summary>
        /// Builds an enabled, unarchived category-level lead for one vendor, stamped with the
        /// visitor's IP in text and numeric form.
        /// </summary>
        private Lead GetCategoryLead(int categoryId, int vendorId, string ip, long numericalIp)
        {
            var lead = new Lead
            {
                SiteId = SiteId,
                ActionId = LeadTypeId,
                ContentType = ContentType.Category,
                ContentId = categoryId,
                VendorId = vendorId,
                IP = ip,
                IPNumeric = numericalIp,
                LeadStatus = LeadStatus.Enabled,
                Archived = false,
                Enabled = true,
                Origin = LeadOriginType.Category
            };

            return lead;
        }

        /// <summary>
        /// For each public vendor of the category: vendors whose AggregatorCategoryProductLevelLead
        /// parameter is "1" get one product lead per lead-eligible product in the category; other
        /// vendors get one category lead when LeadEnabled(Vendor) passes.
        /// </summary>
        private void PopulateCategoryLeads(LeadCollection leads, string ip, long numericalIp)
        {
            VendorCollection vendors = _productService.GetPublicVendorsByCategoryId(_category.Id);
            foreach (var vendor in vendors)
            {
                VendorParameter vParam = _productService.GetVendorParameter(vendor.Id, ParameterType.AggregatorCategoryProductLevelLead);
                if (vParam != null && vParam.ParameterValue == "1")
                {
                    ProductCollection products = _productService.GetProductsByCategoryIdVendorId(_category.Id, vendor.Id, SiteId);
                    foreach (var product in products)
                    {
                        if (LeadEnabled(product, vendor))
                        {
                            leads.Add(GetProductLead(vendor.Id, product.Id, ip, numericalIp, new ProductCollection()));
                        }
                    }
                }
                else
                {
                    if (LeadEnabled(vendor))
                    {
                        leads.Add(GetCategoryLead(_category.Id, vendor.Id, ip, numericalIp));
                    }
                }
            }
        }

        /// <summary>
        /// A vendor qualifies when enabled, its DefaultVendorPage parameter is absent or "0", its
        /// ActionServiceLead parameter is absent or "1", and the lead action is not explicitly
        /// disabled at vendor, category or site level.
        /// </summary>
        private bool LeadEnabled(Vendor vendor)
        {
            bool enabled = false;

            if (vendor.Enabled)
            {
                VendorParameter vParam = _productService.GetVendorParameter(vendor.Id, ParameterType.DefaultVendorPage);
                // && binds tighter than ||, so this reads as "value is 0, or no parameter".
                if (vParam != null && vParam.ParameterValue == "0" || vParam == null)
                {
                    vParam = _productService.GetVendorParameter(vendor.Id, ParameterType.ActionServiceLead);
                    if (vParam != null && vParam.ParameterValue == "1" || vParam == null)
                    {
                        var inputAndCountryId = new Dictionary<ContentType, int>();

                        inputAndCountryId.Add(ContentType.Vendor, vendor.Id);
                        inputAndCountryId.Add(ContentType.Category, CategoryId);
                        inputAndCountryId.Add(ContentType.Home, SiteContext.Current.Site.Id);

                        var actionInfo = _leadService.GetActionInformation(inputAndCountryId, this.LeadTypeId);
                        if (actionInfo != null && actionInfo.ActionContent != null && !actionInfo.ActionContent.Enabled)
                        {
                            enabled = false;
                        }
                        else
                        {
                            enabled = true;
                        }
                    }
                }
            }

            return enabled;
        }

        /// <summary>
        /// A product qualifies when enabled and its ProductLeadEnabled parameter is absent or
        /// exactly "0"; any other value blocks it.
        /// </summary>
        private bool LeadEnabled(Product product)
        {
            bool enabled = false;
            if (product.Enabled)
            {
                ProductParameter pParam = _productService.GetProductParameter(product.Id, ParameterType.ProductLeadEnabled);
                if ((pParam != null && pParam.ParameterValue == "0") || pParam == null)
                {
                    enabled = true;
                }
            }
            return enabled;
        }

        /// <summary>
        /// Both the product and the vendor must qualify, their product-vendor link must have leads
        /// enabled, and the action must not be explicitly disabled at product, vendor, category or
        /// site level.
        /// </summary>
        private bool LeadEnabled(Product product, Vendor vendor)
        {
            bool enabled = false;
            if (LeadEnabled(product) && LeadEnabled(vendor))
            {
                ProductVendor productVendor = _productService.GetProductVendor(product.Id, vendor.Id);
                if (productVendor != null && productVendor.LeadEnabled)
                {
                    var inputAndCountryId = new Dictionary<ContentType, int>();

                    inputAndCountryId.Add(ContentType.Product, product.Id);
                    inputAndCountryId.Add(ContentType.Vendor, vendor.Id);
                    inputAndCountryId.Add(ContentType.Category, CategoryId);
                    inputAndCountryId.Add(ContentType.Home, SiteContext.Current.Site.Id);

                    var actionInfo = _leadService.GetActionInformation(inputAndCountryId, this.LeadTypeId);
                    if (actionInfo != null && actionInfo.ActionContent != null && !actionInfo.ActionContent.Enabled)
                    {
                        enabled = false;
                    }
                    else
                    {
                        enabled = true;
                    }
                }
            }
            return enabled;
        }

        /// <summary>
        /// Builds the leads for the request type, then attaches the posted lead field answers.
        /// Every lead carries the request IP in text and numeric form.
        /// </summary>
        private LeadInformation GetLeadInformation()
        {
            var leads = new LeadCollection();
            var ip = IPAddressHelper.GetRequestIP(Request);

            long numericalIp = IPAddressHelper.IPAddressToNumber(ip);
            var secondaryLeads = new ProductCollection();
            if (LeadRequestContentType == ContentType.Product)
            {
                GetProductLeadFormInformation(secondaryLeads, ip, numericalIp, leads);
            }
            else if (LeadRequestContentType == ContentType.Category)
            {
                PopulateCategoryLeads(leads, ip, numericalIp);
            }
            else if (LeadRequestContentType == ContentType.Vendor)
            {
                // Vendor leads need no further check here; the vendor list was already filtered by
                // LeadEnabled(Vendor).
                _webAnalytics.Events.Add("event8");
                _webAnalytics.Events.Add("event9");

                SetVendorWebAnalyticsVariables();

                foreach (Vendor vendor in LeadRequestedVendors)
                {
                    Lead lead = GetVendorLead(vendor.Id, ip, numericalIp);
                    leads.Add(lead);
                }
            }

            // Model leads: without a vendor query value, one lead per vendor of the model's
            // product that passes the enable checks and the model-level action check; with a
            // vendor value, one lead to that vendor without those checks.
            if (LeadRequestContentType == ContentType.Model)
            {
                if (ModelId != null)
                {
                    int manufacturerId = 0;

                    int? vendorId = VendorId;

                    _webAnalytics.Events.Add("event8");
                    _webAnalytics.Events.Add("event9");

                    Model model = _productService.GetModel((int)ModelId);

                    SetWebAnalyticsVariables(model, LeadOriginType.Category);

                    var productVendors = _productService.GetProductVendorsByProductId(model.ProductId);
                    var manufacturerIdEnumerable = productVendors.Where(item => item.IsManufacturer).Select(item => item.VendorId);

                    if (manufacturerIdEnumerable.Count() > 0)
                    {
                        manufacturerId = manufacturerIdEnumerable.ElementAt(0);
                    }

                    if (vendorId == null)
                    {
                        foreach (ProductVendor productVendor in productVendors)
                        {
                            if (!_productService.IsAllActionsDisableProduct(productVendor.ProductId) 
                                && _productService.GetVendor(productVendor.VendorId).Enabled 
                                && !_productService.IsAllActionsDisable(productVendor.VendorId) 
                                && _productService.LeadEnabled(productVendor.VendorId, productVendor.ProductId))
                            {
                                if (IsLeadActionEnableInContentLevels(productVendor.ProductId, manufacturerId, model.Id))
                                {
                                    Lead lead = GetModelLead(productVendor.VendorId, model.Id, ip, numericalIp, secondaryLeads);
                                    leads.Add(lead);
                                }
                            }
                        }

                    }
                    else
                    {
                        Lead lead = GetModelLead((int)vendorId, model.Id, ip, numericalIp, secondaryLeads);
                        leads.Add(lead);
                    }
                }
            }

            var leadInformation = new LeadInformation();
            leadInformation.Fields.AddRange(_leadFieldInformationCollection);
            leadInformation.Leads.AddRange(leads);
            return leadInformation;
        }

        /// <summary>
        /// Adds one lead per eligible vendor of each selected product, or a single lead per product
        /// to the vendor query's vendor. When other-vendor products are switched on, the vendor
        /// value is ignored and extra products from other vendors join the selection.
        /// </summary>
        private void GetProductLeadFormInformation(ProductCollection secondaryLeads, string ip, long numericalIp, LeadCollection leads)
        {
            int manufacturerId = 0;
            int? vendorId = VendorId;
            
            _webAnalytics.Events.Add("event8");
            _webAnalytics.Events.Add("event9");
            
            SetWebAnalyticsVariables(_selectedProducts, LeadOriginType.Category);

            if (_submitLeadsForOtherVendorProducts)
            {
                vendorId = null;
                ProductCollection olp = _productService.GetProductsForOtherVendors(_categoryId, _selectedProducts, SiteContext.Current.CurrentUser.Location);
                foreach (Product product in olp)
                {
                    Vendor tempVendor = _productService.GetManufacturer(product.Id);
                    VendorParameter vParam = _productService.GetVendorParameter(tempVendor.Id, ParameterType.CheckUTASubmittedVendorProducts);
                    // Products whose manufacturer has CheckUTASubmittedVendorProducts set to "1"
                    // are left out of the extra products.
                    if (vParam == null || vParam.ParameterValue != "1")
                    {
                        secondaryLeads.Add(product);
                    }
                }
                SetWebAnalyticsVariables(secondaryLeads, LeadOriginType.OtherVendorProduct);
                // Changes _selectedProducts itself, so the extra products also appear in later
                // reads of that list.
                _selectedProducts.AddRange(secondaryLeads);
            }

            foreach (Product product in _selectedProducts)
            {
                manufacturerId = 0;
                var productVendors = _productService.GetProductVendorsByProductId(product.Id);
                var manufacturerIdEnumerable = productVendors.Where(item => item.IsManufacturer).Select(item => item.VendorId);
                if (manufacturerIdEnumerable.Count() > 0)
                {
                    // Uses the first manufacturer link as the manufacturer for the action check.
                    manufacturerId = manufacturerIdEnumerable.ElementAt(0);
                }
                if (vendorId == null)
                {
                    foreach (ProductVendor productVendor in productVendors)
                    {
                        if (!_productService.IsAllActionsDisableProduct(productVendor.ProductId) && _productService.GetVendor(productVendor.VendorId).Enabled && !_productService.IsAllActionsDisable(productVendor.VendorId) && _productService.LeadEnabled(productVendor.VendorId, productVendor.ProductId))
                        {
                            // Example: a product with three vendor links of which two pass these
                            // checks gives two leads.
                            if (IgonreLeadTypeValidation || IsLeadActionEnableInContentLevels(productVendor.ProductId, manufacturerId))
                            {
                                Lead lead = GetProductLead(productVendor.VendorId, product.Id, ip, numericalIp, secondaryLeads);
                                leads.Add(lead);
                            }
                        }
                    }
                }
                else
                {
                    Lead lead = GetProductLead(vendorId.Value, product.Id, ip, numericalIp, secondaryLeads);
                    leads.Add(lead);
                }
            }
        }

        /// <summary>
        /// Anonymous, registration-required path. An existing login for the email on this site
        /// stops the submit with a ModuleException whose configurable message can contain
        /// "&lt;email&gt;" and "&lt;login&gt;" tokens; otherwise it builds the user (new or
        /// stored), a login with the posted or a generated password, the posted profile and custom
        /// fields.
        /// </summary>
        private void PopulateUserInformationWhenRegistrationRequired(PublicUserInformation userInformation)
        {
            //First Check form login of user from other site with having same user email
            if (_userService.GetPublicUserLogin(_userEmail, SiteContext.Current.Site.Id) != null)
            {
                var defaultMessage = "You already have a login for email : " + _userEmail + ". Please login to submit a lead";

                string errorMessage = GetSetting("LeadFormValidationMessageUserHasLogin", defaultMessage);
                if (string.IsNullOrEmpty(errorMessage))
                {
                    errorMessage = defaultMessage;
                }

                errorMessage = errorMessage.Replace("<email>", _userEmail);

                // "<login>" becomes an anchor that opens the page's login popup by clicking the
                // ".loginPopup" element.
                if (errorMessage.Contains("<login>"))
                {
                    var sw = new StringWriter(CultureInfo.InvariantCulture);
                    var loginLink = new HtmlTextWriter(sw);
                    loginLink.AddAttribute(HtmlTextWriterAttribute.Class, "login");
                    loginLink.AddAttribute(HtmlTextWriterAttribute.Onclick, "$('.loginPopup').click(); return false;");
                    loginLink.RenderBeginTag(HtmlTextWriterTag.A);
                    loginLink.AddAttribute(HtmlTextWriterAttribute.Href, "#");
                    loginLink.Write("login");
                    loginLink.RenderEndTag();
                    errorMessage = errorMessage.Replace("<login>", sw.ToString());
                }
                throw new ModuleException(errorMessage);
            }

            PublicUser user = _userService.GetPublicUser(SiteContext.Current.Site.Id, _userEmail);
            if (user == null)
            {
                user = new PublicUser();
                user.SiteId = this.SiteId;
                user.Email = _userEmail;
                user.Enabled = true;
                // Marks the visitor as new for the download link and the inur redirect parameter.
                hdnIsNewUser.Value = "1";
            }
            else
            {
                PublicUserProfile profile = _userService.GetPublicUserProfileByUserId(user.Id);
                if (profile != null)
                {
                    // Reusing the stored profile id makes the posted profile refer to the existing
                    // record.
                    _userProfile.Id = profile.Id;
                }
            }

            PublicUserLogin pul = new PublicUserLogin();
            pul.SiteId = this.SiteId;
            pul.Email = _userEmail;

            if (!string.IsNullOrWhiteSpace(_userPassword))
            {
                pul.Password = _userPassword;
            }
            else
            {
                // The generated password is kept so EmailPassword can send it after the save.
                _password = _userService.GenerateRandomPassword();
                pul.Password = _password;
            }

            userInformation.User = user;
            userInformation.Login = pul;
            userInformation.Profile = _userProfile;
            userInformation.Fields.AddRange(_userFieldInformationCollection);
        }

        /// <summary>
        /// Same as the registration path without the login check or login record.
        /// </summary>
        private void PopulateUserInformationWhenRegistrationNotRequired(PublicUserInformation userInformation)
        {
            PublicUser user = _userService.GetPublicUser(SiteContext.Current.Site.Id, _userEmail);
            if (user == null)
            {
                user = new PublicUser();
                user.SiteId = this.SiteId;
                user.Email = _userEmail;
                user.Enabled = true;
                hdnIsNewUser.Value = "1";
            }
            else
            {
                PublicUserProfile profile = _userService.GetPublicUserProfileByUserId(user.Id);
                if (profile != null)
                {
                    _userProfile.Id = profile.Id;
                }
            }

            userInformation.User = user;
            userInformation.Profile = _userProfile;
            userInformation.Fields.AddRange(_userFieldInformationCollection);
        }

        /// <summary>
        /// Anonymous visitors get new information built from the posted data. For a signed-in user
        /// the cached stored information is reused and its profile and fields are replaced with the
        /// posted ones, so UserInformation reflects the posted values afterwards.
        /// </summary>
        private PublicUserInformation GetUserInformation()
        {
            PublicUserInformation userInformation = null;

            if (!_isUserLogged)
            {
                var publicUserInformation = new PublicUserInformation();
                if (_registrationRequired)
                {
                    PopulateUserInformationWhenRegistrationRequired(publicUserInformation);
                }
                else
                {
                    PopulateUserInformationWhenRegistrationNotRequired(publicUserInformation);
                }
                userInformation = publicUserInformation;
            }
            else
            {
                userInformation = UserInformation;
                userInformation.Profile = _userProfile;
                userInformation.Fields.Clear();
                userInformation.Fields.AddRange(_userFieldInformationCollection);
            }

            return userInformation;
        }

        /// <summary>
        /// Kept in ViewState so later pages of a multi-page form know which user the submit saved;
        /// 0 until then.
        /// </summary>
        private int LeadUserId
        {
            get
            {
                object value = ViewState["LeadUserId"];
                return value is int ? (int)value : 0;
            }
            set
            {
                ViewState["LeadUserId"] = value;
            }
        }

        /// <summary>
        /// Saves the posted profile only after an earlier submit set LeadUserId, tying the profile
        /// to that user.
        /// </summary>
        private void UpdateUserData()
        {
            if (_userProfile != null && LeadUserId > 0)
            {
                _userProfile.PublicUserId = LeadUserId;
                _userService.SavePublicUserProfile(_userProfile);
            }
        }

        /// <summary>
        /// Assigns LeadUserId to every posted custom field and saves them, passing true when the
        /// posted hdnLeadForm is "0". A DataException is logged and reported on the page instead of
        /// stopping the request.
        /// </summary>
        private void SaveUserFields()
        {
            if (LeadUserId > 0)
            {
                if (_userFieldInformationCollection != null)
                {
                    try
                    {
                        foreach (var publicUserFieldInformation in _userFieldInformationCollection)
                        {
                            publicUserFieldInformation.UserField.PublicUserId = LeadUserId;
                        }

                        if (Request[hdnLeadForm.UniqueID] == "0")
                        {
                            _userService.SavePublicUserFieldInformation(_userFieldInformationCollection, true);

                        }
                        else
                        {
                            _userService.SavePublicUserFieldInformation(_userFieldInformationCollection, false);
                        }
                    }
                    catch (DataException ex)
                    {
                        string script = "$(\".formList\").prepend(\"<li id='errorMessage'>Error occured while saving user records. Please contact administrator.</li>\");";
                        string key = "LeadFormSaveUserFields";

                        SiteContext.Current.PageScripts.Add(key, script);
                        Log.Error(ex);
                    }
                }
            }
        }

        /// <summary>
        /// LeadFormId comes from _leadForm, which must be loaded. The origin is OtherVendorProduct
        /// for products added as other-vendor products, otherwise Category.
        /// </summary>
        private Lead GetProductLead(int vendorId, int productId, string ip, long numericalIp, ProductCollection secondaryLeads)
        {
            var lead = new Lead();
            lead.SiteId = this.SiteId;
            lead.ActionId = LeadTypeId;
            lead.ContentType = ContentType.Product;
            lead.ContentId = productId;
            lead.VendorId = vendorId;
            lead.IP = ip;
            lead.IPNumeric = numericalIp;
            lead.LeadStatus = LeadStatus.Enabled;
            lead.Archived = false;
            lead.Enabled = true;
            lead.LeadFormId = _leadForm.Id;

            if (secondaryLeads.Count(p => p.Id == productId) > 0)
            {
                lead.Origin = LeadOriginType.OtherVendorProduct;
            }
            else
            {
                lead.Origin = LeadOriginType.Category;
            }

            return lead;
        }

        /// <summary>
        /// The origin compares secondaryLeads product ids with the model id; GetLeadInformation
        /// passes an empty list for models, so those leads get Category.
        /// </summary>
        private Lead GetModelLead(int vendorId, int modelId, string ip, long numericalIp, ProductCollection secondaryLeads)
        {
            var lead = new Lead();
            lead.SiteId = this.SiteId;
            lead.ActionId = LeadTypeId;
            lead.ContentType = ContentType.Model;
            lead.ContentId = modelId;
            lead.VendorId = vendorId;
            lead.IP = ip;
            lead.IPNumeric = numericalIp;
            lead.LeadStatus = LeadStatus.Enabled;
            lead.Archived = false;
            lead.Enabled = true;

            if (secondaryLeads.Count(p => p.Id == modelId) > 0)
            {
                lead.Origin = LeadOriginType.OtherVendorProduct;
            }
            else
            {
                lead.Origin = LeadOriginType.Category;
            }

            return lead;
        }

        /// <summary>
        /// Vendor leads use the vendor id as both content id and vendor id.
        /// </summary>
        private Lead GetVendorLead(int vendorId, string ip, long numericalIp)
        {
            var lead = new Lead();
            lead.SiteId = this.SiteId;
            lead.ActionId = LeadTypeId;
            lead.ContentType = ContentType.Vendor;
            lead.ContentId = vendorId;
            lead.VendorId = vendorId;
            lead.IP = ip;
            lead.IPNumeric = numericalIp;
            lead.LeadStatus = LeadStatus.Enabled;
            lead.Archived = false;
            lead.Enabled = true;
            lead.Origin = LeadOriginType.Category;

            return lead;
        }

        /// <summary>
        /// Sends the generated password with an absolute link to the profile page, built from the
        /// request's scheme and authority; nothing is sent when the visitor chose a password.
        /// </summary>
        private void EmailPassword()
        {
            if (!string.IsNullOrWhiteSpace(_password))
            {
                string scheme = Request.Url.Scheme;
                string authority = Request.Url.Authority;
                string applicationPath = UrlProvider.GenerateNavigateUrl("UserProfile", null,
                                                                         SiteContext.Current.Site.Id);
                string fullUrlPath = scheme + "://" + authority + applicationPath;

                _emailService.EmailRegisteredUser(_updateUserInformation.Login, fullUrlPath, _password);
            }
        }

        /// <summary>
        /// Runs after SaveLeadInformation and reads the user and lead ids it leaves on the
        /// information. Anonymous registration signs the new user in and switches later pages to
        /// the logged-out form; otherwise, without registration, a content cookie records the
        /// content ids. Then the confirmation email, the ViewState user id and the lead id list
        /// follow.
        /// </summary>
        private void DoPostLeadSubmitWork()
        {
            string name = string.Empty;
            if (_updateUserInformation.Profile != null && !string.IsNullOrEmpty(_updateUserInformation.Profile.FirstName))
            {
                name = _updateUserInformation.Profile.FirstName;
            }
            else
            {
                name = _updateUserInformation.User.Email;
            }

            if (!_isUserLogged && _registrationRequired)
            {
                EmailPassword();
                SecurityManager securityManager = new SecurityManager(_updateUserInformation.User.Id, this.SiteId, name);
                securityManager.SetAuthenticatedCookie(false);
                securityManager.ClearUserInfoCookie();
                // Later pages and SaveUserFields see "0" and use the logged-out form and save
                // path.
                hdnLeadForm.Value = "0";
            }
            else if (!_registrationRequired && !(string.IsNullOrEmpty(ContentIdsString)))
            {
                var cookieExpirationTime = this.GetCookieExpirationTime();

                SecurityManager.SetContentBehindLeadInfoCookie(_updateUserInformation.User.Id, this.SiteId, ContentIdsString, cookieExpirationTime);
            }

            if (this.IsSendConfirmationEmail)
            {
                SendConfirmationEmail();
            }

            LeadUserId = _updateUserInformation.User.Id;
            hdnUserId.Value = _updateUserInformation.User.Id.ToString(CultureInfo.InvariantCulture);
            SetLeadIdString();
        }

        private void DeployLeadVendor(LeadInformation leadInfo)
        {
            // Visitor key from the cuvid cookie; null when the cookie is missing, which skips the
            // vendor API message.
            string api = this.Request.Cookies["cuvid"]?.Value;
            var refererUrl = SiteContext.Current.BaseUrl.ToString();
            if (leadInfo != null && leadInfo.Leads?.Any() == true)
            {
                // Each lead id becomes one entry with "site,vendor" as its value, split back
                // below. Example: site 3 and vendor 42 give "3,42", read back as 3 and 42.
                foreach (var vendorGroup in leadInfo.Leads.GroupBy(c => new { c.VendorId, c.SiteId, c.Id })
                                                          .ToDictionary(x => x.Key.Id, x => string.Format("{0},{1}", x.Key.SiteId, x.Key.VendorId)))
                {
                    var leadId = vendorGroup.Key;
                    string[] vendorArray = vendorGroup.Value.Split(',');
                    int siteId = Convert.ToInt32(vendorArray[0]);
                    int vendorId = Convert.ToInt32(vendorArray[1]);
                    try
                    {
                        var vendorParameters = _productService.GetVendorParametersByVendorId(vendorId);

                        bool deployLead = vendorParameters.Any(x => x.ParameterType == ParameterType.APIAndURLPassingEnabled && x.Enabled && x.ParameterValue.Equals("1"));
                        var vendorLeadApieUrl = vendorParameters.FirstOrDefault(x => x.ParameterType == ParameterType.LeadApiUrl && x.Enabled)?.ParameterValue;

                        var deployRealtimeLead = vendorParameters.Any(x => x.ParameterType == ParameterType.RealTimeLeads && x.Enabled && x.ParameterValue.Equals("1"));

                        // The vendor API message needs an enabled APIAndURLPassingEnabled
                        // parameter of "1", an enabled LeadApiUrl and the visitor key.
                        if (!string.IsNullOrEmpty(vendorLeadApieUrl) && deployLead && !string.IsNullOrEmpty(api))
                        {
                            var leadApi = new RealTimeLeadApiMessage
                            {
                                VendorId = vendorId,
                                SiteId = siteId,
                                LeadId = leadId,
                                RefererUrl = refererUrl,
                                VendorLeadApiUrl = vendorLeadApieUrl,
                                VisitorKey = api,
                                VendorApiType = VendorApiType.VendorApiIntergration
                            };

                            ServiceFactory.CreateService<MessagingService>().QueueRealTimeLeadDeploy(leadApi);
                        }

                        // The real-time client message depends only on an enabled RealTimeLeads
                        // parameter of "1", so one lead can queue both messages.
                        if (deployRealtimeLead)
                        {
                            var leadApi = new RealTimeLeadApiMessage
                            {
                                VendorId = vendorId,
                                SiteId = siteId,
                                LeadId = leadId,
                                RefererUrl = refererUrl,
                                VendorLeadApiUrl = string.Empty,
                                VisitorKey = string.Empty,
                                VendorApiType = VendorApiType.ClientApi
                            };

                            ServiceFactory.CreateService<MessagingService>().QueueRealTimeLeadDeploy(leadApi);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error($"Error occurred proccessing Lead : {leadId} : {ex.Message}");
                    }
                }
            }
        }

        /// <summary>
        /// Sends the lead confirmation only when at least one lead was created, with a base URL
        /// built from the request scheme, authority and application path without its trailing
        /// slash.
        /// </summary>
        private void SendConfirmationEmail()
        {
            if (_leadInformation.Leads.Count > 0)
            {
                string scheme = Request.Url.Scheme;
                string authority = Request.Url.Authority;
                string applicationPath = Request.ApplicationPath;
                string fullUrlPath = scheme + "://" + authority + "/" + applicationPath;
                fullUrlPath = StringHelper.RemoveEndingCharacter(fullUrlPath, '/');
                _emailService.SendLeadConfirmationEmail(_leadInformation.Leads, _updateUserInformation.User, _leadForm, fullUrlPath);
            }
        }

        /// <summary>
        /// Only product leads made from an article URL get the service's article expiry time;
        /// otherwise null is passed on.
        /// </summary>
        private DateTime? GetCookieExpirationTime()
        {
            DateTime? cookieExpirationTime = null;
            if (this.IsArticleBehindProductLead())
            {
                cookieExpirationTime = _leadService.ArticleBehindProductLeadCookieExpirationTime;
            }
            return cookieExpirationTime;
        }

        private bool IsArticleBehindProductLead()
        {
            bool isUpgradeEnabledArticle = SiteContext.Current.FixedUrl != null && SiteContext.Current.FixedUrl.ContentType == ContentType.Article;
            bool isProductLead = LeadRequestContentType == ContentType.Product;
            return (isUpgradeEnabledArticle && isProductLead);
        }

        /// <summary>
        /// Joins lead ids with commas, e.g. leads 11 and 12 give "11,12", for the hidden field, the
        /// analytics and the lids redirect parameter.
        /// </summary>
        private void SetLeadIdString()
        {
            var sb = new System.Text.StringBuilder();
            int count = _leadInformation.Leads.Count;
            for (int i = 0; i < count; i++)
            {
                sb.Append(_leadInformation.Leads[i].Id.ToString(CultureInfo.InvariantCulture));
                if (i < (count - 1))
                {
                    sb.Append(",");
                }
            }
            hdnLeadIds.Value = _webAnalytics.LeadId = sb.ToString();
        }

        /// <summary>
        /// Keeps products that pass the same checks as ValidateRenderingSelectedProducts, without
        /// the ilt bypass; used when "All" products are requested.
        /// </summary>
        private ProductCollection GetLeadEnabledProductCollection(ProductCollection products)
        {
            var leadEnabledProductCollection = new ProductCollection();
            int manufacturerId = 0;
            bool rendered = false;

            //Lead Submission should be validated.
            foreach (Product product in products)
            {
                if (product.Enabled)
                {
                    rendered = false;
                    manufacturerId = 0;
                    if (!_productService.IsAllActionsDisableProduct(product.Id))
                    {
                        ProductVendorCollection productVendors = _productService.GetProductVendorsByProductId(product.Id);
                        foreach (ProductVendor productVendor in productVendors)
                        {
                            if (productVendor.IsManufacturer)
                            {
                                manufacturerId = productVendor.VendorId;
                            }
                            if (!_productService.IsAllActionsDisable(productVendor.VendorId) && _productService.LeadEnabled(productVendor.VendorId, productVendor.ProductId))
                            {
                                rendered = true;
                            }
                        }
                    }
                    if (rendered && !IsLeadActionEnableInContentLevels(product.Id, manufacturerId))
                    {
                        rendered = false;
                    }
                    if (rendered)
                    {
                        leadEnabledProductCollection.Add(product);
                    }
                }

            }

            return leadEnabledProductCollection;
        }
        #region IsLeadActionEnableInContentLevels

        /// <summary>
        /// The action counts as enabled unless the action information found for product,
        /// manufacturer, category and site is explicitly disabled; missing information counts as
        /// enabled. A manufacturerId of 0 is passed when the product has none.
        /// </summary>
        private bool IsLeadActionEnableInContentLevels(int productId, int manufacturerId)
        {
            bool enabled = true;

            var inputAndCountryId = new Dictionary<ContentType, int>();

            inputAndCountryId.Add(ContentType.Product, productId);
            inputAndCountryId.Add(ContentType.Vendor, manufacturerId);
            inputAndCountryId.Add(ContentType.Category, CategoryId);
            inputAndCountryId.Add(ContentType.Home, SiteContext.Current.Site.Id);

            var actionInfo = this._leadService.GetActionInformation(inputAndCountryId, this.LeadTypeId);
            if (actionInfo != null && actionInfo.ActionContent != null && !actionInfo.ActionContent.Enabled)
            {
                enabled = false;
            }
            return enabled;
        }

        /// <summary>
        /// Same check with the model added as the most specific level.
        /// </summary>
        private bool IsLeadActionEnableInContentLevels(int productId, int manufacturerId, int modelId)
        {
            bool enabled = true;

            var inputAndCountryId = new Dictionary<ContentType, int>();
            inputAndCountryId.Add(ContentType.Model, modelId);
            inputAndCountryId.Add(ContentType.Product, productId);
            inputAndCountryId.Add(ContentType.Vendor, manufacturerId);
            inputAndCountryId.Add(ContentType.Category, CategoryId);
            inputAndCountryId.Add(ContentType.Home, SiteContext.Current.Site.Id);

            var actionInfo = this._leadService.GetActionInformation(inputAndCountryId, this.LeadTypeId);
            if (actionInfo != null && actionInfo.ActionContent != null && !actionInfo.ActionContent.Enabled)
            {
                enabled = false;
            }
            return enabled;
        }
        #endregion

        /// <summary>
        /// True when the module setting names a field option id and the saved user picked that
        /// option. It is checked only for multi-page forms or single-page anonymous submits, and
        /// only once LeadUserId is known.
        /// </summary>
        private bool SubscribedToBulkEmails(string moduleSettingKey)
        {
            bool permitted = false;

            if (_numberOfPages > 1 || (_numberOfPages == 1 && !_isUserLogged))
            {
                var option = this.GetSetting(moduleSettingKey, string.Empty);

                int optionId;
                int pId = LeadUserId;

                if (int.TryParse(option, out optionId) && optionId > 0 && pId > 0)
                {
                    var fieldOption = _fieldService.GetFieldOption(optionId);
                    var fieldInfo = _userService.GetPublicUserFieldInformation(pId).FirstOrDefault(x => x.UserField.FieldId == fieldOption.FieldId);

                    if (fieldOption != null && fieldInfo != null)
                    {
                        var fieldSubscribed = fieldInfo.UserFieldOptions.FirstOrDefault(x => x.FieldOptionId == optionId);
                        if (fieldSubscribed != null)
                        {
                            permitted = true;
                        }
                    }
                }
            }

            return permitted;
        }

        /// <summary>
        /// Product requests get a breadcrumb from the shared manager; other types return null. Each
        /// call appends the manager's links to the same breadcrumb.
        /// </summary>
        public Breadcrumb GetBreadcrumb()
        {
            if (LeadRequestContentType == ContentType.Product)
            {
                var manager = new ObmeMex.BreadCrumb.BreadcrumbManager(Request, Response);
                manager.PopulateBreadcrumbItems();
                _breadCrumb.NavigationLinkList.AddRange(manager.GetNavigationLinks());
                _breadCrumb.CurrentPage = "ProductDirectoryBranch";
                _breadCrumb.IsDisplayCurrentPageAtTheEnd = false;
                _breadCrumb.IsDisplayLastItemAsLink = true;

                return _breadCrumb;
            }

            return null;
        }

        /// <summary>
        /// Returns the one analytics object filled in during this request.
        /// </summary>
        public WebAnalytics GetWebAnalytics()
        {
            return _webAnalytics;
        }

        /// <summary>
        /// Adds vendor tracking scripts for the category, the selected products or the model. It
        /// reads the posted data first so _selectedProducts is set; vendor requests get none. Each
        /// non-empty script gets a key like "LeadFormVendorWiseScripts_42_7" for vendor 42 and
        /// parameter 7.
        /// </summary>
        private void AddVendorwiseScripts()
        {
            ValidateAndReadPostBackData();

            VendorParameterCollection vendorParameterCollection = null;

            switch (LeadRequestContentType)
            {
                case ContentType.Category:
                    if (this.CategoryId > 0)
                    {
                        vendorParameterCollection = _productService.GetVendorTrackingScriptsForCategory(this.CategoryId);
                    }

                    break;
                case ContentType.Product:
                    if (_selectedProducts != null && _selectedProducts.Any())
                    {
                        string productIds = String.Join(",", _selectedProducts.Select(x => x.Id.ToString()).ToList());
                        vendorParameterCollection = _productService.GetVendorTrackingScriptsForProducts(productIds);
                    }

                    break;
                case ContentType.Model:
                    // A null ModelId makes this comparison false, so no lookup happens.
                    if (ModelId > 0)
                    {
                        vendorParameterCollection = _productService.GetVendorTrackingScriptsForModel((int)ModelId);
                    }
                    break;
                default:
                    break;
            }

            if (vendorParameterCollection != null && vendorParameterCollection.Any())
            {
                foreach (var vendorParameter in vendorParameterCollection)
                {
                    if (!string.IsNullOrEmpty(vendorParameter.ParameterValue))
                    {
                        var appendToClientKey = $"{LeadForm.JavascriptKey}VendorWiseScripts_{vendorParameter.VendorId}_{vendorParameter.Id}";

                        SiteContext.Current.PageScripts.Add(appendToClientKey, vendorParameter.ParameterValue);
                    }
                }
            }


        }


        /// <summary>
        /// Shown only between pages to a visitor the submit created as a new user; the link text
        /// defaults to "Download Resource".
        /// </summary>
        private void AddDownloadContentScript()
        {
            if (!String.IsNullOrEmpty(DownloadContentUrl) && hdnIsNewUser.Value.Equals("1"))
            {
                phDownloadContent.Controls.Add(new LiteralControl("<div class=\"downloadContentLeadFormContainer\">"));
                var downloadContentLinkClassName = "downloadContentLeadFormButton";
                var downloadContentLinkTextToBeDisplayed = !String.IsNullOrEmpty(DownloadContentLinkText) ? DownloadContentLinkText : "Download Resource";
                var downloadContentLink = "<a href=\"" + DownloadContentUrl + "\" target=\"_blank\" class=" + downloadContentLinkClassName + ">" + downloadContentLinkTextToBeDisplayed + "</a>";
                phDownloadContent.Controls.Add(new LiteralControl(downloadContentLink));
                phDownloadContent.Controls.Add(new LiteralControl("</div>"));
            }
        }

        #endregion

        /// <summary>
        /// Turns client-side paging on; when this happens before OnInit, SetBaseClassProperties
        /// uses it ahead of the LeadFormPagingOnClientSide setting.
        /// </summary>
        public override void InjectModuleInfo(ModuleInformation moduleInfo)
        {
            this.ClientSidePagingEnabled = true;
            ModuleInstanceInformation = moduleInfo;
        }
    }
}
