/*
 * Drives the AjaxService script service over HTTP, as a browser script would, against a site that
 * the fixture passed in holds under this class's host name. The constructor makes sure the site
 * and its home page exist. Each test then seeds rows with the fixture's SQL helpers and calls web
 * methods through Call or CallAs, which post JSON with the site's Host header and return the
 * unwrapped answer. The checks read the returned HTML or JSON, rows back from the database, and
 * mail read back by SignInTests.Mail. The e-mail cases land in the mails that EmailService builds,
 * so their subjects, senders and bodies follow its SendEmailToFriend, EmailRegisteredUser and
 * EmailResetPassword.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using VerticalPlatform.Core.Constants;
using VerticalPlatform.Core.Data.Entities;
using Xunit;

namespace ObmeMex.Tests
{
	/// <summary>The script service AjaxService, called as the site's scripts call it (JSON POSTs to /WebServices/AjaxService.asmx/{method}).</summary>
	[Collection("program")]
	public class AjaxServiceTests
	{
		/// <summary>
		/// Sent as the Host header of every call and every Browser request, so the server resolves
		/// the site NewSite registered under this name; changing it here changes the site every
		/// test hits.
		/// </summary>
		private const string Host = "ajax.local";
		private readonly ProgramFixture _program;
		/// <summary>
		/// Filled by NewSite's out argument; every seeded row that has a SiteId uses it, and the
		/// service calls pass it as siteId.
		/// </summary>
		private readonly int _siteId;
		/// <summary>
		/// The site's home page id, read back from the Site row, used as the page a fixed URL
		/// points at in the password-gate test.
		/// </summary>
		private readonly int _home;

		/// <summary>
		/// xUnit builds a new instance for each test, so this runs before every test, whether
		/// NewSite creates the site or not.
		/// </summary>
		public AjaxServiceTests(ProgramFixture program)
		{
			_program = program;
			// Only when NewSite returns true is a home page added and stored as the site's
			// HomepageId. The next step reads HomepageId from the table instead of keeping
			// AddPage's result, so _home is set on the runs where NewSite returns false too.
			if (_program.NewSite(Host, "ajar", out _siteId))
			{
				_program.Sql("UPDATE Site SET HomepageId = @p WHERE Id = @s", "@p", _program.AddPage(_siteId, "Home", "/", "Ajax Home"), "@s", _siteId);
			}

			_home = Convert.ToInt32(_program.Scalar("SELECT HomepageId FROM Site WHERE Id = @s", "@s", _siteId));
		}

		private void SiteParameter(ParameterType type, string value)
		{
			// Always inserts and never updates, so setting the same type twice leaves two rows;
			// values are text, such as "2" for the number of failed sign-ins allowed.
			_program.Sql("INSERT INTO SiteParameter (SiteId, ParameterType, ParameterValue) VALUES (@s, @t, @v)", "@s", _siteId, "@t", (int)type, "@v", value);
		}

		/// <summary>
		/// Shared by all instances; with UseCookies off the handler keeps no cookie jar, so the
		/// only cookie a request carries is the header CallAs adds, and calls never sign each other
		/// in.
		/// </summary>
		private static readonly HttpClient Client = new HttpClient(new HttpClientHandler { UseCookies = false });

		/// <summary>Calls the web method with its arguments (name/value pairs) as JSON; returns the answer's "d".</summary>
		private JToken Call(string method, params object[] arguments)
		{
			// Sends no sign-in cookie, so the service sees an anonymous caller.
			return CallAs(null, method, arguments);
		}

		/// <summary>As Call, for the user signed in by the sign-in cookie's value.</summary>
		private JToken CallAs(string signIn, string method, params object[] arguments)
		{
			// Arguments are read as name/value pairs: ("email", "a@b", "siteId", 5) becomes
			// {"email":"a@b","siteId":5}. A trailing name without a value is skipped by the loop
			// bound, a null value is sent as an empty string, and a name that is not a string
			// makes the cast throw.
			var body = new JObject();
			for (int i = 0; i + 1 < arguments.Length; i += 2)
				body[(string)arguments[i]] = JToken.FromObject(arguments[i + 1] ?? string.Empty);
			// The JSON content type is what makes an ASP.NET script service bind the body to the
			// method's parameters and answer in JSON.
			var request = new HttpRequestMessage(HttpMethod.Post, _program.BaseUrl + "/WebServices/AjaxService.asmx/" + method) { Content = new StringContent(body.ToString(), Encoding.UTF8, "application/json") };
			// The URL goes to the fixture's base address; the Host header alone picks the site.
			request.Headers.Host = Host;
			if (signIn != null)
				request.Headers.Add("Cookie", ".VPAUTH=" + signIn);
			// Blocks on the task; the tests run synchronously.
			HttpResponseMessage response = Client.SendAsync(request).Result;
			string text = response.Content.ReadAsStringAsync().Result;
			// The failure message carries the status and the response body, so a server error's
			// text shows in the test output.
			Assert.True(response.StatusCode == HttpStatusCode.OK, method + ": " + response.StatusCode + ": " + text);
			// Returned as a JToken so callers can cast it to a string or bool or index into an
			// object or array.
			return JObject.Parse(text)["d"];
		}

		[Fact]
		public void SignInRegistrationAndPasswordPopups()
		{
			// Each field row's id, as Sql returns it, is used as the field id in the registration
			// arguments.
			int email = _program.Sql("INSERT INTO Field (FieldType, PredefinedFieldId) VALUES (@t, @p)", "@t", (int)FieldType.TextBox, "@p", (int)PredefinedFieldType.Email);
			int password = _program.Sql("INSERT INTO Field (FieldType, PredefinedFieldId) VALUES (@t, @p)", "@t", (int)FieldType.TextBox, "@p", (int)PredefinedFieldType.Password);
			int firstName = _program.Sql("INSERT INTO Field (FieldType, PredefinedFieldId) VALUES (@t, @p)", "@t", (int)FieldType.TextBox, "@p", (int)PredefinedFieldType.FirstName);
			int page = _program.AddPage(_siteId, "AjarSignIn", "/ajar-signin", "Signed in?");
			_program.AddModule(page, "~/Modules/Header/Login.ascx", "HeaderPane");
			_program.AddPage(_siteId, "UserProfile", "/ajar-profile", "Profile");
			SiteParameter(ParameterType.ContentZonePrivacyPolicy, "/ajar-privacy");

			string popup = (string)Call("GetLoginHtml");
			Assert.Contains("id='txtPassword' type='password'", popup);
			Assert.Contains("href='/ajar-privacy'", popup);

			// The argument is "siteId;fieldId:value;fieldId:value...": with site 5 and fields 10,
			// 11 and 12 it reads "5;10:ann@...;11:Secret-Ajar;12:Ann".
			JToken registered = Call("RegisterPublicUser", "args", _siteId + ";" + email + ":ann@ajar.example;" + password + ":Secret-Ajar;" + firstName + ":Ann");
			Assert.False(string.IsNullOrEmpty((string)registered["CookieValue"]));
			// The welcome mail carries the password in plain text, as EmailRegisteredUser writes
			// it.
			Assert.Contains("Secret-Ajar", SignInTests.Mail("ann@ajar.example"));
			// The lookup ignores case: the upper-case form of the registered address is found.
			Assert.True((bool)Call("IsUserExist", "email", "ANN@ajar.example", "siteId", _siteId));
			Assert.False((bool)Call("IsUserExist", "email", "bob@ajar.example", "siteId", _siteId));
			// Registering the same address again gives no cookie value.
			Assert.Null((string)Call("RegisterPublicUser", "args", _siteId + ";" + email + ":ann@ajar.example;" + password + ":Other-1")["CookieValue"]);

			// A wrong password is refused; the right one gives the sign-in cookie the pages read.
			Assert.Equal("Locked:False;", (string)Call("Authenticate", "email", "ann@ajar.example", "password", "Wrong-1", "siteId", _siteId)["CookieValue"]);
			// The right password's CookieValue is the sign-in cookie, not a "Locked:" answer.
			string cookie = (string)Call("Authenticate", "email", "ann@ajar.example", "password", "Secret-Ajar", "siteId", _siteId)["CookieValue"];
			var browser = new Browser(_program, Host);
			// Before the cookie is added the page has no sign-out link, which shows the link comes
			// from the cookie and not from the earlier calls.
			Assert.DoesNotContain(">Sign Out</a>", browser.Body("/ajar-signin"));
			browser.Cookies.Add(new Cookie(".VPAUTH", cookie, "/", "127.0.0.1"));
			Assert.Contains(">Sign Out</a>", browser.Body("/ajar-signin"));

			// The reset link's key is stored and mailed.
			Assert.Equal("Your password reset details sent to ann@ajar.example.", (string)Call("ResetPassword", "email", "ann@ajar.example", "siteId", _siteId, "siteHomeUrl", "http://" + Host + "/", "passwordResetUrl", "http://" + Host + "/reset"));
			// The reset key is read straight from the login row so the mailed link can be matched
			// against it.
			string key = (string)_program.Scalar("SELECT PasswordResetKey FROM PublicUserLogin WHERE Email = 'ann@ajar.example'");
			// The mailed link is the passed reset URL with the stored key appended as the pwrk
			// query value.
			Assert.Contains("http://" + Host + "/reset?pwrk=" + key, SignInTests.Mail("ann@ajar.example"));
			// An unknown address gets this answer.
			Assert.Equal("No account found with that email.", (string)Call("ResetPassword", "email", "bob@ajar.example", "siteId", _siteId, "siteHomeUrl", "/", "passwordResetUrl", "/reset"));

			// Too many wrong passwords lock the login, with the site's message; then the right one is refused too.
			SiteParameter(ParameterType.AdminFailedLoginAttemptsAllowed, "2");
			// The lock message is the text after "Locked:True;" in the answer.
			SiteParameter(ParameterType.SiteLoginLockedMessage, "Call us.");
			// The answer is "Locked:{bool};{message}". With two attempts allowed, Wrong-2 still
			// answers unlocked and Wrong-3 locks.
			Assert.Equal("Locked:False;", (string)Call("Authenticate", "email", "ann@ajar.example", "password", "Wrong-2", "siteId", _siteId)["CookieValue"]);
			Assert.Equal("Locked:True;Call us.", (string)Call("Authenticate", "email", "ann@ajar.example", "password", "Wrong-3", "siteId", _siteId)["CookieValue"]);
			// Once locked, the right password gets the same locked answer, so no cookie is given.
			Assert.Equal("Locked:True;Call us.", (string)Call("Authenticate", "email", "ann@ajar.example", "password", "Secret-Ajar", "siteId", _siteId)["CookieValue"]);
		}

		[Fact]
		public void ContentPickerFindsTheSitesProductsVendorsAndCategories()
		{
			// The product name holds markup and a catalog number, to show how the picker formats
			// names.
			_program.Sql("INSERT INTO Product (SiteId, Name, CatalogNumber) VALUES (@s, 'Ajarpick <b>Anti</b>-CD3', 'C-1')", "@s", _siteId);
			_program.Sql("INSERT INTO Product (SiteId, Name) VALUES (@s, 'Other thing')", "@s", _siteId);
			_program.Sql("INSERT INTO Vendor (SiteId, Name, InternalName) VALUES (@s, 'Ajarpick Labs', 'Boston')", "@s", _siteId);
			_program.Sql("INSERT INTO Category (SiteId, Name) VALUES (@s, 'Ajarpick Antibodies')", "@s", _siteId);

			// Runs the same search for each content type and keeps only the item names; "ajarpick"
			// in lower case matches the capitalised names.
			Func<ContentType, string[]> find = type => Call("GetContentResult", "siteId", _siteId, "contentTypeId", (int)type, "searchText", "ajarpick")["Items"].Select(i => (string)i["Name"]).ToArray();
			// The product's markup is stripped and its catalog number added in brackets; "Other
			// thing" does not match the search.
			Assert.Equal(new[] { "Ajarpick Anti-CD3 (C-1)" }, find(ContentType.Product));
			// A vendor shows its internal name in brackets.
			Assert.Equal(new[] { "Ajarpick Labs (Boston)" }, find(ContentType.Vendor));
			Assert.Equal(new[] { "Ajarpick Antibodies" }, find(ContentType.ProductCategory));
		}

		[Fact]
		public void CountryChooserAndFixedUrlPasswordGate()
		{
			// Country ids come back from Sql so the popup can be asked with one preselected.
			int canada = _program.Sql("INSERT INTO Country (Name, IsoCode) VALUES ('Ajar Canada', 'XA')");
			_program.Sql("INSERT INTO Country (Name, IsoCode, Enabled) VALUES ('Ajar Hidden', 'XB', 0)");
			string popup = (string)Call("GetChangeCountryPopup", "countryId", canada, "siteId", _siteId);
			Assert.Contains("Your current country is Ajar Canada", popup);
			// The chosen country is the selected option; the disabled one is left out entirely.
			Assert.Matches("<option selected=\"true\" value=\"" + canada + "\">\\s*Ajar Canada\\s*</option>", popup);
			Assert.DoesNotContain("Ajar Hidden", popup);
			Assert.Contains("Register for " + Host, popup);

			// The fixed URL points at the site's home page; its password is stored as a
			// FixedUrlSetting row keyed Password.
			int fixedUrl = _program.Sql("INSERT INTO FixedUrl (SiteId, Url, ContentType, ContentId) VALUES (@s, '/ajar-locked', @t, @p)", "@s", _siteId, "@t", (int)ContentType.Page, "@p", _home);
			_program.Sql("INSERT INTO FixedUrlSetting (FixedUrlId, FixedUrlSettingKey, FixedUrlSettingValue) VALUES (@f, 'Password', 'open-ajar')", "@f", fixedUrl);
			// A wrong password answers with an empty string, not an error.
			Assert.Equal(string.Empty, (string)Call("AuthenticateFixedUrlPassword", "fixedUrlId", fixedUrl, "password", "wrong", "siteId", _siteId));
			string ticket = (string)Call("AuthenticateFixedUrlPassword", "fixedUrlId", fixedUrl, "password", "open-ajar", "siteId", _siteId);
			// The right password yields a non-empty ticket that does not contain the password
			// itself.
			Assert.False(string.IsNullOrEmpty(ticket) || ticket.Contains("open-ajar"), ticket);
			// The right password for another site id is refused as well.
			Assert.Equal(string.Empty, (string)Call("AuthenticateFixedUrlPassword", "fixedUrlId", fixedUrl, "password", "open-ajar", "siteId", _siteId + 1000));
		}

		/// <summary>Registers a user through the service (e-mail and password fields); returns the sign-in cookie's value.</summary>
		private string SignedIn(string email)
		{
			// Adds new field rows on each call, so every registration uses its own email and
			// password fields.
			int emailField = _program.Sql("INSERT INTO Field (FieldType, PredefinedFieldId) VALUES (@t, @p)", "@t", (int)FieldType.TextBox, "@p", (int)PredefinedFieldType.Email);
			int passwordField = _program.Sql("INSERT INTO Field (FieldType, PredefinedFieldId) VALUES (@t, @p)", "@t", (int)FieldType.TextBox, "@p", (int)PredefinedFieldType.Password);
			return (string)Call("RegisterPublicUser", "args", _siteId + ";" + emailField + ":" + email + ";" + passwordField + ":Pass-Ajar")["CookieValue"];
		}

		[Fact]
		public void UnsubscribePopupsRemoveTheSignedInUsersSubscriptionsAndKeepTheReason()
		{
			// Both popups need no sign-in or site.
			Assert.Contains("Are you sure you want to unsubscribe from all email subscriptions?", (string)Call("GetConfirmUnsubscribeHtml"));
			Assert.Contains("value=\"The emails are spam and should be reported\"", (string)Call("GetUnsubscribeReasonHtml"));

			string signIn = SignedIn("sub@ajar.example");
			long user = (long)_program.Scalar("SELECT Id FROM PublicUser WHERE Email = 'sub@ajar.example'");
			// Two checkbox fields stand for subscriptions; each gets a 'True' value for the user.
			int news = _program.Sql("INSERT INTO Field (FieldType, FieldText) VALUES (@t, 'News')", "@t", (int)FieldType.CheckBox), offers = _program.Sql("INSERT INTO Field (FieldType, FieldText) VALUES (@t, 'Offers')", "@t", (int)FieldType.CheckBox);
			foreach (int field in new[] { news, offers })
				_program.Sql("INSERT INTO PublicUserField (PublicUserId, FieldId, FieldValue) VALUES (@u, @f, 'True')", "@u", user, "@f", field);

			// Signed in, the field list "news,x" removes news; the non-numeric "x" is tolerated.
			CallAs(signIn, "DeleteUserSubscriptions", "deleteSubscriptionFields", news + ",x");
			// The same call without the sign-in cookie removes nothing, so only the offers field
			// is left for the user.
			Call("DeleteUserSubscriptions", "deleteSubscriptionFields", offers.ToString());
			// With a single remaining row, group_concat yields just that id, which converts to the
			// offers field's id.
			Assert.Equal(offers, Convert.ToInt32(_program.Scalar("SELECT group_concat(FieldId) FROM PublicUserField WHERE PublicUserId = @u", "@u", user)));

			// The signed-in form stores the feedback with the field ids; the form that names a
			// user id stores it with empty fields.
			CallAs(signIn, "SaveUnsubscriptionReason", "feedback", "Too many", "fieldIds", news.ToString());
			Call("SaveUnsubscriptionReasonForPublicUser", "feedback", "Spam", "publicUserId", user);
			// An id with no user behind it stores nothing, as the count of 'Nobody' rows shows.
			Call("SaveUnsubscriptionReasonForPublicUser", "feedback", "Nobody", "publicUserId", 999999);
			Assert.Equal("Too many:" + news + "|Spam:", (string)_program.Scalar("SELECT group_concat(Feedback || ':' || UserFields, '|') FROM PublicUserEmailOptOut WHERE PublicUserId = @u ORDER BY Id", "@u", user));
			Assert.Equal(0L, _program.Scalar("SELECT COUNT(*) FROM PublicUserEmailOptOut WHERE Feedback = 'Nobody'"));
		}

		[Fact]
		public void EmailToFriendsLandsInThePickupFolder()
		{
			// The article's title becomes the mail's subject and link text.
			int article = _program.Sql("INSERT INTO Article (SiteId, Title) VALUES (@s, 'Ajar Staining Guide')", "@s", _siteId);
			int product = _program.Sql("INSERT INTO Product (SiteId, Name) VALUES (@s, 'Ajar Anti-Friend')", "@s", _siteId);

			// The reader's note goes in as the message argument and the article through articleId;
			// fromEmail does not appear as the sender.
			Call("SendEmailToFriend", "fromEmail", "me@ajar.example", "toEmails", "f1@ajar.example", "message", "Look <here>\nline two", "name", "Meg",
				"articleId", article.ToString(), "commentId", "0", "siteId", _siteId.ToString(), "url", "http://" + Host + "/guide");
			string mail = SignInTests.Mail("f1@ajar.example");
			Assert.Contains("Subject: Meg sent you Ajar Staining Guide", mail);
			// The sender is the configured address under the reader's name, as SendEmailToFriend
			// builds it.
			Assert.Contains("From: \"Meg\" <noreply@localhost>", mail);
			// The note arrives HTML-encoded with its line break turned into a br tag.
			Assert.Contains("Look &lt;here&gt;<br />line two", mail);
			// The invitation paragraph is the name followed by a fixed sentence.
			Assert.Contains("<p>Meg thought you would find this interesting.</p>", mail);
			Assert.Contains("<a href=\"http://" + Host + "/guide\">Ajar Staining Guide</a>", mail);

			// Two recipients in one string: SendEmailToFriend splits on commas and semicolons and
			// trims each address.
			Call("SendProductToFriendViaEmail", "fromEmail", "me@ajar.example", "toEmails", "f2@ajar.example, f3@ajar.example", "message", "Try it", "name", "Meg",
				"productId", product.ToString(), "siteId", _siteId.ToString(), "url", "http://" + Host + "/p");
			Assert.Contains("Subject: Meg sent you Ajar Anti-Friend", SignInTests.Mail("f2@ajar.example, f3@ajar.example"));

			// The general form takes the content type as a number and picks the title by it, here
			// the article's.
			Call("SendContentToFriendViaEmail", "fromEmail", "me@ajar.example", "toEmails", "f4@ajar.example", "message", "Hi", "name", "Meg",
				"contentId", article.ToString(), "contentType", ((int)ContentType.Article).ToString(), "siteId", _siteId.ToString(), "url", "http://" + Host + "/guide");
			Assert.Contains("Subject: Meg sent you Ajar Staining Guide", SignInTests.Mail("f4@ajar.example"));
		}

		[Fact]
		public void ForumPostReportedAsAbuseIsMailedWithItsLinks()
		{
			_program.AddPage(_siteId, "ForumThreadPostDetail", "/ajar-post", "Post");
			int topic = _program.Sql("INSERT INTO ForumTopic (SiteId, Title) VALUES (@s, 'Ajar Topic')", "@s", _siteId);
			int thread = _program.Sql("INSERT INTO ForumThread (TopicId, Title) VALUES (@t, 'Ajar Thread')", "@t", topic);
			int post = _program.Sql("INSERT INTO ForumThreadPost (ForumThreadId, Subject, Post) VALUES (@t, 's', 'Buy cheap ajar pills')", "@t", thread);

			// The post reference is "topicId_threadId_postId".
			Call("ReportAbuseOrSpam", "postRef", topic + "_" + thread + "_" + post);
			// Undoes the mail's quoted-printable encoding: "=" at a line end is a soft break, and
			// "=3D" stands for "=". Without this the long HTML lines and attribute values would
			// not match.
			string mail = SignInTests.Mail("forum-abuse@" + Host + ".com").Replace("=\r\n", "").Replace("=\n", "").Replace("=3D", "=");
			Assert.Contains("Subject: Forum Thread Post Abuse", mail);
			Assert.Contains("<b>Topic Title: </b>Ajar Topic<br><b>Thread Title : </b>Ajar Thread<br><b>Post : </b> <br>Buy cheap ajar pills", mail);
			// The link goes to the ForumThreadPostDetail page with the thread and post ids as
			// fthid and ftpid.
			Assert.Contains("href=\"http://" + Host + "/ajar-post?fthid=" + thread + "&ftpid=" + post + "\"", mail);
		}

		[Fact]
		public void GuidedBrowseAndProgressiveFilterOffersTheOptionsThatStillFindProducts()
		{
			// The category must be a search category with search groups attached for the filter to
			// have options.
			int category = _program.Sql("INSERT INTO Category (SiteId, Name, IsSearchCategory) VALUES (@s, 'Ajar Filters', 1)", "@s", _siteId);
			int hostGroup = _program.Sql("INSERT INTO SearchGroup (Name) VALUES ('Ajar Host')"), appGroup = _program.Sql("INSERT INTO SearchGroup (Name) VALUES ('Ajar Application')");
			int mouse = Option(hostGroup, "Mouse"), rabbit = Option(hostGroup, "Rabbit"), goat = Option(hostGroup, "Goat"), wb = Option(appGroup, "WB"), ihc = Option(appGroup, "IHC");
			int hostCsg = _program.Sql("INSERT INTO CategorySearchGroup (CategoryId, SearchGroupId, SearchSortOrder) VALUES (@c, @g, 1)", "@c", category, "@g", hostGroup);
			// IncludeAllOptions 0 on the application group limits it to the options listed for it
			// in CategorySearchGroupSearchOption.
			int appCsg = _program.Sql("INSERT INTO CategorySearchGroup (CategoryId, SearchGroupId, SearchSortOrder, IncludeAllOptions) VALUES (@c, @g, 2, 0)", "@c", category, "@g", appGroup);
			int acme = _program.Sql("INSERT INTO Vendor (SiteId, Name) VALUES (@s, 'Ajar Acme')", "@s", _siteId), beta = _program.Sql("INSERT INTO Vendor (SiteId, Name) VALUES (@s, 'Ajar Beta')", "@s", _siteId);
			// Products: Acme with Mouse and WB, Acme with Mouse and IHC, Beta with Rabbit and WB.
			Product(category, acme, mouse, wb);
			Product(category, acme, mouse, ihc);
			Product(category, beta, rabbit, wb);

			// Progressive filter: with Mouse chosen, the host group still counts all hosts, the application group only Mouse's, vendors only Mouse's.
			JToken valid = Call("GetValidSearchOptions", "categoryId", category, "searchText", "", "searchAspect", 0, "searchOptions", mouse.ToString(), "vendorIds", "");
			// Lists each returned item as "id:count", ordered by id, so the expected strings
			// follow option creation order.
			Func<string, string> counts = list => string.Join(",", valid[list].OrderBy(i => (int)i["Id"]).Select(i => (int)i["Id"] + ":" + (int)i["Count"]));
			// Mouse counts 2 and Rabbit 1 because the host group ignores its own choice; WB and
			// IHC count 1 each among Mouse's products. Goat, with no product, is not listed.
			Assert.Equal(mouse + ":2," + rabbit + ":1," + wb + ":1," + ihc + ":1", counts("SearchOptions"));
			// Only Acme makes Mouse products, both of them.
			Assert.Equal(acme + ":2", counts("Vendors"));

			// Dependent options: the application options that go with every chosen host, among those the category offers.
			foreach (int[] link in new[] { new[] { wb, mouse }, new[] { wb, rabbit }, new[] { ihc, mouse } })
				_program.Sql("INSERT INTO SearchOptionParent (SearchOptionId, ParentSearchOptionId) VALUES (@o, @p)", "@o", link[0], "@p", link[1]);
			// Only WB is offered for the application group in this category.
			_program.Sql("INSERT INTO CategorySearchGroupSearchOption (CategorySearchGroupId, SearchOptionId) VALUES (@c, @o)", "@c", appCsg, "@o", wb);
			// With Mouse chosen, WB is listed after the "Any" choice.
			Assert.Matches("Any Ajar Application.*oid_" + wb, (string)Call("GetDependentGroupOptions", "categorySearchGroupId", appCsg, "parentOptionIds", mouse.ToString()));
			// IHC has Mouse as parent but is not offered for the category, so it is left out.
			Assert.DoesNotContain("oid_" + ihc, (string)Call("GetDependentGroupOptions", "categorySearchGroupId", appCsg, "parentOptionIds", mouse.ToString()));
			// No option has Goat as parent, so the answer is an empty string.
			Assert.Equal(string.Empty, (string)Call("GetDependentGroupOptions", "categorySearchGroupId", appCsg, "parentOptionIds", goat.ToString()));

			// Fixed guided browses named by the category: the options of their primary, enabled groups that the category searches by.
			int browse = _program.Sql("INSERT INTO FixedGuidedBrowse (CategoryId) VALUES (@c)", "@c", category);
			// The browse's primary group is the host group at the first navigation level, limited
			// by IncludeAllOptions 0 to the options listed next.
			int primary = _program.Sql("INSERT INTO GuidedBrowseSearchGroup (GuidedBrowseId, GuidedBrowseType, SearchGroupId, NavigationLevel, IncludeAllOptions) VALUES (@b, @t, @g, @l, 0)",
				"@b", browse, "@t", (int)GuidedBrowseType.Fixed, "@g", hostGroup, "@l", (int)NavigationLevel.First);
			foreach (int option in new[] { rabbit, goat })
				_program.Sql("INSERT INTO GuidedBrowseSearchGroupSearchOption (GuidedBrowseSearchGroupId, SearchOptionId) VALUES (@g, @o)", "@g", primary, "@o", option);
			// The parameter lists browse ids by comma; the id with no browse behind it adds
			// nothing.
			_program.Sql("INSERT INTO CategoryParameter (CategoryId, ParameterType, ParameterValue) VALUES (@c, @t, @v)", "@c", category, "@t", (int)ParameterType.GuidedBrowsesSelectOption, "@v", browse + ",999999");
			// Goat is returned though no product has it, so these options are not filtered by
			// products.
			Assert.Equal(rabbit + "," + goat, (string)Call("GetFixedGuidedBrowsePrimarySearchOptions", "categoryId", category));
		}

		private int Option(int group, string name)
		{
			// Every option has sort order 1 and its name prefixed "Ajar ".
			return _program.Sql("INSERT INTO SearchOption (SearchGroupId, Name, SortOrder) VALUES (@g, @n, 1)", "@g", group, "@n", "Ajar " + name);
		}

		private void Product(int category, int vendor, params int[] options)
		{
			// Each product is linked to the category, to its vendor as manufacturer and to every
			// given option.
			int product = _program.Sql("INSERT INTO Product (SiteId, Name) VALUES (@s, 'Ajar filtered')", "@s", _siteId);
			_program.Sql("INSERT INTO ProductCategoryLink (ProductId, CategoryId) VALUES (@p, @c)", "@p", product, "@c", category);
			_program.Sql("INSERT INTO ProductVendor (ProductId, VendorId, IsManufacturer) VALUES (@p, @v, 1)", "@p", product, "@v", vendor);
			foreach (int option in options)
				_program.Sql("INSERT INTO ProductSearchOption (ProductId, SearchOptionId) VALUES (@p, @o)", "@p", product, "@o", option);
		}

		[Fact]
		public void HeaderSearchSuggestsTheSitesCategoriesProductsAndArticles()
		{
			_program.AddPage(_siteId, "SearchResults", "/ajar-search", "Search");
			int category = _program.Sql("INSERT INTO Category (SiteId, Name) VALUES (@s, 'Ajarauto Category')", "@s", _siteId);
			_program.Sql("INSERT INTO FixedUrl (SiteId, Url, ContentType, ContentId) VALUES (@s, '/ajarauto-category', @t, @c)", "@s", _siteId, "@t", (int)ContentType.Category, "@c", category);
			for (int i = 1; i <= 3; i++)
			{
				int product = _program.Sql("INSERT INTO Product (SiteId, Name) VALUES (@s, @n)", "@s", _siteId, "@n", "Ajarauto Antibody " + i);
				_program.Sql("INSERT INTO FixedUrl (SiteId, Url, ContentType, ContentId) VALUES (@s, @u, @t, @p)", "@s", _siteId, "@u", "/ajarauto-" + i, "@t", (int)ContentType.Product, "@p", product);
			}

			// size 2 caps the items shown per content type and maxLength 15 caps each name's
			// length.
			string html = (string)Call("GetSearchHeaderAutoCompletedResultsAsync", "siteId", _siteId, "searchText", "ajarauto", "size", 2, "maxLength", 15);
			// Line breaks and tabs are stripped first because the markup spans lines.
			Assert.Contains("<li class=\"autoCompleteListItem\">Categories<ul class=\"autoCompleteSubList\">", html.Replace("\n", "").Replace("\t", "").Replace("\r", ""));
			// Names are cut after 15 characters and get "...": "Ajarauto Category" becomes
			// "Ajarauto Catego...".
			Assert.Contains("<a href=\"/ajarauto-category\">Ajarauto Catego...</a>", html);
			// The three products exceed the size of 2, so a link to the SearchResults page's
			// product tab follows; the ampersand is HTML-encoded.
			Assert.Contains("<a href=\"/ajar-search?search=ajarauto&amp;srptab=Product\"> (see more)</a>", html);
			// Exactly two of the three products are listed.
			Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(html, "href=\"/ajarauto-\\d\">Ajarauto Antibo...</a>").Count);
			Assert.Contains("Articles", html);
			// With no matching article the Articles section says so.
			Assert.Contains("No Results Found", html);
		}

		[Fact]
		public void MyShowSpecialsListAndMailTheChosenSpecials()
		{
			int exhibition = _program.Sql("INSERT INTO Exhibition (SiteId, Name, StartDate, EndDate) VALUES (@s, 'Ajar Expo', '2026-01-01', '2026-01-03')", "@s", _siteId);
			int hall = _program.Sql("INSERT INTO ExhibitionCategory (ExhibitionId, Name) VALUES (@e, 'Hall')", "@e", exhibition);
			int vendor = _program.Sql("INSERT INTO Vendor (SiteId, Name) VALUES (@s, 'Ajar Show Vendor')", "@s", _siteId);
			int exhibitor = _program.Sql("INSERT INTO ExhibitionVendor (VendorId, ExhibitionCategoryId, Booth) VALUES (@v, @h, 'B-AJAR')", "@v", vendor, "@h", hall);
			int first = _program.Sql("INSERT INTO ExhibitionVendorSpecial (ExhibitionVendorId, Title, Description) VALUES (@x, 'Ajar Half price', 'All week')", "@x", exhibitor);
			int second = _program.Sql("INSERT INTO ExhibitionVendorSpecial (ExhibitionVendorId, Title, Description) VALUES (@x, 'Ajar Free mug', 'While stocks last')", "@x", exhibitor);

			// Special ids are joined with a pipe.
			string list = (string)Call("GetMySpecialsHtml", "specialsIdList", first + "|" + second, "exhibitionId", exhibition);
			Assert.Contains("Booth #B-AJAR", list);
			// The list carries a caret-joined value of exhibition id, booth and vendor id.
			Assert.Contains(exhibition + "^B-AJAR^" + vendor + "^", list);
			// Each special has a remove call with its id.
			Assert.Contains("VP.ExhibitionShowSpecials.RemoveSpecial(" + second + ");", list);
			Assert.True(list.IndexOf("Ajar Half price") < list.IndexOf("Ajar Free mug"), list);
			// Dropping an id from the list drops its special from the HTML.
			string removed = (string)Call("GetMySpecialsHtml", "specialsIdList", second.ToString(), "exhibitionId", exhibition);
			Assert.DoesNotContain("Ajar Half price", removed);
			Assert.Contains("You have not selected any show special.", (string)Call("GetMySpecialsHtml", "specialsIdList", "", "exhibitionId", exhibition));

			// The header markup and subject are passed by the caller; the list picks the specials
			// to mail.
			Call("EmailVendorSpecialToFriend", "fromEmail", "me@ajar.example", "toEmails", "pal@ajar.example", "headerDiv", "<h1>My Ajar specials</h1>", "subject", "Ajar specials", "specialsIdList", first.ToString());
			string mail = SignInTests.Mail("pal@ajar.example");
			Assert.Contains("Subject: Ajar specials", mail);
			// The sender's address is only the display name; the address is the configured sender.
			Assert.Contains("From: \"me@ajar.example\" <noreply@localhost>", mail);
			Assert.Contains("Ajar Half price", mail);
		}

		[Fact]
		public void ArticleToolsRateTagAndPrintTheArticle()
		{
			int article = _program.Sql("INSERT INTO Article (SiteId, Title, SubTitle, DatePublished) VALUES (@s, 'Ajar Western Blots', 'Step by step', '2026-03-04')", "@s", _siteId);
			int section = _program.Sql("INSERT INTO ArticleSection (ArticleId, PageNumber, Title) VALUES (@a, 1, 'Ajar Transfer')", "@a", article);
			_program.Sql("INSERT INTO ArticleResource (ArticleSectionId, ResourceType, Content) VALUES (@s, @t, '<p>Ajar use PVDF.</p>')", "@s", section, "@t", (int)ResourceType.Text);
			// A toolbar resource in the section, alongside the text resource.
			_program.Sql("INSERT INTO ArticleResource (ArticleSectionId, ResourceType) VALUES (@s, @t)", "@s", section, "@t", (int)ResourceType.ArticleToolbar);
			int page = _program.AddPage(_siteId, "AjarArticle", "/ajar-article", "Ajar Article Page");
			int category = _program.Sql("INSERT INTO Category (SiteId, Name) VALUES (@s, 'Ajar Compared')", "@s", _siteId);
			int vendor = _program.Sql("INSERT INTO Vendor (SiteId, Name) VALUES (@s, 'Ajar Print Vendor')", "@s", _siteId);
			int compared = _program.Sql("INSERT INTO Product (SiteId, Name, CatalogNumber) VALUES (@s, 'Ajar Compared Kit', 'CK-AJAR')", "@s", _siteId);
			_program.Sql("INSERT INTO ProductCategoryLink (ProductId, CategoryId) VALUES (@p, @c)", "@p", compared, "@c", category);
			_program.Sql("INSERT INTO ProductVendor (ProductId, VendorId, IsManufacturer) VALUES (@p, @v, 1)", "@p", compared, "@v", vendor);
			int compare = _program.Sql("INSERT INTO ArticleSection (ArticleId, PageNumber, Title, SortOrder) VALUES (@a, 1, 'Ajar Compare', 1)", "@a", article);
			// A horizontal matrix resource whose attributes name the compared product and its
			// category.
			int matrix = _program.Sql("INSERT INTO ArticleResource (ArticleSectionId, ResourceType) VALUES (@s, @t)", "@s", compare, "@t", (int)ResourceType.HorizontalMatrix);
			foreach (string[] attribute in new[] { new[] { "ProductIds", compared.ToString() }, new[] { "CategoryId", category.ToString() } })
				_program.Sql("INSERT INTO ArticleResourceAttribute (ArticleResourceId, ArticleResourceAttributeName, ArticleResourceAttributeValue) VALUES (@r, @n, @v)", "@r", matrix, "@n", attribute[0], "@v", attribute[1]);

			// Votes: the article's and a section's averages, rounded.
			Assert.Equal("4", (string)Call("UpdateArticleRating", "rating", "4", "articleId", article.ToString(), "articleSectionId", "0", "ip", "10.0.0.1", "userId", " "));
			// Two article votes, 4 and 5, average 4.5 and answer "5".
			Assert.Equal("5", (string)Call("UpdateArticleRating", "rating", "5", "articleId", article.ToString(), "articleSectionId", "0", "ip", "10.0.0.2", "userId", "7"));
			// A section vote is averaged apart from the article's, so the answer is just "2".
			Assert.Equal("2", (string)Call("UpdateArticleRating", "rating", "2", "articleId", article.ToString(), "articleSectionId", section.ToString(), "ip", "10.0.0.2", "userId", "7"));
			// The user id passed as "7" is stored with the vote; the first vote passed a blank
			// one.
			Assert.Equal(7L, _program.Scalar("SELECT UserId FROM ArticleRating WHERE ArticleId = @a AND Rating = 5", "@a", article));

			// Tags a reader saves on the article, once each.
			string tagId = (string)Call("AddTag", "contentType", ((int)ContentType.Article).ToString(), "contentId", article.ToString(), "tagName", "ajarblot", "userId", "7", "siteId", _siteId);
			// Saving the same tag again answers "01" instead of an id.
			Assert.Equal("01", (string)Call("AddTag", "contentType", ((int)ContentType.Article).ToString(), "contentId", article.ToString(), "tagName", "ajarblot", "userId", "7", "siteId", _siteId));
			Call("AddTag", "contentType", ((int)ContentType.Article).ToString(), "contentId", article.ToString(), "tagName", "ajargel", "userId", "7", "siteId", _siteId);
			// The article's tags come back comma-joined in this order.
			Assert.Equal("ajarblot,ajargel", (string)Call("GetTags", "contentType", ((int)ContentType.Article).ToString(), "contentId", article.ToString()));
			// The tag id returned by the first AddTag is numeric text; the tag is stored as a
			// public user's.
			Assert.Equal(1L, _program.Scalar("SELECT IsPublicUser FROM Tag WHERE Id = @t", "@t", int.Parse(tagId)));

			// The printer-friendly article and its print style sheet.
			JToken print = Call("GetPrinterFriendlyArticleHtml", "articleId", article, "siteId", _siteId, "pageId", page);
			// The answer is an array: the article's HTML first, the print style sheet link second.
			string html = (string)print[0];
			Assert.Contains("<h1>Ajar Western Blots</h1><h2 class=\"subTitle\">Step by step</h2><span class=\"datePublished\">March 4, 2026</span>", html);
			Assert.Contains("<h2 class=\"sectionTitle\">Ajar Transfer</h2>", html);
			Assert.Contains("<p>Ajar use PVDF.</p>", html);
			Assert.Contains("onclick=\"window.print();\"", html);
			// The matrix section renders its compared product into the printed page.
			Assert.Matches("(?s)<h2 class=\"sectionTitle\">Ajar Compare</h2>.*Ajar Compared Kit", html);
			// The style sheet sits under the site's Media folder; the port is optional in the
			// pattern.
			Assert.Matches("<link href=\"http://" + Host + "(:\\d+)?/Media/" + _siteId + "/Styles/g.Print.css\"", (string)print[1]);
		}

		[Fact]
		public void MatrixHelpersExpandVendorAndSearchRowsAndLookUpProducts()
		{
			int category = _program.Sql("INSERT INTO Category (SiteId, Name, IsSearchCategory) VALUES (@s, 'Ajar Matrix', 1)", "@s", _siteId);
			int acme = _program.Sql("INSERT INTO Vendor (SiteId, Name) VALUES (@s, 'Ajar Acme Mx')", "@s", _siteId), zulu = _program.Sql("INSERT INTO Vendor (SiteId, Name) VALUES (@s, 'Ajar Zulu Mx')", "@s", _siteId);
			// Each product's catalog number equals its name, and lead sending is enabled for its
			// vendor.
			Func<string, int, int> product = (name, vendor) =>
			{
				int id = _program.Sql("INSERT INTO Product (SiteId, Name, CatalogNumber) VALUES (@s, @n, @n)", "@s", _siteId, "@n", name);
				_program.Sql("INSERT INTO ProductCategoryLink (ProductId, CategoryId) VALUES (@p, @c)", "@p", id, "@c", category);
				_program.Sql("INSERT INTO ProductVendor (ProductId, VendorId, IsManufacturer, LeadEnabled) VALUES (@p, @v, 1, 1)", "@p", id, "@v", vendor);
				return id;
			};
			int shown = product("Ajarmx Kinase", acme), more = product("Ajarmx Ligase", acme);
			int other = product("Ajarmx Other", zulu);
			int kit = product("Ajarmx Kit", acme), small = product("Ajarmx Kit 50", acme), large = product("Ajarmx Kit 100", acme);
			// The Kit has two sizes as children of this group, each also linked as a related
			// product.
			int group = _program.Sql("INSERT INTO CompressionGroup (CategoryId, GroupTitle) VALUES (@c, 'Ajar sizes')", "@c", category);
			foreach (int child in new[] { small, large })
			{
				_program.Sql("INSERT INTO ProductCompressionGroup (CompressionGroupId, ParentProductId, ChildProductId) VALUES (@g, @p, @c)", "@g", group, "@p", kit, "@c", child);
				_program.Sql("INSERT INTO ProductToProduct (MainProductId, ProductId) VALUES (@p, @c)", "@p", kit, "@c", child);
			}

			int page = _program.AddPage(_siteId, "AjarMatrix", "/ajar-matrix", "Matrix");
			int definition = _program.Sql("INSERT INTO ModuleDefinition (Name, Path) VALUES ('Matrix', '~/Modules/Matrix/Matrix.ascx')");
			// The module instance of the Matrix control gives the calls a module to render with.
			int module = _program.Sql("INSERT INTO ModuleInstance (PageId, ModuleDefinitionId, Pane) VALUES (@p, @d, 'ContentPane')", "@p", page, "@d", definition);

			// A vendor's row expanded: its other products of the search, without those already shown.
			string info = new JObject { ["Index"] = "ajar", ["Size"] = 10, ["Category"] = new JObject { ["Id"] = category } }.ToString();
			// The rendered list holds the row's shown product, which the expansion leaves out.
			string vendorRows = (string)Call("GetVendorCompressedProductsHtml", "moduleInstanceId", module, "matrixType", (int)MatrixType.VerticalMatrix, "rowIndex", 0, "vendorId", acme, "productId", shown,
				"rendered", shown.ToString(), "info", info, "matrixVendorPosition", 1);
			Assert.Contains("Ajarmx Ligase", vendorRows);
			Assert.DoesNotContain("Ajarmx Kinase", vendorRows);
			Assert.DoesNotContain("Ajarmx Other", vendorRows);
			// A vendor whose only product is already shown has nothing more to show.
			string noRows = (string)Call("GetVendorCompressedProductsHtml", "moduleInstanceId", module, "matrixType", (int)MatrixType.VerticalMatrix, "rowIndex", 0, "vendorId", zulu, "productId", other,
				"rendered", other.ToString(), "info", info, "matrixVendorPosition", 1);
			Assert.DoesNotContain("Ajarmx", noRows);

			// A searched row's compression groups count only the child products the search text finds.
			string groups = (string)Call("GetCompressedGroupsHtmlForSearch", "categoryId", category, "parentProductId", kit, "rowIndex", 1, "moduleInstanceId", module,
				"matrixType", (int)MatrixType.VerticalMatrix, "searchOptionIds", "", "searchText", "100");
			// The element id joins category, parent product, group, module, matrix type and the
			// matching child, with underscores.
			Assert.Contains("id=\"" + category + "_" + kit + "_" + group + "_" + module + "_" + (int)MatrixType.VerticalMatrix + "_" + large + "\" class=\"expandGroup\"", groups);
			// Search text "100" matches only "Ajarmx Kit 100", so the group counts one child.
			Assert.Contains(">1 Ajar sizes</a>", groups);

			// True because the product's vendor link has LeadEnabled set.
			Assert.True((bool)Call("IsLeadEnabled", "productId", more.ToString()));
			Assert.Equal("Ajarmx Kit 50", (string)Call("GetProductName", "productId", small.ToString()));
		}
	}
}
