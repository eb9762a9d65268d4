using System;

namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A reader's comment on an article (or one of its sections), or a reply (ReplyToId) to another comment.</summary>
	public class ArticleComment
	{
		public int Id { get; set; }
		public int ArticleId { get; set; }
		public int? ArticleSectionId { get; set; }
		public int? ReplyToId { get; set; }
		public int UserId { get; set; }
		public string Nickname { get; set; }
		public string Email { get; set; }
		public string Comment { get; set; }
		public string IP { get; set; }
		public long IPNumeric { get; set; }
		public bool Enabled { get; set; }
		public DateTime Created { get; set; }
	}
}
