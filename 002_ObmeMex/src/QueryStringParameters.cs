/*
 * Gathers the short query string keys that pages and controls use when they build and read URLs,
 * so both sides of a link agree on one string. The value, not the C# name, is what appears in the
 * URL, so changing a value changes every URL built from it. Being internal const, each string is
 * copied into its uses at compile time. All values are lowercase, which fits StringDictionary
 * lowercasing its keys. Several names share one value, and such a pair cannot carry two different
 * meanings in one query string.
 */
namespace ObmeMex
{
    /// <summary>
    /// Query string parameter names used across the site.
    /// </summary>
    internal static class QueryStringParameters
    {
        /// <summary>
        /// Keys are plain strings, so a new constant must not reuse an existing value unless both
        /// meanings are meant to share it.
        /// </summary>
        internal const string ProductId = "pid";
        internal const string CategoryId = "catid";
        internal const string ParentCategoryId = "pcatid";
        internal const string GrandParentCategoryId = "gpcatid";
        internal const string ArticleId = "aid";
        internal const string ContentTypeId = "ctid";
        internal const string ContentId = "cid";
        internal const string ContentIds = "cids";
        internal const string PageIndex = "pi";
        internal const string PagerPageIndex = "ppi";
        internal const string UrlId = "uid";
        internal const string ArticleSectionId = "asid";
        /// <summary>
        /// "so" is also OptionSearchOptionId's value, so a page reading either one sees a value
        /// written for the other.
        /// </summary>
        internal const string SortBy = "sb";
        internal const string SortOrder = "so";
        internal const string ArticleTypeId = "atid";
        internal const string SearchFor = "search";
        internal const string VendorId = "vendor";
        internal const string LeadIds = "lids";
        /// <summary>
        /// Same value "s" as SearchCategorySearchValue below, so a URL carrying both cannot tell
        /// them apart.
        /// </summary>
        internal const string Successfull = "s";
        internal const string ReturnUrl = "ru";
        internal const string UserProfileTab = "upti";
        /// <summary>
        /// "ui" is distinct from PublicUserId's "userid" further down, despite the similar names.
        /// </summary>
        internal const string UserId = "ui";
        internal const string TagName = "tag";
        internal const string ForumTopicId = "ftid";
        /// <summary>
        /// "ftids" and "ftid" are separate keys; reading one never returns the other.
        /// </summary>
        internal const string ForumTopicIdSelected = "ftids";
        internal const string ForumThreadId = "fthid";
        internal const string ForumThreadPostId = "ftpid";
        internal const string ForumThreadPostIsReply = "irpl";
        /// <summary>
        /// Shares "scatid" with ServiceCategoryId, so the two constants are interchangeable in any
        /// URL.
        /// </summary>
        internal const string SearchCategoryId = "scatid";
        internal const string BrowseBy = "browse";
        internal const string SearchCategorySearchValue = "s";
        internal const string SearchCategorySearchType = "st";
        internal const string OptionSearchGroupId = "gid";
        /// <summary>
        /// Same "so" key as SortBy above.
        /// </summary>
        internal const string OptionSearchOptionId = "so";
        internal const string GroupOptionPairs = "gop";
        internal const string ArticleListPageIndex = "alpi";
        internal const string ArticleTypeAssociatedCategoryListPageIndex = "atacl";
        internal const string VerticalMatrixPageIndex = "vmpi";
        internal const string ProductListPageIndex = "plpi";
        internal const string OptionListPageIndex = "olpi";
        internal const string LeadType = "ltid";
        internal const string PasswordResetKey = "pwrk";
        internal const string FormId = "fid";
        internal const string CommentId = "cmtid";
        internal const string ArticleFilterCategoryId = "afcid";
        internal const string ArticleFilterVendorId = "afvid";
        internal const string ArticleAuthorId = "auid";
        internal const string ArticleDetailPageIndex = "adpi";
        internal const string ArticleListSortBy = "lsb";
        internal const string VendorDetailVendorId = "vdvid";
        /// <summary>
        /// "tid" is a separate key from TagName's "tag".
        /// </summary>
        internal const string TagId = "tid";
        /// <summary>
        /// Same value as SearchCategoryId, so reading either returns whatever was written under the
        /// other.
        /// </summary>
        internal const string ServiceCategoryId = "scatid";
        internal const string ArticleListRetrievalMode = "rm";
        internal const string PopupControlName = "pcn";
        internal const string ExhibitionCategoryId = "excatid";
        internal const string ExhibitionId = "exid";
        internal const string ActiveExhibitionCategoryId = "aexcatid";
        internal const string ExhibitionVendorId = "exvid";
        internal const string BehindLead = "bl";
        internal const string UserControlName = "uc";
        internal const string UserControlPath = "ucp";
        internal const string ArticleFilterCustomProperty = "cpf";
        internal const string CompareProducts = "compare";
        internal const string SecondaryLeadType = "leadtype";
        internal const string NavigatedCategoryId = "ncatid";
        internal const string LeadSuccessEventTracked = "lset";
        internal const string DeleteUserSubscriptions = "dus";
        internal const string CampaignArchiveListSortByParameterPrefix = "calsb";
        internal const string CampaignArchiveListSortOrderParameterPrefix = "calso";
        internal const string CampaignArchiveListFilterByParameterPrefix = "calf";
        internal const string SubHomeId = "shid";
        internal const string SearchSortBy = "sortby";
        internal const string SearchAspectId = "said";
        internal const string ParentVendorIds = "vids";
        internal const string SearchOptionIds = "soids";
        internal const string ArticleSearchOptionIds = "asoids";
        internal const string GuidedBrowseMainIndexSelection = "gbmis";
        internal const string GuidedBrowseId = "gbid";
        internal const string FixedGuidedBrowseId = "fgbid";
        internal const string GuidedBrowseOptionsSegmentPageIndex = "gbspi";
        internal const string GuidedBrowseCurrentGroupIndex = "gbcgi";
        internal const string SearchOrderBy = "sob";
        internal const string ProductPositionInMatrix = "ppim";
        internal const string LeadFormMarketingText = "mkt";
        internal const string PageId = "pageid";
        internal const string SubscribedToNewsletters = "stn";
        internal const string SubscribedToOptins = "sto";
        internal const string IgnoreLeadType = "ilt";
        internal const string ArticleReview = "arev";
        internal const string ModuleInstanceId = "miid";
        internal const string ProductCompressionGroupId = "pcgid";
        /// <summary>
        /// "fuid" and UrlId's "uid" are separate keys.
        /// </summary>
        internal const string FixedUrlId = "fuid";
        internal const string EmailAddress = "email";
        internal const string RegisterNotRequiredToSubmitLeadAtFixedUrlLevel = "rnr";
        internal const string PublicUserId = "userid";
        internal const string TrackNewUserRegistration = "tnur";
        internal const string ReviewListPageIndex = "rlpi";
        internal const string AuthorEmailHash = "aeh";
        internal const string ContextualSearchOptionIds = "csoids";
        internal const string VendorCompressedMatrixProductView = "vcmpv";
        internal const string DisplayedAsAFeaturedProduct = "dfp";
        internal const string FeaturedProductIdsToCompare = "fpids";
        internal const string FeaturedItemRenderedOutsideFeaturedBlock = "firofb";
        internal const string UserRegistrationPageFormsDisplay = "urfd";
        internal const string FeaturedVendorArticleListPageIndex = "fvalpi";
        internal const string CitationsListPageIndex = "clpi";
        internal const string MatrixTitleSearchOptionIds = "mtsoids";
        internal const string TransferToTab = "transferto";
        internal const string MatrixVendorPosition = "vpim";
        internal const string ForumThreadListSortBy = "ftsb";
        /// <summary>
        /// "ftp" is separate from ForumThreadId's "fthid" and ForumThreadPostId's "ftpid".
        /// </summary>
        internal const string ForumThreadListPageIndex = "ftp";
        internal const string ProductDetailAnalytics = "pda";
        internal const string SendConfirmationEmail = "sce";
        internal const string RedirectUrl = "rurl";
        internal const string SearchResultPageTab = "srptab";
        internal const string IsNewUserRegistered = "inur";
        internal const string ArticleLeadformFirstPage = "alfp";
        internal const string ArticleLeadformSecondPage = "alsp";
        internal const string ProductTrackSource = "source";
        internal const string IsoCode = "isoc";
        internal const string Hash = "hash";
    }
}
