/*
 * Renders a product's image area into a literal when the control loads. It first sets the module
 * title from the product and category ids read from the query string, then builds a gallery from
 * the product's multimedia entries, optionally led by the product's own image. When the gallery
 * would be empty, it falls back to one img tag showing the product image, or the manufacturer's
 * logo if a setting allows it, or an empty div. The query-string ids are cached in fields after
 * the first successful read. All markup is written to a string and assigned to the literal rather
 * than added as child controls.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using VerticalPlatform.Core.Services;
using MelraDex.Web;
using MelraDex.Web.UI;
using VerticalPlatform.Core.Data.Entities;
using System.IO;
using System.Globalization;
using VerticalPlatform.Core.Data.Collections;
using System.Collections.Generic;
using System.Text;
using ObmeMex.Controls.Gallery;
using VerticalPlatform.Core.Helpers;
using VerticalPlatform.Core.Data.Entities.Parameters;

namespace ObmeMex.Modules.ProductDetail
{
    public partial class ProductImageGallery : ModuleBase
    {
        /// <summary>
        /// Zero means "not yet resolved". A query value of zero therefore leaves the field at zero,
        /// and the query string is read again on each access.
        /// </summary>
        private int _productId;
        private int _categoryId;
        private const string SingleImageClassName = "largeImage";
        public int ProductId
        {
            get
            {
                int key = 0;
                // The query string is read only while the field is zero, so a value set through
                // the setter wins over "pid". Example: with ?pid=42 the id becomes 42, and with
                // ?pid=abc it stays 0.
                if (_productId == 0 && !string.IsNullOrEmpty(Request.QueryString["pid"]) && int.TryParse(Request.QueryString["pid"], out key))
                {
                    _productId = key;
                }
                return _productId;
            }

            set { _productId = value; }
        }
        private int CategoryId
        {
            get
            {
                // "ncatid" takes precedence over "catid". For example, ?ncatid=5&catid=9 gives 5,
                // while ?ncatid=x&catid=9 gives 9 because the failed parse falls through to the
                // else branch.
                if (_categoryId == 0)
                {
                    int key = 0;
                    if (!string.IsNullOrEmpty(Request.QueryString["ncatid"]) && int.TryParse(Request.QueryString["ncatid"], out key))
                    {
                        _categoryId = key;
                    }
                    else if (!string.IsNullOrEmpty(Request.QueryString["catid"]) && int.TryParse(Request.QueryString["catid"], out key))
                    {
                        _categoryId = key;
                    }
                }

                return _categoryId;
            }
        }

        /// <summary>
        /// These service instances are created by field initializers once per control instance,
        /// before OnLoad runs.
        /// </summary>
        ProductService _productService = ServiceFactory.CreateService<VerticalPlatform.Core.Services.ProductService>();
        CategoryService _categoryService = ServiceFactory.CreateService<VerticalPlatform.Core.Services.CategoryService>();
        MediaService _mediaService = ServiceFactory.CreateService<MediaService>();
        protected Literal productImageGalleryLiteral;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The title is set before rendering, and dependent modules are updated only after the
            // gallery markup exists.
            SetTitle();
            RenderImageGallery();
            UpdateDependentModules();
        }

        private void SetTitle()
        {
            this.Title = _productService.GetProductDetailHeaderContent(ProductId, CategoryId);
        }

        private void AddStartupScripts()
        {
            // Called only when a gallery is rendered. Because the include is registered under a
            // fixed type and key, it is added to the page at most once.
            Page.ClientScript.RegisterClientScriptInclude(this.GetType(), "ProductImageGalleryScript", "//sadmin.brightcove.com/js/BrightcoveExperiences_all.js");
        }
        private void RenderImageGallery()
        {
            // Rendering into an in-memory StringWriter lets the finished markup be assigned to the
            // literal at the end.
            HtmlTextWriter writer = new HtmlTextWriter(new StringWriter(CultureInfo.InvariantCulture));

            GalleryItemCollection galleryDataSource = GetGalleryDataSource();
            // The outer div is always emitted, even when neither a gallery nor a fallback image is
            // produced.
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            if (galleryDataSource.Any())
            {
                AddStartupScripts();
                Gallery gallery = new Gallery();
                gallery.DataSource.AddRange(galleryDataSource);
                gallery.RenderControl(writer);
            }
            else
            {
                // This fallback runs only when the gallery data source has no items.
                bool displayVendorImage = this.GetBooleanSetting("ProductImageGalleryDisplayVendorImage", false);
                Product product = _productService.GetProduct(this.ProductId);
                if (product != null)
                {
                    string cssClass = "singleImage";
                    Vendor vendor = _productService.GetManufacturer(product.Id);
                    // Example: a product without an image, with the setting on and a vendor that
                    // has an image, renders the vendor logo with class "singleImage vendorImage".
                    // If the setting is off, nothing is rendered inside the div.
                    if (product.HasImage || (displayVendorImage && vendor != null && vendor.HasImage))
                    {
                        // Attributes added before RenderBeginTag attach to the next tag opened,
                        // which here is the img.
                        writer.AddAttribute("itemprop", "image");
                        if (product.HasImage)
                        {
                            var categories = _categoryService.GetParentLeafCategoriesByProductId(product.Id, this.SiteId);
                            // Looks up the large-image parameter for every parent leaf category of
                            // the product in one call, passing their ids as a comma-separated
                            // string.
                            var categoryParameterCollection = _categoryService.GetMultipleCategoriesParamters(StringHelper.GetCommaSeparatedString(categories.Select(x => x.Id)), ParameterType.ShowLargeImageInGalleryForProductInThisCategory);

                            // A single category whose value equals the Display name is enough to
                            // add the large class. The resulting class is then "singleImage
                            // largeImage".
                            var largeImageFlag = categoryParameterCollection.FirstOrDefault(x => x.ParameterValue == DisplayStatus.Display.ToString());
                            // The file name comes from GetContentImage, so it follows the site's
                            // logo thumbnail size rather than a fixed size.
                            writer.AddAttribute(HtmlTextWriterAttribute.Src, _mediaService.GetContentImage(SiteContext.Current.Site, ContentType.ProductImage, GetContentImage(this.ProductId)));
                            if (largeImageFlag != null)
                            {
                                cssClass += " " + SingleImageClassName;
                            }
                        }
                        else
                        {
                            // The vendor's id is used as the content id with the VendorLogo
                            // content type. This branch runs only when the product has no image,
                            // so the vendor is known to be non-null here.
                            writer.AddAttribute(HtmlTextWriterAttribute.Src, _mediaService.GetContentImage(SiteContext.Current.Site, ContentType.VendorLogo, GetContentImage(vendor.Id)));
                            cssClass += " vendorImage";
                        }
                        writer.AddAttribute(HtmlTextWriterAttribute.Class, cssClass);
                        writer.AddAttribute(HtmlTextWriterAttribute.Alt, GetProductImageAltInformation(product));
                        writer.RenderBeginTag(HtmlTextWriterTag.Img);
                        writer.RenderEndTag();
                    }
                }
            }
            writer.RenderEndTag();
            // InnerWriter is the StringWriter created above, so ToString returns all the
            // accumulated markup.
            productImageGalleryLiteral.Text = writer.InnerWriter.ToString();
        }
        /// <summary>
        /// Builds the product name, followed by " from {vendor}" when a manufacturer exists.
        /// Example: "Pump from Vendor".
        /// </summary>
        public string GetProductImageAltInformation(Product product)
        {
            StringBuilder productInformation = new StringBuilder();
            productInformation.Append(product.Name);
            Vendor vendor = _productService.GetManufacturer(product.Id);
            if (vendor != null)
            {
                productInformation.AppendFormat(" from {0}", vendor.Name);
            }
            return productInformation.ToString();
        }
        private GalleryItemCollection GetGalleryDataSource()
        {
            // The entries may come back null or empty; both cases are handled below.
            ProductMultimediaItemCollection productMultimediaItems = _productService.GetMultimediaItems(ProductId);
            MultimediaEntryCollection multimediaEntries = _productService.GetMultimediaEntries(productMultimediaItems);
            string productImageFilename = string.Empty;
            Product product = _productService.GetProduct(ProductId);
            bool renderProductImageasFirst = this.GetBooleanSetting("ProductAsImageGalleryFirstImage", false);
            // With no multimedia entries, the product image uses the site thumbnail size;
            // otherwise it uses Large. The file name is used only when the
            // ProductAsImageGalleryFirstImage setting is on.
            if (product != null && product.HasImage)
            {
                if (multimediaEntries == null || multimediaEntries.Count == 0)
                    productImageFilename = GetContentImage(ProductId);
                else
                    productImageFilename = _mediaService.GetContentImageFileName(ProductId, ThumbImagesSize.Large);
            }
            GalleryItemCollection dataSource = new GalleryItemCollection();
            if (!string.IsNullOrEmpty(productImageFilename) && renderProductImageasFirst)
            {
                GalleryItem galleryItem = new GalleryItem();
                galleryItem.IsImage = true;
                galleryItem.Description = "Product Image";
                galleryItem.Source = productImageFilename;
                galleryItem.ThumbnailSource = productImageFilename;
                dataSource.Add(galleryItem);
            }
            if (multimediaEntries != null)
            {
                foreach (MultimediaEntry multimediaEntry in multimediaEntries)
                {
                    GalleryItem galleryItem = new GalleryItem();
                    galleryItem.ThumbnailSource = multimediaEntry.ThumbnailImageLink;
                    // An external link is enabled only for a non-empty TargetLink, but the link
                    // type is copied for every entry.
                    if (!string.IsNullOrEmpty(multimediaEntry.TargetLink))
                    {
                        galleryItem.AllowExternalLink = true;
                        galleryItem.ExternalLink = multimediaEntry.TargetLink;
                    }
                    galleryItem.ExternalLinkType = multimediaEntry.LinkType;
                    // When the title is empty, the media item name serves as the description.
                    if (string.IsNullOrEmpty(multimediaEntry.Title))
                    {
                        galleryItem.Description = multimediaEntry.MediaItemName;
                    }
                    else
                    {
                        galleryItem.Description = multimediaEntry.Title;
                    }
                    galleryItem.Source = multimediaEntry.MediaItemName;
                    // Only entries of type Image are flagged as images; all other entries keep the
                    // default IsImage value.
                    if (multimediaEntry.MultimediaType == MultimediaType.Image)
                    {
                        galleryItem.IsImage = true;
                    }
                    dataSource.Add(galleryItem);
                }
            }
            return dataSource;
        }

        private string GetContentImage(int contentId)
        {
            string contentImage;
            // The thumbnail size comes from a site parameter, and its numeric value is cast
            // directly to ThumbImagesSize. For example, "3" becomes (ThumbImagesSize)3. A missing
            // parameter or a non-numeric value falls back to Large.
            SiteParameter siteLogoParameter = ServiceFactory.CreateService<SiteService>().GetSiteParameter(SiteContext.Current.Site.Id, ParameterType.MasterPageLMainLogoThumbnailSize);
            if (siteLogoParameter != null)
            {
                int siteLogoThumbnailSize;
                if (int.TryParse(siteLogoParameter.ParameterValue, out siteLogoThumbnailSize))
                {
                    contentImage = _mediaService.GetContentImageFileName(contentId, (ThumbImagesSize)siteLogoThumbnailSize);
                }
                else
                {
                    contentImage = _mediaService.GetContentImageFileName(contentId, ThumbImagesSize.Large);
                }
            }
            else
            {
                contentImage = _mediaService.GetContentImageFileName(contentId, ThumbImagesSize.Large);
            }
            return contentImage;
        }
    }
}
