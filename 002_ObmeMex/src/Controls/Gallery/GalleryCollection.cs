namespace ObmeMex.Controls.Gallery
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    using VerticalPlatform.Core.Data.Entities;

    /// <summary>
    ///  Gallery item.
    /// </summary>
    public sealed class GalleryItem
    {
        /// <summary>
        /// Gets or sets IsImage
        /// </summary>
        public bool IsImage { get; set; }

        /// <summary>
        /// Gets or sets source
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// Gets or sets thumbnailsource.
        /// </summary>
        public string ThumbnailSource { get; set; }

        /// <summary>
        /// Gets or sets AllowExternalLink
        /// </summary>
        public bool AllowExternalLink { get; set; }

        /// <summary>
        /// Gets or sets ExternalLink
        /// </summary>
        public string ExternalLink { get; set; }

        /// <summary>
        /// Gets or sets ExternalLinkTitle
        /// </summary>
        public string ExternalLinkTitle { get; set; }

        /// <summary>
        /// Gets or sets description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets ExternalLinkType
        /// </summary>
        public LinkType ExternalLinkType { get; set; }

        /// <summary>
        /// Gets GalleryItemType
        /// </summary>
        internal GalleryItemType ItemType
        {
            get
            {
                GalleryItemType result = GalleryItemType.Image;

                // An image with AllowExternalLink becomes a linked image. Any non-image becomes a
                // video. Otherwise the item is a plain image.
                if (IsImage && AllowExternalLink)
                {
                    result = GalleryItemType.ExternalLink;
                }
                else if (!IsImage)
                {
                    result = GalleryItemType.Video;
                }

                return result;
            }
        }
        /// <summary>
        /// When this is set, Gallery uses Source as the full image URL instead of joining it to the
        /// media path.
        /// </summary>
        public bool IsReviewGalleryItem { get; set; }
    }

    /// <summary>
    /// Gallery Collection class.
    /// </summary>
    public sealed class GalleryItemCollection : Collection<GalleryItem>
    {
        /// <summary>
        /// Adds a range of galleryitem objects.
        /// </summary>
        /// <param name="collection">
        /// The collection of gallery item objects.
        /// </param>
        public void AddRange(IEnumerable<GalleryItem> collection)
        {
            // A null collection adds nothing. Items are added in enumeration order, and null items
            // are added too.
            if (collection != null)
            {
                foreach (GalleryItem item in collection)
                {
                    this.Add(item);
                }
            }
        }
    }
}
