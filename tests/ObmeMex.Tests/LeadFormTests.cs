/*
 * End-to-end checks of the stored lead forms on the site "leads.local", whose form and thank-you
 * pages are created once, when NewSite reports a new site. Each test inserts its own vendors,
 * products, actions and fields, plus a JSON form definition in the Type/Children shape that
 * Form.Deserialize reads. A Browser then fetches the form and presses its button through PostBack,
 * which finds inputs by the control id after the last '$' in their names. Results are checked in
 * three places: the redirect to the thank-you page, the rows counted by Scalar, and the thank-you
 * page's HTML.
 */
using System.Net;
using System.Net.Http;
using VerticalPlatform.Core.Constants;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Messaging.Models;
using Xunit;

namespace ObmeMex.Tests
{
	/// <summary>The stored lead form of an action, its validation, the stored lead and the thank-you page.</summary>
	[Collection("program")]
	public class LeadFormTests
	{
		private const string Host = "leads.local";
		private readonly ProgramFixture _program;
		private readonly int _siteId;

		public LeadFormTests(ProgramFixture program)
		{
			_program = program;
			if (_program.NewSite(Host, "elf", out _siteId))
			{
				// The form page, /elf-form, and the thank-you page, /elf-thanks, which a
				// successful post redirects to.
				_program.AddModule(_program.AddPage(_siteId, "LeadForm", "/elf-form"), "LeadForm/LeadForm");
				_program.AddModule(_program.AddPage(_siteId, "LeadFormThankYou", "/elf-thanks"), "LeadForm/LeadFormThankYou");
			}
		}

		/// <summary>
		/// Adds a stored field and returns its id. A field with a predefined id gets no content
		/// type, and any other field is a Leads field: Field(TextArea, null, "Comments") stores
		/// PredefinedFieldId null and FieldContentType Leads.
		/// </summary>
		private int Field(FieldType type, int? predefined, string text)
		{
			return _program.Sql("INSERT INTO Field (FieldType, FieldText, PredefinedFieldId, FieldContentType) VALUES (@t, @x, @p, @c)",
				"@t", (int)type, "@x", text, "@p", predefined, "@c", predefined == null ? (int?)ContentType.Leads : null);
		}

		[Fact]
		public void VendorLeadFormValidatesStoresTheLeadAndThanksWithTheVendor()
		{
			int vendor = _program.Sql("INSERT INTO Vendor (SiteId, Name) VALUES (@s, 'Acme Elf')", "@s", _siteId);
			_program.Sql("INSERT INTO VendorParameter (VendorId, ParameterType, ParameterValue) VALUES (@v, @t, '8')", "@v", vendor, "@t", (int)ParameterType.VendorProfileDisplaySettings);
			// With the vendor's real-time leads parameter set, a stored lead is expected to queue
			// one RealTimeLeadApiMessage of type ClientApi.
			_program.Sql("INSERT INTO VendorParameter (VendorId, ParameterType, ParameterValue) VALUES (@v, @t, '1')", "@v", vendor, "@t", (int)ParameterType.RealTimeLeads);
			int action = _program.Sql("INSERT INTO Action (SiteId, ActionType, Name) VALUES (@s, @t, 'PrimaryLeadForm')", "@s", _siteId, "@t", (int)ActionType.LeadForm);
			int email = Field(FieldType.TextBox, (int)PredefinedFieldType.Email, "Email"), comments = Field(FieldType.TextArea, null, "Comments"), submit = Field(FieldType.Button, 17, "Send");
			// One page titled "Ask Acme" holding one panel: a label and a required email box, a
			// label and a required comments box with its own error message, and the button. The
			// labels carry no Id, and the label before the email box is expected to render as that
			// box's label with a required star.
			string definition = "{\"Children\":[{\"Type\":\"Page\",\"Title\":\"Ask Acme\",\"Children\":[{\"Type\":\"Panel\",\"Children\":["
				+ "{\"Type\":\"Field\",\"FieldType\":" + (int)FieldType.Label + ",\"FieldText\":\"Your email\"},{\"Type\":\"Field\",\"Id\":" + email + ",\"FieldType\":" + (int)FieldType.TextBox + ",\"IsRequired\":true},"
				+ "{\"Type\":\"Field\",\"FieldType\":" + (int)FieldType.Label + ",\"FieldText\":\"Comments\"},{\"Type\":\"Field\",\"Id\":" + comments + ",\"FieldType\":" + (int)FieldType.TextArea + ",\"IsRequired\":true,\"RequiredErrorMessage\":\"Say something\"},"
				+ "{\"Type\":\"Field\",\"Id\":" + submit + ",\"FieldType\":" + (int)FieldType.Button + "}]}]}]}";
			// ThankMsg is the HTML the thank-you page is expected to show.
			int form = _program.Sql("INSERT INTO LeadForm (SiteId, Title, Definition, ThankMsg) VALUES (@s, 'Ask', @d, '<p>Thanks from Elf</p>')", "@s", _siteId, "@d", definition);
			// The form is found through this link: the action together with the vendor as content.
			_program.Sql("INSERT INTO LeadFormContent (ActionId, ContentType, ContentId, LeadFormId) VALUES (@a, @t, @v, @f)", "@a", action, "@t", (int)ContentType.Vendor, "@v", vendor, "@f", form);

			// ltid names the action, ctid the content type and cids the vendor. The same URL is
			// used for both the GET and the post-backs.
			string url = "/elf-form?ltid=" + action + "&ctid=" + (int)ContentType.Vendor + "&cids=" + vendor;
			var browser = new Browser(_program, Host);
			string page = browser.Body(url);
			Assert.Contains("<h1>Ask Acme</h1>", page);
			// Each field control's id is "ctl_" followed by the stored field id, which is why the
			// post-backs below pass values as "ctl_<id>=...".
			Assert.Matches("<label for=\"[^\"]*ctl_" + email + "\"[^>]*>Your email <strong>\\*</strong></label>", page);
			Assert.Matches("<textarea [^>]*name=\"[^\"]*ctl_" + comments + "\"", page);
			// The custom required message is expected quoted inside the page's script.
			Assert.Contains("'Say something'", page);
			// The button's control id. PostBack resolves it to the button's full form name and
			// posts it as pressed.
			string button = "btn_p_0_0_p_0_" + submit;

			// Only the email is filled, so the required comments box fails. The answer is still a
			// 200 page, which Read asserts, and it carries the validation script. No lead is
			// stored.
			string refused = Browser.Read(browser.PostBack(url, page, button, "ctl_" + email + "=eve@elf.example"));
			Assert.Contains("VP.Forms.BaseForm.ShowPageError('Validation Failed.');", refused);
			Assert.Equal(0L, _program.Scalar("SELECT COUNT(*) FROM Lead WHERE VendorId = @v", "@v", vendor));

			// With both values filled, the post stores the lead and answers with a redirect (302
			// Found) instead of a page.
			HttpResponseMessage response = browser.PostBack(url, page, button, "ctl_" + email + "=eve@elf.example", "ctl_" + comments + "=Price please");
			Assert.Equal(HttpStatusCode.Found, response.StatusCode);
			// The lead must be for this site, vendor, content type and action, belong to the user
			// with the posted email, and hold the comments value. The cast to long fails the test
			// if no such row exists.
			long lead = (long)_program.Scalar("SELECT l.Id FROM Lead l JOIN PublicUser u ON u.Id = l.UserId JOIN LeadField f ON f.LeadId = l.Id " +
				"WHERE l.SiteId = @s AND l.VendorId = @v AND l.ContentType = @t AND l.LeadTypeId = @a AND u.Email = 'eve@elf.example' AND f.FieldId = @c AND f.FieldValue = 'Price please'",
				"@s", _siteId, "@v", vendor, "@t", (int)ContentType.Vendor, "@a", action, "@f", form, "@c", comments);
			Assert.Equal(1L, _program.Scalar("SELECT COUNT(*) FROM RealTimeLeadApiMessage WHERE LeadId = @l AND VendorId = @v AND SiteId = @s AND VendorApiType = @a", "@l", lead, "@v", vendor, "@s", _siteId, "@a", (int)VendorApiType.ClientApi));
			// Location is a relative URL on this site, so it is passed to Body as is.
			string thanks = response.Headers.Location.OriginalString;
			Assert.StartsWith("/elf-thanks?", thanks);
			// The query is cut at '?' and split on '?' and '&', so each expected parameter must be
			// an exact element: "/elf-thanks?lids=7&s=1" gives "", "lids=7" and "s=1".
			foreach (string parameter in new[] { "lids=" + lead, "s=1", "fid=" + form, "ctid=5", "ltid=" + action })
				Assert.Contains(parameter, thanks.Substring(thanks.IndexOf('?')).Split('?', '&'));
			// The thank-you page shows the form's ThankMsg and the vendor's name.
			string body = browser.Body(thanks);
			Assert.Contains("<p>Thanks from Elf</p>", body);
			Assert.Contains(">Acme Elf<", body);
		}

		[Fact]
		public void LeadFormRequiringRegistrationUsesTheSitesFormAndSignsTheNewUserInWithAMailedPassword()
		{
			// A page of its own whose LeadForm module requires registration before a lead can be
			// submitted.
			int page = _program.AddPage(_siteId, "ElfJoin", "/elf-join");
			// The module definition and instance are inserted directly, so the registration
			// setting can be attached to the instance.
			int definition = _program.Sql("INSERT INTO ModuleDefinition (Name, Path) VALUES ('LeadForm', '~/Modules/LeadForm/LeadForm.ascx')");
			int module = _program.Sql("INSERT INTO ModuleInstance (PageId, ModuleDefinitionId, Pane) VALUES (@p, @d, 'ContentPane')", "@p", page, "@d", definition);
			_program.Sql("INSERT INTO ModuleInstanceSetting (ModuleInstanceId, Name, Value) VALUES (@m, 'LeadFormRegisterRequiredToLeadSubmit', 'True')", "@m", module);
			int vendor = _program.Sql("INSERT INTO Vendor (SiteId, Name) VALUES (@s, 'Join Elf')", "@s", _siteId);
			_program.Sql("INSERT INTO VendorParameter (VendorId, ParameterType, ParameterValue) VALUES (@v, @t, '8')", "@v", vendor, "@t", (int)ParameterType.VendorProfileDisplaySettings);
			int action = _program.Sql("INSERT INTO Action (SiteId, ActionType, Name) VALUES (@s, @t, 'ElfJoin')", "@s", _siteId, "@t", (int)ActionType.LeadForm);
			int email = Field(FieldType.TextBox, (int)PredefinedFieldType.Email, "Email"), submit = Field(FieldType.Button, 17, "Join");
			int form = _program.Sql("INSERT INTO LeadForm (SiteId, Title, Definition, ThankMsg) VALUES (@s, 'Join', @d, 'Welcome Elf')", "@s", _siteId,
				"@d", "{\"Children\":[{\"Type\":\"Page\",\"Title\":\"Join us\",\"Children\":[{\"Type\":\"Panel\",\"Children\":[{\"Type\":\"Field\",\"Id\":" + email
				+ ",\"FieldType\":" + (int)FieldType.TextBox + ",\"IsRequired\":true},{\"Type\":\"Field\",\"Id\":" + submit + ",\"FieldType\":" + (int)FieldType.Button + "}]}]}]}");
			// The form is linked to the site as content, while the URL asks about a vendor; the
			// form is expected to be the site's.
			_program.Sql("INSERT INTO LeadFormContent (ActionId, ContentType, ContentId, LeadFormId) VALUES (@a, @t, @s, @f)", "@a", action, "@t", (int)ContentType.Site, "@s", _siteId, "@f", form);

			string url = "/elf-join?ltid=" + action + "&ctid=" + (int)ContentType.Vendor + "&cids=" + vendor;
			var browser = new Browser(_program, Host);
			string body = browser.Body(url);
			Assert.Contains("<h1>Join us</h1>", body);
			// Only the required email is posted; the redirect shows the lead was accepted for a
			// visitor who was not signed in.
			HttpResponseMessage response = browser.PostBack(url, body, "btn_p_0_0_p_0_" + submit, "ctl_" + email + "=rey@elf.example");
			Assert.Equal(HttpStatusCode.Found, response.StatusCode);

			// The password is the word after "Password: " in the mail text SignInTests.Mail
			// returns for that address; an empty match means no such mail text.
			string password = System.Text.RegularExpressions.Regex.Match(SignInTests.Mail("rey@elf.example", "Password: "), "Password: (\\w+)").Groups[1].Value;
			Assert.NotEqual(string.Empty, password);
			// Exactly one login for that email on this site must belong to a user with a lead for
			// the vendor. Its stored password must not contain the mailed one.
			Assert.Equal(1L, _program.Scalar("SELECT COUNT(*) FROM PublicUserLogin l JOIN Lead d ON d.UserId = l.PublicUserId WHERE l.Email = 'rey@elf.example' AND l.SiteId = @s AND d.VendorId = @v AND l.Password NOT LIKE '%' || @p || '%'",
				"@s", _siteId, "@v", vendor, "@p", password));
			// The Browser keeps cookies from the post's answer, so a .VPAUTH cookie here shows the
			// post signed the new user in.
			Assert.NotNull(browser.Cookies.GetCookies(new System.Uri(_program.BaseUrl))[".VPAUTH"]);
			Assert.Contains("Welcome Elf", browser.Body(response.Headers.Location.OriginalString));
		}

		[Fact]
		public void ProductLeadsGoToEachLeadEnabledVendorAndTheThankYouPageListsTheProducts()
		{
			int category = _program.Sql("INSERT INTO Category (SiteId, Name) VALUES (@s, 'Elf Pipettes')", "@s", _siteId);
			int product = _program.Sql("INSERT INTO Product (SiteId, Name) VALUES (@s, 'Elf Pipette')", "@s", _siteId);
			_program.Sql("INSERT INTO ProductCategoryLink (ProductId, CategoryId) VALUES (@p, @c)", "@p", product, "@c", category);
			int maker = _program.Sql("INSERT INTO Vendor (SiteId, Name) VALUES (@s, 'Elf Maker Co')", "@s", _siteId);
			int seller = _program.Sql("INSERT INTO Vendor (SiteId, Name) VALUES (@s, 'Elf Seller Co')", "@s", _siteId);
			_program.Sql("INSERT INTO ProductVendor (ProductId, VendorId, IsManufacturer, LeadEnabled) VALUES (@p, @v, 1, 1)", "@p", product, "@v", maker);
			_program.Sql("INSERT INTO ProductVendor (ProductId, VendorId, LeadEnabled) VALUES (@p, @v, 0)", "@p", product, "@v", seller);
			int action = _program.Sql("INSERT INTO Action (SiteId, ActionType, Name) VALUES (@s, @t, 'ElfProduct')", "@s", _siteId, "@t", (int)ActionType.LeadForm);
			int email = Field(FieldType.TextBox, (int)PredefinedFieldType.Email, "Email"), submit = Field(FieldType.Button, 17, "Ask");
			int form = _program.Sql("INSERT INTO LeadForm (SiteId, Title, Definition, ThankMsg) VALUES (@s, 'Ask', @d, 'Thanks Elf product')", "@s", _siteId,
				"@d", "{\"Children\":[{\"Type\":\"Page\",\"Title\":\"Ask about it\",\"Children\":[{\"Type\":\"Panel\",\"Children\":[{\"Type\":\"Field\",\"Id\":" + email
				+ ",\"FieldType\":" + (int)FieldType.TextBox + ",\"IsRequired\":true},{\"Type\":\"Field\",\"Id\":" + submit + ",\"FieldType\":" + (int)FieldType.Button + "}]}]}]}");
			_program.Sql("INSERT INTO LeadFormContent (ActionId, ContentType, ContentId, LeadFormId) VALUES (@a, @t, @p, @f)", "@a", action, "@t", (int)ContentType.Product, "@p", product, "@f", form);

			// The URL gives the product in cids and its category, without ctid.
			string url = "/elf-form?ltid=" + action + "&cids=" + product + "&catid=" + category;
			var browser = new Browser(_program, Host);
			string body = browser.Body(url);
			Assert.Contains("<h1>Ask about it</h1>", body);
			HttpResponseMessage response = browser.PostBack(url, body, "btn_p_0_0_p_0_" + submit, "ctl_" + email + "=pia@elf.example");
			Assert.Equal(HttpStatusCode.Found, response.StatusCode);
			// group_concat joins the VendorId of every lead on this product and form. It must be
			// exactly the maker's id: a seller lead would make it "maker,seller", and no leads
			// would give null, which the ?. turns into null.
			Assert.Equal(maker.ToString(), _program.Scalar("SELECT group_concat(VendorId) FROM Lead WHERE ContentType = @t AND ContentId = @p AND LeadFormId = @f", "@t", (int)ContentType.Product, "@p", product, "@f", form)?.ToString());
			// The thank-you page shows the message and lists the product the lead was for.
			body = browser.Body(response.Headers.Location.OriginalString);
			Assert.Contains("Thanks Elf product", body);
			Assert.Contains("Elf Pipette", body);
		}

		[Fact]
		public void QuestionnaireAskingForThePopupGetsTheLeadFormScripts()
		{
			int page = _program.AddPage(_siteId, "ElfProduct", "/elf-product");
			int definition = _program.Sql("INSERT INTO ModuleDefinition (Name, Path) VALUES ('Questionnaire', '~/Modules/ProductDetail/Questionnaire.ascx')");
			int module = _program.Sql("INSERT INTO ModuleInstance (PageId, ModuleDefinitionId, Pane) VALUES (@p, @d, 'ContentPane')", "@p", page, "@d", definition);
			int category = _program.Sql("INSERT INTO Category (SiteId, Name) VALUES (@s, 'Elf Category')", "@s", _siteId);
			int product = _program.Sql("INSERT INTO Product (SiteId, Name) VALUES (@s, 'Elf Product')", "@s", _siteId);
			int maker = _program.Sql("INSERT INTO Vendor (SiteId, Name) VALUES (@s, 'Elf Maker')", "@s", _siteId);
			_program.Sql("INSERT INTO ProductVendor (ProductId, VendorId, IsManufacturer, QuestionnaireLeadEnabled) VALUES (@p, @v, 1, 1)", "@p", product, "@v", maker);
			// Two actions named ElfQuote with the title "Get a quote", one of each type, so the
			// product page can find both a questionnaire and a lead form action.
			foreach (ActionType type in new[] { ActionType.Questionnaire, ActionType.LeadForm })
				_program.Sql("INSERT INTO Action (SiteId, ActionType, Name, Title) VALUES (@s, @t, 'ElfQuote', 'Get a quote')", "@s", _siteId, "@t", (int)type);
			string url = "/elf-product?pid=" + product + "&catid=" + category;
			// The script handler URL expected once the popup setting is on.
			const string scripts = "/Handlers/ControlJavaScript.ashx?f=%7e%2fModules%2fBaseForm.js%2c%7e%2fModules%2fLeadForm%2fLeadForm.js%2c%7e%2fModules%2fLeadForm%2fLeadFormPopup.js%2c%7e%2fModules%2fLeadForm%2fbluebird.min.js";

			// A new Browser is used for each fetch. Without the setting the URL is absent, and
			// after the setting is inserted the same page must include it.
			Assert.DoesNotContain(scripts, new Browser(_program, Host).Body(url));
			_program.Sql("INSERT INTO ModuleInstanceSetting (ModuleInstanceId, Name, Value) VALUES (@m, 'QuestionnaireOpenLeadFormPopup', 'True')", "@m", module);
			Assert.Contains(scripts, new Browser(_program, Host).Body(url));
		}
	}
}
