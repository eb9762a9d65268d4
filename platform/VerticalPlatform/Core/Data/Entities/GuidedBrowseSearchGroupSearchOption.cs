namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>An option chosen for a guided browse search group.</summary>
	public class GuidedBrowseSearchGroupSearchOption
	{
		public int Id { get; set; }
		public int GuidedBrowseSearchGroupId { get; set; }
		public int SearchOptionId { get; set; }
	}
}
