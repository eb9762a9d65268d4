/*
 * Settings of a specification kind: its name in SpecType and flags for visibility, search,
 * expanded view, empty display and description roles.
 */
namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A kind of specification.</summary>
	public class SpecificationType
	{
		public int Id { get; set; }
		public string SpecType { get; set; }
		public bool Enabled { get; set; }
		public bool IsVisible { get; set; }
		public bool SearchEnabled { get; set; }
		public bool IsExpandedView { get; set; }
		public bool DisplayEmpty { get; set; }
		public bool IsDescription { get; set; }
		public bool IsSeoDescription { get; set; }
		public bool IsQuantity { get; set; }
	}
}
