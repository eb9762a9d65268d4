namespace VerticalPlatform.Core.Data.CompositeEntities
{
	/// <summary>A product with one of its vendors (held by the secondary-leads model, which reads no member of it).</summary>
	public class ProductVendorComposite
	{
	}
}
