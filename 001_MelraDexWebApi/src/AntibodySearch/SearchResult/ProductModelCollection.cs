/*
 * Named collection of ProductModel items with no members of its own.
 */
using VerticalPlatform.Core.Collections;

namespace MelraDex.Web.Api.AntibodySearch.SearchResult {
	public class ProductModelCollection : Collection<ProductModel> {
	}
}
