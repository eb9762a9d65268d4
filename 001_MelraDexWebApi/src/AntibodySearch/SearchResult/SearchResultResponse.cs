/*
 * Holds a string header map, a list of ProductDoc and a list of VendorDoc. All three are created
 * with the object and exposed get-only, so callers fill them in place and never see null.
 */
using System.Collections.Generic;
using MelraDex.Web.Api.AntibodySearch.Document;

namespace MelraDex.Web.Api.AntibodySearch.SearchResult {
	public class SearchResultResponse {
		public SearchResultResponse() { }

        private Dictionary<string, string> header = new Dictionary<string, string>();
        private IList<ProductDoc> body = new List<ProductDoc>();
        private List<VendorDoc> vendors = new List<VendorDoc>();

        public Dictionary<string, string> Header {
            get { return header; }
        }

        public IList<ProductDoc> Body {
            get { return body; }
        }

        public List<VendorDoc> Vendors {
            get { return vendors; }
        }
	}
}
