namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>The URL that reaches a piece of content (a page reached by its friendly URL has ContentType.Page).</summary>
	public class FixedUrl
	{
		public int Id { get; set; }
		public int SiteId { get; set; }
		public string Url { get; set; }
		public ContentType ContentType { get; set; }
		public int ContentId { get; set; }
		public int PageId { get; set; }

		/// <summary>The query part of the URL (after "?"); empty when it has none.</summary>
		public string QueryString
		{
			get { return Url != null && Url.Contains("?") ? Url.Substring(Url.IndexOf('?') + 1) : string.Empty; }
		}
	}
}
