/*
 * Top-level JSON envelope with one-letter keys. Each slot is typed object, so any payload fits.
 * Null slots are left out of the output, so a response carries only the parts that were set.
 */
using Newtonsoft.Json;

namespace MelraDex.Web.Api.AntibodySearch.Document {
    [JsonObject]
    public class MainDoc {
        public MainDoc() { }

        [JsonProperty(PropertyName = "b", NullValueHandling = NullValueHandling.Ignore)]
        public object Body { get; set; }

        [JsonProperty(PropertyName = "h", NullValueHandling = NullValueHandling.Ignore)]
        public object Header { get; set; }

        [JsonProperty(PropertyName = "v", NullValueHandling = NullValueHandling.Ignore)]
        public object Vendors { get; set; }

        [JsonProperty(PropertyName = "e", NullValueHandling = NullValueHandling.Ignore)]
        public object Error { get; set; }
    }
}
