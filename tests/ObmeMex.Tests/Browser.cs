using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace ObmeMex.Tests
{
	/// <summary>A browser on one site of the program: keeps its cookies (the sign-in) and posts WebForms pages back.</summary>
	public class Browser
	{
		private readonly ProgramFixture _program;
		private readonly string _host;
		private readonly HttpClient _client;

		public Browser(ProgramFixture program, string host)
		{
			_program = program;
			_host = host;
			_client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = Cookies }) { Timeout = TimeSpan.FromMinutes(3) };
		}

		public CookieContainer Cookies { get; } = new CookieContainer();

		/// <summary>The Referer header sent with each request; none when null.</summary>
		public Uri Referrer { get; set; }

		public HttpResponseMessage Get(string pathAndQuery)
		{
			return Send(new HttpRequestMessage(HttpMethod.Get, _program.BaseUrl + pathAndQuery));
		}

		/// <summary>GETs the page, asserts 200; returns the body.</summary>
		public string Body(string pathAndQuery)
		{
			return Read(Get(pathAndQuery));
		}

		/// <summary>Asserts 200; returns the body.</summary>
		public static string Read(HttpResponseMessage response)
		{
			string body = response.Content.ReadAsStringAsync().Result;
			Assert.True(response.StatusCode == HttpStatusCode.OK, response.StatusCode + ": " + body);
			return body;
		}

		/// <summary>
		/// Posts the page's form back to its URL as a browser does when the button (its control id) is pressed: the form's inputs with
		/// their values (checked boxes only, selected options), the values given by control id (the last part of an input's name;
		/// "id=value"), and the button.
		/// </summary>
		public HttpResponseMessage PostBack(string pathAndQuery, string page, string button, params string[] values)
		{
			var fields = new List<KeyValuePair<string, string>>();
			foreach (Match input in Regex.Matches(page, "<input\\b[^>]*>"))
			{
				Dictionary<string, string> attributes = Attributes(input.Value);
				string type = attributes.ContainsKey("type") ? attributes["type"] : "text";
				if (attributes.ContainsKey("name") && type != "submit" && type != "button" && ((type != "checkbox" && type != "radio") || attributes.ContainsKey("checked")))
				{
					fields.Add(new KeyValuePair<string, string>(attributes["name"], attributes.ContainsKey("value") ? attributes["value"] : (type == "checkbox" ? "on" : string.Empty)));
				}
			}

			foreach (Match select in Regex.Matches(page, "<select\\b[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
			{
				Match selected = Regex.Match(select.Groups[2].Value, "<option selected=\"selected\" value=\"([^\"]*)\"");
				fields.Add(new KeyValuePair<string, string>(WebUtility.HtmlDecode(select.Groups[1].Value), selected.Success ? WebUtility.HtmlDecode(selected.Groups[1].Value) : string.Empty));
			}

			foreach (string value in values)
			{
				string id = value.Substring(0, value.IndexOf('='));
				string name = fields.Select(f => f.Key).FirstOrDefault(n => Control(n) == id) ?? Name(page, id);
				fields.RemoveAll(f => f.Key == name);
				fields.Add(new KeyValuePair<string, string>(name, value.Substring(id.Length + 1)));
			}

			if (button != null)
			{
				string name = Name(page, button);
				fields.Add(new KeyValuePair<string, string>(name, "pressed"));
			}

			return Send(new HttpRequestMessage(HttpMethod.Post, _program.BaseUrl + pathAndQuery) { Content = new FormUrlEncodedContent(fields) });
		}

		private static string Control(string name)
		{
			return name.Substring(name.LastIndexOf('$') + 1);
		}

		/// <summary>The form name of the page's control of that id.</summary>
		private static string Name(string page, string id)
		{
			Match match = Regex.Match(page, "name=\"([^\"]*\\$" + Regex.Escape(id) + ")\"");
			Assert.True(match.Success, "no control " + id + " on the page: " + page);
			return WebUtility.HtmlDecode(match.Groups[1].Value);
		}

		private static Dictionary<string, string> Attributes(string tag)
		{
			return Regex.Matches(tag, "([\\w-]+)(?:=\"([^\"]*)\")?").Cast<Match>().Skip(1)
				.GroupBy(m => m.Groups[1].Value).ToDictionary(g => g.Key, g => WebUtility.HtmlDecode(g.First().Groups[2].Value));
		}

		private HttpResponseMessage Send(HttpRequestMessage request)
		{
			request.Headers.Host = _host;
			if (Referrer != null)
				request.Headers.Referrer = Referrer;
			return _client.SendAsync(request).GetAwaiter().GetResult();
		}
	}
}
