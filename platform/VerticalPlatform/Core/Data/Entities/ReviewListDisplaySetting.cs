namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>The parts of a review the review list shows (its ReviewListDisplaySetting setting lists them, "3,2,5").</summary>
	public enum ReviewListDisplaySetting
	{
		IncludeImage = 1,
		IncludeRating = 2,
		IncludeTitle = 3,
		IncludeDateLastModified = 4,
		IncludeAuthor = 5,
		IncludeSynopsis = 6,
		ReviewDetails = 7,
		AuthorPositionOrganization = 8,
		IncludeProduct = 9,
		IncludeVendor = 10
	}
}
