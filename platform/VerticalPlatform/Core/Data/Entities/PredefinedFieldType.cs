namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>The predefined user fields a form field may stand for (Field.PredefinedFieldId).</summary>
	public enum PredefinedFieldType
	{
		Salutation = 1,
		FirstName = 2,
		LastName = 3,
		Email = 4,
		Organization = 5,
		Company = 6,
		Address = 7,
		City = 8,
		State = 9,
		Zip = 10,
		Country = 11,
		PhoneNumber = 12,
		PhoneNumberExtension = 13,
		Password = 14
	}
}
