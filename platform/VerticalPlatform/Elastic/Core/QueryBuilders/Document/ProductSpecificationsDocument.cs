/*
 * Specifications are split into two maps, search-enabled and search-disabled, keyed by
 * specification type id as a string. A specification sort reads specifications.{map}.{id}.value.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VerticalPlatform.Elastic.Core.QueryBuilders.Document
{
	/// <summary>A product's specifications keyed by specification type id.</summary>
	public class ProductSpecificationsDocument
	{
		[JsonProperty("searchEnabledSpecs")]
		public Dictionary<string, SpecificationDocument> SearchEnabledSpecs { get; set; }

		[JsonProperty("searchDisabledSpecs")]
		public Dictionary<string, SpecificationDocument> SearchDisabledSpecs { get; set; }
	}
}
