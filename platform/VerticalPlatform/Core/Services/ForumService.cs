/*
 * Reads and writes forum topics, threads, posts and thread subscriptions with SQL run through Db,
 * using SQLite syntax (datetime('now', ...), || concatenation, LIMIT/OFFSET). Thread lists share
 * one statement, ThreadInformation, assembled once from AuthorOf and LastPost, which adds post
 * count, author names, last post and topic title to each enabled thread of an enabled topic.
 * QueryThreads wraps it as a subquery, counts, sorts through the SortColumns whitelist and pages.
 * Saving a post also mails subscribed users through EmailService, after the post is stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Text.RegularExpressions;
using System.Web;
using VerticalPlatform.Core.Data;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Services
{
	/// <summary>The sites' forums: topics, threads, posts and users' thread subscriptions. Lists show enabled items only.</summary>
	public class ForumService
	{
		/// <summary>The shown name of the public user whose id the column holds: the forum nickname, else the first name.</summary>
		private static string AuthorOf(string userIdColumn)
		{
			// Returns SQL text, not a value: the column name is pasted in, so it must be a column
			// reference; the result is null when the user has neither nickname nor first name.
			return "COALESCE((SELECT Nickname FROM PublicUserNickname WHERE PublicUserId = " + userIdColumn + "), (SELECT FirstName FROM PublicUserProfile WHERE PublicUserId = " + userIdColumn + "))";
		}

		/// <summary>A thread's latest enabled post (the newest, then the highest id).</summary>
		private const string LastPost = "(SELECT p.Id FROM ForumThreadPost p WHERE p.ForumThreadId = t.Id AND p.Enabled = 1 ORDER BY p.Modified DESC, p.Id DESC LIMIT 1)";

		private static readonly string ThreadInformation = "SELECT t.*, (SELECT COUNT(*) FROM ForumThreadPost p WHERE p.ForumThreadId = t.Id AND p.Enabled = 1) AS PostCount, " +
			AuthorOf("t.UserId") + " AS ThreadAuthor, (SELECT " + AuthorOf("p.UserId") + " FROM ForumThreadPost p WHERE p.Id = " + LastPost + ") AS LastPostAuthor, " +
			"(SELECT p.Modified FROM ForumThreadPost p WHERE p.Id = " + LastPost + ") AS LastPostModifiedDate, o.Title AS ForumTopicTitle " +
			"FROM ForumThread t JOIN ForumTopic o ON o.Id = t.TopicId WHERE t.Enabled = 1 AND o.Enabled = 1 AND o.SiteId = @site";

		/// <summary>
		/// Only these expressions ever reach ORDER BY. Keys match case-sensitively, so "Title" is
		/// not found and falls back to date; the date key uses the thread's own Modified when it
		/// has no post.
		/// </summary>
		private static readonly Dictionary<string, string> SortColumns = new Dictionary<string, string>
		{
			{ "title", "Title" }, { "user", "ThreadAuthor" }, { "post", "PostCount" }, { "date", "COALESCE(LastPostModifiedDate, Modified)" },
		};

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

		public ForumTopicCollection GetEnableForumTopics(int siteId)
		{
			return Db.QueryInto<ForumTopicCollection, ForumTopic>("SELECT * FROM ForumTopic WHERE SiteId = @site AND Enabled = 1 ORDER BY SortOrder, Title", "@site", siteId);
		}

		public int GetNoOfThreads(int forumTopicId)
		{
			return Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM ForumThread WHERE TopicId = @id AND Enabled = 1", "@id", forumTopicId));
		}

		public ForumThreadPost GetMostRecentPostForTopic(int forumTopicId)
		{
			return Db.Single<ForumThreadPost>("SELECT p.* FROM ForumThreadPost p JOIN ForumThread t ON t.Id = p.ForumThreadId WHERE t.TopicId = @id AND t.Enabled = 1 AND p.Enabled = 1 " +
				"ORDER BY p.Modified DESC, p.Id DESC LIMIT 1", "@id", forumTopicId);
		}

		public ForumThreadPost GetMostRecentPostForThread(int forumThreadId)
		{
			return Db.Single<ForumThreadPost>("SELECT * FROM ForumThreadPost WHERE ForumThreadId = @id AND Enabled = 1 ORDER BY Modified DESC, Id DESC LIMIT 1", "@id", forumThreadId);
		}

		/// <summary>The site's threads with a post in the last days, latest first; TotalCount: their count.</summary>
		public ForumThreadCollection GetMostRecentForumThreadBySiteIdNoofDays(int siteId, int noOfDays)
		{
			// @days is a date modifier, e.g. noOfDays 7 gives "-7 days"; threads without an
			// enabled post have a null date and never match.
			ForumThreadCollection threads = Db.QueryInto<ForumThreadCollection, ForumThread>("SELECT t.* FROM (" + ThreadInformation + ") t WHERE LastPostModifiedDate >= datetime('now', @days) " +
				"ORDER BY LastPostModifiedDate DESC, t.Id DESC", "@site", siteId, "@days", "-" + noOfDays + " days");
			// No paging here, so the total is the number of rows loaded.
			threads.TotalCount = threads.Count;
			return threads;
		}

		/// <summary>Rows start..end (1-based) of the site's threads with a post in the last days, sorted ("title", "user", "post", "date"; "asc"/"desc").</summary>
		public ForumThreadInformationCollection GetMostRecentForumThreadsBySiteIdNoofDays(int startRow, int endRow, string sortBy, string sortOrder, int siteId, int noOfDays)
		{
			return QueryThreads("LastPostModifiedDate >= datetime('now', @days)", sortBy, sortOrder, startRow, endRow, 0, "@site", siteId, "@days", "-" + noOfDays + " days");
		}

		/// <summary>The threads of the parameter's topics or listed threads, sorted and paged as it says.</summary>
		public ForumThreadInformationCollection GetEnableForumThreads(ForumThreadListQueryParameter parameter)
		{
			// Id lists are matched as comma strings: topics "3,5" become ",3,5,", so TopicId 5
			// matches "%,5,%" while 15 does not. An empty list becomes ",," and matches nothing.
			return QueryThreads("(',' || @topics || ',' LIKE '%,' || TopicId || ',%' OR ',' || @threads || ',' LIKE '%,' || Id || ',%')", parameter.SortBy, parameter.SortOrder,
				parameter.StartIndex, parameter.EndIndex, parameter.MaximumThreads, "@site", parameter.SiteId,
				"@topics", string.Join(",", parameter.ForumTopicIds), "@threads", string.Join(",", parameter.ManualListingForumThreadIds));
		}

		private static ForumThreadInformationCollection QueryThreads(string where, string sortBy, string sortOrder, int startRow, int endRow, int maximum, params object[] values)
		{
			string column;
			// A null sortBy and any unknown key both sort by date; anything but exactly "asc"
			// sorts descending.
			string order = SortColumns.TryGetValue(sortBy ?? "date", out column) ? column : SortColumns["date"];
			order += sortOrder == "asc" ? " ASC" : " DESC";
			string from = " FROM (" + ThreadInformation + ") WHERE " + where;
			int total = Convert.ToInt32(Db.Scalar("SELECT COUNT(*)" + from, values));
			// A positive maximum caps the total and the last row, e.g. maximum 10 with rows 1..20
			// gives LIMIT 10, while rows 11..20 give LIMIT 0, an empty page.
			if (maximum > 0)
			{
				total = Math.Min(total, maximum);
				endRow = Math.Min(endRow, maximum);
			}

			var threads = new ForumThreadInformationCollection { TotalCount = total };
			// Appends the paging parameters to a copy, leaving values as the count query used
			// them; Math.Max keeps LIMIT from going negative.
			var paging = new List<object>(values) { "@count", Math.Max(0, endRow - startRow + 1), "@skip", startRow - 1 };
			// Id DESC breaks ties in the chosen sort so pages stay stable.
			foreach (ThreadRow row in Db.Query<ThreadRow>("SELECT *" + from + " ORDER BY " + order + ", Id DESC LIMIT @count OFFSET @skip", paging.ToArray()))
			{
				// The row itself serves as the ForumThread; its computed columns are copied into
				// the information fields.
				threads.Add(new ForumThreadInformation
				{
					ForumThread = row, PostCount = row.PostCount, ThreadAuthor = row.ThreadAuthor, LastPostAuthor = row.LastPostAuthor,
					LastPostModifiedDate = row.LastPostModifiedDate, ForumTopicTitle = row.ForumTopicTitle,
				});
			}

			return threads;
		}

		private class Subscriber
		{
			public string Email { get; set; }
		}

		/// <summary>A thread row of the thread list queries, with their computed columns.</summary>
		private class ThreadRow : ForumThread
		{
			public int PostCount { get; set; }
			public string ThreadAuthor { get; set; }
			public string LastPostAuthor { get; set; }
			public DateTime? LastPostModifiedDate { get; set; }
			public string ForumTopicTitle { get; set; }
		}

		/// <summary>Rows start..end (1-based) of the thread's enabled posts, oldest or newest first; with TotalCount.</summary>
		public ForumThreadPostCollection GetForumThreadPostsWithPaging(int forumThreadId, int startRow, int endRow, bool sortByAscending)
		{
			// Created orders the posts and Id breaks ties; rows 1..10 give LIMIT 10 OFFSET 0.
			ForumThreadPostCollection posts = Db.QueryInto<ForumThreadPostCollection, ForumThreadPost>("SELECT * FROM ForumThreadPost WHERE ForumThreadId = @id AND Enabled = 1 ORDER BY Created " +
				(sortByAscending ? "ASC, Id ASC" : "DESC, Id DESC") + " LIMIT @count OFFSET @skip", "@id", forumThreadId, "@count", endRow - startRow + 1, "@skip", startRow - 1);
			// Counts all the thread's enabled posts, independent of the page.
			posts.TotalCount = Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM ForumThreadPost WHERE ForumThreadId = @id AND Enabled = 1", "@id", forumThreadId));
			return posts;
		}

		/// <summary>Rows start..end (1-based) of the user's enabled posts, newest first; with TotalCount.</summary>
		public ForumThreadPostCollection GetThreadPosts(int userId, int startRow, int endRow)
		{
			ForumThreadPostCollection posts = Db.QueryInto<ForumThreadPostCollection, ForumThreadPost>("SELECT * FROM ForumThreadPost WHERE UserId = @id AND Enabled = 1 ORDER BY Created DESC, Id DESC " +
				"LIMIT @count OFFSET @skip", "@id", userId, "@count", endRow - startRow + 1, "@skip", startRow - 1);
			posts.TotalCount = GetNoOfPostsByUser(userId);
			return posts;
		}

		public int GetNoOfPostsByUser(int userId)
		{
			return Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM ForumThreadPost WHERE UserId = @id AND Enabled = 1", "@id", userId));
		}

		/// <summary>A user name fit to show: HTML-encoded; "Anonymous" when there is none.</summary>
		public string ValidateName(string name)
		{
			// Null or whitespace-only names become "Anonymous"; others are trimmed, then encoded,
			// e.g. " <Bo> " gives "&lt;Bo&gt;".
			return string.IsNullOrWhiteSpace(name) ? "Anonymous" : HttpUtility.HtmlEncode(name.Trim());
		}

		/// <summary>A post's text as HTML: the forum codes [b], [i], [u], [q] (a quote) and [br] become their tags, new lines become breaks.</summary>
		public string HtmlFormating(string post)
		{
			// The tag letter keeps its typed case, so [B] becomes <B>; codes are replaced one by
			// one without checking that they pair up. A null post gives an empty string.
			string html = Regex.Replace(post ?? string.Empty, @"\[(/?)(b|i|u)\]", "<$1$2>", RegexOptions.IgnoreCase);
			html = Regex.Replace(html, @"\[q\]", "<blockquote>", RegexOptions.IgnoreCase);
			html = Regex.Replace(html, @"\[/q\]", "</blockquote>", RegexOptions.IgnoreCase);
			// A "\r\n" pair becomes a single break, as does a bare "\n".
			html = Regex.Replace(html, @"\[br\]|\r?\n", "<br/>", RegexOptions.IgnoreCase);
			return html;
		}

		public UserForumThread GetUserForumThreadByUserId(int userId, int forumThreadId)
		{
			return Db.Single<UserForumThread>("SELECT * FROM UserForumThread WHERE UserId = @user AND ForumThreadId = @thread", "@user", userId, "@thread", forumThreadId);
		}

		public void SaveUserForumThread(UserForumThread userForumThread)
		{
			object[] values = { "@id", userForumThread.Id, "@user", userForumThread.UserId, "@thread", userForumThread.ForumThreadId, "@alert", userForumThread.ReceiveEmailAlert, "@enabled", userForumThread.Enabled };
			// Id 0 marks a new subscription, which is inserted and given its Id; otherwise only
			// the alert and enabled flags change. Both statements share the parameter array, and
			// the insert simply leaves @id unused.
			if (userForumThread.Id == 0)
			{
				userForumThread.Id = Db.Insert("INSERT INTO UserForumThread (UserId, ForumThreadId, ReceiveEmailAlert, Enabled) VALUES (@user, @thread, @alert, @enabled)", values);
			}
			else
			{
				Db.Execute("UPDATE UserForumThread SET ReceiveEmailAlert = @alert, Enabled = @enabled WHERE Id = @id", values);
			}
		}

		/// <summary>Stores a new thread (its Id is set); the tags are not kept.</summary>
		public void SaveForumThread(ForumThread forumThread, string tags)
		{
			// Always inserts; any Id already set is overwritten by the new row's Id.
			forumThread.Id = Db.Insert("INSERT INTO ForumThread (TopicId, Title, UserId, Status, IsPublicUser, Enabled) VALUES (@topic, @title, @user, @status, @public, @enabled)",
				"@topic", forumThread.TopicId, "@title", forumThread.Title, "@user", forumThread.UserId, "@status", forumThread.Status, "@public", forumThread.IsPublicUser,
				"@enabled", forumThread.Enabled);
		}

		/// <summary>Stores a new post (its Id is set) and mails it to the thread's other subscribers who asked for alerts.</summary>
		public void SaveForumThreadPostSendMail(ForumThreadPost forumThreadPost)
		{
			// The post is stored before any mail goes out, so if sending throws, the post is
			// already saved.
			forumThreadPost.Id = Db.Insert("INSERT INTO ForumThreadPost (ForumThreadId, UserId, Subject, Post, Status, IsPublicUser, Enabled) VALUES (@thread, @user, @subject, @post, @status, @public, @enabled)",
				"@thread", forumThreadPost.ForumThreadId, "@user", forumThreadPost.UserId, "@subject", forumThreadPost.Subject, "@post", forumThreadPost.Post,
				"@status", forumThreadPost.Status, "@public", forumThreadPost.IsPublicUser, "@enabled", forumThreadPost.Enabled);
			var recipients = new MailAddressCollection();
			// IFNULL turns a null poster id into 0, so the inequality still holds and no
			// subscriber is filtered out by a null comparison.
			foreach (Subscriber subscriber in Db.Query<Subscriber>("SELECT u.Email FROM UserForumThread s JOIN PublicUser u ON u.Id = s.UserId WHERE s.ForumThreadId = @thread AND s.ReceiveEmailAlert = 1 " +
				"AND s.Enabled = 1 AND s.UserId <> IFNULL(@user, 0)", "@thread", forumThreadPost.ForumThreadId, "@user", forumThreadPost.UserId))
			{
				// Add parses the string as an address and throws FormatException on a malformed
				// one.
				recipients.Add(subscriber.Email);
			}

			if (recipients.Count > 0)
			{
				// One HTML message to all recipients, its body being the post run through
				// HtmlFormating.
				ServiceFactory.CreateService<EmailService>().SendMail(new MailAddress("noreply@localhost"), recipients, "New post: " + forumThreadPost.Subject,
					HtmlFormating(forumThreadPost.Post), true, false, null);
			}
		}
	}
}
