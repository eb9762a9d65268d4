/*
 * End-to-end checks of the category modules on the site "categories.local" in the shared program
 * fixture. Each test writes categories, links, parameters, a page and its module instances
 * straight into the database with Sql. It then fetches the page through the fixture and matches
 * the rendered HTML. The constructor's site setup is guarded by NewSite, so each test only adds
 * rows of its own and never depends on another test's data.
 */
using VerticalPlatform.Core.Data.Entities;
using Xunit;

namespace ObmeMex.Tests
{
	/// <summary>The category detail (with its breadcrumb), related categories and quick links modules.</summary>
	[Collection("program")]
	public class CategoryModulesTests
	{
		private const string Host = "categories.local";
		private readonly ProgramFixture _program;
		private readonly int _siteId;

		public CategoryModulesTests(ProgramFixture program)
		{
			_program = program;
			// The home page is added, and made the site's homepage, only when NewSite returns
			// true.
			if (_program.NewSite(Host, "taxa", out _siteId))
			{
				int home = _program.Sql("INSERT INTO Page (SiteId, Name, Title, Url, Template) VALUES (@s, 'Home', 'Ct Home', '/', '~/Templates/Default.ascx')", "@s", _siteId);
				_program.Sql("UPDATE Site SET HomepageId = @p WHERE Id = @s", "@p", home, "@s", _siteId);
			}
		}

		/// <summary>
		/// Adds a category to this site and returns the id Sql gives back; a null description is
		/// stored as null.
		/// </summary>
		private int Category(string name, string description = null)
		{
			return _program.Sql("INSERT INTO Category (SiteId, Name, Description) VALUES (@s, @n, @d)", "@s", _siteId, "@n", name, "@d", description);
		}

		/// <summary>
		/// Registers a module definition for ~/Modules/&lt;folder&gt;/&lt;name&gt;.ascx and places
		/// one instance of it on the page's pane. SortOrder is the count of all ModuleInstance rows
		/// at insert time, so each new instance sorts after those added before it. Settings are
		/// read as name/value pairs, and a trailing name without a value is skipped: ("A", "2",
		/// "B") stores only A=2.
		/// </summary>
		private void Module(int page, string name, string folder, string pane, params string[] settings)
		{
			int definition = _program.Sql("INSERT INTO ModuleDefinition (Name, Path) VALUES (@n, @p)", "@n", name, "@p", "~/Modules/" + folder + "/" + name + ".ascx");
			int instance = _program.Sql("INSERT INTO ModuleInstance (PageId, ModuleDefinitionId, Pane, SortOrder) VALUES (@p, @d, @pn, (SELECT COUNT(*) FROM ModuleInstance))", "@p", page, "@d", definition, "@pn", pane);
			for (int i = 0; i + 1 < settings.Length; i += 2)
				_program.Sql("INSERT INTO ModuleInstanceSetting (ModuleInstanceId, Name, Value) VALUES (@m, @n, @v)", "@m", instance, "@n", settings[i], "@v", settings[i + 1]);
		}

		[Fact]
		public void CategoryPageShowsDetailTrailRelatedCategoriesAndQuickLinks()
		{
			// The trunk category gets a fixed URL below, so the breadcrumb can link to it as
			// /ct-trunk.
			int trunk = _program.Sql("INSERT INTO Category (SiteId, Name, Type) VALUES (@s, 'Ct Trunk', @t)", "@s", _siteId, "@t", (int)CategoryType.Trunk);
			int category = Category("Ct Antibodies", "All the antibodies we list");
			int alpha = Category("Ct Alpha"), beta = Category("Ct Beta");
			// The trunk is the parent of "Ct Antibodies", which is the parent of Beta and Alpha.
			// Beta is linked first, yet the related list is expected with Alpha first, so the
			// order of these links does not set the display order.
			_program.Sql("INSERT INTO CategoryParent (CategoryId, SubcategoryId) VALUES (@t, @c), (@c, @b), (@c, @a)", "@t", trunk, "@c", category, "@a", alpha, "@b", beta);
			_program.Sql("INSERT INTO FixedUrl (SiteId, Url, ContentType, ContentId) VALUES (@s, '/ct-trunk', @ct, @t)", "@s", _siteId, "@ct", (int)ContentType.Category, "@t", trunk);
			// The quick links parameter holds raw HTML and is expected in the page exactly as
			// stored.
			_program.Sql("INSERT INTO CategoryParameter (CategoryId, ParameterType, ParameterValue) VALUES (@c, @t, '<a href=\"/ct-quick\">Ct quick link</a>')",
				"@c", category, "@t", (int)ParameterType.CategoryQuickLinks);
			int page = _program.Sql("INSERT INTO Page (SiteId, Name, Title, Url, Template) VALUES (@s, 'CategoryDetail', 'Category', '/ct-category', '~/Templates/Default.ascx')", "@s", _siteId);
			Module(page, "Breadcrumb", "Header", "HeaderPane");
			// A truncate length of 15 cuts "All the antibodies we list" to "All the antibod",
			// which is the text the description assertion expects.
			Module(page, "CategoryDetail", "CategoryModules", "ContentPane", "CategoryDescriptionDisplaySettings", "2", "CategoryDescriptionModuleTruncateLength", "15");
			Module(page, "RelatedCategories", "CategoryModules", "RightPane");
			Module(page, "CategoryQuickLinks", "CategoryModules", "RightPane");

			// catid selects the category shown, and pcatid names the trunk as its parent. The
			// breadcrumb is then expected to show the trunk as a titled link, followed by the
			// current category as plain text.
			string body = _program.Body("/ct-category?catid=" + category + "&pcatid=" + trunk, Host);
			Assert.Matches("<div class=\"description\">\\s*All the antibod\\s*</div>", body);
			Assert.Matches("<li><a href=\"/ct-trunk\" title=\"Ct Trunk\">Ct Trunk</a></li><li>Ct Antibodies</li>\\s*</ul>", body);
			Assert.Matches("(?s)Related Product Categories.*Ct Alpha.*Ct Beta", body);
			Assert.Contains("<a href=\"/ct-quick\">Ct quick link</a>", body);
		}

		[Fact]
		public void CategoryGridWithABreadcrumbOpensWithoutACategory()
		{
			// A grid page with a breadcrumb, fetched without any catid.
			int page = _program.Sql("INSERT INTO Page (SiteId, Name, Title, Url, Template) VALUES (@s, 'CategoryGrid', 'Grid', '/ct-grid', '~/Templates/Default.ascx')", "@s", _siteId);
			Module(page, "Breadcrumb", "Header", "HeaderPane");
			Module(page, "CategoryMatrix", "Matrix", "ContentPane");

			// The only check here is that Body returns without failing.
			_program.Body("/ct-grid", Host);
		}
	}
}
