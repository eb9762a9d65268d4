namespace VerticalPlatform.Core.Web.Facets
{
	/// <summary>A facet of a search result (named by an alias of the web services).</summary>
	public class IndividualFacetEntity
	{
	}
}
