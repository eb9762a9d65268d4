using System;

namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A discussion in a forum topic, started by a user (UserId: the public user; null for a guest).</summary>
	public class ForumThread
	{
		public int Id { get; set; }
		public int TopicId { get; set; }
		public string Title { get; set; }
		public int? UserId { get; set; }
		public int Status { get; set; }
		public bool IsPublicUser { get; set; }
		public bool Enabled { get; set; }
		public DateTime Created { get; set; }
		public DateTime Modified { get; set; }
	}
}
