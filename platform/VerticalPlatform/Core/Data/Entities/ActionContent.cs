/*
 * Links an action to one content item, with its enabled, default and featured switches and its
 * sort position.
 */
namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>An action offered for a content item.</summary>
	public class ActionContent
	{
		public int Id { get; set; }
		public int ActionId { get; set; }
		public ContentType ContentType { get; set; }
		public int ContentId { get; set; }
		public bool Enabled { get; set; }
		public bool IsDefault { get; set; }
		public bool IsFeatured { get; set; }
		/// <summary>
		/// Read-only mirror of IsDefault.
		/// </summary>
		public bool DefaultAction { get { return IsDefault; } }
		public int SortOrder { get; set; }
	}
}
