/*
 * An article section: the page it is on, an optional template section, its title and style, and
 * its resources in order.
 */
using System.Collections.Generic;

namespace VerticalPlatform.Core.Web.Dto.Articles
{
	public class Section
	{
		public int Id { get; set; }
		public int Page { get; set; }
		public int? TemplateSectionId { get; set; }
		public string Title { get; set; }
		public string CssClass { get; set; }
		public bool HideWhenEmpty { get; set; }
		public List<Resource> Resources { get; } = new List<Resource>();
	}
}
