/*
 * Tests the site-wide handlers, special pages, header modules, breadcrumbs, gated downloads,
 * analytics and advertising code on a second site, `siteparts.local`. The constructor follows the
 * same build-once pattern as `SignInTests` and reuses its `RegistrationForm` and `Register`, so
 * signed-in checks here register users the same way. Files placed with `WebFile` from the
 * statically imported fixture are handed to `Remove` in a `finally` block, so they are removed
 * even when an assertion fails. Each test adds its own pages and rows to the shared site.
 */
using File = System.IO.File;
using System.Net;
using System.Net.Http;
using VerticalPlatform.Core.Data.Entities;
using Xunit;
using static ObmeMex.Tests.ProgramFixture;

namespace ObmeMex.Tests
{
	/// <summary>Handlers, site pages, header modules, breadcrumbs and shared controls.</summary>
	[Collection("program")]
	public class SitePartsTests
	{
		/// <summary>
		/// Sent with every request so the program serves this site rather than the sign-in site.
		/// </summary>
		private const string Host = "siteparts.local";
		private readonly ProgramFixture _program;
		private readonly int _siteId;
		/// <summary>
		/// Static for the same reason as in `SignInTests`: it is set only by the instance that
		/// builds the site.
		/// </summary>
		private static int[] _registrationForm;

		public SitePartsTests(ProgramFixture program)
		{
			_program = program;
			if (_program.NewSite(Host, "spy", out _siteId))
			{
				int home = _program.AddPage(_siteId, "Home", "/", "Parts Home", sorted: true);
				_program.Sql("UPDATE Site SET HomepageId = @p WHERE Id = @s", "@p", home, "@s", _siteId);
				// The Login header links point to `/login-register`, and `Register` posts to it.
				_program.AddModule(_program.AddPage(_siteId, "LoginRegister", "/login-register", "Log in", sorted: true), "Login/LoginRegister", "ContentPane", null, "LoginRegister", sorted: true);
				_registrationForm = SignInTests.RegistrationForm(_program, _siteId);
				// `CampaignHandler` redirects here when no campaign id is given.
				_program.AddPage(_siteId, "PageNotFoundError", "/page-not-found", "Not found", sorted: true);
				// The Search header module writes this page's URL into a hidden field.
				_program.AddPage(_siteId, "SearchResults", "/spy-search", "Search", sorted: true);
			}
		}

		/// <summary>
		/// Both wrappers add this site's host; `Body` also passes the expected content type to the
		/// fixture.
		/// </summary>
		private HttpResponseMessage Get(string path)
		{
			return _program.Get(path, Host);
		}

		private string Body(string path, string contentType = "text/html")
		{
			return _program.Body(path, Host, contentType);
		}

		[Fact]
		public void RobotsAndSitemapAnswerForTheRequestedSite()
		{
			// The child page is nested under About, so the sitemap must list its full path.
			int about = _program.AddPage(_siteId, "About", "/about-parts", "About", sorted: true);
			_program.AddPage(_siteId, "Team", "/about-parts/team", "Team", about, sorted: true);

			// The port group is optional, so the match works with or without a port in the URL.
			Assert.Matches("Sitemap: http://" + Host + "(:\\d+)?/sitemap.xml", Body("/robots.txt", "text/plain"));
			string sitemap = Body("/sitemap.xml", "text/xml");
			Assert.Matches("<loc>http://" + Host + "(:\\d+)?/</loc>", sitemap);
			Assert.Matches("<loc>http://" + Host + "(:\\d+)?/about-parts/team</loc>", sitemap);
		}

		[Fact]
		public void ScriptAndStyleHandlersCombineTheShippedFiles()
		{
			// One file goes to each place a handler reads from: shared scripts, all-sites scripts,
			// all-sites footer scripts, site media scripts, shared styles and site media styles.
			string[] files =
			{
				WebFile("Scripts/spya.js", "var spya = 1;"), WebFile("Scripts/AllSites/spyb.js", "var spyb = 2;"),
				WebFile("Scripts/AllSites/Footer/spyc.js", "var spyc = 3;"), WebFile("Media/" + _siteId + "/Scripts/spyd.js", "var spyd = 4;"),
				WebFile("Styles/spye.css", ".spye {}"), WebFile("Media/" + _siteId + "/Styles/spyf.css", ".spyf {}"),
			};
			try
			{
				Assert.Contains("var spya = 1;", Body("/Handlers/CommonJavaScript.ashx", "application/javascript"));
				Assert.Contains("var spyb = 2;", Body("/Handlers/AllSitesCommonJavaScript.ashx", "application/javascript"));
				Assert.Contains("var spyc = 3;", Body("/Handlers/AllSitesCommonFooterJavaScript.ashx", "application/javascript"));
				Assert.Contains("var spyd = 4;", Body("/Handlers/SiteSpecificHeaderScript.ashx", "application/javascript"));
				string css = Body("/Handlers/CommonStyleSheet.ashx", "text/css");
				// The shared stylesheet must come before the site's one. The `Contains` check is
				// needed because a missing `.spye` would give -1, which is also less than the
				// other index.
				Assert.True(css.IndexOf(".spye {}") < css.IndexOf(".spyf {}") && css.Contains(".spye {}"), css);
				// `f` takes a comma-separated list; a missing file yields a "not found" note in
				// the output instead of failing the whole response.
				string control = Body("/Handlers/ControlJavaScript.ashx?f=~/Scripts/spya.js,~/Modules/spymissing.js", "application/javascript");
				Assert.Contains("var spya = 1;", control);
				Assert.Contains("not found: ~/Modules/spymissing.js", control);
				string home = Body("/");
				Assert.Contains("href=\"/Handlers/CommonStyleSheet.ashx\"", home);
				Assert.Contains("src=\"/Handlers/CommonJavaScript.ashx\"", home);
			}
			finally
			{
				Remove(files);
			}
		}

		[Fact]
		public void CampaignPreviewShowsHtmlOrText()
		{
			int html = _program.Sql("INSERT INTO EmailTemplate (Name, Body) VALUES ('h', '<html><head><title>x</title></head><body><p>Hello &amp; welcome</p><p>Line two</p></body></html>')");
			int text = _program.Sql("INSERT INTO EmailTemplate (Name, Body) VALUES ('t', 'Plain body 42')");
			int withText = _program.Sql("INSERT INTO Campaign (SiteId, Name, HtmlTemplateId, TextTemplateId) VALUES (@s, 'c1', @h, @t)", "@s", _siteId, "@h", html, "@t", text);
			int htmlOnly = _program.Sql("INSERT INTO Campaign (SiteId, Name, HtmlTemplateId) VALUES (@s, 'c2', @h)", "@s", _siteId, "@h", html);

			// `et=1` returns the HTML template and `et=2` the text one.
			Assert.Contains("<p>Hello &amp; welcome</p>", Body("/Handlers/CampaignHandler.ashx?cmpid=" + withText + "&ep=1&et=1"));
			Assert.Equal("Plain body 42", Body("/Handlers/CampaignHandler.ashx?cmpid=" + withText + "&ep=1&et=2", "text/plain"));
			// Without a text template, the text is taken from the HTML: the title is dropped,
			// `&amp;` becomes `&` and the two paragraphs become two lines.
			Assert.Equal("Hello & welcome\nLine two", Body("/Handlers/CampaignHandler.ashx?cmpid=" + htmlOnly + "&ep=1&et=2", "text/plain"));
			// Without `cmpid`, the handler redirects to the site's not-found page.
			HttpResponseMessage missing = Get("/Handlers/CampaignHandler.ashx?ep=1&et=1");
			Assert.Equal(HttpStatusCode.Found, missing.StatusCode);
			Assert.Equal("/page-not-found", missing.Headers.Location.OriginalString);
		}

		[Fact]
		public void ExternalLinkRecordsTheClickAndViewThenRedirects()
		{
			int url = _program.Sql("INSERT INTO Url (UrlText) VALUES ('http://vendor.example/spy')");
			int product = _program.Sql("INSERT INTO Product (SiteId, Name) VALUES (@s, 'spy product')", "@s", _siteId);

			HttpResponseMessage response = Get("/ExternalLink.aspx?uid=" + url + "&vendor=9&ctid=" + (int)ContentType.Product + "&cid=" + product);

			Assert.Equal(HttpStatusCode.Found, response.StatusCode);
			Assert.Equal("http://vendor.example/spy", response.Headers.Location.OriginalString);
			Assert.Equal(1L, _program.Scalar("SELECT COUNT(*) FROM PageClickThrough WHERE SiteId = @s AND UrlId = @u AND VendorId = 9 AND IP = '127.0.0.1' AND IPNumeric = 2130706433", "@s", _siteId, "@u", url));
			Assert.Equal(1L, _program.Scalar("SELECT COUNT(*) FROM ContentPageView WHERE SiteId = @s AND ContentTypeId = @t AND ContentId = @c AND PageId = 0", "@s", _siteId, "@t", (int)ContentType.Product, "@c", product));
		}

		[Fact]
		public void HeaderModulesShowTrailLogoTitleLoginMenuSearchAndSubHomes()
		{
			_program.AddPage(_siteId, "UserProfile", "/spy-profile", "Profile", sorted: true);
			int section = _program.AddPage(_siteId, "SpySection", "/spy-section", "Section Spy", sorted: true);
			int page = _program.AddPage(_siteId, "SpyHeader", "/spy-section/header", "Header Spy", section, sorted: true);
			// The menu uses the navigation title "Sections", and the sort order of -1 places it
			// straight after Parts Home.
			_program.Sql("UPDATE Page SET NavigationTitle = 'Sections', SortOrder = -1 WHERE Id = @p", "@p", section);
			int cells = _program.Sql("INSERT INTO SubHome (SiteId, Name, DisplayName) VALUES (@s, 'cells', 'Cells Spy')", "@s", _siteId);
			// The disabled sub-home must not appear; the sub-homes menu below lists only Home and
			// Cells Spy.
			_program.Sql("INSERT INTO SubHome (SiteId, Name, DisplayName, Enabled) VALUES (@s, 'off', 'Off Spy', 0)", "@s", _siteId);
			int trunk = _program.Sql("INSERT INTO Category (SiteId, Name, Type) VALUES (@s, 'Trunk Spy', @t)", "@s", _siteId, "@t", (int)CategoryType.Trunk);
			int child = _program.Sql("INSERT INTO Category (SiteId, Name) VALUES (@s, 'Child Spy')", "@s", _siteId);
			_program.Sql("INSERT INTO CategoryParent (CategoryId, SubcategoryId) VALUES (@t, @c)", "@t", trunk, "@c", child);
			// The trunk's fixed URL gives it the `/trunk-spy` link in the breadcrumb, while the
			// child, which has no fixed URL, shows as plain text.
			_program.Sql("INSERT INTO FixedUrl (SiteId, Url, ContentType, ContentId) VALUES (@s, '/trunk-spy', @ct, @t)", "@s", _siteId, "@ct", (int)ContentType.Category, "@t", trunk);
			foreach (string module in new[] { "Breadcrumb", "HeaderImage", "HeaderTitle", "Login", "NavigationMenu", "Search", "SubHomes" })
				_program.AddModule(page, "Header/" + module, "HeaderPane", null, module, sorted: true);
			// `catid` names the child category and `pcatid` its trunk.
			string query = "?catid=" + child + "&pcatid=" + trunk;

			// With `shid`, the header title is the sub-home's display name and that sub-home is
			// marked active.
			string body = Body("/spy-section/header" + query + "&shid=" + cells);
			Assert.Matches("<span[^>]*>" + Host + "</span>", body);
			Assert.Contains("<h1 class=\"primary header\">Cells Spy</h1>", body);
			// Signed out, the Register link carries `urfd=1` next to the return URL.
			Assert.Matches(">Sign In</a>\\s*<a[^>]*href=\"/login-register\\?ru=[^\"]*&amp;urfd=1\"[^>]*>Register</a>", body);
			Assert.DoesNotContain("My Account", body);
			Assert.Matches("(?s)Parts Home.*Sections.*Header Spy", body.Substring(body.IndexOf("navigationMenu")));
			Assert.Contains("id='hdnSearchResultsPageUrl' value='/spy-search'", body);
			Assert.Matches("<ul class=\"subHomesMenu\">\\s*<li><a title=\"Home\" href=\"/\">Home</a></li><li class=\"active\"><a title=\"Cells Spy\" href=\"/\\?shid=" + cells + "\">Cells Spy</a></li>\\s*</ul>", body);

			Browser browser = SignInTests.Register(_program, Host, _registrationForm, "/login-register?urfd=1", "ann@spy.example", "Secret-Spy", "Ann Spy");
			// The country is set after registration, and the welcome text must show a flag titled
			// with the country's name.
			int canada = _program.Sql("INSERT INTO Country (Name, IsoCode) VALUES ('Canada', 'CA')");
			_program.Sql("UPDATE PublicUserProfile SET CountryId = @c WHERE PublicUserId = (SELECT Id FROM PublicUser WHERE Email = 'ann@spy.example')", "@c", canada);
			// Without `shid`, the title falls back to the page's own title and Home is the active
			// sub-home.
			body = browser.Body("/spy-section/header" + query);
			Assert.Contains("<h1 class=\"primary header\">Header Spy</h1>", body);
			Assert.Contains("<li class=\"active\"><a title=\"Home\"", body);
			Assert.Contains("Welcome Ann Spy<a id=\"lnkFlag\" class=\"countryFlag\" title=\"Canada\">", body);
			Assert.Matches("<a [^>]*href=\"/spy-profile\"[^>]*>My Account</a>", body);
			Assert.Matches("<a [^>]*title=\"Sign Out\"[^>]*>Sign Out</a>", body);
			Assert.DoesNotContain(">Register</a>", body);

			// The category detail module provides the breadcrumb of the category in the query.
			_program.AddModule(page, "CategoryModules/CategoryDetail", "ContentPane", null, "CategoryDetail", sorted: true);
			// The trail runs homepage, sub-home, parent page, page, trunk category, and ends with
			// the current category unlinked.
			body = Body("/spy-section/header" + query + "&shid=" + cells);
			Assert.Matches("<ul>\\s*<li><a href=\"/\" title=\"Parts Home\">Parts Home</a></li><li><a href=\"/\\?shid=" + cells + "\" title=\"Cells Spy\">Cells Spy</a></li>"
				+ "<li><a href=\"/spy-section\" title=\"Section Spy\">Section Spy</a></li><li><a href=\"/spy-section/header\" title=\"Header Spy\">Header Spy</a></li>"
				+ "<li><a href=\"/trunk-spy\" title=\"Trunk Spy\">Trunk Spy</a></li><li>Child Spy</li>\\s*</ul>", body);
		}

		[Fact]
		public void GatedDocumentSendsToSignInOrLeadFormUntilALeadIsSubmitted()
		{
			_program.AddPage(_siteId, "LeadForm", "/spy-lead-form", "Lead form", sorted: true);
			// This action's id is the `ltid` in the redirect to the lead form.
			int action = _program.Sql("INSERT INTO Action (SiteId, ActionType, Name) VALUES (@s, @t, 'PrimaryLeadForm')", "@s", _siteId, "@t", (int)ActionType.LeadForm);
			int file = _program.Sql("INSERT INTO File (SiteId, FileName) VALUES (@s, 'spylead.pdf')", "@s", _siteId);
			// The same 88 is used as the form's content id, as the `cids` in the redirect and as
			// the `LeadFormId` of the lead that unlocks the file.
			int link = _program.Sql("INSERT INTO ContentToContent (SiteId, ContentType, ContentId, AssociatedContentType, AssociatedContentId) VALUES (@s, @f, 88, @fi, @id)",
				"@s", _siteId, "@f", (int)ContentType.Form, "@fi", (int)ContentType.File, "@id", file);
			_program.Sql("INSERT INTO ContentToContentSetting (ContentToContentId, SettingName, SettingValue) VALUES (@l, 'IsRequiredToSubmitLeadToDownload', 'True')", "@l", link);
			string pdf = WebFile("Media/spy/Documents/spylead.pdf", "%PDF lead 3");
			try
			{
				// Anonymous users are sent to sign in, with the file's escaped path as the return
				// URL.
				HttpResponseMessage response = Get("/Media/spy/Documents/spylead.pdf");
				Assert.Equal(HttpStatusCode.Found, response.StatusCode);
				Assert.Equal("/login-register?ru=%2fMedia%2fspy%2fDocuments%2fspylead.pdf", response.Headers.Location.OriginalString);

				Browser browser = SignInTests.Register(_program, Host, _registrationForm, "/login-register?urfd=1", "doc@spy.example", "Secret-Spy", "Doc");
				// Signed in but with no lead yet, the user is sent to the lead form instead.
				response = browser.Get("/Media/spy/Documents/spylead.pdf");
				Assert.Equal(HttpStatusCode.Found, response.StatusCode);
				Assert.Equal("/spy-lead-form?ltid=" + action + "&cids=88", response.Headers.Location.OriginalString);

				// Once a lead exists for this user and form, the file itself is served.
				_program.Sql("INSERT INTO Lead (SiteId, UserId, LeadFormId) VALUES (@s, (SELECT Id FROM PublicUser WHERE Email = 'doc@spy.example'), 88)", "@s", _siteId);
				response = browser.Get("/Media/spy/Documents/spylead.pdf");
				Assert.Equal("application/pdf", response.Content.Headers.ContentType.MediaType);
				Assert.Equal("%PDF lead 3", response.Content.ReadAsStringAsync().Result);
			}
			finally
			{
				Remove(pdf);
			}
		}

		/// <summary>
		/// The table name is joined into both the table and its id column: "Site" gives
		/// `SiteParameter` with `SiteId`.
		/// </summary>
		private void Parameter(string table, int id, ParameterType type, string value)
		{
			_program.Sql("INSERT INTO " + table + "Parameter (" + table + "Id, ParameterType, ParameterValue) VALUES (@i, @t, @v)", "@i", id, "@t", (int)type, "@v", value);
		}

		private void SiteAnalytics()
		{
			// `Scalar` returns null when no row exists, so the three site parameters are inserted
			// only once on the shared site, whichever test calls this first.
			if (_program.Scalar("SELECT Id FROM SiteParameter WHERE SiteId = @s AND ParameterType = @t", "@s", _siteId, "@t", (int)ParameterType.WebAnalyticsEnabled) == null)
			{
				Parameter("Site", _siteId, ParameterType.WebAnalyticsEnabled, "True");
				// The site code uses the placeholders page name, page id and page variables.
				Parameter("Site", _siteId, ParameterType.WebAnalyticsCode, "<script>var wa='<pagename>|<pageID>|<pagevariables>';</script>");
				Parameter("Site", _siteId, ParameterType.PlaceWebAnalyticsCodeAtBottom, "True");
			}
		}

		[Fact]
		public void WebAnalyticsAndOasCodeAreFilledAndPlacedOnDefaultPage()
		{
			SiteAnalytics();
			int page = _program.AddPage(_siteId, "SpyAnalytics", "/spy-analytics", "Analytics Spy", sorted: true);
			Parameter("Page", page, ParameterType.WebAnalyticsCode, "pv=7");
			// The filled code becomes "SpyAnalytics|42|pv=7": the page's name (not its title), its
			// predefined id, and its own parameter.
			_program.Sql("UPDATE Page SET PredefinedPageId = 42 WHERE Id = @p", "@p", page);
			int own = _program.AddPage(_siteId, "SpyOwn", "/spy-own", "Own Spy", sorted: true);
			// With this flag, the page's own code is used in place of the site's, and it is filled
			// with the page title and URL.
			Parameter("Page", own, ParameterType.WebAnalyticsUsePageParameter, "True");
			Parameter("Page", own, ParameterType.WebAnalyticsCode, "<script>var own='<pagetitle>|<URL>';</script>");

			string body = Body("/spy-analytics");
			// Because of `PlaceWebAnalyticsCodeAtBottom`, the site code must come after the form.
			Assert.True(body.IndexOf("var wa='SpyAnalytics|42|pv=7';") > body.IndexOf("</form>"), body);
			// Advertising is switched on only after the first page has been checked, and it stays
			// on for the shared site.
			Parameter("Site", _siteId, ParameterType.AdvertisingEnabled, "on");
			Parameter("Site", _siteId, ParameterType.OasAdvertisementCode, "<script>oas('<OAS_LISTPOS>', '<OAS_QUERY>');</script>");
			// Each OasAdvertisement module gets one position. The head code receives both
			// positions, joined as "Top1,Right1", and each module writes its own `OAS_AD` call.
			foreach (string position in new[] { "Top1", "Right1" })
				_program.Sql("INSERT INTO ModuleInstanceSetting (ModuleInstanceId, Name, Value) VALUES (@m, 'OasAdvertisementPosition', @v)",
					"@m", _program.AddModule(own, "Advertisement/OasAdvertisement", "RightPane", null, "OasAdvertisement", sorted: true), "@v", position);

			body = Body("/spy-own");
			// `<OAS_QUERY>` is left unfilled. Both this ad code and the page's own analytics code
			// must appear in the head.
			Assert.True(body.IndexOf("<script>oas('Top1,Right1', '<OAS_QUERY>');</script>") is int ad && ad > 0 && ad < body.IndexOf("</head>"), body);
			Assert.Contains("<script type=\"text/javascript\">OAS_AD('Top1')</script>", body);
			Assert.Contains("<script type=\"text/javascript\">OAS_AD('Right1')</script>", body);
			Assert.True(body.IndexOf("var own='Own Spy|http://" + Host + "/spy-own';") is int at && at > 0 && at < body.IndexOf("</head>"), body);
		}

		[Fact]
		public void MigrationPagesRender()
		{
			// Both pages only need to render with their own titles.
			Assert.Matches("<title>\\s*migrate\\s*</title>", Body("/migrate.aspx"));
			Assert.Matches("<title>\\s*bcmigrate\\s*</title>", Body("/bcmigrate.aspx"));
		}
	}
}
