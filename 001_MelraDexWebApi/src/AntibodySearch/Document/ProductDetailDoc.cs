/*
 * Extends ProductDoc with a vendor image and link, a price, int-keyed search option and group name
 * lookups, and a map from each int key to a list of int ids. Price is a non-nullable decimal, so
 * it is always written and is 0 when never set.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MelraDex.Web.Api.AntibodySearch.Document {
    public class ProductDetailDoc : ProductDoc {
        [JsonProperty(PropertyName = "vimg")]
        public string VendorImageUrl { get; set; }

        [JsonProperty(PropertyName = "vurl")]
        public string VendorUrl { get; set; }

        [JsonProperty(PropertyName = "pp")]
        public decimal Price { get; set; }

        [JsonProperty(PropertyName = "so")]
        public Dictionary<int, string> SearchOptions { get; set; }

        [JsonProperty(PropertyName = "sg")]
        public Dictionary<int, string> SearchGroups { get; set; }

        [JsonProperty(PropertyName = "sgso")]
        public Dictionary<int, List<int>> SearchGroupSearchOptions { get; set; }

        [JsonProperty(PropertyName = "pcsa")]
        public string ProductCategorySearchAspect { get; set; }
    }
}
