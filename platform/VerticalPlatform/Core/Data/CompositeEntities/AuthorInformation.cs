using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.CompositeEntities
{
	/// <summary>An author of an article.</summary>
	public class AuthorInformation
	{
		public int ArticleId { get; set; }
		public Author Author { get; set; }
	}
}
