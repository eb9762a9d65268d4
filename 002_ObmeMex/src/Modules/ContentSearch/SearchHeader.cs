/*
 * Builds the search results header for a page: a menu of anchor links (one for all results and one
 * per result module), or a no-results message when there are none. OnInit reads the module
 * settings and the vendor query parameter, then defers rendering to the page's PageLoadCompleted
 * event, so SearchHeaderData is read from SiteContext only when that event fires. When a positive
 * vendor id is given, ProductService decides whether the header is shown at all; if not, nothing
 * is added and IsEmpty becomes true. The markup is built with HtmlTextWriter into a string and
 * added to placeholders as literal controls, with an optional sub-heading in its own placeholder.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using VerticalPlatform.Core;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Helpers;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Elastic.Core.QueryBuilders.Document;
using MelraDex.Web;
using MelraDex.Web.Data.Entities;
using MelraDex.Web.Providers;
using MelraDex.Web.UI;
using MelraDex.Web.UI.Controls;
using MelraDex.Web.Data.CompositeEntities;

namespace ObmeMex.Modules.ContentSearch
{
    public class SearchHeader : ModuleBase, IBreadcrumbProvider
    {
        /// <summary>
        /// Returned from GetBreadcrumb; the same instance is updated and handed out on every call.
        /// </summary>
        private readonly Breadcrumb _breadCrumb = new Breadcrumb();
        private readonly ProductService _productService = ServiceFactory.CreateService<ProductService>();

        private string _emptyHeaderText;
        private string _subHeadingText;
        private string _noSearchPerformedText;
        /// <summary>
        /// Kept as text and later compared with the exact string "True", so any other casing or
        /// value leaves the no-search-performed message off.
        /// </summary>
        private string _noSearchPerformedSettingEnabled;
        /// <summary>
        /// Stays false until RenderSearchHeader runs at PageLoadCompleted, and is set true only
        /// when the vendor profile check rejects rendering, not when there are no results.
        /// </summary>
        private bool _isEmpty;
        /// <summary>
        /// Zero when the vendor query parameter is absent or not an integer, which skips the vendor
        /// profile check.
        /// </summary>
        private int _vendorId;
        /// <summary>
        /// Uses the same exact "True" comparison; when on, the All entry and every module entry
        /// show a result count.
        /// </summary>
        private string _searchHeaderDisplayCount;

        protected PlaceHolder subHeadingPlaceHolder;
        protected HtmlGenericControl searchHeaderDiv;
        protected PlaceHolder headerPlaceHolder;

        public override bool IsEmpty
        {
            get { return _isEmpty; }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            LoadModuleInstanceSettings();
            LoadQueryStringParameters();
            // Rendering waits for the page-wide load-completed event, so the shared search header
            // data is read when that event fires rather than during this control's own init.
            PageBase.PageLoadCompleted += PageBase_PageLoadCompleted;
        }

        private void PageBase_PageLoadCompleted(object sender, EventArgs e)
        {
            RenderSearchHeader();
        }

        private void LoadModuleInstanceSettings()
        {
            _emptyHeaderText = GetSetting("NoSearchResultMessage", string.Empty);
            _noSearchPerformedText = GetSetting("NoSearchPerformedMessage", string.Empty);
            _noSearchPerformedSettingEnabled = GetSetting("EnableNoSearchPerformedMessage", "False");
            _searchHeaderDisplayCount = GetSetting("SearchHeaderDisplayCount", "False");
            _subHeadingText = GetSetting("SearchHeaderSubHeading", string.Empty);
        }

        private void RenderSearchHeader()
        {
            bool canRender = true;
            // Non-positive ids, including the zero default, skip the check, so the header renders.
            if (_vendorId > 0)
            {
                canRender = _productService.ShouldRenderVendorProfileModule(_vendorId, VendorProfileDisplaySettings.SearchHeader, SiteContext.Current.CurrentPage.Name);
            }

            if (canRender)
            {
                RenderSearchHeaderSubHeading();

                using (StringWriter swriter = new StringWriter(CultureInfo.CurrentCulture))
                {
                    using (HtmlTextWriter htmlWriter = new HtmlTextWriter(swriter))
                    {
                        // Any entry produces the menu; an empty sequence falls through to one of
                        // the two messages, so a header that is allowed to render always shows
                        // something.
                        if (SiteContext.Current.SearchHeaderData.Any())
                        {
                            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "searchMenu");
                            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
                            string allText = "All";
                            if (_searchHeaderDisplayCount == "True")
                            {
                                // Sums every module's count for the All entry, e.g. counts 3 and 5
                                // give "All (8)".
                                int totalCount = 0;
                                foreach (SearchResultData s in SiteContext.Current.SearchHeaderData)
                                {
                                    totalCount = totalCount + s.SearchResultModuleCounts;
                                }
                                allText = string.Format("All ({0})", totalCount);
                            }
                            // The All entry is written first, so it always leads the list, and its
                            // anchor is the fixed key "All".
                            RenderSearchHeaderLink(htmlWriter, allText, "All");
                            foreach (SearchResultData sticDt in SiteContext.Current.SearchHeaderData)
                            {
                                string linkText = sticDt.SearchResultModuleText;
                                if (_searchHeaderDisplayCount == "True")
                                {
                                    linkText = string.Format("{0} ({1})", sticDt.SearchResultModuleText, sticDt.SearchResultModuleCounts);
                                }
                                // The anchor key joins the module instance id and its text, e.g.
                                // 12 and "Articles" give "12-Articles" before FormatUrl; since the
                                // dash is always there, only an empty linkText can make
                                // RenderSearchHeaderLink skip an entry.
                                string link = sticDt.ModuleInstanceId + "-" + sticDt.SearchResultModuleText;
                                RenderSearchHeaderLink(htmlWriter, linkText, link);
                            }
                            htmlWriter.RenderEndTag(); // For ul
                            htmlWriter.RenderEndTag(); // For div
                        }
                        else
                        {
                            // The no-search-performed message is chosen only when no search term is
                            // present and the setting is enabled. Both messages fall back to the
                            // same default text.
                            if (string.IsNullOrEmpty(Request.QueryString["search"]) && _noSearchPerformedSettingEnabled == "True")
                            {
                                RenderNoSearchPerformedMessage(htmlWriter);
                            }
                            else
                            {
                                RenderNoSearchResults(htmlWriter);
                            }
                        }

                        // Both branches write into the same writer, so either the menu or one
                        // message is added to the placeholder.
                        headerPlaceHolder.Controls.Add(new LiteralControl(htmlWriter.InnerWriter.ToString()));
                    }
                }
            }
            else
            {
                _isEmpty = true;
            }
        }

        private void RenderSearchHeaderLink(HtmlTextWriter htmlWriter, string linkText, string link)
        {
            // Entries with no text or no target are skipped entirely, leaving no empty list item.
            if (!string.IsNullOrEmpty(linkText) && !string.IsNullOrEmpty(link))
            {
                // The li tag is opened before the attributes are added because HtmlTextWriter
                // attaches pending attributes to the next opened tag; this order puts title and
                // href on the anchor, not the list item.
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Title, linkText);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, ("#" + StringHelper.FormatUrl(link)));
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                htmlWriter.WriteLine(linkText);
                htmlWriter.RenderEndTag();
                htmlWriter.RenderEndTag();
            }
        }

        private void RenderSearchHeaderSubHeading()
        {
            // Without a sub-heading setting nothing is added to subHeadingPlaceHolder.
            if (!string.IsNullOrEmpty(_subHeadingText))
            {
                using (StringWriter swriter = new StringWriter(CultureInfo.CurrentCulture))
                {
                    using (HtmlTextWriter htmlWriter = new HtmlTextWriter(swriter))
                    {
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "search-bar");
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                        // The setting text is written without encoding, so markup in it is emitted
                        // as HTML.
                        htmlWriter.Write(_subHeadingText);
                        htmlWriter.RenderEndTag();
                        subHeadingPlaceHolder.Controls.Add(new LiteralControl(htmlWriter.InnerWriter.ToString()));
                    }
                }
            }
        }

        private void RenderNoSearchResults(HtmlTextWriter htmlWriter)
        {
            // The default is stored back into the field, so it stays in place for any later call.
            if (string.IsNullOrEmpty(_emptyHeaderText))
            {
                _emptyHeaderText = "Your search terms and filters produced no results.";
            }

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "noResults");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlWriter.WriteLine(_emptyHeaderText);
            htmlWriter.RenderEndTag();
        }

        public Breadcrumb GetBreadcrumb()
        {
            // The current page name is refreshed on each call, and the breadcrumb is told not to
            // repeat it at the end.
            _breadCrumb.CurrentPage = SiteContext.Current.CurrentPage.Name;
            _breadCrumb.IsDisplayCurrentPageAtTheEnd = false;
            return _breadCrumb;
        }

        private void LoadQueryStringParameters()
        {
            int vendorId;
            // A missing, non-numeric or out-of-range value leaves _vendorId at zero.
            if (!string.IsNullOrEmpty(Request.QueryString["vendor"]) && int.TryParse(Request.QueryString["vendor"], out vendorId))
            {
                _vendorId = vendorId;
            }
        }

        private void RenderNoSearchPerformedMessage(HtmlTextWriter htmlWriter)
        {
            // Same markup and noResults class as RenderNoSearchResults; only the configured text
            // differs.
            if (string.IsNullOrEmpty(_noSearchPerformedText))
            {
                _noSearchPerformedText = "Your search terms and filters produced no results.";
            }

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "noResults");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlWriter.WriteLine(_noSearchPerformedText);
            htmlWriter.RenderEndTag();
        }
    }
}
