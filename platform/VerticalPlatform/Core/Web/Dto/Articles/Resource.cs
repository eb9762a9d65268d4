using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Web.Dto.Articles
{
	/// <summary>A section's resource; the subclasses carry the settings of the parts the page builds, read from
	/// the resource's attributes of the same names.</summary>
	public class Resource
	{
		public int Id { get; set; }
		public ResourceType ResourceType { get; set; }
		public string Content { get; set; }
	}
}
