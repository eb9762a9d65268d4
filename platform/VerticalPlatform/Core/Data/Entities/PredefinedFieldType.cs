namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>The predefined user fields a form field may stand for (the numbers Field.PredefinedFieldId stores).</summary>
	public enum PredefinedFieldType
	{
		Salutation = 1,
		FirstName = 2,
		LastName = 3,
		Address = 4,
		City = 6,
		State = 7,
		Country = 8,
		Email = 13,
		Zip = 14,
		PhoneNumber = 15,
		Company = 16,
		Organization = 16,
		Password = 18,
		PhoneNumberExtension = 21
	}
}
