using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.CompositeEntities
{
	/// <summary>A comment in a comment thread, at its depth (Level 0: a comment on the article, 1: a reply to one...).</summary>
	public class ArticleCommentNode : ArticleComment
	{
		public int Level { get; set; }
	}
}
