namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>Where a specification is shown (bit flags).</summary>
	[System.Flags]
	public enum SpecificationDisplayMode
	{
		ProductDetail = 2,
	}
}
