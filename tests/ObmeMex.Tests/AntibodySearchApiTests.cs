/*
 * Drives the antibody-search JSON API end to end. Each test inserts rows through the fixture's Sql
 * helper, then parses the body that /api/antibodysearch/v1/<operation> returns for this class's
 * host. The constructor seeds the category, a country, two specification types, a referral action
 * and a default search aspect, but only when NewSite returns true, so later test instances on the
 * same site reuse those rows. Every name a test creates carries that instance's random token, so
 * prefix and keyword searches skip rows left by other tests. Responses keep the body under "b",
 * header values under "h", errors under "e" and vendor summaries under "v".
 */
using System;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using VerticalPlatform.Core.Data.Entities;
using Xunit;

namespace ObmeMex.Tests
{
	/// <summary>The antibody-search API over HTTP, searching through the Elasticsearch stand-in.</summary>
	[Collection("program")]
	public class AntibodySearchApiTests
	{
		/// <summary>
		/// Host header sent with every request and the host handed to NewSite, so all API calls
		/// resolve to this class's site.
		/// </summary>
		private const string Host = "apitest.local";
		/// <summary>
		/// The category is inserted with this fixed id rather than a generated one, so the API's
		/// configured category and the rows Product and Group link to are the same.
		/// </summary>
		private const int CategoryId = 1000; // web.config's antibodySearchCategoryId
		private readonly ProgramFixture _program;
		private readonly int _siteId;
		/// <summary>
		/// "zq" plus the first eight hex digits of a fresh GUID, for example "zq3f9a01c2". xUnit
		/// builds a new instance for each test, so each test gets its own token and its prefix
		/// searches match only its own products.
		/// </summary>
		private readonly string _token = "zq" + Guid.NewGuid().ToString("N").Substring(0, 8);

		public AntibodySearchApiTests(ProgramFixture program)
		{
			_program = program;
			// The site-wide seed rows go in only on the call that returns true; repeating them on
			// every test would insert duplicate categories and specification types.
			if (_program.NewSite(Host, "3301", out _siteId))
			{
				_program.Sql("INSERT INTO Category (Id, SiteId, Name, IsSearchCategory) VALUES (@c, @s, 'Antibodies', 1)", "@c", CategoryId, "@s", _siteId);
				_program.Sql("INSERT INTO Country (Name, IsoCode, Flag1) VALUES ('United States', 'US', 1)");
				// "Product Name" takes the fixed id 10194 because the competitor test writes
				// specifications against that id directly.
				_program.Sql("INSERT INTO SpecificationType (Id, SpecType) VALUES (10194, 'Product Name')");
				// Sql returns the new row's id here, and the Host type is linked to the category
				// so that Host specifications count as the category's specifications.
				int host = _program.Sql("INSERT INTO SpecificationType (SpecType) VALUES ('Host')");
				_program.Sql("INSERT INTO CategorySpecificationType (CategoryId, SpecificationTypeId) VALUES (@c, @t)", "@c", CategoryId, "@t", host);
				_program.Sql("INSERT INTO Action (SiteId, ActionType, Name) VALUES (@s, @t, 'SupplierPage')", "@s", _siteId, "@t", (int)ActionType.Referral);
				_program.Sql("INSERT INTO CategorySearchAspect (CategoryId, AspectName) VALUES (@c, 'Primary')", "@c", CategoryId);
			}
		}

		/// <summary>
		/// Creates a vendor on this site and returns its id; tests put the token in the name so
		/// vendor-name assertions stay unique.
		/// </summary>
		private int Vendor(string name)
		{
			return _program.Sql("INSERT INTO Vendor (SiteId, Name) VALUES (@s, @n)", "@s", _siteId, "@n", name);
		}

		/// <summary>A product of the antibody category made by the vendor, with search options and a Host specification.</summary>
		private int Product(string name, int vendorId, string host = null, params int[] optionIds)
		{
			// The catalog number is the name plus "-cat" through SQL concatenation, so "X
			// original" gets "X original-cat"; the competitor test searches by that value.
			int id = _program.Sql("INSERT INTO Product (SiteId, Name, CatalogNumber) VALUES (@s, @n, @n || '-cat')", "@s", _siteId, "@n", name);
			_program.Sql("INSERT INTO ProductCategoryLink (ProductId, CategoryId) VALUES (@p, @c)", "@p", id, "@c", CategoryId);
			_program.Sql("INSERT INTO ProductVendor (ProductId, VendorId, IsManufacturer) VALUES (@p, @v, 1)", "@p", id, "@v", vendorId);
			// The Host specification is written only when a host is given, with the ProductDetail
			// display mode. Its type id is looked up by name because the constructor let the
			// database generate it.
			if (host != null)
				_program.Sql("INSERT INTO Specification (ContentType, ContentId, SpecificationTypeId, SpecificationValue, DisplayOptions) VALUES (@t, @p, (SELECT Id FROM SpecificationType WHERE SpecType = 'Host'), @v, @o)", "@t", (int)ContentType.Product, "@p", id, "@v", host, "@o", (int)SpecificationDisplayMode.ProductDetail);
			foreach (int option in optionIds)
				_program.Sql("INSERT INTO ProductSearchOption (ProductId, SearchOptionId) VALUES (@p, @o)", "@p", id, "@o", option);
			return id;
		}

		/// <summary>
		/// Links the new group to the category and numbers its options 1, 2, … in argument order;
		/// categorydetails is expected to list options in this order.
		/// </summary>
		private int Group(string name, params string[] options)
		{
			int group = _program.Sql("INSERT INTO SearchGroup (Name) VALUES (@n)", "@n", name);
			_program.Sql("INSERT INTO CategorySearchGroup (CategoryId, SearchGroupId, SearchSortOrder) VALUES (@c, @g, 1)", "@c", CategoryId, "@g", group);
			for (int i = 0; i < options.Length; i++)
				_program.Sql("INSERT INTO SearchOption (SearchGroupId, Name, SortOrder) VALUES (@g, @n, @o)", "@g", group, "@n", options[i], "@o", i + 1);
			return group;
		}

		/// <summary>
		/// Finds an option id by group and name; Convert.ToInt32 accepts whatever numeric type the
		/// scalar query returns.
		/// </summary>
		private int Option(int group, string name)
		{
			return Convert.ToInt32(_program.Scalar("SELECT Id FROM SearchOption WHERE SearchGroupId = @g AND Name = @n", "@g", group, "@n", name));
		}

		/// <summary>
		/// Parses the response as a JSON object, so a body that is not JSON fails the test at this
		/// point rather than at an assertion.
		/// </summary>
		private JObject Api(string operationAndQuery)
		{
			return JObject.Parse(_program.Body("/api/antibodysearch/v1/" + operationAndQuery, Host, "application/json"));
		}

		[Fact]
		public void SuggestListsCategoryProductNamesWithThePrefixOfTheVendors()
		{
			int a = Vendor("A " + _token), b = Vendor("B " + _token);
			Product(_token + " beta", a);
			Product(_token + " alpha", b);
			Product(_token + " gamma", a);
			Product("x" + _token, a);

			// Expected names come back sorted, not in insert order, and "x"+token is left out
			// because it does not start with the prefix. With vendors=a only beta and gamma
			// remain, since alpha belongs to b.
			Assert.Equal(new[] { _token + " alpha", _token + " beta", _token + " gamma" }, Api("suggest?prefix=" + _token).Value<JArray>("b").Values<string>());
			Assert.Equal(new[] { _token + " beta", _token + " gamma" }, Api("suggest?prefix=" + _token + "&vendors=" + a).Value<JArray>("b").Values<string>());
		}

		[Fact]
		public void CategoryDetailsListsSearchableGroupsWithOptionsOrError100()
		{
			int group = Group("Host " + _token, "Rabbit", "Mouse");
			int v = Vendor("V " + _token);
			Product(_token, v, null, Option(group, "Mouse"));

			// Single picks this test's group out of the groups other tests have attached to the
			// shared category. The vendors filter narrows the options to those the vendor's
			// products use, here only Mouse.
			JToken doc = Api("categorydetails").Value<JArray>("b").Single(g => (int)g["gi"] == group);
			Assert.Equal("Host " + _token, (string)doc["gn"]);
			Assert.Equal(new[] { "Rabbit", "Mouse" }, doc["sos"].Select(o => (string)o["on"]));
			doc = Api("categorydetails?vendors=" + v).Value<JArray>("b").Single(g => (int)g["gi"] == group);
			Assert.Equal(new[] { Option(group, "Mouse") }, doc["sos"].Select(o => (int)o["oi"]));

			// With the category no longer a search category the API answers error_id 100 and no
			// "b". The finally block restores the flag because every other test on the site
			// depends on it.
			_program.Sql("UPDATE Category SET IsSearchCategory = 0 WHERE Id = @c", "@c", CategoryId);
			try
			{
				JObject error = Api("categorydetails");
				Assert.Equal(100, (int)error["e"][0]["error_id"]);
				Assert.Null(error["b"]);
			}
			finally
			{
				_program.Sql("UPDATE Category SET IsSearchCategory = 1 WHERE Id = @c", "@c", CategoryId);
			}
		}

		[Fact]
		public void SearchPagesMatchingProductsAndCompressesByVendor()
		{
			int group = Group("Clonality " + _token, "Mono", "Poly");
			int a = Vendor("A " + _token), b = Vendor("B " + _token);
			int p1 = Product("Anti " + _token + " one", a, "Rabbit", Option(group, "Mono"));
			int p2 = Product("Anti " + _token + " two", a, "Goat", Option(group, "Poly"));
			int p3 = Product("Anti " + _token + " three", b, "Mouse", Option(group, "Mono"));
			Product("Other product", b, "Mouse", Option(group, "Mono"));
			_program.Sql("INSERT INTO ActionUrl (ActionId, ContentType, ContentId, Url) VALUES ((SELECT Id FROM Action WHERE SiteId = @s), @t, @p, 'http://supplier.example/p1')", "@s", _siteId, "@t", (int)ContentType.Product, "@p", p1);
			_program.Sql("UPDATE Product SET Rank = @r WHERE Id = @p", "@r", ProductRank.Featured, "@p", p2); // featured rank; the category shows 1 featured item
			_program.Sql("INSERT INTO CategoryParameter (CategoryId, ParameterType, ParameterValue) VALUES (@c, @t, '1')", "@c", CategoryId, "@t", (int)ParameterType.FeaturedItemCount);

			// "anti <token>" matches the three token products but not "Other product". The page
			// count "pc" is read as a string, and only p2 carries the featured flag because it has
			// the featured rank and the category allows one featured item.
			JObject all = Api("search?keyword=anti%20" + _token);
			Assert.Equal("3", (string)all["h"]["pc"]);
			Assert.Equal(new[] { p1, p2, p3 }, all["b"].Select(p => (int)p["pid"]).OrderBy(i => i));
			JToken one = all["b"].Single(p => (int)p["pid"] == p1);
			Assert.Equal("Rabbit", (string)one["specs"].Single(s => (string)s["n"] == "Host")["v"]);
			Assert.Equal("http://supplier.example/p1", (string)one["surl"]);
			Assert.Equal("A " + _token, (string)one["vendor"]);
			Assert.Equal(new[] { p2 }, all["b"].Where(p => (bool)p["featured"]).Select(p => (int)p["pid"]));

			// Three filters at once: the Mono option drops p2 (Poly) and vendor a drops p3, so
			// only p1 is left.
			JObject mono = Api("search?keyword=" + _token + "&options=" + Option(group, "Mono") + "&vendors=" + a);
			Assert.Equal(new[] { p1 }, mono["b"].Select(p => (int)p["pid"]));

			// A search aspect linked to the Mono option restricts results to Mono products
			// regardless of vendor, so p1 and p3 match and p2 does not.
			int aspect = _program.Sql("INSERT INTO CategorySearchAspect (CategoryId, AspectName) VALUES (@c, @n)", "@c", CategoryId, "@n", "Mono " + _token);
			_program.Sql("INSERT INTO CategorySearchAspectContent (SearchAspectId, SearchOptionId) VALUES (@a, @o)", "@a", aspect, "@o", Option(group, "Mono"));
			Assert.Equal(new[] { p1, p3 }, Api("search?keyword=" + _token + "&searchAspectId=" + aspect)["b"].Select(p => (int)p["pid"]).OrderBy(i => i));

			// Compressing by vendor gives one "v" entry per vendor with its product count, a with
			// 2 and b with 1. Featuring b puts p3 first, while "pc" still counts products, not
			// vendors. Without compression "v" is absent.
			JObject compressed = Api("search?keyword=" + _token + "&compressVendors=true&feature=" + b);
			Assert.Equal(new[] { a + ":2", b + ":1" }, compressed["v"].Select(v => v["id"] + ":" + v["vpc"]));
			Assert.Equal(p3, (int)compressed["b"][0]["pid"]);
			Assert.Equal("3", (string)compressed["h"]["pc"]);
			Assert.Null(Api("search?keyword=" + _token + "&compressVendors=false&feature=" + b)["v"]);

			// Eleven vendors at ten a page, both A and B featured: page two shows the one vendor page one had no room for.
			var more = Enumerable.Range(1, 9).Select(i => Product("Anti " + _token + " more " + i, Vendor("More " + i + " " + _token))).ToList();
			// Pages one and two are collected and compared, sorted, against all twelve product
			// ids. This shows that no product is dropped or shown twice across the two pages,
			// including A's second product.
			var shown = new[] { 1, 2 }.SelectMany(page => Api("search?keyword=" + _token + "&compressVendors=true&feature=" + a + "," + b + "&page=" + page)["b"]).Select(p => (int)p["pid"]);
			Assert.Equal(new[] { p1, p2, p3 }.Concat(more).OrderBy(i => i), shown.OrderBy(i => i));
		}

		[Fact]
		public void ProductDetailsGiveVendorImageSpecsPriceAndOptionsOrError200()
		{
			int group = Group("Reactivity " + _token, "Human");
			int v = Vendor("V " + _token);
			int p = Product(_token + " detail", v, "Rabbit", Option(group, "Human"));
			// The US country row comes from the constructor seed; the price below is stored for
			// that country and is expected back as "pp" 12.5.
			int us = Convert.ToInt32(_program.Scalar("SELECT Id FROM Country WHERE IsoCode = 'US'"));
			_program.Sql("INSERT INTO ProductPrice (ProductId, VendorId, CountryId, Price) VALUES (@p, @v, @c, 12.5)", "@p", p, "@v", v, "@c", us);
			_program.Sql("INSERT INTO ProductParameter (ProductId, ParameterType, ParameterValue) VALUES (@p, @t, 'On')", "@p", p, "@t", (int)ParameterType.ProductIsConsumable);
			int url = _program.Sql("INSERT INTO Url (UrlText) VALUES ('http://vendor.example')");
			int contact = _program.Sql("INSERT INTO Contact (ContactEntityType, EntityId) VALUES (@t, @v)", "@t", (int)ContactEntityType.Vendor, "@v", v);
			_program.Sql("INSERT INTO Website (ContactId, UrlId) VALUES (@c, @u)", "@c", contact, "@u", url);
			// The vendor image path is built from the site id, the enum name of
			// ContentType.Manufacturer plus "s", and the vendor id. For site 3 and vendor 42 this
			// gives "/Media/3/Manufacturers/42_Medium.jpg".
			string image = "/Media/" + _siteId + "/" + VerticalPlatform.Core.Data.Entities.ContentType.Manufacturer + "s/" + v + "_Medium.jpg";
			// The image file is put in place before the request and deleted in the finally block,
			// so it does not outlive this test.
			string file = ProgramFixture.WebFile(image.Substring(1), "jpg");
			try
			{
				JObject doc = (JObject)Api("product?pid=" + p)["b"];
				Assert.Equal(_token + " detail", (string)doc["name"]);
				Assert.Equal("V " + _token, (string)doc["vendor"]);
				Assert.Equal("http://vendor.example", (string)doc["vurl"]);
				Assert.Equal(image, (string)doc["vimg"]);
				Assert.Equal("Rabbit", (string)doc["specs"].Single(s => (string)s["n"] == "Host")["v"]);
				Assert.Equal(12.5m, (decimal)doc["pp"]);
				// "sg" and "so" are objects keyed by group id and option id as strings, mapping to
				// their names.
				Assert.Equal("Reactivity " + _token, (string)doc["sg"][group.ToString()]);
				Assert.Equal("Human", (string)doc["so"][Option(group, "Human").ToString()]);
				// The expected aspect list is read from the database in id order, because other
				// tests add aspects to the same category. An example value is "Primary,Mono zq…".
				Assert.Equal(_program.Scalar("SELECT group_concat(AspectName, ',') FROM (SELECT AspectName FROM CategorySearchAspect WHERE CategoryId = @c ORDER BY Id)", "@c", CategoryId), (string)doc["pcsa"]);
			}
			finally
			{
				ProgramFixture.Remove(file);
			}

			// A pid that is not a number answers error_id 200 instead of a body.
			Assert.Equal(200, (int)Api("product?pid=abc")["e"][0]["error_id"]);
		}

		[Fact]
		public void ProductListGivesEachProductsDetails()
		{
			int v = Vendor("V " + _token);
			int p1 = Product(_token + " first", v), p2 = Product(_token + " second", v);
			// Names come back in the order the pids were given (p2, then p1), not in id order.
			Assert.Equal(new[] { _token + " second", _token + " first" }, Api("productlist?pids=" + p2 + "," + p1)["b"].Select(d => (string)d["name"]));
		}

		[Fact]
		public void CompetitorFindsVendorsProductsSharingTheCatalogProductsOptionsOrError300()
		{
			int clonality = Group("Clonality " + _token, "Mono", "Poly"), host = Group("Host " + _token, "Rabbit", "Goat");
			int own = Vendor("Own " + _token), rival = Vendor("Rival " + _token);
			// The catalog product uses Mono and Rabbit and gets a Product Name specification (type
			// 10194), from which the search works out the competitors.
			int catalog = Product("Anti " + _token + " original", own, null, Option(clonality, "Mono"), Option(host, "Rabbit"));
			_program.Sql("INSERT INTO Specification (ContentType, ContentId, SpecificationTypeId, SpecificationValue) VALUES (@t, @p, 10194, @n)", "@t", (int)ContentType.Product, "@p", catalog, "@n", "Anti " + _token);
			int match = Product("Anti " + _token + " rival", rival, null, Option(clonality, "Mono"), Option(host, "Goat"));
			Product("Anti " + _token + " poly", rival, null, Option(clonality, "Poly"), Option(host, "Rabbit"));

			// Only the clonality group has to match, so the rival Mono/Goat product is found and
			// the rival Poly/Rabbit product is not. "h.so" echoes the matched option id.
			JObject found = Api("competitor?catalog=" + Uri.EscapeDataString("Anti " + _token + " original-cat") + "&groups=" + clonality + "&vendors=" + rival + "&page=1");
			Assert.Equal(new[] { match }, found["b"].Select(p => (int)p["pid"]));
			Assert.Equal(Option(clonality, "Mono").ToString(), (string)found["h"]["so"]);
			// A catalog number that no product has answers error_id 300.
			Assert.Equal(300, (int)Api("competitor?catalog=none" + _token + "&groups=" + clonality + "&vendors=" + rival)["e"][0]["error_id"]);
		}

		[Fact]
		public void UnknownOperationIsEmptyAndOtherPathsAnswer501()
		{
			// A name that is not a known operation gives an empty JSON object; the bare prefix
			// with no operation answers 501 Not Implemented.
			Assert.Equal("{}", _program.Get("/api/antibodysearch/v1/nothing", Host).Content.ReadAsStringAsync().Result);
			Assert.Equal(HttpStatusCode.NotImplemented, _program.Get("/api/antibodysearch/v1/", Host).StatusCode);
		}
	}
}
