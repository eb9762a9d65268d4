using System;

namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A post in a forum thread (Post: its text with the forum's [b], [i], [u], [q] and [br] codes).</summary>
	public class ForumThreadPost
	{
		public int Id { get; set; }
		public int ForumThreadId { get; set; }
		public int? UserId { get; set; }
		public string Subject { get; set; }
		public string Post { get; set; }
		public int Status { get; set; }
		public bool IsPublicUser { get; set; }
		public bool Enabled { get; set; }
		public DateTime Created { get; set; }
		public DateTime Modified { get; set; }
	}
}
