/*
 * Renders an author profile for the author id given in the auid query value. When that author
 * exists and is enabled, it sets the page title to the author's name. It then writes one HTML
 * block for each item of the AuthorProfileAuthorDisplaySettings setting, in that setting's order,
 * into a placeholder; the photo goes separately into a server image control. A missing or disabled
 * author is redirected to a configured path on the same host, or the request ends with a 404. Long
 * profile text is split by word count into a visible part and a hidden part behind a "Read More"
 * link.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using VerticalPlatform.Core.Collections;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Helpers;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Web.UI.Articles;
using MelraDex.Web;
using MelraDex.Web.UI;
using System.Text.RegularExpressions;
using VerticalPlatform.Core;

namespace ObmeMex.Modules.Articles
{
    public partial class AuthorProfile : ModuleBase
    {
        #region Services

        private readonly ArticleService _articleService = ServiceFactory.CreateService<ArticleService>();
        private readonly MediaService _mediaService = ServiceFactory.CreateService<MediaService>();
        private readonly SiteService _siteService = ServiceFactory.CreateService<SiteService>();

        #endregion

        /// <summary>
        /// Word separators for GetSubStringPortions. They are joined into a regex character class,
        /// and a token made of one of them alone is not counted as a word.
        /// </summary>
        private readonly List<string> _delimiters = new List<string>() { " ", "," };
        private bool _isEmpty;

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

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Without auid nothing renders and no redirect happens. A non-numeric value makes
            // Convert.ToInt32 throw FormatException.
            if (Request.QueryString["auid"] != null && !string.IsNullOrEmpty(Request.QueryString["auid"]))
            {
                var auId = Convert.ToInt32(Request.QueryString["auid"], CultureInfo.InvariantCulture);
                var author = _articleService.GetAuthor(auId);
                if (author != null && author.Enabled)
                {
                    // The name is set on the module's Title first and then copied to the current
                    // page's title.
                    Title = author.FirstName + " " + author.LastName;
                    SiteContext.Current.CurrentPage.Title = this.Title;

                    StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture);
                    var writer = new HtmlTextWriter(stringWriter);
                    // When the setting is empty no items are written, and the placeholder receives
                    // an empty literal.
                    var authorDisplaySettings = GetSetting("AuthorProfileAuthorDisplaySettings", string.Empty);
                    if (authorDisplaySettings != string.Empty)
                    {
                        // The whole collection is passed with each item so that the image case can
                        // check whether the degree is also listed.
                        var authorDataItems = AuthorDisplaySettings.GetAuthorDisplaySetting(authorDisplaySettings);
                        foreach (var authorDataItem in authorDataItems)
                        {
                            RenderAuthorDisplaySetting(author, writer, authorDataItem, authorDataItems);
                        }
                    }

                    var htmlString = stringWriter.ToString();

                    renderAuthorItems.Controls.Add(new LiteralControl(htmlString));
                }
                else
                {
                    // Reached when the author is null or disabled.
                    var redirectUrl = GetSetting("AuthorProfileRedirectUrl", string.Empty);

                    if (!string.IsNullOrEmpty(redirectUrl))
                    {
                        StringBuilder url = new StringBuilder();
                        url.Append(Request.Url.Scheme);
                        url.Append("://");
                        url.Append(Request.Url.Host);
                        if (Request.Url.Port > 0 && Request.Url.Port != 80)
                        {
                            url.Append(':');
                            url.Append(Request.Url.Port);
                        }
                        url.Append(redirectUrl);
                        Response.Redirect(url.ToString());
                    }
                    else
                    {
                        // With no redirect setting, the request ends as a 404 HttpException.
                        throw new System.Web.HttpException(404, "Page not found", 404);
                    }
                }
            }
        }

        /// <summary>
        /// Writes markup for one display item to the writer; the image case also updates the server
        /// image controls.
        /// </summary>
        private void RenderAuthorDisplaySetting(Author author, HtmlTextWriter writer, AuthorDataItem item, AuthorDataItemCollection authorDisplaySettings)
        {
            // The word limit is read on every call and defaults to 50. int.Parse throws if the
            // setting is not numeric.
            var authorDescriptionLength = int.Parse(GetSetting("AuthorProfileDescriptionMaxWords", "50"));
            var className = "";
            switch (item)
            {
                case AuthorDataItem.AuthorImage:
                    {
                        // The thumbnail goes to divProfileImg and not to the writer; the name and
                        // the degree, if listed, follow in a separate div.
                        this.RenderThumbnail(author);
                        writer.AddAttribute(HtmlTextWriterAttribute.Class, "author-name-degree");
                        writer.RenderBeginTag(HtmlTextWriterTag.Div);

                        className = "author-name";
                        writer.AddAttribute(HtmlTextWriterAttribute.Class, className);
                        writer.RenderBeginTag(HtmlTextWriterTag.H1);
                        var authorName = author.FirstName + " " + author.LastName;
                        writer.Write(authorName);
                        writer.RenderEndTag(); //h1

                        // AuthorDegree has no case of its own, so the degree appears only inside
                        // this block, and only when AuthorImage is also listed.
                        if (authorDisplaySettings.Contains(AuthorDataItem.AuthorDegree))
                        {
                            className = "author-authorDegree";
                            writer.AddAttribute(HtmlTextWriterAttribute.Class, className);
                            writer.RenderBeginTag(HtmlTextWriterTag.H1);
                            writer.Write(author.Degree);
                            writer.RenderEndTag(); //h1
                        }

                        writer.RenderEndTag(); //div
                        break;
                    }
                case AuthorDataItem.AuthorPosition:
                    className = "author-position";
                    this.RenderDivTag(writer, author.Position, className);
                    break;
                case AuthorDataItem.AuthorDepartment:
                    className = "author-department";
                    this.RenderDivTag(writer, author.Department, className);
                    break;
                case AuthorDataItem.AuthorOrganization:
                    className = "author-organization";
                    this.RenderDivTag(writer, author.Organization, className);
                    break;
                case AuthorDataItem.AuthorAboutAuthor:
                    className = "author-aboutAuthor";
                    // Writes the text EnumHelper.AuthorDisplaySettings returns for this item
                    // rather than any author field.
                    this.RenderDivTag(writer, VerticalPlatform.Core.Helpers.EnumHelper.AuthorDisplaySettings(item), className);
                    break;
                case AuthorDataItem.AuthorDescription:
                    {
                        writer.AddAttribute(HtmlTextWriterAttribute.Class, "author-profile");
                        writer.RenderBeginTag(HtmlTextWriterTag.Div);
                        // An empty ProfileHtml leaves an empty author-profile div.
                        if (!string.IsNullOrEmpty(author.ProfileHtml))
                        {
                            var textArray = this.GetSubStringPortions(authorDescriptionLength, author.ProfileHtml);
                            className = "author-description";
                            this.RenderDivTag(writer, textArray[0], className);
                            // Only when the text passes the word limit does the rest go into a
                            // second div, followed by a "Read More" link whose href does nothing
                            // and whose caret icon has the id authorReadMore_caret.
                            if (textArray[1].Length > 0)
                            {
                                string profileMoreClassName = "author-description-more";
                                this.RenderDivTag(writer, textArray[1], profileMoreClassName);

                                writer.AddAttribute(HtmlTextWriterAttribute.Href, "javascript:void(0);");
                                writer.AddAttribute(HtmlTextWriterAttribute.Class, "author-morelink");
                                writer.RenderBeginTag(HtmlTextWriterTag.A);
                                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                                writer.Write("Read More");
                                writer.RenderEndTag();//span

                                writer.AddAttribute(HtmlTextWriterAttribute.Class, "fa fa-caret-down");
                                writer.AddAttribute(HtmlTextWriterAttribute.Id, "authorReadMore_caret");
                                writer.RenderBeginTag(HtmlTextWriterTag.I);
                                writer.RenderEndTag(); //i
                                writer.RenderEndTag(); //a
                            }
                        }
                        writer.RenderEndTag(); //div
                        break;
                    }
                case AuthorDataItem.SpeakerTitle:
                    className = "author-speakerTitle";
                    this.RenderDivTag(writer, author.SpeakerTitle, className);
                    break;
                case AuthorDataItem.AuthorType:
                    {
                        // Authors of type Author get no type line; any other type shows its enum
                        // name.
                        if (author.AuthorType != AuthorType.Author)
                        {
                            className = "author-authorType";
                            var authorType = Enum.GetName(typeof(AuthorType), author.AuthorType);
                            this.RenderDivTag(writer, authorType, className);
                        }
                        break;
                    }
            }
        }

        private void RenderDivTag(HtmlTextWriter writer, string data, string className)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Class, className);
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.Write(data);
            writer.RenderEndTag();
        }

        private void RenderThumbnail(Author author)
        {
            // The size setting defaults to "0" and is cast to the enum. If the author has no image
            // or the size is NoImage, divProfileImg keeps the visibility it has in the markup.
            var imageSize = (ThumbImagesSize)int.Parse(GetSetting("AuthorProfileImageSize", "0"));
            if (author.HasImage && imageSize != ThumbImagesSize.NoImage)
            {
                string imageName = _mediaService.GetContentImageFileName(author.Id, imageSize);
                string mediaUrl = _mediaService.GetContentImage(_siteService.GetSite(SiteId), ContentType.Author, imageName);
                authorProfileImg.ImageUrl = PathHelper.CacheBust(mediaUrl);
                divProfileImg.Visible = true;
            }
        }

        /// <summary>
        /// Returns {first, rest}, where the first part holds up to maximumWordCount words. For
        /// example, with a limit of 2, "a b c d" splits into "a ", "b ", "c ", "d", and counting
        /// gives "a b " and "c d".
        /// </summary>
        private string[] GetSubStringPortions(int maximumWordCount, string toSplit)
        {
            var firstPart = new StringBuilder();
            var secondPart = new StringBuilder();
            int counter = 0;
            string patternGroup = string.Join("", _delimiters);
            // The lookbehind splits after each space or comma, so each delimiter stays at the end
            // of the token before it.
            string pattern = "(?<=[" + patternGroup + "])";
            foreach (var v in System.Text.RegularExpressions.Regex.Split(toSplit, pattern))
            {
                // Only a token that is exactly " " or "," skips the count; "word," counts as a
                // word.
                if (!_delimiters.Contains(v))
                {
                    counter++;
                }
                // Once the count passes the limit, every later token, delimiters included, goes to
                // the second part. A lone delimiter right after the last allowed word stays in the
                // first part because the count does not rise.
                if (counter > maximumWordCount)
                {
                    secondPart.Append(v);
                }
                else
                {
                    firstPart.Append(v);
                }
            }
            return new string[] { firstPart.ToString(), secondPart.ToString() };
        }
    }
}
