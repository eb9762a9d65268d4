/*
 * Drives a test site through HTTP to check registration, sign-in, the forgotten-password flow,
 * login lockout and password-protected pages. The constructor builds the site, its pages and its
 * registration form only when `NewSite` returns true; the form's field ids go into a static array
 * so later instances of the class can use them. `RegistrationForm`, `Register` and `Mail` are
 * public static, so other test classes can build the same form, register users through it and read
 * the mail the program writes. Each test registers its own e-mail address, so the tests do not
 * depend on one another's users.
 */
using System.IO;
using File = System.IO.File;
using System.Linq;
using System.Net;
using System.Net.Http;
using VerticalPlatform.Core.Data.Entities;
using Xunit;

namespace ObmeMex.Tests
{
	/// <summary>Registration, sign-in and the forgotten password through LoginRegister.</summary>
	[Collection("program")]
	public class SignInTests
	{
		/// <summary>
		/// Every request sends this as its host, which is how the shared program picks this site
		/// over the other test sites.
		/// </summary>
		private const string Host = "signin.local";
		private readonly ProgramFixture _program;
		private readonly int _siteId;
		/// <summary>
		/// Static because it is only assigned when `NewSite` returns true; any later instance, such
		/// as xUnit's next instance for another test, reads the ids stored by the instance that
		/// built the site.
		/// </summary>
		private static int[] _form;

		public SignInTests(ProgramFixture program)
		{
			_program = program;
			// When `NewSite` returns false, all of this setup is skipped and `_siteId` still comes
			// from the out parameter.
			if (_program.NewSite(Host, "inn", out _siteId))
			{
				int home = _program.AddPage(_siteId, "Home", "/", "Sign-in Home");
				// The homepage also carries the `Header/Login` module, whose Sign In and Sign Out
				// links the tests use to tell whether a browser is signed in.
				_program.Sql("UPDATE Site SET HomepageId = @p WHERE Id = @s", "@p", home, "@s", _siteId);
				_program.AddModule(home, "Header/Login");
				int login = _program.AddPage(_siteId, "LoginRegister", "/inn-login", "Sign in");
				int module = _program.AddModule(login, "Login/LoginRegister");
				// The first setting gives the LoginRegister page the forgotten-password form that
				// `ForgottenPasswordMailsAResetLinkWhoseKeySetsANewPasswordOnce` posts to.
				foreach (string setting in new[] { "DisplayLoginRegisterPasswordReset", "LoginRegisterModuleIsShowRegisterLink" })
					_program.Sql("INSERT INTO ModuleInstanceSetting (ModuleInstanceId, Name, Value) VALUES (@m, @n, 'True')", "@m", module, "@n", setting);
				_form = RegistrationForm(_program, _siteId);
				// The reset key mailed by the forgotten-password form links to this `/inn-reset`
				// page.
				_program.AddModule(_program.AddPage(_siteId, "PasswordReset", "/inn-reset", "Reset"), "User/PasswordReset");
			}
		}

		/// <summary>The site's registration form (e-mail, password, confirmation, first name, submit); returns the fields' ids in that order.</summary>
		public static int[] RegistrationForm(ProgramFixture program, int siteId)
		{
			// One Field row per predefined id, in the fixed order 13, 18, 20, 2, 9; only 9 becomes
			// a button. The ids returned by `Sql` keep that order, and `Register` relies on it:
			// `form[0]` is the e-mail address and `form[4]` is the submit button.
			int[] ids = new[] { 13, 18, 20, 2, 9 }.Select(predefined => program.Sql("INSERT INTO Field (FieldType, FieldText, PredefinedFieldId) VALUES (@t, 'Register', @p)",
				"@t", predefined == 9 ? (int)FieldType.Button : (int)FieldType.TextBox, "@p", predefined)).ToArray();
			// Index 4 is the button, indices 0–2 are required and index 3 (first name) is
			// optional; for an id of 57 at index 0 this gives
			// `{"Type":"Field","Id":57,"FieldType":<TextBox>,"IsRequired":true}`.
			string fields = string.Join(",", ids.Select((id, i) => "{\"Type\":\"Field\",\"Id\":" + id + ",\"FieldType\":" + (i == 4 ? (int)FieldType.Button : (int)FieldType.TextBox) + ",\"IsRequired\":" + (i < 3 ? "true" : "false") + "}"));
			// The form is stored as one page titled "Join" holding one panel with all five fields.
			program.Sql("INSERT INTO SiteParameter (SiteId, ParameterType, ParameterValue) VALUES (@s, @t, @v)", "@s", siteId, "@t", (int)ParameterType.UserRegistrationFieldsV2,
				"@v", "{\"Children\":[{\"Type\":\"Page\",\"Title\":\"Join\",\"Children\":[{\"Type\":\"Panel\",\"Children\":[" + fields + "]}]}]}");
			return ids;
		}

		/// <summary>Registers through the site's LoginRegister page (at loginUrl) and returns the browser, signed in.</summary>
		public static Browser Register(ProgramFixture program, string host, int[] form, string loginUrl, string email, string password, string firstName)
		{
			var browser = new Browser(program, host);
			// The page is fetched first because `PostBack` is given its markup along with the
			// values.
			string page = browser.Body(loginUrl);
			// Control names are built from the field ids, so they only match a form made by
			// `RegistrationForm`; the password is posted twice to fill the confirmation field.
			HttpResponseMessage response = browser.PostBack(loginUrl, page, "btn_p_0_0_p_0_" + form[4],
				"ctl_" + form[0] + "=" + email, "ctl_" + form[1] + "=" + password, "ctl_" + form[2] + "=" + password, "ctl_" + form[3] + "=" + firstName);
			// A 302 means the registration was accepted; on any other status, the response body
			// goes into the failure message.
			Assert.True(response.StatusCode == HttpStatusCode.Found, response.StatusCode + ": " + response.Content.ReadAsStringAsync().Result);
			// When the login URL carries `ru`, the redirect must go to its unescaped value:
			// `ru=%2finn-login%3fx%3d1` must send the browser to `/inn-login?x=1`.
			System.Text.RegularExpressions.Match returnUrl = System.Text.RegularExpressions.Regex.Match(loginUrl, "[?&]ru=([^&]*)");
			if (returnUrl.Success)
				Assert.Equal(System.Uri.UnescapeDataString(returnUrl.Groups[1].Value), response.Headers.Location.OriginalString);
			return browser;
		}

		[Fact]
		public void RegisteredUserSignsOutAndInAgainAndAWrongPasswordIsRefused()
		{
			// The `ru` value itself contains a query string, which tests that the whole escaped
			// value survives the redirect.
			var browser = Register(_program, Host, _form, "/inn-login?ru=%2finn-login%3fx%3d1", "ann@inn.example", "Secret-Inn", "Ann");
			// Exactly one login, user and profile row are joined for this address and site, and
			// the stored password does not contain the plain text.
			Assert.Equal(1L, _program.Scalar("SELECT COUNT(*) FROM PublicUserLogin l JOIN PublicUser u ON u.Id = l.PublicUserId JOIN PublicUserProfile p ON p.PublicUserId = u.Id " +
				"WHERE l.Email = 'ann@inn.example' AND u.SiteId = @s AND p.FirstName = 'Ann' AND l.Password NOT LIKE '%Secret-Inn%'", "@s", _siteId));
			Assert.Contains(">Sign Out</a>", browser.Body("/"));
			// `Mail` throws rather than returning empty when no mail matches.
			Assert.Contains("Thank you for registering", Mail("ann@inn.example"));

			// A new browser carries no cookies, so it shows the signed-out header.
			var signedOut = new Browser(_program, Host);
			Assert.Contains(">Sign In</a>", signedOut.Body("/"));
			string page = signedOut.Body("/inn-login?ru=%2f");
			// "Secret-Ink" differs from the real password by one letter, and the header must still
			// show Sign In afterwards.
			Assert.Contains("Not a valid user.", Browser.Read(signedOut.PostBack("/inn-login?ru=%2f", page, "btnLogin", "txtEmail=ann@inn.example", "txtPassword=Secret-Ink")));
			Assert.Contains(">Sign In</a>", signedOut.Body("/"));

			// The upper-case address must still match the stored one. The page fetched for
			// `ru=%2f` is reused here, and the redirect must follow the `ru` in the URL posted to.
			HttpResponseMessage response = signedOut.PostBack("/inn-login?ru=%2finn-subs", page, "btnLogin", "txtEmail=ANN@inn.example", "txtPassword=Secret-Inn");
			Assert.Equal(HttpStatusCode.Found, response.StatusCode);
			Assert.Equal("/inn-subs", response.Headers.Location.OriginalString);
			Assert.Contains(">Sign Out</a>", signedOut.Body("/"));
		}

		[Fact]
		public void ForgottenPasswordMailsAResetLinkWhoseKeySetsANewPasswordOnce()
		{
			// The registration browser is discarded, so the rest of the test runs signed out.
			Register(_program, Host, _form, "/inn-login", "bob@inn.example", "Old-pass-1", "Bob");
			var browser = new Browser(_program, Host);
			string page = browser.Body("/inn-login");
			Assert.Contains("No matching user found.", Browser.Read(browser.PostBack("/inn-login", page, "btnForgotPassword", "txtForgotPasswordEmail=nobody@inn.example")));
			Assert.Contains("Your password reset details sent to bob@inn.example.", Browser.Read(browser.PostBack("/inn-login", page, "btnForgotPassword", "txtForgotPasswordEmail=bob@inn.example")));
			// The key is the run of word characters after `pwrk=` in the newest mail to bob; it is
			// empty when the link is missing, which the next assertion catches.
			string key = System.Text.RegularExpressions.Regex.Match(Mail("bob@inn.example"), "/inn-reset\\?pwrk=(\\w+)").Groups[1].Value;
			Assert.NotEqual(string.Empty, key);

			string reset = "/inn-reset?pwrk=" + key;
			string form = browser.Body(reset);
			// Prefixing "x" produces a key that cannot match, so the refusal is checked before the
			// real key is used.
			Assert.Contains("Invalid password reset key.", Browser.Read(browser.PostBack("/inn-reset?pwrk=x" + key, browser.Body("/inn-reset?pwrk=x" + key), "btnOk",
				"txtEmail=bob@inn.example", "txtPassword=New-pass-2", "txtConfirmPass=New-pass-2")));
			// The same form is posted twice: the first post succeeds with a redirect, and the
			// second gets the expired message, so a key works only once.
			HttpResponseMessage response = browser.PostBack(reset, form, "btnOk", "txtEmail=bob@inn.example", "txtPassword=New-pass-2", "txtConfirmPass=New-pass-2");
			Assert.Equal(HttpStatusCode.Found, response.StatusCode);
			Assert.Contains("Password reset key has expired.", Browser.Read(browser.PostBack(reset, form, "btnOk", "txtEmail=bob@inn.example", "txtPassword=New-pass-3", "txtConfirmPass=New-pass-3")));

			page = browser.Body("/inn-login?ru=%2f");
			// After the reset, the old password is refused and the new one signs in.
			Assert.Contains("Not a valid user.", Browser.Read(browser.PostBack("/inn-login?ru=%2f", page, "btnLogin", "txtEmail=bob@inn.example", "txtPassword=Old-pass-1")));
			Assert.Equal(HttpStatusCode.Found, browser.PostBack("/inn-login?ru=%2f", page, "btnLogin", "txtEmail=bob@inn.example", "txtPassword=New-pass-2").StatusCode);
			Assert.Contains(">Sign Out</a>", browser.Body("/"));
		}

		[Fact]
		public void TooManyWrongPasswordsLockTheLoginWithTheSitesContactAddress()
		{
			Register(_program, Host, _form, "/inn-login", "lea@inn.example", "Right-pass-1", "Lea");
			// With an attempt limit of 2, the first wrong password gives the normal refusal and
			// the second locks the account, naming the contact address below. These parameters
			// stay on the shared site after this test.
			_program.Sql("INSERT INTO SiteParameter (SiteId, ParameterType, ParameterValue) VALUES (@s, @t, '2')", "@s", _siteId, "@t", (int)ParameterType.OldAttemptCount);
			_program.Sql("INSERT INTO SiteParameter (SiteId, ParameterType, ParameterValue) VALUES (@s, @t, 'help@inn.example')", "@s", _siteId, "@t", (int)ParameterType.AccountLockEMail);
			var browser = new Browser(_program, Host);
			string page = browser.Body("/inn-login?ru=%2f");

			Assert.Contains("Not a valid user.", Browser.Read(browser.PostBack("/inn-login?ru=%2f", page, "btnLogin", "txtEmail=lea@inn.example", "txtPassword=wrong-1")));
			Assert.Contains("Your account has been locked because of too many wrong attempts.  Please send an email to help@inn.example",
				Browser.Read(browser.PostBack("/inn-login?ru=%2f", page, "btnLogin", "txtEmail=lea@inn.example", "txtPassword=wrong-2")));
			// Once locked, every attempt (the right password too) is told so.
			Assert.Contains("Your account has been locked because of too many wrong attempts.",
				Browser.Read(browser.PostBack("/inn-login?ru=%2f", page, "btnLogin", "txtEmail=lea@inn.example", "txtPassword=Right-pass-1")));
		}

		[Fact]
		public void PasswordProtectedPageAsksForItsPasswordUntilTheRightOneIsHeld()
		{
			int secret = _program.AddPage(_siteId, "InnSecret", "/inn-secret", "Secret Inn");
			// The FixedUrl row maps `/inn-secret` to the page, and its Password setting is what
			// puts the page behind the prompt.
			int fixedUrl = _program.Sql("INSERT INTO FixedUrl (SiteId, Url, ContentType, ContentId) VALUES (@s, '/inn-secret', @t, @p)", "@s", _siteId, "@t", (int)ContentType.Page, "@p", secret);
			_program.Sql("INSERT INTO FixedUrlSetting (FixedUrlId, FixedUrlSettingKey, FixedUrlSettingValue) VALUES (@f, 'Password', 'open sesame')", "@f", fixedUrl);
			_program.AddModule(_program.AddPage(_siteId, "PasswordProtected", "/inn-password", "Password"), "Login/PasswordProtected");
			var browser = new Browser(_program, Host);

			string body = browser.Body("/inn-secret");
			Assert.Contains("Please enter the password to view this content", body);
			// The prompt carries the fixed URL's id in a hidden field, which the prompt's script
			// sends to `Authenticate`.
			Assert.Matches("<input type=\"hidden\" id=\"[^\"]*\" name=\"[^\"]*hdnFixedUrlId\" value=\"" + fixedUrl + "\"", body);
			// A wrong password comes back as an empty string.
			Assert.Equal(string.Empty, Authenticate(fixedUrl, "open says me"));
			// A cookie with the expected name but a value the service never issued must still
			// leave the prompt in place.
			browser.Cookies.Add(new System.Uri(_program.BaseUrl), new Cookie("fuid_" + fixedUrl, System.Uri.EscapeDataString("forged")));
			Assert.Contains("Please enter the password to view this content", browser.Body("/inn-secret"));

			// The value returned for the right password, stored in the `fuid_<id>` cookie, unlocks
			// the page's content.
			string held = Authenticate(fixedUrl, "open sesame");
			Assert.NotEqual(string.Empty, held);
			browser.Cookies.Add(new System.Uri(_program.BaseUrl), new Cookie("fuid_" + fixedUrl, held));
			body = browser.Body("/inn-secret");
			Assert.DoesNotContain("Please enter the password", body);
			Assert.Contains("Secret Inn", body);
		}

		/// <summary>Checks the fixed URL's password as the prompt's script does (AjaxService); the value to keep, empty when refused.</summary>
		private string Authenticate(int fixedUrl, string password)
		{
			// The request is sent as JSON to the ASMX method; ASP.NET AJAX services wrap the
			// return value in a `d` property, which is read below.
			var request = new HttpRequestMessage(HttpMethod.Post, _program.BaseUrl + "/WebServices/AjaxService.asmx/AuthenticateFixedUrlPassword")
			{
				Content = new StringContent("{\"fixedUrlId\":" + fixedUrl + ",\"password\":\"" + password + "\",\"siteId\":" + _siteId + "}", System.Text.Encoding.UTF8, "application/json"),
			};
			// The host header selects this site, as every browser request does.
			request.Headers.Host = Host;
			string json = new HttpClient().SendAsync(request).Result.Content.ReadAsStringAsync().Result;
			return (string)Newtonsoft.Json.Linq.JObject.Parse(json)["d"];
		}

		/// <summary>The newest e-mail in the pickup folder sent to the address (and holding the text, when given).</summary>
		public static string Mail(string to, string containing = "")
		{
			// Files are ordered newest first, and the first one addressed to `to` and holding
			// `containing` is returned. An empty `containing` matches any mail, because
			// `Contains("")` is true. `First` throws when no file matches.
			return new DirectoryInfo(Path.Combine(ProgramFixture.Web, "App_Data/mail")).GetFiles("*.eml").OrderByDescending(f => f.LastWriteTimeUtc)
				.Select(f => File.ReadAllText(f.FullName)).First(text => text.Contains("To: " + to) && text.Contains(containing));
		}
	}
}
