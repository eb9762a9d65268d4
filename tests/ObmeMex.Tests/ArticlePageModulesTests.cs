using System;
using System.IO;
using VerticalPlatform.Core.Data.Entities;
using Xunit;

namespace ObmeMex.Tests
{
	/// <summary>Issue 11: article, citation, tag search, page and advertisement modules.</summary>
	[Collection("program")]
	public class ArticlePageModulesTests
	{
		private const string Host = "articles.local";
		private const string Template = "~/Templates/Default.ascx";
		private readonly ProgramFixture _program;
		private readonly int _siteId;

		public ArticlePageModulesTests(ProgramFixture program)
		{
			_program = program;
			if (_program.NewSite(Host, "a11", out _siteId))
			{
				int home = AddPage("Home", "/", "Home");
				_program.Sql("UPDATE Site SET HomepageId = @p WHERE Id = @s", "@p", home, "@s", _siteId);
				AddPage("PageNotFoundError", "/page-not-found", "Not found");
			}
		}

		private int AddPage(string name, string url, string title)
		{
			return _program.Sql("INSERT INTO Page (SiteId, Name, Title, Url, Template) VALUES (@s, @n, @t, @u, @tp)",
				"@s", _siteId, "@n", name, "@t", title, "@u", url, "@tp", Template);
		}

		/// <summary>A page at url holding the module (path under ~/Modules/) with its settings (name/value pairs); returns the instance id.</summary>
		private int AddModulePage(string url, string module, params string[] settings)
		{
			int page = AddPage(Path.GetFileName(url), url, Path.GetFileName(url));
			int definition = _program.Sql("INSERT INTO ModuleDefinition (Name, Path) VALUES (@n, @p)", "@n", Path.GetFileName(module), "@p", "~/Modules/" + module + ".ascx");
			int id = _program.Sql("INSERT INTO ModuleInstance (PageId, ModuleDefinitionId, Pane, Title) VALUES (@pg, @d, 'ContentPane', @t)", "@pg", page, "@d", definition, "@t", module);
			for (int i = 0; i + 1 < settings.Length; i += 2)
				_program.Sql("INSERT INTO ModuleInstanceSetting (ModuleInstanceId, Name, Value) VALUES (@m, @n, @v)", "@m", id, "@n", settings[i], "@v", settings[i + 1]);
			return id;
		}

		private string Body(string path)
		{
			return _program.Body(path, Host);
		}

		private int FixedUrl(ContentType type, int id, string url)
		{
			return _program.Sql("INSERT INTO FixedUrl (SiteId, Url, ContentType, ContentId) VALUES (@s, @u, @t, @i)", "@s", _siteId, "@u", url, "@t", (int)type, "@i", id);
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
			Assert.Contains("(1) <span class=\"title\"><a href=\"http://pubmed.example/1\" target=\"_blank\">Newer a11</a>", body);
			Assert.DoesNotContain("Older a11", body);
			Assert.Contains("(2) <span class=\"title\"><a href=\"http://pubmed.example/1\" target=\"_blank\">Older a11</a>", Body("/a11-citations?pid=" + product + "&clpi_" + module + "=2"));
			Assert.DoesNotContain("csl-entry", Body("/a11-citations?pid=" + (product + 1000)));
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
	}
}
