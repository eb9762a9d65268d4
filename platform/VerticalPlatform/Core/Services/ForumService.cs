using VerticalPlatform.Core.Data;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Services
{
	public class ForumService
	{
		public ForumTopic GetForumTopic(int forumTopicId)
		{
			return Db.Single<ForumTopic>("SELECT * FROM ForumTopic WHERE Id = @id", "@id", forumTopicId);
		}

		public ForumThread GetForumThread(int forumThreadId)
		{
			return Db.Single<ForumThread>("SELECT * FROM ForumThread WHERE Id = @id", "@id", forumThreadId);
		}

		public ForumThreadPost GetForumThreadPost(int forumThreadPostId)
		{
			return Db.Single<ForumThreadPost>("SELECT * FROM ForumThreadPost WHERE Id = @id", "@id", forumThreadPostId);
		}
	}
}
