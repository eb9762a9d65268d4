using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using VerticalPlatform.Core.Data;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Services
{
	public class UserService
	{
		private const int SaltBytes = 16;
		private const int HashBytes = 32;
		private const int HashIterations = 10000;

		public CountryCollection GetEnabledCountries()
		{
			return Db.QueryInto<CountryCollection, Country>("SELECT * FROM Country WHERE Enabled = 1 ORDER BY Name");
		}

		/// <summary>The enabled countries of a region.</summary>
		public CountryCollection GetCountries(int regionId)
		{
			return Db.QueryInto<CountryCollection, Country>("SELECT * FROM Country WHERE Enabled = 1 AND RegionId = @region ORDER BY Name", "@region", regionId);
		}

		public SalutationCollection GetSalutations()
		{
			return Db.QueryInto<SalutationCollection, Salutation>("SELECT * FROM Salutation ORDER BY Id");
		}

		/// <summary>The user's profile; null when the user has none.</summary>
		public PublicUserProfile GetUserProfile(int publicUserId)
		{
			return Db.Single<PublicUserProfile>("SELECT * FROM PublicUserProfile WHERE PublicUserId = @id", "@id", publicUserId);
		}

		/// <summary>Inserts the user (Id 0) or updates it.</summary>
		public void SavePublicUser(PublicUser user)
		{
			if (user.Id == 0)
			{
				user.Id = Db.Insert("INSERT INTO PublicUser (SiteId, Email, Enabled, EmailOptOut) VALUES (@site, @email, @enabled, @optOut)",
					"@site", user.SiteId, "@email", user.Email, "@enabled", user.Enabled, "@optOut", user.EmailOptOut);
			}
			else
			{
				Db.Execute("UPDATE PublicUser SET SiteId = @site, Email = @email, Enabled = @enabled, EmailOptOut = @optOut WHERE Id = @id",
					"@site", user.SiteId, "@email", user.Email, "@enabled", user.Enabled, "@optOut", user.EmailOptOut, "@id", user.Id);
			}
		}

		public PublicUserLogin GetPublicUserLoginByPublicUserId(int publicUserId)
		{
			return Db.Single<PublicUserLogin>("SELECT * FROM PublicUserLogin WHERE PublicUserId = @id", "@id", publicUserId);
		}

		public Country GetCountry(int countryId)
		{
			return ServiceFactory.CreateService<LocationService>().GetCountry(countryId);
		}

		/// <summary>Inserts the nickname (Id 0) or updates it.</summary>
		public void SavePublicUserNickname(PublicUserNickname nickname)
		{
			if (nickname.Id == 0)
			{
				nickname.Id = Db.Insert("INSERT INTO PublicUserNickname (PublicUserId, Nickname, Enabled) VALUES (@user, @nickname, @enabled)",
					"@user", nickname.PublicUserId, "@nickname", nickname.Nickname, "@enabled", nickname.Enabled);
			}
			else
			{
				Db.Execute("UPDATE PublicUserNickname SET Nickname = @nickname, Enabled = @enabled WHERE Id = @id", "@nickname", nickname.Nickname, "@enabled", nickname.Enabled, "@id", nickname.Id);
			}
		}

		/// <summary>The user's unsubscriptions (with their reasons).</summary>
		public System.Collections.Generic.List<PublicUserEmailOptOut> GetPublicUserEmailOptoutsForPublicUser(int publicUserId)
		{
			return Db.Query<PublicUserEmailOptOut>("SELECT * FROM PublicUserEmailOptOut WHERE PublicUserId = @id ORDER BY Id", "@id", publicUserId);
		}

		/// <summary>The user with login, profile, nickname and field values; null when the site has no such user.</summary>
		public PublicUserInformation GetUserInformation(int publicUserId, int siteId)
		{
			PublicUser user = Db.Single<PublicUser>("SELECT * FROM PublicUser WHERE Id = @id AND SiteId = @siteId", "@id", publicUserId, "@siteId", siteId);
			if (user == null)
			{
				return null;
			}

			var information = new PublicUserInformation
			{
				User = user,
				Login = Db.Single<PublicUserLogin>("SELECT * FROM PublicUserLogin WHERE PublicUserId = @id", "@id", publicUserId),
				Profile = GetUserProfile(publicUserId) ?? new PublicUserProfile { PublicUserId = publicUserId, Enabled = true },
				Nickname = Db.Single<PublicUserNickname>("SELECT * FROM PublicUserNickname WHERE PublicUserId = @id", "@id", publicUserId),
			};
			information.Fields.AddRange(GetPublicUserFieldInformation(publicUserId));
			return information;
		}

		public Salutation GetSalutation(int salutationId)
		{
			return Db.Single<Salutation>("SELECT * FROM Salutation WHERE Id = @id", "@id", salutationId);
		}

		/// <summary>The user's value of the field; null when there is none.</summary>
		public PublicUserField GetPublicUserField(int publicUserId, int fieldId)
		{
			return Db.Single<PublicUserField>("SELECT * FROM PublicUserField WHERE PublicUserId = @user AND FieldId = @field", "@user", publicUserId, "@field", fieldId);
		}

		/// <summary>The user's field values with their chosen options.</summary>
		public PublicUserFieldInformationCollection GetPublicUserFieldInformation(int publicUserId)
		{
			var collection = new PublicUserFieldInformationCollection();
			foreach (PublicUserField field in Db.Query<PublicUserField>("SELECT * FROM PublicUserField WHERE PublicUserId = @user ORDER BY Id", "@user", publicUserId))
			{
				var information = new PublicUserFieldInformation { UserField = field };
				information.UserFieldOptions.AddRange(GetPublicUserFieldOptions(field.Id));
				collection.Add(information);
			}

			return collection;
		}

		public PublicUserFieldOptionCollection GetPublicUserFieldOptions(int publicUserFieldId)
		{
			return Db.QueryInto<PublicUserFieldOptionCollection, PublicUserFieldOption>("SELECT * FROM PublicUserFieldOption WHERE PublicUserFieldId = @id ORDER BY Id", "@id", publicUserFieldId);
		}

		/// <summary>Inserts the field value (Id 0) or updates it.</summary>
		public void SavePublicUserField(PublicUserField field)
		{
			if (field.Id == 0)
			{
				field.Id = Db.Insert("INSERT INTO PublicUserField (PublicUserId, FieldId, FieldValue, IsFieldOption, Enabled) VALUES (@user, @field, @value, @isOption, @enabled)",
					"@user", field.PublicUserId, "@field", field.FieldId, "@value", field.FieldValue, "@isOption", field.IsFieldOption, "@enabled", field.Enabled);
			}
			else
			{
				Db.Execute("UPDATE PublicUserField SET PublicUserId = @user, FieldId = @field, FieldValue = @value, IsFieldOption = @isOption, Enabled = @enabled WHERE Id = @id",
					"@user", field.PublicUserId, "@field", field.FieldId, "@value", field.FieldValue, "@isOption", field.IsFieldOption, "@enabled", field.Enabled, "@id", field.Id);
			}
		}

		/// <summary>Inserts the chosen option (Id 0) or updates it.</summary>
		public void SavePublicUserFieldOption(PublicUserFieldOption option)
		{
			if (option.Id == 0)
			{
				option.Id = Db.Insert("INSERT INTO PublicUserFieldOption (PublicUserFieldId, FieldOptionId, Enabled) VALUES (@field, @option, @enabled)",
					"@field", option.PublicUserFieldId, "@option", option.FieldOptionId, "@enabled", option.Enabled);
			}
			else
			{
				Db.Execute("UPDATE PublicUserFieldOption SET PublicUserFieldId = @field, FieldOptionId = @option, Enabled = @enabled WHERE Id = @id",
					"@field", option.PublicUserFieldId, "@option", option.FieldOptionId, "@enabled", option.Enabled, "@id", option.Id);
			}
		}

		public void DeletePublicUserFieldOptionByPublicUserFieldId(int publicUserFieldId)
		{
			Db.Execute("DELETE FROM PublicUserFieldOption WHERE PublicUserFieldId = @id", "@id", publicUserFieldId);
		}

		/// <summary>Saves the users' field values: each replaces the user's value of that field and its chosen options.
		/// isLoggedOutForm: whether they came from a form for signed-out users; they are saved alike.</summary>
		public void SavePublicUserFieldInformation(PublicUserFieldInformationCollection fields, bool isLoggedOutForm)
		{
			foreach (PublicUserFieldInformation information in fields ?? new PublicUserFieldInformationCollection())
			{
				PublicUserField existing = GetPublicUserField(information.UserField.PublicUserId, information.UserField.FieldId);
				information.UserField.Id = existing == null ? 0 : existing.Id;
				SavePublicUserField(information.UserField);
				DeletePublicUserFieldOptionByPublicUserFieldId(information.UserField.Id);
				foreach (PublicUserFieldOption option in information.UserFieldOptions)
				{
					option.Id = 0;
					option.PublicUserFieldId = information.UserField.Id;
					SavePublicUserFieldOption(option);
				}
			}
		}

		/// <summary>The site's login of that e-mail (case-insensitive); null when there is none.</summary>
		public PublicUserLogin GetPublicUserLogin(string email, int siteId)
		{
			return Db.Single<PublicUserLogin>("SELECT * FROM PublicUserLogin WHERE SiteId = @siteId AND lower(Email) = lower(@email)", "@siteId", siteId, "@email", email);
		}

		/// <summary>Whether the site's login of that e-mail is locked (after too many failed sign-ins).</summary>
		public bool IsUserLocked(string email, int siteId)
		{
			PublicUserLogin login = GetPublicUserLogin(email, siteId);
			return login != null && login.IsLocked;
		}

		/// <summary>The sign-in of an enabled login of the site with that e-mail and password, as SecurityManager.Encrypt takes it
		/// ("{user id}|{site id}|{display name}"); empty when they do not match.</summary>
		public string Authenticate(string email, string password, int siteId)
		{
			PublicUserLogin login = GetPublicUserLogin(email, siteId);
			PublicUser user = login == null ? null : GetPublicUser(login.PublicUserId);
			return user != null && user.Enabled && login.Enabled && Authenticate(login, password) ? SignIn(user) : string.Empty;
		}

		/// <summary>
		/// Registers a user from a registration form's values; the sign-in as Authenticate gives it, or "-1" when the e-mail
		/// is already registered on the site.
		/// </summary>
		public string RegisterPublicUser(int siteId, PublicUserFieldCollection fields, PublicUserProfile profile, PublicUserLogin login, PublicUserFieldInformationCollection fieldInformation)
		{
			var information = new PublicUserInformation { User = new PublicUser { SiteId = siteId, Email = login.Email, Enabled = true }, Login = login, Profile = profile };
			login.SiteId = siteId;
			profile.Enabled = true;
			information.Fields.AddRange(fieldInformation);
			information.Fields.AddRange(fields.Select(field => new PublicUserFieldInformation { UserField = field }));
			try
			{
				SaveUserRegistration(information);
			}
			catch (ServiceException)
			{
				return "-1";
			}

			return SignIn(information.User);
		}

		private string SignIn(PublicUser user)
		{
			PublicUserProfile profile = GetUserProfile(user.Id);
			return user.Id + "|" + user.SiteId + "|" + (profile != null && !string.IsNullOrEmpty(profile.FirstName) ? profile.FirstName : user.Email);
		}

		/// <summary>The site's user of that e-mail (case-insensitive); null when none.</summary>
		public PublicUser GetPublicUser(int siteId, string email)
		{
			return Db.Single<PublicUser>("SELECT * FROM PublicUser WHERE SiteId = @siteId AND lower(Email) = lower(@email)", "@siteId", siteId, "@email", email);
		}

		/// <summary>Ends the user's subscription of that subscription field (the user's value of it).</summary>
		public void DeleteUserSubscriptions(int publicUserId, int fieldId)
		{
			Db.Execute("DELETE FROM PublicUserFieldOption WHERE PublicUserFieldId IN (SELECT Id FROM PublicUserField WHERE PublicUserId = @user AND FieldId = @field)", "@user", publicUserId, "@field", fieldId);
			Db.Execute("DELETE FROM PublicUserField WHERE PublicUserId = @user AND FieldId = @field", "@user", publicUserId, "@field", fieldId);
		}

		public void SavePublicUserEmailOptOut(PublicUserEmailOptOut optOut)
		{
			optOut.Id = Db.Insert("INSERT INTO PublicUserEmailOptOut (PublicUserId, Feedback, UserFields, Enabled) VALUES (@user, @feedback, @fields, @enabled)",
				"@user", optOut.PublicUserId, "@feedback", optOut.Feedback, "@fields", optOut.UserFields, "@enabled", optOut.Enabled);
		}

		/// <summary>Inserts the login (Id 0) or updates it.</summary>
		public void SavePublicUserLogin(PublicUserLogin login)
		{
			if (login.Id == 0)
			{
				login.Id = Db.Insert("INSERT INTO PublicUserLogin (PublicUserId, SiteId, Email, Password, Enabled) VALUES (@user, @siteId, @email, @password, @enabled)",
					"@user", login.PublicUserId, "@siteId", login.SiteId, "@email", login.Email, "@password", login.Password, "@enabled", login.Enabled);
			}

			Db.Execute("UPDATE PublicUserLogin SET Email = @email, Password = @password, PasswordResetKey = @key, PasswordResetTimestamp = @time, IsLocked = @locked, FailedAttemptCount = @failed, LastLoginAttempt = @last WHERE Id = @id",
				"@email", login.Email, "@password", login.Password, "@key", login.PasswordResetKey, "@time", login.PasswordResetTimestamp, "@locked", login.IsLocked,
				"@failed", login.FailedAttemptCount, "@last", login.LastLoginAttempt, "@id", login.Id);
		}

		/// <summary>Saves the login's new password and drops its reset key, so the key works once.</summary>
		public void ResetPublicUserPassword(PublicUserLogin login)
		{
			login.PasswordResetKey = null;
			login.PasswordResetTimestamp = null;
			SavePublicUserLogin(login);
		}

		/// <summary>Whether the password matches the pattern; any password passes an empty pattern.</summary>
		public bool ValidatePasswordRegex(string password, string regex)
		{
			return string.IsNullOrEmpty(regex) || (password != null && Regex.IsMatch(password, regex));
		}

		/// <summary>A salted PBKDF2 hash of the password: "{iterations}.{salt}.{hash}", salt and hash in Base64.</summary>
		public string HashPassword(string password)
		{
			var salt = new byte[SaltBytes];
			using (var random = RandomNumberGenerator.Create())
			{
				random.GetBytes(salt);
			}

			return HashPassword(password, salt, HashIterations);
		}

		private static string HashPassword(string password, byte[] salt, int iterations)
		{
			using (var pbkdf2 = new Rfc2898DeriveBytes(password, salt, iterations))
			{
				return iterations + "." + Convert.ToBase64String(salt) + "." + Convert.ToBase64String(pbkdf2.GetBytes(HashBytes));
			}
		}

		/// <summary>Whether the password is the login's (its hash matches the stored one).</summary>
		public bool Authenticate(PublicUserLogin login, string password)
		{
			string[] parts = (login.Password ?? string.Empty).Split('.');
			return parts.Length == 3 && password != null && HashPassword(password, Convert.FromBase64String(parts[1]), int.Parse(parts[0])) == login.Password;
		}

		/// <summary>
		/// Records a sign-in attempt. A success clears the failed count; a failure counts, restarting the count
		/// when the last attempt is older than resetAfterMinutes (when above 0), and locks the login once the count
		/// reaches attemptsAllowed (when above 0). True when the login is locked.
		/// </summary>
		public bool UpdateLastLoginAttempt(bool isSuccess, string email, int siteId, int attemptsAllowed, int resetAfterMinutes)
		{
			PublicUserLogin login = GetPublicUserLogin(email, siteId);
			if (login == null)
			{
				return false;
			}

			if (isSuccess)
			{
				login.FailedAttemptCount = 0;
			}
			else
			{
				if (resetAfterMinutes > 0 && login.LastLoginAttempt.HasValue && login.LastLoginAttempt.Value.AddMinutes(resetAfterMinutes) < DateTime.Now)
				{
					login.FailedAttemptCount = 0;
				}

				login.FailedAttemptCount++;
				login.IsLocked = login.IsLocked || (attemptsAllowed > 0 && login.FailedAttemptCount >= attemptsAllowed);
			}

			login.LastLoginAttempt = DateTime.Now;
			SavePublicUserLogin(login);
			return login.IsLocked;
		}

		/// <summary>Saves a new user with login, profile and field values; ServiceException when the e-mail is already registered on the site.</summary>
		public void SaveUserRegistration(PublicUserInformation information)
		{
			if (GetPublicUserLogin(information.Login.Email, information.Login.SiteId) != null)
			{
				throw new ServiceException("The email address " + information.Login.Email + " is already registered.");
			}

			PublicUser user = information.User;
			user.Id = Db.Insert("INSERT INTO PublicUser (SiteId, Email, Enabled) VALUES (@siteId, @email, @enabled)", "@siteId", user.SiteId, "@email", user.Email, "@enabled", user.Enabled);
			PublicUserLogin login = information.Login;
			login.PublicUserId = user.Id;
			login.Id = Db.Insert("INSERT INTO PublicUserLogin (PublicUserId, SiteId, Email, Password) VALUES (@user, @siteId, @email, @password)",
				"@user", user.Id, "@siteId", login.SiteId, "@email", login.Email, "@password", login.Password);
			if (information.Profile != null)
			{
				information.Profile.PublicUserId = user.Id;
				SavePublicUserProfile(information.Profile);
			}

			foreach (PublicUserFieldInformation field in information.Fields)
			{
				field.UserField.PublicUserId = user.Id;
			}

			SavePublicUserFieldInformation(information.Fields, true);
		}

		/// <summary>Inserts the profile (Id 0) or updates it.</summary>
		public void SavePublicUserProfile(PublicUserProfile profile)
		{
			object[] values =
			{
				"@user", profile.PublicUserId, "@salutation", profile.Salutation, "@first", profile.FirstName, "@last", profile.LastName, "@company", profile.Company,
				"@address1", profile.AddressLine1, "@address2", profile.AddressLine2, "@city", profile.City, "@state", profile.State, "@country", profile.CountryId,
				"@postal", profile.PostalCode, "@phone", profile.PhoneNumber, "@enabled", profile.Enabled, "@id", profile.Id,
			};
			if (profile.Id == 0)
			{
				profile.Id = Db.Insert("INSERT INTO PublicUserProfile (PublicUserId, Salutation, FirstName, LastName, Company, AddressLine1, AddressLine2, City, State, CountryId, PostalCode, PhoneNumber, Enabled) " +
					"VALUES (@user, @salutation, @first, @last, @company, @address1, @address2, @city, @state, @country, @postal, @phone, @enabled)", values);
			}
			else
			{
				Db.Execute("UPDATE PublicUserProfile SET PublicUserId = @user, Salutation = @salutation, FirstName = @first, LastName = @last, Company = @company, AddressLine1 = @address1, " +
					"AddressLine2 = @address2, City = @city, State = @state, CountryId = @country, PostalCode = @postal, PhoneNumber = @phone, Enabled = @enabled WHERE Id = @id", values);
			}
		}

		/// <summary>A random password of letters and digits (also the password-reset key).</summary>
		public string GenerateRandomPassword()
		{
			const string characters = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz23456789";
			var bytes = new byte[12];
			using (var random = RandomNumberGenerator.Create())
			{
				random.GetBytes(bytes);
			}

			var password = new char[bytes.Length];
			for (int i = 0; i < bytes.Length; i++)
			{
				password[i] = characters[bytes[i] % characters.Length];
			}

			return new string(password);
		}

		/// <summary>The user (the signed-in user's id is the public user's id); null when there is none.</summary>
		public PublicUser GetPublicUser(int userId)
		{
			return Db.Single<PublicUser>("SELECT * FROM PublicUser WHERE Id = @id", "@id", userId);
		}

		/// <summary>The profile of the public user (the user's id is the public user's id); null when there is none.</summary>
		public PublicUserProfile GetPublicUserProfileByUserId(int userId)
		{
			return Db.Single<PublicUserProfile>("SELECT * FROM PublicUserProfile WHERE PublicUserId = @id", "@id", userId);
		}

		/// <summary>The nickname record of that name (case-insensitive); null when nobody has it.</summary>
		public PublicUserNickname GetPublicUserNickname(string nickname)
		{
			return Db.Single<PublicUserNickname>("SELECT * FROM PublicUserNickname WHERE lower(Nickname) = lower(@name)", "@name", nickname);
		}

		public PublicUserNickname GetPublicUserNicknameByPublicUserId(int publicUserId)
		{
			return Db.Single<PublicUserNickname>("SELECT * FROM PublicUserNickname WHERE PublicUserId = @id", "@id", publicUserId);
		}

		/// <summary>The salutation of that text; null when none.</summary>
		public Salutation GetSalutationBySalutaionText(string text)
		{
			return Db.Single<Salutation>("SELECT * FROM Salutation WHERE Text = @text", "@text", text);
		}
	}
}
