/*
 * Name and value pair, serialised to JSON under the short keys n and v.
 */
using Newtonsoft.Json;

namespace MelraDex.Web.Api.AntibodySearch.Document {
    public class NameValueDoc {
        [JsonProperty(PropertyName = "n")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "v")]
        public string Value { get; set; }
    }
}
