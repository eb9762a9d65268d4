using System.Collections.Generic;

namespace VerticalPlatform.Core.Web.Dto.Articles
{
	/// <summary>An article as the pages render it: its sections in order, each with its resources.</summary>
	public class Article
	{
		public int Id { get; set; }
		public List<Section> Sections { get; } = new List<Section>();
	}
}
