/*
 * Parses an argument such as "12;5:John;7:3|4" into registration data: the part before the first
 * ';' is the site id, read lazily by SiteId, and each later part is a field id and a value split
 * on ':'. Each field id is looked up through FieldService. A predefined field fills a Login or
 * Profile property, and any other field becomes a custom entry in Fields or
 * FieldInformationCollection. Everything is parsed once, in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Constants;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.CompositeEntities;

namespace ObmeMex.WebServices
{
	/// <summary>
	/// Plain object for authenticating public user. Use the defined contract to pass message to web services and vice versa.
	/// </summary>
	public class PublicUserRegistrationToken
	{
		private const char ArgumentSplitter = ';';

		/// <summary>
		/// Only the first two pieces of an entry are read, so text after a second ':' is dropped,
		/// and an entry with no ':' throws.
		/// </summary>
		private const char UserFieldSplitter = ':';

		/// <summary>
		/// Separates option ids inside the value of a radio, dropdown or checkbox field.
		/// </summary>
		private const char OptionSplitter = '|';

		FieldService _fieldService = ServiceFactory.CreateService<FieldService>();

		UserService _userService = ServiceFactory.CreateService<UserService>();

		/// <summary>
		/// Holds the values of text and date fields.
		/// </summary>
		private PublicUserFieldCollection _fields = new PublicUserFieldCollection();

		/// <summary>
		/// Holds option-type fields together with their chosen options.
		/// </summary>
		private PublicUserFieldInformationCollection _publicInformationCollection = new PublicUserFieldInformationCollection();

		/// <summary>
		/// Zero means not yet parsed.
		/// </summary>
		private int _siteId;

		/// <summary>
		/// Kept unhashed so GetUserPassword can return it; it stays null if no password field was
		/// given.
		/// </summary>
		private String _password;

		/// <summary>
		/// Initialize new instance of PublicUserRegistration with the specified manual query string.
		/// </summary>
		/// <param name="argument">Manual argument used to populate information.</param>
		public PublicUserRegistrationToken(string argument)
		{
			// These must exist before population starts, because predefined fields write straight
			// into them.
			Login = new PublicUserLogin();
			Profile = new PublicUserProfile();
			// A null argument throws here.
			ArgumentArray = argument.Split(ArgumentSplitter);
			PopulatePublicUserInformations();
		}


		/// <summary>
		/// Get the site id.
		/// </summary>
		public int SiteId
		{
			get
			{
				// A failed TryParse leaves zero, so parsing is retried on every read and the
				// result stays zero.
				if ((_siteId == 0)&&(ArgumentArray != null))
				{
					int.TryParse(ArgumentArray[0], out _siteId);
				}
				return _siteId;
			}
		}

		#region Private properties

		private string[] ArgumentArray{get;set;}

		#endregion

		#region Private methods


		/// <summary>
		/// Populate the the field options.
		/// </summary>
		private void PopulatePublicUserInformations()
		{
			// Starts at 1 because index 0 holds the site id.
			for (int i = 1; i < ArgumentArray.Length; i++)
			{
				string[] sitePageFieldValueDetails = Convert.ToString(ArgumentArray[i]).Split(UserFieldSplitter);
				string fieldId = sitePageFieldValueDetails[0];
				string value = sitePageFieldValueDetails[1];
				int id = 0;
				// Entries whose field id is not an integer are skipped.
				if (int.TryParse(fieldId, out id))
				{
					PopulatePublicUserInformations(id, value);
				}
			}
		}

		/// <summary>
		/// Populate the predefined field.
		/// </summary>
		private void PopulatePredefinedUsefield(Field field, string values)
		{
			var id = field.PredefinedFieldId;
			if (id.HasValue)
			{

				switch (id.Value)
				{
					// Salutation and country take numeric values: an empty value leaves them
					// unset, and any other non-numeric value throws FormatException.
					case (int)PredefinedFieldType.Salutation:
						if (!string.IsNullOrEmpty(values))
						{
							Profile.Salutation = int.Parse(values, CultureInfo.InvariantCulture);
						}
						break;
					case (int)PredefinedFieldType.FirstName:
						Profile.FirstName = values;
						break;
					case (int)PredefinedFieldType.LastName:
						Profile.LastName = values;
						break;
					case (int)PredefinedFieldType.Address1:
						Profile.AddressLine1 = values;
						break;
					case (int)PredefinedFieldType.Address2:
						Profile.AddressLine2 = values;
						break;
					case (int)PredefinedFieldType.City:
						Profile.City = values;
						break;
					case (int)PredefinedFieldType.State:
						Profile.State = values;
						break;
					case (int)PredefinedFieldType.Country:
						if (!string.IsNullOrEmpty(values))
						{
							Profile.CountryId = int.Parse(values, CultureInfo.InvariantCulture);
						}
						break;
					case (int)PredefinedFieldType.Email:
						Login.Email = values;
						break;
					case (int)PredefinedFieldType.Zip:
						Profile.PostalCode = values;
						break;
					case (int)PredefinedFieldType.PhoneNumber:
						Profile.PhoneNumber = values;
						break;
					case (int)PredefinedFieldType.Company:
						Profile.Company = values;
						break;
					case (int)PredefinedFieldType.Password:
						_password = values;
						// Login keeps only the hash, and the raw value stays in _password.
						Login.Password = _userService.HashPassword(values);
						break;
                    // The extension is accepted but not stored; unlisted predefined ids are
                    // ignored too.
                    case (int)PredefinedFieldType.PhoneNumberExtension:
                        break;
				}
			}


		}

		private void PopulateNonPredefinedUsefield(Field field, int fieldId, string values)
		{
			
			// Time and any unlisted type store nothing.
			switch (field.FieldType)
			{
				case FieldType.Radio:
				case FieldType.DropDown:
				case FieldType.Checkbox:
					// Non-integer parts are dropped, so "3|x|4" yields options 3 and 4, while an
					// empty value still adds an entry with no options.
					var options = values.Split(OptionSplitter);
					var userField = new PublicUserField() { FieldId = fieldId, IsFieldOption = true, Enabled = true };
					var optionCollection = new PublicUserFieldOptionCollection();
					foreach (var option in options)
					{
						int optionValue = 0;
						if (int.TryParse(option, out optionValue))
						{
							var fieldOption = new PublicUserFieldOption();
							fieldOption.FieldOptionId = optionValue;
							fieldOption.PublicUserFieldId = fieldId;
							fieldOption.Enabled = true;
							optionCollection.Add(fieldOption);
						}
					}
					var  collection = new PublicUserFieldInformation();

					collection.UserField = userField;
					collection.UserFieldOptions.AddRange(optionCollection);
					// Option-type fields go to FieldInformationCollection, never to Fields.
					FieldInformationCollection.Add(collection);
					break;
				case FieldType.SingleLineText:
				case FieldType.MultipleLineText:
				case FieldType.Text:
					// Text values are stored verbatim as FieldValue.
					userField = new PublicUserField() { FieldId = fieldId, IsFieldOption = false, Enabled = true, FieldValue = values };
					Fields.Add(userField);
					break;
				case FieldType.Date:
					userField = new PublicUserField() { FieldId = fieldId, IsFieldOption = false, Enabled = true, FieldValue = values };
					Fields.Add(userField);
					break;
				case FieldType.Time:
					break;
			}
		}

		/// <summary>
		/// Populate information
		/// </summary>
		private void PopulatePublicUserInformations(int fieldId, string values)
		{
			var field = _fieldService.GetField(fieldId);
			// A PredefinedFieldId sends the value to a Login or Profile property, and without one
			// it becomes a custom field entry.
			if (!field.PredefinedFieldId.HasValue)
			{
				PopulateNonPredefinedUsefield(field, fieldId, values);
			}
			else
			{
				PopulatePredefinedUsefield(field, values);
			}
		}
		#endregion

		#region Public Properties
		/// <summary>
		/// Get or set the public user login.
		/// </summary>
		public PublicUserLogin Login{get;set;}

		/// <summary>
		/// Get or set the public user.
		/// </summary>
		public PublicUserProfile Profile{get;set;}

		/// <summary>
		/// Get the fields.
		/// </summary>
		public PublicUserFieldCollection Fields{get{return _fields;}}

		/// <summary>
		/// Get the field information.
		/// </summary>
		public PublicUserFieldInformationCollection FieldInformationCollection{get{return _publicInformationCollection;}}

		#endregion

        /// <summary>
        /// Get unhashed password.
        /// </summary>
        public String GetUserPassword()
        {
            return _password;
        }
	}
}
