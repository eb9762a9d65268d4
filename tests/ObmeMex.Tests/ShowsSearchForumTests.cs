/*
 * Seeds a second site, shows.local, and exercises its exhibition, site search, category directory,
 * search panel, forum and feedback modules over HTTP. The constructor creates the home, not-found,
 * login and forum pages only when NewSite reports it created the site, and keeps the registration
 * form ids in a static field so later instances, which skip that block, can still register users.
 * Each test adds its own pages and rows, maps content ids to URLs with FixedUrl so link targets in
 * the markup are predictable, then checks the markup with Match. Posting tests sign in and post
 * forms through the Browser and SignInTests helpers.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using VerticalPlatform.Core.Data.Entities;
using Xunit;
using static ObmeMex.Tests.ProgramFixture;

namespace ObmeMex.Tests
{
	/// <summary>Site search, category directory, exhibitions, feedback and forum modules.</summary>
	[Collection("program")]
	public class ShowsSearchForumTests
	{
		private const string Host = "shows.local";
		private readonly ProgramFixture _program;
		private readonly int _siteId;
		/// <summary>
		/// Static because xUnit builds a new instance per test and only the instance that creates
		/// the site fills it; every later SignIn reads it.
		/// </summary>
		private static int[] _registrationForm;

		public ShowsSearchForumTests(ProgramFixture program)
		{
			_program = program;
			// The block runs once per database, since NewSite returns true only on the call that
			// inserted the site.
			if (_program.NewSite(Host, "gala", out _siteId))
			{
				// AddPage is evaluated as an argument, so the home page exists before its id is
				// written to the site.
				_program.Sql("UPDATE Site SET HomepageId = @p WHERE Id = @s", "@p", _program.AddPage(_siteId, "Home", "/", "Home Gala", sorted: true), "@s", _siteId);
				_program.AddPage(_siteId, "PageNotFoundError", "/not-found-gala", "Not found", sorted: true);
				// The login page carries the LoginRegister module; SignIn registers through its
				// URL.
				_program.AddModule(_program.AddPage(_siteId, "LoginRegister", "/login-gala", "Sign in", sorted: true), "Login/LoginRegister", "ContentPane", null, "LoginRegister", sorted: true);
				_registrationForm = SignInTests.RegistrationForm(_program, _siteId);
				// Each forum page holds one matching forum module; the forum tests request these
				// URLs and expect links between them.
				_program.AddModule(_program.AddPage(_siteId, "ForumTopic", "/forum-gala", "Forum", sorted: true), "Forum/ForumTopic", "ContentPane", null, "ForumTopic", sorted: true);
				_program.AddModule(_program.AddPage(_siteId, "ForumThread", "/threads-gala", "Threads", sorted: true), "Forum/ForumThread", "ContentPane", null, "ForumThread", sorted: true);
				_program.AddModule(_program.AddPage(_siteId, "ForumMostRecentPosts", "/recent-gala", "Recent", sorted: true), "Forum/ForumRecentThreadList", "ContentPane", null, "ForumRecentThreadList", sorted: true);
				_program.AddModule(_program.AddPage(_siteId, "ForumPosts", "/posts-gala", "Posts", sorted: true), "Forum/ForumThreadPostList", "ContentPane", null, "ForumThreadPostList", sorted: true);
				_program.AddModule(_program.AddPage(_siteId, "ForumThreadPostDetail", "/post-gala", "Post", sorted: true), "Forum/ForumThreadPostDetail", "ContentPane", null, "ForumThreadPostDetail", sorted: true);
				_program.AddModule(_program.AddPage(_siteId, "ForumUserProfile", "/member-gala", "Member", sorted: true), "Forum/ForumUserProfile", "ContentPane", null, "ForumUserProfile", sorted: true);
				_program.AddModule(_program.AddPage(_siteId, "ForumThreadPost", "/newpost-gala", "New post", sorted: true), "Forum/ForumThreadPost", "ContentPane", null, "ForumThreadPost", sorted: true);
			}
		}

		/// <summary>Registers a user through the site's sign-in page; the browser is signed in.</summary>
		private Browser SignIn(string email, string firstName)
		{
			// Registers with urfd=1 on the login URL, a fixed password and the given email and
			// first name; the returned Browser is used for later requests and postbacks.
			return SignInTests.Register(_program, Host, _registrationForm, "/login-gala?urfd=1", email, "Secret-Gala", firstName);
		}

		/// <summary>The page as the reCAPTCHA widget leaves it once answered: its form carries the answer token.</summary>
		private static string Answered(string page)
		{
			// Replace changes every closing form tag, so each form on the page gets the hidden
			// token field.
			return page.Replace("</form>", "<input type=\"hidden\" name=\"g-recaptcha-response\" value=\"token-gala\" /></form>");
		}

		private void FixedUrl(ContentType type, int id, string url)
		{
			// Maps a content type and id to a URL for this site; the modules render these as link
			// targets, which is how the tests predict hrefs such as /a/guide.
			_program.Sql("INSERT INTO FixedUrl (SiteId, Url, ContentType, ContentId) VALUES (@s, @u, @t, @i)", "@s", _siteId, "@u", url, "@t", (int)type, "@i", id);
		}

		/// <summary>Asserts that the body matches the pattern, showing the whole body when it does not.</summary>
		private static void Match(string pattern, string body)
		{
			// Uses Regex.IsMatch with the pattern and whole body as the failure message, so a
			// failure prints the rendered page.
			Assert.True(Regex.IsMatch(body, pattern), pattern + "\n" + body);
		}

		private string Body(string path)
		{
			return _program.Body(path, Host);
		}

		[Fact]
		public void ExhibitionsListHeaderCategoriesExhibitorsAndSpecials()
		{
			// The list page holds the exhibition list and the specials link; the show page holds
			// header, categories and exhibitors for the exid in the query.
			int listPage = _program.AddPage(_siteId, "Exhibitions", "/shows-gala", "Shows", sorted: true);
			_program.AddModule(listPage, "Exhibition/ExhibitionList", "ContentPane", null, "ExhibitionList", sorted: true);
			_program.AddModule(listPage, "Exhibition/ExhibitionMyShowSpecials", "ContentPane", null, "ExhibitionMyShowSpecials", sorted: true);
			int showPage = _program.AddPage(_siteId, "Exhibition", "/show-gala", "Show", sorted: true);
			_program.AddModule(showPage, "Exhibition/ExhibitionHeader", "ContentPane", null, "ExhibitionHeader", sorted: true);
			_program.AddModule(showPage, "Exhibition/ExhibitionCategoryList", "ContentPane", null, "ExhibitionCategoryList", sorted: true);
			_program.AddModule(showPage, "Exhibition/ExhibitionVendorList", "ContentPane", null, "ExhibitionVendorList", sorted: true);
			// Enabled is left to its default here; the second show sets Enabled to 0 and must not
			// be listed.
			int show = _program.Sql("INSERT INTO Exhibition (SiteId, Name, Title, LogoName, StartDate, EndDate) VALUES (@s, 'Expo Gala', 'in Boston', 'expo.png', '2026-05-04', '2026-05-06')", "@s", _siteId);
			_program.Sql("INSERT INTO Exhibition (SiteId, Name, StartDate, EndDate, Enabled) VALUES (@s, 'Hidden Gala', '2026-01-01', '2026-01-01', 0)", "@s", _siteId);
			// Two enabled categories and one disabled; only the enabled ones appear in the show's
			// tab list.
			int reagents = _program.Sql("INSERT INTO ExhibitionCategory (ExhibitionId, Name) VALUES (@e, 'Reagents')", "@e", show);
			_program.Sql("INSERT INTO ExhibitionCategory (ExhibitionId, Name) VALUES (@e, 'Instruments')", "@e", show);
			_program.Sql("INSERT INTO ExhibitionCategory (ExhibitionId, Name, Enabled) VALUES (@e, 'Closed', 0)", "@e", show);
			int vendor = _program.Sql("INSERT INTO Vendor (SiteId, Name) VALUES (@s, 'Acme Gala')", "@s", _siteId);
			// The exhibitor joins the vendor to the Reagents category with booth 12, shown after
			// the vendor name.
			int exhibitor = _program.Sql("INSERT INTO ExhibitionVendor (VendorId, ExhibitionCategoryId, Booth, LogoName) VALUES (@v, @c, '12', 'acme.png')", "@v", vendor, "@c", reagents);
			// One enabled special and one disabled; the cookie check below expects only the
			// enabled one to count.
			int special = _program.Sql("INSERT INTO ExhibitionVendorSpecial (ExhibitionVendorId, Title, Description) VALUES (@x, '2 for 1', 'All kits')", "@x", exhibitor);
			int off = _program.Sql("INSERT INTO ExhibitionVendorSpecial (ExhibitionVendorId, Title, Enabled) VALUES (@x, 'Old', 0)", "@x", exhibitor);
			// Fixed URLs for the show, the Reagents category and the exhibitor; Instruments gets
			// none, so its tab link has an empty href.
			FixedUrl(ContentType.Exhibition, show, "/show-gala?exid=" + show);
			FixedUrl(ContentType.ExhibitionCategory, reagents, "/show-gala?exid=" + show + "&excatid=" + reagents);
			FixedUrl(ContentType.ExhibitionVendor, exhibitor, "/show-gala?exid=" + show + "&exvid=" + exhibitor);

			string body = Body("/shows-gala");
			Assert.Contains("<li><a title=\"in Boston\" href=\"/show-gala?exid=" + show + "\">Expo Gala</a></li>", body);
			Assert.DoesNotContain("Hidden Gala", body);
			// With no mySpecials cookie the link carries the disabled class and no count.
			Match("<a[^>]*class=\"mySpecials disabled\"[^>]*>My Show Specials</a>", body);

			body = Body("/show-gala?exid=" + show + "&excatid=" + reagents);
			// Both days share a month and year, so the range prints them once, followed by the
			// show's Title.
			Assert.Contains("<h2>Expo Gala</h2>\n    <p>May 4 - 6, 2026 in Boston</p>", body);
			// The page title joins the show and category names with a hyphen.
			Match("<title>\\s*Expo Gala-Reagents\\s*</title>", body);
			// Tabs start with an Overview link back to the show; Instruments comes before Reagents
			// though inserted later, and the requested category is marked active.
			Match("<li><a title=\"Overview\" href=\"/show-gala\\?exid=" + show + "\">Overview</a></li><li><a title=\"Instruments\" href>Instruments</a></li><li class=\"active\"><a title=\"Reagents\"", body);
			Assert.DoesNotContain("Closed", body);
			// Exhibitor links add aexcatid naming the category they were reached from; the
			// ampersands are HTML-encoded in the attribute.
			Assert.Contains("href=\"/show-gala?exid=" + show + "&amp;exvid=" + exhibitor + "&amp;aexcatid=" + reagents + "\"", body);
			Assert.Contains("<strong>Acme Gala</strong> Booth #12", body);

			var request = new HttpRequestMessage(HttpMethod.Get, _program.BaseUrl + "/shows-gala");
			// Three ids split by |: the enabled special, the disabled one, and one with no row at
			// all.
			request.Headers.Add("Cookie", "mySpecials=" + special + "|" + off + "|999");
			HttpResponseMessage response = _program.Send(request, Host);
			// Only the enabled special counts, so the link shows (1) and drops the disabled class.
			Match("<a[^>]*class=\"mySpecials\"[^>]*>My Show Specials \\(1\\)</a>", response.Content.ReadAsStringAsync().Result);
			// The response rewrites the cookie to the one surviving id; a trailing ; is added
			// after joining so the match must end right after that id.
			Assert.Contains("mySpecials=" + special + ";", string.Join(";", response.Headers.GetValues("Set-Cookie")) + ";");

			// A cookie left with a trailing separator counts its special; a category page opened without its show is not found.
			request = new HttpRequestMessage(HttpMethod.Get, _program.BaseUrl + "/shows-gala");
			request.Headers.Add("Cookie", "mySpecials=" + special + "|");
			response = _program.Send(request, Host);
			Match("<a[^>]*class=\"mySpecials\"[^>]*>My Show Specials \\(1\\)</a>", response.Content.ReadAsStringAsync().Result);
			// The ?. turns a missing Location into a failed equality rather than a null reference.
			Assert.Equal("/not-found-gala", _program.Get("/show-gala?excatid=" + reagents, Host).Headers.Location?.OriginalString);
		}

		[Fact]
		public void SiteSearchShowsIndexAndSqlResultsWithHeaderNotifierAndSpecialisedLinks()
		{
			// One page holds breadcrumb, search header, two Elastic result modules, a SQL search
			// result and the vendor notifier, all reading the same search term.
			int page = _program.AddPage(_siteId, "SearchResults", "/search-gala", "Search", sorted: true);
			_program.AddModule(page, "Header/Breadcrumb", "ContentPane", null, "Breadcrumb", sorted: true);
			// The header counts results per module and shows the configured message when no term
			// is given.
			_program.AddModule(page, "ContentSearch/SearchHeader", "ContentPane", null, "SearchHeader", sorted: true, "SearchHeaderDisplayCount", "True", "EnableNoSearchPerformedMessage", "True", "NoSearchPerformedMessage", "Type a search term");
			// Showing one result puts the first article in a visible list and the rest in a hidden
			// list behind More...; the returned instance id forms the header anchor, as in
			// 5-Articles for id 5.
			int articles = _program.AddModule(page, "ContentSearch/ElasticSearchResult", "ContentPane", null, "ElasticSearchResult", sorted: true, "ElasticSearchResultContentType", "6", "ElasticSearchNumberOfResults", "1", "ElasticSearchTotalResults", "5", "SearchHeaderLinkText", "Articles");
			_program.AddModule(page, "ContentSearch/ElasticSearchResult", "ContentPane", null, "ElasticSearchResult", sorted: true, "ElasticSearchResultContentType", "3", "ShowDefaultElasticSearchResultTitle", "True");
			// Its instance id appears in the header's #<id>-Product anchor checked below.
			int products = _program.AddModule(page, "ContentSearch/SearchResult", "ContentPane", null, "SearchResult", sorted: true, "SearchResultContentType", "4");
			_program.AddModule(page, "ContentSearch/VendorSearchNotifier", "ContentPane", null, "VendorSearchNotifier", sorted: true);
			int type = _program.Sql("INSERT INTO ArticleType (SiteId, ArticleTypeName) VALUES (@s, 'Guide')", "@s", _siteId);
			// Two enabled articles and one disabled draft; only the enabled two are counted and
			// shown.
			int guide = _program.Sql("INSERT INTO Article (SiteId, TypeId, Title, Summary, DatePublished) VALUES (@s, @t, 'Kinase guide', 'All about kinase assays', '2026-01-02')", "@s", _siteId, "@t", type);
			int review = _program.Sql("INSERT INTO Article (SiteId, TypeId, Title, DatePublished) VALUES (@s, @t, 'Kinase review', '2026-01-01')", "@s", _siteId, "@t", type);
			_program.Sql("INSERT INTO Article (SiteId, TypeId, Title, Enabled) VALUES (@s, @t, 'Kinase draft', 0)", "@s", _siteId, "@t", type);
			int category = _program.Sql("INSERT INTO Category (SiteId, Name) VALUES (@s, 'Kinase antibodies')", "@s", _siteId);
			// Only Kinase kit contains the term, so Buffer must be absent from the product
			// results.
			_program.Sql("INSERT INTO Product (SiteId, Name) VALUES (@s, 'Kinase kit')", "@s", _siteId);
			_program.Sql("INSERT INTO Product (SiteId, Name) VALUES (@s, 'Buffer')", "@s", _siteId);
			// A vendor whose name contains the term makes the notifier offer a company filter with
			// the vendor id.
			int vendor = _program.Sql("INSERT INTO Vendor (SiteId, Name) VALUES (@s, 'Kinase Corp')", "@s", _siteId);
			FixedUrl(ContentType.Article, guide, "/a/guide");
			FixedUrl(ContentType.Article, review, "/a/review");
			FixedUrl(ContentType.Category, category, "/c/kinase");

			string body = Body("/search-gala?search=kinase");
			Match("<div class=\"breadcrumb\"><ul>\\s*<li><a href=\"/\" title=\"Home Gala\">Home Gala</a></li><li>Search</li>", body);
			// The All tab reports a total of 4 while the Articles tab counts just its two enabled
			// articles.
			Match("<li><a title=\"All \\(4\\)\" href=\"#All\">All \\(4\\)\\s*</a></li><li><a title=\"Articles \\(2\\)\" href=\"#" + articles + "-Articles\">", body);
			Assert.Contains("<a name=\"" + articles + "-Articles\" class=\"searchResultPlaceHolder\"></a>", body);
			// (?s) lets .*? cross lines: the guide sits in the visible list and the review in the
			// hidden list after the More... button.
			Match("(?s)<div class=\"searchResults\"><ul>\\s*<li>[^/]*<a href=\"/a/guide\">Kinase guide</a>.*?</ul><input [^>]*value=\"More...\"[^>]*/><ul style=\"display:none\">\\s*<li>[^/]*<a href=\"/a/review\">Kinase review</a>", body);
			Assert.DoesNotContain("Kinase draft", body);
			// Category results keep the search term in their link query.
			Assert.Contains("<a href=\"/c/kinase?search=kinase\">Kinase antibodies</a>", body);
			// The product has no fixed URL, so its link renders with an empty href.
			Match("Product Search Results for &quot;kinase&quot;\\s*</h2><ul>\\s*<li><a href>Kinase kit</a></li>\\s*</ul>", body);
			Assert.DoesNotContain("Buffer", body);
			Assert.Contains("#" + products + "-Product", body);
			Assert.Contains("Filter search results by the company, Kinase Corp.", body);
			Assert.Contains("id=\"vendor_" + vendor + "\"", body);

			// Without a term the header shows its configured message; with a term that matches
			// nothing the no-results text appears.
			body = Body("/search-gala");
			Assert.Contains("Type a search term", body);
			body = Body("/search-gala?search=nothingmatches");
			Assert.Contains("Your search terms and filters produced no results.", body);

			int links = _program.AddPage(_siteId, "Specialised", "/special-gala", "Specialised", sorted: true);
			// Categories are id:label pairs split by commas; the second id has no category here
			// and only the first pair renders, linking to its fixed URL without the search term.
			_program.AddModule(links, "ContentSearch/SpecializedSearches", "ContentPane", null, "SpecializedSearches", sorted: true, "SpecializedSearchCategories", category + ":Kinase finder,99999:Gone", "SpecializedSearchCategoryModuleDescription", "Find fast");
			body = Body("/special-gala");
			Match("<p>\\s*Find fast\\s*</p><ul class=\"specialized_search\">\\s*<li>\\s*<a href=\"/c/kinase\" title=\"Kinase finder\">Kinase finder</a>\\s*</li>\\s*</ul>", body);
		}

		[Fact]
		public void CategoryDirectoryListsTrunksAndChildrenWithBreadcrumbAndMetadata()
		{
			int page = _program.AddPage(_siteId, "Directory", "/dir-gala", "Directory", sorted: true);
			_program.AddModule(page, "Header/Breadcrumb", "ContentPane", null, "Breadcrumb", sorted: true);
			// DirectoryDigestLength 2 limits each trunk to two children on the home view; children
			// appear in name order, so Secondary, the third of Empty, Primary, Secondary, is cut.
			_program.AddModule(page, "Directory/Directory", "ContentPane", null, "Directory", sorted: true, "DirectoryEnableProductCount", "True", "DirectoryDigestLength", "2", "DirectoryHomeDescription", "All categories");
			// Product counts need this site parameter as well as the module setting above.
			_program.Sql("INSERT INTO SiteParameter (SiteId, ParameterType, ParameterValue) VALUES (@s, @t, 'On')", "@s", _siteId, "@t", (int)ParameterType.DisplayProductCount);
			// Only the trunk has a Type; the three others are plain categories linked under it
			// below.
			int trunk = _program.Sql("INSERT INTO Category (SiteId, Name, Type, Description) VALUES (@s, 'Antibodies Gala', @t, 'All antibodies')", "@s", _siteId, "@t", (int)CategoryType.Trunk);
			int primary = _program.Sql("INSERT INTO Category (SiteId, Name) VALUES (@s, 'Primary Gala')", "@s", _siteId);
			int secondary = _program.Sql("INSERT INTO Category (SiteId, Name) VALUES (@s, 'Secondary Gala')", "@s", _siteId);
			int empty = _program.Sql("INSERT INTO Category (SiteId, Name) VALUES (@s, 'Empty Gala')", "@s", _siteId);
			foreach (int child in new[] { primary, secondary, empty })
				_program.Sql("INSERT INTO CategoryParent (CategoryId, SubcategoryId) VALUES (@t, @c)", "@t", trunk, "@c", child);
			// Primary gets two products and Secondary one, giving counts (2) and (1); Empty gets
			// none, so it shows no count.
			foreach (int child in new[] { primary, primary, secondary })
				_program.Sql("INSERT INTO ProductCategoryLink (ProductId, CategoryId) VALUES (@p, @c)", "@p", _program.Sql("INSERT INTO Product (SiteId, Name) VALUES (@s, 'p')", "@s", _siteId), "@c", child);
			// The trunk links back to this page with catid and Primary has its own URL; Secondary
			// and Empty have none, so their hrefs are empty.
			FixedUrl(ContentType.Category, trunk, "/dir-gala?catid=" + trunk);
			FixedUrl(ContentType.Category, primary, "/primary-gala");
			// Gives the trunk the meta description asserted on its own directory page.
			_program.Sql("INSERT INTO ContentMetadata (ContentType, ContentId, Description, Keywords) VALUES (1, @c, 'Antibody directory gala', 'antibody, gala')", "@c", trunk);

			string body = Body("/dir-gala");
			Match("<div class=\"directoryDescription\">\\s*All categories\\s*</div>", body);
			// Home view: the trunk heading with its first two children, Empty without a count span
			// and Primary with (2).
			Match("<ul class=\"column1\">\\s*<li><a title=\"Antibodies Gala\" href=\"/dir-gala\\?catid=" + trunk + "\"><div class=\"trunkTitle\">\\s*Antibodies Gala\\s*</div></a><ul>\\s*"
				+ "<li><a title=\"Empty Gala\" href>Empty Gala</a></li><li><a title=\"Primary Gala\" href=\"/primary-gala\">Primary Gala&nbsp;<span>\\(2\\)</span></a></li>\\s*</ul></li>\\s*</ul>", body);
			Assert.DoesNotContain("Secondary Gala", body);

			// With catid the page uses the trunk's name as title, its metadata description, and
			// lists its children in columns.
			body = Body("/dir-gala?catid=" + trunk);
			Match("<title>\\s*Antibodies Gala\\s*</title>", body);
			Assert.Contains("<meta name=\"description\" content=\"Antibody directory gala\" />", body);
			// The breadcrumb ends with the trunk name as plain text.
			Match("<li>Antibodies Gala</li>\\s*</ul>", body);
			// One child per column here, each with its count; the empty category is left out of
			// this view.
			Match("<ul class=\"column1\">\\s*<li><a title=\"Primary Gala\" href=\"/primary-gala\"><div class=\"trunkTitle\">\\s*Primary Gala&nbsp;<span>\\(2\\)</span>\\s*</div></a></li>\\s*</ul>\\s*"
				+ "<ul class=\"column2\">\\s*<li><a title=\"Secondary Gala\" href><div class=\"trunkTitle\">\\s*Secondary Gala&nbsp;<span>\\(1\\)</span>", body);
			Assert.DoesNotContain("Empty Gala", body);
		}

		[Fact]
		public void CategoryFilterPanelsOfferTheSearchOptionsAndCarryTheNarrowedMatrixLink()
		{
			int page = _program.AddPage(_siteId, "SearchCategory", "/panel-gala", "Panel", sorted: true);
			// Both panels share the content type setting; only the vertical one turns on the
			// applied-filters block checked at the end.
			_program.AddModule(page, "ContentSearch/SearchCategoryPanel", "ContentPane", null, "SearchCategoryPanel", sorted: true, "SearchPanelContentType", "3", "EnableAppliedFilters", "True");
			_program.AddModule(page, "ContentSearch/HorizontalSearchCategoryPanel", "ContentPane", null, "HorizontalSearchCategoryPanel", sorted: true, "SearchPanelContentType", "3");
			int category = _program.Sql("INSERT INTO Category (SiteId, Name, IsSearchCategory) VALUES (@s, 'Antibodies', 1)", "@s", _siteId);
			// Search groups are inserted without a site id; this group's description becomes the
			// heading's tooltip.
			int host = _program.Sql("INSERT INTO SearchGroup (Name, Description) VALUES ('Host', 'Host species')");
			int rabbit = _program.Sql("INSERT INTO SearchOption (SearchGroupId, Name, SortOrder) VALUES (@g, 'Rabbit', 1)", "@g", host);
			int mouse = _program.Sql("INSERT INTO SearchOption (SearchGroupId, Name, SortOrder) VALUES (@g, 'Mouse', 2)", "@g", host);
			// Goat is disabled and must not appear in either panel.
			_program.Sql("INSERT INTO SearchOption (SearchGroupId, Name, SortOrder, Enabled) VALUES (@g, 'Goat', 3, 0)", "@g", host);
			// DisplayName replaces the group name as the panel heading for this category.
			_program.Sql("INSERT INTO CategorySearchGroup (CategoryId, SearchGroupId, SearchSortOrder, DisplayName) VALUES (@c, @g, 1, 'Host animal')", "@c", category, "@g", host);
			int aspect = _program.Sql("INSERT INTO CategorySearchAspect (CategoryId, AspectName) VALUES (@c, 'Target')", "@c", category);
			FixedUrl(ContentType.Category, category, "/antibodies-gala");

			// soids lists the Rabbit id twice; the hidden field below holds it once, so duplicates
			// collapse.
			string body = Body("/panel-gala?catid=" + category + "&search=kinase&soids=" + rabbit + "," + rabbit + "&mtsoids=" + rabbit + "&said=" + aspect);
			foreach (string panel in new[] { "searchCategoryPanel", "horizontalSearchCategoryPanel" })
			{
				// Each check starts at that panel's opening div; ^[^$]*? anchors the heading
				// search there while letting it span lines, since [^$] matches any character
				// except a dollar sign.
				string part = body.Substring(body.IndexOf("<div class=\"" + panel + "\">"));
				// The heading joins the selected option, the aspect, the search term and the
				// category name.
				Match("^[^$]*?<h3>Rabbit Target kinase Antibodies</h3>", part);
				Match("<input type=\"hidden\" id=\"hdnCategoryUrl\" value=\"/antibodies-gala\" /><input type=\"hidden\" id=\"hdnSearchOptions\" value=\"" + rabbit + "\" />"
					+ "<input type=\"hidden\" id=\"hdnSearchText\" value=\"kinase\" /><input type=\"hidden\" id=\"hdnSearchAspect\" value=\"" + aspect + "\" />", part);
				Match("(?s)<h5 title=\"Host species\">\\s*Host animal\\s*</h5>.*?<ul id=\"gid_" + host + "\" class=\"option-list search-options-list\">.*?id=\"oid_" + rabbit + "\".*?id=\"oid_" + mouse + "\"", part);
				Assert.Contains("<input class=\"searchAspect\" type=\"radio\" name=\"said\" value=\"" + aspect + "\" /><span>Target</span>", part);
			}

			Assert.DoesNotContain("Goat", body);
			// Applied filters use the group's own name, not its display name, and give each
			// selected option a link with its id.
			Match("(?s)Selected Filters.*?<p>\\s*Host: \\s*</p><div class=\"filterGroupOptions\">\\s*<span><a href=\"#\" id=\"filterId_" + rabbit + "\"", body);
		}

		[Fact]
		public void ForumShowsTopicsThreadsRecentAndListedThreadsPostsOnePostAndProfile()
		{
			int list = _program.AddPage(_siteId, "ForumList", "/list-gala", "List", sorted: true);
			int topic = _program.Sql("INSERT INTO ForumTopic (SiteId, Title, Description) VALUES (@s, 'Validation', 'Antibody validation talk')", "@s", _siteId);
			_program.Sql("INSERT INTO ForumTopic (SiteId, Title, Enabled) VALUES (@s, 'Closed topic', 0)", "@s", _siteId);
			// Author 501 has a first name and a nickname; listings show the nickname and the post
			// list links the first name to the profile.
			_program.Sql("INSERT INTO PublicUserProfile (PublicUserId, FirstName, Created) VALUES (501, 'Ann', '2025-03-01')");
			_program.Sql("INSERT INTO PublicUserNickname (PublicUserId, Nickname) VALUES (501, 'annie')");
			// One active thread, one whose Modified value is far in the past, and one disabled
			// thread that must stay hidden.
			int thread = _program.Sql("INSERT INTO ForumThread (TopicId, Title, UserId) VALUES (@t, 'Western blot bands', 501)", "@t", topic);
			int quiet = _program.Sql("INSERT INTO ForumThread (TopicId, Title, UserId, Modified) VALUES (@t, 'Old question', 501, '2020-01-01')", "@t", topic);
			_program.Sql("INSERT INTO ForumThread (TopicId, Title, Enabled) VALUES (@t, 'Hidden thread', 0)", "@t", topic);
			// Dated an hour before now so the recent list includes this thread, while the quiet
			// thread's old post keeps it out.
			int first = _program.Sql("INSERT INTO ForumThreadPost (ForumThreadId, UserId, Subject, Post, Created, Modified) VALUES (@h, 501, 'Western blot bands', 'I see [b]two[/b] bands', datetime('now', '-1 hour'), datetime('now', '-1 hour'))", "@h", thread);
			// A reply with no author whose [q] markup renders as a blockquote.
			_program.Sql("INSERT INTO ForumThreadPost (ForumThreadId, Subject, Post) VALUES (@h, 'Re: Western blot bands', '[q]two bands[/q]Block longer')", "@h", thread);
			_program.Sql("INSERT INTO ForumThreadPost (ForumThreadId, UserId, Subject, Post, Created, Modified) VALUES (@h, 501, 'Old', 'Old post', '2020-01-01', '2020-01-01')", "@h", quiet);
			FixedUrl(ContentType.ForumTopic, topic, "/threads-gala?ftid=" + topic);
			FixedUrl(ContentType.ForumThread, thread, "/posts-gala?fthid=" + thread);
			// Thread list for this topic; the default sort 1|asc puts Old question before Western
			// blot bands.
			int listed = _program.AddModule(list, "Forum/ForumThreadList", "ContentPane", null, "ForumThreadList", sorted: true, "ForumThreadListForumTopics", topic.ToString(), "ForumThreadListDefaultSortingProperty", "1|asc", "ForumThreadListSortingProperties", "1,3", "FourmThreadListDisplaySettings", "1,2,4");

			string body = Body("/forum-gala");
			Match("Most Recent Posts</a><div class=\"discussions\">\\s*<span>Discussions:</span>1", body);
			// The topic counts its two enabled threads; the disabled thread is not counted.
			Match("<a class=\"forumTopicLink\" href=\"/threads-gala\\?ftid=" + topic + "\">Validation</a><div class=\"discussions\">\\s*<span>Discussions:</span>2\\s*</div>", body);
			Assert.DoesNotContain("Closed topic", body);

			body = Body("/threads-gala?ftid=" + topic);
			Assert.Contains("<p class=\"topicDescription\">Antibody validation talk</p>", body);
			// The thread row shows its post count 2 and the author's nickname, and Old question
			// follows it.
			Match("(?s)<a [^>]*href=\"/posts-gala\\?fthid=" + thread + "\">Western blot bands</a>.*?>\\s*2\\s*</div>.*?>\\s*annie\\s*</div>.*?Old question", body);
			Assert.DoesNotContain("Hidden thread", body);

			body = Body("/recent-gala");
			Assert.Contains(">Western blot bands</a>", body);
			Assert.DoesNotContain("Old question", body);
			// Only the thread with a recent post is listed, hence 1 - 1.
			Assert.Contains("Showing 1 - 1 results.", body);

			body = Body("/list-gala");
			Match("(?s)Old question.*?Western blot bands", body);
			// A sort value without its "|asc" part falls back to the default sort.
			body = Body("/list-gala?ftsb_" + listed + "=3");
			Match("(?s)Old question.*?Western blot bands", body);

			body = Body("/posts-gala?fthid=" + thread);
			// The reply comes before the first post; Posts : 2 counts author 501's posts across
			// both threads.
			Match("(?s)<blockquote>two bands</blockquote>Block longer.*?<a [^>]*href=\"/member-gala\\?ui=501\">Ann</a></div>\\s*<div [^>]*>annie</div>\\s*<div [^>]*>Posts : 2</div>.*?I see <b>two</b> bands", body);

			body = Body("/post-gala?fthid=" + thread + "&ftpid=" + first);
			// The detail page renders the single post with its [b] markup turned into HTML.
			Match("<div id=\"[^\"]*divPost\" class=\"post\">I see <b>two</b> bands</div>", body);

			body = Body("/member-gala?ui=501");
			Assert.Contains("Ann", body);
			Assert.Contains("annie", body);
			// The profile lists the user's posts from the quiet thread as well.
			Assert.Contains("Old post", body);
		}

		[Fact]
		public void SignedInUserStartsAThreadAndRepliesWithAQuoteOnlyAfterTheRecaptchaCheckPasses()
		{
			int topic = _program.Sql("INSERT INTO ForumTopic (SiteId, Title) VALUES (@s, 'Posting Gala')", "@s", _siteId);
			Browser browser = SignIn("poster@gala.example", "Poster");
			string url = "/newpost-gala?ftid=" + topic;
			string page = browser.Body(url);
			Assert.Contains("data-sitekey=\"local-site-key\"", page);

			// The reCAPTCHA widget adds its answer to the form as g-recaptcha-response; without it the check fails and nothing is stored.
			Assert.Contains("Please confirm that you are not a robot.", Browser.Read(browser.PostBack(url, page, "btnSaveThreadPost", "txtSubject=Unchecked Gala")));
			// COUNT(*) comes back as a long, so the expected value is 0L.
			Assert.Equal(0L, _program.Scalar("SELECT COUNT(*) FROM ForumThread WHERE TopicId = @t", "@t", topic));

			// Saving a new thread redirects to this page for the new thread with irpl=False, ready
			// for its first post.
			HttpResponseMessage response = browser.PostBack(url, Answered(page), "btnSaveThreadPost", "txtSubject=Blocking buffers Gala");
			Assert.Equal(HttpStatusCode.Found, response.StatusCode);
			int user = Convert.ToInt32(_program.Scalar("SELECT Id FROM PublicUser WHERE Email = 'poster@gala.example'"));
			// Nickname and first name are both Poster, so the quote header below reads Poster
			// either way.
			_program.Sql("INSERT INTO PublicUserNickname (PublicUserId, Nickname) VALUES (@u, 'Poster')", "@u", user);
			int thread = Convert.ToInt32(_program.Scalar("SELECT Id FROM ForumThread WHERE TopicId = @t AND Title = 'Blocking buffers Gala' AND UserId = @u", "@t", topic, "@u", user));
			Assert.Equal("/newpost-gala?fthid=" + thread + "&irpl=False", response.Headers.Location.OriginalString);
			// The fixed URL is where saving the first post redirects.
			FixedUrl(ContentType.ForumThread, thread, "/posts-gala?fthid=" + thread);

			url = response.Headers.Location.OriginalString;
			page = browser.Body(url);
			// chkReceiveEmail subscribes the author, checked as a UserForumThread row with
			// ReceiveEmailAlert 1.
			response = browser.PostBack(url, Answered(page), "btnSave", "txtSubject=Blocking buffers Gala", "txtBody=Milk or BSA?", "chkReceiveEmail=on");
			Assert.Equal("/posts-gala?fthid=" + thread, response.Headers.Location.OriginalString);
			int post = Convert.ToInt32(_program.Scalar("SELECT Id FROM ForumThreadPost WHERE ForumThreadId = @h AND UserId = @u AND Post = 'Milk or BSA?'", "@h", thread, "@u", user));
			Assert.Equal(1L, _program.Scalar("SELECT COUNT(*) FROM UserForumThread WHERE ForumThreadId = @h AND UserId = @u AND ReceiveEmailAlert = 1", "@h", thread, "@u", user));

			// ftpid names the post being answered, so the form comes prefilled with a Re: subject
			// and a quote block.
			url = "/newpost-gala?fthid=" + thread + "&ftpid=" + post + "&irpl=False";
			page = browser.Body(url);
			Assert.Contains("Re: Blocking buffers Gala", page);
			Match("\\[q\\]\\[b\\]Original Message\\[/b\\]\\[br\\]\\[b\\]From:\\[/b\\]Poster\\[br\\]\\[b\\]Date:\\[/b\\][^\\[]+\\[br\\]Milk or BSA\\?\\[br\\]\\[/q\\]", page);
			Match("name=\"([^\"]*txtBody)\"", page);
			// Reads the prefilled textarea, turns &#39; back into an apostrophe, appends the reply
			// text and posts it back.
			response = browser.PostBack(url, Answered(page), "btnSave", "txtBody=" + Regex.Match(page, "<textarea[^>]*txtBody[^>]*>\\s*([^<]*)</textarea>").Groups[1].Value.Replace("&#39;", "'") + " BSA works");
			Assert.Equal(HttpStatusCode.Found, response.StatusCode);
			// The % in LIKE skips the quote's date line, which depends on when the post was saved.
			Assert.Equal(1L, _program.Scalar("SELECT COUNT(*) FROM ForumThreadPost WHERE ForumThreadId = @h AND Subject = 'Re: Blocking buffers Gala' AND Post LIKE '[q][b]Original Message[/b][br][b]From:[/b]Poster[br]%Milk or BSA?[br][/q] BSA works'", "@h", thread));
		}

		[Fact]
		public void FeedbackRefusesAnEmptyRequiredFieldAndMailsACompleteMessage()
		{
			// The module mails to the configured address and shows the thank-you text after
			// sending.
			_program.AddModule(_program.AddPage(_siteId, "Feedback", "/feedback-gala", "Feedback", sorted: true), "Feedback/Feedback", "ContentPane", null, "Feedback", sorted: true, "FeedbackEmailAddress", "desk@gala.example", "FeedbackMessage", "Tell us", "FeedbackThankYouMessage", "Thanks gala");
			int category = _program.Sql("INSERT INTO Category (SiteId, Name) VALUES (@s, 'Feedback Topic Gala')", "@s", _siteId);
			FixedUrl(ContentType.Category, category, "/feedback-topic-gala");
			var browser = new Browser(_program, Host);
			// catid picks the feedback topic; the form shows the category name in a field.
			string url = "/feedback-gala?catid=" + category;
			string page = browser.Body(url);
			Assert.Contains("value=\"Feedback Topic Gala\"", page);

			// An empty subject trips the required-field validator and no thank-you message is
			// shown.
			string refused = Browser.Read(browser.PostBack(url, page, "btnSend", "txtFrom=visitor@gala.example", "txtSubject=", "txtMessage=Hello gala"));
			Match("<span id=\"[^\"]*rfvSubject\"[^>]*>Please enter a subject</span>", refused);
			Assert.DoesNotContain("Thanks gala", refused);

			// A unique token finds this test's mail among the .eml files other runs may have left.
			string token = Guid.NewGuid().ToString("N");
			// No txtSubject is given here; the mailed subject comes out as the category name and
			// the host.
			string sent = Browser.Read(browser.PostBack(url, page, "btnSend", "txtFrom=visitor@gala.example", "txtMessage=Hello gala & co " + token));
			Match("(?s)<div id=\"[^\"]*msgContent\" class=\"message\">Thanks gala</div>", sent);
			string mail = System.IO.Directory.GetFiles(System.IO.Path.Combine(Web, "App_Data/mail"), "*.eml").Select(System.IO.File.ReadAllText).Single(text => text.Contains(token));
			Assert.Contains("Subject: Feedback Topic Gala: " + Host, mail);
			// The & in the message arrives HTML-encoded in the mail.
			Assert.Contains("Hello gala &amp; co", mail);
			Assert.Contains("desk@gala.example", mail);
			Assert.Contains("visitor@gala.example", mail);

			// OK on the thank-you page redirects to the category's fixed URL.
			HttpResponseMessage ok = browser.PostBack(url, sent, "btnOk");
			Assert.Equal(HttpStatusCode.Found, ok.StatusCode);
			Assert.Equal("/feedback-topic-gala", ok.Headers.Location.OriginalString);
		}
	}
}
