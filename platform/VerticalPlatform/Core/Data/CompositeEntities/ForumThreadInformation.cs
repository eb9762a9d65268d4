using System;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.CompositeEntities
{
	/// <summary>A forum thread with its post count, author, last post's author and date, and topic title.</summary>
	public class ForumThreadInformation
	{
		public ForumThread ForumThread { get; set; }
		public int PostCount { get; set; }
		public string ThreadAuthor { get; set; }
		public string LastPostAuthor { get; set; }
		public DateTime? LastPostModifiedDate { get; set; }
		public string ForumTopicTitle { get; set; }
	}
}
