/*
 * One placement of a module definition on a page, in a named pane, ordered by SortOrder.
 */
namespace VerticalPlatform.Core.Data.Entities
{
	public class ModuleInstance
	{
		public int Id { get; set; }
		public int PageId { get; set; }
		public int ModuleDefinitionId { get; set; }
		/// <summary>
		/// Null when the instance has no parent instance.
		/// </summary>
		public int? ParentId { get; set; }
		public string Pane { get; set; }
		public string Title { get; set; }
		public string TitleLinkUrl { get; set; }
		public string CustomCssClass { get; set; }
		public int SortOrder { get; set; }
		public bool Enabled { get; set; }
	}
}
