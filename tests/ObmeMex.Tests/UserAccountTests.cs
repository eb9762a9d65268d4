/*
 * Exercises the signed-in account pages, the campaign archive and the unsubscribe page end to end,
 * through the shared ProgramFixture. The constructor creates the test site on first use and adds a
 * login/register page, so each test can sign up a fresh user through SignedIn before it seeds its
 * own pages, modules and rows with raw SQL. Tests then drive pages with Browser, post forms back
 * and check both the HTML and the stored rows. Each test uses its own paths and names (suffixed
 * "Acct") so they don't collide on the shared site.
 */
using System.Net;
using System.Net.Http;
using VerticalPlatform.Core.Data.Entities;
using Xunit;

namespace ObmeMex.Tests
{
	/// <summary>The signed-in user's profile, subscriptions and account tabs; the campaign archive and the unsubscribe page.</summary>
	[Collection("program")]
	public class UserAccountTests
	{
		/// <summary>
		/// Host header that routes every request in this class to the site made in the constructor.
		/// </summary>
		private const string Host = "account.local";
		private readonly ProgramFixture _program;
		private readonly int _siteId;
		/// <summary>
		/// Static because xUnit builds a new instance for every test; the registration form read
		/// once when the site is created is reused by later instances, whose NewSite call skips
		/// setup.
		/// </summary>
		private static int[] _form;

		public UserAccountTests(ProgramFixture program)
		{
			_program = program;
			// Only when NewSite reports true is the login page added and the form read, so the
			// page is added once per site rather than once per test.
			if (_program.NewSite(Host, "acct", out _siteId))
			{
				_program.AddModule(_program.AddPage(_siteId, "LoginRegister", "/acct-login"), "Login/LoginRegister", "ContentPane", null, "Login/LoginRegister", sorted: true);
				_form = SignInTests.RegistrationForm(_program, _siteId);
			}
		}

		/// <summary>
		/// Inserts one module setting row; callers add settings after AddModule so the module id
		/// exists.
		/// </summary>
		private void Setting(int module, string name, string value)
		{
			_program.Sql("INSERT INTO ModuleInstanceSetting (ModuleInstanceId, Name, Value) VALUES (@m, @n, @v)", "@m", module, "@n", name, "@v", value);
		}

		/// <summary>
		/// Registers and signs in a new user through the login page; the first name "Una" is what
		/// the profile test later expects in the first-name box.
		/// </summary>
		private Browser SignedIn(string email)
		{
			return SignInTests.Register(_program, Host, _form, "/acct-login?urfd=1", email, "Secret-Acct", "Una");
		}

		[Fact]
		public void ProfileEditorAndSubscriptionsSaveForTheSignedInUser()
		{
			// Sql returns the new row's id, which later inserts and assertions reuse as keys.
			int profilePage = _program.AddPage(_siteId, "UserProfile", "/acct-profile"), subscriptionPage = _program.AddPage(_siteId, "Subscriptions", "/acct-subs");
			_program.AddModule(profilePage, "User/UserProfile", "ContentPane", null, "User/UserProfile", sorted: true);
			_program.AddModule(subscriptionPage, "User/UserSubscription", "ContentPane", null, "User/UserSubscription", sorted: true);
			int norway = _program.Sql("INSERT INTO Country (Name, IsoCode) VALUES ('Norway Acct', 'NO')");
			// A checkbox-list user field tied to a bulk-email type below, so the subscriptions
			// page lists it with one checkbox per option.
			int news = _program.Sql("INSERT INTO Field (FieldType, FieldText, FieldContentType) VALUES (@t, 'Newsletters Acct', @c)", "@t", (int)FieldType.CheckBoxList, "@c", (int)ContentType.Users);
			_program.Sql("INSERT INTO FieldOption (FieldId, FieldOptionValue) VALUES (@f, 'Weekly Acct')", "@f", news);
			int monthly = _program.Sql("INSERT INTO FieldOption (FieldId, FieldOptionValue) VALUES (@f, 'Monthly Acct')", "@f", news);
			int type = _program.Sql("INSERT INTO BulkEmailType (SiteId, Name) VALUES (@s, 'news')", "@s", _siteId);
			_program.Sql("INSERT INTO BulkEmailTypeField (BulkEmailTypeId, FieldId) VALUES (@t, @f)", "@t", type, "@f", news);
			Browser browser = SignedIn("una@acct.example");
			long user = (long)_program.Scalar("SELECT Id FROM PublicUser WHERE Email = 'una@acct.example'");
			// Gives the profile a country up front, so the country dropdown has a stored value
			// when the form is posted.
			_program.Sql("UPDATE PublicUserProfile SET CountryId = @c WHERE PublicUserId = @u", "@c", norway, "@u", user);

			string page = browser.Body("/acct-profile");
			Assert.Matches("<input type=\"text\" value=\"Una\" name=\"[^\"]*txtFirstName\"", page);
			// A successful save answers with a redirect (302 Found), not a re-rendered page; the
			// row check then proves every posted field was stored.
			HttpResponseMessage response = browser.PostBack("/acct-profile", page, "btnUpdateContactInfo", "txtFirstName=Unni", "txtLastName=Berg", "txtCity=Oslo", "ddlCountry=" + norway);
			Assert.Equal(HttpStatusCode.Found, response.StatusCode);
			Assert.Equal(1L, _program.Scalar("SELECT COUNT(*) FROM PublicUserProfile WHERE PublicUserId = @u AND FirstName = 'Unni' AND LastName = 'Berg' AND City = 'Oslo' AND CountryId = @c", "@u", user, "@c", norway));
			Assert.Contains("value=\"Unni\"", browser.Body("/acct-profile"));

			page = browser.Body("/acct-subs");
			Assert.Contains("<label class='fieldName'>Newsletters Acct</label>", page);
			// Checkbox ids follow sub_{fieldId}_{optionId}; with field 5 and option 7 the id ends
			// in sub_5_7 and the value is 7.
			Assert.Matches("<input id=\"[^\"]*sub_" + news + "_" + monthly + "\" type=\"checkbox\" name=\"[^\"]*\" value=\"" + monthly + "\"", page);
			response = browser.PostBack("/acct-subs", page, "btnSave", "sub_" + news + "_" + monthly + "=on");
			Assert.Equal(HttpStatusCode.Found, response.StatusCode);
			// group_concat joins the saved option ids with commas; with exactly the Monthly option
			// stored it parses to that id, and with no rows it is null, which maps to 0 and fails.
			Assert.Equal(monthly, _program.Scalar("SELECT group_concat(o.FieldOptionId) FROM PublicUserFieldOption o JOIN PublicUserField f ON f.Id = o.PublicUserFieldId WHERE f.PublicUserId = @u AND f.FieldId = @f", "@u", user, "@f", news) is string ids ? long.Parse(ids) : 0L);
			Assert.Matches("<input id=\"[^\"]*sub_" + news + "_" + monthly + "\" type=\"checkbox\" name=\"[^\"]*\" checked=\"checked\" value=\"" + monthly + "\"", browser.Body("/acct-subs"));
			// Another visitor naming the user in the query string gets no form of theirs.
			Assert.DoesNotContain("Newsletters Acct", new Browser(_program, Host).Body("/acct-subs?userid=" + user));

			// The e-mail alone changes when both password boxes stay empty.
			page = browser.Body("/acct-profile");
			// The post fills only the new e-mail, with no password values.
			browser.PostBack("/acct-profile", page, "btnChangeLogin", "txtEmail=una.berg@acct.example");
			Assert.Equal(1L, _program.Scalar("SELECT COUNT(*) FROM PublicUser WHERE Id = @u AND Email = 'una.berg@acct.example'", "@u", user));
		}

		[Fact]
		public void ChoosingASubscriptionOptsAnOptedOutUserBackInWithItsPrerequisiteAndTheMailingLists()
		{
			int page = _program.AddPage(_siteId, "Lists", "/acct-lists");
			_program.AddModule(page, "User/UserSubscription", "ContentPane", null, "User/UserSubscription", sorted: true);
			int news = _program.Sql("INSERT INTO Field (FieldType, FieldText, FieldContentType) VALUES (@t, 'Alerts Acct', @c)", "@t", (int)FieldType.CheckBoxList, "@c", (int)ContentType.Users);
			int alert = _program.Sql("INSERT INTO FieldOption (FieldId, FieldOptionValue) VALUES (@f, 'Daily Acct')", "@f", news);
			int optIn = _program.Sql("INSERT INTO Field (FieldType, FieldText, FieldContentType) VALUES (@t, 'Opt-in Acct', @c)", "@t", (int)FieldType.CheckBoxList, "@c", (int)ContentType.Users);
			int yes = _program.Sql("INSERT INTO FieldOption (FieldId, FieldOptionValue) VALUES (@f, 'Yes Acct')", "@f", optIn);
			// Makes the Opt-in field's Yes option a prerequisite of the Alerts field.
			_program.Sql("INSERT INTO FieldToField (DestinationFieldId, PrerequisiteFieldId, PrerequisiteFieldOptionId) VALUES (@d, @p, @o)", "@d", news, "@p", optIn, "@o", yes);
			int type = _program.Sql("INSERT INTO BulkEmailType (SiteId, Name) VALUES (@s, 'alerts')", "@s", _siteId);
			_program.Sql("INSERT INTO BulkEmailTypeField (BulkEmailTypeId, FieldId) VALUES (@t, @f)", "@t", type, "@f", news);
			// A site mailing list that the assertion on MailingListSubscriber below expects the
			// user to join.
			_program.Sql("INSERT INTO BulkEmailList (SiteId, Provider, ProviderListId) VALUES (@s, 'mailer', 'list-acct')", "@s", _siteId);
			Browser browser = SignedIn("otto@acct.example");
			long user = (long)_program.Scalar("SELECT Id FROM PublicUser WHERE Email = 'otto@acct.example'");
			// Marks the user as opted out before saving, so the test can show that choosing an
			// option clears the flag.
			_program.Sql("UPDATE PublicUser SET EmailOptOut = 1 WHERE Id = @u", "@u", user);

			string body = browser.Body("/acct-lists");
			// Only the Alerts option is ticked; the prerequisite Yes option and the list
			// membership must follow from the save itself.
			Assert.Equal(HttpStatusCode.Found, browser.PostBack("/acct-lists", body, "btnSave", "sub_" + news + "_" + alert + "=on").StatusCode);
			Assert.Equal(0L, _program.Scalar("SELECT EmailOptOut FROM PublicUser WHERE Id = @u", "@u", user));
			Assert.Equal(1L, _program.Scalar("SELECT COUNT(*) FROM PublicUserFieldOption o JOIN PublicUserField f ON f.Id = o.PublicUserFieldId WHERE f.PublicUserId = @u AND f.FieldId = @f AND o.FieldOptionId = @o",
				"@u", user, "@f", optIn, "@o", yes));
			Assert.Equal(1L, _program.Scalar("SELECT COUNT(*) FROM MailingListSubscriber WHERE Provider = 'mailer' AND ListId = 'list-acct' AND Email = 'otto@acct.example' AND Subscribed = 1"));
		}

		[Fact]
		public void MaintenanceAndDeleteSubscriptionTabsStartTheirScriptsInTheTabContainer()
		{
			int page = _program.AddPage(_siteId, "Account", "/acct-account");
			// The tab container's module id becomes the parent of both modules below and is
			// expected in their script calls.
			int tabs = _program.AddModule(page, "~/Containers/TabContainer/TabContainer.ascx", "ContentPane", null, "Containers/TabContainer/TabContainer", sorted: true);
			int maintenance = _program.AddModule(page, "User/UserMaintenance", "ContentPane", tabs, "User/UserMaintenance", sorted: true);
			int delete = _program.AddModule(page, "User/DeleteSubscription", "ContentPane", tabs, "User/DeleteSubscription", sorted: true);
			Setting(delete, "DisplayDeleteOptin", "True");
			// The hidden hdnDeleteOptIn field is expected to echo this setting value unchanged.
			Setting(delete, "OptinPrerequisiteFieldId", "77");

			// Fetched by an anonymous browser; the assertions only check the rendered scripts and
			// markup.
			string body = new Browser(_program, Host).Body("/acct-account");
			// The UserMaintenance script gets the module id, a container div id ending in
			// divUserMaintenance, and the parent tab container's id.
			Assert.Matches("new VP.UserMaintenance\\('" + maintenance + "', '[^']*divUserMaintenance', '" + tabs + "'\\)", body);
			Assert.Contains("new VP.DeleteSubscription('" + tabs + "');", body);
			// With DisplayDeleteOptin on, the opt-in wording is shown and the newsletter wording
			// is not.
			Assert.Contains("Delete my opt-in subscriptions", body);
			Assert.DoesNotContain("Delete my newsletter subscriptions", body);
			Assert.Matches("<input type=\"hidden\" id=\"[^\"]*\" name=\"[^\"]*hdnDeleteOptIn\" value=\"77\"", body);

			// Placed straight in a pane, outside a tab container, both start with tab container 0.
			int plain = _program.AddPage(_siteId, "Account plain", "/acct-account-plain");
			// Reassigned so the regex below matches the new module's id, not the tabbed one.
			maintenance = _program.AddModule(plain, "User/UserMaintenance", "ContentPane", null, "User/UserMaintenance", sorted: true);
			_program.AddModule(plain, "User/DeleteSubscription", "ContentPane", null, "User/DeleteSubscription", sorted: true);
			body = new Browser(_program, Host).Body("/acct-account-plain");
			Assert.Matches("new VP.UserMaintenance\\('" + maintenance + "', '[^']*divUserMaintenance', '0'\\)", body);
			Assert.Contains("new VP.DeleteSubscription('0');", body);
		}

		[Fact]
		public void CampaignArchiveListsTheSentCampaignsByItsPagingAndSortingKeys()
		{
			int page = _program.AddPage(_siteId, "Archive", "/acct-archive");
			int module = _program.AddModule(page, "BulkEmail/CampaignArchivesList", "ContentPane", null, "BulkEmail/CampaignArchivesList", sorted: true);
			int type = _program.Sql("INSERT INTO BulkEmailType (SiteId, Name) VALUES (@s, 'archive')", "@s", _siteId);
			int campaignType = _program.Sql("INSERT INTO CampaignType (BulkEmailTypeId, Name, EmailProvider) VALUES (@t, 'Weekly', 3)", "@t", type);
			Setting(module, "CampaignArchiveBulkEmailTypeIds", type.ToString());
			// A page size of two splits the three deployed campaigns across pages.
			Setting(module, "CampaignArchivePageSize", "2");
			Setting(module, "CampaignArchiveEnableSorting", "True");
			int[] ids = new int[4];
			string[] names = { "Beta Acct", "Alpha Acct", "Delta Acct", "Gamma Acct" };
			for (int i = 0; i < names.Length; i++)
				ids[i] = _program.Sql("INSERT INTO Campaign (SiteId, Name, CampaignTypeId, CampaignDeployedDate) VALUES (@s, @n, @t, @d)", "@s", _siteId, "@n", names[i], "@t", campaignType, "@d", i == 3 ? null : "2026-0" + (i + 1) + "-15 10:00:00");

			string body = new Browser(_program, Host).Body("/acct-archive");
			// (?s) lets .* cross lines; the match demands Delta, linked with its id and the type's
			// EmailProvider 3, before Alpha, so the default order is newest deployment first.
			Assert.Matches("(?s)href=\"/Handlers/CampaignHandler.ashx\\?cmpid=" + ids[2] + "&amp;ep=3&amp;et=1\">Delta Acct</a><div>\\s*Sunday, March 15, 2026\\s*</div>.*>Alpha Acct</a>", body);
			// The Campaign column header links back with sort keys suffixed by the module id and
			// an anchor to the module.
			Assert.Matches("href=\"[^\"]*/acct-archive\\?calsb_" + module + "=1&amp;calso_" + module + "=1#cal_" + module + "\">Campaign</a>", body);
			// The pager's link to the second page carries the page index keyed by module id.
			Assert.Contains("href=\"/acct-archive?pi_" + module + "=2\"", body);
			// Beta, the oldest deployed, falls to page two; Gamma, never deployed, is absent as
			// well.
			Assert.DoesNotContain("Beta Acct", body);
			Assert.DoesNotContain("Gamma Acct", body);

			// With the header's sort keys and page two, Delta is shown while Alpha and Beta are
			// not, so they fill the first page in this order.
			body = new Browser(_program, Host).Body("/acct-archive?calsb_" + module + "=1&calso_" + module + "=1&pi_" + module + "=2");
			Assert.Contains(">Delta Acct</a>", body);
			Assert.DoesNotContain("Alpha Acct", body);
			Assert.DoesNotContain("Beta Acct", body);
		}

		[Fact]
		public void UnsubscribePageAsksTheEmailsUserForTheReasonItStoresOnce()
		{
			int page = _program.AddPage(_siteId, "Unsubscribe", "/acct-unsubscribe");
			_program.AddModule(page, "BulkEmail/UnsubscriptionReason", "ContentPane", null, "BulkEmail/UnsubscriptionReason", sorted: true);
			// The user is inserted directly, with no sign-in, since the page finds the user by the
			// e-mail in the query string.
			int user = _program.Sql("INSERT INTO PublicUser (SiteId, Email) VALUES (@s, 'olaf@acct.example')", "@s", _siteId);

			// The @ is percent-encoded as %40 in the query string.
			string body = new Browser(_program, Host).Body("/acct-unsubscribe?email=olaf%40acct.example");
			Assert.Contains("Unsubscribe Successful", body);
			Assert.Contains("let us know why you unsubscribed", body);
			// The id is read from the hidden field the reason form's script uses; Groups[1] is
			// empty when there is no match, which fails the next assertion.
			string id = System.Text.RegularExpressions.Regex.Match(body, "<input type=\"hidden\" id=\"hdnPublicUserId\" value=\"(\\d+)\"").Groups[1].Value;
			Assert.Equal(user.ToString(), id);
			// The reason form's script posts the reason for the user it names.
			var request = new HttpRequestMessage(HttpMethod.Post, _program.BaseUrl + "/WebServices/AjaxService.asmx/SaveUnsubscriptionReasonForPublicUser")
			{
				Content = new StringContent("{\"feedback\":\"Too many Acct\",\"publicUserId\":" + id + "}", System.Text.Encoding.UTF8, "application/json"),
			};
			// Without this Host header the service call would not route to this site.
			request.Headers.Host = Host;
			// The raw HttpClient bypasses Browser, so no sign-in cookie is sent; the call succeeds
			// on the posted publicUserId alone.
			Assert.Equal(HttpStatusCode.OK, new HttpClient().SendAsync(request).Result.StatusCode);
			Assert.Equal(1L, _program.Scalar("SELECT COUNT(*) FROM PublicUserEmailOptOut WHERE PublicUserId = @u AND Feedback = 'Too many Acct'", "@u", user));
			// Once a reason is stored, a new visit with the same e-mail no longer asks for one.
			Assert.DoesNotContain("let us know why you unsubscribed", new Browser(_program, Host).Body("/acct-unsubscribe?email=olaf%40acct.example"));
		}
	}
}
