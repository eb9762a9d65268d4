using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using VerticalPlatform.Core.Data.Entities;
using Xunit;

namespace ObmeMex.Tests
{
	/// <summary>Issue 12: the script service AjaxService, called as the site's scripts call it (JSON POSTs to /WebServices/AjaxService.asmx/{method}).</summary>
	[Collection("program")]
	public class AjaxServiceTests
	{
		private const string Host = "ajax12.local";
		private readonly ProgramFixture _program;
		private readonly int _siteId;
		private readonly int _home;

		public AjaxServiceTests(ProgramFixture program)
		{
			_program = program;
			if (_program.NewSite(Host, "aj12", out _siteId))
			{
				_program.Sql("UPDATE Site SET HomepageId = @p WHERE Id = @s", "@p", AddPage("Home", "/", "Ajax Home"), "@s", _siteId);
			}

			_home = Convert.ToInt32(_program.Scalar("SELECT HomepageId FROM Site WHERE Id = @s", "@s", _siteId));
		}

		private int AddPage(string name, string url, string title)
		{
			return _program.Sql("INSERT INTO Page (SiteId, Name, Title, Url, Template) VALUES (@s, @n, @t, @u, '~/Templates/Default.ascx')", "@s", _siteId, "@n", name, "@t", title, "@u", url);
		}

		private void AddModule(int pageId, string path)
		{
			int definition = _program.Sql("INSERT INTO ModuleDefinition (Name, Path) VALUES (@n, @p)", "@n", System.IO.Path.GetFileNameWithoutExtension(path), "@p", path);
			_program.Sql("INSERT INTO ModuleInstance (PageId, ModuleDefinitionId, Pane) VALUES (@pg, @d, 'HeaderPane')", "@pg", pageId, "@d", definition);
		}

		private void SiteParameter(ParameterType type, string value)
		{
			_program.Sql("INSERT INTO SiteParameter (SiteId, ParameterType, ParameterValue) VALUES (@s, @t, @v)", "@s", _siteId, "@t", (int)type, "@v", value);
		}

		/// <summary>Calls the web method with its arguments (name/value pairs) as JSON; returns the answer's "d".</summary>
		private JToken Call(string method, params object[] arguments)
		{
			var body = new JObject();
			for (int i = 0; i + 1 < arguments.Length; i += 2)
				body[(string)arguments[i]] = JToken.FromObject(arguments[i + 1] ?? string.Empty);
			HttpResponseMessage response = _program.Post("/WebServices/AjaxService.asmx/" + method, new StringContent(body.ToString(), Encoding.UTF8, "application/json"), Host);
			string text = response.Content.ReadAsStringAsync().Result;
			Assert.True(response.StatusCode == HttpStatusCode.OK, method + ": " + response.StatusCode + ": " + text);
			return JObject.Parse(text)["d"];
		}

		[Fact]
		public void SignInRegistrationAndPasswordPopups()
		{
			int email = _program.Sql("INSERT INTO Field (FieldType, PredefinedFieldId) VALUES (1, 13)");
			int password = _program.Sql("INSERT INTO Field (FieldType, PredefinedFieldId) VALUES (1, 18)");
			int firstName = _program.Sql("INSERT INTO Field (FieldType, PredefinedFieldId) VALUES (1, 2)");
			int page = AddPage("Aj12SignIn", "/aj12-signin", "Signed in?");
			AddModule(page, "~/Modules/Header/Login.ascx");
			AddPage("UserProfile", "/aj12-profile", "Profile");
			SiteParameter(ParameterType.ContentZonePrivacyPolicy, "/aj12-privacy");

			string popup = (string)Call("GetLoginHtml");
			Assert.Contains("id='txtPassword' type='password'", popup);
			Assert.Contains("href='/aj12-privacy'", popup);

			JToken registered = Call("RegisterPublicUser", "args", _siteId + ";" + email + ":ann@aj12.example;" + password + ":Secret-12;" + firstName + ":Ann");
			Assert.False(string.IsNullOrEmpty((string)registered["CookieValue"]));
			Assert.Contains("Secret-12", SignInTests.Mail("ann@aj12.example"));
			Assert.True((bool)Call("IsUserExist", "email", "ANN@aj12.example", "siteId", _siteId));
			Assert.False((bool)Call("IsUserExist", "email", "bob@aj12.example", "siteId", _siteId));
			Assert.Null((string)Call("RegisterPublicUser", "args", _siteId + ";" + email + ":ann@aj12.example;" + password + ":Other-1")["CookieValue"]);

			// A wrong password is refused; the right one gives the sign-in cookie the pages read.
			Assert.Equal("Locked:False;", (string)Call("Authenticate", "email", "ann@aj12.example", "password", "Wrong-1", "siteId", _siteId)["CookieValue"]);
			string cookie = (string)Call("Authenticate", "email", "ann@aj12.example", "password", "Secret-12", "siteId", _siteId)["CookieValue"];
			var browser = new Browser(_program, Host);
			Assert.DoesNotContain(">Sign Out</a>", browser.Body("/aj12-signin"));
			browser.Cookies.Add(new Cookie(".VPAUTH", cookie, "/", "127.0.0.1"));
			Assert.Contains(">Sign Out</a>", browser.Body("/aj12-signin"));

			// The reset link's key is stored and mailed.
			Assert.Equal("Your password reset details sent to ann@aj12.example.", (string)Call("ResetPassword", "email", "ann@aj12.example", "siteId", _siteId, "siteHomeUrl", "http://" + Host + "/", "passwordResetUrl", "http://" + Host + "/reset"));
			string key = (string)_program.Scalar("SELECT PasswordResetKey FROM PublicUserLogin WHERE Email = 'ann@aj12.example'");
			Assert.Contains("http://" + Host + "/reset?pwrk=" + key, SignInTests.Mail("ann@aj12.example"));
			Assert.Equal("No account found with that email.", (string)Call("ResetPassword", "email", "bob@aj12.example", "siteId", _siteId, "siteHomeUrl", "/", "passwordResetUrl", "/reset"));

			// Too many wrong passwords lock the login, with the site's message; then the right one is refused too.
			SiteParameter(ParameterType.AdminFailedLoginAttemptsAllowed, "2");
			SiteParameter(ParameterType.SiteLoginLockedMessage, "Call us.");
			Assert.Equal("Locked:False;", (string)Call("Authenticate", "email", "ann@aj12.example", "password", "Wrong-2", "siteId", _siteId)["CookieValue"]);
			Assert.Equal("Locked:True;Call us.", (string)Call("Authenticate", "email", "ann@aj12.example", "password", "Wrong-3", "siteId", _siteId)["CookieValue"]);
			Assert.StartsWith("Locked:", (string)Call("Authenticate", "email", "ann@aj12.example", "password", "Secret-12", "siteId", _siteId)["CookieValue"]);
		}

		[Fact]
		public void ContentPickerFindsTheSitesProductsVendorsAndCategories()
		{
			_program.Sql("INSERT INTO Product (SiteId, Name, CatalogNumber) VALUES (@s, 'Aj12 <b>Anti</b>-CD3', 'C-1')", "@s", _siteId);
			_program.Sql("INSERT INTO Product (SiteId, Name) VALUES (@s, 'Other thing')", "@s", _siteId);
			_program.Sql("INSERT INTO Vendor (SiteId, Name, InternalName) VALUES (@s, 'Aj12 Labs', 'Boston')", "@s", _siteId);
			_program.Sql("INSERT INTO Category (SiteId, Name) VALUES (@s, 'Aj12 Antibodies')", "@s", _siteId);

			Func<ContentType, string[]> find = type => Call("GetContentResult", "siteId", _siteId, "contentTypeId", (int)type, "searchText", "aj12")["Items"].Select(i => (string)i["Name"]).ToArray();
			Assert.Equal(new[] { "Aj12 Anti-CD3 (C-1)" }, find(ContentType.Product));
			Assert.Equal(new[] { "Aj12 Labs (Boston)" }, find(ContentType.Vendor));
			Assert.Equal(new[] { "Aj12 Antibodies" }, find(ContentType.ProductCategory));
		}

		[Fact]
		public void CountryChooserAndFixedUrlPasswordGate()
		{
			int canada = _program.Sql("INSERT INTO Country (Name, IsoCode) VALUES ('Aj12 Canada', 'XA')");
			_program.Sql("INSERT INTO Country (Name, IsoCode, Enabled) VALUES ('Aj12 Hidden', 'XB', 0)");
			string popup = (string)Call("GetChangeCountryPopup", "countryId", canada, "siteId", _siteId);
			Assert.Contains("Your current country is Aj12 Canada", popup);
			Assert.Matches("<option selected=\"true\" value=\"" + canada + "\">\\s*Aj12 Canada\\s*</option>", popup);
			Assert.DoesNotContain("Aj12 Hidden", popup);
			Assert.Contains("Register for " + Host, popup);

			int fixedUrl = _program.Sql("INSERT INTO FixedUrl (SiteId, Url, ContentType, ContentId) VALUES (@s, '/aj12-locked', 1, @p)", "@s", _siteId, "@p", _home);
			_program.Sql("INSERT INTO FixedUrlSetting (FixedUrlId, FixedUrlSettingKey, FixedUrlSettingValue) VALUES (@f, 'Password', 'open-12')", "@f", fixedUrl);
			Assert.Equal(string.Empty, (string)Call("AuthenticateFixedUrlPassword", "fixedUrlId", fixedUrl, "password", "wrong", "siteId", _siteId));
			string ticket = (string)Call("AuthenticateFixedUrlPassword", "fixedUrlId", fixedUrl, "password", "open-12", "siteId", _siteId);
			Assert.False(string.IsNullOrEmpty(ticket) || ticket.Contains("open-12"), ticket);
			Assert.Equal(string.Empty, (string)Call("AuthenticateFixedUrlPassword", "fixedUrlId", fixedUrl, "password", "open-12", "siteId", _siteId + 1000));
		}
	}
}
