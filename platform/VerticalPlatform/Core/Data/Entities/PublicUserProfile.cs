/*
 * The profile a user's predefined form fields fill, with nullable salutation and country ids and a
 * creation time.
 */
namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A user's contact details (the predefined form fields).</summary>
	public class PublicUserProfile
	{
		public int Id { get; set; }
		public int PublicUserId { get; set; }
		/// <summary>
		/// Null when no salutation is set; PredefinedFormFieldId.Salutation is the matching form
		/// field.
		/// </summary>
		public int? Salutation { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string Company { get; set; }
		public string AddressLine1 { get; set; }
		public string AddressLine2 { get; set; }
		public string City { get; set; }
		public string State { get; set; }
		/// <summary>
		/// Null when unset; PredefinedFormFieldId.Country is the matching form field.
		/// </summary>
		public int? CountryId { get; set; }
		public string PostalCode { get; set; }
		public string PhoneNumber { get; set; }
		public bool Enabled { get; set; }
		public System.DateTime Created { get; set; }
	}
}
