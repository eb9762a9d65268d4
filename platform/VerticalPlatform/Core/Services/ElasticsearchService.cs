/*
 * Builds Elasticsearch query bodies as JSON objects, posts them to an index's _search endpoint and
 * turns the replies into the platform's result documents. Category product searches start from a
 * body made by CategoryProductQueryBuilder, then adjust paging, size and aggregations before
 * posting. Site-wide searches build their own multi_match body in SiteSearch against the
 * "-sitesearch" companion index. Every request goes through PostText, which reads the server URL
 * on each call and keeps no connection or state between calls. Post deserializes the reply into
 * CategoryProductResultDocument; the other callers parse it as raw JSON.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Services.Request;
using VerticalPlatform.Elastic.Core;
using VerticalPlatform.Elastic.Core.QueryBuilders.Document;

namespace VerticalPlatform.Core.Services
{
	/// <summary>Searches the site's product index on the Elasticsearch server named by ElasticSearchServerUrl
	/// (the environment variable of that name overrides the appSetting).</summary>
	public class ElasticsearchService
	{
		public CategoryProductResultDocument SearchFilteredCategoryProducts(CategorySearchInformation request)
		{
			return Post(request.Index, CategoryProductQueryBuilder.Search(request, null));
		}

		/// <summary>Only the vendor buckets (product count per vendor) of the matching products.</summary>
		public CategoryProductResultDocument SearchCompressedVendors(CategorySearchInformation request, int size)
		{
			// Starts from the full category search body, whose "aggs" object must already exist,
			// since the lines below add or replace entries inside it.
			JObject body = CategoryProductQueryBuilder.Search(request, null);
			// from 0 and size 0 make the server return no hits, only the hit total and the
			// aggregations.
			body["from"] = 0;
			body["size"] = 0;
			// Each terms aggregation returns at most size buckets, e.g. size 20 gives the 20
			// vendors with the most matching products.
			body["aggs"]["vendors"] = CategoryProductQueryBuilder.Terms("vendors.contentId", size);
			body["aggs"]["reviews"] = CategoryProductQueryBuilder.Terms("reviews", size);
			return Post(request.Index, body);
		}

		/// <summary>How many products match.</summary>
		public int GetFilteredCategoryProductsCount(CategorySearchInformation request)
		{
			// Size 0 drops the hit list, but Hits.Total still counts every matching document, and
			// that count is the value returned.
			JObject body = CategoryProductQueryBuilder.Search(request, null);
			body["from"] = 0;
			body["size"] = 0;
			return Post(request.Index, body).Hits.Total;
		}

		/// <summary>The matching products among request.ChildProductIds.</summary>
		public IEnumerable<CategoryProductHitDocument> SearchChildProducts(CategorySearchInformation request)
		{
			return Post(request.Index, CategoryProductQueryBuilder.Search(request, null)).Hits.Hits;
		}

		/// <summary>The vendor buckets (featured product count per vendor) of the featured products, at most count.</summary>
		public List<AggregationBucketDocument> SearchFeaturedCompressedVendors(CategorySearchFeaturedProductInformation request, int count)
		{
			JObject body = CategoryProductQueryBuilder.Featured(request, null);
			body["size"] = 0;
			// Unlike SearchCompressedVendors, this replaces the whole "aggs" object, so any
			// aggregations of the Featured body are dropped and only the vendor buckets come back.
			body["aggs"] = new JObject { ["vendors"] = CategoryProductQueryBuilder.Terms("vendors.contentId", count) };
			return Post(request.Index, body).Aggregations.Vendors.Buckets;
		}

		public CategoryProductResultDocument SearchSqlBasedCategoryProducts(CategorySearchInformation request)
		{
			return SearchFilteredCategoryProducts(request);
		}

		public CategoryFeaturedProductResultDocument SearchSqlBasedFeaturedProducts(CategorySearchFeaturedProductInformation request)
		{
			// Copies only the hits into the featured result document; its other fields keep their
			// defaults.
			return new CategoryFeaturedProductResultDocument { Hits = SearchFeaturedProducts(request).Hits };
		}

		/// <summary>The matching products of the given vendors, up to Size products per vendor slot.</summary>
		public CategoryProductResultDocument SearchVendorCompressedProducts(CategorySearchInformation request, List<int> vendorIds)
		{
			JObject body = CategoryProductQueryBuilder.Search(request, vendorIds);
			// The page size is the square of request.Size, e.g. Size 5 allows 25 hits in one
			// reply; from stays as the builder set it.
			body["size"] = request.Size * request.Size;
			return Post(request.Index, body);
		}

		public CategoryProductResultDocument SearchFeaturedProducts(CategorySearchFeaturedProductInformation request)
		{
			return Post(request.Index, CategoryProductQueryBuilder.Featured(request, null));
		}

		public CategoryProductResultDocument SearchVendorCompressedFeaturedProducts(CategorySearchFeaturedProductInformation request, List<int> vendorIds)
		{
			return Post(request.Index, CategoryProductQueryBuilder.Featured(request, vendorIds));
		}

		/// <summary>The vendor buckets (vendor id, product count) of the category search's products, at most request.Size.</summary>
		public List<AggregationBucketDocument> SearchUniqueVendors(CategorySearchInformation request)
		{
			// request.Size serves as the bucket count, so Size 10 returns at most 10 vendors.
			return SearchCompressedVendors(request, request.Size).Aggregations.Vendors.Buckets;
		}

		public List<SiteSearchCommonResultDocument> SearchSiteWideFilteredArticles(SiteSearchInformation request)
		{
			return SiteSearch(request, "Article").Select(h => h.Item1).ToList();
		}

		/// <summary>The article hits grouped by article type, the groups in the order of their best hit.</summary>
		public SiteSearchArticleResultDocument SearchSiteWideFilteredArticlesWithGroup(SiteSearchInformation request)
		{
			var result = new SiteSearchArticleResultDocument();
			// GroupBy keeps groups in the order their first hit appears, and hits arrive sorted
			// descending, so the group holding the best hit comes first. A hit without
			// articleTypeId falls into group 0.
			foreach (var group in SiteSearch(request, "Article").GroupBy(h => (int?)h.Item2["articleTypeId"] ?? 0))
			{
				result.ArticleTypes.Add(new SiteSearchArticleTypeResultDocument
				{
					ArticleTypeId = group.Key,
					ArticleTypeName = (string)group.First().Item2["articleTypeName"],
					Articles = group.Select(h => h.Item1).ToList(),
				});
			}

			return result;
		}

		public SiteSearchCategoryResultDocument SearchSiteWideFilteredCategories(SiteSearchInformation request)
		{
			return new SiteSearchCategoryResultDocument { Categories = SiteSearch(request, "Category").Select(h => h.Item1).ToList() };
		}

		public SiteSearchCategoryResultDocument SearchSiteWideFilteredCategoriesForAllContent(SiteSearchInformation request)
		{
			return SearchSiteWideFilteredCategories(request);
		}

		public SiteSearchProductResultDocument SearchSiteWideFilteredProducts(SiteSearchInformation request)
		{
			return new SiteSearchProductResultDocument { Products = SiteSearch(request, "Product").Select(h => h.Item1).ToList() };
		}

		public SiteSearchVendorResultDocument SearchSiteWideFilteredVendors(SiteSearchInformation request)
		{
			return new SiteSearchVendorResultDocument { Vendors = SiteSearch(request, "Vendor").Select(h => h.Item1).ToList() };
		}

		public SiteSearchForumThreadResultDocument SearchSiteWideFilteredForumThreads(SiteSearchInformation request)
		{
			return new SiteSearchForumThreadResultDocument { ForumThreads = SiteSearch(request, "ForumThread").Select(h => h.Item1).ToList() };
		}

		/// <summary>Article, product, vendor and forum thread hits together (categories are searched on their own).</summary>
		public SiteSearchAllResultListDocument SearchSiteWideFilteredAllContent(SiteSearchInformation request)
		{
			var result = new SiteSearchAllResultListDocument();
			// One search over four content types; articleTypeName is null for hits whose source
			// has none.
			result.ResultList.AddRange(SiteSearch(request, "Article", "Product", "Vendor", "ForumThread").Select(h => new SiteSearchAllResultDocument
			{
				ContentType = (string)h.Item2["contentType"],
				ArticleTypeName = (string)h.Item2["articleTypeName"],
				CommonResult = h.Item1,
			}));
			return result;
		}

		/// <summary>Searches the site's site-search index ("{index}-sitesearch") for the text among the content types, filtered by the
		/// request's article types and vendors, by relevance or newest first; each hit with its source document.</summary>
		private static List<Tuple<SiteSearchCommonResultDocument, JObject>> SiteSearch(SiteSearchInformation request, params string[] contentTypes)
		{
			// A terms filter matches a document whose contentType equals any listed value.
			var filters = new JArray(new JObject(new JProperty("terms", new JObject(new JProperty("contentType", new JArray(contentTypes))))));
			if (request.ArticleTypes != null && request.ArticleTypes.Count > 0)
			{
				// Added only when article types are given, so a null or empty list means no
				// article type filter rather than matching nothing.
				filters.Add(new JObject(new JProperty("terms", new JObject(new JProperty("articleTypeId", new JArray(request.ArticleTypes.Select(t => t.Id)))))));
			}

			if (!string.IsNullOrEmpty(request.VendorIds))
			{
				// VendorIds is a comma list such as "3,7", sent as [3,7]; int.Parse throws
				// FormatException on an empty or non-numeric entry, as in "3,,7".
				filters.Add(new JObject(new JProperty("terms", new JObject(new JProperty("vendors", new JArray(request.VendorIds.Split(',').Select(int.Parse)))))));
			}

			// Hits are always sorted descending: by relevance when SortBy is empty, otherwise by
			// the named field.
			string sortBy = string.IsNullOrEmpty(request.SortBy) ? "_score" : request.SortBy;
			// cross_fields with operator and requires every search word to appear in name or text,
			// with name weighted three times; a null SearchText is sent as an empty query.
			var body = new JObject(
				new JProperty("query", new JObject(new JProperty("bool", new JObject(
					new JProperty("must", new JArray(new JObject(new JProperty("multi_match", new JObject(
						new JProperty("query", request.SearchText ?? string.Empty), new JProperty("type", "cross_fields"), new JProperty("operator", "and"),
						new JProperty("fields", new JArray("name^3", "text"))))))),
					new JProperty("filter", filters))))),
				new JProperty("sort", new JArray(new JObject(new JProperty(sortBy, new JObject(new JProperty("order", "desc")))))),
				new JProperty("from", 0),
				new JProperty("size", request.Size));
			JObject answer = JObject.Parse(PostText(request.Index + "-sitesearch", body));
			return answer["hits"]["hits"].Select(hit =>
			{
				var source = (JObject)hit["_source"];
				// A missing hasImage reads as false; Elasticsearch returns a null _score when
				// sorting by another field, which is stored as 0.
				return Tuple.Create(new SiteSearchCommonResultDocument
				{
					Id = (int)source["contentId"],
					ContentName = (string)source["name"],
					FixedUrl = (string)source["fixedUrl"],
					HasImage = (bool?)source["hasImage"] ?? false,
					Synopsis = (string)source["text"],
					Score = (double?)hit["_score"] ?? 0,
				}, source);
			}).ToList();
		}

		/// <summary>The server's answer to a search of the index.</summary>
		public JObject Search(string index, JObject body)
		{
			return JObject.Parse(PostText(index, body));
		}

		/// <summary>For each question, the vendors or the options of the search group that the search's products have, with
		/// their product counts.</summary>
		public List<Elastic.Core.Data.CompositeEntities.ProgressiveFilterInformation> GetValidSearchOptionAndVendorValues(List<ProgressiveFilterInformation> filters)
		{
			var searchCategoryService = ServiceFactory.CreateService<SearchCategoryService>();
			var results = new List<Elastic.Core.Data.CompositeEntities.ProgressiveFilterInformation>();
			foreach (ProgressiveFilterInformation filter in filters)
			{
				bool vendors = filter.ContentType == ContentType.Vendor;
				JObject body = CategoryProductQueryBuilder.Search(filter.SearchInfo, null);
				body["size"] = 0;
				body["aggs"]["valid"] = CategoryProductQueryBuilder.Terms(vendors ? "vendors.contentId" : "searchOptions", 100000);
				var result = new Elastic.Core.Data.CompositeEntities.ProgressiveFilterInformation
				{
					ContentType = vendors ? Elastic.Core.Data.Entities.ContentType.Vendor : Elastic.Core.Data.Entities.ContentType.SearchOption,
					ContentId = filter.ContentId,
				};
				// One request per filter, so an empty filter list makes no request and returns an
				// empty list.
				foreach (JToken bucket in JObject.Parse(PostText(filter.SearchInfo.Index, body))["aggregations"]["valid"]["buckets"])
				{
					int id = (int)bucket["key"];
					// Vendor buckets are all kept. An option bucket is kept only when that option
					// belongs to the filter's search group; an unknown option id yields null,
					// which never equals the group id, so it is dropped.
					if (vendors || searchCategoryService.GetSearchOption(id)?.SearchGroupId == filter.ContentId)
					{
						// doc_count is the number of matching products that have that vendor or
						// option.
						result.ValidContents[id] = (int)bucket["doc_count"];
					}
				}

				results.Add(result);
			}

			return results;
		}

		private static CategoryProductResultDocument Post(string index, JObject body)
		{
			return JsonConvert.DeserializeObject<CategoryProductResultDocument>(PostText(index, body));
		}

		private static string PostText(string index, JObject body)
		{
			// Read on every call, the environment variable taking precedence; if neither is set,
			// serverUrl is null and TrimEnd throws NullReferenceException.
			string serverUrl = Environment.GetEnvironmentVariable("ElasticSearchServerUrl") ?? ConfigurationManager.AppSettings["ElasticSearchServerUrl"];
			// UploadString sends a POST and throws WebException when the server answers with an
			// error status.
			using (var client = new WebClient())
			{
				client.Encoding = Encoding.UTF8;
				client.Headers[HttpRequestHeader.ContentType] = "application/json";
				// A trailing slash on the server URL is dropped, and the index is lowercased, e.g.
				// index "Products" posts to "<server>/products/_search".
				return client.UploadString(serverUrl.TrimEnd('/') + "/" + index.ToLowerInvariant() + "/_search", body.ToString(Formatting.None));
			}
		}
	}
}
