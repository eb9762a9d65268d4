namespace ObmeMex.Controls.Gallery
{
    /// <summary>
    /// Item type
    /// </summary>
    internal enum GalleryItemType
    {
        /// <summary>
        /// Gallery item kinds; members are implicitly numbered from zero, so inserting one shifts
        /// the values after it.
        /// </summary>
        Image,
        ExternalLink,
        Video,
    }
}
