/*
 * Drives the lead popup's web service on the site "popup.local" the way the popup's script does.
 * Call sends GET or JSON POST requests to LeadPopup.asmx and returns the status, the answer's "d"
 * value (or the raw text on an error) and the first cookie set. The test builds the form and
 * thank-you pages, products, seeded leads and a form definition. It then goes through
 * RenderLeadForm, SaveLeadInfo (refused, then accepted), GetThankYouPage and SaveRelatedProducts
 * in that order. Later calls carry the cookie from the accepted save and reuse the query string it
 * returns.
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
	/// <summary>The lead form popup's script service (LeadPopup.asmx), called as the popup's script calls it.</summary>
	[Collection("program")]
	public class LeadPopupTests
	{
		private const string Host = "popup.local";
		/// <summary>
		/// One client is shared by every call and keeps no cookies, so a sign-in is sent only when
		/// a call passes it as a Cookie header.
		/// </summary>
		private static readonly HttpClient Client = new HttpClient(new HttpClientHandler { UseCookies = false });
		private readonly ProgramFixture _program;
		private readonly int _siteId;

		public LeadPopupTests(ProgramFixture program)
		{
			_program = program;
			// The test adds its own pages, whatever NewSite returns.
			_program.NewSite(Host, "lamp", out _siteId);
		}

		/// <summary>
		/// Places a PrimaryContainer module in the page's content pane and returns its id, which
		/// later AddModule calls take as their container.
		/// </summary>
		private int Container(int pageId)
		{
			return _program.AddModule(pageId, "~/Containers/PrimaryContainer/PrimaryContainer.ascx", "ContentPane", null, "PrimaryContainer");
		}

		/// <summary>Calls the web method (GET when body is null) with the query string; returns the status, the answer's "d" and the cookie it sets.</summary>
		private Tuple<HttpStatusCode, JToken, string> Call(string method, string query, JObject body, string signIn = null)
		{
			// A request with no body is sent as GET. Otherwise the body is sent as JSON in a POST,
			// as the script service expects.
			var request = new HttpRequestMessage(body == null ? HttpMethod.Get : HttpMethod.Post, _program.BaseUrl + "/WebServices/LeadPopup.asmx/" + method + "?" + query)
			{
				Content = new StringContent(body == null ? string.Empty : body.ToString(), Encoding.UTF8, "application/json"),
			};
			request.Headers.Host = Host;
			if (signIn != null)
				request.Headers.Add("Cookie", signIn);
			HttpResponseMessage response = Client.SendAsync(request).Result;
			string text = response.Content.ReadAsStringAsync().Result;
			// Only the first Set-Cookie header is kept, and only its name=value part, ready to
			// send back as a Cookie header.
			string cookie = response.Headers.Contains("Set-Cookie") ? response.Headers.GetValues("Set-Cookie").First().Split(';')[0] : null;
			// A 200 answer is JSON, and its "d" property holds the method's result. Any other
			// status keeps the raw text, so error messages can still be searched.
			return Tuple.Create(response.StatusCode, response.StatusCode == HttpStatusCode.OK ? JObject.Parse(text)["d"] : JToken.FromObject(text), cookie);
		}

		[Fact]
		public void PopupRendersTheActionsFormSubmitsTheLeadThanksAndSendsTheOtherRequestedProducts()
		{
			int formPage = _program.AddPage(_siteId, "LeadForm", "/lamp-form");
			_program.AddModule(formPage, "~/Modules/LeadForm/LeadForm.ascx", "ContentPane", Container(formPage), "LeadForm");
			int thanks = _program.AddPage(_siteId, "LeadFormThankYou", "/lamp-thanks");
			int thanksContainer = Container(thanks);
			// The thank-you page holds three modules in one container: static HTML with the thanks
			// text, the other requested products and the related articles.
			_program.AddModule(thanks, "~/Modules/StaticHtml/StaticHtml.ascx", "ContentPane", thanksContainer, "StaticHtml", false, "Html", "<p>Lamp thanks you</p>");
			_program.AddModule(thanks, "~/Modules/SecondaryLeads/OtherRequestedProducts.ascx", "ContentPane", thanksContainer, "OtherRequestedProducts");
			_program.AddModule(thanks, "~/Modules/Article/RelatedArticle.ascx", "ContentPane", thanksContainer, "RelatedArticle");
			// The thank-you page's analytics code, filled with the events its related-article module reports.
			_program.Sql("INSERT INTO SiteParameter (SiteId, ParameterType, ParameterValue) VALUES (@s, @t, 'True')", "@s", _siteId, "@t", (int)ParameterType.WebAnalyticsEnabled);
			_program.Sql("INSERT INTO PageParameter (PageId, ParameterType, ParameterValue) VALUES (@p, @t, 'True')", "@p", thanks, "@t", (int)ParameterType.WebAnalyticsUsePageParameter);
			_program.Sql("INSERT INTO PageParameter (PageId, ParameterType, ParameterValue) VALUES (@p, @t, @v)", "@p", thanks, "@t", (int)ParameterType.WebAnalyticsCode, "@v", "<script>var lamp='<events>';</script>");
			// The secondary thank-you page is where SaveRelatedProducts sends the visitor.
			_program.AddPage(_siteId, "LeadFormSecondaryThankYou", "/lamp-more-thanks");

			int action = _program.Sql("INSERT INTO Action (SiteId, ActionType, Name) VALUES (@s, @t, 'PrimaryLeadForm')", "@s", _siteId, "@t", (int)ActionType.LeadForm);
			int category = _program.Sql("INSERT INTO Category (SiteId, Name) VALUES (@s, 'Lamp Pumps')", "@s", _siteId);
			int vendor = _program.Sql("INSERT INTO Vendor (SiteId, Name) VALUES (@s, 'Lamp Maker')", "@s", _siteId);
			// Adds a product in the category whose manufacturer is the lead-enabled vendor, and
			// returns its id.
			Func<string, int> product = name =>
			{
				int id = _program.Sql("INSERT INTO Product (SiteId, Name) VALUES (@s, @n)", "@s", _siteId, "@n", name);
				_program.Sql("INSERT INTO ProductCategoryLink (ProductId, CategoryId) VALUES (@p, @c)", "@p", id, "@c", category);
				_program.Sql("INSERT INTO ProductVendor (ProductId, VendorId, IsManufacturer, LeadEnabled) VALUES (@p, @v, 1, 1)", "@p", id, "@v", vendor);
				return id;
			};
			int pump = product("Lamp Syringe pump"), other = product("Lamp Peristaltic pump");
			// Earlier leads on both products under this action. The thank-you page is later
			// expected to offer the other product as also requested.
			foreach (int requested in new[] { pump, other })
				_program.Sql("INSERT INTO Lead (SiteId, UserId, ContentType, ContentId, LeadTypeId) VALUES (@s, 999999, @t, @p, @a)", "@s", _siteId, "@t", (int)ContentType.Product, "@p", requested, "@a", action);

			int email = _program.Sql("INSERT INTO Field (FieldType, FieldText, PredefinedFieldId) VALUES (@t, 'Email', @p)", "@t", (int)FieldType.TextBox, "@p", (int)PredefinedFieldType.Email);
			int comments = _program.Sql("INSERT INTO Field (FieldType, FieldText, FieldContentType) VALUES (@t, 'Comments', @c)", "@t", (int)FieldType.TextArea, "@c", (int)ContentType.Leads);
			int submit = _program.Sql("INSERT INTO Field (FieldType, FieldText, PredefinedFieldId) VALUES (@t, 'Send', 17)", "@t", (int)FieldType.Button);
			string definition = "{\"Children\":[{\"Type\":\"Page\",\"Title\":\"Ask Lamp\",\"Children\":[{\"Type\":\"Panel\",\"Children\":["
				+ "{\"Type\":\"Field\",\"Id\":" + email + ",\"FieldType\":" + (int)FieldType.TextBox + ",\"IsRequired\":true},{\"Type\":\"Field\",\"Id\":" + comments + ",\"FieldType\":" + (int)FieldType.TextArea + ",\"IsRequired\":true},"
				+ "{\"Type\":\"Field\",\"Id\":" + submit + ",\"FieldType\":" + (int)FieldType.Button + "}]}]}]}";
			int form = _program.Sql("INSERT INTO LeadForm (SiteId, Title, Definition, ThankMsg) VALUES (@s, 'Ask', @d, '<p>Thanks</p>')", "@s", _siteId, "@d", definition);
			// The form is linked to the action for the syringe pump only.
			_program.Sql("INSERT INTO LeadFormContent (ActionId, ContentType, ContentId, LeadFormId) VALUES (@a, @t, @p, @f)", "@a", action, "@t", (int)ContentType.Product, "@p", pump, "@f", form);
			string query = "ltid=" + action + "&ctid=" + (int)ContentType.Product + "&cids=" + pump + "&catid=" + category;

			var rendered = Call("RenderLeadForm", query, null);
			Assert.Equal(HttpStatusCode.OK, rendered.Item1);
			Assert.Contains("<h1>Ask Lamp</h1>", (string)rendered.Item2);
			Assert.Contains("ctl_" + comments, (string)rendered.Item2);

			// Builds SaveLeadInfo's body: field ids mapped to posted values under "FeildList",
			// plus the FirstPage flag. Only the comments text varies.
			Func<string, JObject> fields = text => new JObject { ["leadformRequest"] = new JObject { ["FeildList"] = new JObject { [email.ToString()] = "pat@lamp.example", [comments.ToString()] = text }, ["FirstPage"] = true } };
			// A comment of only a space fails the required check. The service answers 500 with
			// "Validation Failed." and stores no lead for the email.
			var refused = Call("SaveLeadInfo", query, fields(" "));
			Assert.Equal(HttpStatusCode.InternalServerError, refused.Item1);
			Assert.Contains("Validation Failed.", refused.Item2.ToString());
			Assert.Equal(0L, _program.Scalar("SELECT COUNT(*) FROM Lead l JOIN PublicUser u ON u.Id = l.UserId WHERE u.Email = 'pat@lamp.example'"));

			var saved = Call("SaveLeadInfo", query, fields("Price please"));
			Assert.Equal(HttpStatusCode.OK, saved.Item1);
			// The cast to long fails the test unless one lead for the pump, vendor, action and
			// email holds the posted comments.
			long lead = (long)_program.Scalar("SELECT l.Id FROM Lead l JOIN PublicUser u ON u.Id = l.UserId JOIN LeadField f ON f.LeadId = l.Id " +
				"WHERE l.SiteId = @s AND l.ContentId = @p AND l.VendorId = @v AND l.LeadTypeId = @a AND u.Email = 'pat@lamp.example' AND f.FieldId = @c AND f.FieldValue = 'Price please'",
				"@s", _siteId, "@p", pump, "@v", vendor, "@a", action, "@c", comments);
			// The popup is not redirected. RedirectUrl is a query string, split on '&' below and
			// passed as the next call's query.
			Assert.False((bool)saved.Item2["IsRedirect"]);
			string thanksQuery = (string)saved.Item2["RedirectUrl"];
			foreach (string parameter in new[] { "lids=" + lead, "s=1", "fid=" + form, "ltid=" + action })
				Assert.Contains(parameter, thanksQuery.Split('&'));

			// The cookie set by the accepted save. Passing it on lets the later calls act as the
			// visitor who submitted the lead.
			string signIn = saved.Item3;
			// The thank-you query is extended with the category and two more flags before being
			// sent.
			var thanked = Call("GetThankYouPage", thanksQuery + "&catid=" + category + "&alsp=1&sto=1", null, signIn);
			// The analytics code's "<events>" placeholder is expected to be replaced by the
			// comma-separated events.
			Assert.Contains("<script>var lamp='event2,event4';</script>", (string)thanked.Item2);
			Assert.Contains("<p>Lamp thanks you</p>", (string)thanked.Item2);
			Assert.Contains("also requested information on", (string)thanked.Item2);
			// The other seeded product is offered as a checkbox whose id ends in its product id.
			Assert.Contains("chk_pro_" + other, (string)thanked.Item2);

			// Sending the other product's id with the visitor's cookie stores exactly one lead on
			// it for that email and action. The answer is the secondary thank-you URL.
			var more = Call("SaveRelatedProducts", thanksQuery, new JObject { ["idList"] = new JArray(other) }, signIn);
			Assert.StartsWith("/lamp-more-thanks?", (string)more.Item2);
			Assert.Equal(1L, _program.Scalar("SELECT COUNT(*) FROM Lead l JOIN PublicUser u ON u.Id = l.UserId WHERE u.Email = 'pat@lamp.example' AND l.ContentId = @p AND l.LeadTypeId = @a", "@p", other, "@a", action));
		}
	}
}
