using VerticalPlatform.Core.Data;
using VerticalPlatform.Core.Data.Entities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Collections.ParameterCollections;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Entities.Parameters;

namespace VerticalPlatform.Core.Services
{
	public class ProductService : IProductService
	{
		public Vendor GetVendor(int vendorId)
		{
			return Db.Single<Vendor>("SELECT * FROM Vendor WHERE Id = @id", "@id", vendorId);
		}

		/// <summary>The products ("1,2"), in that order; ids without a product are skipped.</summary>
		public ProductCollection GetProducts(string productIds)
		{
			var products = Db.QueryInto<ProductCollection, Product>("SELECT * FROM Product WHERE ',' || @ids || ',' LIKE '%,' || Id || ',%'", "@ids", productIds);
			var order = (productIds ?? string.Empty).Split(',').ToList();
			products.Sort((a, b) => order.IndexOf(a.Id.ToString()).CompareTo(order.IndexOf(b.Id.ToString())));
			return products;
		}

		/// <summary>The product's vendor links.</summary>
		public ProductVendorCollection GetProductVendorsByProductId(int productId)
		{
			return Db.QueryInto<ProductVendorCollection, ProductVendor>("SELECT * FROM ProductVendor WHERE ProductId = @id ORDER BY Id", "@id", productId);
		}

		public void SaveProductTrackingInfo(ProductTrackingInfo info)
		{
			info.Id = Db.Insert("INSERT INTO ProductTrackingInfo (ProductId, CategoryId, VendorId, ActionId, Enabled, Source, IsoCode, UserId, IpAddress, UserAgentName, UserLanguages, ReferringUrl) " +
				"VALUES (@p, @c, @v, @a, @e, @s, @i, @u, @ip, @ua, @ul, @r)", "@p", info.ProductId, "@c", info.CategoryId, "@v", info.VendorId, "@a", info.ActionId, "@e", info.Enabled,
				"@s", info.Source, "@i", info.IsoCode, "@u", info.UserId, "@ip", info.IpAddress, "@ua", info.UserAgentName, "@ul", info.UserLanguages, "@r", info.ReferringUrl);
		}

		public Product GetProduct(int productId)
		{
			return Db.Single<Product>("SELECT * FROM Product WHERE Id = @id", "@id", productId);
		}

		/// <summary>The product of that catalog number on the site of that code; a new Product (Id 0) when none.</summary>
		public Product GetProductByCatalogNumber(string catalogNumber, int siteCode)
		{
			return Db.Single<Product>("SELECT p.* FROM Product p JOIN Site s ON s.Id = p.SiteId WHERE p.CatalogNumber = @catalog AND s.Code = @code",
				"@catalog", catalogNumber, "@code", siteCode.ToString(CultureInfo.InvariantCulture)) ?? new Product();
		}

		/// <summary>Names of the category's enabled products starting with the prefix, by name.</summary>
		public List<string> GetProductsByCategoryIdLikeProductName(int categoryId, string prefix, int maxResults)
		{
			return Db.Query<Product>("SELECT p.* FROM Product p JOIN ProductCategoryLink l ON l.ProductId = p.Id WHERE l.CategoryId = @cat AND p.Enabled = 1 AND p.Name LIKE @prefix || '%' ORDER BY p.Name LIMIT @max",
				"@cat", categoryId, "@prefix", prefix, "@max", maxResults).Select(p => p.Name).ToList();
		}

		/// <summary>The site's enabled products whose name or catalog number holds the text (in any case unless ignoreCase is
		/// false), of the given vendor when there is one, by name; at most maxResults.</summary>
		public ProductCollection GetProductsBySiteIdLikeProductName(int siteId, string text, bool ignoreCase, int? vendorId, int maxResults)
		{
			return Db.QueryInto<ProductCollection, Product>("SELECT * FROM Product WHERE SiteId = @site AND Enabled = 1 AND "
				+ (ignoreCase ? "(Name LIKE '%' || @text || '%' OR CatalogNumber LIKE '%' || @text || '%')" : "(instr(Name, @text) > 0 OR instr(CatalogNumber, @text) > 0)")
				+ " AND (@vendor IS NULL OR Id IN (SELECT ProductId FROM ProductVendor WHERE VendorId = @vendor)) ORDER BY Name LIMIT @max",
				"@site", siteId, "@text", text, "@vendor", vendorId, "@max", maxResults);
		}

		/// <summary>The site's enabled vendors whose name or internal name holds the text, by name; at most maxResults.</summary>
		public VendorCollection GetVendorsBySiteIdLikeVendorName(int siteId, string text, bool ignoreCase, int maxResults)
		{
			return Db.QueryInto<VendorCollection, Vendor>("SELECT * FROM Vendor WHERE SiteId = @site AND Enabled = 1 AND "
				+ (ignoreCase ? "(Name LIKE '%' || @text || '%' OR InternalName LIKE '%' || @text || '%')" : "(instr(Name, @text) > 0 OR instr(InternalName, @text) > 0)")
				+ " ORDER BY Name LIMIT @max", "@site", siteId, "@text", text, "@max", maxResults);
		}

		/// <summary>As GetProductsByCategoryIdLikeProductName, limited to products of the listed vendors ("1,2").</summary>
		public List<string> GetProductsByCategoryIdVendorIdsLikeProductName(int categoryId, string vendorIds, string prefix, int maxResults)
		{
			return Db.Query<Product>("SELECT p.* FROM Product p JOIN ProductCategoryLink l ON l.ProductId = p.Id WHERE l.CategoryId = @cat AND p.Enabled = 1 AND p.Name LIKE @prefix || '%' AND p.Id IN (SELECT ProductId FROM ProductVendor WHERE Enabled = 1 AND ',' || @vendors || ',' LIKE '%,' || VendorId || ',%') ORDER BY p.Name LIMIT @max",
				"@cat", categoryId, "@vendors", vendorIds, "@prefix", prefix, "@max", maxResults).Select(p => p.Name).ToList();
		}

		public VendorCollection GetVendorsByIds(string vendorIds)
		{
			return Db.QueryInto<VendorCollection, Vendor>("SELECT * FROM Vendor WHERE ',' || @ids || ',' LIKE '%,' || Id || ',%'", "@ids", vendorIds);
		}

		/// <summary>The product's manufacturer; null when it has none.</summary>
		public Vendor GetManufacturer(int productId)
		{
			return Db.Single<Vendor>("SELECT v.* FROM Vendor v JOIN ProductVendor pv ON pv.VendorId = v.Id WHERE pv.ProductId = @id AND pv.IsManufacturer = 1 ORDER BY pv.Id LIMIT 1", "@id", productId);
		}

		/// <summary>True when the product's UsAllActionsOff parameter is On.</summary>
		public bool IsAllActionsDisableProduct(int productId)
		{
			return IsOn(Db.Scalar("SELECT ParameterValue FROM ProductParameter WHERE ProductId = @id AND ParameterType = @type", "@id", productId, "@type", ParameterType.UsAllActionsOff));
		}

		/// <summary>True when the vendor's AllActionsDisplayStatus parameter is On.</summary>
		public bool IsAllActionsDisable(int vendorId)
		{
			return IsOn(Db.Scalar("SELECT ParameterValue FROM VendorParameter WHERE VendorId = @id AND ParameterType = @type", "@id", vendorId, "@type", ParameterType.AllActionsDisplayStatus));
		}

		private static bool IsOn(object parameterValue)
		{
			return parameterValue != null && (DisplayStatus)Enum.Parse(typeof(DisplayStatus), parameterValue.ToString()) == DisplayStatus.On;
		}

		/// <summary>The product's enabled vendor links with their vendors and prices (all countries').</summary>
		public ProductVendorInformationCollection GetProductVendorInformationByProductId(int productId)
		{
			var collection = new ProductVendorInformationCollection();
			collection.AddRange(GetProductVendorsInformation(productId.ToString(CultureInfo.InvariantCulture), GeoLocation.World)[0].VendorInformation);
			return collection;
		}

		/// <summary>The enabled vendor links of the listed products ("1,2"), by link id, with their vendors (each read once).</summary>
		private static List<ProductVendorInformation> GetVendorInformation(string productIds)
		{
			const string links = "FROM ProductVendor WHERE Enabled = 1 AND ',' || @ids || ',' LIKE '%,' || ProductId || ',%'";
			Dictionary<int, Vendor> vendors = Db.Query<Vendor>("SELECT * FROM Vendor WHERE Id IN (SELECT VendorId " + links + ")", "@ids", productIds).ToDictionary(v => v.Id);
			return Db.Query<ProductVendor>("SELECT * " + links + " ORDER BY Id", "@ids", productIds)
				.Select(link => new ProductVendorInformation { ProductVendor = link, Vendor = vendors.ContainsKey(link.VendorId) ? vendors[link.VendorId] : null }).ToList();
		}

		/// <summary>Vendor information with prices per product ("1,2"); prices are those of the location's
		/// country (all prices for GeoLocation.World).</summary>
		public ProductVendorsInformationCollection GetProductVendorsInformation(string productIds, GeoLocation location)
		{
			int[] ids = productIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(id => int.Parse(id, CultureInfo.InvariantCulture)).ToArray();
			string idList = string.Join(",", ids);
			List<ProductVendorInformation> vendorInformation = GetVendorInformation(idList);
			List<ProductPrice> prices = Db.Query<ProductPrice>(
				"SELECT pp.* FROM ProductPrice pp JOIN Country c ON c.Id = pp.CountryId WHERE ',' || @ids || ',' LIKE '%,' || pp.ProductId || ',%' AND ((@f1 = 0 AND @f2 = 0 AND @f3 = 0 AND @f4 = 0) OR (c.Flag1 = @f1 AND c.Flag2 = @f2 AND c.Flag3 = @f3 AND c.Flag4 = @f4)) ORDER BY pp.Id",
				"@ids", idList, "@f1", location.Flag1, "@f2", location.Flag2, "@f3", location.Flag3, "@f4", location.Flag4);
			foreach (ProductVendorInformation information in vendorInformation)
			{
				information.PriceInformations.AddRange(prices.Where(p => p.ProductId == information.ProductVendor.ProductId && p.VendorId == information.ProductVendor.VendorId)
					.Select(p => new ProductVendorPriceInformation { Price = p }));
			}

			ILookup<int, ProductVendorInformation> byProduct = vendorInformation.ToLookup(i => i.ProductVendor.ProductId);
			var collection = new ProductVendorsInformationCollection();
			foreach (int productId in ids)
			{
				var information = new ProductVendorsInformation { ProductId = productId };
				information.VendorInformation.AddRange(byProduct[productId]);
				collection.Add(information);
			}

			return collection;
		}

		public Specification GetSpecification(ContentType contentType, int contentId, int specificationTypeId)
		{
			return Db.Single<Specification>("SELECT * FROM Specification WHERE ContentType = @type AND ContentId = @id AND SpecificationTypeId = @spec",
				"@type", contentType, "@id", contentId, "@spec", specificationTypeId);
		}

		/// <summary>Specifications of the products ("1,2") whose types are listed ("5,9").</summary>
		public SpecificationCollection GetSpecifications(string productIds, string specificationTypeIds)
		{
			return Db.QueryInto<SpecificationCollection, Specification>("SELECT * FROM Specification WHERE ContentType = @type AND ',' || @ids || ',' LIKE '%,' || ContentId || ',%' AND ',' || @specs || ',' LIKE '%,' || SpecificationTypeId || ',%' ORDER BY Id",
				"@type", ContentType.Product, "@ids", productIds, "@specs", specificationTypeIds);
		}

		public SpecificationType GetSpecificationType(int specificationTypeId)
		{
			return Db.Single<SpecificationType>("SELECT * FROM SpecificationType WHERE Id = @id", "@id", specificationTypeId);
		}

		/// <summary>The specification types the category uses, in the category's order.</summary>
		public SpecificationTypeCollection GetSpecificationTypeByCategoryId(int categoryId)
		{
			return Db.QueryInto<SpecificationTypeCollection, SpecificationType>("SELECT t.* FROM SpecificationType t JOIN CategorySpecificationType c ON c.SpecificationTypeId = t.Id WHERE c.CategoryId = @id ORDER BY c.Id", "@id", categoryId);
		}

		/// <summary>A content item's specifications with their types.</summary>
		public SpecificationInformationCollection GetSpecificationInformation(ContentType contentType, int contentId)
		{
			var collection = new SpecificationInformationCollection();
			foreach (Specification specification in Db.Query<Specification>("SELECT * FROM Specification WHERE ContentType = @type AND ContentId = @id ORDER BY Id", "@type", contentType, "@id", contentId))
			{
				collection.Add(new SpecificationInformation { Specification = specification, SpecificationType = GetSpecificationType(specification.SpecificationTypeId) });
			}

			return collection;
		}

		/// <summary>The specification types of the categories with the categories' settings for them.</summary>
		public SpecificationInformationCollection GetSpecificationInformation(int[] categoryIds)
		{
			var collection = new SpecificationInformationCollection();
			foreach (int categoryId in categoryIds)
			{
				foreach (CategorySpecificationType categoryType in Db.Query<CategorySpecificationType>("SELECT * FROM CategorySpecificationType WHERE CategoryId = @id ORDER BY Id", "@id", categoryId))
				{
					collection.Add(new SpecificationInformation { CategorySpecificationType = categoryType, SpecificationType = GetSpecificationType(categoryType.SpecificationTypeId) });
				}
			}

			return collection;
		}

		/// <summary>Each listed product's ("1,2") search options; products without options are left out.</summary>
		public Dictionary<int, SearchOptionCollection> GetSearchOptionsByProductIdList(string productIds)
		{
			var dictionary = new Dictionary<int, SearchOptionCollection>();
			foreach (string id in productIds.Split(','))
			{
				int productId = int.Parse(id, CultureInfo.InvariantCulture);
				SearchOptionCollection options = Db.QueryInto<SearchOptionCollection, SearchOption>("SELECT o.* FROM SearchOption o JOIN ProductSearchOption p ON p.SearchOptionId = o.Id WHERE p.ProductId = @id ORDER BY p.Id", "@id", productId);
				if (options.Count > 0)
				{
					dictionary[productId] = options;
				}
			}

			return dictionary;
		}

		public ProductParameterCollection GetProductParameters(string productIds)
		{
			return Db.QueryInto<ProductParameterCollection, ProductParameter>("SELECT * FROM ProductParameter WHERE ',' || @ids || ',' LIKE '%,' || ProductId || ',%'", "@ids", productIds);
		}

		public VendorParameterCollection GetVendorParameters(string vendorIds)
		{
			return Db.QueryInto<VendorParameterCollection, VendorParameter>("SELECT * FROM VendorParameter WHERE ',' || @ids || ',' LIKE '%,' || VendorId || ',%'", "@ids", vendorIds);
		}

		/// <summary>One page (offset is 1-based) of the category's products that are not among relevantProductIds
		/// (the indexed hits), limited to the listed vendors when given; TotalCount counts them all.</summary>
		public ProductCollection GetMissingProductsForCategory(int categoryId, int? vendorId, int offset, int count, string sortBy, GeoLocation location, string filterVendorIds, int sortBySpecificationTypeId, string relevantProductIds, string sortOrder)
		{
			ProductCollection products = Db.QueryInto<ProductCollection, Product>("SELECT p.* " + MissingProductsSql + " ORDER BY p.Name LIMIT @count OFFSET @offset",
				"@cat", categoryId, "@vendors", filterVendorIds ?? string.Empty, "@relevant", relevantProductIds, "@count", count, "@offset", offset - 1);
			products.TotalCount = GetMissingProductCountForCategory(categoryId, location, filterVendorIds, relevantProductIds);
			return products;
		}

		public int GetMissingProductCountForCategory(int categoryId, GeoLocation location, string filterVendorIds, string relevantProductIds)
		{
			return Convert.ToInt32(Db.Scalar("SELECT COUNT(*) " + MissingProductsSql, "@cat", categoryId, "@vendors", filterVendorIds ?? string.Empty, "@relevant", relevantProductIds));
		}

		private const string MissingProductsSql = "FROM Product p JOIN ProductCategoryLink l ON l.ProductId = p.Id WHERE l.CategoryId = @cat AND p.Enabled = 1 " +
			"AND ',' || @relevant || ',' NOT LIKE '%,' || p.Id || ',%' " +
			"AND (@vendors = '' OR p.Id IN (SELECT ProductId FROM ProductVendor WHERE ',' || @vendors || ',' LIKE '%,' || VendorId || ',%'))";

		public ProductVendor GetProductVendor(int productId, int vendorId)
		{
			return Db.Single<ProductVendor>("SELECT * FROM ProductVendor WHERE ProductId = @p AND VendorId = @v", "@p", productId, "@v", vendorId);
		}

		/// <summary>Whether the vendor takes leads for the product (its product-vendor link's LeadEnabled).</summary>
		public bool LeadEnabled(int vendorId, int productId)
		{
			ProductVendor productVendor = GetProductVendor(productId, vendorId);
			return productVendor != null && productVendor.LeadEnabled;
		}

		/// <summary>Whether a matrix row of the site's product offers a lead: an enabled vendor of the product takes leads
		/// and neither the product's nor that vendor's actions are all turned off.</summary>
		public bool IsProductLeadEnabledForMatrix(int productId, int siteId)
		{
			Product product = GetProduct(productId);
			return product != null && product.SiteId == siteId && !IsAllActionsDisableProduct(productId)
				&& GetVendorInformation(productId.ToString(CultureInfo.InvariantCulture)).Any(pv => pv.ProductVendor.LeadEnabled && pv.Vendor.Enabled && !IsAllActionsDisable(pv.Vendor.Id));
		}

		/// <summary>The ShowRequestInformationLink parameter of the product, else the vendor, else the category,
		/// else the site, is On.</summary>
		public SpecificationTypeCollection GetSpecificationTypeBySiteId(int siteId)
		{
			return Db.QueryInto<SpecificationTypeCollection, SpecificationType>("SELECT * FROM SpecificationType WHERE Enabled = 1 ORDER BY Id");
		}

		/// <summary>The vendors listed ("1,2") by id.</summary>
		public Dictionary<int, Vendor> GetVendors(string vendorIds)
		{
			return GetVendorsByIds(vendorIds).ToDictionary(v => v.Id);
		}

		/// <summary>The enabled vendors listed ("1,2") whose tabbed profile is active.</summary>
		public VendorCollection GetVendorsWithEnabledTabProfiles(string vendorIds)
		{
			var vendors = new VendorCollection();
			vendors.AddRange(GetVendorsByIds(vendorIds).Where(v => v.Enabled && IsTabbedVendorProfileActive(v.Id)).OrderBy(v => v.Name));
			return vendors;
		}

		/// <summary>The enabled vendors with an active tabbed profile among those listed ("1,2"), their parents and their children.</summary>
		public VendorCollection GetAvailableParentAndChildVendorsWithTabbedProfile(string vendorIds)
		{
			var vendors = new VendorCollection();
			vendors.AddRange(Db.Query<Vendor>("SELECT * FROM Vendor WHERE Enabled = 1 AND (',' || @ids || ',' LIKE '%,' || Id || ',%' OR ',' || @ids || ',' LIKE '%,' || ParentVendorId || ',%' " +
				"OR Id IN (SELECT ParentVendorId FROM Vendor WHERE ',' || @ids || ',' LIKE '%,' || Id || ',%')) ORDER BY Name", "@ids", vendorIds).Where(v => IsTabbedVendorProfileActive(v.Id)));
			return vendors;
		}

		/// <summary>The vendors listed ("1,2"), each under its top-level vendor (itself when it has no parent): top-level vendor to its listed children.</summary>
		public Dictionary<Vendor, VendorCollection> GetChildVendorsOrganizedByParentVendor(string vendorIds)
		{
			var organized = new Dictionary<Vendor, VendorCollection>();
			var parents = new Dictionary<int, Vendor>();
			foreach (Vendor vendor in GetVendorsByIds(vendorIds))
			{
				int parentId = vendor.ParentVendorId ?? vendor.Id;
				Vendor parent;
				if (!parents.TryGetValue(parentId, out parent))
				{
					parent = parentId == vendor.Id ? vendor : GetVendor(parentId);
					parents[parentId] = parent;
					organized[parent] = new VendorCollection();
				}

				if (vendor.Id != parentId)
				{
					organized[parent].Add(vendor);
				}
			}

			return organized;
		}

		public bool ShowRequestInformationLink(int siteId, int vendorId, int productId, int categoryId)
		{
			object value = Db.Scalar("SELECT ParameterValue FROM ProductParameter WHERE ProductId = @p AND ParameterType = @t", "@p", productId, "@t", ParameterType.ShowRequestInformationLink)
				?? Db.Scalar("SELECT ParameterValue FROM VendorParameter WHERE VendorId = @v AND ParameterType = @t", "@v", vendorId, "@t", ParameterType.ShowRequestInformationLink)
				?? Db.Scalar("SELECT ParameterValue FROM CategoryParameter WHERE CategoryId = @c AND ParameterType = @t", "@c", categoryId, "@t", ParameterType.ShowRequestInformationLink)
				?? Db.Scalar("SELECT ParameterValue FROM SiteParameter WHERE SiteId = @s AND ParameterType = @t", "@s", siteId, "@t", ParameterType.ShowRequestInformationLink);
			return IsOn(value);
		}

		public VendorParameter GetVendorParameter(int vendorId, ParameterType parameterType)
		{
			return Db.Single<VendorParameter>("SELECT * FROM VendorParameter WHERE VendorId = @id AND ParameterType = @type", "@id", vendorId, "@type", parameterType);
		}

		/// <summary>The vendor's VendorProfileDisplaySettings parameter (flags); none when it has none.</summary>
		private VendorProfileDisplaySettings GetVendorProfileDisplaySettings(int vendorId)
		{
			VendorParameter parameter = GetVendorParameter(vendorId, ParameterType.VendorProfileDisplaySettings);
			int value;
			return parameter != null && int.TryParse(parameter.ParameterValue, out value) ? (VendorProfileDisplaySettings)value : 0;
		}

		/// <summary>Whether the vendor's profile display settings include one of the given modules.</summary>
		public bool ShouldRenderVendorProfileModule(int vendorId, VendorProfileDisplaySettings setting, string pageName)
		{
			return (GetVendorProfileDisplaySettings(vendorId) & setting) != 0;
		}

		/// <summary>Whether the vendor's profile is shown as a tabbed profile.</summary>
		public bool IsTabbedVendorProfileActive(int vendorId)
		{
			return (GetVendorProfileDisplaySettings(vendorId) & VendorProfileDisplaySettings.TabbedProfile) != 0;
		}

		/// <summary>The site's enabled vendors with an active tabbed profile, by name.</summary>
		public VendorCollection GetTabbedVendors(int siteId)
		{
			var vendors = new VendorCollection();
			vendors.AddRange(Db.Query<Vendor>("SELECT * FROM Vendor WHERE SiteId = @site AND Enabled = 1 ORDER BY Name", "@site", siteId).Where(v => IsTabbedVendorProfileActive(v.Id)));
			return vendors;
		}

		/// <summary>The vendors that describe themselves for the site's office-setup action.</summary>
		public VendorCollection GetOfficeSetupVendorsByActionId(int actionId, int siteId)
		{
			return Db.QueryInto<VendorCollection, Vendor>("SELECT v.* FROM Vendor v WHERE v.Enabled = 1 AND v.Id IN (SELECT VendorId FROM VendorOfficeSetup WHERE ActionId = @action AND SiteId = @site)", "@action", actionId, "@site", siteId);
		}

		public VendorOfficeSetupCollection GetVendorOfficeSetupsByActionIdSiteId(int actionId, int siteId)
		{
			return Db.QueryInto<VendorOfficeSetupCollection, VendorOfficeSetup>("SELECT * FROM VendorOfficeSetup WHERE ActionId = @action AND SiteId = @site ORDER BY Id", "@action", actionId, "@site", siteId);
		}

		public VendorCollection GetChildVendorsByParentVendorId(int siteId, int parentVendorId)
		{
			return Db.QueryInto<VendorCollection, Vendor>("SELECT * FROM Vendor WHERE ParentVendorId = @id ORDER BY Id", "@id", parentVendorId);
		}

		/// <summary>For each listed vendor ("1,2"), its parent when it has one, else itself.</summary>
		public VendorCollection GetParentVendorsIfAvailable(string vendorIds)
		{
			return Db.QueryInto<VendorCollection, Vendor>("SELECT DISTINCT p.* FROM Vendor v JOIN Vendor p ON p.Id = IFNULL(v.ParentVendorId, v.Id) WHERE ',' || @ids || ',' LIKE '%,' || v.Id || ',%' ORDER BY p.Id", "@ids", vendorIds);
		}

		/// <summary>The enabled parent vendors (a vendor without a parent is its own) of the category's enabled products, by name.</summary>
		public VendorCollection GetParentVendorsByCategoryId(int categoryId, GeoLocation location)
		{
			return Db.QueryInto<VendorCollection, Vendor>("SELECT DISTINCT p.* FROM ProductCategoryLink l JOIN Product pr ON pr.Id = l.ProductId AND pr.Enabled = 1 JOIN ProductVendor pv ON pv.ProductId = pr.Id AND pv.Enabled = 1 " +
				"JOIN Vendor v ON v.Id = pv.VendorId JOIN Vendor p ON p.Id = IFNULL(v.ParentVendorId, v.Id) WHERE l.CategoryId = @cat AND p.Enabled = 1 ORDER BY p.Name", "@cat", categoryId);
		}

		/// <summary>Content carries no location restrictions here: every product is shown everywhere.</summary>
		public bool IsLocalizedProduct(Product product, GeoLocation location)
		{
			return true;
		}

		/// <summary>The product's heading: "name from manufacturer" (the name alone without one); empty when the product is unknown.</summary>
		public string GetProductDetailHeaderContent(int productId, int categoryId)
		{
			Product product = GetProduct(productId);
			if (product == null)
			{
				return string.Empty;
			}

			Vendor manufacturer = GetManufacturer(productId);
			return manufacturer == null ? product.Name : product.Name + " from " + manufacturer.Name;
		}

		/// <summary>The product's page title: its heading, then the category's name when it has one.</summary>
		public string GetProductSeoTagContent(int productId, int categoryId)
		{
			Category category = new CategoryService().GetById(categoryId);
			string header = GetProductDetailHeaderContent(productId, categoryId);
			return category == null || string.IsNullOrEmpty(header) ? header : header + " - " + category.Name;
		}

		/// <summary>The media items of the product's gallery, in their order.</summary>
		public ProductMultimediaItemCollection GetMultimediaItems(int productId)
		{
			return Db.QueryInto<ProductMultimediaItemCollection, ProductMultimediaItem>("SELECT * FROM ProductMultimediaItem WHERE ProductId = @id ORDER BY SortOrder, Id", "@id", productId);
		}

		/// <summary>The media entries of the items, in the items' order (each with the item's sort order).</summary>
		public MultimediaEntryCollection GetMultimediaEntries(ProductMultimediaItemCollection items)
		{
			var entries = new MultimediaEntryCollection();
			foreach (ProductMultimediaItem item in items)
			{
				MultimediaEntry entry = Db.Single<MultimediaEntry>("SELECT * FROM MultimediaEntry WHERE Id = @id", "@id", item.MultimediaEntryId);
				if (entry != null)
				{
					entry.SortOrder = item.SortOrder;
					entries.Add(entry);
				}
			}

			return entries;
		}

		/// <summary>One page (rows start..end, from 1) of the category's enabled products that the query's
		/// conditions select, by name, with the count of all of them.</summary>
		private static ProductCollection GetProductPage(string conditions, int start, int end, params object[] args)
		{
			string sql = "FROM Product p JOIN ProductCategoryLink l ON l.ProductId = p.Id WHERE l.CategoryId = @cat AND p.Enabled = 1 AND " + conditions;
			var page = new List<object>(args) { "@offset", start - 1, "@count", end - start + 1 };
			ProductCollection products = Db.QueryInto<ProductCollection, Product>("SELECT p.* " + sql + " ORDER BY p.Name, p.Id LIMIT @count OFFSET @offset", page.ToArray());
			products.TotalCount = Convert.ToInt32(Db.Scalar("SELECT COUNT(*) " + sql, args));
			return products;
		}

		/// <summary>The manufacturer's other products in the category; with leadEnabled true, only those it takes leads for.</summary>
		public ProductCollection GetRelatedProducts(int categoryId, int manufacturerId, int productId, int start, int end, bool? leadEnabled, GeoLocation location)
		{
			return GetProductPage("p.Id <> @pid AND p.Id IN (SELECT ProductId FROM ProductVendor WHERE VendorId = @vendor AND IsManufacturer = 1 AND Enabled = 1 AND (@lead IS NULL OR LeadEnabled = @lead))",
				start, end, "@cat", categoryId, "@pid", productId, "@vendor", manufacturerId, "@lead", leadEnabled);
		}

		/// <summary>The category's products of other manufacturers that offer the action (an enabled action content of the vendor).</summary>
		public ProductCollection GetRelatedProductsForOtherVendors(int categoryId, int manufacturerId, int start, int end, int actionId)
		{
			return GetProductPage("p.Id IN (SELECT pv.ProductId FROM ProductVendor pv JOIN ActionContent a ON a.ContentType = @vendorType AND a.ContentId = pv.VendorId AND a.ActionId = @action AND a.Enabled = 1 " +
				"WHERE pv.IsManufacturer = 1 AND pv.Enabled = 1 AND pv.VendorId <> @vendor)", start, end, "@cat", categoryId, "@vendor", manufacturerId, "@vendorType", ContentType.Vendor, "@action", actionId);
		}

		/// <summary>The category's products of all other manufacturers.</summary>
		public ProductCollection GetAllRelatedProductsForOtherVendors(int categoryId, int productId, int manufacturerId, int start, int end)
		{
			return GetProductPage("p.Id <> @pid AND p.Id IN (SELECT ProductId FROM ProductVendor WHERE IsManufacturer = 1 AND Enabled = 1 AND VendorId <> @vendor)",
				start, end, "@cat", categoryId, "@pid", productId, "@vendor", manufacturerId);
		}

		/// <summary>Whether the vendor takes questionnaire leads for the product (its product-vendor link's QuestionnaireLeadEnabled).</summary>
		public bool QuestionnaireLeadEnabled(int vendorId, int productId)
		{
			ProductVendor productVendor = GetProductVendor(productId, vendorId);
			return productVendor != null && productVendor.QuestionnaireLeadEnabled;
		}

		/// <summary>The specification of the type of that name; null when none.</summary>
		public Specification GetSpecification(ContentType contentType, int contentId, string specificationTypeName)
		{
			return Db.Single<Specification>("SELECT s.* FROM Specification s JOIN SpecificationType t ON t.Id = s.SpecificationTypeId WHERE s.ContentType = @type AND s.ContentId = @id AND t.SpecType = @name",
				"@type", contentType, "@id", contentId, "@name", specificationTypeName);
		}
		public SpecificationInformationCollection GetSpecificationInformation(int categoryId)
		{
			return GetSpecificationInformation(new[] { categoryId });
		}


		/// <summary>One page (rows startIndex..endIndex, 1-based) of the category's enabled products: featured ranks
		/// first, then by sortBy (Product, Vendor, Price, specificationtypeN; else rank and name) in sortOrder;
		/// limited to vendorId's products and to the listed vendors when given. TotalCount counts them all.</summary>
		public ProductCollection GetProducts(int categoryId, int? vendorId, int startIndex, int endIndex, string sortBy, GeoLocation location, string filterVendorIds, int sortBySpecificationTypeId, string sortOrder)
		{
			return GetCategoryProducts(categoryId, null, vendorId, startIndex, endIndex, sortBy, filterVendorIds, sortBySpecificationTypeId, sortOrder);
		}

		/// <summary>As GetProducts, limited to products whose name, catalog number or keywords contain the search text.</summary>
		public ProductCollection GetSearchedProducts(int siteId, string searchText, int categoryId, int? vendorId, int startIndex, int endIndex, string sortBy, GeoLocation location, string filterVendorIds, int sortBySpecificationTypeId, string sortOrder)
		{
			return GetCategoryProducts(categoryId, searchText, vendorId, startIndex, endIndex, sortBy, filterVendorIds, sortBySpecificationTypeId, sortOrder);
		}

		private static ProductCollection GetCategoryProducts(int categoryId, string searchText, int? vendorId, int startIndex, int endIndex, string sortBy, string filterVendorIds, int sortBySpecificationTypeId, string sortOrder)
		{
			const string from = "FROM Product p JOIN ProductCategoryLink l ON l.ProductId = p.Id WHERE l.CategoryId = @cat AND p.Enabled = 1 " +
				"AND (@vendor IS NULL OR p.Id IN (SELECT ProductId FROM ProductVendor WHERE VendorId = @vendor AND Enabled = 1)) " +
				"AND (@vendors = '' OR p.Id IN (SELECT ProductId FROM ProductVendor WHERE Enabled = 1 AND ',' || @vendors || ',' LIKE '%,' || VendorId || ',%')) " +
				"AND (@text IS NULL OR p.Name LIKE '%' || @text || '%' OR p.CatalogNumber LIKE '%' || @text || '%' OR p.Keywords LIKE '%' || @text || '%')";
			string direction = string.Equals(sortOrder, "DESC", StringComparison.OrdinalIgnoreCase) ? " DESC" : " ASC";
			string key;
			if (sortBySpecificationTypeId > 0)
			{
				key = "(SELECT SpecificationValue FROM Specification WHERE ContentType = @product AND ContentId = p.Id AND SpecificationTypeId = @spec)" + direction;
			}
			else if (sortBy == "Product")
			{
				key = "p.Name" + direction;
			}
			else if (sortBy == "Vendor")
			{
				key = "(SELECT MIN(v.Name) FROM ProductVendor pv JOIN Vendor v ON v.Id = pv.VendorId WHERE pv.ProductId = p.Id AND pv.Enabled = 1 AND pv.IsManufacturer = 1)" + direction;
			}
			else if (sortBy == "Price")
			{
				key = "(SELECT MIN(Price) FROM ProductPrice WHERE ProductId = p.Id)" + direction;
			}
			else
			{
				key = "p.Rank DESC, p.SearchRank DESC";
			}

			object[] args = { "@cat", categoryId, "@vendor", vendorId, "@vendors", filterVendorIds ?? string.Empty, "@text", string.IsNullOrEmpty(searchText) ? null : searchText, "@spec", sortBySpecificationTypeId, "@product", ContentType.Product, "@featured", ProductRank.Featured, "@premium", ProductRank.Premium, "@count", endIndex - startIndex + 1, "@offset", startIndex - 1 };
			ProductCollection products = Db.QueryInto<ProductCollection, Product>("SELECT p.* " + from + " ORDER BY p.Rank IN (@featured, @premium) DESC, " + key + ", p.Name, p.Id LIMIT @count OFFSET @offset", args);
			products.TotalCount = Convert.ToInt32(Db.Scalar("SELECT COUNT(*) " + from, args));
			return products;
		}

		public ProductCollection GetProducts(string productIds, GeoLocation location)
		{
			return GetProducts(productIds);
		}

		/// <summary>The product's website on its manufacturer's contact; null when none.</summary>
		public Url GetProductUrl(int productId, GeoLocation location)
		{
			Vendor manufacturer = GetManufacturer(productId);
			return manufacturer == null ? null : Db.Single<Url>("SELECT u.* FROM Url u JOIN Website w ON w.UrlId = u.Id JOIN Contact c ON c.Id = w.ContactId WHERE c.EntityId = @id AND c.ContactEntityType = @type ORDER BY c.Id, w.Id LIMIT 1",
				"@id", manufacturer.Id, "@type", ContactEntityType.Vendor);
		}

		/// <summary>How many child products (models) are linked under the product.</summary>
		public int GetModelCountByProductId(int productId)
		{
			return Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM ProductCompressionGroup WHERE ParentProductId = @id", "@id", productId));
		}

		public CitationCollection GetCitationsByProductId(int productId)
		{
			return ServiceFactory.CreateService<CitationService>().GetCitationsByProductId(productId);
		}

		/// <summary>Vendors of the category's products with rank None (they pay for no listing), by name; one page from the 1-based start.</summary>
		public VendorCollection GetNonpayingVendors(int categoryId, int startRowIndex, int count)
		{
			VendorCollection vendors = Db.QueryInto<VendorCollection, Vendor>("SELECT * " + NonpayingVendorsSql + " ORDER BY Name, Id LIMIT @count OFFSET @offset", "@cat", categoryId, "@none", VendorRank.None, "@count", count, "@offset", Math.Max(startRowIndex - 1, 0));
			vendors.TotalCount = GetNonePayingVendorCount(categoryId);
			return vendors;
		}

		public int GetNonePayingVendorCount(int categoryId)
		{
			return Convert.ToInt32(Db.Scalar("SELECT COUNT(*) " + NonpayingVendorsSql, "@cat", categoryId, "@none", VendorRank.None));
		}

		private const string NonpayingVendorsSql = "FROM Vendor WHERE Enabled = 1 AND Rank = @none AND Id IN (SELECT pv.VendorId FROM ProductVendor pv JOIN ProductCategoryLink l ON l.ProductId = pv.ProductId JOIN Product p ON p.Id = pv.ProductId WHERE l.CategoryId = @cat AND pv.Enabled = 1 AND p.Enabled = 1)";

		/// <summary>The vendors of the category's products with their contacts, by name ("Name") or by rank then name (any other key).</summary>
		public VendorInformationCollection GetVendorInformationByCategoryId(int categoryId, string sortBy)
		{
			var collection = new VendorInformationCollection();
			string order = sortBy == "Name" ? "v.Name, v.Id" : "v.Rank DESC, v.Name, v.Id";
			foreach (Vendor vendor in Db.Query<Vendor>("SELECT v.* FROM Vendor v WHERE v.Enabled = 1 AND v.Id IN (SELECT pv.VendorId FROM ProductVendor pv JOIN ProductCategoryLink l ON l.ProductId = pv.ProductId WHERE l.CategoryId = @cat AND pv.Enabled = 1) ORDER BY " + order, "@cat", categoryId))
			{
				collection.Add(new VendorInformation { Vendor = vendor, ContactInformation = new ContactService().GetContactInformation(ContactEntityType.Vendor, vendor.Id) });
			}

			return collection;
		}

		public VendorInformation GetVendorInformationByVendorId(int vendorId)
		{
			return new VendorInformation { Vendor = GetVendor(vendorId), ContactInformation = new ContactService().GetContactInformation(ContactEntityType.Vendor, vendorId) };
		}

		/// <summary>Each listed product's ("1,2") search options of the listed search groups; products without any are left out.</summary>
		public Dictionary<int, SearchOptionCollection> GetProductSearchOptionsByProductIdListSearchGroupIdList(string productIds, string searchGroupIds)
		{
			var dictionary = new Dictionary<int, SearchOptionCollection>();
			foreach (var row in Db.Query<ProductSearchOptionRow>("SELECT p.ProductId, o.* FROM ProductSearchOption p JOIN SearchOption o ON o.Id = p.SearchOptionId WHERE ',' || @ids || ',' LIKE '%,' || p.ProductId || ',%' AND ',' || @groups || ',' LIKE '%,' || o.SearchGroupId || ',%' ORDER BY p.ProductId, o.SortOrder, o.Id",
				"@ids", productIds ?? string.Empty, "@groups", searchGroupIds ?? string.Empty))
			{
				if (!dictionary.ContainsKey(row.ProductId))
				{
					dictionary[row.ProductId] = new SearchOptionCollection();
				}

				dictionary[row.ProductId].Add(row);
			}

			return dictionary;
		}

		private class ProductSearchOptionRow : SearchOption
		{
			public int ProductId { get; set; }
		}

		/// <summary>The countries where each action of the listed products ("1,2") is offered.</summary>
		public ContentLeadActionLocationCollection GetLeadActionLocationCollectionByProductIdList(string productIds)
		{
			return Db.QueryInto<ContentLeadActionLocationCollection, ContentLeadActionLocation>("SELECT * FROM ContentLeadActionLocation WHERE ContentType = @type AND ',' || @ids || ',' LIKE '%,' || ContentId || ',%' ORDER BY Id",
				"@type", ContentType.Product, "@ids", productIds ?? string.Empty);
		}

		/// <summary>The enabled products linked under the product.</summary>
		public ProductToProductCollection GetProductToProductByProductId(int productId)
		{
			return Db.QueryInto<ProductToProductCollection, ProductToProduct>("SELECT * FROM ProductToProduct WHERE MainProductId = @id AND Enabled = 1 ORDER BY SortOrder, Id", "@id", productId);
		}

		/// <summary>The compression groups of the listed products ("1,2") with their child product counts, by parent product.</summary>
		public Dictionary<int, ProductCompressionGroupInformationCollection> GetProductCompressionGroups(string productIds, GeoLocation location)
		{
			return GetCompressionGroups(productIds, null);
		}

		/// <summary>As GetProductCompressionGroups, limited to the groups of the category.</summary>
		public Dictionary<int, ProductCompressionGroupInformationCollection> GetProductCompressionGroupsForCategory(string productIds, int categoryId, GeoLocation location)
		{
			return GetCompressionGroups(productIds, categoryId);
		}

		private static Dictionary<int, ProductCompressionGroupInformationCollection> GetCompressionGroups(string productIds, int? categoryId)
		{
			var dictionary = new Dictionary<int, ProductCompressionGroupInformationCollection>();
			foreach (var row in Db.Query<CompressionGroupRow>("SELECT g.*, pg.ParentProductId, COUNT(*) AS ProductCount FROM ProductCompressionGroup pg JOIN CompressionGroup g ON g.Id = pg.CompressionGroupId JOIN Product c ON c.Id = pg.ChildProductId " +
				"WHERE c.Enabled = 1 AND ',' || @ids || ',' LIKE '%,' || pg.ParentProductId || ',%' AND (@cat IS NULL OR g.CategoryId = @cat) GROUP BY g.Id, pg.ParentProductId ORDER BY pg.ParentProductId, g.Id",
				"@ids", productIds ?? string.Empty, "@cat", categoryId))
			{
				if (!dictionary.ContainsKey(row.ParentProductId))
				{
					dictionary[row.ParentProductId] = new ProductCompressionGroupInformationCollection();
				}

				dictionary[row.ParentProductId].Add(new ProductCompressionGroupInformation { CompressionGroup = row, ProductCount = row.ProductCount });
			}

			return dictionary;
		}

		private class CompressionGroupRow : ProductCompressionGroup
		{
			public int ParentProductId { get; set; }
			public int ProductCount { get; set; }
		}

		/// <summary>The enabled child products of the product in the compression group.</summary>
		public ProductCollection GetChildProductsForCompressionGroupCategory(int productId, int compressionGroupId, int categoryId, GeoLocation location)
		{
			return Db.QueryInto<ProductCollection, Product>("SELECT p.* FROM Product p JOIN ProductCompressionGroup pg ON pg.ChildProductId = p.Id JOIN CompressionGroup g ON g.Id = pg.CompressionGroupId WHERE pg.ParentProductId = @id AND pg.CompressionGroupId = @group AND g.CategoryId = @cat AND p.Enabled = 1 ORDER BY pg.Id",
				"@id", productId, "@group", compressionGroupId, "@cat", categoryId);
		}

		/// <summary>The category's compression groups of the product, one entry for each of the listed child products ("1,2") in them.</summary>
		public CompressionGroupInformationCollection GetCompressionGroupInformation(int categoryId, int productId, string childProductIds)
		{
			var collection = new CompressionGroupInformationCollection();
			foreach (var row in Db.Query<ChildGroupRow>("SELECT g.*, pg.ChildProductId FROM ProductCompressionGroup pg JOIN CompressionGroup g ON g.Id = pg.CompressionGroupId WHERE g.CategoryId = @cat AND pg.ParentProductId = @id AND ',' || @children || ',' LIKE '%,' || pg.ChildProductId || ',%' ORDER BY pg.Id",
				"@cat", categoryId, "@id", productId, "@children", childProductIds ?? string.Empty))
			{
				collection.Add(new CompressionGroupInformation { CompressionGroup = row, ProductId = row.ChildProductId });
			}

			return collection;
		}

		private class ChildGroupRow : ProductCompressionGroup
		{
			public int ChildProductId { get; set; }
		}

		/// <summary>The child product's specifications of the listed types whose values differ from its parent's.</summary>
		public SpecificationCollection GetSpecificationsNotInParent(int productId, string specificationTypeIds)
		{
			return Db.QueryInto<SpecificationCollection, Specification>("SELECT s.* FROM Specification s WHERE s.ContentType = @type AND s.ContentId = @id AND ',' || @specs || ',' LIKE '%,' || s.SpecificationTypeId || ',%' " +
				"AND NOT EXISTS (SELECT 1 FROM Specification ps JOIN ProductCompressionGroup pg ON pg.ParentProductId = ps.ContentId WHERE pg.ChildProductId = s.ContentId AND ps.ContentType = s.ContentType AND ps.SpecificationTypeId = s.SpecificationTypeId AND ps.SpecificationValue = s.SpecificationValue) ORDER BY s.Id",
				"@type", ContentType.Product, "@id", productId, "@specs", specificationTypeIds ?? string.Empty);
		}


		/// <summary>The product's models, in their order.</summary>
		public ModelCollection GetModelByProductId(int productId)
		{
			return Db.QueryInto<ModelCollection, Model>("SELECT * FROM Model WHERE ProductId = @id ORDER BY SortOrder, Id", "@id", productId);
		}

		/// <summary>The specifications of all the product's models.</summary>
		public SpecificationCollection GetAllModelSpecificationByProductId(int productId)
		{
			return Db.QueryInto<SpecificationCollection, Specification>("SELECT s.* FROM Specification s JOIN Model m ON m.Id = s.ContentId WHERE s.ContentType = @type AND m.ProductId = @id ORDER BY s.Id",
				"@type", ContentType.Model, "@id", productId);
		}

		/// <summary>The category's enabled products, by rank and name.</summary>
		public ProductCollection GetProductsByCategoryId(int categoryId, GeoLocation location)
		{
			return Db.QueryInto<ProductCollection, Product>("SELECT p.* FROM Product p JOIN ProductCategoryLink l ON l.ProductId = p.Id WHERE l.CategoryId = @cat AND p.Enabled = 1 ORDER BY p.Rank DESC, p.Name", "@cat", categoryId);
		}

		/// <summary>The category's enabled products that the vendor offers.</summary>
		public ProductCollection GetProductsByCategoryIdVendorId(int categoryId, int vendorId, int siteId)
		{
			return Db.QueryInto<ProductCollection, Product>("SELECT p.* FROM Product p JOIN ProductCategoryLink l ON l.ProductId = p.Id JOIN ProductVendor pv ON pv.ProductId = p.Id " +
				"WHERE l.CategoryId = @cat AND pv.VendorId = @vendor AND p.SiteId = @site AND p.Enabled = 1 ORDER BY p.Rank DESC, p.Name", "@cat", categoryId, "@vendor", vendorId, "@site", siteId);
		}

		/// <summary>The category's enabled products not among the given ones that other vendors offer.</summary>
		public ProductCollection GetProductsForOtherVendors(int categoryId, ProductCollection products, GeoLocation location)
		{
			string ids = string.Join(",", (products ?? new ProductCollection()).Select(p => p.Id));
			return Db.QueryInto<ProductCollection, Product>("SELECT DISTINCT p.* FROM Product p JOIN ProductCategoryLink l ON l.ProductId = p.Id JOIN ProductVendor pv ON pv.ProductId = p.Id " +
				"WHERE l.CategoryId = @cat AND p.Enabled = 1 AND ',' || @ids || ',' NOT LIKE '%,' || p.Id || ',%' AND pv.VendorId NOT IN " +
				"(SELECT VendorId FROM ProductVendor WHERE ',' || @ids || ',' LIKE '%,' || ProductId || ',%') ORDER BY p.Rank DESC, p.Name", "@cat", categoryId, "@ids", ids);
		}

		public Model GetModel(int modelId)
		{
			return Db.Single<Model>("SELECT * FROM Model WHERE Id = @id", "@id", modelId);
		}

		/// <summary>The product's vendors.</summary>
		public VendorCollection GetVendorsByProductId(int productId)
		{
			return Db.QueryInto<VendorCollection, Vendor>("SELECT v.* FROM Vendor v JOIN ProductVendor pv ON pv.VendorId = v.Id WHERE pv.ProductId = @id ORDER BY pv.Id", "@id", productId);
		}

		/// <summary>The enabled vendors of the category's products.</summary>
		public VendorCollection GetPublicVendorsByCategoryId(int categoryId)
		{
			return Db.QueryInto<VendorCollection, Vendor>("SELECT DISTINCT v.* FROM Vendor v JOIN ProductVendor pv ON pv.VendorId = v.Id JOIN ProductCategoryLink l ON l.ProductId = pv.ProductId " +
				"WHERE l.CategoryId = @cat AND v.Enabled = 1 ORDER BY v.Name", "@cat", categoryId);
		}

		/// <summary>The product standing for the vendor itself: the vendor's product of the vendor's name; null when it has none.</summary>
		public Product GetDummyProductForVendor(int vendorId)
		{
			return Db.Single<Product>("SELECT p.* FROM Product p JOIN ProductVendor pv ON pv.ProductId = p.Id JOIN Vendor v ON v.Id = pv.VendorId WHERE v.Id = @id AND p.Name = v.Name ORDER BY p.Id LIMIT 1", "@id", vendorId);
		}

		public ProductParameter GetProductParameter(int productId, ParameterType parameterType)
		{
			return Db.Single<ProductParameter>("SELECT * FROM ProductParameter WHERE ProductId = @id AND ParameterType = @type", "@id", productId, "@type", parameterType);
		}

		public VendorParameterCollection GetVendorParametersByVendorId(int vendorId)
		{
			return Db.QueryInto<VendorParameterCollection, VendorParameter>("SELECT * FROM VendorParameter WHERE VendorId = @id ORDER BY Id", "@id", vendorId);
		}

		/// <summary>The lead-form tracking scripts (ParameterType.LeadFormTrackingScript) of the vendors of the category's products.</summary>
		public VendorParameterCollection GetVendorTrackingScriptsForCategory(int categoryId)
		{
			return TrackingScripts("SELECT pv.VendorId FROM ProductVendor pv JOIN ProductCategoryLink l ON l.ProductId = pv.ProductId WHERE l.CategoryId = @id", categoryId);
		}

		/// <summary>The lead-form tracking scripts of the products' ("1,2") vendors.</summary>
		public VendorParameterCollection GetVendorTrackingScriptsForProducts(string productIds)
		{
			return TrackingScripts("SELECT VendorId FROM ProductVendor WHERE ',' || @id || ',' LIKE '%,' || ProductId || ',%'", productIds);
		}

		/// <summary>The lead-form tracking scripts of the vendors of the model's product.</summary>
		public VendorParameterCollection GetVendorTrackingScriptsForModel(int modelId)
		{
			return TrackingScripts("SELECT pv.VendorId FROM ProductVendor pv JOIN Model m ON m.ProductId = pv.ProductId WHERE m.Id = @id", modelId);
		}

		private static VendorParameterCollection TrackingScripts(string vendorIds, object id)
		{
			return Db.QueryInto<VendorParameterCollection, VendorParameter>("SELECT * FROM VendorParameter WHERE ParameterType = @type AND VendorId IN (" + vendorIds + ") ORDER BY VendorId, Id",
				"@type", ParameterType.LeadFormTrackingScript, "@id", id);
		}

		/// <summary>The distinct manufacturers of the listed products ("1,2").</summary>
		public VendorCollection GetManufacturersByProductIdList(string productIds)
		{
			return Db.QueryInto<VendorCollection, Vendor>("SELECT DISTINCT v.* FROM Vendor v JOIN ProductVendor pv ON pv.VendorId = v.Id WHERE pv.IsManufacturer = 1 AND ',' || @ids || ',' LIKE '%,' || pv.ProductId || ',%' ORDER BY v.Id", "@ids", productIds);
		}

		private const string OtherUsersLeads = "FROM Lead o JOIN Product p ON p.Id = o.ContentId AND p.Enabled = 1 JOIN ProductCategoryLink l ON l.ProductId = p.Id AND l.CategoryId = @cat " +
			"WHERE o.SiteId = @site AND o.ContentType = @product AND o.LeadTypeId = @action AND o.UserId <> @user " +
			"AND p.Id NOT IN (SELECT ContentId FROM Lead WHERE ContentType = @product AND (UserId = @user OR ',' || @leads || ',' LIKE '%,' || Id || ',%')) ";

		/// <summary>Up to limit of the category's products that other users requested (by that action) along with the products
		/// of the listed leads ("1,2"), most requested first; none the user requested.</summary>
		public ProductCollection GetSimilarProductsRequestedByOtherUsers(int siteId, int userId, int actionId, string leadIds, int limit, int categoryId)
		{
			return Db.QueryInto<ProductCollection, Product>("SELECT p.* " + OtherUsersLeads +
				"AND o.UserId IN (SELECT r.UserId FROM Lead r JOIN Lead mine ON mine.ContentType = r.ContentType AND mine.ContentId = r.ContentId WHERE r.ContentType = @product AND ',' || @leads || ',' LIKE '%,' || mine.Id || ',%') " +
				"GROUP BY p.Id ORDER BY COUNT(DISTINCT o.UserId) DESC, p.Id LIMIT @limit",
				"@site", siteId, "@cat", categoryId, "@product", ContentType.Product, "@action", actionId, "@user", userId, "@leads", leadIds, "@limit", limit);
		}

		/// <summary>Up to limit of the category's products that other users requested (by that action), most requested first;
		/// none of the listed products ("1,2") nor any the user requested.</summary>
		public ProductCollection GetProductsByOtherUserRequestedListCategoryId(int siteId, int categoryId, int actionId, string productIds, int limit, string leadIds, int userId)
		{
			return Db.QueryInto<ProductCollection, Product>("SELECT p.* " + OtherUsersLeads + "AND ',' || @ids || ',' NOT LIKE '%,' || p.Id || ',%' GROUP BY p.Id ORDER BY COUNT(DISTINCT o.UserId) DESC, p.Id LIMIT @limit",
				"@site", siteId, "@cat", categoryId, "@product", ContentType.Product, "@action", actionId, "@user", userId, "@leads", leadIds, "@ids", productIds, "@limit", limit);
		}

		/// <summary>The product (shown everywhere: content carries no location restrictions here).</summary>
		public Product GetProduct(int productId, GeoLocation location)
		{
			return GetProduct(productId);
		}

		/// <summary>As GetProductDetailHeaderContent, for a product that is gone: its archived name and vendor.</summary>
		public string GetProductDetailHeaderContent(ArchivedProduct archivedProduct, int categoryId)
		{
			Vendor vendor = GetVendor(archivedProduct.VendorId);
			return vendor == null ? archivedProduct.ProductName : archivedProduct.ProductName + " from " + vendor.Name;
		}

		public string GetProductSeoTagContent(ArchivedProduct archivedProduct, int categoryId)
		{
			Category category = new CategoryService().GetById(categoryId);
			string header = GetProductDetailHeaderContent(archivedProduct, categoryId);
			return category == null ? header : header + " - " + category.Name;
		}

		/// <summary>The site's enabled products that every given filter of the query admits (sub-home category, categories,
		/// vendors, product ids, ranks), sorted (1: by name, 2: newest first, else by rank then name); at most
		/// MaxNumberOfProducts of them, and of those the page StartIndex..EndIndex when paging. TotalCount counts them.</summary>
		public ProductCollection GetPublicProducts(PublicProductListQueryParameter parameter)
		{
			const string inList = "',' || {0} || ',' LIKE '%,' || {1} || ',%'";
			string sql = "FROM Product p WHERE p.SiteId = @site AND p.Enabled = 1" +
				" AND (@sub = 0 OR p.Id IN (SELECT ProductId FROM ProductCategoryLink WHERE CategoryId = @sub))" +
				" AND (@autoCats = '' OR p.Id IN (SELECT ProductId FROM ProductCategoryLink WHERE " + string.Format(inList, "@autoCats", "CategoryId") + "))" +
				" AND (@cats = '' OR p.Id IN (SELECT ProductId FROM ProductCategoryLink WHERE " + string.Format(inList, "@cats", "CategoryId") + "))" +
				" AND (@vendors = '' OR p.Id IN (SELECT ProductId FROM ProductVendor WHERE Enabled = 1 AND " + string.Format(inList, "@vendors", "VendorId") + "))" +
				" AND (@products = '' OR " + string.Format(inList, "@products", "p.Id") + ")" +
				" AND (@ranks = '' OR " + string.Format(inList, "@ranks", "p.Rank") + ")";
			string order = parameter.SortByFieldId == 1 ? "p.Name, p.Id" : parameter.SortByFieldId == 2 ? "p.Id DESC" : "p.Rank DESC, p.Name, p.Id";
			int total = Math.Min(Convert.ToInt32(Db.Scalar("SELECT COUNT(*) " + sql, Args(parameter))), parameter.MaxNumberOfProducts);
			int start = parameter.PagingEnabled == true ? Math.Max(parameter.StartIndex, 1) : 1;
			int end = parameter.PagingEnabled == true ? Math.Min(parameter.EndIndex, total) : total;
			var args = new List<object>(Args(parameter)) { "@offset", start - 1, "@count", Math.Max(end - start + 1, 0) };
			ProductCollection products = Db.QueryInto<ProductCollection, Product>("SELECT p.* " + sql + " ORDER BY " + order + " LIMIT @count OFFSET @offset", args.ToArray());
			products.TotalCount = total;
			return products;
		}

		private static object[] Args(PublicProductListQueryParameter parameter)
		{
			return new object[] { "@site", parameter.SiteId, "@sub", parameter.SubHomeCategoryId, "@autoCats", IdList(parameter.AutoCategoryIds), "@cats", IdList(parameter.ManualCategoryIds),
				"@vendors", IdList(parameter.AutoVendorIds), "@products", IdList(parameter.ManualProductIds), "@ranks", IdList(parameter.ManualRanks) };
		}

		/// <summary>An id list as the product list writes it ("9403|" or "1,2"), comma-separated.</summary>
		private static string IdList(string ids)
		{
			return (ids ?? string.Empty).Replace('|', ',');
		}

		/// <summary>The category's specification types (with the category's settings) and the content item's specification of each (null when it has none).</summary>
		public SpecificationInformationCollection GetSpecificationInformation(int categoryId, ContentType contentType, int contentId)
		{
			SpecificationInformationCollection collection = GetSpecificationInformation(new[] { categoryId });
			foreach (SpecificationInformation information in collection)
			{
				information.Specification = GetSpecification(contentType, contentId, information.SpecificationType.Id);
			}

			return collection;
		}

		/// <summary>The content item's specification of the type of that name, with its type; Specification is null when it has none.</summary>
		public SpecificationInformation GetSpecificationInformation(int siteId, ContentType contentType, int contentId, string specificationTypeName)
		{
			Specification specification = GetSpecification(contentType, contentId, specificationTypeName);
			return new SpecificationInformation { Specification = specification, SpecificationType = specification == null ? null : GetSpecificationType(specification.SpecificationTypeId) };
		}

		/// <summary>The compression groups the product heads (it is the parent of their child products), by id.</summary>
		public ProductCompressionGroupCollection GetProductCompressionGroups(int productId, int siteId)
		{
			return Db.QueryInto<ProductCompressionGroupCollection, ProductCompressionGroup>("SELECT DISTINCT g.* FROM CompressionGroup g JOIN ProductCompressionGroup pg ON pg.CompressionGroupId = g.Id WHERE pg.ParentProductId = @id ORDER BY g.Id", "@id", productId);
		}

		/// <summary>The specification types of the listed content items ("1,2") of that type, each with the item it belongs to.</summary>
		public ContentSpecificationTypeInformationCollection GetSpecificationsByContentTypeIdContentIdList(ContentType contentType, string contentIds)
		{
			var collection = new ContentSpecificationTypeInformationCollection();
			foreach (Specification specification in Db.Query<Specification>("SELECT * FROM Specification WHERE ContentType = @type AND ',' || @ids || ',' LIKE '%,' || ContentId || ',%' ORDER BY Id", "@type", contentType, "@ids", contentIds ?? string.Empty))
			{
				collection.Add(new ContentSpecificationTypeInformation { ContentId = specification.ContentId, SpecificationType = GetSpecificationType(specification.SpecificationTypeId) });
			}

			return collection;
		}

		/// <summary>The product's child products in the compression group; with search options ("1,2"), only those carrying all of them.</summary>
		public ProductCollection GetChildProductsByProductCompressionGroupIdSearchOptionIds(int productId, int compressionGroupId, string searchOptionIds, GeoLocation location)
		{
			string options = searchOptionIds ?? string.Empty;
			return Db.QueryInto<ProductCollection, Product>("SELECT p.* FROM Product p JOIN ProductCompressionGroup pg ON pg.ChildProductId = p.Id WHERE pg.ParentProductId = @id AND pg.CompressionGroupId = @group " +
				"AND (SELECT COUNT(DISTINCT SearchOptionId) FROM ProductSearchOption WHERE ProductId = p.Id AND ',' || @options || ',' LIKE '%,' || SearchOptionId || ',%') = @count ORDER BY pg.Id",
				"@id", productId, "@group", compressionGroupId, "@options", options, "@count", options.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Length);
		}

		/// <summary>Adds the category's parameters to the set.</summary>
		public void SetCategoryParameters(Parameters parameters, int categoryId)
		{
			parameters.CategoryParameters.AddRange(Db.Query<CategoryParameter>("SELECT * FROM CategoryParameter WHERE CategoryId = @id", "@id", categoryId));
		}

		public void SetProductParameters(Parameters parameters, int productId)
		{
			parameters.ProductParameters.AddRange(Db.Query<ProductParameter>("SELECT * FROM ProductParameter WHERE ProductId = @id", "@id", productId));
		}

		public void SetVendorParameters(Parameters parameters, int vendorId)
		{
			parameters.VendorParameters.AddRange(Db.Query<VendorParameter>("SELECT * FROM VendorParameter WHERE VendorId = @id", "@id", vendorId));
		}
	}
}
