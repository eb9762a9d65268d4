/*
 * Integration tests for the product matrix pages. Each test seeds its own categories, vendors,
 * products and module pages with raw SQL through the shared ProgramFixture. It then requests the
 * running program under one host name and asserts on the returned HTML or AJAX result. The
 * constructor builds the site and its lead and click-through actions only when NewSite reports a
 * new site, so later test instances reuse that site. The helpers insert rows and return their ids,
 * which the tests join into URLs, query parameter names and expected markup.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using VerticalPlatform.Core.Data.Entities;
using Xunit;

namespace ObmeMex.Tests
{
	/// <summary>The product matrix (vertical and horizontal), the category element grid and the vendor grid.</summary>
	[Collection("program")]
	public class MatrixTests
	{
		/// <summary>
		/// Passed with every request so the program resolves the site created for this host.
		/// </summary>
		private const string Host = "matrix.local";
		private readonly ProgramFixture _program;
		/// <summary>
		/// Filled by NewSite's out parameter; every insert below scopes its rows to this site.
		/// </summary>
		private readonly int _siteId;

		public MatrixTests(ProgramFixture program)
		{
			_program = program;
			// xUnit builds a new instance for each test, so this guard keeps the actions from
			// being inserted once per test.
			if (_program.NewSite(Host, "mesh", out _siteId))
			{
				// Two lead-form actions and one click-through action, named as the matrix modules
				// look them up.
				_program.Sql("INSERT INTO Action (SiteId, ActionType, Name) VALUES (@s, @l, 'PrimaryLeadForm'), (@s, @l, 'CategoryLeadForm'), (@s, @c, 'FeaturedProductClickThrough')",
					"@s", _siteId, "@l", (int)ActionType.LeadForm, "@c", (int)ActionType.ClickThrough);
			}
		}

		/// <summary>
		/// Builds a page at the given URL that holds one instance of the named module in
		/// ContentPane, plus optional settings. The returned instance id is what the matrix appends
		/// to its paging and sorting parameters, for example "vmpi_" + id or "sortby_" + id.
		/// </summary>
		private int Page(string module, string url, params string[] settings)
		{
			int page = _program.Sql("INSERT INTO Page (SiteId, Name, Title, Url, Template) VALUES (@s, @n, @n, @u, '~/Templates/Default.ascx')", "@s", _siteId, "@n", module + url, "@u", url);
			// A new ModuleDefinition row is inserted on every call, even when the module name
			// repeats.
			int definition = _program.Sql("INSERT INTO ModuleDefinition (Name, Path) VALUES (@n, @p)", "@n", module, "@p", "~/Modules/Matrix/" + module + ".ascx");
			int instance = _program.Sql("INSERT INTO ModuleInstance (PageId, ModuleDefinitionId, Pane, Title) VALUES (@p, @d, 'ContentPane', @n)", "@p", page, "@d", definition, "@n", module);
			// Settings are read as name/value pairs, so {"PageSize", "2"} gives one row; an odd
			// trailing name has no value and is skipped.
			for (int i = 0; i + 1 < settings.Length; i += 2)
				_program.Sql("INSERT INTO ModuleInstanceSetting (ModuleInstanceId, Name, Value) VALUES (@m, @n, @v)", "@m", instance, "@n", settings[i], "@v", settings[i + 1]);
			return instance;
		}

		private int Category(string name)
		{
			return _program.Sql("INSERT INTO Category (SiteId, Name) VALUES (@s, @n)", "@s", _siteId, "@n", name);
		}

		private int Vendor(string name, int rank = (int)VendorRank.Standard)
		{
			return _program.Sql("INSERT INTO Vendor (SiteId, Name, Rank) VALUES (@s, @n, @r)", "@s", _siteId, "@n", name, "@r", rank);
		}

		/// <summary>
		/// Each product gets exactly one category link and one vendor, which is its manufacturer
		/// with leads enabled. Both the matrix and the vendor grid depend on these links.
		/// </summary>
		private int Product(int category, int vendor, string name, string catalog, int rank = (int)Rank.standard)
		{
			int product = _program.Sql("INSERT INTO Product (SiteId, Name, CatalogNumber, Rank) VALUES (@s, @n, @c, @r)", "@s", _siteId, "@n", name, "@c", catalog, "@r", rank);
			_program.Sql("INSERT INTO ProductCategoryLink (ProductId, CategoryId) VALUES (@p, @c)", "@p", product, "@c", category);
			_program.Sql("INSERT INTO ProductVendor (ProductId, VendorId, IsManufacturer, LeadEnabled) VALUES (@p, @v, 1, 1)", "@p", product, "@v", vendor);
			return product;
		}

		/// <summary>
		/// Collects the text of every "url fn" anchor in page order, up to the next tag, so tests
		/// can compare the listed product names as an exact array.
		/// </summary>
		private string[] Listed(string path)
		{
			return Regex.Matches(_program.Body(path, Host), "class=\"url fn\">([^<]*)<").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
		}

		[Fact]
		public void MatrixListsFeaturedFirstThenPagesAndSorts()
		{
			// Gamma is featured and Zulu's. Alpha is Zulu's and carries the matrix specification.
			// Beta is Aard's, so a sort by vendor name puts it ahead of Zulu's products.
			int category = Category("Mx Kits");
			int aard = Vendor("Aard Mx"), zulu = Vendor("Zulu Mx");
			Product(category, zulu, "Mx Gamma", "G-MESH", ProductRank.Featured);
			int alpha = Product(category, zulu, "Mx Alpha", "A-MESH");
			Product(category, aard, "Mx Beta", "B-MESH");
			int type = _program.Sql("INSERT INTO SpecificationType (SpecType) VALUES ('Host Mx')");
			_program.Sql("INSERT INTO CategorySpecificationType (CategoryId, SpecificationTypeId) VALUES (@c, @t)", "@c", category, "@t", type);
			// DisplayOption.Matrix puts the value in the matrix, and the CategorySpecificationType
			// link above ties the spec type to the category, so "Rabbit Mx" is expected on the
			// page.
			_program.Sql("INSERT INTO Specification (ContentType, ContentId, SpecificationTypeId, SpecificationValue, DisplayOptions) VALUES (@ct, @p, @t, 'Rabbit Mx', @o)",
				"@ct", (int)ContentType.Product, "@p", alpha, "@t", type, "@o", DisplayOption.Matrix);
			// A page size of 2 over three products forces a second page.
			int module = Page("Matrix", "/mesh-kits", "PageSize", "2");
			string path = "/mesh-kits?catid=" + category;

			string body = _program.Body(path, Host);
			// (?s) lets '.' cross line breaks. The featured bar must come before the ordinary
			// listing.
			Assert.Matches("(?s)featuredProductBar.*Mx Gamma.*Mx Alpha", body);
			Assert.Contains("Rabbit Mx", body);
			Assert.Contains("Showing 2 of 3 products", body);
			// With a page size of 2, Gamma and Alpha fill page one, so page two holds Beta alone.
			// The asserts also expect Gamma to stay first under either sort, with one slot left: a
			// vendor sort gives it to Aard's Beta, and a descending product sort puts Beta above
			// Alpha.
			Assert.Equal(new[] { "Mx Beta" }, Listed(path + "&vmpi_" + module + "=2"));
			Assert.Equal(new[] { "Mx Gamma", "Mx Beta" }, Listed(path + "&sortby_" + module + "=Vendor"));
			Assert.Equal(new[] { "Mx Gamma", "Mx Beta" }, Listed(path + "&sortby_" + module + "=Product&sob_" + module + "=desc"));
		}

		private void CategoryParameter(int category, ParameterType type, string value)
		{
			_program.Sql("INSERT INTO CategoryParameter (CategoryId, ParameterType, ParameterValue) VALUES (@c, @t, @v)", "@c", category, "@t", (int)type, "@v", value);
		}

		[Fact]
		public void SearchesGoThroughTheSearchServerWithVendorComparisonAndColumnLayout()
		{
			// IsSearchCategory sends the listing through the search path that the page's
			// MatrixEnableElasticSearch setting switches on.
			int search = _program.Sql("INSERT INTO Category (SiteId, Name, IsSearchCategory) VALUES (@s, 'Mx Search', 1)", "@s", _siteId);
			int acme = Vendor("Acme Es"), zulu = Vendor("Zulu Es");
			Product(search, acme, "Es Kinase one", "ES-1");
			Product(search, acme, "Es Kinase two", "ES-2");
			Product(search, acme, "Es Kinase three", "ES-4");
			Product(search, zulu, "Es Ligase", "ES-3");
			// Vendor comparison groups the category's products under their suppliers.
			CategoryParameter(search, ParameterType.MatrixVendorComparisonEnabled, "True");
			Page("Matrix", "/mesh-search", "MatrixEnableElasticSearch", "True");
			int plain = Category("Mx Plain");
			Product(plain, acme, "Pl Kinase", "PL-1");
			Product(plain, zulu, "Pl Ligase", "PL-2");
			// Here the plain category turns off missing products and asks for the column-based
			// vertical layout, which renders as a matrixTable.
			CategoryParameter(plain, ParameterType.MatrixDisplayMissingProducts, "False");
			CategoryParameter(plain, ParameterType.VerticalMatrixIsColumnBased, "True");

			string compared = _program.Body("/mesh-search?catid=" + search, Host);
			// Acme's three products and Zulu's one make 2 suppliers and 4 products.
			Assert.Contains("Showing 2 of 2 suppliers (4 products total)", compared);
			// Each supplier heads its own group: its first two products, then "+ See More" for the rest.
			Assert.Matches("(?s)class=\"vendorRow module standard\">\\s*<ul class=\"vendor\">\\s*<li><h6>\\s*Acme Es\\s*</h6>.*View All \\(3\\).*Es Kinase one.*Es Kinase two.*\\+ See More \\(1\\).*<h6>\\s*Zulu Es\\s*</h6>.*Es Ligase", compared);
			// Only two products per supplier are shown, so Acme's third is behind "+ See More (1)"
			// and not in the markup.
			Assert.DoesNotContain("Es Kinase three", compared);

			// The search text "kinase" must keep Pl Kinase and drop Pl Ligase.
			string searched = _program.Body("/mesh-search?catid=" + plain + "&search=kinase", Host);
			Assert.Contains("<table class=\"matrixTable\">", searched);
			Assert.Contains("Pl Kinase", searched);
			Assert.DoesNotContain("Pl Ligase", searched);
			// Search text with an '&' is passed to the product page encoded in the one "pda" value.
			Product(plain, zulu, "Pl Salt & Buffer", "PL-3");
			Assert.Contains("|salt+%26+buffer\"", _program.Body("/mesh-search?catid=" + plain + "&search=salt+%26+buffer", Host));

			// Featured vendors are chosen among the products that the category's default search text finds.
			int featured = _program.Sql("INSERT INTO Category (SiteId, Name, IsSearchCategory) VALUES (@s, 'Mx Featured', 1)", "@s", _siteId);
			Product(featured, acme, "Fx Ligase one", "FX-1", ProductRank.Featured);
			Product(featured, acme, "Fx Ligase two", "FX-2", ProductRank.Featured);
			Product(featured, zulu, "Fx Kinase", "FX-3", ProductRank.Featured);
			CategoryParameter(featured, ParameterType.MatrixVendorComparisonEnabled, "True");
			// Only one featured product may be shown, and the default search text "kinase" matches
			// only Zulu's Fx Kinase. So it wins over Acme's two featured ligases.
			CategoryParameter(featured, ParameterType.CategoryNumberOfFeaturedProducts, "1");
			CategoryParameter(featured, ParameterType.SearchText, "kinase");
			Assert.Matches("(?s)featuredProductBar.*Fx Kinase", _program.Body("/mesh-search?catid=" + featured, Host));
		}

		/// <summary>
		/// Posts the arguments as JSON to the AJAX web service method. A non-200 status fails the
		/// test with the response text in the message. Otherwise it returns the HTML string found
		/// under the ASMX "d" wrapper.
		/// </summary>
		private string Call(string method, object arguments)
		{
			HttpResponseMessage response = _program.Post("/WebServices/AjaxService.asmx/" + method, new StringContent(JObject.FromObject(arguments).ToString(), Encoding.UTF8, "application/json"), Host);
			string text = response.Content.ReadAsStringAsync().Result;
			Assert.True(response.StatusCode == HttpStatusCode.OK, method + ": " + text);
			return (string)JObject.Parse(text)["d"];
		}

		[Fact]
		public void RowExpansionReturnsTheCompressionGroupsAndTheirChildProducts()
		{
			int category = Category("Mx Sizes");
			int vendor = Vendor("Sizes Mx");
			// The parent and its two sizes all sit in the category; the compression group below
			// ties the sizes to the parent.
			int parent = Product(category, vendor, "Mx Kit", "KIT-MESH");
			int small = Product(category, vendor, "Mx Kit 50", "KIT-50");
			int large = Product(category, vendor, "Mx Kit 100", "KIT-100");
			int group = _program.Sql("INSERT INTO CompressionGroup (CategoryId, GroupTitle) VALUES (@c, 'Mx sizes')", "@c", category);
			_program.Sql("INSERT INTO ProductCompressionGroup (CompressionGroupId, ParentProductId, ChildProductId) VALUES (@g, @p, @s), (@g, @p, @l)", "@g", group, "@p", parent, "@s", small, "@l", large);
			int module = Page("Matrix", "/mesh-sizes");
			int matrixType = (int)MatrixTypes.ProductCompression;

			// searchOptionIds is sent empty, so no option filter applies.
			string groups = Call("GetCompressedGroupsHtml", new { categoryId = category, parentProductId = parent, rowIndex = 1, moduleInstanceId = module, matrixType, searchOptionIds = "" });
			Assert.Contains("Mx sizes", groups);
			// The asserts expect a count of 2 (the two children) to come before the group title.
			Assert.Matches("(?s)2 .*Mx sizes", groups);
			// The expansion markup carries an id joined from category, parent, group, module
			// instance and matrix type, in that order and separated by '_'.
			Assert.Contains(category + "_" + parent + "_" + group + "_" + module + "_" + matrixType, groups);

			string children = Call("GetCompressedProductHtml", new { categoryId = category, productId = parent, groupId = group, moduleInstanceId = module, matrixType, childProductIds = "" });
			Assert.Matches("(?s)class=\"url fn\">Mx Kit 50</a>.*class=\"url fn\">Mx Kit 100</a>", children);
			// Only the group's children are returned, not the parent row.
			Assert.DoesNotContain(">Mx Kit</a>", children);
		}

		[Fact]
		public void CompareShowsTheChosenProductsSideBySide()
		{
			int category = Category("Mx Compare");
			int vendor = Vendor("Cmp Mx");
			int one = Product(category, vendor, "Mx One", "ONE-MESH");
			int two = Product(category, vendor, "Mx Two", "TWO-MESH");
			Product(category, vendor, "Mx Three", "THREE-MESH");
			Page("HorizontalMatrix", "/mesh-compare");

			// The compare parameter lists the chosen product ids, comma-separated. Mx Three is in
			// the category but not chosen.
			string body = _program.Body("/mesh-compare?catid=" + category + "&compare=" + one + "," + two, Host);
			// Both the names row and the catalog numbers row must keep the order of the compare
			// list.
			Assert.Matches("<td class=\"productColumn\">Mx One</td><td class=\"productColumn\">Mx Two</td>", body);
			Assert.Matches("<td class=\"productColumn\">ONE-MESH</td><td class=\"productColumn\">TWO-MESH</td>", body);
			Assert.DoesNotContain("Mx Three", body);
		}

		[Fact]
		public void CategoryElementsAndVendorsAreListedInTheirOrder()
		{
			int category = Category("Mx Grid");
			// The rows are inserted with SortOrder 2 first, so the asserted order can only come
			// from SortOrder.
			_program.Sql("INSERT INTO CategoryMatrixElement (CategoryId, Information, SortOrder) VALUES (@c, 'Second Mx', 2), (@c, 'First Mx', 1)", "@c", category);
			// Able is alphabetically first but has no rank, and Zed is featured. This lets the
			// default rank order and the name sort be told apart.
			int plain = Vendor("Able Mx", (int)VendorRank.None), featured = Vendor("Zed Mx", (int)VendorRank.Featured);
			Product(category, plain, "Mx Grid One", "GR-1");
			Product(category, featured, "Mx Grid Two", "GR-2");
			// Gives Able a contact with an address and a phone for the vendor grid to show.
			int contact = _program.Sql("INSERT INTO Contact (ContactEntityType, EntityId) VALUES (@t, @v)", "@t", (int)ContactEntityType.Vendor, "@v", plain);
			_program.Sql("INSERT INTO Address (ContactId, Address1, City, PostalCode) VALUES (@c, '1 Lab Way', 'Bern', '3000')", "@c", contact);
			_program.Sql("INSERT INTO Phone (ContactId, Number) VALUES (@c, '555-0108')", "@c", contact);
			Page("CategoryMatrix", "/mesh-elements");
			Page("VendorMatrix", "/mesh-vendors");

			Assert.Matches("(?s)<td>First Mx</td>.*<td>Second Mx</td>", _program.Body("/mesh-elements?catid=" + category, Host));
			string byRank = _program.Body("/mesh-vendors?catid=" + category, Host);
			Assert.Matches("(?s)Zed Mx.*Able Mx", byRank);
			// The address parts are joined with ", " and end with a space before the closing tag.
			Assert.Contains("<p>1 Lab Way, Bern, 3000 </p>", byRank);
			Assert.Contains("555-0108", byRank);
			Assert.Matches("(?s)Able Mx.*Zed Mx", _program.Body("/mesh-vendors?catid=" + category + "&sortby=Name", Host));
			// A catid that matches no category leaves both grids empty.
			Assert.DoesNotContain("First Mx", _program.Body("/mesh-elements?catid=" + (category + 100000), Host));
			// Adding 100000 gives an id with no category row on this site.
			Assert.DoesNotContain("Able Mx", _program.Body("/mesh-vendors?catid=" + (category + 100000), Host));
		}
	}
}
