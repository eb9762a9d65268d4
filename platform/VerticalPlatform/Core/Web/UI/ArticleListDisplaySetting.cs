namespace VerticalPlatform.Core.Web.UI
{
	/// <summary>The parts an article list shows of each article, by the numbers its settings store; names the
	/// list modules give the same part share its number.</summary>
	public enum ArticleListDisplaySetting
	{
		Title = 1,
		ArticleTitle = 1,
		Thumbnail = 2,
		ThumbnailImage = 2,
		Date = 3,
		PublishedDate = 3,
		CreatedDate = 3,
		Type = 4,
		ArticleType = 4,
		Synopsis = 5,
		Summary = 5,
		Author = 6,
		Rating = 7,
		Vendor = 8,
		VideoLength = 9,
		Caption = 10,
		UserRating = 11,
		AuthorDegree = 12,
		AuthorOrganization = 13,
		AuthorSpeakerTitle = 14,
	}
}
