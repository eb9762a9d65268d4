/*
 * Integration tests for the vendor profile, product detail and related pages, product tables and
 * lists, reviews and secondary leads on one shared site. The constructor builds that site once:
 * home page, lead form page, primary lead action, registration form and login page. Each test adds
 * its own pages, modules and rows through raw SQL with the fixture's AddPage and AddModule. It
 * then requests pages, or posts forms as a signed-in Browser, and checks the HTML, redirects and
 * database rows. PostMultipart rebuilds a page's form as multipart data so a review image can be
 * uploaded.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using VerticalPlatform.Core.Data.Entities;
using Xunit;

namespace ObmeMex.Tests
{
	/// <summary>Vendor profile, product detail, related products, reviews and secondary leads.</summary>
	[Collection("program")]
	public class ProductVendorPagesTests
	{
		/// <summary>
		/// Passed with every request so the program resolves the site created for this host.
		/// </summary>
		private const string Host = "products.local";
		private readonly ProgramFixture _program;
		private readonly int _siteId;
		/// <summary>
		/// Static because only the constructor run that creates the site fills it; later instances
		/// skip that block and still need the registration form when they register users.
		/// </summary>
		private static int[] _registration;

		public ProductVendorPagesTests(ProgramFixture program)
		{
			_program = program;
			if (_program.NewSite(Host, "shop", out _siteId))
			{
				// The returned home page id becomes the site's HomepageId.
				_program.Sql("UPDATE Site SET HomepageId = @p WHERE Id = @s", "@p", _program.AddPage(_siteId, "Home", "/", "Home Shop", sorted: true), "@s", _siteId);
				// Request Quote, Ask a question and service contact links are expected to point at
				// this /lead-shop page.
				_program.AddPage(_siteId, "LeadForm", "/lead-shop", "Lead", sorted: true);
				// Tests later find this action by its name to check the ltid value in lead links
				// and the LeadTypeId of new leads.
				_program.Sql("INSERT INTO Action (SiteId, ActionType, Name) VALUES (@s, @t, 'PrimaryLeadForm')", "@s", _siteId, "@t", (int)ActionType.LeadForm);
				_registration = SignInTests.RegistrationForm(_program, _siteId);
				// Register signs users up through this /login-shop page, using the password reset
				// and register-link settings turned on here.
				_program.AddModule(_program.AddPage(_siteId, "LoginRegister", "/login-shop", "Sign in", sorted: true), "Login/LoginRegister", "ContentPane", null, "LoginRegister", sorted: true, "DisplayLoginRegisterPasswordReset", "True", "LoginRegisterModuleIsShowRegisterLink", "True");
			}
		}

		/// <summary>
		/// Gives a content item a fixed URL on the site. Links to that item are then expected to
		/// use it (for example /anti-cd4-shop); a product with no fixed URL renders with an empty
		/// href.
		/// </summary>
		private void FixedUrl(ContentType type, int id, string url)
		{
			_program.Sql("INSERT INTO FixedUrl (SiteId, Url, ContentType, ContentId) VALUES (@s, @u, @t, @i)", "@s", _siteId, "@u", url, "@t", (int)type, "@i", id);
		}

		private void VendorParameter(int vendor, ParameterType type, string value)
		{
			_program.Sql("INSERT INTO VendorParameter (VendorId, ParameterType, ParameterValue) VALUES (@v, @t, @x)", "@v", vendor, "@t", (int)type, "@x", value);
		}

		/// <summary>
		/// Unlike the matrix tests, these products carry no catalog number or rank. Each one is
		/// linked to one vendor, as manufacturer with leads enabled, and to one category.
		/// </summary>
		private int Product(string name, int vendor, int category)
		{
			int product = _program.Sql("INSERT INTO Product (SiteId, Name) VALUES (@s, @n)", "@s", _siteId, "@n", name);
			_program.Sql("INSERT INTO ProductVendor (ProductId, VendorId, IsManufacturer, LeadEnabled) VALUES (@p, @v, 1, 1)", "@p", product, "@v", vendor);
			_program.Sql("INSERT INTO ProductCategoryLink (ProductId, CategoryId) VALUES (@p, @c)", "@p", product, "@c", category);
			return product;
		}

		/// <summary>
		/// Used instead of Assert.Matches so a failure prints the pattern and the whole page body.
		/// </summary>
		private static void Match(string pattern, string body)
		{
			Assert.True(Regex.IsMatch(body, pattern), pattern + "\n" + body);
		}

		[Fact]
		public void VendorProfileShowsDetailSummaryContentCategoriesSpecsSearchFilterFeaturedAndOfficeSetup()
		{
			// All the vendor profile modules sit in one pane of one page, so a single request
			// checks them together.
			int page = _program.AddPage(_siteId, "VendorProfile", "/vendor-shop", "Vendor", sorted: true);
			_program.AddModule(page, "VendorDetail/VendorDetail", "ContentPane", null, "VendorDetail", sorted: true, "DisplayProductCategories", "True");
			_program.AddModule(page, "VendorDetail/VendorSummary", "ContentPane", null, "VendorSummary", sorted: true);
			_program.AddModule(page, "VendorDetail/VendorTopContent", "ContentPane", null, "VendorTopContent", sorted: true);
			_program.AddModule(page, "VendorDetail/VendorProductCategory", "ContentPane", null, "VendorProductCategory", sorted: true, "VendorProductCategoryMaxCount", "5", "DisplayAllProductCategories", "True");
			_program.AddModule(page, "VendorDetail/VendorDetailSpecification", "ContentPane", null, "VendorDetailSpecification", sorted: true);
			_program.AddModule(page, "VendorDetail/VendorSearchBox", "ContentPane", null, "VendorSearchBox", sorted: true);
			_program.AddModule(page, "VendorDetail/VendorFilteringList", "ContentPane", null, "VendorFilteringList", sorted: true);
			_program.AddModule(page, "VendorDetail/FeaturedVendors", "ContentPane", null, "FeaturedVendors", sorted: true, "FeaturedVendorsToDisplay", "3");
			_program.AddModule(page, "VendorDetail/OfficeSetup", "ContentPane", null, "OfficeSetup", sorted: true, "OfficeSetupLeadType", "Lab setup", "OfficeSetupShowVendorDescription", "True");

			// The "##" in the description splits it into the read-more excerpt and the hidden
			// rest, as checked by the readmore assert below.
			int parent = _program.Sql("INSERT INTO Vendor (SiteId, Name, Description) VALUES (@s, 'Acme Shop', 'Antibodies since 1990##Read the rest')", "@s", _siteId);
			// The child vendor owns Anti-CD4 through ParentVendorId. Its own name must not appear
			// on the parent's profile.
			int child = _program.Sql("INSERT INTO Vendor (SiteId, Name, ParentVendorId) VALUES (@s, 'Acme Europe Shop', @p)", "@s", _siteId, "@p", parent);
			// The display settings are flags OR-ed together and stored as the decimal string of
			// their integer value.
			VendorParameter(parent, ParameterType.VendorProfileDisplaySettings, ((int)(VendorProfileDisplaySettings.VendorDetail | VendorProfileDisplaySettings.Summary | VendorProfileDisplaySettings.CustomVendorPage
				| VendorProfileDisplaySettings.VendorProductCategory | VendorProfileDisplaySettings.ShowProductSpecifications | VendorProfileDisplaySettings.VendorSearchBox | VendorProfileDisplaySettings.TabbedProfile)).ToString());
			VendorParameter(parent, ParameterType.VendorSummary, "<p>Summary of Acme</p>");
			VendorParameter(parent, ParameterType.ProfileBlurb, "Blurb of Acme");
			int contact = _program.Sql("INSERT INTO Contact (ContactEntityType, EntityId) VALUES (@t, @v)", "@t", (int)ContactEntityType.Vendor, "@v", parent);
			_program.Sql("INSERT INTO Address (ContactId, Address1, City, State, PostalCode) VALUES (@c, '1 Main St', 'Springfield', 'IL', '62701')", "@c", contact);
			_program.Sql("INSERT INTO Phone (ContactId, Number) VALUES (@c, '555-0100')", "@c", contact);
			_program.Sql("INSERT INTO Email (ContactId, EmailAddress) VALUES (@c, 'sales@acme.example')", "@c", contact);
			int site = _program.Sql("INSERT INTO Url (UrlText, UrlName) VALUES ('http://acme.example', 'acme.example')");
			_program.Sql("INSERT INTO Website (ContactId, UrlId, ContactType) VALUES (@c, @u, @t)", "@c", contact, "@u", site, "@t", (int)ContactType.Website);

			int antibodies = _program.Sql("INSERT INTO Category (SiteId, Name, MatrixType) VALUES (@s, 'Antibodies Shop', @m)", "@s", _siteId, "@m", (int)MatrixType.Product);
			int product = Product("Anti-CD4 Shop", child, antibodies);
			FixedUrl(ContentType.ProductDirectoryCategory, antibodies, "/directory-shop/antibodies");
			FixedUrl(ContentType.Category, antibodies, "/antibodies-shop");
			FixedUrl(ContentType.Product, product, "/anti-cd4-shop");
			FixedUrl(ContentType.Vendor, parent, "/acme-shop");
			// Top content entries are "id,contentType,number", joined by '|'. The asserts expect
			// the category (number 1) to be listed before the product (number 2).
			VendorParameter(parent, ParameterType.VendorTopContent, product + "," + (int)ContentType.Product + ",2|" + antibodies + "," + (int)ContentType.Category + ",1");
			int founded = _program.Sql("INSERT INTO SpecificationType (SpecType) VALUES ('Founded')");
			_program.Sql("INSERT INTO Specification (ContentType, ContentId, SpecificationTypeId, SpecificationValue, DisplayOptions) VALUES (@t, @v, @s, '1990', @o)",
				"@t", (int)ContentType.Vendor, "@v", parent, "@s", founded, "@o", (int)SpecificationDisplayOption.Trade);
			// The OfficeSetup action is linked to the vendor's setup description. A lead-form
			// action with the same name comes next, matching the module's OfficeSetupLeadType
			// setting.
			int action = _program.Sql("INSERT INTO Action (SiteId, ActionType, Name) VALUES (@s, @t, 'Lab setup')", "@s", _siteId, "@t", (int)ActionType.OfficeSetup);
			_program.Sql("INSERT INTO Action (SiteId, ActionType, Name) VALUES (@s, @t, 'Lab setup')", "@s", _siteId, "@t", (int)ActionType.LeadForm);
			_program.Sql("INSERT INTO VendorOfficeSetup (VendorId, ActionId, SiteId, Description) VALUES (@v, @a, @s, 'Benches and hoods')", "@v", parent, "@a", action, "@s", _siteId);

			Product("Anti-CD8 Shop", parent, antibodies);

			// vids marks the parent as selected: its filter checkbox renders checked and the top
			// content links carry ?vids=.
			string body = _program.Body("/vendor-shop?vendor=" + parent + "&catid=" + antibodies + "&vids=" + parent, Host);
			Match("<h5 class=\"fn org\">\\s*Acme Shop\\s*</h5><div class=\"adr\">\\s*<div class=\"address1\">\\s*1 Main St\\s*</div><span class=\"locality\">Springfield</span>, <span class=\"region\" title=\"IL\">IL</span> <span class=\"postal-code\">62701</span>", body);
			Match("<span class=\"type\">Phone</span>: 555-0100<br />[^<]*</div><div class=\"email\">\\s*Email: sales@acme.example", body);
			Match("<a target=\"_blank\" href=\"http://acme.example\" class=\"fn url external clickthrough\"[^>]*>acme.example</a>", body);
			Assert.Contains("<p class=\"readmore-excerpt\">Antibodies since 1990</p><p class=\"readmore-desc\" style=\"display:none;\">Read the rest</p>", body);
			// The directory link takes the ProductDirectoryCategory fixed URL and appends the
			// vendor id.
			Assert.Contains("<li><a href=\"/directory-shop/antibodies?vendor=" + parent + "\" title=\"Antibodies Shop\">Antibodies Shop</a></li>", body);
			Assert.Contains("class=\"vendorSummary\"><p>Summary of Acme</p></div>", body);
			Match("<a href=\"/antibodies-shop\\?vids=" + parent + "\">Antibodies Shop</a>\\s*</h6></li><li class=\"vendorTopContentType product\"><h6 class=\"vendorTopContentTitle\">\\s*<a href=\"/anti-cd4-shop\\?vids=" + parent + "\">", body);
			Match("Related Product Categories[\\s\\S]*<a href=\"/antibodies-shop\\?vendor=" + parent + "\" title=\"Antibodies Shop\">", body);
			Assert.Contains("<span class=\"label_header\">Founded</span><span>1990</span>", body);
			Assert.Contains("placeholder=\"Search for &quot;Acme Shop&quot; products", body);
			Assert.Contains("<li><input value=\"" + parent + "\" type=\"checkbox\" checked=\"True\" />Acme Shop</li>", body);
			Assert.Contains("<a href=\"/acme-shop\" title=\"Acme Shop\" rel=\"bookmark\">Acme Shop</a>", body);
			Match("<input class=\"osVendor\" id=\"chkVendorList_" + parent + "\" value=\"" + parent + "\" type=\"checkbox\" />[\\s\\S]*Benches and hoods", body);
			Assert.DoesNotContain("Acme Europe Shop", body);

			// A vendor that is switched off (or whose parent is) is not found.
			_program.AddPage(_siteId, "PageNotFoundError", "/not-found-shop", "Not found", sorted: true);
			// Only the parent is disabled. The request below is for the child, so the child is
			// turned away because of its parent.
			_program.Sql("UPDATE Vendor SET Enabled = 0 WHERE Id = @v", "@v", parent);
			HttpResponseMessage off = _program.Get("/vendor-shop?vendor=" + child, Host);
			// A 302 to the PageNotFoundError page is expected instead of the profile.
			Assert.Equal(HttpStatusCode.Found, off.StatusCode);
			Assert.Equal("/not-found-shop", off.Headers.Location.OriginalString);
		}

		[Fact]
		public void RelatedProductsGridPagesTheManufacturersOtherProducts()
		{
			int page = _program.AddPage(_siteId, "ProductRelated", "/related-shop", "Related", sorted: true);
			// A page size of 2 puts Kit B and Kit C on the first page and Kit D on the second.
			_program.AddModule(page, "RelatedProduct/RelatedProduct", "ContentPane", null, "RelatedProduct", sorted: true, "RelatedProductModulePageSize", "2");
			int vendor = _program.Sql("INSERT INTO Vendor (SiteId, Name) VALUES (@s, 'Bio Akin')", "@s", _siteId);
			int other = _program.Sql("INSERT INTO Vendor (SiteId, Name) VALUES (@s, 'Other Akin')", "@s", _siteId);
			int category = _program.Sql("INSERT INTO Category (SiteId, Name) VALUES (@s, 'Kits Akin')", "@s", _siteId);
			int product = Product("Kit A Akin", vendor, category);
			foreach (string name in new[] { "Kit B Akin", "Kit C Akin", "Kit D Akin" })
				FixedUrl(ContentType.Product, Product(name, vendor, category), "/" + name.Replace(' ', '-'));
			// Kit E belongs to another vendor, so it must not appear among this manufacturer's
			// other products.
			Product("Kit E Akin", other, category);

			// Kit A is the product being viewed, so only its siblings B, C and D are candidates.
			string body = _program.Body("/related-shop?pid=" + product + "&catid=" + category + "&vendor=" + vendor, Host);
			Match("<a href=\"/Kit-B-Akin\" class=\"url fn\">Kit B Akin from Bio Akin</a>[\\s\\S]*<a href=\"/Kit-C-Akin\" class=\"url fn\">Kit C Akin from Bio Akin</a>", body);
			Assert.DoesNotContain("Kit D Akin", body);
			Assert.DoesNotContain("Kit E Akin", body);
			Assert.Contains("title=\"Next Page\"", body);
			// ppi=2 selects the second page, which holds only Kit D.
			body = _program.Body("/related-shop?pid=" + product + "&catid=" + category + "&vendor=" + vendor + "&ppi=2", Host);
			Assert.Contains("Kit D Akin from Bio Akin", body);
			Assert.DoesNotContain("Kit B Akin", body);
		}

		[Fact]
		public void ProductDetailPageShowsTheProductsModulesAndRecordsTheView()
		{
			int page = _program.AddPage(_siteId, "ProductDetail", "/product-shop", "Product", sorted: true);
			// The detail modules are made children of this anchor-link container, which builds the
			// sticky anchor list asserted later.
			int container = _program.AddModule(page, "../Containers/AnchorLinkContainer/AnchorLinkContainer", "ContentPane", null, "AnchorLinkContainer", sorted: true);
			// Every module receives the same two settings; each module reads only the ones it
			// uses.
			foreach (string module in new[] { "ProductDetailSpecification", "ProductImageGallery", "ProductDescription", "ProductRating", "RequestInformation", "Questionnaire", "ProductContactInformation", "StickyHeaders", "ProductSharing", "ProductCategoryMatrixLink", "SelectedProducts" })
				_program.Sql("UPDATE ModuleInstance SET ParentId = @c WHERE Id = @m", "@c", container,
					"@m", _program.AddModule(page, "ProductDetail/" + module, "ContentPane", null, module, sorted: true, "ProductRatingDisplayStatus", "True", "StickyHeaderContentType", ((int)ContentType.Product).ToString()));
			_program.AddPage(_siteId, "ReviewTypeList", "/review-types-shop", "Review types", sorted: true);
			// The Questionnaire action's title gives the "Ask a question" link text. The
			// same-named lead-form action and QuestionnaireLeadEnabled below make the link point
			// at the lead form.
			_program.Sql("INSERT INTO Action (SiteId, ActionType, Name, Title) VALUES (@s, @t, 'AskHue', 'Ask a question')", "@s", _siteId, "@t", (int)ActionType.Questionnaire);
			_program.Sql("INSERT INTO Action (SiteId, ActionType, Name) VALUES (@s, @t, 'AskHue')", "@s", _siteId, "@t", (int)ActionType.LeadForm);
			int vendor = _program.Sql("INSERT INTO Vendor (SiteId, Name) VALUES (@s, 'Cell Hue')", "@s", _siteId);
			int category = _program.Sql("INSERT INTO Category (SiteId, Name) VALUES (@s, 'Stains Hue')", "@s", _siteId);
			FixedUrl(ContentType.Category, category, "/stains-hue");
			int product = Product("Blue Stain Hue", vendor, category);
			FixedUrl(ContentType.Product, product, "/blue-stain-hue");
			int primary = System.Convert.ToInt32(_program.Scalar("SELECT Id FROM Action WHERE SiteId = @s AND Name = 'PrimaryLeadForm'", "@s", _siteId));
			// Linking the primary lead action to the product as its default is what puts
			// ltid=primary in the Request Quote URL.
			_program.Sql("INSERT INTO ActionContent (ActionId, ContentType, ContentId, IsDefault) VALUES (@a, @t, @p, 1)", "@a", primary, "@t", (int)ContentType.Product, "@p", product);
			_program.Sql("INSERT INTO ProductParameter (ProductId, ParameterType, ParameterValue) VALUES (@p, @t, '1')", "@p", product, "@t", (int)ParameterType.DisplayPriceDetails);
			VendorParameter(vendor, ParameterType.ProductGetQuote, "1");
			int currency = _program.Sql("INSERT INTO Currency (Symbol) VALUES ('$')");
			// A price of 120 with the '$' currency is expected to render as "$120.00" next to the
			// Request Quote button.
			_program.Sql("INSERT INTO ProductPrice (ProductId, VendorId, CountryId, Price, CurrencyId) VALUES (@p, @v, @c, 120, @cu)", "@p", product, "@v", vendor, "@c", _program.Sql("INSERT INTO Country (Name) VALUES ('Hueland')"), "@cu", currency);
			_program.Sql("UPDATE ProductVendor SET QuestionnaireLeadEnabled = 1 WHERE ProductId = @p", "@p", product);
			int description = _program.Sql("INSERT INTO SpecificationType (SpecType) VALUES ('description')");
			_program.Sql("INSERT INTO Specification (ContentType, ContentId, SpecificationTypeId, SpecificationValue) VALUES (@t, @p, @s, 'Stains nuclei blue.')",
				"@t", (int)ContentType.Product, "@p", product, "@s", description);
			// Votes of 4 and 5 give the ratingValue 4.5 and reviewCount 2 asserted below.
			foreach (int vote in new[] { 4, 5 })
				_program.Sql("INSERT INTO ContentRatingVote (SiteId, ContentType, ContentId, Rating) VALUES (@s, @t, @p, @r)", "@s", _siteId, "@t", (int)ContentType.Product, "@p", product, "@r", vote);
			int contact = _program.Sql("INSERT INTO Contact (ContactEntityType, EntityId) VALUES (@t, @v)", "@t", (int)ContactEntityType.Vendor, "@v", vendor);
			_program.Sql("INSERT INTO Phone (ContactId, Number) VALUES (@c, '555-0142')", "@c", contact);
			// The image is expected to be served from /Media/{siteId}/Images/cells.jpg at 400x300.
			int media = _program.Sql("INSERT INTO MultimediaEntry (Title, MediaItemName, MultimediaType) VALUES ('Stained cells', 'cells.jpg', @t)", "@t", (int)MultimediaType.Image);
			_program.Sql("INSERT INTO ProductMultimediaItem (ProductId, MultimediaEntryId) VALUES (@p, @m)", "@p", product, "@m", media);

			// The redirect target for a product id that does not exist.
			_program.AddPage(_siteId, "ProductsUnavailable", "/unavailable-shop", "Unavailable", sorted: true);
			string body = _program.Body("/product-shop?pid=" + product + "&catid=" + category, Host);
			Assert.Contains("<li class=\"productDetailSpecRow clearfix\"><span class=\"label_header\">Item</span><span itemprop=\"name\">Blue Stain Hue</span></li>", body);
			Assert.Contains("<span class=\"label_header\">Price</span><span class=\"price\">$120.00<a href=\"/lead-shop?vendor=" + vendor + "&amp;cids=" + product + "&amp;ltid=" + primary + "&amp;catid=" + category + "\" class=\"button primary action-1\">Request Quote</a></span>", body);
			Assert.Contains("title=\"Request Quote\" class=\"button primary actionButton\">Request Quote</a></span><p>Request Quote from <br/>Cell Hue for <br/>Blue Stain Hue</p>", body);
			Assert.Contains("<a class=\"twitter-share-button\" href=\"//twitter.com/share\" data-url=\"http://" + Host + "/blue-stain-hue\"", body);
			Assert.Contains("<li><img itemprop=\"image\" alt=\"Stained cells\" width=\"400px\" height=\"300px\" src=\"/Media/" + _siteId + "/Images/cells.jpg\" /></li>", body);
			Match("<h2>\\s*Description\\s*</h2><div class=\"description\">\\s*Stains nuclei blue.", body);
			Assert.Contains("<meta itemprop=\"ratingValue\" content=\"4.5\" /><meta itemprop=\"reviewCount\" content=\"2\" />", body);
			Assert.Contains("<a href=\"/review-types-shop?", body);
			Match("<a href=\"/lead-shop\\?vendor=" + vendor + "&amp;cids=" + product + "&amp;ltid=\\d+&amp;catid=" + category + "\" title=\"Ask a question\">Ask a question</a>", body);
			Match("<h3 class=\"sticky-header-itemname\">\\s*Blue Stain Hue from Cell Hue\\s*</h3>", body);
			Match("<ul class=\"sticky-anchor-links\">[\\s\\S]*<li><a id=\"\\d+\" href=\"#[^\"]+\">ProductRating</a></li>", body);
			Match("<span class=\"type\">Phone</span>: 555-0142", body);
			Assert.Contains("<a href=\"http://" + Host, body);
			Assert.Contains("/stains-hue\">See More Stains Hue</a>", body);
			Assert.Contains("Select products to compare by checking the boxes next to the items.", body);
			// The page request must record exactly one ContentPageView row for the product. COUNT
			// comes back as a long.
			Assert.Equal(1L, _program.Scalar("SELECT COUNT(*) FROM ContentPageView WHERE ContentId = @p", "@p", product));
			// A plain product link without a category id still shows the product's description.
			Match("<h2>\\s*Description\\s*</h2><div class=\"description\">\\s*Stains nuclei blue.", _program.Body("/product-shop?pid=" + product, Host));

			// An enabled action besides the default one is the secondary action; its URL is the product's own.
			_program.Sql("INSERT INTO CategoryParameter (CategoryId, ParameterType, ParameterValue) VALUES (@c, @t, 'True')", "@c", category, "@t", (int)ParameterType.SecondaryLeadFormEnabled);
			// The click-through action is linked with a SortOrder, not as the default. With
			// SecondaryLeadFormEnabled on the category it becomes the "More Info" link, which uses
			// the ActionUrl set for this product.
			int demo = _program.Sql("INSERT INTO Action (SiteId, ActionType, Name, Title) VALUES (@s, @t, 'DemoHue', 'Book a demo')", "@s", _siteId, "@t", (int)ActionType.ClickThrough);
			_program.Sql("INSERT INTO ActionContent (ActionId, ContentType, ContentId, SortOrder) VALUES (@a, @t, @p, 1)", "@a", demo, "@t", (int)ContentType.Product, "@p", product);
			_program.Sql("INSERT INTO ActionUrl (ActionId, ContentType, ContentId, Url) VALUES (@a, @t, @p, 'http://cell.example/demo')", "@a", demo, "@t", (int)ContentType.Product, "@p", product);

			int specs = _program.AddPage(_siteId, "ProductSpecs", "/specs-shop", "Specs", sorted: true);
			_program.AddModule(specs, "ProductDetail/ProductDetailSpecification", "ContentPane", null, "ProductDetailSpecification", sorted: true);
			_program.AddModule(specs, "ProductDetail/ProductDetail", "ContentPane", null, "ProductDetail", sorted: true);
			// This page shows the specification module in table layout, so the rows render as
			// th/td pairs: Item, Company, then the description spec.
			string table = _program.Body("/specs-shop?pid=" + product + "&catid=" + category, Host);
			Match("<th>Item</th><td>Blue Stain Hue</td>\\s*</tr><tr class=\"productDetailSpecRow alternatingRow\">\\s*<th>Company</th><td>Cell Hue</td>[\\s\\S]*<th>description</th><td>Stains nuclei blue.</td>", table);
			Assert.Contains("<span class=\"label_header\">More Info</span><span class=\"price\"><a href=\"http://cell.example/demo\" class=\"clickthrough action-1\" rel=\"nofollow\" id=\"ct_" + product + "_" + demo + "_", table);
			// The digits around the price separator are matched loosely so the assert does not
			// depend on the server's number format.
			Match("<th>Price</th><td>Cell Hue - [^<\\d]*120[.,]00[^<\\d]*<br /></td>", table);
			// product + 9000 names no product row, so the request is redirected to the
			// ProductsUnavailable page.
			HttpResponseMessage gone = _program.Get("/specs-shop?pid=" + (product + 9000) + "&catid=" + category, Host);
			Assert.Equal(HttpStatusCode.Found, gone.StatusCode);
			Assert.Equal("/unavailable-shop", gone.Headers.Location.OriginalString);
			// The unavailable page itself answers 404.
			Assert.Equal(HttpStatusCode.NotFound, _program.Get("/unavailable-shop", Host).StatusCode);
			// A product that is gone but archived shows its archived specs on the ProductDisabled page.
			_program.Sql("INSERT INTO ArchivedProduct (ProductId, ProductName, CatalogNumber, VendorId, Modified) VALUES (@p, 'Old Stain Hue', 'OS-1', @v, '2025-03-04 00:00:00')", "@p", product + 9000, "@v", vendor);
			_program.AddModule(_program.AddPage(_siteId, "ProductDisabled", "/disabled-shop", "Disabled", sorted: true), "ProductDetail/ProductDetailSpecification", "ContentPane", null, "ProductDetailSpecification", sorted: true);
			string archived = _program.Body("/disabled-shop?pid=" + (product + 9000) + "&catid=" + category, Host);
			Assert.Contains("<span class=\"label_header\">Item</span><span itemprop=\"name\">Old Stain Hue</span>", archived);
			Assert.Contains("<span class=\"label_header\">Catalog Number</span><span itemprop=\"sku\">OS-1</span>", archived);
			// The archived product must not offer a quote request.
			Assert.DoesNotContain("Request Quote", archived);
		}

		[Fact]
		public void LinkedAndModelProductTablesProductListAndServiceDetail()
		{
			int page = _program.AddPage(_siteId, "ProductTables", "/tables-shop", "Tables", sorted: true);
			_program.AddModule(page, "ProductDetail/LinkedProducts", "ContentPane", null, "LinkedProducts", sorted: true);
			_program.AddModule(page, "ProductDetail/ModelProduct", "ContentPane", null, "ModelProduct", sorted: true);
			_program.AddModule(page, "ProductDetail/ServiceDetail", "ContentPane", null, "ServiceDetail", sorted: true);
			_program.AddModule(page, "ProductDetail/GroupedProducts", "ContentPane", null, "GroupedProducts", sorted: true);
			int vendor = _program.Sql("INSERT INTO Vendor (SiteId, Name) VALUES (@s, 'Lab Rack')", "@s", _siteId);
			int category = _program.Sql("INSERT INTO Category (SiteId, Name) VALUES (@s, 'Pipettes Rack')", "@s", _siteId);
			int product = Product("Pipette Rack", vendor, category);
			// These flags turn on the linked products and models tables for the main product.
			_program.Sql("UPDATE Product SET HasRelated = 1, HasModel = 1 WHERE Id = @p", "@p", product);
			int tips = Product("Tips Rack", vendor, category);
			int site = _program.Sql("INSERT INTO Url (UrlText) VALUES ('http://lab.example/tips')");
			// The vendor's website URL becomes the "moreInfo" link on the linked Tips row.
			_program.Sql("INSERT INTO Website (ContactId, UrlId) VALUES (@c, @u)", "@c", _program.Sql("INSERT INTO Contact (ContactEntityType, EntityId) VALUES (@t, @v)", "@t", (int)ContactEntityType.Vendor, "@v", vendor), "@u", site);
			_program.Sql("INSERT INTO ProductToProduct (MainProductId, ProductId) VALUES (@m, @p)", "@m", product, "@p", tips);
			// Old Rack is linked with Enabled = 0 and must be left out of the linked table. It
			// still counts in the category's product list.
			_program.Sql("INSERT INTO ProductToProduct (MainProductId, ProductId, Enabled) VALUES (@m, @p, 0)", "@m", product, "@p", Product("Old Rack", vendor, category));
			int volume = _program.Sql("INSERT INTO SpecificationType (SpecType) VALUES ('Volume')");
			int channels = _program.Sql("INSERT INTO SpecificationType (SpecType) VALUES ('Channels')");
			// The retired P1000 is listed only through its specifications, in a row of its own.
			foreach (string[] model in new[] { new[] { "P10", "PT-10", "10 ul", "1", "1" }, new[] { "P200", "PT-200", "200 ul", "8", "1" }, new[] { "P1000", "PT-1000", "1000 ul", "12", "0" } })
			{
				// The Enabled value is the fifth array element, so P1000 is stored as disabled.
				int id = _program.Sql("INSERT INTO Model (ProductId, Name, CatalogNumber, Enabled) VALUES (@p, @n, @c, @e)", "@p", product, "@n", model[0], "@c", model[1], "@e", model[4]);
				_program.Sql("INSERT INTO Specification (ContentType, ContentId, SpecificationTypeId, SpecificationValue) VALUES (@t, @m, @s, @v)", "@t", (int)ContentType.Model, "@m", id, "@s", volume, "@v", model[2]);
				_program.Sql("INSERT INTO Specification (ContentType, ContentId, SpecificationTypeId, SpecificationValue) VALUES (@t, @m, @s, @v)", "@t", (int)ContentType.Model, "@m", id, "@s", channels, "@v", model[3]);
			}
			// The P20 has no volume: its channel count still stands under Channels.
			int p20 = _program.Sql("INSERT INTO Model (ProductId, Name, CatalogNumber, Enabled) VALUES (@p, 'P20', 'PT-20', 1)", "@p", product);
			_program.Sql("INSERT INTO Specification (ContentType, ContentId, SpecificationTypeId, SpecificationValue) VALUES (@t, @m, @s, '2')", "@t", (int)ContentType.Model, "@m", p20, "@s", channels);

			VendorParameter(vendor, ParameterType.ShowGetQuote, "1");
			int group = _program.Sql("INSERT INTO CompressionGroup (CategoryId, GroupTitle) VALUES (@c, 'Tip sizes')", "@c", category);
			foreach (string tip in new[] { "Tip 10 Rack", "Tip 200 Rack" })
				_program.Sql("INSERT INTO ProductCompressionGroup (CompressionGroupId, ParentProductId, ChildProductId) VALUES (@g, @p, @c)", "@g", group, "@p", product, "@c", Product(tip, vendor, _program.Sql("INSERT INTO Category (SiteId, Name) VALUES (@s, 'Tips Rack')", "@s", _siteId)));
			string body = _program.Body("/tables-shop?pid=" + product + "&catid=" + category, Host);
			Match("<h3 class=\"compGroupTitle\">\\s*Tip sizes\\s*</h3>[\\s\\S]*<td class=\"name\">Tip 10 Rack</td>[\\s\\S]*Request Quote</a>[\\s\\S]*<td class=\"name\">Tip 200 Rack</td>", body);
			Match("<td class=\"item\"><a href=\"\">Tips Rack</a></td><td class=\"catalogNumber\"></td><td class=\"getQuote\"><span[^>]*><a href=\"/lead-shop\\?vendor=" + vendor + "&amp;cids=" + tips + "&amp;ltid=\\d+&amp;catid=" + category + "\" class=\"button primary\" rel=\"nofollow\">Request Quote</a></span></td><td class=\"moreInfo\"><a href=\"http://lab.example/tips\"", body);
			Assert.DoesNotContain("Old Rack", body);
			// Columns follow the spec types in insertion order, Volume then Channels, with a "-"
			// where a model has no value.
			Match("<td>Model Name</td><td>Catalog Number</td><td>Volume</td><td>Channels</td><td>Get&nbsp;Quote</td>\\s*</tr><tr class=\"modelProductRow\">\\s*<td>P10</td><td>PT-10</td><td>10 ul</td><td>1</td><td><span>Inquire</span></td>\\s*</tr>", body);
			Match("<td>P200</td><td>PT-200</td><td>200 ul</td><td>8</td><td><span>Inquire</span></td>\\s*</tr><tr class=\"[^\"]*\">\\s*<td>P20</td><td>PT-20</td><td>-</td><td>2</td><td><span>Inquire</span></td>\\s*</tr>"
				+ "<tr id=\"[^\"]*\">\\s*<td>-</td><td>-</td><td>1000 ul</td><td>12</td>", body);
			// The service detail's contact link carries a ppim value ending in "_0" and the
			// product id as cids.
			Match("title=\"Contact Lab Rack\" href=\"/lead-shop\\?ppim=\\d+_0&amp;cids=" + product + "&amp;ltid=", body);
			Match("<h5 class=\"fn org\">\\s*Lab Rack\\s*</h5>[\\s\\S]*Related Product Categories[\\s\\S]*<li><a title=\"Pipettes Rack\" href>Pipettes Rack</a></li>", body);
			// Without a category id the service detail still shows, its contact link leading to the lead form.
			_program.AddModule(_program.AddPage(_siteId, "ServiceDetail", "/service-shop", "Service", sorted: true), "ProductDetail/ServiceDetail", "ContentPane", null, "ServiceDetail", sorted: true);
			Match("title=\"Contact Lab Rack\" href=\"/lead-shop\\?ppim=\\d+_0&amp;cids=" + product + "&amp;ltid=", _program.Body("/service-shop?pid=" + product, Host));

			int list = _program.AddPage(_siteId, "ProductList", "/list-shop", "List", sorted: true);
			// Lists the category's three products (Pipette, Tips and Old Rack) two per page, with
			// paging and sorting turned on.
			int listModule = _program.AddModule(list, "ProductDetail/ProductList", "ContentPane", null, "ProductList", sorted: true, "ProductListPageSize", "2", "ProductListDisplaySettings", "1|6", "ProductListCategories", category.ToString(), "ProductListEnablePaging", "True", "ProductListSortingParameters", "1");
			body = _program.Body("/list-shop", Host);
			Assert.Contains("<div class=\"pageTitle\">1 - 2 of 3 products.</div>", body);
			// The asserts expect Old Rack before Pipette Rack, with its vendor under the name, and
			// Tips Rack pushed to page two.
			Match(">Old Rack</a>\\s*</div><a class=\"vendorProductList\">Lab Rack</a>[\\s\\S]*>Pipette Rack</a>", body);
			Assert.DoesNotContain(">Tips Rack</a>", body);
			// The page parameter is "plpi" followed directly by the module instance id, with no
			// separator.
			Assert.Contains(">Tips Rack</a>", _program.Body("/list-shop?plpi" + listModule + "=2", Host));

			// Automatic filtering lists the products of the category or vendor the page is opened with.
			_program.AddModule(_program.AddPage(_siteId, "ProductListAuto", "/auto-list-shop", "Auto list", sorted: true), "ProductDetail/ProductList", "ContentPane", null, "ProductList", sorted: true,
				"ProductListPageSize", "2", "ProductListDisplaySettings", "1|6", "ProductListEnablePaging", "True", "ProductListFilteringMethod", "Automatic",
				"ProductListAutomaticFilter", (int)ContentType.Category + "|" + (int)ContentType.Vendor);
			// With catid the list shows the category's 3 products.
			Assert.Contains("<div class=\"pageTitle\">1 - 2 of 3 products.</div>", _program.Body("/auto-list-shop?catid=" + category, Host));
			// With vendor it shows all 5 of Lab Rack's products: Pipette, Tips, Old Rack and the
			// two tip sizes.
			Assert.Contains("<div class=\"pageTitle\">1 - 2 of 5 products.</div>", _program.Body("/auto-list-shop?vendor=" + vendor, Host));
		}

		/// <summary>Posts the page's form back as multipart data (as a browser does with a file input): its hidden and text inputs,
		/// the values given by control id ("id=value"), the file for the file input, and the button whose id ends with buttonId.</summary>
		private static HttpResponseMessage PostMultipart(Browser browser, ProgramFixture program, string host, string url, string page, string buttonId, byte[] file, params string[] values)
		{
			// Only input elements are posted; select and textarea fields are not part of the form
			// built here.
			var content = new MultipartFormDataContent();
			// Each value must contain '=' and name a control id once; a missing '=' or a repeated
			// id throws here.
			var given = values.ToDictionary(v => v.Substring(0, v.IndexOf('=')), v => v.Substring(v.IndexOf('=') + 1));
			foreach (Match input in Regex.Matches(page, "<input\\b[^>]*>"))
			{
				// ASP.NET names nested controls with '$' separators, so the text after the last
				// '$' is the control's own id.
				string name = WebUtility.HtmlDecode(Regex.Match(input.Value, "name=\"([^\"]*)\"").Groups[1].Value);
				string type = Regex.Match(input.Value, "type=\"([^\"]*)\"").Groups[1].Value;
				string id = name.Substring(name.LastIndexOf('$') + 1);
				// Nameless inputs are dropped. Of the submit buttons, only the one whose id ends
				// with buttonId is sent, so the server sees that button pressed.
				if (name.Length == 0 || type == "submit" && !id.EndsWith(buttonId))
					continue;
				if (type == "file")
					content.Add(new ByteArrayContent(file ?? new byte[0]), name, file == null ? string.Empty : "cells.png");
				else
					content.Add(new StringContent(given.ContainsKey(id) ? given[id] : type == "submit" ? "pressed" : WebUtility.HtmlDecode(Regex.Match(input.Value, "value=\"([^\"]*)\"").Groups[1].Value)), name);
			}

			// Redirects are not followed so tests can check the 302. The browser's cookies carry
			// the signed-in session.
			var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = browser.Cookies });
			var request = new HttpRequestMessage(HttpMethod.Post, program.BaseUrl + url) { Content = content };
			// The Host header selects the site, since the request goes to the fixture's base URL.
			request.Headers.Host = host;
			return client.SendAsync(request).GetAwaiter().GetResult();
		}

		[Fact]
		public void SignedInUserWritesAReviewWithAnImageThatTheListsShow()
		{
			_program.AddModule(_program.AddPage(_siteId, "ReviewTypeList", "/review-types-kudo", "Review types", sorted: true), "Reviews/ReviewTypeList", "ContentPane", null, "ReviewTypeList", sorted: true);
			_program.AddModule(_program.AddPage(_siteId, "ReviewForm", "/review-kudo", "Review", sorted: true), "Reviews/ReviewForm", "ContentPane", null, "ReviewForm", sorted: true);
			_program.AddPage(_siteId, "ReviewFormThankYou", "/review-thanks-kudo", "Thanks", sorted: true);
			int listPage = _program.AddPage(_siteId, "ReviewList", "/reviews-kudo", "Reviews", sorted: true);
			_program.AddModule(listPage, "Reviews/ReviewList", "ContentPane", null, "ReviewList", sorted: true, "ReviewListDisplaySetting", "3,2,5,6,1", "WriteAReviewLinkLocation", "1", "ReviewListThumbnailSize", "1");
			_program.AddModule(_program.AddPage(_siteId, "ReviewDetail", "/review-detail-kudo", "Review", sorted: true), "Reviews/ReviewImageGallery", "ContentPane", null, "ReviewImageGallery", sorted: true);
			int vendor = _program.Sql("INSERT INTO Vendor (SiteId, Name) VALUES (@s, 'Scope Kudo')", "@s", _siteId);
			int product = Product("Microscope Kudo", vendor, _program.Sql("INSERT INTO Category (SiteId, Name) VALUES (@s, 'Optics Kudo')", "@s", _siteId));
			int type = _program.Sql("INSERT INTO ReviewType (SiteId, Title, Description) VALUES (@s, 'Product review', 'Tell us about a product')", "@s", _siteId);
			// The second review type is disabled and must be missing from the type list.
			_program.Sql("INSERT INTO ReviewType (SiteId, Title) VALUES (@s, 'Hidden type')", "@s", _siteId);
			_program.Sql("UPDATE ReviewType SET Enabled = 0 WHERE Title = 'Hidden type'");
			// Page 1: title (required), rating, product, e-mail and first name; page 2: summary and image.
			var fields = new[] { new { Text = "Title", Type = FieldType.TextBox, Predefined = (int?)null }, new { Text = "Rating", Type = FieldType.TextBox, Predefined = (int?)null },
				new { Text = "Product", Type = FieldType.TextBox, Predefined = (int?)null }, new { Text = "Email", Type = FieldType.TextBox, Predefined = (int?)VerticalPlatform.Core.Constants.PredefinedFieldType.Email },
				new { Text = "Name", Type = FieldType.TextBox, Predefined = (int?)VerticalPlatform.Core.Constants.PredefinedFieldType.FirstName }, new { Text = "Next", Type = FieldType.Button, Predefined = (int?)9 },
				new { Text = "Summary", Type = FieldType.TextBox, Predefined = (int?)null }, new { Text = "Image", Type = FieldType.FileUpload, Predefined = (int?)null },
				new { Text = "Send", Type = FieldType.Button, Predefined = (int?)9 } };
			// Inserts one Field row per entry and keeps the ids in the same order as fields, so
			// ids[i] matches fields[i].
			int[] ids = fields.Select(f => _program.Sql("INSERT INTO Field (FieldType, FieldText, PredefinedFieldId) VALUES (@t, @x, @p)", "@t", (int)f.Type, "@x", f.Text, "@p", f.Predefined)).ToArray();
			// Builds the JSON field entries for fields[from] up to fields[to - 1]. Only field 0
			// (Title) is required, and the file upload gets a MaxLength of 500.
			System.Func<int, int, string> json = (from, to) => string.Join(",", Enumerable.Range(from, to - from).Select(i => "{\"Type\":\"Field\",\"Id\":" + ids[i] + ",\"FieldType\":" + (int)fields[i].Type +
				",\"IsRequired\":" + (i == 0 ? "true" : "false") + (fields[i].Type == FieldType.FileUpload ? ",\"MaxLength\":\"500\"" : "") + "}"));
			// The form has two pages: fields 0 to 5 (ending in Next) on "Your review" and fields 6
			// to 8 (ending in Send) on "Details".
			_program.Sql("INSERT INTO Form (ContentType, ContentId, Definition) VALUES (@t, @c, @d)", "@t", (int)ContentType.Review, "@c", type,
				"@d", "{\"Children\":[{\"Type\":\"Page\",\"Title\":\"Your review\",\"Children\":[{\"Type\":\"Panel\",\"Children\":[" + json(0, 6) + "]}]}," +
				"{\"Type\":\"Page\",\"Title\":\"Details\",\"Children\":[{\"Type\":\"Panel\",\"Children\":[" + json(6, 9) + "]}]}]}");

			string types = _program.Body("/review-types-kudo?pid=" + product, Host);
			Assert.Contains(">Product review</a>", types);
			Assert.DoesNotContain("Hidden type", types);
			// The href is HTML-encoded, so "&amp;" is turned back into '&' before the URL is
			// requested.
			string formUrl = Regex.Match(types, "href=\"(/review-kudo[^\"]*)\"").Groups[1].Value.Replace("&amp;", "&");

			Browser browser = SignInTests.Register(_program, Host, _registration, "/login-shop", "ann@kudo.example", "Secret#123", "Ann");
			string page = browser.Body(formUrl);
			// Pressing Next with only a rating leaves the required title empty, so the post must
			// fail validation and store no review.
			HttpResponseMessage refused = PostMultipart(browser, _program, Host, formUrl, page, "_" + ids[5], null, "ctl_" + ids[1] + "=4");
			Assert.Contains("Validation Failed.", Browser.Read(refused));
			Assert.Equal(0L, _program.Scalar("SELECT COUNT(*) FROM Article WHERE ReviewTypeId = @t", "@t", type));
			// With page one filled in, the response is the form's second page, which becomes the
			// page posted next.
			page = Browser.Read(PostMultipart(browser, _program, Host, formUrl, page, "_" + ids[5], null, "ctl_" + ids[0] + "=Sharp optics", "ctl_" + ids[1] + "=4",
				"ctl_" + ids[2] + "=" + product, "ctl_" + ids[3] + "=ann@kudo.example", "ctl_" + ids[4] + "=Ann"));
			Assert.Contains("<h1>Details</h1>", page);
			// The image goes up with the last page, through the form's upload field, to the media server (folder 4 of the site's reviews).
			var png = new System.IO.MemoryStream();
			// A blank 400x300 bitmap saved as PNG is enough for the upload.
			using (var bitmap = new System.Drawing.Bitmap(400, 300))
				bitmap.Save(png, System.Drawing.Imaging.ImageFormat.Png);
			HttpResponseMessage sent = PostMultipart(browser, _program, Host, formUrl, page, "_" + ids[8], png.ToArray(), "ctl_" + ids[6] + "=Crisp at every magnification.");
			// A successful send redirects to the ReviewFormThankYou page.
			Assert.Equal(HttpStatusCode.Found, sent.StatusCode);
			Assert.StartsWith("/review-thanks-kudo", sent.Headers.Location.OriginalString);
			int review = System.Convert.ToInt32(_program.Scalar("SELECT Id FROM Article WHERE Title = 'Sharp optics'"));

			string list = _program.Body("/reviews-kudo?pid=" + product, Host);
			// The image path is the media server URL, then the site name given to NewSite, folder
			// 4, the review id and the file name that PostMultipart sends.
			string image = _program.MediaUrl + "shop/4/" + review + "/cells.png";
			Assert.Contains("<span itemprop=\"name\" class=\"reviewTitle\"><a id=\"" + review + "\" href title=\"Sharp optics\">Sharp optics</a></span>", list);
			// The single review's rating of 4 gives ratingValue 4 and reviewCount 1.
			Assert.Contains("<meta itemprop=\"ratingValue\" content=\"4\" /><meta itemprop=\"reviewCount\" content=\"1\" />", list);
			Assert.Contains("<span itemprop=\"author\" class=\"reviewAuthor\">Ann </span><span itemprop=\"description\" class=\"reviewSynopsis\">Crisp at every magnification.</span>", list);
			Assert.Contains("<img alt=\"Sharp optics\" title=\"Sharp optics\" src=\"" + image + "\" class=\"reviewImage\" />", list);
			string gallery = _program.Body("/review-detail-kudo?aid=" + review, Host);
			Assert.Contains("<img itemprop=\"image\" src=\"" + image + "\" class=\"oneImage\" />", gallery);
		}

		[Fact]
		public void SignedInUserSendsLeadsForProductsOthersAlsoRequested()
		{
			// The thank-you page hosts the module that offers other requested products.
			_program.AddModule(_program.AddPage(_siteId, "LeadFormThankYou", "/thanks-peer", "Thanks", sorted: true), "SecondaryLeads/OtherRequestedProducts", "ContentPane", null, "OtherRequestedProducts", sorted: true);
			_program.AddPage(_siteId, "LeadFormSecondaryThankYou", "/more-thanks-peer", "More thanks", sorted: true);
			int action = System.Convert.ToInt32(_program.Scalar("SELECT Id FROM Action WHERE SiteId = @s AND Name = 'PrimaryLeadForm'", "@s", _siteId));
			int category = _program.Sql("INSERT INTO Category (SiteId, Name) VALUES (@s, 'Pumps Peer')", "@s", _siteId);
			int[] vendors = new[] { "Flow Peer", "Pump Peer", "Valve Peer" }.Select(n => _program.Sql("INSERT INTO Vendor (SiteId, Name) VALUES (@s, @n)", "@s", _siteId, "@n", n)).ToArray();
			int requested = Product("Syringe pump Peer", vendors[0], category);
			int alsoRequested = Product("Peristaltic pump Peer", vendors[1], category);
			int other = Product("Pinch valve Peer", vendors[2], category);
			Product("Unrequested pump Peer", vendors[2], category);
			Browser browser = SignInTests.Register(_program, Host, _registration, "/login-shop", "bob@peer.example", "Secret#123", "Bob");
			int user = System.Convert.ToInt32(_program.Scalar("SELECT Id FROM PublicUser WHERE Email = 'bob@peer.example'"));
			// Inserts a product lead of the primary lead type for any user id and returns the
			// lead's id.
			System.Func<int, int, int> lead = (userId, productId) => _program.Sql("INSERT INTO Lead (SiteId, UserId, ContentType, ContentId, LeadTypeId) VALUES (@s, @u, @t, @p, @a)",
				"@s", _siteId, "@u", userId, "@t", (int)ContentType.Product, "@p", productId, "@a", action);
			int mine = lead(user, requested);
			// Leads from other user ids give the module requests made by other users.
			lead(user + 1000, requested);
			lead(user + 1000, alsoRequested);
			lead(user + 1001, other);

			// lids names the signed-in user's own lead, which the module builds its suggestions
			// from.
			string url = "/thanks-peer?lids=" + mine + "&catid=" + category;
			string page = browser.Body(url);
			Assert.Contains("Users who requested information on Syringe pump Peer also requested information on:", page);
			// Both other products must be offered, and the one with no lead at all must not be.
			Match("chk_pro_" + alsoRequested + "[\\s\\S]*chk_pro_" + other, page);
			Assert.DoesNotContain("Unrequested pump Peer", page);
			// Only alsoRequested is checked. The postback target is the request-other link's
			// control name, taken from its __doPostBack call.
			HttpResponseMessage sent = browser.PostBack(url, page, null, "chk_pro_" + alsoRequested + "=on", "__EVENTTARGET=" + Regex.Match(page, "__doPostBack\\(&#39;([^&]*lbtnRequestOther)&#39;").Groups[1].Value);
			Assert.Equal(HttpStatusCode.Found, sent.StatusCode);
			Assert.StartsWith("/more-thanks-peer?", sent.Headers.Location.OriginalString);
			// Exactly one new lead of the primary type must exist for the checked product.
			Assert.Equal(1L, _program.Scalar("SELECT COUNT(*) FROM Lead WHERE UserId = @u AND ContentId = @p AND LeadTypeId = @a", "@u", user, "@p", alsoRequested, "@a", action));
			// The unchecked product must get no lead for this user.
			Assert.Equal(0L, _program.Scalar("SELECT COUNT(*) FROM Lead WHERE UserId = @u AND ContentId = @p", "@u", user, "@p", other));
		}
	}
}
