namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>Kinds of phone numbers and websites of a contact.</summary>
	public enum ContactType
	{
		Phone = 1,
		Website = 2,
		FaceBook = 3,
		Facebook = 3,
		Twitter = 4,
		LinkedIn = 5,
		GooglePlus = 6,
		YouTube = 7
	}
}
