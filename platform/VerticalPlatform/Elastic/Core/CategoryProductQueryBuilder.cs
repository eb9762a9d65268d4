/*
 * Builds Elasticsearch request bodies for category product listings. Search returns one sorted
 * page, and Featured returns the top-scoring featured products above a score floor. Both share
 * Query: a bool query whose must part matches the text and whose filter part holds every
 * restriction, wrapped in a function_score that adds the products' searchRank and rank values to
 * the text score. Search then adds a discard filter by walking the JSON that Query built, so that
 * path must match Query's layout.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Services.Request;

namespace VerticalPlatform.Elastic.Core
{
	/// <summary>Builds the Elasticsearch query JSON of category product searches.</summary>
	public static class CategoryProductQueryBuilder
	{
		/// <summary>One page of products; sorted by score for "Relevancy", by the specification type's value when one is given,
		/// by vendor name ("Vendor"), price ("Price"), else by name; the featured ranks first for the sorts other than score.</summary>
		public static JObject Search(CategorySearchInformation request, IEnumerable<int> vendorIds)
		{
			// "from" and "size" page the hits. "aggs" starts empty so that optional aggregations
			// can be added to it.
			var body = new JObject
			{
				["from"] = request.From,
				["size"] = request.Size,
				["query"] = Query(request, vendorIds, false),
				["sort"] = Sort(request),
				["aggs"] = new JObject()
			};
			// For DiscardProductIds "3,8", a must_not terms filter on contentId [3,8] is added to
			// the filter array that Query created. A non-numeric piece makes int.Parse throw.
			if (!string.IsNullOrEmpty(request.DiscardProductIds))
			{
				var discarded = new JObject { ["terms"] = new JObject { ["contentId"] = new JArray(request.DiscardProductIds.Split(',').Select(int.Parse)) } };
				((JArray)body["query"]["function_score"]["query"]["bool"]["filter"]).Add(new JObject { ["bool"] = new JObject { ["must_not"] = discarded } });
			}

			if (request.IncludeTotalProductData)
			{
				// Aggregations cover every matching document, not just this page, so these up to
				// 100000 contentId buckets list all the products that match.
				body["aggs"]["hit"] = Terms("contentId", 100000);
			}

			return body;
		}

		/// <summary>Featured products (rank 3 or 4) scoring at least MinScore.</summary>
		public static JObject Featured(CategorySearchFeaturedProductInformation request, IEnumerable<int> vendorIds)
		{
			// min_score drops products whose summed score (text plus rank functions) falls below
			// the threshold, and the rest are ordered by score alone.
			return new JObject
			{
				["size"] = request.Size,
				["min_score"] = request.MinScore,
				["query"] = Query(request, vendorIds, true),
				["sort"] = new JArray(new JObject { ["_score"] = new JObject { ["order"] = "desc" } })
			};
		}

		private static JArray Sort(CategorySearchInformation request)
		{
			// Score order applies for "Relevancy", or when neither a sort name nor a specification
			// type is given. A specification type with an empty SortBy gives a specification sort.
			if (request.SortBy == "Relevancy" || (string.IsNullOrEmpty(request.SortBy) && request.SortSpecTypeId == 0))
			{
				return new JArray(new JObject { ["_score"] = new JObject { ["order"] = "desc" } });
			}

			// The specification type wins over SortBy. For example, SortBy "Vendor" with
			// SortSpecTypeId 12 and a search-enabled spec sorts on
			// specifications.searchEnabledSpecs.12.value.
			string field = request.SortSpecTypeId > 0
				? "specifications." + (request.SortBySearchEnabledSpec ? "searchEnabledSpecs." : "searchDisabledSpecs.") + request.SortSpecTypeId + ".value"
				: request.SortBy == "Vendor" ? "vendors.name.raw" : request.SortBy == "Price" ? "vendors.prices.price" : "name.raw";
			// Anything other than "DESC" in any letter case, null included, sorts ascending.
			string order = string.Equals(request.SortOrder, "DESC", System.StringComparison.OrdinalIgnoreCase) ? "desc" : "asc";
			// SortBy "Price" with "desc" gives [{featured: desc}, {vendors.prices.price: desc}]:
			// higher featured values come first, and price orders products within each group.
			return new JArray(new JObject { ["featured"] = new JObject { ["order"] = "desc" } }, new JObject { [field] = new JObject { ["order"] = order } });
		}

		/// <summary>
		/// The size caps the number of buckets returned.
		/// </summary>
		public static JObject Terms(string field, int size)
		{
			return new JObject { ["terms"] = new JObject { ["field"] = field, ["size"] = size } };
		}

		private static JObject Query(CategorySearchCriteria criteria, IEnumerable<int> vendorIds, bool featured)
		{
			// The filters sit in a bool filter clause, so all of them must match and none of them
			// changes the score.
			var filters = new JArray();
			if (criteria.Category != null)
			{
				filters.Add(TermFilter("term", "categories", criteria.Category.Id));
			}

			// Options of one group are alternatives; different groups must all match.
			foreach (var group in criteria.SearchOptions.GroupBy(o => o.SearchGroupId))
			{
				// For options 1 and 2 in group A and option 5 in group B, this adds terms [1,2]
				// and terms [5], so a product needs 1 or 2, and also 5.
				filters.Add(TermFilter("terms", "searchOptions", new JArray(group.Select(o => o.Id))));
			}

			if (criteria.AspectContents.Count > 0)
			{
				// All aspect contents share one terms filter, so a product needs only one of their
				// search options.
				filters.Add(TermFilter("terms", "searchOptions", new JArray(criteria.AspectContents.Select(a => a.SearchOptionId))));
			}

			if (!string.IsNullOrEmpty(criteria.FilterVendorIds))
			{
				filters.Add(TermFilter("terms", "vendors.contentId", new JArray(criteria.FilterVendorIds.Split(',').Select(int.Parse))));
			}

			// FilterVendorIds and vendorIds are separate filters, so when both are given a product
			// needs a vendor from each list.
			if (vendorIds != null)
			{
				filters.Add(TermFilter("terms", "vendors.contentId", new JArray(vendorIds)));
			}

			if (criteria.Country != null)
			{
				// Products sold in the country, or not limited to any country.
				filters.Add(new JObject
				{
					["bool"] = new JObject
					{
						["should"] = new JArray(
							TermFilter("term", "countries", criteria.Country.Id),
							new JObject { ["bool"] = new JObject { ["must_not"] = new JObject { ["exists"] = new JObject { ["field"] = "countries" } } } })
					}
				});
			}

			// ChildProductIds and Rank exist only on paged search requests; for other criteria
			// types the cast gives null and both filters are skipped.
			var page = criteria as CategorySearchInformation;
			if (page != null && !string.IsNullOrEmpty(page.ChildProductIds))
			{
				filters.Add(TermFilter("terms", "contentId", new JArray(page.ChildProductIds.Split(',').Select(int.Parse))));
			}

			if (page != null && page.Rank.HasValue)
			{
				filters.Add(TermFilter("term", "rank", page.Rank.Value));
			}

			if (featured)
			{
				// Featured requests keep only the two featured rank values.
				filters.Add(TermFilter("terms", "rank", new JArray(ProductRank.Featured, ProductRank.Premium)));
			}

			// Blank text uses match_all, so every product gets the same base score and the rank
			// functions decide the order. With text, cross_fields with "and" needs every term to
			// appear in at least one field, with name weighted 3 and catalog weighted 2.
			JObject text = string.IsNullOrWhiteSpace(criteria.SearchText)
				? new JObject { ["match_all"] = new JObject() }
				: new JObject
				{
					["multi_match"] = new JObject
					{
						["query"] = criteria.SearchText,
						["type"] = "cross_fields",
						["operator"] = "and",
						["fields"] = new JArray("name^3", "catalog^2", "keywords")
					}
				};

			// Each function is the field's value times its factor, the two are summed, and that
			// sum is added to the query score. For example, a text score of 1, searchRank 5 × 0.1
			// and rank 3 × 2 give 1 + 0.5 + 6 = 7.5.
			return new JObject
			{
				["function_score"] = new JObject
				{
					["query"] = new JObject { ["bool"] = new JObject { ["must"] = text, ["filter"] = filters } },
					["functions"] = new JArray(
						FieldValueFactor("searchRank", criteria.CompletenessMultiplier),
						FieldValueFactor("rank", criteria.BusinessValueMultiplier)),
					["score_mode"] = "sum",
					["boost_mode"] = "sum"
				}
			};
		}

		private static JObject TermFilter(string kind, string field, JToken value)
		{
			return new JObject { [kind] = new JObject { [field] = value } };
		}

		private static JObject FieldValueFactor(string field, double factor)
		{
			// "missing": 0 makes a product without the field add nothing to the score.
			return new JObject { ["field_value_factor"] = new JObject { ["field"] = field, ["factor"] = factor, ["missing"] = 0 } };
		}
	}
}
