/*
 * Renders a list of gallery items as three nested divs around a ul, with one li per item. Items
 * are added through DataSource. At render time each item's ItemType picks one of three static
 * renderers from renderingMethods: a plain image, an image wrapped in a link, or a video
 * thumbnail. Image paths, except for review items, are built by GetPath from the site's image
 * media folder plus the item's file name. Nothing is written when DataSource is empty.
 */
namespace ObmeMex.Controls.Gallery
{
    using System.Collections.Generic;

    using System.Web.UI;
    using System.Web.UI.WebControls;

    using VerticalPlatform.Core;
    using VerticalPlatform.Core.Data.Entities;
    using VerticalPlatform.Core.Services;
    using MelraDex.Web;

    /// <summary>
    /// Gallery control used to display cycler control which displays a set of images.
    /// </summary>
    [ToolboxData("<{0}:Gallery runat=server></{0}:Gallery>")]
    public class Gallery : WebControl
    {
        /// <summary>
        /// Signature shared by the three renderers, so they can be looked up by item type.
        /// </summary>
        private delegate void PerformRender(HtmlTextWriter writer, GalleryItem item);

        /// <summary>
        /// Descriptions longer than this many characters, that is 191 or more, get the longCaption
        /// class in RenderImage.
        /// </summary>
        private const int LONG_CAPTION_CHARACTER_LIMIT = 190;

        /// <summary>
        /// Built in the constructor with an entry for each of the three GalleryItemType values that
        /// ItemType can return, so the lookup in RenderContents finds a renderer for every item.
        /// </summary>
        private readonly IDictionary<GalleryItemType, PerformRender> renderingMethods;
        private string _multimediaGalleryContainerCss;
        private string _multimediaGalleryCss;
        /// <summary>
        /// Created with the control and never replaced; DataSource has no setter, so callers fill
        /// this collection in place.
        /// </summary>
        private GalleryItemCollection _galleryItemCollection = new GalleryItemCollection();

        public Gallery()
        {
            this.renderingMethods = new Dictionary<GalleryItemType, PerformRender>
            {
                { GalleryItemType.Image, RenderImage },
                { GalleryItemType.ExternalLink, RenderLink },
                { GalleryItemType.Video, RenderVideo }
            };
        }

        /// <summary>
        /// Gets Data Source
        /// </summary>
        public GalleryItemCollection DataSource
        {
            get { return this._galleryItemCollection; }
        }

        /// <summary>
        /// Gets or Sets MultimediaGalleryContainer
        /// </summary>
        public string MultimediaGalleryContainer
        {
            get
            {
                // A null or empty value, including one set explicitly, falls back to the default
                // class on the next read.
                if (string.IsNullOrEmpty(this._multimediaGalleryContainerCss))
                {
                    this._multimediaGalleryContainerCss = "multimediaGalleryContainer";
                }

                return this._multimediaGalleryContainerCss;
            }

            set
            {
                this._multimediaGalleryContainerCss = value;
            }
        }

        /// <summary>
        /// Gets or Sets MultimediaGallery
        /// </summary>
        public string MultimediaGallery
        {
            get
            {
                // Same fallback as MultimediaGalleryContainer: a null or empty value reads as the
                // default class.
                if (string.IsNullOrEmpty(this._multimediaGalleryCss))
                {
                    this._multimediaGalleryCss = "multimediaGallery";
                }
                return this._multimediaGalleryCss;
            }

            set
            {
                this._multimediaGalleryCss = value;
            }
        }
        protected override void RenderContents(HtmlTextWriter writer)
        {
            // With no items nothing at all is written, not even the outer divs.
            if (DataSource != null && DataSource.Count > 0)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "img_gallery");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                // With the defaults the classes come out as multimediaGalleryContainer img here
                // and svwp multimediaGallery on the next div.
                writer.AddAttribute(HtmlTextWriterAttribute.Class, MultimediaGalleryContainer + " img");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);

                writer.AddAttribute(HtmlTextWriterAttribute.Class, "svwp " + MultimediaGallery);
                writer.RenderBeginTag(HtmlTextWriterTag.Div);

                writer.AddAttribute(HtmlTextWriterAttribute.Class, "background:transparent");
                writer.RenderBeginTag(HtmlTextWriterTag.Ul);

                foreach (GalleryItem galleryItem in DataSource)
                {
                    // Dispatch by ItemType: IsImage with AllowExternalLink gives ExternalLink,
                    // IsImage alone gives Image, and any non-image gives Video.
                    renderingMethods[galleryItem.ItemType](writer, galleryItem);
                }

                // close  <ul>
                writer.RenderEndTag();

                // close  <div class="svwp">
                writer.RenderEndTag();

                // close  <div class="multimediaGalleryContainer img">
                writer.RenderEndTag();

                // close <div class="img_gallery">
                writer.RenderEndTag();
            }
        }

        /// <summary>
        /// The li opens with no attributes. The href, the optional popup class and the title are
        /// queued afterwards, so they land on the a, and the img attributes are queued after the a
        /// opens, so they land on the img.
        /// </summary>
        private static void RenderLink(HtmlTextWriter writer, GalleryItem item)
        {
            // open <li>
            writer.RenderBeginTag(HtmlTextWriterTag.Li);
            writer.AddAttribute(HtmlTextWriterAttribute.Href, item.ExternalLink);

            // Only the Popup link type adds the popup sizing classes; other link types leave the
            // anchor without a class.
            if (item.ExternalLinkType == LinkType.Popup)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "popup w1100 h600");
            }

            if (!string.IsNullOrEmpty(item.ExternalLinkTitle))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Title, item.ExternalLinkTitle);
            }

            // <a>
            writer.RenderBeginTag(HtmlTextWriterTag.A);
            // The linked image is always resolved through GetPath, whatever IsReviewGalleryItem
            // says.
            string source = GetPath(item.Source);

            writer.AddAttribute("itemprop", "image");
            writer.AddAttribute(HtmlTextWriterAttribute.Alt, item.Description);
            writer.AddAttribute(HtmlTextWriterAttribute.Width, "400px");
            writer.AddAttribute(HtmlTextWriterAttribute.Height, "300px");
            writer.AddAttribute(HtmlTextWriterAttribute.Src, source);
            writer.RenderBeginTag(HtmlTextWriterTag.Img);

            // close <img>
            writer.RenderEndTag();
            // close <a>
            writer.RenderEndTag();
            // close <li>
            writer.RenderEndTag();
        }

        private static void RenderImage(HtmlTextWriter writer, GalleryItem item)
        {
            writer.RenderBeginTag(HtmlTextWriterTag.Li);
            // <img>

            string source = item.Source;
            string url;
            // Review items already carry a full source and are used as is; other sources are file
            // names joined to the site's image folder by GetPath.
            if (item.IsReviewGalleryItem)
            {
                url = source;
            }
            else
            {
                url = GetPath(source);
            }

            writer.AddAttribute("itemprop", "image");
            writer.AddAttribute(HtmlTextWriterAttribute.Alt, item.Description);
            if (item.Description.Length > LONG_CAPTION_CHARACTER_LIMIT)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "longCaption");
            }
            // Width and height are fixed at 400px by 300px here and in RenderLink; RenderVideo
            // sets neither.
            writer.AddAttribute(HtmlTextWriterAttribute.Width, "400px");
            writer.AddAttribute(HtmlTextWriterAttribute.Height, "300px");
            writer.AddAttribute(HtmlTextWriterAttribute.Src, url);
            writer.RenderBeginTag(HtmlTextWriterTag.Img);
            // close <img>
            writer.RenderEndTag();
            // close <li>
            writer.RenderEndTag();
        }

        private static void RenderVideo(HtmlTextWriter writer, GalleryItem item)
        {
            // These are added before the li opens, so the video li carries the video class and the
            // item's Source as its id, while the img inside gets only alt and src.
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "video");
            writer.AddAttribute(HtmlTextWriterAttribute.Id, item.Source);
            // open <li>
            writer.RenderBeginTag(HtmlTextWriterTag.Li);
            // <img>

            writer.AddAttribute(HtmlTextWriterAttribute.Alt, item.Description);
            // The thumbnail path is built from the image media folder, the same folder used for
            // pictures.
            writer.AddAttribute(HtmlTextWriterAttribute.Src, GetPath(item.ThumbnailSource));
            writer.RenderBeginTag(HtmlTextWriterTag.Img);
            // close <img>
            writer.RenderEndTag();
            // close <li>
            writer.RenderEndTag();
        }

        /// <summary>
        /// Plain concatenation: the current site's media folder for images is followed directly by
        /// the name, with no separator added. A new MediaService is created on each call.
        /// </summary>
        private static string GetPath(string name)
        {
            var mediaService = ServiceFactory.CreateService<MediaService>();
            return mediaService.GetContentTypeMediaPath(SiteContext.Current.Site, ContentType.Image) + name;
        }
    }
}
