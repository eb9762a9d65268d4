/*
 * Integration tests that build a small site in the shared program fixture's database and fetch its
 * pages over HTTP. They check that each guided browse and its index render the expected links. The
 * constructor registers one page per browse module on a test-only host. Each test inserts its own
 * category, products, search groups, options and browse rows through raw SQL, using the int each
 * insert returns as the new row's id. It then compares the markup that Body returns, with
 * indentation removed, against exact HTML fragments whose hrefs carry the ids just inserted.
 */
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using VerticalPlatform.Core.Data.Entities;
using Xunit;

namespace ObmeMex.Tests
{
	/// <summary>The live guided browse and its index, the fixed and the prebuilt guided browses and their indexes.</summary>
	[Collection("program")]
	public class GuidedBrowseTests
	{
		/// <summary>
		/// Every request in the class is sent with this host name, so the pages resolve to the site
		/// created in the constructor.
		/// </summary>
		private const string Host = "browse.local";
		private readonly ProgramFixture _program;
		/// <summary>
		/// Id of the site that NewSite returns through its out parameter; every Page, Category,
		/// Product and FixedUrl row in the class is tied to it.
		/// </summary>
		private readonly int _siteId;

		/// <summary>
		/// xUnit creates a new instance for every test, so this runs before each one. The page rows
		/// are inserted only when NewSite returns true.
		/// </summary>
		public GuidedBrowseTests(ProgramFixture program)
		{
			_program = program;
			if (_program.NewSite(Host, "tour", out _siteId))
			{
				// A page with no module. The tests for unknown browse ids expect a redirect to
				// this URL.
				Page("PageNotFoundError", "/tour-not-found", null);
				Page("BrowseCategory", "/tour-browse", "GuidedBrowse");
				Page("GuidedBrowseIndex", "/tour-index", "GuidedBrowseIndex");
				Page("FixedGuidedBrowse", "/tour-fixed", "FixedGuidedBrowse");
				Page("FixedGuidedBrowseIndex", "/tour-fixed-index", "FixedGuidedBrowseIndex");
				Page("PrebuiltGuidedBrowse", "/tour-prebuilt", "PrebuiltGuidedBrowse");
				Page("PrebuiltGuidedBrowseIndex", "/tour-prebuilt-index", "PrebuiltGuidedBrowseIndex");
				Page("PrebuiltFixedGuidedBrowse", "/tour-prebuilt-fixed", "PrebuiltFixedGuidedBrowse");
				Page("PrebuiltFixedGuidedBrowseIndex", "/tour-prebuilt-fixed-index", "PrebuiltFixedGuidedBrowseIndex");
			}
		}

		/// <summary>
		/// Inserts a page whose name also serves as its title. Unless module is null, it also adds
		/// a module definition at ~/Modules/GuidedBrowse/&lt;module&gt;.ascx and places one
		/// instance of it in the page's ContentPane. For example, module "GuidedBrowse" gives the
		/// path ~/Modules/GuidedBrowse/GuidedBrowse.ascx.
		/// </summary>
		private void Page(string name, string url, string module)
		{
			int page = _program.Sql("INSERT INTO Page (SiteId, Name, Title, Url, Template) VALUES (@s, @n, @n, @u, '~/Templates/Default.ascx')", "@s", _siteId, "@n", name, "@u", url);
			if (module == null)
				return;
			int definition = _program.Sql("INSERT INTO ModuleDefinition (Name, Path) VALUES (@n, @p)", "@n", module, "@p", "~/Modules/GuidedBrowse/" + module + ".ascx");
			_program.Sql("INSERT INTO ModuleInstance (PageId, ModuleDefinitionId, Pane) VALUES (@p, @d, 'ContentPane')", "@p", page, "@d", definition);
		}

		/// <summary>The page's body with the writer's indentation between tags removed.</summary>
		private string Body(string path)
		{
			// The regex takes whitespace right after a '>' or right before a '<', and trimming the
			// match keeps only the bracket, so ">\n\t<li>" becomes "><li>". Text at a tag's edge
			// loses its spaces too: "Mink </a>" becomes "Mink</a>". This lets the asserts compare
			// one unbroken HTML string.
			return Regex.Replace(_program.Body(path, Host), ">\\s+|\\s+<", m => m.Value.Trim());
		}

		/// <summary>
		/// Inserts a search option in the given group and links it to each listed product. With no
		/// products the option has no products, which is how the tests make Moose and Llama so they
		/// can check that such options are hidden.
		/// </summary>
		private int Option(int group, string name, params int[] products)
		{
			int option = _program.Sql("INSERT INTO SearchOption (SearchGroupId, Name) VALUES (@g, @n)", "@g", group, "@n", name);
			foreach (int product in products)
				_program.Sql("INSERT INTO ProductSearchOption (ProductId, SearchOptionId) VALUES (@p, @o)", "@p", product, "@o", option);
			return option;
		}

		[Fact]
		public void LiveBrowseWalksFromTheIndexThroughSegmentsToResults()
		{
			int category = _program.Sql("INSERT INTO Category (SiteId, Name) VALUES (@s, 'Gb Antibodies')", "@s", _siteId);
			_program.Sql("INSERT INTO FixedUrl (SiteId, Url, ContentType, ContentId) VALUES (@s, '/tour-antibodies', @t, @c)", "@s", _siteId, "@t", (int)ContentType.Category, "@c", category);
			// Scalar gives back a boxed long here. It must be unboxed to long before narrowing to
			// int, because unboxing straight to int would throw InvalidCastException.
			int fixedUrl = (int)(long)_program.Scalar("SELECT Id FROM FixedUrl WHERE Url = '/tour-antibodies'");
			int[] products = new int[3];
			for (int i = 0; i < products.Length; i++)
			{
				products[i] = _program.Sql("INSERT INTO Product (SiteId, Name) VALUES (@s, @n)", "@s", _siteId, "@n", "Gb product " + i);
				_program.Sql("INSERT INTO ProductCategoryLink (ProductId, CategoryId) VALUES (@p, @c)", "@p", products[i], "@c", category);
			}
			int host = _program.Sql("INSERT INTO SearchGroup (Name) VALUES ('Gb Host')");
			int clonality = _program.Sql("INSERT INTO SearchGroup (Name) VALUES ('Gb Clonality')");
			// Under the letter M, Mink and Mouse each have one product, while Moose has none and
			// must not appear. Rabbit is the only option under R.
			int mouse = Option(host, "Mouse", products[0]);
			int mink = Option(host, "Mink", products[1]);
			Option(host, "Moose");
			Option(host, "Rabbit", products[2]);
			int mono = Option(clonality, "Monoclonal", products[0]);
			// PageSize 1 with the alphabetical-index starting method. The browse is reached
			// through the category id and a start letter rather than a full option list.
			int browse = _program.Sql("INSERT INTO GuidedBrowse (CategoryId, Name, StartingMethod, PageSize) VALUES (@c, 'Gb by host', @m, 1)", "@c", category, "@m", (int)GuidedBrowseStartingMethod.AlphabeticalIndex);
			// Host comes first (SortOrder 1) and Clonality second. The asserts below use gbcgi=0
			// for host segments and gbcgi=1 for the clonality option.
			_program.Sql("INSERT INTO GuidedBrowseSearchGroup (GuidedBrowseId, GuidedBrowseType, SearchGroupId, Name, SortOrder) VALUES (@b, @t, @h, 'Gb Host', 1), (@b, @t, @cl, 'Gb Clonality', 2)", "@b", browse, "@t", (int)GuidedBrowseType.Show, "@h", host, "@cl", clonality);
			// The ampersand is written as &amp; because the asserts compare it with hrefs as they
			// appear, HTML-encoded, in the markup. Request URLs use a plain &.
			string browseUrl = "/tour-browse?gbid=" + browse + "&amp;catid=" + category;

			string index = Body("/tour-index?catid=" + category);
			Assert.Contains("<h3 class=\"guided_browse_index_heading\">Gb by host</h3>", index);
			Assert.Contains("<a href=\"" + browseUrl + "&amp;gbmis=M\" class=\"index_letter\">M</a>", index);

			// gbspi=1 selects the second segment under M. Mink sorts before Mouse and Moose is
			// dropped, so Mouse is the selected one.
			string letter = Body("/tour-browse?gbid=" + browse + "&catid=" + category + "&gbmis=M&gbspi=1");
			string first = "<a href=\"" + browseUrl + "&amp;gbmis=M&amp;gbcgi=0&amp;gbspi=0\" title=\"Mink \" class=\"segment\">Mink</a>";
			string second = "<a href=\"" + browseUrl + "&amp;gbmis=M&amp;gbcgi=0&amp;gbspi=1\" title=\"Mouse \" class=\"selected_segment\">Mouse</a>";
			// Checks both that the two links are present and that Mink comes before Mouse. The
			// page body is passed as the failure message so a mismatch shows the markup.
			Assert.True(letter.IndexOf(first) >= 0 && letter.IndexOf(first) < letter.IndexOf(second), letter);
			// The result link has the form /pfu/<fixed url id>/soids/<option ids>/<category
			// slug>/<option slug>. For Mouse that is .../soids/<mouse>/gb-antibodies/mouse, titled
			// "Mouse Gb Antibodies".
			Assert.Contains("<a href=\"/pfu/" + fixedUrl + "/soids/" + mouse + "/gb-antibodies/mouse\" title=\"Mouse Gb Antibodies\" class=\"category_result\">", letter);
			Assert.DoesNotContain("Moose", letter);
			// That result link shows the category's matrix page, the page its fixed URL names.
			int matrix = _program.Sql("INSERT INTO Page (SiteId, Name, Title, Url, Template) VALUES (@s, 'Gb matrix', 'Gb matrix', '/tour-matrix', '~/Templates/Default.ascx')", "@s", _siteId);
			_program.Sql("INSERT INTO ModuleInstance (PageId, ModuleDefinitionId, Pane) VALUES (@p, @d, 'ContentPane')", "@p", matrix,
				"@d", _program.Sql("INSERT INTO ModuleDefinition (Name, Path) VALUES ('Matrix', '~/Modules/Matrix/Matrix.ascx')"));
			// Points the category's fixed URL at the matrix page, so the /pfu result URL is served
			// by the Matrix module placed on it.
			_program.Sql("UPDATE FixedUrl SET PageId = @p WHERE Id = @f", "@p", matrix, "@f", fixedUrl);
			// The rows given to the site before the results request: two lead-form actions, one
			// click-through action, and one vendor marked as manufacturer of each of the three
			// products.
			_program.Sql("INSERT INTO Action (SiteId, ActionType, Name) VALUES (@s, @l, 'PrimaryLeadForm'), (@s, @l, 'CategoryLeadForm'), (@s, @c, 'FeaturedProductClickThrough')",
				"@s", _siteId, "@l", (int)ActionType.LeadForm, "@c", (int)ActionType.ClickThrough);
			int vendor = _program.Sql("INSERT INTO Vendor (SiteId, Name) VALUES (@s, 'Gb vendor')", "@s", _siteId);
			foreach (int product in products)
				_program.Sql("INSERT INTO ProductVendor (ProductId, VendorId, IsManufacturer) VALUES (@p, @v, 1)", "@p", product, "@v", vendor);
			// Product 0 is the only product linked to Mouse, so it must appear among the results.
			string results = Body("/pfu/" + fixedUrl + "/soids/" + mouse + "/gb-antibodies/mouse");
			Assert.Contains("<title>Gb Antibodies</title>", results);
			Assert.Contains("Gb product 0", results);
			// This assert and the next check the letter page fetched earlier. The clonality level
			// is offered as group index 1 carrying the Mouse segment index, while Mink, which is
			// not selected, gets no result link.
			Assert.Contains("<a href=\"" + browseUrl + "&amp;gbmis=M&amp;gbcgi=1&amp;gbspi=1&amp;soids=" + mono + "\" title=\"Monoclonal\" class=\"next_level_option\">", letter);
			Assert.DoesNotContain("soids/" + mink, letter);

			// Adding 1000 to a just-inserted id gives an id that the test expects no browse to
			// have. The page answers 302 Found with the not-found page as its Location.
			HttpResponseMessage missing = _program.Get("/tour-browse?gbid=" + (browse + 1000), Host);
			Assert.Equal(HttpStatusCode.Found, missing.StatusCode);
			Assert.Equal("/tour-not-found", missing.Headers.Location.OriginalString);
		}

		[Fact]
		public void FixedBrowseLevelsHideOptionsWithoutProducts()
		{
			int category = _program.Sql("INSERT INTO Category (SiteId, Name) VALUES (@s, 'Fx Antibodies')", "@s", _siteId);
			int rabbitMono = _program.Sql("INSERT INTO Product (SiteId, Name) VALUES (@s, 'Fx one')", "@s", _siteId);
			int mousePoly = _program.Sql("INSERT INTO Product (SiteId, Name) VALUES (@s, 'Fx two')", "@s", _siteId);
			_program.Sql("INSERT INTO ProductCategoryLink (ProductId, CategoryId) VALUES (@a, @c), (@b, @c)", "@a", rabbitMono, "@b", mousePoly, "@c", category);
			int host = _program.Sql("INSERT INTO SearchGroup (Name) VALUES ('Fx Host')");
			int clonality = _program.Sql("INSERT INTO SearchGroup (Name) VALUES ('Fx Clonality')");
			// Rabbit and Mouse each reach one product, and Llama reaches none. Each clonality
			// option shares its one product with one host option, so after choosing Rabbit only
			// Monoclonal still has products.
			int rabbit = Option(host, "Fx Rabbit", rabbitMono);
			Option(host, "Fx Mouse", mousePoly);
			Option(host, "Fx Llama");
			int mono = Option(clonality, "Fx Monoclonal", rabbitMono);
			Option(clonality, "Fx Polyclonal", mousePoly);
			// Dropdown list type, host on the first navigation level and clonality on the second.
			int browse = _program.Sql("INSERT INTO FixedGuidedBrowse (CategoryId, Name, IsDynamic) VALUES (@c, 'Fx browse', 1)", "@c", category);
			_program.Sql("INSERT INTO GuidedBrowseSearchGroup (GuidedBrowseId, GuidedBrowseType, SearchGroupId, NavigationLevel, ListType, Name) VALUES (@b, @t, @h, @first, @list, 'Fx Host'), (@b, @t, @cl, @second, @list, 'Fx Clonality')",
				"@b", browse, "@t", (int)GuidedBrowseType.Fixed, "@h", host, "@cl", clonality, "@first", (int)NavigationLevel.First, "@second", (int)NavigationLevel.Second, "@list", (int)ListType.Dropdown);

			string first = Body("/tour-fixed?fgbid=" + browse);
			// Options are listed alphabetically, Fx Mouse before Fx Rabbit. The Rabbit link moves
			// to group index 1 and carries the Rabbit option id in soids.
			Assert.Matches("<h5>Fx Host</h5><ul><li><a [^>]*>Fx Mouse</a></li><li><a href=\"/tour-fixed\\?fgbid=" + browse + "&amp;gbcgi=1&amp;gbspi=0&amp;soids=" + rabbit + "\" title=\"Fx Rabbit\" class=\"search_option\">Fx Rabbit</a></li></ul>", first);
			Assert.DoesNotContain("Fx Llama", first);

			string second = Body("/tour-fixed?fgbid=" + browse + "&gbcgi=1&gbspi=0&soids=" + rabbit);
			// The selected ids build up in soids. Adding Monoclonal gives "<rabbit>%2c<mono>",
			// with the comma URL-encoded as %2c.
			Assert.Contains("<h5>Fx Clonality</h5><ul><li><a href=\"/tour-fixed?fgbid=" + browse + "&amp;gbcgi=1&amp;gbspi=0&amp;soids=" + rabbit + "%2c" + mono + "\" title=\"Fx Monoclonal\" class=\"search_option\">Fx Monoclonal</a></li></ul>", second);
			Assert.DoesNotContain("Fx Polyclonal", second);

			// With three levels, the next level after the first is the second.
			int format = _program.Sql("INSERT INTO SearchGroup (Name) VALUES ('Fx Format')");
			Option(format, "Fx Liquid", rabbitMono);
			// A second browse on the same category, with Format as a third level.
			int deeper = _program.Sql("INSERT INTO FixedGuidedBrowse (CategoryId, Name, IsDynamic) VALUES (@c, 'Fx deeper browse', 1)", "@c", category);
			_program.Sql("INSERT INTO GuidedBrowseSearchGroup (GuidedBrowseId, GuidedBrowseType, SearchGroupId, NavigationLevel, ListType, Name) VALUES (@b, @t, @h, @first, @list, 'Fx Host'), (@b, @t, @cl, @second, @list, 'Fx Clonality'), (@b, @t, @f, @third, @list, 'Fx Format')",
				"@b", deeper, "@t", (int)GuidedBrowseType.Fixed, "@h", host, "@cl", clonality, "@f", format, "@first", (int)NavigationLevel.First, "@second", (int)NavigationLevel.Second, "@third", (int)NavigationLevel.Third, "@list", (int)ListType.Dropdown);
			// The first page of the three-level browse offers the second level, Clonality, as its
			// next-level options.
			Assert.Contains("nextLevelOptions\"><h5>Fx Clonality</h5>", Body("/tour-fixed?fgbid=" + deeper));
		}

		[Fact]
		public void FixedIndexListsPrimaryOptionsAndTheirCombinationsWithProducts()
		{
			int category = _program.Sql("INSERT INTO Category (SiteId, Name) VALUES (@s, 'Fi Antibodies')", "@s", _siteId);
			_program.Sql("INSERT INTO FixedUrl (SiteId, Url, ContentType, ContentId) VALUES (@s, '/tour-fi-antibodies', @t, @c)", "@s", _siteId, "@t", (int)ContentType.Category, "@c", category);
			int fixedUrl = (int)(long)_program.Scalar("SELECT Id FROM FixedUrl WHERE Url = '/tour-fi-antibodies'");
			int rabbitMono = _program.Sql("INSERT INTO Product (SiteId, Name) VALUES (@s, 'Fi one')", "@s", _siteId);
			int mousePoly = _program.Sql("INSERT INTO Product (SiteId, Name) VALUES (@s, 'Fi two')", "@s", _siteId);
			_program.Sql("INSERT INTO ProductCategoryLink (ProductId, CategoryId) VALUES (@a, @c), (@b, @c)", "@a", rabbitMono, "@b", mousePoly, "@c", category);
			int host = _program.Sql("INSERT INTO SearchGroup (Name) VALUES ('Fi Host')");
			int clonality = _program.Sql("INSERT INTO SearchGroup (Name) VALUES ('Fi Clonality')");
			Option(host, "Fi Rabbit", rabbitMono);
			int mouse = Option(host, "Fi Mouse", mousePoly);
			Option(host, "Fi Llama");
			Option(clonality, "Fi Monoclonal", rabbitMono);
			int poly = Option(clonality, "Fi Polyclonal", mousePoly);
			int browse = _program.Sql("INSERT INTO FixedGuidedBrowse (CategoryId, Name, IsDynamic) VALUES (@c, 'Fi browse', 1)", "@c", category);
			// The index levels here are PrimaryIndex for host and FirstOrSecondaryIndex for
			// clonality, with the option-list type.
			_program.Sql("INSERT INTO GuidedBrowseSearchGroup (GuidedBrowseId, GuidedBrowseType, SearchGroupId, NavigationLevel, ListType, Name) VALUES (@b, @t, @h, @first, @list, 'Fi Host'), (@b, @t, @cl, @second, @list, 'Fi Clonality')",
				"@b", browse, "@t", (int)GuidedBrowseType.Fixed, "@h", host, "@cl", clonality, "@first", (int)NavigationLevel.PrimaryIndex, "@second", (int)NavigationLevel.FirstOrSecondaryIndex, "@list", (int)ListType.OptionList);
			// A category parameter holding the browse id as text is how the fixed index page finds
			// the browse for the catid it is given.
			_program.Sql("INSERT INTO CategoryParameter (CategoryId, ParameterType, ParameterValue) VALUES (@c, @p, @v)", "@c", category, "@p", (int)ParameterType.FixedGuidedBrowseIndex, "@v", browse.ToString());

			string index = Body("/tour-fixed-index?catid=" + category);
			// One primary-option entry links to the fixed browse with gbmis=all and the option in
			// soids. Under it is a nested list of each combination that has products. Mouse pairs
			// only with Polyclonal, giving
			// /pfu/.../soids/<mouse>,<poly>/fi-antibodies/fi-mouse-fi-polyclonal, with the comma
			// left unencoded in the path.
			string mouseLink = "<li><div class=\"firstLevelLink\"><a href=\"/tour-fixed?fgbid=" + browse + "&amp;gbmis=all&amp;gbcgi=1&amp;gbspi=0&amp;soids=" + mouse + "\" title=\"Fi Mouse\"><div class=\"firstLevelName\">Fi Mouse</div></a></div>"
				+ "<ul><li><a href=\"/pfu/" + fixedUrl + "/soids/" + mouse + "," + poly + "/fi-antibodies/fi-mouse-fi-polyclonal\" title=\"Fi Mouse Fi Polyclonal\">Fi Mouse Fi Polyclonal</a></li></ul></li>";
			// Mouse must be the list's first entry and be followed directly by the next primary
			// entry, which is Rabbit.
			Assert.Contains("<ul class=\"fgbList\">" + mouseLink + "<li><div class=\"firstLevelLink\">", index);
			Assert.Contains("Fi Rabbit Fi Monoclonal", index);
			Assert.DoesNotContain("Fi Llama", index);
			// No product is both Mouse and Monoclonal, so that pairing must not be listed.
			Assert.DoesNotContain("Fi Mouse Fi Monoclonal", index);
		}

		[Fact]
		public void PrebuiltBrowseServesSegmentsByStartCharacterAndItsIndexTheirLetters()
		{
			int category = _program.Sql("INSERT INTO Category (SiteId, Name) VALUES (@s, 'Pb Antibodies')", "@s", _siteId);
			_program.Sql("INSERT INTO FixedUrl (SiteId, Url, ContentType, ContentId) VALUES (@s, '/tour-pb-antibodies', @t, @c)", "@s", _siteId, "@t", (int)ContentType.Category, "@c", category);
			int fixedUrl = (int)(long)_program.Scalar("SELECT Id FROM FixedUrl WHERE Url = '/tour-pb-antibodies'");
			int[] products = new int[3];
			for (int i = 0; i < products.Length; i++)
			{
				products[i] = _program.Sql("INSERT INTO Product (SiteId, Name) VALUES (@s, @n)", "@s", _siteId, "@n", "Pb product " + i);
				_program.Sql("INSERT INTO ProductCategoryLink (ProductId, CategoryId) VALUES (@p, @c)", "@p", products[i], "@c", category);
			}
			int host = _program.Sql("INSERT INTO SearchGroup (Name) VALUES ('Pb Host')");
			int clonality = _program.Sql("INSERT INTO SearchGroup (Name) VALUES ('Pb Clonality')");
			Option(host, "Mouse", products[0]);
			int mink = Option(host, "Mink", products[1]);
			Option(host, "Moose");
			Option(host, "Rabbit", products[2]);
			int mono = Option(clonality, "Monoclonal", products[0]);
			// The same options as the live test, but the browse is prebuilt, uses the unranged
			// starting method and is registered with the prebuilt browse type.
			int browse = _program.Sql("INSERT INTO GuidedBrowse (CategoryId, Name, StartingMethod, PageSize, Prebuilt) VALUES (@c, 'Pb by host', @m, 1, 1)", "@c", category, "@m", (int)GuidedBrowseStartingMethod.UnRanged);
			_program.Sql("INSERT INTO GuidedBrowseSearchGroup (GuidedBrowseId, GuidedBrowseType, SearchGroupId, Name, SortOrder) VALUES (@b, @t, @h, 'Pb Host', 1), (@b, @t, @cl, 'Pb Clonality', 2)", "@b", browse, "@t", (int)GuidedBrowseType.Prebuilt, "@h", host, "@cl", clonality);
			// The hrefs asserted on the prebuilt pages point at the live browse page,
			// /tour-browse, not /tour-prebuilt.
			string browseUrl = "/tour-browse?gbid=" + browse + "&amp;catid=" + category;

			string index = Body("/tour-prebuilt-index?catid=" + category);
			// The index lists "All" first and then the start letters in order: M, from Mink and
			// Mouse, and R, from Rabbit. The whole block must match exactly, so no other letter
			// may appear.
			Assert.Contains("<div class=\"guided_browse_index gb_" + browse + "\"><h3 class=\"guided_browse_index_heading\">Pb by host</h3><ul><li><a href=\"" + browseUrl + "&amp;gbmis=all\" class=\"index_letter\">All</a></li>"
				+ "<li><a href=\"" + browseUrl + "&amp;gbmis=M\" class=\"index_letter\">M</a></li><li><a href=\"" + browseUrl + "&amp;gbmis=R\" class=\"index_letter\">R</a></li></ul></div>", index);

			string letter = Body("/tour-prebuilt?gbid=" + browse + "&catid=" + category + "&gbmis=M&gbspi=0");
			// With gbspi=0 the first segment under M, Mink, is the selected one and Mouse follows
			// as a plain segment.
			Assert.Contains("<ul><li><a href=\"" + browseUrl + "&amp;gbmis=M&amp;gbcgi=0&amp;gbspi=0\" title=\"Mink \" class=\"selected_segment\">Mink</a></li><li><a href=\"" + browseUrl + "&amp;gbmis=M&amp;gbcgi=0&amp;gbspi=1\" title=\"Mouse \" class=\"segment\">Mouse</a></li></ul>", letter);
			Assert.Contains("<a href=\"/pfu/" + fixedUrl + "/soids/" + mink + "/pb-antibodies/mink\" title=\"Mink Pb Antibodies\" class=\"category_result\">Mink Pb Antibodies</a>", letter);
			Assert.Contains("<a href=\"" + browseUrl + "&amp;gbmis=M&amp;gbcgi=1&amp;gbspi=0&amp;soids=" + mono + "\" title=\"Monoclonal\" class=\"next_level_option\">Monoclonal</a>", letter);
			Assert.DoesNotContain("Moose", letter);
			Assert.DoesNotContain("Rabbit", letter);

			// Only the Location header is checked for the unknown prebuilt browse id.
			HttpResponseMessage missing = _program.Get("/tour-prebuilt?gbid=" + (browse + 1000), Host);
			Assert.Equal("/tour-not-found", missing.Headers.Location.OriginalString);

			// A catid that matches no category leaves each index empty.
			foreach (string page in new[] { "/tour-index", "/tour-fixed-index", "/tour-prebuilt-index", "/tour-prebuilt-fixed-index" })
				Assert.DoesNotContain("index_letter", Body(page + "?catid=" + (category + 100000)));
		}

		[Fact]
		public void PrebuiltFixedBrowseIndexListsPrimaryOptionsWithSegmentsAndThePageTheirResults()
		{
			int category = _program.Sql("INSERT INTO Category (SiteId, Name) VALUES (@s, 'Pf Antibodies')", "@s", _siteId);
			_program.Sql("INSERT INTO FixedUrl (SiteId, Url, ContentType, ContentId) VALUES (@s, '/tour-pf-antibodies', @t, @c)", "@s", _siteId, "@t", (int)ContentType.Category, "@c", category);
			int fixedUrl = (int)(long)_program.Scalar("SELECT Id FROM FixedUrl WHERE Url = '/tour-pf-antibodies'");
			int rabbitMono = _program.Sql("INSERT INTO Product (SiteId, Name) VALUES (@s, 'Pf one')", "@s", _siteId);
			int mousePoly = _program.Sql("INSERT INTO Product (SiteId, Name) VALUES (@s, 'Pf two')", "@s", _siteId);
			_program.Sql("INSERT INTO ProductCategoryLink (ProductId, CategoryId) VALUES (@a, @c), (@b, @c)", "@a", rabbitMono, "@b", mousePoly, "@c", category);
			int host = _program.Sql("INSERT INTO SearchGroup (Name) VALUES ('Pf Host')");
			int clonality = _program.Sql("INSERT INTO SearchGroup (Name) VALUES ('Pf Clonality')");
			int rabbit = Option(host, "Pf Rabbit", rabbitMono);
			int mouse = Option(host, "Pf Mouse", mousePoly);
			Option(host, "Pf Llama");
			int mono = Option(clonality, "Monoclonal", rabbitMono);
			Option(clonality, "Polyclonal", mousePoly);
			// A prebuilt fixed browse. Unlike the other fixed browses it sets no IsDynamic value.
			int browse = _program.Sql("INSERT INTO FixedGuidedBrowse (CategoryId, Name, Prebuilt) VALUES (@c, 'Pf browse', 1)", "@c", category);
			// Gives the browse its own fixed URL with the FixedGuidedBrowse content type, separate
			// from the category's.
			_program.Sql("INSERT INTO FixedUrl (SiteId, Url, ContentType, ContentId) VALUES (@s, '/tour-pf-browse', @t, @b)", "@s", _siteId, "@t", (int)ContentType.FixedGuidedBrowse, "@b", browse);
			// Host is on the first level with the selection list type. Clonality is on the third
			// level with the indexed list type, so the prebuilt page shows clonality options under
			// a letter index.
			_program.Sql("INSERT INTO GuidedBrowseSearchGroup (GuidedBrowseId, GuidedBrowseType, SearchGroupId, NavigationLevel, ListType, Name) VALUES (@b, @t, @h, @first, @selection, 'Pf Host'), (@b, @t, @cl, @none, @indexed, 'Pf Clonality')",
				"@b", browse, "@t", (int)GuidedBrowseType.Fixed, "@h", host, "@cl", clonality, "@first", (int)NavigationLevel.First, "@none", (int)NavigationLevel.Third, "@selection", (int)ListType.Selection, "@indexed", (int)ListType.Indexed);
			// This parameter type, unlike the fixed index test's, links the category to the browse
			// through CategoryFixedGuidedBrowsePermutations.
			_program.Sql("INSERT INTO CategoryParameter (CategoryId, ParameterType, ParameterValue) VALUES (@c, @p, @v)", "@c", category, "@p", (int)ParameterType.CategoryFixedGuidedBrowsePermutations, "@v", browse.ToString());
			string fixedPage = "/tour-fixed?fgbid=" + browse;

			string index = Body("/tour-prebuilt-fixed-index?catid=" + category);
			// Here each primary option sits in its own entry inside a nested list, with no
			// combination list beneath it. Pf Mouse is listed before Pf Rabbit.
			Assert.Contains("<ul class=\"fgbList\"><ul><li><div class=\"firstLevelLink\"><a href=\"" + fixedPage + "&amp;gbmis=all&amp;gbcgi=1&amp;gbspi=0&amp;soids=" + mouse + "\" title=\"Pf Mouse\"><div class=\"firstLevelName\">Pf Mouse</div></a></div></li>"
				+ "<li><div class=\"firstLevelLink\"><a href=\"" + fixedPage + "&amp;gbmis=all&amp;gbcgi=1&amp;gbspi=0&amp;soids=" + rabbit + "\" title=\"Pf Rabbit\">", index);
			Assert.DoesNotContain("Pf Llama", index);

			string page = Body("/tour-prebuilt-fixed?fgbid=" + browse + "&gbmis=M&soids=" + rabbit);
			// The letter index holds only M, marked active because gbmis=M was requested.
			// Polyclonal is absent from the page entirely.
			Assert.Contains("<ul><li><a href=\"" + fixedPage + "&amp;gbmis=M&amp;gbcgi=0&amp;gbspi=0&amp;soids=" + rabbit + "\" class=\"index_letter active\">M</a></li></ul>", page);
			// The soids path puts the clonality id before the host id and the slug follows that
			// order, while the title names Rabbit first.
			Assert.Contains("<a href=\"/pfu/" + fixedUrl + "/soids/" + mono + "," + rabbit + "/pf-antibodies/monoclonal-pf-rabbit\" title=\"Pf Rabbit Monoclonal\" class=\"category_result\">Pf Rabbit Monoclonal</a>", page);
			Assert.DoesNotContain("Polyclonal", page);

			// Without a letter no segment matches: the page keeps its index and lists no results.
			string noLetter = Body("/tour-prebuilt-fixed?fgbid=" + browse + "&soids=" + rabbit);
			// The letter index is still rendered when no gbmis is given.
			Assert.Contains(">M</a></li></ul>", noLetter);
			// No letter selects no segment, so no result links are produced.
			Assert.DoesNotContain("category_result", noLetter);
		}
	}
}
