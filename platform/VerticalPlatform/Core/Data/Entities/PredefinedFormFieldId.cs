namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>The built-in form fields (Field.PredefinedFieldId), as BaseForm reads them into the profile.</summary>
	public enum PredefinedFormFieldId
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
		PostalCode = 14,
		PhoneNumber = 15,
		Company = 16,
		SelectedProducts = 21,
	}
}
