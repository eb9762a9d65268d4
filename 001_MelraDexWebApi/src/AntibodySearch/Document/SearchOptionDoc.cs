/*
 * Id and name of one search option, serialised under the keys oi and on.
 */
using Newtonsoft.Json;

namespace MelraDex.Web.Api.AntibodySearch.Document {
    [JsonObject]
    public class SearchOptionDoc {
        [JsonProperty(PropertyName = "oi")]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "on")]
        public string Name { get; set; }
    }
}
