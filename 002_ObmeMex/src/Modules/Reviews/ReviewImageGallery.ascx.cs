/*
 * Shows the images attached to a review article, identified by the "aid" query value. On load it
 * sets the module title from the article and its first author. It then fetches the article's image
 * URLs from the media service and turns each into a gallery item. A single image is written as a
 * plain img tag, while several use the gallery control plus an external player script, and the
 * markup goes into a literal.
 */
namespace ObmeMex.Modules.Reviews
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    using VerticalPlatform.Core.Data.Collections;
    using VerticalPlatform.Core.Data.Entities;
    using VerticalPlatform.Core.Services;
    using VerticalPlatform.Core.Web;
    using MelraDex.Web;
    using MelraDex.Web.UI;

    using ObmeMex.Controls.Gallery;

    public class ReviewImageGallery : ModuleBase
    {

        private ArticleService _articleService = ServiceFactory.CreateService<ArticleService>();

        private int _articleId;

        protected Literal reviewImageGalleryLiteral;

        #region Properties
        public int ArticleId
        {
            get
            {
                // Zero means "not set", so the query is read only then. A missing or non-numeric
                // aid keeps 0, and a value assigned through the setter takes precedence.
                if (this._articleId == 0 && !string.IsNullOrEmpty(Request.QueryString["aid"]))
                {
                    int id;
                    if (Int32.TryParse(Request.QueryString["aid"], out id))
                    {
                        this._articleId = id;
                    }
                }

                return this._articleId;
            }
            set { this._articleId = value; }
        }
        #endregion

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            SetTitle();
            RenderImageGallery();
        }

        private void SetTitle()
        {
            Article article = _articleService.GetArticle(this.ArticleId);
            AuthorCollection authors = _articleService.GetAuthorsByArticle(this.ArticleId);
            // The title is set only when the article exists and has at least one author, for
            // example "Title by First Last" using the first author's full name.
            if (article != null && authors.Count > 0)
            {
                Title = article.Title + " by " + authors[0].FullName;
            }
        }

        private void AddStartupScripts()
        {
            // Registering under a fixed type and key means repeated calls within one page add the
            // script only once. The protocol-relative path loads it over the page's own scheme.
            Page.ClientScript.RegisterClientScriptInclude(GetType(), "ReviewImageGalleryScript",
                                                          // ReSharper disable StringLiteralTypo
                                                          "//sadmin.brightcove.com/js/BrightcoveExperiences_all.js");
            // ReSharper restore StringLiteralTypo
        }

        private void RenderImageGallery()
        {
            var htmlStringBuilder = new HtmlTextWriter(new System.IO.StringWriter(CultureInfo.InvariantCulture));
            var definitions = GetGalleryDataSource();

	    // With no images nothing is rendered, and the literal is set to an empty string.
	    if(definitions != null && definitions.Count > 0)
	    {
		// A lone image or external link becomes one img tag with an itemprop of image and the
		// oneImage class. Any other case, including two or more items, uses the gallery control
		// and its script.
		if(definitions.Count == 1 && (definitions[0].ItemType == ObmeMex.Controls.Gallery.GalleryItemType.Image ||
		    definitions[0].ItemType == ObmeMex.Controls.Gallery.GalleryItemType.ExternalLink))
		{
		    htmlStringBuilder.AddAttribute("itemprop", "image");
		    htmlStringBuilder.AddAttribute(HtmlTextWriterAttribute.Src, definitions[0].Source);
		    htmlStringBuilder.AddAttribute(HtmlTextWriterAttribute.Class, "oneImage");
		    htmlStringBuilder.RenderBeginTag(HtmlTextWriterTag.Img);
		    htmlStringBuilder.RenderEndTag();
		}
		else
		{
		    AddStartupScripts();
		    var reviewItem = new Controls.Gallery.Gallery
		    {
			MultimediaGallery = "reviewItemGallery",
			MultimediaGalleryContainer = "reviewItemGalleryContainer"
		    };
		    reviewItem.DataSource.AddRange(definitions);
		    reviewItem.RenderControl(htmlStringBuilder);
		}
	    }


	    reviewImageGalleryLiteral.Text = htmlStringBuilder.InnerWriter.ToString();
        }

        private GalleryItemCollection GetGalleryDataSource()
        {
            var gallerydefnitions = new GalleryItemCollection();

	    using (var client = new VPMedia.VpMediaService())
	    {
		client.AuthenticationValue = new VPMedia.Authentication()
		{
		    Token = System.Configuration.ConfigurationManager.AppSettings["MediaSiteAuthToken"]
		};

		// Each returned URL serves as both the full image and the thumbnail, under a fixed
		// description.
		var imageUrlList = client.GetContentImageList(SiteContext.Current.Site.Code, 4, ArticleId, SiteContext.Current.Site.MediaUrl);
		foreach(var imageUrl in imageUrlList)
		{
		    GalleryItem item = new GalleryItem();
		    item.IsImage = true;
		    item.Description = "Review Image";
		    item.Source = imageUrl;
		    item.ThumbnailSource = imageUrl;
		    item.IsReviewGalleryItem = true;
		    gallerydefnitions.Add(item);
		}
	    }
            return gallerydefnitions;
        }
    }
}
