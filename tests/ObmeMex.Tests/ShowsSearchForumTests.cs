using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using VerticalPlatform.Core.Data.Entities;
using Xunit;
using static ObmeMex.Tests.ProgramFixture;

namespace ObmeMex.Tests
{
	/// <summary>Issue 9: site search, category directory, exhibitions, feedback and forum modules.</summary>
	[Collection("program")]
	public class ShowsSearchForumTests
	{
		private const string Host = "shows9.local";
		private readonly ProgramFixture _program;
		private readonly int _siteId;

		public ShowsSearchForumTests(ProgramFixture program)
		{
			_program = program;
			if (_program.NewSite(Host, "sh9", out _siteId))
			{
				_program.Sql("UPDATE Site SET HomepageId = @p WHERE Id = @s", "@p", AddPage("Home", "/", "Home Sh9"), "@s", _siteId);
			}
		}

		private int AddPage(string name, string url, string title)
		{
			return _program.Sql("INSERT INTO Page (SiteId, Name, Title, Url, Template, SortOrder) VALUES (@s, @n, @t, @u, '~/Templates/Default.ascx', (SELECT COUNT(*) FROM Page))",
				"@s", _siteId, "@n", name, "@t", title, "@u", url);
		}

		/// <summary>Places the module ~/Modules/folder/name.ascx on the page with the given setting name/value pairs.</summary>
		private int AddModule(int pageId, string folder, string name, params string[] settings)
		{
			int definition = _program.Sql("INSERT INTO ModuleDefinition (Name, Path) VALUES (@n, @p)", "@n", name, "@p", "~/Modules/" + folder + "/" + name + ".ascx");
			int instance = _program.Sql("INSERT INTO ModuleInstance (PageId, ModuleDefinitionId, Pane, Title, SortOrder) VALUES (@pg, @d, 'ContentPane', @n, (SELECT COUNT(*) FROM ModuleInstance))",
				"@pg", pageId, "@d", definition, "@n", name);
			for (int i = 0; i + 1 < settings.Length; i += 2)
				_program.Sql("INSERT INTO ModuleInstanceSetting (ModuleInstanceId, Name, Value) VALUES (@m, @n, @v)", "@m", instance, "@n", settings[i], "@v", settings[i + 1]);
			return instance;
		}

		private void FixedUrl(ContentType type, int id, string url)
		{
			_program.Sql("INSERT INTO FixedUrl (SiteId, Url, ContentType, ContentId) VALUES (@s, @u, @t, @i)", "@s", _siteId, "@u", url, "@t", (int)type, "@i", id);
		}

		/// <summary>Asserts that the body matches the pattern, showing the whole body when it does not.</summary>
		private static void Match(string pattern, string body)
		{
			Assert.True(Regex.IsMatch(body, pattern), pattern + "\n" + body);
		}

		private string Body(string path)
		{
			return _program.Body(path, Host);
		}

		[Fact]
		public void ExhibitionsListHeaderCategoriesExhibitorsAndSpecials()
		{
			int listPage = AddPage("Exhibitions", "/shows-sh9", "Shows");
			AddModule(listPage, "Exhibition", "ExhibitionList");
			AddModule(listPage, "Exhibition", "ExhibitionMyShowSpecials");
			int showPage = AddPage("Exhibition", "/show-sh9", "Show");
			AddModule(showPage, "Exhibition", "ExhibitionHeader");
			AddModule(showPage, "Exhibition", "ExhibitionCategoryList");
			AddModule(showPage, "Exhibition", "ExhibitionVendorList");
			int show = _program.Sql("INSERT INTO Exhibition (SiteId, Name, Title, LogoName, StartDate, EndDate) VALUES (@s, 'Expo Sh9', 'in Boston', 'expo.png', '2026-05-04', '2026-05-06')", "@s", _siteId);
			_program.Sql("INSERT INTO Exhibition (SiteId, Name, StartDate, EndDate, Enabled) VALUES (@s, 'Hidden Sh9', '2026-01-01', '2026-01-01', 0)", "@s", _siteId);
			int reagents = _program.Sql("INSERT INTO ExhibitionCategory (ExhibitionId, Name) VALUES (@e, 'Reagents')", "@e", show);
			_program.Sql("INSERT INTO ExhibitionCategory (ExhibitionId, Name) VALUES (@e, 'Instruments')", "@e", show);
			_program.Sql("INSERT INTO ExhibitionCategory (ExhibitionId, Name, Enabled) VALUES (@e, 'Closed', 0)", "@e", show);
			int vendor = _program.Sql("INSERT INTO Vendor (SiteId, Name) VALUES (@s, 'Acme Sh9')", "@s", _siteId);
			int exhibitor = _program.Sql("INSERT INTO ExhibitionVendor (VendorId, ExhibitionCategoryId, ArticleId, Booth, LogoName) VALUES (@v, @c, 77, '12', 'acme.png')", "@v", vendor, "@c", reagents);
			int special = _program.Sql("INSERT INTO ExhibitionVendorSpecial (ExhibitionVendorId, Title, Description) VALUES (@x, '2 for 1', 'All kits')", "@x", exhibitor);
			int off = _program.Sql("INSERT INTO ExhibitionVendorSpecial (ExhibitionVendorId, Title, Enabled) VALUES (@x, 'Old', 0)", "@x", exhibitor);
			FixedUrl(ContentType.Exhibition, show, "/show-sh9?exid=" + show);
			FixedUrl(ContentType.ExhibitionCategory, reagents, "/show-sh9?exid=" + show + "&excatid=" + reagents);
			FixedUrl(ContentType.ExhibitionVendor, exhibitor, "/show-sh9?exid=" + show + "&exvid=" + exhibitor);

			string body = Body("/shows-sh9");
			Assert.Contains("<li><a title=\"in Boston\" href=\"/show-sh9?exid=" + show + "\">Expo Sh9</a></li>", body);
			Assert.DoesNotContain("Hidden Sh9", body);
			Match("<a[^>]*class=\"mySpecials disabled\"[^>]*>My Show Specials</a>", body);

			body = Body("/show-sh9?exid=" + show + "&excatid=" + reagents);
			Assert.Contains("<h2>Expo Sh9</h2>\n    <p>May 4 - 6, 2026 in Boston</p>", body);
			Match("<title>\\s*Expo Sh9-Reagents\\s*</title>", body);
			Match("<li><a title=\"Overview\" href=\"/show-sh9\\?exid=" + show + "\">Overview</a></li><li><a title=\"Instruments\" href>Instruments</a></li><li class=\"active\"><a title=\"Reagents\"", body);
			Assert.DoesNotContain("Closed", body);
			Assert.Contains("href=\"/show-sh9?exid=" + show + "&amp;exvid=" + exhibitor + "&amp;aexcatid=" + reagents + "\"", body);
			Assert.Contains("<strong>Acme Sh9</strong> Booth #12", body);

			var request = new HttpRequestMessage(HttpMethod.Get, _program.BaseUrl + "/shows-sh9");
			request.Headers.Add("Cookie", "mySpecials=" + special + "|" + off + "|999");
			HttpResponseMessage response = _program.Send(request, Host);
			Match("<a[^>]*class=\"mySpecials\"[^>]*>My Show Specials \\(1\\)</a>", response.Content.ReadAsStringAsync().Result);
			Assert.Contains("mySpecials=" + special + ";", string.Join(";", response.Headers.GetValues("Set-Cookie")) + ";");

			// Temporary host until issue 11's ArticleDetail (which loads the control this way for an article) is in the build.
			string host = WebFile("sh9specials.ascx", @"<%@ Control Language=""C#"" Inherits=""MelraDex.Web.UI.ModuleBase"" %>
<script runat=""server"">
protected override void OnInit(System.EventArgs e) {
	base.OnInit(e);
	var special = (ObmeMex.Modules.Exhibition.ExhibitionVendorSpecial)LoadControl(""~/Modules/Exhibition/ExhibitionVendorSpecial.ascx"");
	special.ArticleId = 77;
	Controls.Add(special);
}
</script>");
			try
			{
				int definition = _program.Sql("INSERT INTO ModuleDefinition (Name, Path) VALUES ('Sh9Specials', '~/sh9specials.ascx')");
				_program.Sql("INSERT INTO ModuleInstance (PageId, ModuleDefinitionId, Pane) VALUES (@p, @d, 'ContentPane')", "@p", listPage, "@d", definition);
				body = Body("/shows-sh9");
				Match("<h4>\\s*2 for 1\\s*</h4><p>All kits</p>", body);
				Assert.Contains("VP.ExhibitionVendorSpecial.AddToMyShowSpecials(" + special + ", this)", body);
				Assert.DoesNotContain("Old", body);
			}
			finally
			{
				Remove(host);
			}
		}

		[Fact]
		public void SiteSearchShowsIndexAndSqlResultsWithHeaderNotifierAndSpecialisedLinks()
		{
			int page = AddPage("SearchResults", "/search-sh9", "Search");
			AddModule(page, "ContentSearch", "SearchHeader", "SearchHeaderDisplayCount", "True", "EnableNoSearchPerformedMessage", "True", "NoSearchPerformedMessage", "Type a search term");
			int articles = AddModule(page, "ContentSearch", "ElasticSearchResult", "ElasticSearchResultContentType", "6", "ElasticSearchNumberOfResults", "1", "ElasticSearchTotalResults", "5", "SearchHeaderLinkText", "Articles");
			AddModule(page, "ContentSearch", "ElasticSearchResult", "ElasticSearchResultContentType", "3", "ShowDefaultElasticSearchResultTitle", "True");
			int products = AddModule(page, "ContentSearch", "SearchResult", "SearchResultContentType", "4");
			AddModule(page, "ContentSearch", "VendorSearchNotifier");
			int type = _program.Sql("INSERT INTO ArticleType (SiteId, ArticleTypeName) VALUES (@s, 'Guide')", "@s", _siteId);
			int guide = _program.Sql("INSERT INTO Article (SiteId, TypeId, Title, Summary, DatePublished) VALUES (@s, @t, 'Kinase guide', 'All about kinase assays', '2026-01-02')", "@s", _siteId, "@t", type);
			int review = _program.Sql("INSERT INTO Article (SiteId, TypeId, Title, DatePublished) VALUES (@s, @t, 'Kinase review', '2026-01-01')", "@s", _siteId, "@t", type);
			_program.Sql("INSERT INTO Article (SiteId, TypeId, Title, Enabled) VALUES (@s, @t, 'Kinase draft', 0)", "@s", _siteId, "@t", type);
			int category = _program.Sql("INSERT INTO Category (SiteId, Name) VALUES (@s, 'Kinase antibodies')", "@s", _siteId);
			_program.Sql("INSERT INTO Product (SiteId, Name) VALUES (@s, 'Kinase kit')", "@s", _siteId);
			_program.Sql("INSERT INTO Product (SiteId, Name) VALUES (@s, 'Buffer')", "@s", _siteId);
			int vendor = _program.Sql("INSERT INTO Vendor (SiteId, Name) VALUES (@s, 'Kinase Corp')", "@s", _siteId);
			FixedUrl(ContentType.Article, guide, "/a/guide");
			FixedUrl(ContentType.Article, review, "/a/review");
			FixedUrl(ContentType.Category, category, "/c/kinase");

			string body = Body("/search-sh9?search=kinase");
			Match("<li><a title=\"All \\(4\\)\" href=\"#All\">All \\(4\\)\\s*</a></li><li><a title=\"Articles \\(2\\)\" href=\"#" + articles + "-Articles\">", body);
			Assert.Contains("<a name=\"" + articles + "-Articles\" class=\"searchResultPlaceHolder\"></a>", body);
			Match("(?s)<div class=\"searchResults\"><ul>\\s*<li>[^/]*<a href=\"/a/guide\">Kinase guide</a>.*?</ul><input [^>]*value=\"More...\"[^>]*/><ul style=\"display:none\">\\s*<li>[^/]*<a href=\"/a/review\">Kinase review</a>", body);
			Assert.DoesNotContain("Kinase draft", body);
			Assert.Contains("<a href=\"/c/kinase?search=kinase\">Kinase antibodies</a>", body);
			Match("Product Search Results for &quot;kinase&quot;\\s*</h2><ul>\\s*<li><a href>Kinase kit</a></li>\\s*</ul>", body);
			Assert.DoesNotContain("Buffer", body);
			Assert.Contains("#" + products + "-Product", body);
			Assert.Contains("Filter search results by the company, Kinase Corp.", body);
			Assert.Contains("id=\"vendor_" + vendor + "\"", body);

			body = Body("/search-sh9");
			Assert.Contains("Type a search term", body);
			body = Body("/search-sh9?search=nothingmatches");
			Assert.Contains("Your search terms and filters produced no results.", body);

			int links = AddPage("Specialised", "/special-sh9", "Specialised");
			AddModule(links, "ContentSearch", "SpecializedSearches", "SpecializedSearchCategories", category + ":Kinase finder,99999:Gone", "SpecializedSearchCategoryModuleDescription", "Find fast");
			body = Body("/special-sh9");
			Match("<p>\\s*Find fast\\s*</p><ul class=\"specialized_search\">\\s*<li>\\s*<a href=\"/c/kinase\" title=\"Kinase finder\">Kinase finder</a>\\s*</li>\\s*</ul>", body);
		}

		[Fact]
		public void CategoryDirectoryListsTrunksAndChildrenWithBreadcrumbAndMetadata()
		{
			int page = AddPage("Directory", "/dir-sh9", "Directory");
			AddModule(page, "Header", "Breadcrumb");
			AddModule(page, "Directory", "Directory", "DirectoryEnableProductCount", "True", "DirectoryDigestLength", "2", "DirectoryHomeDescription", "All categories");
			_program.Sql("INSERT INTO SiteParameter (SiteId, ParameterType, ParameterValue) VALUES (@s, @t, 'On')", "@s", _siteId, "@t", (int)ParameterType.DisplayProductCount);
			int trunk = _program.Sql("INSERT INTO Category (SiteId, Name, Type, Description) VALUES (@s, 'Antibodies Sh9', 1, 'All antibodies')", "@s", _siteId);
			int primary = _program.Sql("INSERT INTO Category (SiteId, Name) VALUES (@s, 'Primary Sh9')", "@s", _siteId);
			int secondary = _program.Sql("INSERT INTO Category (SiteId, Name) VALUES (@s, 'Secondary Sh9')", "@s", _siteId);
			int empty = _program.Sql("INSERT INTO Category (SiteId, Name) VALUES (@s, 'Empty Sh9')", "@s", _siteId);
			foreach (int child in new[] { primary, secondary, empty })
				_program.Sql("INSERT INTO CategoryParent (CategoryId, SubcategoryId) VALUES (@t, @c)", "@t", trunk, "@c", child);
			foreach (int child in new[] { primary, primary, secondary })
				_program.Sql("INSERT INTO ProductCategoryLink (ProductId, CategoryId) VALUES (@p, @c)", "@p", _program.Sql("INSERT INTO Product (SiteId, Name) VALUES (@s, 'p')", "@s", _siteId), "@c", child);
			FixedUrl(ContentType.Category, trunk, "/dir-sh9?catid=" + trunk);
			FixedUrl(ContentType.Category, primary, "/primary-sh9");
			_program.Sql("INSERT INTO ContentMetadata (ContentType, ContentId, Description, Keywords) VALUES (1, @c, 'Antibody directory sh9', 'antibody, sh9')", "@c", trunk);

			string body = Body("/dir-sh9");
			Match("<div class=\"directoryDescription\">\\s*All categories\\s*</div>", body);
			Match("<ul class=\"column1\">\\s*<li><a title=\"Antibodies Sh9\" href=\"/dir-sh9\\?catid=" + trunk + "\"><div class=\"trunkTitle\">\\s*Antibodies Sh9\\s*</div></a><ul>\\s*"
				+ "<li><a title=\"Empty Sh9\" href>Empty Sh9</a></li><li><a title=\"Primary Sh9\" href=\"/primary-sh9\">Primary Sh9&nbsp;<span>\\(2\\)</span></a></li>\\s*</ul></li>\\s*</ul>", body);
			Assert.DoesNotContain("Secondary Sh9", body);

			body = Body("/dir-sh9?catid=" + trunk);
			Match("<title>\\s*Antibodies Sh9\\s*</title>", body);
			Assert.Contains("<meta name=\"description\" content=\"Antibody directory sh9\" />", body);
			Match("<li>Antibodies Sh9</li>\\s*</ul>", body);
			Match("<ul class=\"column1\">\\s*<li><a title=\"Primary Sh9\" href=\"/primary-sh9\"><div class=\"trunkTitle\">\\s*Primary Sh9&nbsp;<span>\\(2\\)</span>\\s*</div></a></li>\\s*</ul>\\s*"
				+ "<ul class=\"column2\">\\s*<li><a title=\"Secondary Sh9\" href><div class=\"trunkTitle\">\\s*Secondary Sh9&nbsp;<span>\\(1\\)</span>", body);
			Assert.DoesNotContain("Empty Sh9", body);
		}
	}
}
