namespace VerticalPlatform.Core.Web.UI.Articles
{
	/// <summary>The parts of an author that a module can show.</summary>
	public enum AuthorDataItem
	{
		AuthorImage = 1,
		AuthorDegree = 2,
		AuthorPosition = 3,
		AuthorDepartment = 4,
		AuthorOrganization = 5,
		AuthorAboutAuthor = 6,
		AuthorDescription = 7,
		SpeakerTitle = 8,
		AuthorType = 9,
	}
}
