/*
 * Product summary written to JSON with short keys. Specifications is get-only over a list created
 * with the object. Callers add NameValueDoc entries to that list rather than replacing it, and it
 * is never null on a new instance.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MelraDex.Web.Api.AntibodySearch.Document {
    public class ProductDoc {
        private IList<NameValueDoc> specifications = new List<NameValueDoc>();

        [JsonProperty(PropertyName = "pid")]
        public int ContentId { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string ContentName { get; set; }

        [JsonProperty(PropertyName = "vid")]
        public int VendorId { get; set; }

        [JsonProperty(PropertyName = "vendor")]
        public string VendorName { get; set; }

        [JsonProperty(PropertyName = "specs")]
        public IList<NameValueDoc> Specifications {
            get { return specifications; }
        }

        [JsonProperty(PropertyName = "surl")]
        public string SupplierUrl { get; set; }

        [JsonProperty(PropertyName = "featured")]
        public bool RelevancyFeatured { get; set; }

        [JsonProperty(PropertyName = "catno")]
        public string CatalogNumber { get; set; }
    }
}
