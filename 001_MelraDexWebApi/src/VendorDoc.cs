/*
 * Vendor entry serialized to JSON as id, name and vpc, the vendor's product count.
 */
using Newtonsoft.Json;
public class VendorDoc
{
	[JsonProperty(PropertyName = "id")]
	public int Id
	{
		get;
		set;
	}

	[JsonProperty(PropertyName = "name")]
	public string Name
	{
		get;
		set;
	}

	[JsonProperty(PropertyName = "vpc")]
	public int VendorProductCount
	{
		get;
		set;
	}
}
