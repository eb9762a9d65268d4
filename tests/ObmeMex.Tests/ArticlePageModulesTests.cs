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
		private static int[] _registrationForm;

		public ArticlePageModulesTests(ProgramFixture program)
		{
			_program = program;
			if (_program.NewSite(Host, "a11", out _siteId))
			{
				int home = _program.AddPage(_siteId, "Home", "/", "Home");
				_program.Sql("UPDATE Site SET HomepageId = @p WHERE Id = @s", "@p", home, "@s", _siteId);
				_program.AddPage(_siteId, "PageNotFoundError", "/page-not-found", "Not found");
				AddModulePage("/login-register", "Login/LoginRegister");
				_program.Sql("UPDATE Page SET Name = 'LoginRegister' WHERE Url = '/login-register' AND SiteId = @s", "@s", _siteId);
				_registrationForm = SignInTests.RegistrationForm(_program, _siteId);
			}
		}

		/// <summary>A page at url holding the module (path under ~/Modules/) with its settings (name/value pairs); returns the instance id.</summary>
		private int AddModulePage(string url, string module, params string[] settings)
		{
			return _program.AddModule(_program.AddPage(_siteId, Path.GetFileName(url), url), module, "ContentPane", null, module, false, settings);
		}

		/// <summary>The page's HTML without the white space around tags.</summary>
		private string Body(string path)
		{
			return Regex.Replace(_program.Body(path, Host), ">\\s+|\\s+<", match => match.Value.Trim());
		}

		private int FixedUrl(ContentType type, int id, string url)
		{
			return _program.Sql("INSERT INTO FixedUrl (SiteId, Url, ContentType, ContentId) VALUES (@s, @u, @t, @i)", "@s", _siteId, "@u", url, "@t", (int)type, "@i", id);
		}

		private int Article(string title, int type = 0, string published = "2026-01-02", bool enabled = true)
		{
			return _program.Sql("INSERT INTO Article (SiteId, TypeId, Title, Summary, DatePublished, Enabled) VALUES (@s, @t, @ti, 'Summary of ' || @ti, @d, @e)",
				"@s", _siteId, "@t", type, "@ti", title, "@d", published, "@e", enabled);
		}

		/// <summary>Links content (the article, by default) to other content; returns the link's id.</summary>
		private int Link(int articleId, ContentType type, int id, ContentType from = ContentType.Article)
		{
			return _program.Sql("INSERT INTO ContentToContent (SiteId, ContentType, ContentId, AssociatedContentType, AssociatedContentId) VALUES (@s, @f, @a, @t, @i)",
				"@s", _siteId, "@f", (int)from, "@a", articleId, "@t", (int)type, "@i", id);
		}

		/// <summary>A section of the article with one resource (text, unless type says otherwise) and the resource's attributes (name/value pairs); returns the section id.</summary>
		private int Section(int articleId, string title, int? templateSection, int page, string content, ResourceType type = ResourceType.Text, params string[] attributes)
		{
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
			AddModulePage("/a11-contextual", "Article/ContextualArticle", "ArticleDetailAssociatedSections", "5", "ArticleDetailHideWhenEmpty", "True");
			int category = _program.Sql("INSERT INTO Category (SiteId, Name) VALUES (@s, 'Ctx a11')", "@s", _siteId);
			int article = Article("Ctx article a11");
			Link(article, ContentType.Category, category);
			Link(article, ContentType.SearchOption, 77);
			int shown = Section(article, "Overview a11", 5, 1, "<p>Chosen text a11</p>");
			Section(article, "Other a11", 6, 1, "<p>Other text a11</p>");

			string body = Body("/a11-contextual?catid=" + category + "&soids=76,77");
			Assert.Contains("<div id=\"section" + shown + "\" class=\"section\"><h2 class=\"sectionTitle\">Overview a11</h2><div class=\"resource\"><p>Chosen text a11</p></div></div>", body);
			Assert.DoesNotContain("Other text a11", body);
			Assert.DoesNotContain("Chosen text a11", Body("/a11-contextual?catid=" + category + "&soids=78"));
		}

		[Fact]
		public void ArticleRelatedProductsListsTheArticlesEnabledProducts()
		{
			AddModulePage("/a11-related", "Article/ArticleRelatedProducts", "RelatedProductModuleProductTitleLength", "8");
			int article = Article("Related a11");
			int product = _program.Sql("INSERT INTO Product (SiteId, Name, Enabled) VALUES (@s, 'Antibody a11', 1)", "@s", _siteId);
			int hidden = _program.Sql("INSERT INTO Product (SiteId, Name, Enabled) VALUES (@s, 'Hidden a11', 0)", "@s", _siteId);
			FixedUrl(ContentType.Product, product, "/antibody-a11");
			Link(article, ContentType.Product, product);
			Link(article, ContentType.Product, hidden);

			Assert.Contains("<ul class=\"relatedProducts\"><li><a href=\"/antibody-a11\">Antibody...</a></li></ul>", Body("/a11-related?aid=" + article));
		}

		[Fact]
		public void FeaturedVendorArticlesPagesTheFeaturedArticlesOfTheTypesLinkingToTheirVendor()
		{
			int type = _program.Sql("INSERT INTO ArticleType (ArticleTypeName) VALUES ('Note a11')");
			int module = AddModulePage("/a11-featured", "Article/FeaturedVendorArticles", "ArticleListDisplaySettings", "1,8,4", "FeaturedVendorArticlesArticleTypes", type.ToString(),
				"FeaturedVendorArticlePageSize", "1");
			int parent = _program.Sql("INSERT INTO Vendor (SiteId, Name) VALUES (@s, 'Parent a11')", "@s", _siteId);
			int vendor = _program.Sql("INSERT INTO Vendor (SiteId, Name, ParentVendorId) VALUES (@s, 'Child a11', @p)", "@s", _siteId, "@p", parent);
			FixedUrl(ContentType.Vendor, vendor, "/child-a11");
			foreach (var row in new[] { new[] { "Old a11", "2025-01-01", "True" }, new[] { "New a11", "2026-01-01", "True" }, new[] { "Plain a11", "2026-06-01", "False" } })
				_program.Sql("INSERT INTO ContentToContentSetting (ContentToContentId, SettingName, SettingValue) VALUES (@l, 'IsFeatured', @v)",
					"@l", Link(Article(row[0], type, row[1]), ContentType.Vendor, vendor), "@v", row[2]);

			string body = Body("/a11-featured");
			Assert.Contains("<li class=\"featuredVendorArticleList row\"><div class=\"featuredVendorArticle\"><div class=\"featuredVendorArticleListTitle\"><h4 class=\"title\">"
				+ "<a class=\"titleLink\" href=\"/child-a11\" title=\"New a11\" rel=\"bookmark\">New a11</a></h4></div>"
				+ "<div class=\"featuredVendorArticleListVendors\"><div class=\"fn\">Parent a11,Child a11</div></div><div class=\"featuredVendorArticleListType\">Note a11</div>", body);
			Assert.DoesNotContain("Old a11", body);
			Assert.Contains("title=\"Old a11\"", Body("/a11-featured?fvalpi_" + module + "=2"));
			Assert.DoesNotContain("Plain a11", Body("/a11-featured?fvalpi_" + module + "=3"));
		}

		[Fact]
		public void CategoriesByArticleTypeLinkTheCategoriesHavingSuchArticlesOrTheChildrenOfCatid()
		{
			int type = _program.Sql("INSERT INTO ArticleType (ArticleTypeName) VALUES ('Guide a11')");
			AddModulePage("/a11-typecats", "Article/ArticleTypeAssociatedCategoryList", "ArticleTypeAssociatedCategoryListArticleTypes", type.ToString(),
				"ArticleTypeAssociatedCategoryListLandingPage", "/a11-list");
			int parent = _program.Sql("INSERT INTO Category (SiteId, Name) VALUES (@s, 'Assays a11')", "@s", _siteId);
			int child = _program.Sql("INSERT INTO Category (SiteId, Name) VALUES (@s, 'Blots a11')", "@s", _siteId);
			int other = _program.Sql("INSERT INTO Category (SiteId, Name) VALUES (@s, 'Other a11')", "@s", _siteId);
			_program.Sql("INSERT INTO CategoryParent (CategoryId, SubcategoryId) VALUES (@p, @c)", "@p", parent, "@c", child);
			int article = Article("Guide article a11", type);
			Link(article, ContentType.Category, parent);
			Link(article, ContentType.Category, child);
			Link(Article("Untyped a11"), ContentType.Category, other);

			Assert.Contains("<ul><li><a href=\"/a11-list?catid=" + parent + "\" alt=\"Assays a11\">Assays a11</a></li><li><a href=\"/a11-list?catid=" + child + "\" alt=\"Blots a11\">Blots a11</a></li></ul>",
				Body("/a11-typecats"));
			Assert.Contains("<ul><li><a href=\"/a11-list?catid=" + child + "\" alt=\"Blots a11\">Blots a11</a></li></ul>", Body("/a11-typecats?catid=" + parent));
		}

		[Fact]
		public void RandomizedArticleListShowsTheArticlesLinkedToTheArticle()
		{
			AddModulePage("/a11-random", "Article/RandomizedArticleList", "RandomizedArticleListDisplaySettings", "1,4");
			int type = _program.Sql("INSERT INTO ArticleType (ArticleTypeName) VALUES ('Kind a11')");
			int article = Article("Base a11");
			int linked = Article("Linked a11", type);
			FixedUrl(ContentType.Article, linked, "/linked-a11");
			Link(article, ContentType.Article, linked);
			Link(article, ContentType.Article, Article("Draft a11", type, enabled: false));
			Article("Unlinked a11");

			string body = Body("/a11-random?aid=" + article);
			Assert.Contains("<ul class=\"articleList\"><li class=\"articleListRow module\"><h4 class=\"articleListTitle entry-title\"><a href=\"/linked-a11\" title=\"Linked a11\" rel=\"bookmark\">Linked a11</a></h4>"
				+ "<div class=\"articleListType\">Kind a11</div></li></ul>", body);
			Assert.Contains("No articles were found", Body("/a11-random?aid=" + linked));
		}

		[Fact]
		public void ArticleListPagesFiltersAndTakesTheRequestsVendorFilter()
		{
			int type = _program.Sql("INSERT INTO ArticleType (ArticleTypeName) VALUES ('Listed a11')");
			int module = AddModulePage("/a11-list", "Article/ArticleList", "ArticleFilteringElements", type.ToString(), "ArticleListDisplaySettings", "1", "ArticleListPageSize", "2",
				"ArticleListPaging", "True", "ArticleListDefaultSortByItem", "1-desc", "ArticleListAutoFilter", "3", "ArticleListDisplayFilter", "True", "LoadDefaultArticlesWhenEmpty", "False");
			int vendor = _program.Sql("INSERT INTO Vendor (SiteId, Name) VALUES (@s, 'Lister a11')", "@s", _siteId);
			int category = _program.Sql("INSERT INTO Category (SiteId, Name) VALUES (@s, 'Listcat a11')", "@s", _siteId);
			var ids = new int[3];
			for (int i = 0; i < 3; i++)
			{
				ids[i] = Article("N" + (i + 1) + " a11", type, "2026-0" + (3 - i) + "-01");
				FixedUrl(ContentType.Article, ids[i], "/n" + (i + 1) + "-a11");
			}

			Article("Other type a11", 0, "2026-04-01");
			Link(ids[0], ContentType.Vendor, vendor);
			Link(ids[2], ContentType.Vendor, vendor);
			Link(ids[1], ContentType.Category, category);
			Link(ids[2], ContentType.Category, category);
			Func<string, string> titles = body => string.Join("|", Regex.Matches(body, "rel=\"bookmark\">([^<]*)</a>").Cast<Match>().Select(m => m.Groups[1].Value));

			string first = Body("/a11-list");
			Assert.Equal("N1 a11|N2 a11", titles(first));
			Assert.Contains("<option value=\"" + category + "\">Listcat a11(2)</option>", first);
			Assert.Equal("N3 a11", titles(Body("/a11-list?alpi_" + module + "=2")));
			Assert.Equal("N1 a11|N3 a11", titles(Body("/a11-list?vendor=" + vendor)));
			Assert.Equal("N2 a11|N3 a11", titles(Body("/a11-list?afcid_" + module + "=" + category)));
			int product = _program.Sql("INSERT INTO Product (SiteId, Name) VALUES (@s, 'Listed kit a11')", "@s", _siteId);
			Link(ids[1], ContentType.Product, product);
			Assert.Equal("N2 a11", titles(Body("/a11-list?rm=" + (int)ArticleListRetrievalMode.ByArticleType + "&atid=" + type + "&pid=" + product)));

			AddModulePage("/a11-list-es", "Article/ArticleList", "ArticleFilteringElements", type.ToString(), "ArticleListDisplaySettings", "1", "ArticleListPageSize", "2",
				"ArticleListDefaultSortByItem", "1-desc", "ArticleListAutoFilter", "3", "ArticleListEnableElasticsearch", "True", "LoadDefaultArticlesWhenEmpty", "False");
			Assert.Equal("N1 a11|N2 a11", titles(Body("/a11-list-es")));
			Assert.Equal("N1 a11|N3 a11", titles(Body("/a11-list-es?vendor=" + vendor)));
		}

		[Fact]
		public void SignedInReaderCommentsAndRepliesAndTheCommentsPageShowsTheThread()
		{
			int type = _program.Sql("INSERT INTO ArticleType (ArticleTypeName) VALUES ('Discussed a11')");
			_program.Sql("INSERT INTO ArticleTypeParameter (ArticleTypeId, ParameterType, Value) VALUES (@t, @p, 'True')", "@t", type, "@p", (int)ParameterType.CanUserComment);
			int article = Article("Commented a11", type);
			FixedUrl(ContentType.Article, article, "/commented-a11");
			AddModulePage("/a11-comment", "Article/ArticleComment");
			AddModulePage("/a11-comments", "Article/ArticleCommentList");
			_program.Sql("UPDATE Page SET Name = 'ArticleComment' WHERE Url = '/a11-comment' AND SiteId = @s", "@s", _siteId);
			Browser browser = SignInTests.Register(_program, Host, _registrationForm, "/login-register?urfd=1", "cat@a11.example", "Secret-11", "Cat");

			string form = "/a11-comment?aid=" + article;
			string page = browser.Body(form);
			string name = Regex.Match(page, "<input [^>]*txtCmtUserName[^>]*>").Value;
			Assert.True(name.Contains("value=\"Cat\"") && name.Contains("readonly="), name);
			var response = browser.PostBack(form, page, "btnPostComment", "txtCmtEmail=cat@a11.example", "txtCmtComment=First line a11\r\nSecond line");
			Assert.Equal("/commented-a11", response.Headers.Location.OriginalString);
			int comment = Convert.ToInt32(_program.Scalar("SELECT Id FROM ArticleComment WHERE ArticleId = @a AND Nickname = 'Cat' AND UserId > 0 AND ReplyToId IS NULL", "@a", article));
			string reply = "/a11-comment?aid=" + article + "&asid=0&cmtid=" + comment;
			browser.PostBack(reply, browser.Body(reply), "btnPostComment", "txtCmtComment=Reply a11");

			string list = Body("/a11-comments?aid=" + article);
			Assert.Matches("<div class=\"commentTree\"><a id=\"cmt_" + comment + "\"></a><div class=\"comment\"><div class=\"commentUser\"><span class=\"name\">Cat</span>.*?"
				+ "<div class=\"commentText\">First line a11<br />Second line</div><div class=\"commentAction\"><a href=\"/a11-comment\\?[^\"]*cmtid=" + comment + "\">reply</a>.*?"
				+ "<div class=\"commentTree\"><a id=\"cmt_\\d+\"></a><div class=\"comment\">.*?<div class=\"commentText\">Reply a11</div>", list);
		}

		[Fact]
		public void CommentAddedOnTheArticlePageGoesBackToTheArticleWithOrWithoutAReferrer()
		{
			int type = _program.Sql("INSERT INTO ArticleType (ArticleTypeName) VALUES ('Talked a11')");
			_program.Sql("INSERT INTO ArticleTypeParameter (ArticleTypeId, ParameterType, Value) VALUES (@t, @p, 'True')", "@t", type, "@p", (int)ParameterType.AddCommentToArticle);
			AddModulePage("/a11-talk", "Article/ArticleDetail", "IsPrimaryArticleDetailModule", "True");
			int article = Article("Talked a11", type);
			Section(article, "Talk a11", null, 1, "<p>Talk text a11</p>");
			FixedUrl(ContentType.Article, article, "/talked-a11");
			string path = "/a11-talk?aid=" + article;
			var browser = new Browser(_program, Host);

			var response = browser.PostBack(path, browser.Body(path), "btnPostComment", "txtCmtUserName=Fay", "txtCmtComment=Unreferred a11");
			Assert.Equal("/talked-a11", response.Headers.Location?.OriginalString);
			browser.Referrer = new Uri("http://" + Host + path);
			response = browser.PostBack(path, browser.Body(path), "btnPostComment", "txtCmtUserName=Fay", "txtCmtComment=Referred a11");
			Assert.Equal(browser.Referrer.AbsoluteUri, response.Headers.Location?.OriginalString);
			Assert.Equal(2L, _program.Scalar("SELECT COUNT(*) FROM ArticleComment WHERE ArticleId = @a AND Nickname = 'Fay'", "@a", article));
		}

		[Fact]
		public void ContentSharingBarSharesTheContentsAddress()
		{
			int article = Article("Shared a11");
			FixedUrl(ContentType.Article, article, "/shared-a11");
			AddModulePage("/a11-share", "Page/ContentSharing", "SharingContentType", ((int)ContentType.Article).ToString(), "ContentSharingText", "Share a11", "ShareOnFacebook", "True");

			string body = Body("/a11-share?aid=" + article);
			Assert.Contains("data-url=\"http://" + Host + "/shared-a11\"", body);
			Assert.Contains("class=\"fb-share-button\" data-href=\"http://" + Host + "/shared-a11\"", body);
			Assert.Contains("value=\"" + article + "\"", Regex.Match(body, "<input [^>]*hdnContentId[^>]*>").Value);
			Assert.Contains("Share a11", body);
			Assert.DoesNotContain("contentShareModuleText", Body("/a11-share"));
		}

		[Fact]
		public void ProductTrackingRecordsAnAllowedSignedClickAndRedirectsToTheActionsAddress()
		{
			int product = _program.Sql("INSERT INTO Product (SiteId, Name, Enabled) VALUES (@s, 'Tracked a11', 1)", "@s", _siteId);
			int vendor = _program.Sql("INSERT INTO Vendor (SiteId, Name) VALUES (@s, 'Maker a11')", "@s", _siteId);
			_program.Sql("INSERT INTO ProductVendor (ProductId, VendorId, IsManufacturer, Enabled) VALUES (@p, @v, 1, 1)", "@p", product, "@v", vendor);
			int category = _program.Sql("INSERT INTO Category (SiteId, Name) VALUES (@s, 'Tracks a11')", "@s", _siteId);
			_program.Sql("INSERT INTO ProductCategoryLink (ProductId, CategoryId) VALUES (@p, @c)", "@p", product, "@c", category);
			int action = _program.Sql("INSERT INTO Action (SiteId, ActionType, Name) VALUES (@s, @t, 'Buy a11')", "@s", _siteId, "@t", (int)ActionType.ClickThrough);
			_program.Sql("INSERT INTO ActionContent (ActionId, ContentType, ContentId) VALUES (@a, @t, @p)", "@a", action, "@t", (int)ContentType.Product, "@p", product);
			_program.Sql("INSERT INTO ActionUrl (ActionId, ContentType, ContentId, Url) VALUES (@a, @t, @p, 'http://maker.example/buy-a11')", "@a", action, "@t", (int)ContentType.Product, "@p", product);
			AddModulePage("/a11-track", "Page/ProductTracking", "ProductTrackingAllowedUrls", "http://partner.example");
			string query = "pid=" + product + "&catid=" + category + "&vendor=" + vendor + "&ltid=" + action + "&source=feed&isoc=US";
			string hash;
			using (var md5 = System.Security.Cryptography.MD5.Create())
				hash = BitConverter.ToString(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes("catid" + category + "isocUSltid" + action + "pid" + product + "sourcefeedvendor" + vendor))).Replace("-", "");
			Func<string, string, string> redirect = (q, referrer) =>
			{
				using (var client = new System.Net.Http.HttpClient(new System.Net.Http.HttpClientHandler { AllowAutoRedirect = false }))
				{
					var request = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, _program.BaseUrl + "/a11-track?" + q);
					request.Headers.Host = Host;
					request.Headers.Referrer = new Uri(referrer);
					return client.SendAsync(request).Result.Headers.Location.OriginalString;
				}
			};

			Assert.Equal("/", redirect(query + "&hash=" + hash.Substring(1), "http://partner.example/list"));
			Assert.Equal("/", redirect(query + "&hash=" + hash, "http://other.example/list"));
			Assert.Equal(0L, _program.Scalar("SELECT COUNT(*) FROM ProductTrackingInfo WHERE ProductId = @p", "@p", product));
			Assert.Equal("http://maker.example/buy-a11", redirect(query + "&hash=" + hash, "http://partner.example/list"));
			Assert.Equal(1L, _program.Scalar("SELECT COUNT(*) FROM ProductTrackingInfo WHERE ProductId = @p AND CategoryId = @c AND VendorId = @v AND ActionId = @a AND Source = 'feed' "
				+ "AND IsoCode = 'US' AND ReferringUrl = 'http://partner.example/list'", "@p", product, "@c", category, "@v", vendor, "@a", action));
		}

		[Fact]
		public void EbookLeadPickerSavesLeadsForTheTickedEbooksOfASignedInUserAndLinksTheirDownloads()
		{
			int type = _program.Sql("INSERT INTO ArticleType (ArticleTypeName) VALUES ('Ebook a11')");
			AddModulePage("/a11-ebooks", "Article/RelatedArticle", "RelatedArticleModuleArticleTypes", type.ToString(), "RelatedArticleThumbnailSize", "0",
				"RelatedArticleFirstPageText", "Pick ebooks a11", "RelatedArticlePostbackText", "Thanks a11");
			int product = _program.Sql("INSERT INTO Product (SiteId, Name, Enabled) VALUES (@s, 'Ebook product a11', 1)", "@s", _siteId);
			int vendor = _program.Sql("INSERT INTO Vendor (SiteId, Name) VALUES (@s, 'Publisher a11')", "@s", _siteId);
			_program.Sql("INSERT INTO ProductVendor (ProductId, VendorId, IsManufacturer, LeadEnabled, Enabled) VALUES (@p, @v, 1, 1, 1)", "@p", product, "@v", vendor);
			int action = _program.Sql("INSERT INTO Action (SiteId, ActionType, Name) VALUES (@s, @t, 'Ebook lead a11')", "@s", _siteId, "@t", (int)ActionType.LeadForm);
			int ebook = Article("Guide ebook a11", type);
			Section(ebook, null, null, 1, null, ResourceType.LeadForm, "ContentIds", product.ToString(), "LeadTypeId", action.ToString(), "DownloadContentUrl", "http://files.example/guide-a11.pdf");
			int plain = Article("Plain ebook a11", type);

			Assert.DoesNotContain("chk_pro_", Body("/a11-ebooks"));
			Browser browser = SignInTests.Register(_program, Host, _registrationForm, "/login-register?urfd=1", "dan@a11.example", "Secret-11", "Dan");
			string page = browser.Body("/a11-ebooks");
			Assert.Contains("Pick ebooks a11", page);
			Assert.Contains("chk_pro_" + ebook, page);
			Assert.DoesNotContain("chk_pro_" + plain, page);
			string target = Regex.Match(page, "__doPostBack\\(&#39;([^&]*btnRequestInfo)&#39;").Groups[1].Value;
			string answer = Browser.Read(browser.PostBack("/a11-ebooks", page, null, "__EVENTTARGET=" + target, "chk_pro_" + ebook + "=on"));

			Assert.Contains("Thanks a11", answer);
			Assert.Contains("href=\"http://files.example/guide-a11.pdf\" target=\"_blank\"> Guide ebook a11 </a>", answer);
			Assert.Equal(1L, _program.Scalar("SELECT COUNT(*) FROM Lead WHERE SiteId = @s AND UserId > 0 AND ContentType = @ct AND ContentId = @p AND VendorId = @v AND LeadTypeId = @a",
				"@s", _siteId, "@ct", (int)ContentType.Product, "@p", product, "@v", vendor, "@a", action));
		}

		[Fact]
		public void EbookLeadPickerInThePopupSavesALeadForEachProductOfTheEbooksForm()
		{
			int thanks = _program.AddPage(_siteId, "LeadFormThankYou", "/a11-popup-thanks");
			int container = _program.AddModule(thanks, "~/Containers/PrimaryContainer/PrimaryContainer.ascx", "ContentPane", null, "PrimaryContainer");
			_program.AddModule(thanks, "Article/RelatedArticle", "ContentPane", container, "RelatedArticle", false, "RelatedArticleThumbnailSize", "0");
			int vendor = _program.Sql("INSERT INTO Vendor (SiteId, Name) VALUES (@s, 'Popup publisher a11')", "@s", _siteId);
			int action = _program.Sql("INSERT INTO Action (SiteId, ActionType, Name) VALUES (@s, @t, 'Popup ebook lead a11')", "@s", _siteId, "@t", (int)ActionType.LeadForm);
			var products = new[] { "Popup kit a11", "Popup reagent a11" }.Select(name =>
			{
				int id = _program.Sql("INSERT INTO Product (SiteId, Name, Enabled) VALUES (@s, @n, 1)", "@s", _siteId, "@n", name);
				_program.Sql("INSERT INTO ProductVendor (ProductId, VendorId, IsManufacturer, LeadEnabled, Enabled) VALUES (@p, @v, 1, 1, 1)", "@p", id, "@v", vendor);
				return id;
			}).ToArray();
			int ebook = Article("Popup guide a11");
			Section(ebook, null, null, 1, null, ResourceType.LeadForm, "ContentIds", string.Join(",", products), "LeadTypeId", action.ToString(), "DownloadContentUrl", "http://files.example/popup-a11.pdf");

			var response = _program.Post("/WebServices/LeadPopup.asmx/SaveRelatedArticles?ltid=" + action,
				new StringContent("{\"idList\":[" + ebook + "]}", Encoding.UTF8, "application/json"), Host);
			Assert.Contains("href=\"http://files.example/popup-a11.pdf\" target=\"_blank\"> Popup guide a11 </a>", (string)JObject.Parse(Browser.Read(response))["d"]);
			foreach (int product in products)
				Assert.Equal(1L, _program.Scalar("SELECT COUNT(*) FROM Lead WHERE SiteId = @s AND ContentType = @ct AND ContentId = @p AND VendorId = @v AND LeadTypeId = @a",
					"@s", _siteId, "@ct", (int)ContentType.Product, "@p", product, "@v", vendor, "@a", action));
		}

		[Fact]
		public void ArticleDetailAnswersNotFoundForADisabledArticle()
		{
			AddModulePage("/a11-withdrawn", "Article/ArticleDetail", "IsPrimaryArticleDetailModule", "True");
			var response = _program.Get("/a11-withdrawn?aid=" + Article("Withdrawn a11", enabled: false), Host);
			Assert.Equal("/page-not-found", response.Headers.Location?.OriginalString);
		}

		[Fact]
		public void ArticleDetailShowsThePagesSectionsWithTheirPartsAndASecondaryInstanceItsChosenSection()
		{
			int type = _program.Sql("INSERT INTO ArticleType (ArticleTypeName) VALUES ('Feature a11')");
			foreach (var parameter in new[] { ParameterType.RateArticle, ParameterType.EnableToolsOnArticleDetails, ParameterType.AddCommentToArticle, ParameterType.IsCommentAddedInline })
				_program.Sql("INSERT INTO ArticleTypeParameter (ArticleTypeId, ParameterType, Value) VALUES (@t, @p, 'True')", "@t", type, "@p", (int)parameter);
			int primary = AddModulePage("/a11-detail", "Article/ArticleDetail", "IsPrimaryArticleDetailModule", "True");
			int page = Convert.ToInt32(_program.Scalar("SELECT PageId FROM ModuleInstance WHERE Id = @m", "@m", primary));
			int side = _program.Sql("INSERT INTO ModuleInstance (PageId, ModuleDefinitionId, Pane) SELECT PageId, ModuleDefinitionId, 'RightPane' FROM ModuleInstance WHERE Id = @m", "@m", primary);
			_program.Sql("INSERT INTO ModuleInstanceSetting (ModuleInstanceId, Name, Value) VALUES (@m, 'IsPrimaryArticleDetailModule', 'False'), (@m, 'ArticleDetailAssociatedSections', '9')", "@m", side);
			int article = _program.Sql("INSERT INTO Article (SiteId, TypeId, Title, SubTitle, Summary, DatePublished) VALUES (@s, @t, 'Detail a11', 'Sub a11', 'About a11', '2026-05-04')", "@s", _siteId, "@t", type);
			int author = _program.Sql("INSERT INTO Author (SiteId, FirstName, LastName) VALUES (@s, 'Ann', 'Writer')", "@s", _siteId);
			_program.Sql("INSERT INTO ArticleAuthor (ArticleId, AuthorId) VALUES (@a, @au)", "@a", article, "@au", author);
			int product = _program.Sql("INSERT INTO Product (SiteId, Name, Enabled) VALUES (@s, 'Featured kit a11', 1)", "@s", _siteId);
			Link(article, ContentType.Product, product);
			FixedUrl(ContentType.Product, product, "/featured-kit-a11");
			int file = _program.Sql("INSERT INTO File (SiteId, FileName) VALUES (@s, 'a11sheet.pdf')", "@s", _siteId);
			Link(product, ContentType.Media, file, ContentType.Product);
			_program.Sql("INSERT INTO ContentToContentSetting (ContentToContentId, SettingName, SettingValue) VALUES (@l, 'IsRequiredToSubmitLeadToDownload', 'False')",
				"@l", Link(product, ContentType.RevenueLine, 1, ContentType.Product));
			int intro = Section(article, "Intro a11", 7, 1, "<p>Intro text a11</p>");
			Section(article, null, null, 1, null, ResourceType.ArticleTools, "IsShowPrint", "True");
			Section(article, "Kits a11", null, 1, null, ResourceType.RelatedProducts);
			Section(article, "Sheets a11", null, 1, null, ResourceType.LeadForm, "ContentIds", product.ToString());
			Section(article, "Gallery a11", null, 1, null, ResourceType.MultimediaGallery, "ProductId", product.ToString(), "CustomCss", "galleryA11");
			Section(article, "Picks a11", null, 1, null, ResourceType.MultimediaGallery, "MultimediaGalleryType", ((int)MultimediaGalleryViewType.Gallery).ToString(), "CustomCss", "picksA11");
			int category = _program.Sql("INSERT INTO Category (SiteId, Name) VALUES (@s, 'Detail kits a11')", "@s", _siteId);
			_program.Sql("INSERT INTO ProductCategoryLink (ProductId, CategoryId) VALUES (@p, @c)", "@p", product, "@c", category);
			Section(article, "Compare a11", null, 1, null, ResourceType.HorizontalMatrix, "ProductIds", product.ToString(), "CategoryId", category.ToString());
			int vendor = _program.Sql("INSERT INTO Vendor (SiteId, Name) VALUES (@s, 'Exhibitor a11')", "@s", _siteId);
			_program.Sql("INSERT INTO ProductVendor (ProductId, VendorId, IsManufacturer, Enabled) VALUES (@p, @v, 1, 1)", "@p", product, "@v", vendor);
			int exhibitor = _program.Sql("INSERT INTO ExhibitionVendor (VendorId, ArticleId, Booth) VALUES (@v, @a, '7')", "@v", vendor, "@a", article);
			_program.Sql("INSERT INTO ExhibitionVendorSpecial (ExhibitionVendorId, Title, Description) VALUES (@x, 'Deal a11', 'Half off a11')", "@x", exhibitor);
			Section(article, "Specials a11", null, 1, null, ResourceType.ExhibitionVendorSpecial);
			int leadProduct = _program.Sql("INSERT INTO Product (SiteId, Name, Enabled) VALUES (@s, 'Quoted kit a11', 1)", "@s", _siteId);
			_program.Sql("INSERT INTO ProductVendor (ProductId, VendorId, IsManufacturer, Enabled) VALUES (@p, @v, 1, 1)", "@p", leadProduct, "@v", vendor);
			int leadAction = _program.Sql("INSERT INTO Action (SiteId, ActionType, Name) VALUES (@s, @t, 'Quote a11')", "@s", _siteId, "@t", (int)ActionType.LeadForm);
			Section(article, "Ask a11", null, 1, null, ResourceType.LeadForm, "ContentIds", leadProduct.ToString(), "LeadTypeId", leadAction.ToString());
			Section(article, "Side a11", 9, 1, "<p>Side text a11</p>");
			Section(article, "Page two a11", null, 2, "<p>Second page a11</p>");
			_program.Sql("INSERT INTO ArticleRating (ArticleId, Rating) VALUES (@a, 4), (@a, 4)", "@a", article);
			_program.Sql("INSERT INTO ArticleComment (ArticleId, Nickname, Comment, Enabled, Created) VALUES (@a, 'Eve', 'Nice a11', 1, '2026-05-05T10:00:00')", "@a", article);
			string sheet = ProgramFixture.WebFile("Media/a11/Documents/a11sheet.pdf", "%PDF a11");
			try
			{
				// The article's own fixed URL shows it on the page that the fixed URL names.
				_program.Sql("INSERT INTO FixedUrl (SiteId, Url, ContentType, ContentId, PageId) VALUES (@s, '/detail-a11', @t, @a, @p)", "@s", _siteId, "@t", (int)ContentType.Article, "@a", article, "@p", page);
				string body = Body("/detail-a11");
				Assert.Matches("<title>\\s*Detail a11\\s*</title>", body);
				Assert.Contains("class=\"articleModule subtitle\">Sub a11</span>", body);
				Assert.Contains("<div id=\"section" + intro + "\" class=\"section\"><h2 class=\"sectionTitle\">Intro a11</h2><div class=\"resource\"><p>Intro text a11</p></div></div>", body);
				Assert.Contains("<ul class=\"relatedProducts\"><li><a href=\"/featured-kit-a11\">Featured kit a11</a></li></ul>", body);
				Assert.Contains("<a class=\"pdf_icon\" href=\"/Media/a11/Documents/a11sheet.pdf\" target=\"_blank\">a11sheet.pdf</a>", body);
				Assert.Contains("<div class=\"galleryA11\">", body);
				Assert.Contains("<div class=\"picksA11\">", body);
				Assert.Contains("<td class=\"productColumn\">Featured kit a11</td>", body);
				Assert.Matches("<h2 class=\"sectionTitle\">Ask a11</h2><div class=\"leadForm\">.*?leadForm_hdnLeadIds", body);
				Assert.Matches("<h4>\\s*Deal a11\\s*</h4><p>Half off a11</p>", body);
				Assert.Matches("<li id=\"[^\"]*liPrintButton\" class=\"print\">", body);
				Assert.DoesNotContain("liEmailButton", body);
				Assert.Contains("4^true^/WebServices/AjaxService.asmx/UpdateArticleRating^" + article + "^0^127.0.0.1^0", body);
				Assert.Contains("<span class=\"name\">Eve</span>", body);
				Assert.Contains("txtCmtComment", body);
				Assert.Contains("<meta itemprop=\"author\" content=\"Ann Writer\" />", body);
				Assert.Contains("<meta property=\"og:title\" content=\"Detail a11\" /><meta property=\"og:description\" content=\"About a11\" />", body);
				Assert.Contains("adpi=2", body);
				Assert.DoesNotContain("Second page a11", body);
				string right = body.Substring(body.IndexOf("rightPane"));
				Assert.Contains("Side text a11", right);
				Assert.DoesNotContain("Intro text a11", right);
				Assert.Equal(1, Regex.Matches(body, "Side text a11").Count);
				Assert.Equal(1L, _program.Scalar("SELECT COUNT(*) FROM ContentPageView WHERE ContentTypeId = @t AND ContentId = @a AND PageId = @p", "@t", (int)ContentType.Article, "@a", article, "@p", page));

				string second = Body("/a11-detail?aid=" + article + "&adpi=2");
				Assert.Contains("Second page a11", second);
				Assert.DoesNotContain("Intro text a11", second);
			}
			finally
			{
				ProgramFixture.Remove(sheet);
			}
		}

		[Fact]
		public void ProductPageListsTheArticlesAboutTheProduct()
		{
			AddModulePage("/a11-product", "ProductDetail/ProductDetail");
			_program.AddPage(_siteId, "LeadForm", "/a11-lead", "Lead");
			_program.Sql("INSERT INTO Action (SiteId, ActionType, Name) VALUES (@s, @t, 'PrimaryLeadForm')", "@s", _siteId, "@t", (int)ActionType.LeadForm);
			int vendor = _program.Sql("INSERT INTO Vendor (SiteId, Name) VALUES (@s, 'Maker pd a11')", "@s", _siteId);
			int category = _program.Sql("INSERT INTO Category (SiteId, Name) VALUES (@s, 'Stains a11')", "@s", _siteId);
			int product = _program.Sql("INSERT INTO Product (SiteId, Name, Enabled) VALUES (@s, 'Stain a11', 1)", "@s", _siteId);
			_program.Sql("INSERT INTO ProductVendor (ProductId, VendorId, IsManufacturer, Enabled) VALUES (@p, @v, 1, 1)", "@p", product, "@v", vendor);
			_program.Sql("INSERT INTO ProductCategoryLink (ProductId, CategoryId) VALUES (@p, @c)", "@p", product, "@c", category);
			int about = Article("Staining tips a11");
			FixedUrl(ContentType.Article, about, "/staining-tips-a11");
			Link(about, ContentType.Product, product, ContentType.ArticleDetail);
			Link(Article("Hidden tips a11", enabled: false), ContentType.Product, product, ContentType.ArticleDetail);

			string body = Body("/a11-product?pid=" + product + "&catid=" + category);
			Assert.Matches("<ul class=\"articles\"><li class=\"articleElement\"><a class=\"articleLink\" href=\"/staining-tips-a11\\?[^\"]*\">Staining tips a11</a></li></ul>", body);
			Assert.DoesNotContain("Hidden tips a11", body);
		}

		[Fact]
		public void CitationsListsTheProductsRecentCitationsOnePageAtATime()
		{
			int module = AddModulePage("/a11-citations", "Citations/Citations", "CitationsPageSize", "1", "CitationsSortBy", "PublishedDate", "CitationsSortOrder", "desc");
			int product = _program.Sql("INSERT INTO Product (SiteId, Name) VALUES (@s, 'a11 antibody')", "@s", _siteId);
			foreach (var row in new[] { new[] { "Older a11", "-3" }, new[] { "Newer a11", "-1" }, new[] { "Ancient a11", "-30" } })
				_program.Sql("INSERT INTO Citation (ProductId, Title, JournalName, PublishedDate, PubmedUrl) VALUES (@p, @t, 'J a11', @d, 'http://pubmed.example/1')",
					"@p", product, "@t", row[0], "@d", DateTime.Today.AddMonths(int.Parse(row[1])).ToString("yyyy-MM-dd"));

			string body = Body("/a11-citations?pid=" + product);
			Assert.Contains("(1)<span class=\"title\"><a href=\"http://pubmed.example/1\" target=\"_blank\">Newer a11</a>", body);
			Assert.DoesNotContain("Older a11", body);
			Assert.Contains("(2)<span class=\"title\"><a href=\"http://pubmed.example/1\" target=\"_blank\">Older a11</a>", Body("/a11-citations?pid=" + product + "&clpi_" + module + "=2"));
			Assert.DoesNotContain("csl-entry", Body("/a11-citations?pid=" + (product + 1000)));

			int page = Convert.ToInt32(_program.Scalar("SELECT PageId FROM ModuleInstance WHERE Id = @m", "@m", module));
			int tabs = _program.Sql("INSERT INTO ModuleDefinition (Name, Path) VALUES ('TabContainer', '~/Containers/TabContainer/TabContainer.ascx')");
			int container = _program.Sql("INSERT INTO ModuleInstance (PageId, ModuleDefinitionId, Pane, Title, CustomCssClass) VALUES (@p, @d, 'ContentPane', 'Tabs', 'productDetailTabContainer')", "@p", page, "@d", tabs);
			_program.Sql("UPDATE ModuleInstance SET ParentId = @c, Pane = NULL WHERE Id = @m", "@c", container, "@m", module);
			Assert.Matches("<input type=\"hidden\" id=\"hiddenCitationsTabId\" value=\"" + container + "\" />", Body("/a11-citations?pid=" + product));
		}

		[Fact]
		public void TagSearchListsTheCategoriesAndProductsCarryingTheTagName()
		{
			AddModulePage("/a11-tags", "TagSearch/TagSearchResult");
			int category = _program.Sql("INSERT INTO Category (SiteId, Name) VALUES (@s, 'Cells a11')", "@s", _siteId);
			int product = _program.Sql("INSERT INTO Product (SiteId, Name) VALUES (@s, 'Kit a11')", "@s", _siteId);
			FixedUrl(ContentType.Category, category, "/cells-a11");
			FixedUrl(ContentType.Product, product, "/kit-a11");
			int tag = _program.Sql("INSERT INTO Tag (TagName) VALUES ('a11tag')");
			int twin = _program.Sql("INSERT INTO Tag (TagName) VALUES ('a11tag')");
			_program.Sql("INSERT INTO ContentTag (TagId, ContentType, ContentId) VALUES (@t, @ct, @c)", "@t", tag, "@ct", (int)ContentType.Category, "@c", category);
			_program.Sql("INSERT INTO ContentTag (TagId, ContentType, ContentId) VALUES (@t, @ct, @c)", "@t", twin, "@ct", (int)ContentType.Product, "@c", product);

			string body = Body("/a11-tags?tid=" + tag);
			Assert.Contains("<ul><li><a href=/cells-a11>Cells a11</a></li></ul>", body);
			Assert.Contains("<ul><li><a href=/kit-a11>Kit a11</a></li></ul>", body);
		}

		[Fact]
		public void AdvertisementFramesAnAdOfItsTypeAtTheTypesSize()
		{
			int type = _program.Sql("INSERT INTO AdvertisementType (Name, Width, Height) VALUES ('box', 300, 250)");
			int url = _program.Sql("INSERT INTO Url (UrlText) VALUES ('http://ads.example/a11')");
			_program.Sql("INSERT INTO Advertisement (AdvertisementTypeId, UrlId) VALUES (@t, @u)", "@t", type, "@u", url);
			AddModulePage("/a11-ad", "Advertisement/Advertisement", "AdvertisementType", type.ToString());

			Assert.Matches("<iframe id=\"[^\"]*ifrmAds\" frameborder=\"0\" scrolling=\"no\" width=\"300px\" height=\"250px\" src=\"http://ads.example/a11\">", Body("/a11-ad"));
		}

		[Fact]
		public void AuthorProfileShowsTheAuthorsChosenPartsAndAMissingOneIsNotFound()
		{
			AddModulePage("/a11-author", "Article/AuthorProfile", "AuthorProfileAuthorDisplaySettings", "AuthorImage,AuthorDegree,AuthorPosition,AuthorDescription,AuthorType",
				"AuthorProfileDescriptionMaxWords", "2");
			int author = _program.Sql("INSERT INTO Author (SiteId, FirstName, LastName, Degree, Position, ProfileHtml, AuthorType) VALUES (@s, 'Ada', 'A11', 'PhD', 'Chief', 'one two three four', 2)", "@s", _siteId);

			string body = Body("/a11-author?auid=" + author);
			Assert.Matches("<title>\\s*Ada A11\\s*</title>", body);
			Assert.Contains("<h1 class=\"author-name\">Ada A11</h1><h1 class=\"author-authorDegree\">PhD</h1></div><div class=\"author-position\">Chief</div>"
				+ "<div class=\"author-profile\"><div class=\"author-description\">one two</div><div class=\"author-description-more\">three four</div>", body);
			Assert.Contains("<div class=\"author-authorType\">Critic</div>", body);
			Assert.Equal("/page-not-found", _program.Get("/a11-author?auid=" + (author + 1000), Host).Headers.Location.OriginalString);
		}

		[Fact]
		public void ReviewConfirmationVerifiesTheAuthorOnlyWithTheHashOfTheirEmail()
		{
			AddModulePage("/a11-review", "Article/ArticleReviewConfirmation");
			int author = _program.Sql("INSERT INTO Author (SiteId, FirstName, LastName, Email) VALUES (@s, 'Rev', 'A11', 'rev@a11.example')", "@s", _siteId);
			int link = _program.Sql("INSERT INTO ArticleAuthor (ArticleId, AuthorId) VALUES (1, @a)", "@a", author);
			string hash;
			using (var sha1 = System.Security.Cryptography.SHA1.Create())
				hash = BitConverter.ToString(sha1.ComputeHash(System.Text.Encoding.UTF8.GetBytes("rev@a11.example"))).Replace("-", "").ToLowerInvariant();

			Assert.Contains("Invalid verification detail.", Body("/a11-review?auid=" + link + "&aeh=" + hash.Substring(1)));
			Assert.Equal(0L, _program.Scalar("SELECT Verified FROM ArticleAuthor WHERE Id = @l", "@l", link));
			Assert.Contains("Hi Rev A11,<br/>Thank you for the review!", Body("/a11-review?auid=" + link + "&aeh=" + hash));
			Assert.Equal(1L, _program.Scalar("SELECT Verified FROM ArticleAuthor WHERE Id = @l", "@l", link));
		}

		[Fact]
		public void VideoPlayListAndDisqusWriteTheirPlayerListAndThread()
		{
			int playlist = AddModulePage("/a11-videos", "Article/VideoPlayList", "VideoPLayListVideoList", "[{\"Id\":\"v1\",\"Name\":\"First a11\",\"Image\":\"v1.jpg\"}]",
				"VideoPLayListPlayerId", "pl1", "VideoPLayListEnableAutoPlay", "True", "VideoPLayListAutoPlayTimeout", "5", "VideoPLayListAutoPlayText", "Next");
			string body = Body("/a11-videos");
			Assert.Contains("id=\"videoPlayer_" + playlist + "\"", body);
			Assert.Contains("<li class=\"video-playlist-list-item\" data-brightcove-id=\"v1\">", body);
			Assert.Contains("src=\"/Media/" + _siteId + "/Sources/v1.jpg\"", body);
			Assert.Contains("<h3 class=\"video-playlist-list-item-description\">First a11</h3>", body);
			Assert.Contains("new VP.VideoPlayList(\"" + playlist + "\",true,5,\"Next\");vp_videoPlayList.Initialize();", body);

			AddModulePage("/a11-disqus", "Article/DisqusComment", "ArticleDisqusCommentName", "a11short");
			Assert.Contains("<div id=\"disqus_thread\"></div><input type=\"hidden\" id=\"disqusShortName\" value=\"a11short\" />", Body("/a11-disqus"));
		}

		[Fact]
		public void CategoryBrowserLinksThePickedCategoriesAndMarksTheCurrentOne()
		{
			int cells = _program.Sql("INSERT INTO Category (SiteId, Name) VALUES (@s, 'Cells')", "@s", _siteId);
			int kits = _program.Sql("INSERT INTO Category (SiteId, Name) VALUES (@s, 'Kits')", "@s", _siteId);
			AddModulePage("/a11-browse", "Article/CategoryBrowser", "CategoryBrowserSelectedCategories",
				"<ArrayOfSelectedCategorySettings><SelectedCategorySettings><CategoryId>" + kits + "</CategoryId><DisplayName>Kits a11</DisplayName></SelectedCategorySettings>"
				+ "<SelectedCategorySettings><CategoryId>" + cells + "</CategoryId><DisplayName>Cells a11</DisplayName></SelectedCategorySettings></ArrayOfSelectedCategorySettings>");

			Assert.Contains("<ul><li class=\"categoryLink\"><a title=\"Kits a11\" href=\"/a11-browse?catid=" + kits + "\">Kits a11</a></li>"
				+ "<li class=\"categoryLink active\"><a title=\"Cells a11\" href=\"/a11-browse?catid=" + cells + "\">Cells a11</a></li></ul>", Body("/a11-browse?catid=" + cells));
		}
	}
}
