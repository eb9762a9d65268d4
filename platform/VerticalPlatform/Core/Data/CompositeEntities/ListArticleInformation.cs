using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.CompositeEntities
{
	/// <summary>An article of a list, with the name of the group it is listed under.</summary>
	public class ListArticleInformation
	{
		public Article Article { get; set; }
		public string GroupName { get; set; }
	}
}
