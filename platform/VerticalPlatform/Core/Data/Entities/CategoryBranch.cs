namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A parent-to-child link of the category hierarchy (a CategoryParent row) with the child's state.</summary>
	public class CategoryBranch
	{
		public bool Enabled { get; set; }
		public string DisplayName { get; set; }
		public string JumpPageDisplayName { get; set; }
	}
}
