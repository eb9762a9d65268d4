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
		private const string Host = "signin.local";
		private readonly ProgramFixture _program;
		private readonly int _siteId;
		private static int[] _form;

		public SignInTests(ProgramFixture program)
		{
			_program = program;
			if (_program.NewSite(Host, "si7", out _siteId))
			{
				int home = _program.AddPage(_siteId, "Home", "/", "Sign-in Home");
				_program.Sql("UPDATE Site SET HomepageId = @p WHERE Id = @s", "@p", home, "@s", _siteId);
				_program.AddModule(home, "Header/Login");
				int login = _program.AddPage(_siteId, "LoginRegister", "/si7-login", "Sign in");
				int module = _program.AddModule(login, "Login/LoginRegister");
				foreach (string setting in new[] { "DisplayLoginRegisterPasswordReset", "LoginRegisterModuleIsShowRegisterLink" })
					_program.Sql("INSERT INTO ModuleInstanceSetting (ModuleInstanceId, Name, Value) VALUES (@m, @n, 'True')", "@m", module, "@n", setting);
				_form = RegistrationForm(_program, _siteId);
				_program.AddModule(_program.AddPage(_siteId, "PasswordReset", "/si7-reset", "Reset"), "User/PasswordReset");
			}
		}

		/// <summary>The site's registration form (e-mail, password, confirmation, first name, submit); returns the fields' ids in that order.</summary>
		public static int[] RegistrationForm(ProgramFixture program, int siteId)
		{
			int[] ids = new[] { 13, 18, 20, 2, 9 }.Select(predefined => program.Sql("INSERT INTO Field (FieldType, FieldText, PredefinedFieldId) VALUES (@t, 'Register', @p)",
				"@t", predefined == 9 ? (int)FieldType.Button : (int)FieldType.TextBox, "@p", predefined)).ToArray();
			string fields = string.Join(",", ids.Select((id, i) => "{\"Type\":\"Field\",\"Id\":" + id + ",\"FieldType\":" + (i == 4 ? (int)FieldType.Button : (int)FieldType.TextBox) + ",\"IsRequired\":" + (i < 3 ? "true" : "false") + "}"));
			program.Sql("INSERT INTO SiteParameter (SiteId, ParameterType, ParameterValue) VALUES (@s, @t, @v)", "@s", siteId, "@t", (int)ParameterType.UserRegistrationFieldsV2,
				"@v", "{\"Children\":[{\"Type\":\"Page\",\"Title\":\"Join\",\"Children\":[{\"Type\":\"Panel\",\"Children\":[" + fields + "]}]}]}");
			return ids;
		}

		/// <summary>Registers through the site's LoginRegister page (at loginUrl) and returns the browser, signed in.</summary>
		public static Browser Register(ProgramFixture program, string host, int[] form, string loginUrl, string email, string password, string firstName)
		{
			var browser = new Browser(program, host);
			string page = browser.Body(loginUrl);
			HttpResponseMessage response = browser.PostBack(loginUrl, page, "btn_p_0_0_p_0_" + form[4],
				"ctl_" + form[0] + "=" + email, "ctl_" + form[1] + "=" + password, "ctl_" + form[2] + "=" + password, "ctl_" + form[3] + "=" + firstName);
			Assert.True(response.StatusCode == HttpStatusCode.Found, response.StatusCode + ": " + response.Content.ReadAsStringAsync().Result);
			System.Text.RegularExpressions.Match returnUrl = System.Text.RegularExpressions.Regex.Match(loginUrl, "[?&]ru=([^&]*)");
			if (returnUrl.Success)
				Assert.Equal(System.Uri.UnescapeDataString(returnUrl.Groups[1].Value), response.Headers.Location.OriginalString);
			return browser;
		}

		[Fact]
		public void RegisteredUserSignsOutAndInAgainAndAWrongPasswordIsRefused()
		{
			var browser = Register(_program, Host, _form, "/si7-login?ru=%2fsi7-login%3fx%3d1", "ann@si7.example", "Secret-77", "Ann");
			Assert.Equal(1L, _program.Scalar("SELECT COUNT(*) FROM PublicUserLogin l JOIN PublicUser u ON u.Id = l.PublicUserId JOIN PublicUserProfile p ON p.PublicUserId = u.Id " +
				"WHERE l.Email = 'ann@si7.example' AND u.SiteId = @s AND p.FirstName = 'Ann' AND l.Password NOT LIKE '%Secret-77%'", "@s", _siteId));
			Assert.Contains(">Sign Out</a>", browser.Body("/"));
			Assert.Contains("Thank you for registering", Mail("ann@si7.example"));

			var signedOut = new Browser(_program, Host);
			Assert.Contains(">Sign In</a>", signedOut.Body("/"));
			string page = signedOut.Body("/si7-login?ru=%2f");
			Assert.Contains("Not a valid user.", Browser.Read(signedOut.PostBack("/si7-login?ru=%2f", page, "btnLogin", "txtEmail=ann@si7.example", "txtPassword=Secret-78")));
			Assert.Contains(">Sign In</a>", signedOut.Body("/"));

			HttpResponseMessage response = signedOut.PostBack("/si7-login?ru=%2fsi7-subs", page, "btnLogin", "txtEmail=ANN@si7.example", "txtPassword=Secret-77");
			Assert.Equal(HttpStatusCode.Found, response.StatusCode);
			Assert.Equal("/si7-subs", response.Headers.Location.OriginalString);
			Assert.Contains(">Sign Out</a>", signedOut.Body("/"));
		}

		[Fact]
		public void ForgottenPasswordMailsAResetLinkWhoseKeySetsANewPasswordOnce()
		{
			Register(_program, Host, _form, "/si7-login", "bob@si7.example", "Old-pass-1", "Bob");
			var browser = new Browser(_program, Host);
			string page = browser.Body("/si7-login");
			Assert.Contains("No matching user found.", Browser.Read(browser.PostBack("/si7-login", page, "btnForgotPassword", "txtForgotPasswordEmail=nobody@si7.example")));
			Assert.Contains("Your password reset details sent to bob@si7.example.", Browser.Read(browser.PostBack("/si7-login", page, "btnForgotPassword", "txtForgotPasswordEmail=bob@si7.example")));
			string key = System.Text.RegularExpressions.Regex.Match(Mail("bob@si7.example"), "/si7-reset\\?pwrk=(\\w+)").Groups[1].Value;
			Assert.NotEqual(string.Empty, key);

			string reset = "/si7-reset?pwrk=" + key;
			string form = browser.Body(reset);
			Assert.Contains("Invalid password reset key.", Browser.Read(browser.PostBack("/si7-reset?pwrk=x" + key, browser.Body("/si7-reset?pwrk=x" + key), "btnOk",
				"txtEmail=bob@si7.example", "txtPassword=New-pass-2", "txtConfirmPass=New-pass-2")));
			HttpResponseMessage response = browser.PostBack(reset, form, "btnOk", "txtEmail=bob@si7.example", "txtPassword=New-pass-2", "txtConfirmPass=New-pass-2");
			Assert.Equal(HttpStatusCode.Found, response.StatusCode);
			Assert.Contains("Password reset key has expired.", Browser.Read(browser.PostBack(reset, form, "btnOk", "txtEmail=bob@si7.example", "txtPassword=New-pass-3", "txtConfirmPass=New-pass-3")));

			page = browser.Body("/si7-login?ru=%2f");
			Assert.Contains("Not a valid user.", Browser.Read(browser.PostBack("/si7-login?ru=%2f", page, "btnLogin", "txtEmail=bob@si7.example", "txtPassword=Old-pass-1")));
			Assert.Equal(HttpStatusCode.Found, browser.PostBack("/si7-login?ru=%2f", page, "btnLogin", "txtEmail=bob@si7.example", "txtPassword=New-pass-2").StatusCode);
			Assert.Contains(">Sign Out</a>", browser.Body("/"));
		}

		[Fact]
		public void TooManyWrongPasswordsLockTheLoginWithTheSitesContactAddress()
		{
			Register(_program, Host, _form, "/si7-login", "lea@si7.example", "Right-pass-1", "Lea");
			_program.Sql("INSERT INTO SiteParameter (SiteId, ParameterType, ParameterValue) VALUES (@s, @t, '2')", "@s", _siteId, "@t", (int)ParameterType.OldAttemptCount);
			_program.Sql("INSERT INTO SiteParameter (SiteId, ParameterType, ParameterValue) VALUES (@s, @t, 'help@si7.example')", "@s", _siteId, "@t", (int)ParameterType.AccountLockEMail);
			var browser = new Browser(_program, Host);
			string page = browser.Body("/si7-login?ru=%2f");

			Assert.Contains("Not a valid user.", Browser.Read(browser.PostBack("/si7-login?ru=%2f", page, "btnLogin", "txtEmail=lea@si7.example", "txtPassword=wrong-1")));
			Assert.Contains("Your account has been locked because of too many wrong attempts.  Please send an email to help@si7.example",
				Browser.Read(browser.PostBack("/si7-login?ru=%2f", page, "btnLogin", "txtEmail=lea@si7.example", "txtPassword=wrong-2")));
			// Once locked, every attempt (the right password too) is told so.
			Assert.Contains("Your account has been locked because of too many wrong attempts.",
				Browser.Read(browser.PostBack("/si7-login?ru=%2f", page, "btnLogin", "txtEmail=lea@si7.example", "txtPassword=Right-pass-1")));
		}

		[Fact]
		public void PasswordProtectedPageAsksForItsPasswordUntilTheRightOneIsHeld()
		{
			int secret = _program.AddPage(_siteId, "Si7Secret", "/si7-secret", "Secret Si7");
			int fixedUrl = _program.Sql("INSERT INTO FixedUrl (SiteId, Url, ContentType, ContentId) VALUES (@s, '/si7-secret', @t, @p)", "@s", _siteId, "@t", (int)ContentType.Page, "@p", secret);
			_program.Sql("INSERT INTO FixedUrlSetting (FixedUrlId, FixedUrlSettingKey, FixedUrlSettingValue) VALUES (@f, 'Password', 'open sesame')", "@f", fixedUrl);
			_program.AddModule(_program.AddPage(_siteId, "PasswordProtected", "/si7-password", "Password"), "Login/PasswordProtected");
			var browser = new Browser(_program, Host);

			string body = browser.Body("/si7-secret");
			Assert.Contains("Please enter the password to view this content", body);
			Assert.Matches("<input type=\"hidden\" id=\"[^\"]*\" name=\"[^\"]*hdnFixedUrlId\" value=\"" + fixedUrl + "\"", body);
			Assert.Equal(string.Empty, Authenticate(fixedUrl, "open says me"));
			browser.Cookies.Add(new System.Uri(_program.BaseUrl), new Cookie("fuid_" + fixedUrl, System.Uri.EscapeDataString("forged")));
			Assert.Contains("Please enter the password to view this content", browser.Body("/si7-secret"));

			string held = Authenticate(fixedUrl, "open sesame");
			Assert.NotEqual(string.Empty, held);
			browser.Cookies.Add(new System.Uri(_program.BaseUrl), new Cookie("fuid_" + fixedUrl, held));
			body = browser.Body("/si7-secret");
			Assert.DoesNotContain("Please enter the password", body);
			Assert.Contains("Secret Si7", body);
		}

		/// <summary>Checks the fixed URL's password as the prompt's script does (AjaxService); the value to keep, empty when refused.</summary>
		private string Authenticate(int fixedUrl, string password)
		{
			var request = new HttpRequestMessage(HttpMethod.Post, _program.BaseUrl + "/WebServices/AjaxService.asmx/AuthenticateFixedUrlPassword")
			{
				Content = new StringContent("{\"fixedUrlId\":" + fixedUrl + ",\"password\":\"" + password + "\",\"siteId\":" + _siteId + "}", System.Text.Encoding.UTF8, "application/json"),
			};
			request.Headers.Host = Host;
			string json = new HttpClient().SendAsync(request).Result.Content.ReadAsStringAsync().Result;
			return (string)Newtonsoft.Json.Linq.JObject.Parse(json)["d"];
		}

		/// <summary>The newest e-mail in the pickup folder sent to the address (and holding the text, when given).</summary>
		public static string Mail(string to, string containing = "")
		{
			return new DirectoryInfo(Path.Combine(ProgramFixture.Web, "App_Data/mail")).GetFiles("*.eml").OrderByDescending(f => f.LastWriteTimeUtc)
				.Select(f => File.ReadAllText(f.FullName)).First(text => text.Contains("To: " + to) && text.Contains(containing));
		}
	}
}
