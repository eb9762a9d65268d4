namespace VerticalPlatform.Elastic.Core.Data.Entities
{
	/// <summary>The kinds of content a progressive filter counts (the numbers of the core content types).</summary>
	public enum ContentType
	{
		Vendor = 5,
		SearchOption = 407,
	}
}
