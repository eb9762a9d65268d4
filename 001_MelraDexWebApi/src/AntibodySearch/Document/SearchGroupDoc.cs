/*
 * A named group of search options, serialised as gi, gn and sos. The options list is created with
 * the group and exposed get-only, so entries are added to it in place.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MelraDex.Web.Api.AntibodySearch.Document {
    [JsonObject]
    public class SearchGroupDoc {
        private IList<SearchOptionDoc> searchOptions = new List<SearchOptionDoc>();

        [JsonProperty(PropertyName = "gi")]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "gn")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "sos")]
        public IList<SearchOptionDoc> SearchOptions {
            get { return searchOptions; }
        }
    }
}
