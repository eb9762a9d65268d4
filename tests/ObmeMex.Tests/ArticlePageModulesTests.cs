/*
 * Renders one page per module on a shared site and checks the HTML and the database rows each
 * module produces. The constructor creates the home page, the not-found page and a
 * login/registration page with its form, but only on the call where NewSite returns true. The form
 * is kept in a static field so later instances can still reach it. Helpers insert articles,
 * sections with resources and attributes, content links and fixed URLs through the fixture's Sql,
 * which returns new ids. Body removes white space next to tags so assertions can compare exact
 * markup. Several tests sign in through SignInTests helpers and post back through Browser.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Web.UI.Articles;
using Xunit;

namespace ObmeMex.Tests
{
	/// <summary>Article, citation, tag search, page and advertisement modules.</summary>
	[Collection("program")]
	public class ArticlePageModulesTests
	{
		private const string Host = "articles.local";
		private readonly ProgramFixture _program;
		private readonly int _siteId;
		/// <summary>
		/// Static because the constructor fills it only when the site is first created; xUnit makes
		/// a new instance for each test, and those later instances read the value left by the
		/// first.
		/// </summary>
		private static int[] _registrationForm;

		public ArticlePageModulesTests(ProgramFixture program)
		{
			_program = program;
			if (_program.NewSite(Host, "art", out _siteId))
			{
				int home = _program.AddPage(_siteId, "Home", "/", "Home");
				// The home page becomes the site's homepage. The not-found page added next is
				// where disabled or missing content is redirected, and several tests assert
				// "/page-not-found".
				_program.Sql("UPDATE Site SET HomepageId = @p WHERE Id = @s", "@p", home, "@s", _siteId);
				_program.AddPage(_siteId, "PageNotFoundError", "/page-not-found", "Not found");
				AddModulePage("/login-register", "Login/LoginRegister");
				// The registration page is renamed LoginRegister after creation, because
				// AddModulePage names pages after the last URL segment ("login-register").
				_program.Sql("UPDATE Page SET Name = 'LoginRegister' WHERE Url = '/login-register' AND SiteId = @s", "@s", _siteId);
				_registrationForm = SignInTests.RegistrationForm(_program, _siteId);
			}
		}

		/// <summary>A page at url holding the module (path under ~/Modules/) with its settings (name/value pairs); returns the instance id.</summary>
		private int AddModulePage(string url, string module, params string[] settings)
		{
			// The page name is the last segment of the URL, so "/art-list" gives "art-list". The
			// module goes into ContentPane with no parent, its settings are passed on as
			// name/value pairs, and the returned instance id is what per-instance query keys such
			// as "alpi_<id>" use.
			return _program.AddModule(_program.AddPage(_siteId, Path.GetFileName(url), url), module, "ContentPane", null, module, false, settings);
		}

		/// <summary>The page's HTML without the white space around tags.</summary>
		private string Body(string path)
		{
			// Only white space touching a tag is removed, for example "</h2>\n  <div" becomes
			// "</h2><div". Spaces inside text such as "a  b" stay.
			return Regex.Replace(_program.Body(path, Host), ">\\s+|\\s+<", match => match.Value.Trim());
		}

		private int FixedUrl(ContentType type, int id, string url)
		{
			return _program.Sql("INSERT INTO FixedUrl (SiteId, Url, ContentType, ContentId) VALUES (@s, @u, @t, @i)", "@s", _siteId, "@u", url, "@t", (int)type, "@i", id);
		}

		/// <summary>
		/// The summary is built in SQL as "Summary of " plus the title. The publish date is passed
		/// as an ISO date string, and disabled articles are created with enabled: false.
		/// </summary>
		private int Article(string title, int type = 0, string published = "2026-01-02", bool enabled = true)
		{
			return _program.Sql("INSERT INTO Article (SiteId, TypeId, Title, Summary, DatePublished, Enabled) VALUES (@s, @t, @ti, 'Summary of ' || @ti, @d, @e)",
				"@s", _siteId, "@t", type, "@ti", title, "@d", published, "@e", enabled);
		}

		/// <summary>Links content (the article, by default) to other content; returns the link's id.</summary>
		private int Link(int articleId, ContentType type, int id, ContentType from = ContentType.Article)
		{
			// Writes a ContentToContent row from (from, articleId) to (type, id); "from" lets
			// product-to-media and product-to-revenue-line links use the same helper.
			return _program.Sql("INSERT INTO ContentToContent (SiteId, ContentType, ContentId, AssociatedContentType, AssociatedContentId) VALUES (@s, @f, @a, @t, @i)",
				"@s", _siteId, "@f", (int)from, "@a", articleId, "@t", (int)type, "@i", id);
		}

		/// <summary>A section of the article with one resource (text, unless type says otherwise) and the resource's attributes (name/value pairs); returns the section id.</summary>
		private int Section(int articleId, string title, int? templateSection, int page, string content, ResourceType type = ResourceType.Text, params string[] attributes)
		{
			// templateSection is what the contextual and secondary detail modules filter on.
			// Attributes are read in pairs while i + 1 is within range, so
			// ["ContentIds","5","LeadTypeId","9"] gives two rows and an odd trailing name is
			// ignored.
			int section = _program.Sql("INSERT INTO ArticleSection (ArticleId, TemplateSectionId, PageNumber, Title) VALUES (@a, @t, @p, @ti)", "@a", articleId, "@t", templateSection, "@p", page, "@ti", title);
			int resource = _program.Sql("INSERT INTO ArticleResource (ArticleSectionId, ResourceType, Content) VALUES (@s, @t, @c)", "@s", section, "@t", (int)type, "@c", content);
			for (int i = 0; i + 1 < attributes.Length; i += 2)
				_program.Sql("INSERT INTO ArticleResourceAttribute (ArticleResourceId, ArticleResourceAttributeName, ArticleResourceAttributeValue) VALUES (@r, @n, @v)",
					"@r", resource, "@n", attributes[i], "@v", attributes[i + 1]);
			return section;
		}

		[Fact]
		public void ContextualArticleShowsTheChosenSectionsOfTheArticleForTheCategoryAndOption()
		{
			// The module is set to show template-5 sections and to hide itself when empty; the
			// query picks the category and a list of search option ids.
			AddModulePage("/art-contextual", "Article/ContextualArticle", "ArticleDetailAssociatedSections", "5", "ArticleDetailHideWhenEmpty", "True");
			int category = _program.Sql("INSERT INTO Category (SiteId, Name) VALUES (@s, 'Ctx art')", "@s", _siteId);
			int article = Article("Ctx article art");
			Link(article, ContentType.Category, category);
			// The article is linked to option 77. "soids=76,77" contains it and shows the section,
			// while "soids=78" matches nothing, so the chosen text disappears.
			Link(article, ContentType.SearchOption, 77);
			int shown = Section(article, "Overview art", 5, 1, "<p>Chosen text art</p>");
			Section(article, "Other art", 6, 1, "<p>Other text art</p>");

			// Only the template-5 section is rendered; the template-6 section of the same article
			// is left out.
			string body = Body("/art-contextual?catid=" + category + "&soids=76,77");
			Assert.Contains("<div id=\"section" + shown + "\" class=\"section\"><h2 class=\"sectionTitle\">Overview art</h2><div class=\"resource\"><p>Chosen text art</p></div></div>", body);
			Assert.DoesNotContain("Other text art", body);
			Assert.DoesNotContain("Chosen text art", Body("/art-contextual?catid=" + category + "&soids=78"));
		}

		[Fact]
		public void ArticleRelatedProductsListsTheArticlesEnabledProducts()
		{
			// A title length of 8 cuts "Antibody art" to its first eight characters plus "...",
			// giving "Antibody...".
			AddModulePage("/art-related", "Article/ArticleRelatedProducts", "RelatedProductModuleProductTitleLength", "8");
			int article = Article("Related art");
			int product = _program.Sql("INSERT INTO Product (SiteId, Name, Enabled) VALUES (@s, 'Antibody art', 1)", "@s", _siteId);
			int hidden = _program.Sql("INSERT INTO Product (SiteId, Name, Enabled) VALUES (@s, 'Hidden art', 0)", "@s", _siteId);
			FixedUrl(ContentType.Product, product, "/antibody-art");
			Link(article, ContentType.Product, product);
			Link(article, ContentType.Product, hidden);

			// The disabled product is linked too but does not appear, and the enabled one links
			// through its fixed URL.
			Assert.Contains("<ul class=\"relatedProducts\"><li><a href=\"/antibody-art\">Antibody...</a></li></ul>", Body("/art-related?aid=" + article));
		}

		[Fact]
		public void FeaturedVendorArticlesPagesTheFeaturedArticlesOfTheTypesLinkingToTheirVendor()
		{
			int type = _program.Sql("INSERT INTO ArticleType (ArticleTypeName) VALUES ('Note art')");
			// Page size 1 means one featured article per page. The parent/child vendor pair shows
			// up as "Parent art,Child art" in the vendor line.
			int module = AddModulePage("/art-featured", "Article/FeaturedVendorArticles", "ArticleListDisplaySettings", "1,8,4", "FeaturedVendorArticlesArticleTypes", type.ToString(),
				"FeaturedVendorArticlePageSize", "1");
			int parent = _program.Sql("INSERT INTO Vendor (SiteId, Name) VALUES (@s, 'Parent art')", "@s", _siteId);
			int vendor = _program.Sql("INSERT INTO Vendor (SiteId, Name, ParentVendorId) VALUES (@s, 'Child art', @p)", "@s", _siteId, "@p", parent);
			FixedUrl(ContentType.Vendor, vendor, "/child-art");
			// Each row is a title, publish date and IsFeatured value; the setting is stored on the
			// link from the article to the child vendor.
			foreach (var row in new[] { new[] { "Old art", "2025-01-01", "True" }, new[] { "New art", "2026-01-01", "True" }, new[] { "Plain art", "2026-06-01", "False" } })
				_program.Sql("INSERT INTO ContentToContentSetting (ContentToContentId, SettingName, SettingValue) VALUES (@l, 'IsFeatured', @v)",
					"@l", Link(Article(row[0], type, row[1]), ContentType.Vendor, vendor), "@v", row[2]);

			string body = Body("/art-featured");
			Assert.Contains("<li class=\"featuredVendorArticleList row\"><div class=\"featuredVendorArticle\"><div class=\"featuredVendorArticleListTitle\"><h4 class=\"title\">"
				+ "<a class=\"titleLink\" href=\"/child-art\" title=\"New art\" rel=\"bookmark\">New art</a></h4></div>"
				+ "<div class=\"featuredVendorArticleListVendors\"><div class=\"fn\">Parent art,Child art</div></div><div class=\"featuredVendorArticleListType\">Note art</div>", body);
			// The newest featured article ("New art", 2026) fills page one, and "Old art" moves to
			// page two through "fvalpi_<module>". "Plain art" is not featured, so it appears on no
			// page even though it is the newest.
			Assert.DoesNotContain("Old art", body);
			Assert.Contains("title=\"Old art\"", Body("/art-featured?fvalpi_" + module + "=2"));
			Assert.DoesNotContain("Plain art", Body("/art-featured?fvalpi_" + module + "=3"));
		}

		[Fact]
		public void CategoriesByArticleTypeLinkTheCategoriesHavingSuchArticlesOrTheChildrenOfCatid()
		{
			int type = _program.Sql("INSERT INTO ArticleType (ArticleTypeName) VALUES ('Guide art')");
			// Lists categories that have articles of the chosen type, linking each to the landing
			// page with its catid.
			AddModulePage("/art-typecats", "Article/ArticleTypeAssociatedCategoryList", "ArticleTypeAssociatedCategoryListArticleTypes", type.ToString(),
				"ArticleTypeAssociatedCategoryListLandingPage", "/art-list");
			int parent = _program.Sql("INSERT INTO Category (SiteId, Name) VALUES (@s, 'Assays art')", "@s", _siteId);
			int child = _program.Sql("INSERT INTO Category (SiteId, Name) VALUES (@s, 'Blots art')", "@s", _siteId);
			int other = _program.Sql("INSERT INTO Category (SiteId, Name) VALUES (@s, 'Other art')", "@s", _siteId);
			_program.Sql("INSERT INTO CategoryParent (CategoryId, SubcategoryId) VALUES (@p, @c)", "@p", parent, "@c", child);
			int article = Article("Guide article art", type);
			Link(article, ContentType.Category, parent);
			Link(article, ContentType.Category, child);
			// The "Other" category is linked only to an article of type 0, so it is left out of
			// the typed list.
			Link(Article("Untyped art"), ContentType.Category, other);

			Assert.Contains("<ul><li><a href=\"/art-list?catid=" + parent + "\" alt=\"Assays art\">Assays art</a></li><li><a href=\"/art-list?catid=" + child + "\" alt=\"Blots art\">Blots art</a></li></ul>",
				Body("/art-typecats"));
			// With catid set, only the children of that category are listed, here just "Blots
			// art".
			Assert.Contains("<ul><li><a href=\"/art-list?catid=" + child + "\" alt=\"Blots art\">Blots art</a></li></ul>", Body("/art-typecats?catid=" + parent));
		}

		[Fact]
		public void RandomizedArticleListShowsTheArticlesLinkedToTheArticle()
		{
			// Shows articles linked to the "aid" article. The disabled draft and the unlinked
			// article do not appear.
			AddModulePage("/art-random", "Article/RandomizedArticleList", "RandomizedArticleListDisplaySettings", "1,4");
			int type = _program.Sql("INSERT INTO ArticleType (ArticleTypeName) VALUES ('Kind art')");
			int article = Article("Base art");
			int linked = Article("Linked art", type);
			FixedUrl(ContentType.Article, linked, "/linked-art");
			Link(article, ContentType.Article, linked);
			Link(article, ContentType.Article, Article("Draft art", type, enabled: false));
			Article("Unlinked art");

			string body = Body("/art-random?aid=" + article);
			Assert.Contains("<ul class=\"articleList\"><li class=\"articleListRow module\"><h4 class=\"articleListTitle entry-title\"><a href=\"/linked-art\" title=\"Linked art\" rel=\"bookmark\">Linked art</a></h4>"
				+ "<div class=\"articleListType\">Kind art</div></li></ul>", body);
			// The linked article has no links of its own, so asking for its list gives the empty
			// message.
			Assert.Contains("No articles were found", Body("/art-random?aid=" + linked));
		}

		[Fact]
		public void ArticleListPagesFiltersAndTakesTheRequestsVendorFilter()
		{
			int type = _program.Sql("INSERT INTO ArticleType (ArticleTypeName) VALUES ('Listed art')");
			// Page size 2 with paging, filters of this article type, and
			// "LoadDefaultArticlesWhenEmpty" off.
			int module = AddModulePage("/art-list", "Article/ArticleList", "ArticleFilteringElements", type.ToString(), "ArticleListDisplaySettings", "1", "ArticleListPageSize", "2",
				"ArticleListPaging", "True", "ArticleListDefaultSortByItem", "1-desc", "ArticleListAutoFilter", "3", "ArticleListDisplayFilter", "True", "LoadDefaultArticlesWhenEmpty", "False");
			int vendor = _program.Sql("INSERT INTO Vendor (SiteId, Name) VALUES (@s, 'Lister art')", "@s", _siteId);
			int category = _program.Sql("INSERT INTO Category (SiteId, Name) VALUES (@s, 'Listcat art')", "@s", _siteId);
			var ids = new int[3];
			for (int i = 0; i < 3; i++)
			{
				// For i = 0, 1, 2 the dates are 2026-03-01, 2026-02-01 and 2026-01-01, so N1 is
				// newest. The expected order N1, N2, N3 follows those dates from newest to oldest.
				ids[i] = Article("N" + (i + 1) + " art", type, "2026-0" + (3 - i) + "-01");
				FixedUrl(ContentType.Article, ids[i], "/n" + (i + 1) + "-art");
			}

			// An article of another type with the newest date must not appear, which shows the
			// type filter applies.
			Article("Other type art", 0, "2026-04-01");
			Link(ids[0], ContentType.Vendor, vendor);
			Link(ids[2], ContentType.Vendor, vendor);
			Link(ids[1], ContentType.Category, category);
			Link(ids[2], ContentType.Category, category);
			// Joins the text of every bookmark link with "|", for example "N1 art|N2 art".
			Func<string, string> titles = body => string.Join("|", Regex.Matches(body, "rel=\"bookmark\">([^<]*)</a>").Cast<Match>().Select(m => m.Groups[1].Value));

			string first = Body("/art-list");
			Assert.Equal("N1 art|N2 art", titles(first));
			// The category filter lists each category with its article count; two of the three
			// articles are linked to it.
			Assert.Contains("<option value=\"" + category + "\">Listcat art(2)</option>", first);
			// "alpi_<module>=2" asks for page two, which holds only the oldest article.
			Assert.Equal("N3 art", titles(Body("/art-list?alpi_" + module + "=2")));
			// A plain "vendor" query value filters by vendor, keeping N1 and N3. "afcid_<module>"
			// filters by category, keeping N2 and N3.
			Assert.Equal("N1 art|N3 art", titles(Body("/art-list?vendor=" + vendor)));
			Assert.Equal("N2 art|N3 art", titles(Body("/art-list?afcid_" + module + "=" + category)));
			int product = _program.Sql("INSERT INTO Product (SiteId, Name) VALUES (@s, 'Listed kit art')", "@s", _siteId);
			Link(ids[1], ContentType.Product, product);
			// Retrieval by article type plus a product id returns only the article linked to that
			// product.
			Assert.Equal("N2 art", titles(Body("/art-list?rm=" + (int)ArticleListRetrievalMode.ByArticleType + "&atid=" + type + "&pid=" + product)));

			// Same settings with the Elasticsearch path turned on; it must give the same order and
			// the same vendor filtering as the database path.
			AddModulePage("/art-list-es", "Article/ArticleList", "ArticleFilteringElements", type.ToString(), "ArticleListDisplaySettings", "1", "ArticleListPageSize", "2",
				"ArticleListDefaultSortByItem", "1-desc", "ArticleListAutoFilter", "3", "ArticleListEnableElasticsearch", "True", "LoadDefaultArticlesWhenEmpty", "False");
			Assert.Equal("N1 art|N2 art", titles(Body("/art-list-es")));
			Assert.Equal("N1 art|N3 art", titles(Body("/art-list-es?vendor=" + vendor)));
		}

		[Fact]
		public void SignedInReaderCommentsAndRepliesAndTheCommentsPageShowsTheThread()
		{
			int type = _program.Sql("INSERT INTO ArticleType (ArticleTypeName) VALUES ('Discussed art')");
			// CanUserComment on the article type lets signed-in readers post.
			_program.Sql("INSERT INTO ArticleTypeParameter (ArticleTypeId, ParameterType, Value) VALUES (@t, @p, 'True')", "@t", type, "@p", (int)ParameterType.CanUserComment);
			int article = Article("Commented art", type);
			FixedUrl(ContentType.Article, article, "/commented-art");
			AddModulePage("/art-comment", "Article/ArticleComment");
			AddModulePage("/art-comments", "Article/ArticleCommentList");
			_program.Sql("UPDATE Page SET Name = 'ArticleComment' WHERE Url = '/art-comment' AND SiteId = @s", "@s", _siteId);
			// Registers and signs in a reader named Cat, returning a Browser that keeps the
			// session for the posts below.
			Browser browser = SignInTests.Register(_program, Host, _registrationForm, "/login-register?urfd=1", "cat@art.example", "Secret-Art", "Cat");

			string form = "/art-comment?aid=" + article;
			string page = browser.Body(form);
			string name = Regex.Match(page, "<input [^>]*txtCmtUserName[^>]*>").Value;
			// A signed-in reader's name field is filled with their name and is read-only.
			Assert.True(name.Contains("value=\"Cat\"") && name.Contains("readonly="), name);
			var response = browser.PostBack(form, page, "btnPostComment", "txtCmtEmail=cat@art.example", "txtCmtComment=First line art\r\nSecond line");
			// After the comment is posted, the reader is redirected to the article's fixed URL.
			Assert.Equal("/commented-art", response.Headers.Location.OriginalString);
			// The new top-level comment is found by the signed-in user's nickname, a user id above
			// 0 and no reply target.
			int comment = Convert.ToInt32(_program.Scalar("SELECT Id FROM ArticleComment WHERE ArticleId = @a AND Nickname = 'Cat' AND UserId > 0 AND ReplyToId IS NULL", "@a", article));
			// "cmtid" makes the posted comment a reply to the first one.
			string reply = "/art-comment?aid=" + article + "&asid=0&cmtid=" + comment;
			browser.PostBack(reply, browser.Body(reply), "btnPostComment", "txtCmtComment=Reply art");

			string list = Body("/art-comments?aid=" + article);
			// The list nests the reply in a tree inside its parent, turns the CRLF into "<br />",
			// and links "reply" back to the comment form with that cmtid.
			Assert.Matches("<div class=\"commentTree\"><a id=\"cmt_" + comment + "\"></a><div class=\"comment\"><div class=\"commentUser\"><span class=\"name\">Cat</span>.*?"
				+ "<div class=\"commentText\">First line art<br />Second line</div><div class=\"commentAction\"><a href=\"/art-comment\\?[^\"]*cmtid=" + comment + "\">reply</a>.*?"
				+ "<div class=\"commentTree\"><a id=\"cmt_\\d+\"></a><div class=\"comment\">.*?<div class=\"commentText\">Reply art</div>", list);
		}

		[Fact]
		public void CommentAddedOnTheArticlePageGoesBackToTheArticleWithOrWithoutAReferrer()
		{
			int type = _program.Sql("INSERT INTO ArticleType (ArticleTypeName) VALUES ('Talked art')");
			// AddCommentToArticle puts the comment form inside the article detail module itself.
			_program.Sql("INSERT INTO ArticleTypeParameter (ArticleTypeId, ParameterType, Value) VALUES (@t, @p, 'True')", "@t", type, "@p", (int)ParameterType.AddCommentToArticle);
			AddModulePage("/art-talk", "Article/ArticleDetail", "IsPrimaryArticleDetailModule", "True");
			int article = Article("Talked art", type);
			Section(article, "Talk art", null, 1, "<p>Talk text art</p>");
			FixedUrl(ContentType.Article, article, "/talked-art");
			string path = "/art-talk?aid=" + article;
			var browser = new Browser(_program, Host);

			// An anonymous post with no referrer redirects to the article's fixed URL.
			var response = browser.PostBack(path, browser.Body(path), "btnPostComment", "txtCmtUserName=Fay", "txtCmtComment=Unreferred art");
			Assert.Equal("/talked-art", response.Headers.Location?.OriginalString);
			browser.Referrer = new Uri("http://" + Host + path);
			response = browser.PostBack(path, browser.Body(path), "btnPostComment", "txtCmtUserName=Fay", "txtCmtComment=Referred art");
			// Once a referrer is set, the redirect goes back to that address instead; both
			// comments are stored.
			Assert.Equal(browser.Referrer.AbsoluteUri, response.Headers.Location?.OriginalString);
			Assert.Equal(2L, _program.Scalar("SELECT COUNT(*) FROM ArticleComment WHERE ArticleId = @a AND Nickname = 'Fay'", "@a", article));
		}

		[Fact]
		public void ContentSharingBarSharesTheContentsAddress()
		{
			int article = Article("Shared art");
			FixedUrl(ContentType.Article, article, "/shared-art");
			// Shares the article's address, with the button for one network turned on and custom
			// share text.
			AddModulePage("/art-share", "Page/ContentSharing", "SharingContentType", ((int)ContentType.Article).ToString(), "ContentSharingText", "Share art", "ShareOnFacebook", "True");

			string body = Body("/art-share?aid=" + article);
			// The shared address is the fixed URL made absolute with the request host.
			Assert.Contains("data-url=\"http://" + Host + "/shared-art\"", body);
			Assert.Contains("class=\"fb-share-button\" data-href=\"http://" + Host + "/shared-art\"", body);
			Assert.Contains("value=\"" + article + "\"", Regex.Match(body, "<input [^>]*hdnContentId[^>]*>").Value);
			Assert.Contains("Share art", body);
			// Without "aid" there is no content to share, so the module's text block is not
			// rendered.
			Assert.DoesNotContain("contentShareModuleText", Body("/art-share"));
		}

		[Fact]
		public void ProductTrackingRecordsAnAllowedSignedClickAndRedirectsToTheActionsAddress()
		{
			int product = _program.Sql("INSERT INTO Product (SiteId, Name, Enabled) VALUES (@s, 'Tracked art', 1)", "@s", _siteId);
			int vendor = _program.Sql("INSERT INTO Vendor (SiteId, Name) VALUES (@s, 'Maker art')", "@s", _siteId);
			_program.Sql("INSERT INTO ProductVendor (ProductId, VendorId, IsManufacturer, Enabled) VALUES (@p, @v, 1, 1)", "@p", product, "@v", vendor);
			int category = _program.Sql("INSERT INTO Category (SiteId, Name) VALUES (@s, 'Tracks art')", "@s", _siteId);
			_program.Sql("INSERT INTO ProductCategoryLink (ProductId, CategoryId) VALUES (@p, @c)", "@p", product, "@c", category);
			int action = _program.Sql("INSERT INTO Action (SiteId, ActionType, Name) VALUES (@s, @t, 'Buy art')", "@s", _siteId, "@t", (int)ActionType.ClickThrough);
			_program.Sql("INSERT INTO ActionContent (ActionId, ContentType, ContentId) VALUES (@a, @t, @p)", "@a", action, "@t", (int)ContentType.Product, "@p", product);
			_program.Sql("INSERT INTO ActionUrl (ActionId, ContentType, ContentId, Url) VALUES (@a, @t, @p, 'http://maker.example/buy-art')", "@a", action, "@t", (int)ContentType.Product, "@p", product);
			AddModulePage("/art-track", "Page/ProductTracking", "ProductTrackingAllowedUrls", "http://partner.example");
			string query = "pid=" + product + "&catid=" + category + "&vendor=" + vendor + "&ltid=" + action + "&source=feed&isoc=US";
			string hash;
			using (var md5 = System.Security.Cryptography.MD5.Create())
				hash = BitConverter.ToString(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes("catid" + category + "isocUSltid" + action + "pid" + product + "sourcefeedvendor" + vendor))).Replace("-", "");
			Func<string, string, string> redirect = (q, referrer) =>
			{
				// Automatic redirects are turned off so the Location header of the first response
				// can be read.
				using (var client = new System.Net.Http.HttpClient(new System.Net.Http.HttpClientHandler { AllowAutoRedirect = false }))
				{
					var request = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, _program.BaseUrl + "/art-track?" + q);
					request.Headers.Host = Host;
					request.Headers.Referrer = new Uri(referrer);
					return client.SendAsync(request).Result.Headers.Location.OriginalString;
				}
			};

			// A hash missing one character, and a correct hash from a referrer that is not
			// allowed, both redirect to "/". Neither records a tracking row.
			Assert.Equal("/", redirect(query + "&hash=" + hash.Substring(1), "http://partner.example/list"));
			Assert.Equal("/", redirect(query + "&hash=" + hash, "http://other.example/list"));
			Assert.Equal(0L, _program.Scalar("SELECT COUNT(*) FROM ProductTrackingInfo WHERE ProductId = @p", "@p", product));
			// With a valid hash and an allowed referrer, the request redirects to the action's URL
			// for the product and records one row holding every query value and the referrer.
			Assert.Equal("http://maker.example/buy-art", redirect(query + "&hash=" + hash, "http://partner.example/list"));
			Assert.Equal(1L, _program.Scalar("SELECT COUNT(*) FROM ProductTrackingInfo WHERE ProductId = @p AND CategoryId = @c AND VendorId = @v AND ActionId = @a AND Source = 'feed' "
				+ "AND IsoCode = 'US' AND ReferringUrl = 'http://partner.example/list'", "@p", product, "@c", category, "@v", vendor, "@a", action));
		}

		[Fact]
		public void EbookLeadPickerSavesLeadsForTheTickedEbooksOfASignedInUserAndLinksTheirDownloads()
		{
			int type = _program.Sql("INSERT INTO ArticleType (ArticleTypeName) VALUES ('Ebook art')");
			// Lists ebooks of the chosen type for a signed-in user, with custom text for the first
			// page and the reply page.
			AddModulePage("/art-ebooks", "Article/RelatedArticle", "RelatedArticleModuleArticleTypes", type.ToString(), "RelatedArticleThumbnailSize", "0",
				"RelatedArticleFirstPageText", "Pick ebooks art", "RelatedArticlePostbackText", "Thanks art");
			int product = _program.Sql("INSERT INTO Product (SiteId, Name, Enabled) VALUES (@s, 'Ebook product art', 1)", "@s", _siteId);
			int vendor = _program.Sql("INSERT INTO Vendor (SiteId, Name) VALUES (@s, 'Publisher art')", "@s", _siteId);
			_program.Sql("INSERT INTO ProductVendor (ProductId, VendorId, IsManufacturer, LeadEnabled, Enabled) VALUES (@p, @v, 1, 1, 1)", "@p", product, "@v", vendor);
			int action = _program.Sql("INSERT INTO Action (SiteId, ActionType, Name) VALUES (@s, @t, 'Ebook lead art')", "@s", _siteId, "@t", (int)ActionType.LeadForm);
			int ebook = Article("Guide ebook art", type);
			// Only this ebook has a lead-form resource naming the product, lead type and download
			// URL, which is what makes it selectable.
			Section(ebook, null, null, 1, null, ResourceType.LeadForm, "ContentIds", product.ToString(), "LeadTypeId", action.ToString(), "DownloadContentUrl", "http://files.example/guide-art.pdf");
			int plain = Article("Plain ebook art", type);

			// Anonymous visitors get no checkboxes.
			Assert.DoesNotContain("chk_pro_", Body("/art-ebooks"));
			Browser browser = SignInTests.Register(_program, Host, _registrationForm, "/login-register?urfd=1", "dan@art.example", "Secret-Art", "Dan");
			string page = browser.Body("/art-ebooks");
			Assert.Contains("Pick ebooks art", page);
			Assert.Contains("chk_pro_" + ebook, page);
			Assert.DoesNotContain("chk_pro_" + plain, page);
			// Without a thumbnail size setting the picker lists its ebooks without thumbnails.
			AddModulePage("/art-ebooks-plain", "Article/RelatedArticle", "RelatedArticleModuleArticleTypes", type.ToString());
			string unsized = browser.Body("/art-ebooks-plain");
			Assert.Contains("chk_pro_" + ebook, unsized);
			Assert.DoesNotContain("relatedArticleThumbnail", unsized);
			// The button's control id is taken from the HTML-encoded __doPostBack call and sent as
			// __EVENTTARGET, along with the ticked checkbox.
			string target = Regex.Match(page, "__doPostBack\\(&#39;([^&]*btnRequestInfo)&#39;").Groups[1].Value;
			string answer = Browser.Read(browser.PostBack("/art-ebooks", page, null, "__EVENTTARGET=" + target, "chk_pro_" + ebook + "=on"));

			Assert.Contains("Thanks art", answer);
			Assert.Contains("href=\"http://files.example/guide-art.pdf\" target=\"_blank\"> Guide ebook art </a>", answer);
			// One lead row is written for the signed-in user, the form's product and its
			// manufacturer vendor, under the form's lead type.
			Assert.Equal(1L, _program.Scalar("SELECT COUNT(*) FROM Lead WHERE SiteId = @s AND UserId > 0 AND ContentType = @ct AND ContentId = @p AND VendorId = @v AND LeadTypeId = @a",
				"@s", _siteId, "@ct", (int)ContentType.Product, "@p", product, "@v", vendor, "@a", action));
		}

		[Fact]
		public void EbookLeadPickerInThePopupSavesALeadForEachProductOfTheEbooksForm()
		{
			// The page name LeadFormThankYou and the module inside a container reproduce the popup
			// page that the web service renders.
			int thanks = _program.AddPage(_siteId, "LeadFormThankYou", "/art-popup-thanks");
			int container = _program.AddModule(thanks, "~/Containers/PrimaryContainer/PrimaryContainer.ascx", "ContentPane", null, "PrimaryContainer");
			_program.AddModule(thanks, "Article/RelatedArticle", "ContentPane", container, "RelatedArticle", false, "RelatedArticleThumbnailSize", "0");
			int vendor = _program.Sql("INSERT INTO Vendor (SiteId, Name) VALUES (@s, 'Popup publisher art')", "@s", _siteId);
			int action = _program.Sql("INSERT INTO Action (SiteId, ActionType, Name) VALUES (@s, @t, 'Popup ebook lead art')", "@s", _siteId, "@t", (int)ActionType.LeadForm);
			var products = new[] { "Popup kit art", "Popup reagent art" }.Select(name =>
			{
				int id = _program.Sql("INSERT INTO Product (SiteId, Name, Enabled) VALUES (@s, @n, 1)", "@s", _siteId, "@n", name);
				_program.Sql("INSERT INTO ProductVendor (ProductId, VendorId, IsManufacturer, LeadEnabled, Enabled) VALUES (@p, @v, 1, 1, 1)", "@p", id, "@v", vendor);
				return id;
			}).ToArray();
			int ebook = Article("Popup guide art");
			// ContentIds lists both products separated by commas; the check below expects one lead
			// row for each.
			Section(ebook, null, null, 1, null, ResourceType.LeadForm, "ContentIds", string.Join(",", products), "LeadTypeId", action.ToString(), "DownloadContentUrl", "http://files.example/popup-art.pdf");

			var response = _program.Post("/WebServices/LeadPopup.asmx/SaveRelatedArticles?ltid=" + action,
				new StringContent("{\"idList\":[" + ebook + "]}", Encoding.UTF8, "application/json"), Host);
			// The service wraps its HTML in a JSON "d" property, which holds the download link for
			// the chosen ebook.
			Assert.Contains("href=\"http://files.example/popup-art.pdf\" target=\"_blank\"> Popup guide art </a>", (string)JObject.Parse(Browser.Read(response))["d"]);
			foreach (int product in products)
				Assert.Equal(1L, _program.Scalar("SELECT COUNT(*) FROM Lead WHERE SiteId = @s AND ContentType = @ct AND ContentId = @p AND VendorId = @v AND LeadTypeId = @a",
					"@s", _siteId, "@ct", (int)ContentType.Product, "@p", product, "@v", vendor, "@a", action));
		}

		[Fact]
		public void ArticleDetailAnswersNotFoundForADisabledArticle()
		{
			AddModulePage("/art-withdrawn", "Article/ArticleDetail", "IsPrimaryArticleDetailModule", "True");
			// A disabled article is not rendered; the request is redirected to the not-found page.
			var response = _program.Get("/art-withdrawn?aid=" + Article("Withdrawn art", enabled: false), Host);
			Assert.Equal("/page-not-found", response.Headers.Location?.OriginalString);
		}

		[Fact]
		public void ArticleDetailShowsThePagesSectionsWithTheirPartsAndASecondaryInstanceItsChosenSection()
		{
			int type = _program.Sql("INSERT INTO ArticleType (ArticleTypeName) VALUES ('Feature art')");
			// These type parameters turn on rating, tools and inline comments, all of which the
			// page must show.
			foreach (var parameter in new[] { ParameterType.RateArticle, ParameterType.EnableToolsOnArticleDetails, ParameterType.AddCommentToArticle, ParameterType.IsCommentAddedInline })
				_program.Sql("INSERT INTO ArticleTypeParameter (ArticleTypeId, ParameterType, Value) VALUES (@t, @p, 'True')", "@t", type, "@p", (int)parameter);
			int primary = AddModulePage("/art-detail", "Article/ArticleDetail", "IsPrimaryArticleDetailModule", "True");
			int page = Convert.ToInt32(_program.Scalar("SELECT PageId FROM ModuleInstance WHERE Id = @m", "@m", primary));
			// Copies the primary instance's page and module definition into RightPane. Its
			// settings make it a secondary instance that shows only template-9 sections.
			int side = _program.Sql("INSERT INTO ModuleInstance (PageId, ModuleDefinitionId, Pane) SELECT PageId, ModuleDefinitionId, 'RightPane' FROM ModuleInstance WHERE Id = @m", "@m", primary);
			_program.Sql("INSERT INTO ModuleInstanceSetting (ModuleInstanceId, Name, Value) VALUES (@m, 'IsPrimaryArticleDetailModule', 'False'), (@m, 'ArticleDetailAssociatedSections', '9')", "@m", side);
			int article = _program.Sql("INSERT INTO Article (SiteId, TypeId, Title, SubTitle, Summary, DatePublished) VALUES (@s, @t, 'Detail art', 'Sub art', 'About art', '2026-05-04')", "@s", _siteId, "@t", type);
			int author = _program.Sql("INSERT INTO Author (SiteId, FirstName, LastName) VALUES (@s, 'Ann', 'Writer')", "@s", _siteId);
			_program.Sql("INSERT INTO ArticleAuthor (ArticleId, AuthorId) VALUES (@a, @au)", "@a", article, "@au", author);
			int product = _program.Sql("INSERT INTO Product (SiteId, Name, Enabled) VALUES (@s, 'Featured kit art', 1)", "@s", _siteId);
			Link(article, ContentType.Product, product);
			FixedUrl(ContentType.Product, product, "/featured-kit-art");
			int file = _program.Sql("INSERT INTO File (SiteId, FileName) VALUES (@s, 'artsheet.pdf')", "@s", _siteId);
			Link(product, ContentType.Media, file, ContentType.Product);
			_program.Sql("INSERT INTO ContentToContentSetting (ContentToContentId, SettingName, SettingValue) VALUES (@l, 'IsRequiredToSubmitLeadToDownload', 'False')",
				"@l", Link(product, ContentType.RevenueLine, 1, ContentType.Product));
			int intro = Section(article, "Intro art", 7, 1, "<p>Intro text art</p>");
			Section(article, null, null, 1, null, ResourceType.ArticleTools, "IsShowPrint", "True");
			Section(article, "Kits art", null, 1, null, ResourceType.RelatedProducts);
			Section(article, "Sheets art", null, 1, null, ResourceType.LeadForm, "ContentIds", product.ToString());
			Section(article, "Gallery art", null, 1, null, ResourceType.MultimediaGallery, "ProductId", product.ToString(), "CustomCss", "galleryArt");
			Section(article, "Picks art", null, 1, null, ResourceType.MultimediaGallery, "MultimediaGalleryType", ((int)MultimediaGalleryViewType.Gallery).ToString(), "CustomCss", "picksArt");
			int category = _program.Sql("INSERT INTO Category (SiteId, Name) VALUES (@s, 'Detail kits art')", "@s", _siteId);
			_program.Sql("INSERT INTO ProductCategoryLink (ProductId, CategoryId) VALUES (@p, @c)", "@p", product, "@c", category);
			Section(article, "Compare art", null, 1, null, ResourceType.HorizontalMatrix, "ProductIds", product.ToString(), "CategoryId", category.ToString());
			int vendor = _program.Sql("INSERT INTO Vendor (SiteId, Name) VALUES (@s, 'Exhibitor art')", "@s", _siteId);
			_program.Sql("INSERT INTO ProductVendor (ProductId, VendorId, IsManufacturer, Enabled) VALUES (@p, @v, 1, 1)", "@p", product, "@v", vendor);
			int exhibitor = _program.Sql("INSERT INTO ExhibitionVendor (VendorId, ArticleId, Booth) VALUES (@v, @a, '7')", "@v", vendor, "@a", article);
			_program.Sql("INSERT INTO ExhibitionVendorSpecial (ExhibitionVendorId, Title, Description) VALUES (@x, 'Deal art', 'Half off art')", "@x", exhibitor);
			Section(article, "Specials art", null, 1, null, ResourceType.ExhibitionVendorSpecial);
			int leadProduct = _program.Sql("INSERT INTO Product (SiteId, Name, Enabled) VALUES (@s, 'Quoted kit art', 1)", "@s", _siteId);
			_program.Sql("INSERT INTO ProductVendor (ProductId, VendorId, IsManufacturer, Enabled) VALUES (@p, @v, 1, 1)", "@p", leadProduct, "@v", vendor);
			int leadAction = _program.Sql("INSERT INTO Action (SiteId, ActionType, Name) VALUES (@s, @t, 'Quote art')", "@s", _siteId, "@t", (int)ActionType.LeadForm);
			Section(article, "Ask art", null, 1, null, ResourceType.LeadForm, "ContentIds", leadProduct.ToString(), "LeadTypeId", leadAction.ToString());
			Section(article, "Side art", 9, 1, "<p>Side text art</p>");
			Section(article, "Page two art", null, 2, "<p>Second page art</p>");
			// Two ratings and one enabled comment give the rating widget and the comment list
			// something to show.
			_program.Sql("INSERT INTO ArticleRating (ArticleId, Rating) VALUES (@a, 4), (@a, 4)", "@a", article);
			_program.Sql("INSERT INTO ArticleComment (ArticleId, Nickname, Comment, Enabled, Created) VALUES (@a, 'Eve', 'Nice art', 1, '2026-05-05T10:00:00')", "@a", article);
			// The sheet file is written under the web root and deleted in the finally block.
			string sheet = ProgramFixture.WebFile("Media/art/Documents/artsheet.pdf", "%PDF art");
			try
			{
				// The article's own fixed URL shows it on the page that the fixed URL names.
				_program.Sql("INSERT INTO FixedUrl (SiteId, Url, ContentType, ContentId, PageId) VALUES (@s, '/detail-art', @t, @a, @p)", "@s", _siteId, "@t", (int)ContentType.Article, "@a", article, "@p", page);
				// Requesting the fixed URL with a PageId renders the article on that page, without
				// an "aid" in the query.
				string body = Body("/detail-art");
				Assert.Matches("<title>\\s*Detail art\\s*</title>", body);
				Assert.Contains("class=\"articleModule subtitle\">Sub art</span>", body);
				Assert.Contains("<div id=\"section" + intro + "\" class=\"section\"><h2 class=\"sectionTitle\">Intro art</h2><div class=\"resource\"><p>Intro text art</p></div></div>", body);
				Assert.Contains("<ul class=\"relatedProducts\"><li><a href=\"/featured-kit-art\">Featured kit art</a></li></ul>", body);
				Assert.Contains("<a class=\"pdf_icon\" href=\"/Media/art/Documents/artsheet.pdf\" target=\"_blank\">artsheet.pdf</a>", body);
				Assert.Contains("<div class=\"galleryArt\">", body);
				Assert.Contains("<div class=\"picksArt\">", body);
				Assert.Contains("<td class=\"productColumn\">Featured kit art</td>", body);
				Assert.Matches("<h2 class=\"sectionTitle\">Ask art</h2><div class=\"leadForm\">.*?leadForm_hdnLeadIds", body);
				Assert.Matches("<h4>\\s*Deal art\\s*</h4><p>Half off art</p>", body);
				Assert.Matches("<li id=\"[^\"]*liPrintButton\" class=\"print\">", body);
				Assert.DoesNotContain("liEmailButton", body);
				// The rating widget's data string, with the rating service path, the article id
				// and the local client address, is expected as given.
				Assert.Contains("4^true^/WebServices/AjaxService.asmx/UpdateArticleRating^" + article + "^0^127.0.0.1^0", body);
				Assert.Contains("<span class=\"name\">Eve</span>", body);
				Assert.Contains("txtCmtComment", body);
				Assert.Contains("<meta itemprop=\"author\" content=\"Ann Writer\" />", body);
				Assert.Contains("<meta property=\"og:title\" content=\"Detail art\" /><meta property=\"og:description\" content=\"About art\" />", body);
				// Page one links to page two through "adpi=2" and does not show page-two content.
				Assert.Contains("adpi=2", body);
				Assert.DoesNotContain("Second page art", body);
				string right = body.Substring(body.IndexOf("rightPane"));
				Assert.Contains("Side text art", right);
				Assert.DoesNotContain("Intro text art", right);
				// "Side text art" appears once and inside the right pane, so the primary instance
				// leaves out the section that belongs to the secondary one.
				Assert.Equal(1, Regex.Matches(body, "Side text art").Count);
				// Viewing the page records one page view for this article on this page.
				Assert.Equal(1L, _program.Scalar("SELECT COUNT(*) FROM ContentPageView WHERE ContentTypeId = @t AND ContentId = @a AND PageId = @p", "@t", (int)ContentType.Article, "@a", article, "@p", page));

				// The second page shows only page-two sections, so the page-one intro is absent.
				string second = Body("/art-detail?aid=" + article + "&adpi=2");
				Assert.Contains("Second page art", second);
				Assert.DoesNotContain("Intro text art", second);
			}
			finally
			{
				ProgramFixture.Remove(sheet);
			}
		}

		[Fact]
		public void ProductPageListsTheArticlesAboutTheProduct()
		{
			AddModulePage("/art-product", "ProductDetail/ProductDetail");
			_program.AddPage(_siteId, "LeadForm", "/art-lead", "Lead");
			_program.Sql("INSERT INTO Action (SiteId, ActionType, Name) VALUES (@s, @t, 'PrimaryLeadForm')", "@s", _siteId, "@t", (int)ActionType.LeadForm);
			int vendor = _program.Sql("INSERT INTO Vendor (SiteId, Name) VALUES (@s, 'Maker pd art')", "@s", _siteId);
			int category = _program.Sql("INSERT INTO Category (SiteId, Name) VALUES (@s, 'Stains art')", "@s", _siteId);
			int product = _program.Sql("INSERT INTO Product (SiteId, Name, Enabled) VALUES (@s, 'Stain art', 1)", "@s", _siteId);
			_program.Sql("INSERT INTO ProductVendor (ProductId, VendorId, IsManufacturer, Enabled) VALUES (@p, @v, 1, 1)", "@p", product, "@v", vendor);
			_program.Sql("INSERT INTO ProductCategoryLink (ProductId, CategoryId) VALUES (@p, @c)", "@p", product, "@c", category);
			int about = Article("Staining tips art");
			FixedUrl(ContentType.Article, about, "/staining-tips-art");
			// The link goes from the article-detail content type to the product; that is what
			// makes the article appear on the product page.
			Link(about, ContentType.Product, product, ContentType.ArticleDetail);
			Link(Article("Hidden tips art", enabled: false), ContentType.Product, product, ContentType.ArticleDetail);

			string body = Body("/art-product?pid=" + product + "&catid=" + category);
			// The article link is the fixed URL followed by a query string; the disabled article
			// linked the same way is not listed.
			Assert.Matches("<ul class=\"articles\"><li class=\"articleElement\"><a class=\"articleLink\" href=\"/staining-tips-art\\?[^\"]*\">Staining tips art</a></li></ul>", body);
			Assert.DoesNotContain("Hidden tips art", body);
		}

		[Fact]
		public void CitationsListsTheProductsRecentCitationsOnePageAtATime()
		{
			// One citation per page, newest published first.
			int module = AddModulePage("/art-citations", "Citations/Citations", "CitationsPageSize", "1", "CitationsSortBy", "PublishedDate", "CitationsSortOrder", "desc");
			int product = _program.Sql("INSERT INTO Product (SiteId, Name) VALUES (@s, 'art antibody')", "@s", _siteId);
			// Dates are set relative to today, 1, 3 and 30 months back, so "Newer art" always
			// sorts first whatever the run date.
			foreach (var row in new[] { new[] { "Older art", "-3" }, new[] { "Newer art", "-1" }, new[] { "Ancient art", "-30" } })
				_program.Sql("INSERT INTO Citation (ProductId, Title, JournalName, PublishedDate, PubmedUrl) VALUES (@p, @t, 'J art', @d, 'http://pubmed.example/1')",
					"@p", product, "@t", row[0], "@d", DateTime.Today.AddMonths(int.Parse(row[1])).ToString("yyyy-MM-dd"));

			string body = Body("/art-citations?pid=" + product);
			Assert.Contains("(1)<span class=\"title\"><a href=\"http://pubmed.example/1\" target=\"_blank\">Newer art</a>", body);
			Assert.DoesNotContain("Older art", body);
			// Page two through "clpi_<module>" shows the next citation, and its running number
			// continues at (2).
			Assert.Contains("(2)<span class=\"title\"><a href=\"http://pubmed.example/1\" target=\"_blank\">Older art</a>", Body("/art-citations?pid=" + product + "&clpi_" + module + "=2"));
			// A product id with no citations renders no entries.
			Assert.DoesNotContain("csl-entry", Body("/art-citations?pid=" + (product + 1000)));

			int page = Convert.ToInt32(_program.Scalar("SELECT PageId FROM ModuleInstance WHERE Id = @m", "@m", module));
			int tabs = _program.Sql("INSERT INTO ModuleDefinition (Name, Path) VALUES ('TabContainer', '~/Containers/TabContainer/TabContainer.ascx')");
			int container = _program.Sql("INSERT INTO ModuleInstance (PageId, ModuleDefinitionId, Pane, Title, CustomCssClass) VALUES (@p, @d, 'ContentPane', 'Tabs', 'productDetailTabContainer')", "@p", page, "@d", tabs);
			// Moves the module into a tab container and out of its pane; the module then writes
			// the container's id into a hidden input.
			_program.Sql("UPDATE ModuleInstance SET ParentId = @c, Pane = NULL WHERE Id = @m", "@c", container, "@m", module);
			Assert.Matches("<input type=\"hidden\" id=\"hiddenCitationsTabId\" value=\"" + container + "\" />", Body("/art-citations?pid=" + product));
		}

		[Fact]
		public void TagSearchListsTheCategoriesAndProductsCarryingTheTagName()
		{
			AddModulePage("/art-tags", "TagSearch/TagSearchResult");
			int category = _program.Sql("INSERT INTO Category (SiteId, Name) VALUES (@s, 'Cells art')", "@s", _siteId);
			int product = _program.Sql("INSERT INTO Product (SiteId, Name) VALUES (@s, 'Kit art')", "@s", _siteId);
			FixedUrl(ContentType.Category, category, "/cells-art");
			FixedUrl(ContentType.Product, product, "/kit-art");
			int tag = _program.Sql("INSERT INTO Tag (TagName) VALUES ('arttag')");
			// Two tags share one name. The search starts from one tag id but lists content tagged
			// with either, so it matches by tag name.
			int twin = _program.Sql("INSERT INTO Tag (TagName) VALUES ('arttag')");
			_program.Sql("INSERT INTO ContentTag (TagId, ContentType, ContentId) VALUES (@t, @ct, @c)", "@t", tag, "@ct", (int)ContentType.Category, "@c", category);
			_program.Sql("INSERT INTO ContentTag (TagId, ContentType, ContentId) VALUES (@t, @ct, @c)", "@t", twin, "@ct", (int)ContentType.Product, "@c", product);

			string body = Body("/art-tags?tid=" + tag);
			// The expected links have unquoted href values.
			Assert.Contains("<ul><li><a href=/cells-art>Cells art</a></li></ul>", body);
			Assert.Contains("<ul><li><a href=/kit-art>Kit art</a></li></ul>", body);
		}

		[Fact]
		public void AdvertisementFramesAnAdOfItsTypeAtTheTypesSize()
		{
			int type = _program.Sql("INSERT INTO AdvertisementType (Name, Width, Height) VALUES ('box', 300, 250)");
			int url = _program.Sql("INSERT INTO Url (UrlText) VALUES ('http://ads.example/art')");
			_program.Sql("INSERT INTO Advertisement (AdvertisementTypeId, UrlId) VALUES (@t, @u)", "@t", type, "@u", url);
			AddModulePage("/art-ad", "Advertisement/Advertisement", "AdvertisementType", type.ToString());

			// The frame takes its width and height from the advertisement type and its source from
			// the ad's URL.
			Assert.Matches("<iframe id=\"[^\"]*ifrmAds\" frameborder=\"0\" scrolling=\"no\" width=\"300px\" height=\"250px\" src=\"http://ads.example/art\">", Body("/art-ad"));
		}

		[Fact]
		public void AuthorProfileShowsTheAuthorsChosenPartsAndAMissingOneIsNotFound()
		{
			// Chooses which author fields to show and cuts the description after two words.
			AddModulePage("/art-author", "Article/AuthorProfile", "AuthorProfileAuthorDisplaySettings", "AuthorImage,AuthorDegree,AuthorPosition,AuthorDescription,AuthorType",
				"AuthorProfileDescriptionMaxWords", "2");
			int author = _program.Sql("INSERT INTO Author (SiteId, FirstName, LastName, Degree, Position, ProfileHtml, AuthorType) VALUES (@s, 'Ada', 'Art', 'PhD', 'Chief', 'one two three four', @t)", "@s", _siteId, "@t", (int)AuthorType.Critic);

			string body = Body("/art-author?auid=" + author);
			Assert.Matches("<title>\\s*Ada Art\\s*</title>", body);
			// "one two" fills the description block and the rest, "three four", goes into the
			// "more" block.
			Assert.Contains("<h1 class=\"author-name\">Ada Art</h1><h1 class=\"author-authorDegree\">PhD</h1></div><div class=\"author-position\">Chief</div>"
				+ "<div class=\"author-profile\"><div class=\"author-description\">one two</div><div class=\"author-description-more\">three four</div>", body);
			Assert.Contains("<div class=\"author-authorType\">Critic</div>", body);
			// An author id that does not exist redirects to the not-found page.
			Assert.Equal("/page-not-found", _program.Get("/art-author?auid=" + (author + 1000), Host).Headers.Location.OriginalString);
		}

		[Fact]
		public void ReviewConfirmationVerifiesTheAuthorOnlyWithTheHashOfTheirEmail()
		{
			AddModulePage("/art-review", "Article/ArticleReviewConfirmation");
			int author = _program.Sql("INSERT INTO Author (SiteId, FirstName, LastName, Email) VALUES (@s, 'Rev', 'Art', 'rev@art.example')", "@s", _siteId);
			int link = _program.Sql("INSERT INTO ArticleAuthor (ArticleId, AuthorId) VALUES (1, @a)", "@a", author);
			string hash;
			using (var sha1 = System.Security.Cryptography.SHA1.Create())
				hash = BitConverter.ToString(sha1.ComputeHash(System.Text.Encoding.UTF8.GetBytes("rev@art.example"))).Replace("-", "").ToLowerInvariant();

			// A hash missing one character is rejected and leaves Verified at 0; the full hash
			// shows the thanks and sets it to 1.
			Assert.Contains("Invalid verification detail.", Body("/art-review?auid=" + link + "&aeh=" + hash.Substring(1)));
			Assert.Equal(0L, _program.Scalar("SELECT Verified FROM ArticleAuthor WHERE Id = @l", "@l", link));
			Assert.Contains("Hi Rev Art,<br/>Thank you for the review!", Body("/art-review?auid=" + link + "&aeh=" + hash));
			Assert.Equal(1L, _program.Scalar("SELECT Verified FROM ArticleAuthor WHERE Id = @l", "@l", link));
		}

		[Fact]
		public void VideoPlayListAndDisqusWriteTheirPlayerListAndThread()
		{
			// The video list setting is a JSON array. The player id and autoplay values show up in
			// the markup and in the script that starts the player.
			int playlist = AddModulePage("/art-videos", "Article/VideoPlayList", "VideoPLayListVideoList", "[{\"Id\":\"v1\",\"Name\":\"First art\",\"Image\":\"v1.jpg\"}]",
				"VideoPLayListPlayerId", "pl1", "VideoPLayListEnableAutoPlay", "True", "VideoPLayListAutoPlayTimeout", "5", "VideoPLayListAutoPlayText", "Next");
			string body = Body("/art-videos");
			Assert.Contains("id=\"videoPlayer_" + playlist + "\"", body);
			Assert.Contains("<li class=\"video-playlist-list-item\" data-brightcove-id=\"v1\">", body);
			// Video images are served from the site's Sources media folder.
			Assert.Contains("src=\"/Media/" + _siteId + "/Sources/v1.jpg\"", body);
			Assert.Contains("<h3 class=\"video-playlist-list-item-description\">First art</h3>", body);
			Assert.Contains("new VP.VideoPlayList(\"" + playlist + "\",true,5,\"Next\");vp_videoPlayList.Initialize();", body);

			// The comment-thread module writes its thread container and the configured short name
			// into a hidden input.
			AddModulePage("/art-disqus", "Article/DisqusComment", "ArticleDisqusCommentName", "artshort");
			Assert.Contains("<div id=\"disqus_thread\"></div><input type=\"hidden\" id=\"disqusShortName\" value=\"artshort\" />", Body("/art-disqus"));
		}

		[Fact]
		public void CategoryBrowserLinksThePickedCategoriesAndMarksTheCurrentOne()
		{
			int cells = _program.Sql("INSERT INTO Category (SiteId, Name) VALUES (@s, 'Cells')", "@s", _siteId);
			int kits = _program.Sql("INSERT INTO Category (SiteId, Name) VALUES (@s, 'Kits')", "@s", _siteId);
			// The XML setting lists categories in display order (Kits before Cells), each with its
			// own display name.
			AddModulePage("/art-browse", "Article/CategoryBrowser", "CategoryBrowserSelectedCategories",
				"<ArrayOfSelectedCategorySettings><SelectedCategorySettings><CategoryId>" + kits + "</CategoryId><DisplayName>Kits art</DisplayName></SelectedCategorySettings>"
				+ "<SelectedCategorySettings><CategoryId>" + cells + "</CategoryId><DisplayName>Cells art</DisplayName></SelectedCategorySettings></ArrayOfSelectedCategorySettings>");

			// Links keep the setting's order and point back to this page with catid; the category
			// in the request's catid gets the "active" class.
			Assert.Contains("<ul><li class=\"categoryLink\"><a title=\"Kits art\" href=\"/art-browse?catid=" + kits + "\">Kits art</a></li>"
				+ "<li class=\"categoryLink active\"><a title=\"Cells art\" href=\"/art-browse?catid=" + cells + "\">Cells art</a></li></ul>", Body("/art-browse?catid=" + cells));
		}
	}
}
