namespace VerticalPlatform.Core.Services
{
	/// <summary>The formats data is converted to (named by an alias of the web services).</summary>
	public enum XmlConverterDataFormat
	{
	}
}
