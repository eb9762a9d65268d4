/*
 * Lists the media files linked to one content item as download links inside phContent, and records
 * whether any were shown. RenderAssociatedDocuments looks up the links from TargetContentType and
 * ContentId to Media items and resolves each linked file to a public document path. It filters the
 * files by a per-link setting that can require the current user to have submitted a lead for the
 * content. The files that pass go to RenderDocuments as file name to URL pairs; when none pass,
 * _isEmpty is set so IsEmpty reports true. Callers set TargetContentType and ContentId before
 * calling RenderAssociatedDocuments, and read IsEmpty after it.
 */
namespace ObmeMex.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    using VerticalPlatform.Core;
    using VerticalPlatform.Core.Data.Collections;
    using VerticalPlatform.Core.Data.Entities;
    using VerticalPlatform.Core.Data.Entities.Settings;
    using VerticalPlatform.Core.ExceptionHandling;
    using VerticalPlatform.Core.Services;
    using MelraDex.Web;
    using MelraDex.Web.UI;

    /// <summary>
    /// Class having methods to display the associated documents for page
    /// </summary>
    public class AssociatedDocuments : ModuleBase
    {
        #region Class Members

        /// <summary>
        /// Only ever set to true, when nothing is shown; it stays false until
        /// RenderAssociatedDocuments finds no document, so IsEmpty read before that call returns
        /// false.
        /// </summary>
        private bool _isEmpty;
        /// <summary>
        /// Each instance creates its own service objects when the control is constructed.
        /// </summary>
        private ContentService _contentService = ServiceFactory.CreateService<ContentService>();
        private FileService _fileService = ServiceFactory.CreateService<FileService>();
        private LeadService _leadService = ServiceFactory.CreateService<LeadService>();
        private MediaService _mediaService = ServiceFactory.CreateService<MediaService>();

        #endregion

        #region Controls
        protected PlaceHolder phContent;
        #endregion Controls

        #region Methods

        /// <summary>
        /// This method gets the associated documents for the page and renders it.
        /// </summary>
        public void RenderAssociatedDocuments()
        {
            // Links are fetched for the current site from the target content item to items of the
            // Media type; each link's AssociatedContentId is then used as a file id.
            ContentToContentCollection resultCollection = _contentService.GetContentToContentByContentTypes(base.SiteId, this.TargetContentType, ContentType.Media, this.ContentId);

            // Keyed by file name, so a second link to a file with the same name makes Add throw
            // ArgumentException; each value is the resolved URL for that file.
            Dictionary<string, string> documentDictionary = new Dictionary<string, string>();

            if (resultCollection.Count > 0)
            {
                foreach (ContentToContent contentToContent in resultCollection)
                {
                    VerticalPlatform.Core.Data.Entities.File file = _fileService.GetFile(contentToContent.AssociatedContentId);
                    string imageSource = this._mediaService.GetAppRelativePublicSiteDocumentPath(SiteContext.Current.Site.Code, file.FileName);

                    // A file whose public document path comes back null or empty is skipped, and
                    // the other links are still processed.
                    if (!string.IsNullOrEmpty(imageSource))
                    {
                        // ResolveUrl converts the app-relative path into a URL the browser can
                        // request.
                        imageSource = ResolveUrl(imageSource);
                        // The setting decides access per link: a missing setting or "False" lists
                        // the document, "True" lists it only for a signed-in user who has
                        // submitted a lead for this content, and any other value, compared
                        // case-sensitively, lists nothing.
                        ContentToContentSetting contetToContetSetting = _contentService.GetContentToContentSetting(contentToContent.Id, "IsRequiredToSubmitLeadToDownload");
                        if (contetToContetSetting != null)
                        {
                            if (contetToContetSetting.SettingValue == "False")
                            {
                                documentDictionary.Add(file.FileName, imageSource);
                            }
                            else if (contetToContetSetting.SettingValue == "True")
                            {
                                SecurityManager securityManager = new SecurityManager();
                                int userId = securityManager.UserId;
                                // A user id of zero or below counts as no signed-in user, so the
                                // lead check is skipped and the document is withheld.
                                if (userId > 0 && _leadService.IsLeadSubmitted(userId, this.TargetContentType, this.ContentId))
                                {
                                    documentDictionary.Add(file.FileName, imageSource);
                                }
                            }
                        }
                        else
                        {
                            documentDictionary.Add(file.FileName, imageSource);
                        }
                    }
                }

                // Links existed but every file was filtered out; this is reported the same way as
                // having no links at all.
                if (documentDictionary.Count > 0)
                {
                    this.RenderDocuments(documentDictionary);
                }
                else
                {
                    this._isEmpty = true;
                }
            }
            else
            {
                this._isEmpty = true;
            }
        }

        /// <summary>
        /// This method renders the documents in the collection.
        /// </summary>
        /// <param name="documentDictionary">The dictionary.</param>
        private void RenderDocuments(Dictionary<string, string> documentDictionary)
        {
            if (documentDictionary.Count > 0)
            {
                // The links are built as one HTML string and added as a single literal. File names
                // are written HTML-encoded as link text.
                using (var sw = new StringWriter(CultureInfo.CurrentCulture))
                {
                    var writer = new HtmlTextWriter(sw);
                    // Each entry becomes an anchor with class pdf_icon that opens in a new window,
                    // followed by a line break.
                    foreach (string key in documentDictionary.Keys)
                    {
                        writer.AddAttribute(HtmlTextWriterAttribute.Class, "pdf_icon");
                        // AddAttribute only queues attributes, and they are applied to the next
                        // RenderBeginTag, here the anchor.
                        writer.AddAttribute(HtmlTextWriterAttribute.Href, documentDictionary[key]);
                        writer.AddAttribute(HtmlTextWriterAttribute.Target, "_blank");
                        writer.RenderBeginTag(HtmlTextWriterTag.A);
                        writer.WriteEncodedText(key);
                        writer.RenderEndTag();
                        writer.WriteBreak();
                    }

                    phContent.Controls.Add(new LiteralControl(sw.ToString()));
                    writer.Dispose();
                    sw.Dispose();
                }
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// To get or set the target content type
        /// </summary>
        public ContentType TargetContentType { get; set; }

        /// <summary>
        /// To get or set the Content Id
        /// </summary>
        public int ContentId { get; set; }

        /// <summary>
        /// To check the current page is empty.
        /// </summary>
        /// <returns> Returns true or false.</returns>
        public override bool IsEmpty
        {
            get
            {
                // Reflects the last RenderAssociatedDocuments call; nothing in this class sets it
                // back to false.
                return this._isEmpty;
            }
        }

        #endregion

        #region Method override

        /// <summary>
        /// ->OnLoad
        /// </summary>
        /// <param name="e"> System.EventArgs e.</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        #endregion
    }
}
