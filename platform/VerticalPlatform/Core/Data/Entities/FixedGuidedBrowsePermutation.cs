namespace VerticalPlatform.Core.Data.Entities
{
	public class FixedGuidedBrowsePermutation
	{
		public int Id { get; set; }
		public int FixedGuidedBrowseId { get; set; }
		/// <summary>The option ids of one product-holding combination, each followed by a comma ("3,7,").</summary>
		public string SearchOptionPermutation { get; set; }
	}
}
