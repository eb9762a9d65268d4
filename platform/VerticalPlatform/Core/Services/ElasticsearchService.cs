using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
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
			JObject body = CategoryProductQueryBuilder.Search(request, null);
			body["from"] = 0;
			body["size"] = 0;
			body["aggs"]["vendors"] = CategoryProductQueryBuilder.Terms("vendors.contentId", size);
			return Post(request.Index, body);
		}

		/// <summary>The matching products of the given vendors, up to Size products per vendor slot.</summary>
		public CategoryProductResultDocument SearchVendorCompressedProducts(CategorySearchInformation request, List<int> vendorIds)
		{
			JObject body = CategoryProductQueryBuilder.Search(request, vendorIds);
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

		private static CategoryProductResultDocument Post(string index, JObject body)
		{
			string serverUrl = Environment.GetEnvironmentVariable("ElasticSearchServerUrl") ?? ConfigurationManager.AppSettings["ElasticSearchServerUrl"];
			using (var client = new WebClient())
			{
				client.Encoding = Encoding.UTF8;
				client.Headers[HttpRequestHeader.ContentType] = "application/json";
				string answer = client.UploadString(serverUrl.TrimEnd('/') + "/" + index.ToLowerInvariant() + "/_search", body.ToString(Formatting.None));
				return JsonConvert.DeserializeObject<CategoryProductResultDocument>(answer);
			}
		}
	}
}
