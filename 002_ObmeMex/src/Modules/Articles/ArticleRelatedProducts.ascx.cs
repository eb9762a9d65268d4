using System;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Web.UI;
using VerticalPlatform.Core.Web.UI.Articles;
using VerticalPlatform.Core.Web.UI.Articles.Parameters;
using MelraDex.Web;
using MelraDex.Web.UI;

namespace ObmeMex.Modules.Articles
{
    public partial class ArticleRelatedProducts : ModuleBase
    {
        #region Services

        /// <summary>
        /// Created once per control instance, so the service lives only for this request's module.
        /// </summary>
        private readonly ArticleService _articleService = ServiceFactory.CreateService<ArticleService>();

        #endregion

        #region Constants

        /// <summary>
        /// Used only when the module's ImageHeight property is null or empty.
        /// </summary>
        private const string DefaultImageHeight = "100";
        private const string DefaultImageWidth = "134";

        #endregion Constants

        #region Private Fields

        /// <summary>
        /// Set only when rendering produced no markup. It stays false when no article id is
        /// available and nothing is rendered.
        /// </summary>
        private bool _isEmpty;

        #endregion Private Fields

        #region Properties

        /// <summary>
        /// Gets a value indicating whether [module is empty].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [module is empty]; otherwise, <c>false</c>.
        /// </value>
        public override bool IsEmpty
        {
            get
            {
                return _isEmpty;
            }
        }

        /// <summary>
        /// Gets or sets the article ID.
        /// </summary>
        /// <value>Id of the article.</value>
        public int ArticleId { get; set; }

        /// <summary>
        /// Gets or sets the article section ID.
        /// </summary>
        /// <value>Id of the article section.</value>
        public int ArticleSectionId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is print friendly.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is print friendly; otherwise, <c>false</c>.
        /// </value>
        public bool IsPrintFriendly { get; set; }

        /// <summary>
        /// Gets or sets the width of the image.
        /// </summary>
        /// <value>Image width.</value>
        public string ImageWidth { get; set; }

        /// <summary>
        /// Gets or sets the height of the image.
        /// </summary>
        /// <value>Image height.</value>
        public string ImageHeight { get; set; }

        #endregion Properties

        #region Public Functions

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
        }

        /// <summary>
        /// The order matters. The query string id and the image defaults are set before rendering,
        /// and dependent modules are updated even when nothing renders.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // An "aid" in the query string overrides any ArticleId set on the control.
            if (!string.IsNullOrEmpty(Request.QueryString["aid"]))
            {
                // A non-numeric "aid" throws FormatException here.
                ArticleId = int.Parse(Request.QueryString["aid"], CultureInfo.InvariantCulture);
            }

            if (string.IsNullOrEmpty(ImageHeight))
            {
                ImageHeight = DefaultImageHeight;
            }

            if (string.IsNullOrEmpty(ImageWidth))
            {
                ImageWidth = DefaultImageWidth;
            }

            // Only positive ids are rendered, so the module renders nothing when it has no article
            // id.
            if (ArticleId > 0)
            {
                ShowRelatedProducts();
            }

            // This always runs, including when no related products were rendered.
            UpdateDependentModules();
        }

        #endregion Public Functions

        #region Private Functions

        /// <summary>
        /// Reads the module settings, builds the rendering resource and adds the markup from the
        /// rendering engine to the placeholder.
        /// </summary>
        private void ShowRelatedProducts()
        {
            var redirectUrls = GetSetting("RedirectProductLinkTo");
            var productSpecificationLimit = GetSetting("RelatedProductModuleProductSummaryLength");
            var displaySettings = GetSetting("RelatedProductsDisplaySettings");
            var productTitleLimit = GetSetting("RelatedProductModuleProductTitleLength");
            int range = 0;
            int productTitleRange = 0;
            // A blank setting leaves the length at 0. A non-numeric setting throws
            // FormatException.
            if (!string.IsNullOrEmpty(productSpecificationLimit))
                range = int.Parse(productSpecificationLimit, CultureInfo.InvariantCulture);
            if (!string.IsNullOrEmpty(productTitleLimit))
                productTitleRange = int.Parse(productTitleLimit, CultureInfo.InvariantCulture);

            var resource = new VerticalPlatform.Core.Web.Dto.Articles.RelatedProductsResource
            {
                NavigateUrl = redirectUrls,
                SpecificationLength = range,
                DisplaySettings = displaySettings,
                ProductTitleLength = productTitleRange
            };
            // The rendering parameters use the query string names "ltid" and "cids", together with
            // the current user's location.
            var parameters = new RelatedProductRenderingParameters
            {
                LeadTypeParameterName = "ltid",
                ContentIdParameterName = "cids",
                CurrentSiteId = SiteId,
                Location = SiteContext.Current.CurrentUser.Location
            };
            // The article's own SiteId is passed to the rendering engine instead of this module's
            // SiteId.
            var article = _articleService.GetArticle(ArticleId);
            var output = RenderingEngine.GetRenderedResource(ArticleId, resource, article.SiteId, false, false, parameters, SiteContext.Current.CurrentPage.Name, SiteContext.Current.CurrentPage.Title);            
            phRelatedProducts.Controls.Add(new LiteralControl(output));

            // The literal is added even when empty. Only IsEmpty reports that there is no output.
            if (string.IsNullOrEmpty(output))
            {
                _isEmpty = true;
            }
        }

        #endregion Private Functions
    }
}
