/*
 * Numeric id and text for an error, written to JSON under the keys error_id and error.
 */
using Newtonsoft.Json;

namespace MelraDex.Web.Api.AntibodySearch.Document {
    [JsonObject]
    public class ErrorDoc {
        [JsonProperty(PropertyName = "error_id")]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "error")]
        public string Name { get; set; }
    }
}
