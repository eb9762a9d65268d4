namespace VerticalPlatform.Core.Constants
{
	/// <summary>The built-in user fields a form field stands for (Field.PredefinedFieldId), numbered as the forms read them.</summary>
	public enum PredefinedFieldType
	{
		Salutation = 1,
		FirstName = 2,
		LastName = 3,
		Address1 = 4,
		Address2 = 5,
		City = 6,
		State = 7,
		Country = 8,
		Email = 13,
		Zip = 14,
		PhoneNumber = 15,
		Company = 16,
		Organization = 16,
		Password = 18,
		PhoneNumberExtension = 19,
	}
}
