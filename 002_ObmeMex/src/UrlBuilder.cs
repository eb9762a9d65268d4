#region NameSpaces

using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Text;
using System.Web;
using VerticalPlatform.Core;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Web;
using VerticalPlatform.Core.Helpers;
using MelraDex.Web;

#endregion

namespace ObmeMex
{
    public static class UrlBuilder
    {
        /// <summary>The query keys of the article, its section and the comment that article pages read.</summary>
        internal const string PageQueryArticleId = "aid";
        internal const string PageQueryArticleSectionId = "asid";
        internal const string PageQueryArticleCommentId = "cmtid";

        /// <summary>
        /// Convert a NameValueCollection into string dictionary
        /// </summary>
        /// <param name="nameValuePairs"></param>
        /// <returns></returns>
        internal static StringDictionary GetParameters(NameValueCollection nameValuePairs)
        {
            // StringDictionary lowercases its keys and throws on a duplicate key, so each key in
            // the source collection must be unique regardless of case. Where a key has several
            // values, NameValueCollection.Get(index) returns them as one comma-separated string.
            StringDictionary queryStringPara = new StringDictionary();

            // Entries are read by position so that each key is paired with its combined value in a
            // single pass.
            for (int index = 0; index < nameValuePairs.Count; index++)
            {
                queryStringPara.Add(nameValuePairs.Keys[index].ToString(), nameValuePairs.Get(index));
            }

            return queryStringPara;
        }

        /// <summary>
        /// Gets the url of the HomePage.
        /// </summary>
        /// <returns></returns>
        internal static string GetHomePageUrl()
        {
            return UrlProvider.GenerateHomepageUrl();
        }

        /// <summary>
        /// Gets the default lead form url with content ids and category id and vendor id
        /// </summary>
        /// <returns></returns>
        internal static string GetLeadFormUrl(int siteId, string leadType, string contentIds, int categoryId, int? vendorId, string matrixPositions)
        {
            // The value sent as "ltid" is the id of the lead-form action that the lead service
            // resolves for this site and lead type, not the lead type string itself.
            var leadFormNextAction = ServiceFactory.CreateService<LeadService>().GetAction(siteId, ActionType.LeadForm, leadType);

            NameValueCollection nameValuePairs = new NameValueCollection();
            nameValuePairs.Add("ltid", leadFormNextAction.Id.ToString(CultureInfo.InvariantCulture));

            // Empty content ids and empty matrix positions are left out, but "catid" is always
            // sent, even when it is 0.
            if (!String.IsNullOrEmpty(contentIds))
            {
                nameValuePairs.Add("cids".ToString(), contentIds);
            }
            nameValuePairs.Add("catid".ToString(), categoryId.ToString(CultureInfo.InvariantCulture));
            // The vendor pair is skipped both for null and for 0, so a zero id never reaches the
            // form.
            if (vendorId != null && vendorId != 0)
            {
                nameValuePairs.Add("vendor".ToString(), vendorId.ToString());
            }

            if (!string.IsNullOrEmpty(matrixPositions))
            {
                nameValuePairs.Add("ppim", matrixPositions);
            }

            // The action is resolved for the siteId argument, but the URL is built for the current
            // site from SiteContext.
            return UrlProvider.GenerateNavigateUrl("LeadForm", GetParameters(nameValuePairs), SiteContext.Current.Site.Id);
        }

        /// <summary>
        /// Get url for lead form that has lead type id and content ids and category id
        /// </summary>
        /// <param name="siteId"></param>
        /// <param name="leadType"></param>
        /// <param name="contentIds"></param>
        /// <param name="categoryId"></param>
        /// <param name="vendorId"></param>
        /// <param name="contentTypeId"></param>
        /// <param name="matrixPositions"></param>
        /// <returns></returns>
        internal static string GetLeadFormUrl(int siteId, string leadType, string contentIds, int categoryId)
        {
            return GetLeadFormUrl(siteId, leadType, contentIds, categoryId, null, string.Empty);
        }

        internal static string GetLeadFormUrl(int siteId, string leadType, string contentIds, int categoryId, int? vendorId, int contentTypeId)
        {
            return GetLeadFormUrl(siteId, leadType, contentIds, categoryId, vendorId, contentTypeId, string.Empty);
        }

        internal static string GetLeadFormUrl(int siteId, string leadType, string contentIds, int categoryId, int? vendorId, int contentTypeId, string matrixPositions)
        {
            // This is the same parameter set as the overload above, plus "ctid", which is always
            // sent.
            var leadFormNextAction = ServiceFactory.CreateService<LeadService>().GetAction(siteId, ActionType.LeadForm, leadType);

            NameValueCollection nameValuePairs = new NameValueCollection();
            nameValuePairs.Add("ltid", leadFormNextAction.Id.ToString(CultureInfo.InvariantCulture));

            if (!String.IsNullOrEmpty(contentIds))
            {
                nameValuePairs.Add("cids".ToString(), contentIds);
            }
            nameValuePairs.Add("catid".ToString(), categoryId.ToString(CultureInfo.InvariantCulture));
            // A null or zero vendor id is left out of the URL.
            if (vendorId != null && vendorId != 0)
            {
                nameValuePairs.Add("vendor".ToString(), vendorId.ToString());
            }

            if (!string.IsNullOrEmpty(matrixPositions))
            {
                nameValuePairs.Add("ppim", matrixPositions);
            }

            nameValuePairs.Add("ctid".ToString(), contentTypeId.ToString(CultureInfo.InvariantCulture));
            return UrlProvider.GenerateNavigateUrl("LeadForm", GetParameters(nameValuePairs), SiteContext.Current.Site.Id);
        }

        /// <summary>
        /// Gets the url for lead with lead type id and content ids !vendor and category
        /// </summary>
        /// <param name="siteId"></param>
        /// <param name="leadType"></param>
        /// <param name="contentIds"></param>
        /// <param name="matrixPositions"></param>
        /// <returns></returns>
        internal static string GetLeadFormUrl(int siteId, string leadType, string contentIds, string matrixPositions)
        {
            // Only the action id, content ids and matrix positions are sent. There is no category
            // or vendor.
            var leadFormNextAction = ServiceFactory.CreateService<LeadService>().GetAction(siteId, ActionType.LeadForm, leadType);
            NameValueCollection nameValuePairs = new NameValueCollection();
            nameValuePairs.Add("ltid", leadFormNextAction.Id.ToString(CultureInfo.InvariantCulture));

            if (!String.IsNullOrEmpty(contentIds))
            {
                nameValuePairs.Add("cids".ToString(), contentIds);
            }

            if (!string.IsNullOrEmpty(matrixPositions))
            {
                nameValuePairs.Add("ppim", matrixPositions);
            }

            return UrlProvider.GenerateNavigateUrl("LeadForm", GetParameters(nameValuePairs), SiteContext.Current.Site.Id);
        }

        /// <summary>
        /// Retrieve LeadForm URL with fixed url , matrix position , lead type
        /// </summary>
        /// <param name="fixedUrl"></param>
        /// <param name="siteId"></param>
        /// <param name="leadType"></param>
        /// <param name="matrixPositions"></param>
        /// <returns></returns>
        internal static string GetLeadFormUrl(string fixedUrl, int siteId, string leadType, string matrixPositions)
        {
            // The fixed URL is used as the base, and only "ltid" and an optional "ppim" are added
            // to it.
            var leadFormNextAction = ServiceFactory.CreateService<LeadService>().GetAction(siteId, ActionType.LeadForm, leadType);
            NameValueCollection nameValuePairs = new NameValueCollection();
            nameValuePairs.Add("ltid", leadFormNextAction.Id.ToString(CultureInfo.InvariantCulture));
            if (!string.IsNullOrEmpty(matrixPositions))
            {
                nameValuePairs.Add("ppim", matrixPositions);
            }
            return UrlProvider.GenerateNavigateUrlFromFixedUrl(fixedUrl, GetParameters(nameValuePairs), SiteContext.Current.Site.Id);
        }

        /// <summary>
        /// get lead form url with lead type id, content ids and categoryId.
        /// </summary>
        /// <param name="leadTypeId"></param>
        /// <param name="contentIds"></param>
        /// <param name="categoryId"></param>
        /// <param name="matrixPositions"></param>
        /// <returns></returns>
        internal static string GetLeadFormUrl(int leadTypeId, string contentIds, int categoryId, string matrixPositions)
        {
            NameValueCollection nameValuePairs = new NameValueCollection();
            // Here the lead type id is used directly, without an action lookup. "cids" and "catid"
            // are always added, even when empty.
            nameValuePairs.Add("ltid", leadTypeId.ToString(CultureInfo.InvariantCulture));
            nameValuePairs.Add("cids".ToString(), contentIds);
            nameValuePairs.Add("catid".ToString(), categoryId.ToString(CultureInfo.InvariantCulture));
            if (!string.IsNullOrEmpty(matrixPositions))
            {
                nameValuePairs.Add("ppim", matrixPositions);
            }
            return UrlProvider.GenerateNavigateUrl("LeadForm", GetParameters(nameValuePairs), SiteContext.Current.Site.Id);
        }

        /// <summary>
        /// Generates the article list url.
        /// </summary>
        /// <param name="queryStringParameters"></param>
        /// <returns></returns>
        internal static string GetArticleListUrl(StringDictionary queryStringParameters)
        {
            return UrlProvider.GenerateNavigateUrl("ArticleList", queryStringParameters, SiteContext.Current.Site.Id);
        }

        /// <summary>
        /// Generates the article details url.
        /// </summary>
        /// <param name="articleId"></param>
        /// <param name="queryStringParameters"></param>
        /// <returns></returns>
        internal static string GetArticleDetailsUrl(int articleId, StringDictionary queryStringParameters, int currentSiteId)
        {
            return UrlProvider.GenerateNavigateUrlForCurrentSite(ContentType.Article, articleId, queryStringParameters, currentSiteId);
        }

        /// <summary>
        /// Generates the article details url.
        /// </summary>
        /// <param name="article"></param>
        /// <param name="queryStringParameters"></param>
        /// <returns></returns>
        internal static string GetArticleDetailUrl(Article article, StringDictionary queryStringParameters, int currentSiteId)
        {
            return GetArticleDetailsUrl(article.Id, queryStringParameters, currentSiteId);
        }

        /// <summary>
        /// Generates the Lead Form thank you page url
        /// </summary>
        /// <param name="queryStringParameters"></param>
        /// <returns></returns>
        internal static string GetLeadFormThankYouPage(StringDictionary queryStringParameters)
        {
            return UrlProvider.GenerateNavigateUrl("LeadFormThankYou", queryStringParameters, SiteContext.Current.Site.Id);
        }

        /// <summary>
        /// Generates the Lead Form Secondary thank you page url
        /// </summary>
        /// <param name="queryStringParameters"></param>
        /// <returns></returns>
        internal static string GetLeadFormSecondaryThankYouPage(StringDictionary queryStringParameters)
        {
            return UrlProvider.GenerateNavigateUrl("LeadFormSecondaryThankYou", queryStringParameters, SiteContext.Current.Site.Id);
        }

        /// <summary>
        /// Generates the vendor detail page url
        /// </summary>
        /// <param name="vendorId"></param>
        /// <returns></returns>
        internal static string GetVendorDetailPageUrl(int vendorId)
        {
            return UrlProvider.GenerateNavigateUrl(ContentType.Vendor, vendorId, SiteContext.Current.Site.Id);
        }

        /// <summary>
        /// Generates the vendor detail page url
        /// </summary>
        /// <param name="vendorId"></param>
        /// <param name="categoryId"></param>
        /// <returns></returns>
        internal static string GetVendorDetailPageUrl(int vendorId, int categoryId)
        {
            StringDictionary stringDictionary = new StringDictionary();
            stringDictionary.Add("catid", categoryId.ToString(CultureInfo.InvariantCulture));
            return UrlProvider.GenerateNavigateUrl(ContentType.Vendor, vendorId, stringDictionary, SiteContext.Current.Site.Id);
        }

        /// <summary>
        /// Generates the vendor matrix URL.
        /// </summary>
        /// <param name="categoryId"></param>
        /// <param name="queryParameters"></param>
        /// <returns></returns>
        internal static string GetVendorMatrixUrl(int categoryId, NameValueCollection queryParameters)
        {
            string vendorMatrixNavigateUrl;

            // A null collection is passed through as null instead of being converted, because
            // GetParameters would need an instance to read.
            if (queryParameters != null)
            {
                vendorMatrixNavigateUrl = UrlProvider.GenerateNavigateUrl(ContentType.Category, categoryId, GetParameters(queryParameters), SiteContext.Current.Site.Id);
            }
            else
            {
                vendorMatrixNavigateUrl = UrlProvider.GenerateNavigateUrl(ContentType.Category, categoryId, null, SiteContext.Current.Site.Id);
            }

            return vendorMatrixNavigateUrl;
        }

        /// <summary>
        /// Generates the article comment page url
        /// </summary>
        /// <param name="articleId"></param>
        /// <param name="articleSectionId"></param>
        /// <returns></returns>
        public static string GetArticleCommentPageUrl(int articleId, int? articleSectionId, int? commentId)
        {
            NameValueCollection nameValuePairs = new NameValueCollection();
            nameValuePairs.Add("aid", articleId.ToString(CultureInfo.InvariantCulture));
            // "asid" is always present. A null section id is sent as 0.
            nameValuePairs.Add("asid", articleSectionId.GetValueOrDefault().ToString(CultureInfo.InvariantCulture));
            // A lifted comparison with a null commentId is false, so "cmtid" is added only for a
            // positive id.
            if (commentId > 0)
            {
                nameValuePairs.Add("cmtid", commentId.GetValueOrDefault().ToString(CultureInfo.InvariantCulture));
            }

            return UrlProvider.GenerateNavigateUrl("ArticleComment", GetParameters(nameValuePairs), SiteContext.Current.Site.Id);
        }

        /// <summary>
        /// returns urlid parameters to track link clicked
        /// </summary>
        /// <param name="urlId"></param>
        /// <param name="vendorId"></param>
        /// <returns></returns>
        public static string GetExternalUrl(int urlId, int? vendorId)
        {
            StringBuilder builder = new StringBuilder();
            // The path is relative to the application root ("~/"), so it has to be resolved before
            // it is sent to a browser.
            builder.Append(string.Format(CultureInfo.InvariantCulture, "~/{0}.aspx?{1}={2}", "ExternalLink", "uid", urlId.ToString(CultureInfo.InvariantCulture)));

            // Calling ToString on a null int? gives an empty string, so the vendor pair is added
            // only when vendorId has a value. That is also what makes the .Value read below
            // succeed.
            if (!string.IsNullOrEmpty(vendorId.ToString()))
            {
                builder.Append(string.Format(CultureInfo.InvariantCulture, "&{0}={1}", "vendor", vendorId.Value.ToString(CultureInfo.InvariantCulture)));
            }

            return builder.ToString();
        }

        /// <summary>
        ///  returns urlid + parameters to track link clicked
        /// </summary>
        /// <param name="urlId"></param>
        /// <param name="vendorId"></param>
        /// <returns></returns>
        public static string GetExternalUrl(int urlId, int? vendorId, ContentType contentType, int contentId)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(string.Format(CultureInfo.InvariantCulture, "~/{0}.aspx?{1}={2}", "ExternalLink", "uid", urlId.ToString(CultureInfo.InvariantCulture)));

            // A null int? turns into an empty string here, so "vendor" is written only when
            // vendorId has a value, and .Value below is read only in that case.
            if (!string.IsNullOrEmpty(vendorId.ToString()))
            {
                builder.Append(string.Format(CultureInfo.InvariantCulture, "&{0}={1}", "vendor", vendorId.Value.ToString(CultureInfo.InvariantCulture)));
            }

            // The content type is written as its numeric enum value. For example, with urlId 5,
            // vendor 9, content type 3 and content 40, the result is
            // "~/ExternalLink.aspx?uid=5&vendor=9&ctid=3&cid=40".
            builder.Append(string.Format(CultureInfo.InvariantCulture, "&{0}={1}&{2}={3}", "ctid", (int)contentType, "cid", contentId));

            return builder.ToString();
        }

        /// <summary>
        /// Generates the search results page url
        /// </summary>
        /// <returns></returns>
        public static string GetSearchResultsPageUrl()
        {
            return UrlProvider.GenerateNavigateUrl("SearchResults", null, SiteContext.Current.Site.Id);
        }

        public static string GetTagSearchPageUrl(string tagId)
        {
            StringDictionary stringDictionary = new StringDictionary();
            // The tag id is passed through as given, with no conversion.
            stringDictionary.Add("tid", tagId);
            return UrlProvider.GenerateNavigateUrl("TagSearchResult", stringDictionary, SiteContext.Current.Site.Id);
        }

        /// <summary>
        /// Generates the forum topic/ Forum Topic Search result page url
        /// </summary>
        /// <returns></returns>
        internal static string GetForumTopicPageUrl()
        {
            return UrlProvider.GenerateNavigateUrl("ForumTopic", null, SiteContext.Current.Site.Id);
        }

        /// <summary>
        /// Generates the forum topic detail page url
        /// </summary>
        /// <param name="forumTopicId"></param>
        /// <returns></returns>
        internal static string GetForumTopicPageUrl(int forumTopicId)
        {
            return UrlProvider.GenerateNavigateUrl(ContentType.ForumTopic, forumTopicId, SiteContext.Current.Site.Id);
        }


        /// <summary>
        /// Generates the Forum Most Recent Posts result page url
        /// </summary>
        /// <returns></returns>
        internal static string GetForumMostRecentPostsPageUrl()
        {
            return UrlProvider.GenerateNavigateUrl("ForumMostRecentPosts", null, SiteContext.Current.Site.Id);
        }

        /// <summary>
        /// Generates the forum thread detail page url
        /// </summary>
        /// <param name="forumTopicId"></param>
        /// <returns></returns>
        internal static string GetForumThreadPageUrl(int forumTopicId)
        {
            StringDictionary stringDictionary = new StringDictionary();
            stringDictionary.Add("ftid", forumTopicId.ToString(CultureInfo.InvariantCulture));
            return UrlProvider.GenerateNavigateUrl("ForumThread", stringDictionary, SiteContext.Current.Site.Id);
        }

        /// <summary>
        /// Generates the forum thread detail page url with thread sorting
        /// </summary>
        /// <param name="forumTopicId"></param>
        /// <returns></returns>
        internal static string GetForumThreadPageUrl(int forumTopicId, string sortBy, string sortOrder)
        {
            StringDictionary stringDictionary = new StringDictionary();
            stringDictionary.Add("ftid", forumTopicId.ToString(CultureInfo.InvariantCulture));
            // Sort values are stored as given. A null sort value is stored as a key with no value.
            stringDictionary.Add("sb", sortBy);
            stringDictionary.Add("so", sortOrder);
            return UrlProvider.GenerateNavigateUrl("ForumThread", stringDictionary, SiteContext.Current.Site.Id);
        }

        /// <summary>
        /// Generates the forum thread detail page url with thread sorting
        /// </summary>
        /// <param name="fixedUrl"></param>
        /// <returns></returns>
        internal static string GetForumThreadPageUrl(FixedUrl fixedUrl, string sortBy, string sortOrder)
        {
            // "ftid" is not added here because the fixed URL already identifies the thread page.
            StringDictionary stringDictionary = new StringDictionary();
            stringDictionary.Add("sb", sortBy);
            stringDictionary.Add("so", sortOrder);
            return UrlProvider.GenerateNavigateUrl(fixedUrl, stringDictionary, SiteContext.Current.Site.Id);
        }

        /// <summary>
        /// Generates the forum thread post page url
        /// </summary>
        /// <param name="forumThreadId"></param>
        /// <returns></returns>
        internal static string GetForumThreadPostPageUrl(int? forumTopicId = null, int? forumThreadId = null, int? forumThreadPostId = null, bool isReply = false)
        {
            StringDictionary stringDictionary = new StringDictionary();
            if (forumTopicId != null)
            {
                stringDictionary.Add("ftid", forumTopicId.Value.ToString(CultureInfo.InvariantCulture));
            }
            if (forumThreadId != null)
            {
                stringDictionary.Add("fthid", forumThreadId.Value.ToString(CultureInfo.InvariantCulture));
            }
            if (forumThreadPostId != null)
            {
                stringDictionary.Add("ftpid", forumThreadPostId.Value.ToString(CultureInfo.InvariantCulture));
            }
            // "irpl" is always present and is written as "True" or "False". The three ids are each
            // added only when they are not null.
            stringDictionary.Add("irpl", isReply.ToString(CultureInfo.InvariantCulture));
            return UrlProvider.GenerateNavigateUrl("ForumThreadPost", stringDictionary, SiteContext.Current.Site.Id);
        }

        /// <summary>
        /// Generates the forum user profile page url
        /// </summary>
        /// <param name="publicUserId"></param>
        /// <returns></returns>
        internal static string GetForumUserProfilePageUrl(int publicUserId)
        {
            StringDictionary stringDictionary = new StringDictionary();
            stringDictionary.Add("ui", publicUserId.ToString(CultureInfo.InvariantCulture));
            return UrlProvider.GenerateNavigateUrl("ForumUserProfile", stringDictionary, SiteContext.Current.Site.Id);
        }

        /// <summary>
        /// Generates the forum page url.
        /// </summary>
        /// <param name="forumThreadId"></param>
        /// <returns></returns>
        internal static string GetForumThreadPostListPageUrl(int forumThreadId)
        {
            return UrlProvider.GenerateNavigateUrl(ContentType.ForumThread, forumThreadId, SiteContext.Current.Site.Id);
        }


        /// <summary>
        /// Gets the ForumThreadPostDetailPage url.
        /// </summary>
        /// <param name="forumThreadId"></param>
        /// <param name="forumThreadPostId"></param>
        /// <returns></returns>
        internal static string GetForumThreadPostDetailPageUrl(int forumThreadId, int forumThreadPostId)
        {
            StringDictionary stringDictionary = new StringDictionary();
            stringDictionary.Add("fthid", forumThreadId.ToString(CultureInfo.InvariantCulture));
            stringDictionary.Add("ftpid", forumThreadPostId.ToString(CultureInfo.InvariantCulture));
            return UrlProvider.GenerateNavigateUrl("ForumThreadPostDetail", stringDictionary, SiteContext.Current.Site.Id);
        }

        /// <summary>
        /// Generates the HorizontalMatrixPage url.
        /// </summary>
        /// <param name="siteId"></param>
        /// <returns></returns>
        internal static string GetHorizontalMatrixPageUrl(int siteId)
        {

            int pageId = ServiceFactory.CreateService<PageService>().GetPageIdForSiteByName(siteId, "HorizontalMatrix");

            StringBuilder builder = new StringBuilder();
            builder.Append(UrlProvider.GenerateNavigateUrl(ContentType.Page, pageId, siteId));
            // The comparison path is fixed to the "HorizontalMatrix" page of the site that is
            // passed in, not the current site.
            builder.Append("Compare/");

            return builder.ToString();
        }

        /// <summary>
        /// Generates the horizontal matrix URL.
        /// </summary>
        /// <param name="categoryId"></param>
        /// <param name="queryStringParameters"></param>
        /// <returns></returns>
        internal static string GetHorizontalMatrixUrl(int categoryId, StringDictionary queryStringParameters)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(UrlProvider.GenerateNavigateUrl(ContentType.Category, categoryId, SiteContext.Current.Site.Id));
            // "Compare/" is added after the category URL that UrlProvider generates, so the
            // comparison page is a sub-path of the category page.
            builder.Append("Compare/");

            // Keys and values are appended exactly as stored, without URL encoding, so callers
            // must pass values that are already safe in a query string. StringDictionary
            // enumerates in hash order and with lowercased keys, so the order of the pairs is not
            // the order in which they were added.
            if (queryStringParameters != null && queryStringParameters.Count > 0)
            {
                builder.Append("?");

                // The counter keeps a '&' from being written before the first pair.
                int count = 0;
                foreach (string key in queryStringParameters.Keys)
                {
                    if (count > 0)
                    {
                        builder.Append("&");
                    }

                    builder.Append(key);
                    builder.Append("=");
                    builder.Append(queryStringParameters[key]);

                    count++;
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Generates the product detail page url
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="queryStringParameters"></param>
        /// <returns></returns>
        internal static string GetProductDetailPageUrl(int productId, StringDictionary queryStringParameters)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(UrlProvider.GenerateNavigateUrl(ContentType.Product, productId, SiteContext.Current.Site.Id));

            // Pairs are appended raw and in StringDictionary's hash order, with lowercased keys.
            // Values have to be query-safe already.
            if (queryStringParameters != null && queryStringParameters.Count > 0)
            {
                builder.Append("?");

                int count = 0;
                foreach (string key in queryStringParameters.Keys)
                {
                    if (count > 0)
                    {
                        builder.Append("&");
                    }

                    builder.Append(key);
                    builder.Append("=");
                    builder.Append(queryStringParameters[key]);

                    count++;
                }
            }

            return builder.ToString();
        }


        /// <summary>
        /// Generates the Feedback page url
        /// </summary>
        /// <param name="queryStringParameters"></param>
        /// <returns></returns>
        internal static string GetFeedbackPageUrl(StringDictionary queryStringParameters)
        {
            return UrlProvider.GenerateNavigateUrl("Feedback", queryStringParameters, SiteContext.Current.Site.Id);
        }

        /// <summary>
        /// Generates the login register page url
        /// </summary>
        /// <param name="redirectPage"></param>
        /// <param name="userRegistrationPageFormsDisplay"></param>
        /// <returns></returns>
        internal static string GetLogingRegisterPageUrl(string redirectPage, UserRegistrationPageFormsDisplay userRegistrationPageFormsDisplay = UserRegistrationPageFormsDisplay.LoginAndRegistration)
        {
            // A null or empty redirect falls back to the site's Home page, so "ru" is always set.
            if (string.IsNullOrEmpty(redirectPage))
            {
                redirectPage = UrlProvider.GenerateNavigateUrl("Home", null, SiteContext.Current.Site.Id);
            }

            var stringDictionary = new StringDictionary();
            stringDictionary.Add("ru", redirectPage);

            // "urfd" is sent only when the display differs from the default LoginAndRegistration,
            // as its numeric enum value.
            if (userRegistrationPageFormsDisplay != UserRegistrationPageFormsDisplay.LoginAndRegistration)
            {
                stringDictionary.Add("urfd", ((int)userRegistrationPageFormsDisplay).ToString(CultureInfo.InvariantCulture));
            }

            StringBuilder builder = new StringBuilder();
            builder.Append(UrlProvider.GenerateNavigateUrl("LoginRegister", stringDictionary, SiteContext.Current.Site.Id));

            return builder.ToString();
        }

        /// <summary>
        /// Gets the exhibition page url.
        /// </summary>
        /// <param name="contentType"></param>
        /// <param name="contentId"></param>
        /// <param name="querStringPara"></param>
        /// <returns></returns>
        internal static string GetExhibitionPageUrl(ContentType contentType, int contentId, StringDictionary querStringPara)
        {
            return UrlProvider.GenerateNavigateUrl(contentType, contentId, querStringPara, SiteContext.Current.Site.Id);
        }

        /// <summary>
        /// Gets the lead form url from full url.
        /// </summary>
        /// <param name="_leadFormUrl">The _lead form url.</param>
        /// <param name="siteId">The site id.</param>
        /// <param name="leadType">Type of the lead.</param>
        /// <returns></returns>
        internal static string GetLeadFormUrlFromFullUrl(string _leadFormUrl, int siteId, string leadType)
        {
            var leadFormNextAction = ServiceFactory.CreateService<LeadService>().GetAction(siteId, ActionType.LeadForm, leadType);
            // "?ltid=" is concatenated directly, so the URL passed in must not already have a
            // query string. The id is formatted with the current culture.
            _leadFormUrl = _leadFormUrl + "?ltid=" + leadFormNextAction.Id.ToString();

            return _leadFormUrl;
        }


        /// <summary>
        /// Gets the details page URL with the category name.
        /// </summary>
        /// <param name="category"></param>
        /// <param name="productId"></param>
        /// <param name="matrixPosition"></param>
        /// <returns></returns>
        internal static string GetProductDetailPageUrl(Category category, int productId, int? articleTypeId, int matrixPosition, string searchOptionIds, int vendorGroupPosition, bool featuredItemRenderedOutsideFeaturedBlock, int matrixVendorPosition, string searchText = "")
        {
            StringDictionary queryStringParameters = new StringDictionary();

            // These are five positional slots joined by '|'. Slot 0 is the category, 1 is
            // "product_matrix_vendorGroup", 2 is the search options, 3 is the matrix vendor
            // position and 4 is the URL-encoded search text. A slot left null joins as an empty
            // string, so the reading side depends on the positions and not on the count.
            string[] parameters = new string[5];

            if (category.MatrixType == MatrixType.VendorMatrix)
            {
                queryStringParameters.Add("scatid", category.Id.ToString(CultureInfo.InvariantCulture));
            }

            if (articleTypeId != null)
            {
                queryStringParameters.Add("atid", articleTypeId.Value.ToString(CultureInfo.InvariantCulture));
            }

            if (featuredItemRenderedOutsideFeaturedBlock)
            {
                queryStringParameters.Add("firofb", "true");
            }

            // For example, product 345 at matrix position 2 in vendor group 1 gives "345_2_1".
            string positions = productId + "_" + matrixPosition + "_" + vendorGroupPosition;
            parameters[0] = category.Id.ToString(CultureInfo.InvariantCulture);
            parameters[1] = positions;
            parameters[2] = searchOptionIds;
            parameters[4] = HttpUtility.UrlEncode(searchText);
            // Slot 3 stays null, and so empty in the joined value, when the position is zero or
            // negative.
            if (matrixVendorPosition > 0)
            {
                parameters[3] = matrixVendorPosition.ToString(CultureInfo.InvariantCulture);
            }


            // For example, category 12, positions "345_2_1", options "7,9", no vendor position and
            // empty search text give "12|345_2_1|7,9||". A '|' inside the search options would
            // shift every later slot.
            queryStringParameters.Add("pda", string.Join('|'.ToString(CultureInfo.InvariantCulture), parameters));
            return GetProductDetailPageUrl(productId, queryStringParameters);
        }


        /// <summary>
        /// Gets the details page URL with the category name.
        /// </summary>
        /// <param name="category"></param>
        /// <param name="productId"></param>
        /// <param name="matrixPosition"></param>
        /// <returns></returns>
        internal static string GetProductDetailPageUrl(Category category, int productId, int? articleTypeId, int matrixPosition, string bookmark, string searchOptions)
        {
            StringDictionary queryStringParameters = new StringDictionary();
            // "ncatid" is always sent. "scatid" below is sent only for vendor-matrix categories
            // and carries the same id.
            queryStringParameters.Add("ncatid", category.Id.ToString(CultureInfo.InvariantCulture));

            if (category.MatrixType == MatrixType.VendorMatrix)
            {
                queryStringParameters.Add("scatid", category.Id.ToString(CultureInfo.InvariantCulture));
            }

            if (articleTypeId != null)
            {
                queryStringParameters.Add("atid", articleTypeId.Value.ToString(CultureInfo.InvariantCulture));
            }

            // This is only "product_matrix", without the vendor group part that the other overload
            // puts in "pda".
            string positions = productId + "_" + matrixPosition;
            queryStringParameters.Add("ppim", positions);

            if (!string.IsNullOrEmpty(bookmark))
            {
                queryStringParameters.Add("bm", bookmark);
            }

            if (!string.IsNullOrEmpty(searchOptions))
            {
                queryStringParameters.Add("soids", searchOptions);
            }

            return GetProductDetailPageUrl(productId, queryStringParameters);
        }

        /// <summary>
        /// Gets the sub home url.
        /// </summary>
        /// <param name="subHome"></param>
        /// <returns></returns>
        internal static string GetSubHomeUrl(SubHome subHome)
        {
            string navigateUrl = string.Empty;

            StringDictionary querystringParameter = new StringDictionary();
            querystringParameter.Add("shid", subHome.Id.ToString(CultureInfo.InvariantCulture));

            navigateUrl = UrlProvider.GenerateNavigateUrl(subHome);

            return navigateUrl;
        }

        /// <summary>
        /// Gets the Products Unavailable Page url.
        /// </summary>
        /// <returns></returns>
        internal static string GetProductsUnavailablePage()
        {
            return UrlProvider.GenerateNavigateUrl("ProductsUnavailable", null, SiteContext.Current.Site.Id);
        }

        /// <summary>
        /// Gets the Articles Unavailable Page url.
        /// </summary>
        /// <returns></returns>
        internal static string GetArticleUnavailablePage()
        {
            return UrlProvider.GenerateNavigateUrl("ArticlesUnavailable", null, SiteContext.Current.Site.Id);
        }

        /// <summary>
        /// Gets the guided browse URL.
        /// </summary>
        /// <param name="browseCategoryPage"></param>
        /// <param name="guidedBrowseId"></param>
        /// <param name="mainIndexSelection"></param>
        /// <param name="groupIndex"></param>
        /// <param name="segmentIndex"></param>
        /// <returns></returns>
        internal static string GetGuidedBrowseUrl(string browseCategoryPage, int guidedBrowseId, int categoryId, string mainIndexSelection)
        {
            return GetGuidedBrowseUrl(browseCategoryPage, guidedBrowseId, categoryId, mainIndexSelection, null, null, null);
        }

        internal static string GetGuidedBrowseUrl(string browseCategoryPage, int guidedBrowseId, int categoryId, string mainIndexSelection, int? groupIndex, int? segmentIndex, string searchOptionIds)
        {
            // A null index becomes an empty string rather than being left out, so the helper
            // always receives all seven arguments.
            string groupIndexString = string.Empty;
            if (groupIndex != null)
            {
                groupIndexString = groupIndex.Value.ToString(CultureInfo.InvariantCulture);
            }
            string segmentIndexString = string.Empty;
            if (segmentIndex != null)
            {
                segmentIndexString = segmentIndex.Value.ToString(CultureInfo.InvariantCulture);
            }
            return UrlHelper.GetGuidedBrowseUrl(browseCategoryPage, guidedBrowseId.ToString(CultureInfo.InvariantCulture), categoryId.ToString(CultureInfo.InvariantCulture), mainIndexSelection, groupIndexString, segmentIndexString, searchOptionIds);
        }

        /// <summary>
        /// Get Ajax service url, to retrieve lazy loaded compressed products html.
        /// </summary>
        /// <returns></returns>
        internal static string GetAjaxUrlToRetrieveCompressedProductsHtml()
        {
            var retrieveCompressedProductsHtmlUrl = new StringBuilder("/WebServices/AjaxService.asmx/GetCompressedProductHtml");
            return retrieveCompressedProductsHtmlUrl.ToString();
        }

        /// <summary>
        /// Get Ajax service url, to retrieve lazy loaded compressed vendor products html.
        /// </summary>
        /// <returns></returns>
        internal static string GetAjaxUrlToRetrieveVendorCompressedProductsHtml()
        {
            var retrieveCompressedProductsHtmlUrl = new StringBuilder("/WebServices/AjaxService.asmx/GetVendorCompressedProductsHtml");
            return retrieveCompressedProductsHtmlUrl.ToString();
        }

        /// <summary>
        /// get Ajax service url, to retrieve lazyloaded compressed groups html 
        /// </summary>
        /// <param name="searchText"></param>
        /// <param name="searchInElasticSearch"></param>
        /// <returns></returns>
        internal static string GetAjaxUrlToRetrieveCompressedGroupsHtml(string searchText, bool searchInElasticSearch)
        {
            string retrieveCompressedGroupsHtmlUrl = string.Empty;

            // A blank or whitespace-only search uses the plain groups endpoint whether or not
            // Elasticsearch is enabled. Only a real search with Elasticsearch on is sent to the
            // search endpoint.
            if (string.IsNullOrWhiteSpace(searchText))
            {
                retrieveCompressedGroupsHtmlUrl = "/WebServices/AjaxService.asmx/GetCompressedGroupsHtml";
            }
            else if (searchInElasticSearch) //user searched and elastic search is ON then search happens in elastic search.
            {
                retrieveCompressedGroupsHtmlUrl = "/WebServices/AjaxService.asmx/GetCompressedGroupsHtmlForSearch";
            }
            else//user searched and elastic search is OFF.
            {
                retrieveCompressedGroupsHtmlUrl = "/WebServices/AjaxService.asmx/GetCompressedGroupsHtml";
            }

            return retrieveCompressedGroupsHtmlUrl;
        }

        /// <summary>
        /// Gets the Url of the Review From Page for the given Review Type.
        /// </summary>
        /// <param name="reviewTypeId"></param>
        /// <param name="productId"></param>
        /// <param name="vendorId"></param>
        /// <returns></returns>
        internal static string GetReviewFormUrl(int reviewTypeId, int? productId, int? vendorId)
        {
            StringDictionary finalStringDict = new StringDictionary();

            // The review type is sent under the "cid" key.
            finalStringDict.Add("cid", reviewTypeId.ToString(CultureInfo.InvariantCulture));

            // Product and vendor ids are sent only when they are positive, so null and 0 are
            // treated the same.
            if ((productId != null) && (productId.Value > 0))
            {
                finalStringDict.Add("pid", productId.Value.ToString(CultureInfo.InvariantCulture));
            }

            if ((vendorId != null) && (vendorId.Value > 0))
            {
                finalStringDict.Add("vendor", vendorId.Value.ToString(CultureInfo.InvariantCulture));
            }

            return UrlProvider.GenerateNavigateUrl("ReviewForm", finalStringDict, SiteContext.Current.Site.Id);
        }

        /// <summary>
        /// Gets the Url of the "Thank you for Submission of the Review" Page for the given Product or Vendor.
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="vendorId"></param>
        /// <returns></returns>
        internal static string GetReviewFormThankYouUrl(int? productId, int? vendorId)
        {
            StringDictionary finalStringDict = new StringDictionary();

            // With neither id positive, the thank-you page is generated with an empty parameter
            // set.
            if ((productId != null) && (productId.Value > 0))
            {
                finalStringDict.Add("pid", productId.Value.ToString(CultureInfo.InvariantCulture));
            }

            if ((vendorId != null) && (vendorId.Value > 0))
            {
                finalStringDict.Add("vendor", vendorId.Value.ToString(CultureInfo.InvariantCulture));
            }

            return UrlProvider.GenerateNavigateUrl("ReviewFormThankYou", finalStringDict, SiteContext.Current.Site.Id);
        }

        /// <summary>
        /// Gets the Url of the Review Type Landing Page for the given Product or Vendor.
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="vendorId"></param>
        /// <returns></returns>
        internal static string GetReviewTypeListUrl(int? productId = null, int? vendorId = null)
        {
            StringDictionary finalStringDict = new StringDictionary();

            // Only positive ids are added. Null and 0 both leave the key out.
            if ((productId != null) && (productId.Value > 0))
            {
                finalStringDict.Add("pid", productId.Value.ToString(CultureInfo.InvariantCulture));
            }

            if ((vendorId != null) && (vendorId.Value > 0))
            {
                finalStringDict.Add("vendor", vendorId.Value.ToString(CultureInfo.InvariantCulture));
            }

            return UrlProvider.GenerateNavigateUrl("ReviewTypeList", finalStringDict, SiteContext.Current.Site.Id);
}
    }
}
