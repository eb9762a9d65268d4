using System;
using System.IO;
using File = System.IO.File;
using System.Net;
using System.Net.Http;
using VerticalPlatform.Core.Data.Entities;
using Xunit;

namespace ObmeMex.Tests
{
	/// <summary>Issue 4: handlers, site pages, header modules, breadcrumbs and shared controls.</summary>
	[Collection("program")]
	public class SitePartsTests
	{
		private const string Host = "siteparts.local";
		private const string Template = "~/Templates/Default.ascx";
		private static readonly string Web = Path.Combine(ProgramFixture.Root, "002_ObmeMex/src");
		private readonly ProgramFixture _program;
		private readonly int _siteId;
		private readonly int _homeId;

		public SitePartsTests(ProgramFixture program)
		{
			_program = program;
			_siteId = Convert.ToInt32(_program.Scalar("SELECT Id FROM Site WHERE Name = @n", "@n", Host) ?? 0L);
			if (_siteId == 0)
			{
				_siteId = _program.Sql("INSERT INTO Site (Name, Code) VALUES (@n, 'sp4')", "@n", Host);
				_program.Sql("INSERT INTO HttpAlias (SiteId, HttpAliasName, IsPrimary) VALUES (@s, @h, 1)", "@s", _siteId, "@h", Host);
				int home = AddPage("Home", "/", "Parts Home");
				_program.Sql("UPDATE Site SET HomepageId = @p WHERE Id = @s", "@p", home, "@s", _siteId);
				AddPage("LoginRegister", "/login-register", "Log in");
				AddPage("PageNotFoundError", "/page-not-found", "Not found");
				AddPage("SearchResults", "/sp4-search", "Search");
			}

			_homeId = Convert.ToInt32(_program.Scalar("SELECT HomepageId FROM Site WHERE Id = @s", "@s", _siteId));
		}

		private int AddPage(string name, string url, string title, int? parent = null)
		{
			return _program.Sql("INSERT INTO Page (SiteId, Name, Title, Url, Template, ParentPageId, SortOrder) VALUES (@s, @n, @t, @u, @tp, @pa, (SELECT COUNT(*) FROM Page))",
				"@s", _siteId, "@n", name, "@t", title, "@u", url, "@tp", Template, "@pa", parent);
		}

		private void AddModule(int pageId, string name, string pane = "HeaderPane")
		{
			string path = "~/Modules/Header/" + name + ".ascx";
			int definition = _program.Sql("INSERT INTO ModuleDefinition (Name, Path) VALUES (@n, @p)", "@n", name, "@p", path);
			_program.Sql("INSERT INTO ModuleInstance (PageId, ModuleDefinitionId, Pane, Title, SortOrder) VALUES (@pg, @d, @pn, @n, (SELECT COUNT(*) FROM ModuleInstance))",
				"@pg", pageId, "@d", definition, "@pn", pane, "@n", name);
		}

		private HttpResponseMessage Get(string path)
		{
			return _program.Get(path, Host);
		}

		private string Body(string path, string contentType = "text/html")
		{
			HttpResponseMessage response = Get(path);
			string body = response.Content.ReadAsStringAsync().Result;
			Assert.True(response.StatusCode == HttpStatusCode.OK, response.StatusCode + ": " + body);
			Assert.Equal(contentType, response.Content.Headers.ContentType.MediaType);
			return body;
		}

		/// <summary>Writes a file under the web root for the duration of a test.</summary>
		private string WebFile(string relativePath, string content)
		{
			string path = Path.Combine(Web, relativePath);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, content);
			return path;
		}

		[Fact]
		public void RobotsAndSitemapAnswerForTheRequestedSite()
		{
			int about = AddPage("About", "/about-parts", "About");
			AddPage("Team", "/about-parts/team", "Team", about);

			Assert.Matches("Sitemap: http://" + Host + "(:\\d+)?/sitemap.xml", Body("/robots.txt", "text/plain"));
			string sitemap = Body("/sitemap.xml", "text/xml");
			Assert.Matches("<loc>http://" + Host + "(:\\d+)?/</loc>", sitemap);
			Assert.Matches("<loc>http://" + Host + "(:\\d+)?/about-parts/team</loc>", sitemap);
		}

		[Fact]
		public void ScriptAndStyleHandlersCombineTheShippedFiles()
		{
			string[] files =
			{
				WebFile("Scripts/sp4a.js", "var sp4a = 1;"), WebFile("Scripts/AllSites/sp4b.js", "var sp4b = 2;"),
				WebFile("Scripts/AllSites/Footer/sp4c.js", "var sp4c = 3;"), WebFile("Media/" + _siteId + "/Scripts/sp4d.js", "var sp4d = 4;"),
				WebFile("Styles/sp4e.css", ".sp4e {}"), WebFile("Media/" + _siteId + "/Styles/sp4f.css", ".sp4f {}"),
			};
			try
			{
				Assert.Contains("var sp4a = 1;", Body("/Handlers/CommonJavaScript.ashx", "application/javascript"));
				Assert.Contains("var sp4b = 2;", Body("/Handlers/AllSitesCommonJavaScript.ashx", "application/javascript"));
				Assert.Contains("var sp4c = 3;", Body("/Handlers/AllSitesCommonFooterJavaScript.ashx", "application/javascript"));
				Assert.Contains("var sp4d = 4;", Body("/Handlers/SiteSpecificHeaderScript.ashx", "application/javascript"));
				string css = Body("/Handlers/CommonStyleSheet.ashx", "text/css");
				Assert.True(css.IndexOf(".sp4e {}") < css.IndexOf(".sp4f {}") && css.Contains(".sp4e {}"), css);
				string control = Body("/Handlers/ControlJavaScript.ashx?f=~/Scripts/sp4a.js,~/Modules/sp4missing.js", "application/javascript");
				Assert.Contains("var sp4a = 1;", control);
				Assert.Contains("not found: ~/Modules/sp4missing.js", control);
			}
			finally
			{
				foreach (string file in files)
					File.Delete(file);
			}
		}

		[Fact]
		public void CampaignPreviewShowsHtmlOrText()
		{
			int html = _program.Sql("INSERT INTO EmailTemplate (Name, Body) VALUES ('h', '<html><head><title>x</title></head><body><p>Hello &amp; welcome</p><p>Line two</p></body></html>')");
			int text = _program.Sql("INSERT INTO EmailTemplate (Name, Body) VALUES ('t', 'Plain body 42')");
			int withText = _program.Sql("INSERT INTO Campaign (SiteId, Name, HtmlTemplateId, TextTemplateId) VALUES (@s, 'c1', @h, @t)", "@s", _siteId, "@h", html, "@t", text);
			int htmlOnly = _program.Sql("INSERT INTO Campaign (SiteId, Name, HtmlTemplateId) VALUES (@s, 'c2', @h)", "@s", _siteId, "@h", html);

			Assert.Contains("<p>Hello &amp; welcome</p>", Body("/Handlers/CampaignHandler.ashx?cmpid=" + withText + "&ep=1&et=1"));
			Assert.Equal("Plain body 42", Body("/Handlers/CampaignHandler.ashx?cmpid=" + withText + "&ep=1&et=2", "text/plain"));
			Assert.Equal("Hello & welcome\nLine two", Body("/Handlers/CampaignHandler.ashx?cmpid=" + htmlOnly + "&ep=1&et=2", "text/plain"));
			HttpResponseMessage missing = Get("/Handlers/CampaignHandler.ashx?ep=1&et=1");
			Assert.True(missing.StatusCode == HttpStatusCode.NotFound || missing.Headers.Location.OriginalString.EndsWith("/page-not-found"), missing.StatusCode.ToString());
		}

		[Fact]
		public void DocumentIsStreamedOrGatedOnALead()
		{
			string open = WebFile("Media/sp4/Documents/sp4open.pdf", "%PDF open 1");
			string gated = WebFile("Media/sp4/Documents/sp4gated.pdf", "%PDF gated 2");
			try
			{
				_program.Sql("INSERT INTO File (SiteId, FileName) VALUES (@s, 'sp4open.pdf')", "@s", _siteId);
				int file = _program.Sql("INSERT INTO File (SiteId, FileName) VALUES (@s, 'sp4gated.pdf')", "@s", _siteId);
				int link = _program.Sql("INSERT INTO ContentToContent (SiteId, ContentType, ContentId, AssociatedContentType, AssociatedContentId) VALUES (@s, @f, 77, @fi, @id)",
					"@s", _siteId, "@f", (int)ContentType.Form, "@fi", (int)ContentType.File, "@id", file);
				_program.Sql("INSERT INTO ContentToContentSetting (ContentToContentId, SettingName, SettingValue) VALUES (@l, 'IsRequiredToSubmitLeadToDownload', 'True')", "@l", link);

				Assert.Equal("%PDF open 1", Body("/Media/sp4/Documents/sp4open.pdf", "application/pdf"));
				HttpResponseMessage response = Get("/Media/sp4/Documents/sp4gated.pdf");
				Assert.Equal(HttpStatusCode.Found, response.StatusCode);
				Assert.Contains("/login-register?ru=%2fMedia%2fsp4%2fDocuments%2fsp4gated.pdf", response.Headers.Location.OriginalString, StringComparison.OrdinalIgnoreCase);
			}
			finally
			{
				File.Delete(open);
				File.Delete(gated);
			}
		}

		[Fact]
		public void ExternalLinkRecordsTheClickAndViewThenRedirects()
		{
			int url = _program.Sql("INSERT INTO Url (UrlText) VALUES ('http://vendor.example/sp4')");
			int product = _program.Sql("INSERT INTO Product (SiteId, Name) VALUES (@s, 'sp4 product')", "@s", _siteId);

			HttpResponseMessage response = Get("/ExternalLink.aspx?uid=" + url + "&vendor=9&ctid=" + (int)ContentType.Product + "&cid=" + product);

			Assert.Equal(HttpStatusCode.Found, response.StatusCode);
			Assert.Equal("http://vendor.example/sp4", response.Headers.Location.OriginalString);
			Assert.Equal(1L, _program.Scalar("SELECT COUNT(*) FROM PageClickThrough WHERE SiteId = @s AND UrlId = @u AND VendorId = 9 AND IP = '127.0.0.1' AND IPNumeric = 2130706433", "@s", _siteId, "@u", url));
			Assert.Equal(1L, _program.Scalar("SELECT COUNT(*) FROM ContentPageView WHERE SiteId = @s AND ContentTypeId = @t AND ContentId = @c AND PageId = 0", "@s", _siteId, "@t", (int)ContentType.Product, "@c", product));
		}

		[Fact]
		public void HeaderModulesShowTrailLogoTitleLoginMenuSearchAndSubHomes()
		{
			int section = AddPage("Sp4Section", "/sp4-section", "Section Sp4");
			int page = AddPage("Sp4Header", "/sp4-section/header", "Header Sp4", section);
			_program.Sql("UPDATE Page SET NavigationTitle = 'Sections', SortOrder = -1 WHERE Id = @p", "@p", section);
			int cells = _program.Sql("INSERT INTO SubHome (SiteId, Name, DisplayName) VALUES (@s, 'cells', 'Cells Sp4')", "@s", _siteId);
			_program.Sql("INSERT INTO SubHome (SiteId, Name, DisplayName, Enabled) VALUES (@s, 'off', 'Off Sp4', 0)", "@s", _siteId);
			foreach (string module in new[] { "Breadcrumb", "HeaderImage", "HeaderTitle", "Login", "NavigationMenu", "Search", "SubHomes" })
				AddModule(page, module);

			string body = Body("/sp4-section/header?shid=" + cells);

			Assert.Matches("<ul>\\s*<li><a href=\"/\" title=\"Parts Home\">Parts Home</a></li><li><a href=\"/sp4-section\" title=\"Section Sp4\">Section Sp4</a></li><li>Header Sp4</li>\\s*</ul>", body);
			Assert.Matches("<span[^>]*>" + Host + "</span>", body);
			Assert.Contains("<h1 class=\"primary header\">Cells Sp4</h1>", body);
			Assert.Matches(">Sign In</a>\\s*<a[^>]*href=\"/login-register\\?ru=[^\"]*&amp;urfd=1\"[^>]*>Register</a>", body);
			Assert.DoesNotContain("My Account", body);
			Assert.Matches("(?s)Parts Home.*Sections.*Header Sp4", body.Substring(body.IndexOf("navigationMenu")));
			Assert.Contains("id='hdnSearchResultsPageUrl' value='/sp4-search'", body);
			Assert.Matches("<ul class=\"subHomesMenu\">\\s*<li><a title=\"Home\" href=\"/\">Home</a></li><li class=\"active\"><a title=\"Cells Sp4\" href=\"/\\?shid=" + cells + "\">Cells Sp4</a></li>\\s*</ul>", body);

			body = Body("/sp4-section/header");
			Assert.Contains("<h1 class=\"primary header\">Header Sp4</h1>", body);
			Assert.Contains("<li class=\"active\"><a title=\"Home\"", body);
		}

		[Fact]
		public void MigrationPagesRender()
		{
			Assert.Matches("<title>\\s*migrate\\s*</title>", Body("/migrate.aspx"));
			Assert.Matches("<title>\\s*bcmigrate\\s*</title>", Body("/bcmigrate.aspx"));
		}
	}
}
