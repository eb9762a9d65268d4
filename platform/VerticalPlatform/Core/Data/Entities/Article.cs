using System;

namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>An article; its content is in ArticleSection and ArticleResource rows.</summary>
	public class Article
	{
		public int Id { get; set; }
		public int SiteId { get; set; }
		public int TypeId { get; set; }
		public string Title { get; set; }
		public string SubTitle { get; set; }
		public string ShortTitle { get; set; }
		public string Summary { get; set; }
		public bool Enabled { get; set; }

		/// <summary>Whether the article is published: the same as Enabled.</summary>
		public bool Published
		{
			get { return Enabled; }
			set { Enabled = value; }
		}

		public DateTime DatePublished { get; set; }
		public string ThumbnailImageCode { get; set; }
		public int? ArticleTemplateId { get; set; }
		public bool IsArticleTemplate { get; set; }
		public bool OpenInNewWindow { get; set; }
		public bool IsExternal { get; set; }
		public int? ExternalUrlId { get; set; }
		public int? ReviewTypeId { get; set; }
	}
}
