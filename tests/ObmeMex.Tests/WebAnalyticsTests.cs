using System;
using System.Net;
using VerticalPlatform.Core.Data.Entities;
using Xunit;

namespace ObmeMex.Tests
{
	/// <summary>Issue 4: the OAS ad code on Default.aspx, listing the positions of the page's OasAdvertisement modules.</summary>
	[Collection("program")]
	public class WebAnalyticsTests
	{
		private const string Host = "analytics.local";
		private readonly ProgramFixture _program;

		public WebAnalyticsTests(ProgramFixture program)
		{
			_program = program;
		}

		[Fact]
		public void OasAdCodeListsThePositionsOfThePagesAdModules()
		{
			int site = _program.Sql("INSERT INTO Site (Name, Code) VALUES (@n, 'wa5')", "@n", Host);
			_program.Sql("INSERT INTO HttpAlias (SiteId, HttpAliasName, IsPrimary) VALUES (@s, @h, 1)", "@s", site, "@h", Host);
			int page = _program.Sql("INSERT INTO Page (SiteId, Name, Title, Url, Template) VALUES (@s, 'Ads', 'Ads', '/', '~/Templates/Default.ascx')", "@s", site);
			_program.Sql("UPDATE Site SET HomepageId = @p WHERE Id = @s", "@p", page, "@s", site);
			_program.Sql("INSERT INTO SiteParameter (SiteId, ParameterType, ParameterValue) VALUES (@s, @t, 'on')", "@s", site, "@t", (int)ParameterType.AdvertisingEnabled);
			_program.Sql("INSERT INTO SiteParameter (SiteId, ParameterType, ParameterValue) VALUES (@s, @t, @v)", "@s", site, "@t", (int)ParameterType.OasAdvertisementCode, "@v", "<script>var oas={listpos:'<OAS_LISTPOS>'};</script>");
			int definition = _program.Sql("INSERT INTO ModuleDefinition (Name, Path) VALUES ('OasAdvertisement', '~/Modules/Advertisement/OasAdvertisement.ascx')");
			foreach (string position in new[] { "Top", "Right" })
			{
				int module = _program.Sql("INSERT INTO ModuleInstance (PageId, ModuleDefinitionId, Pane, SortOrder) VALUES (@p, @d, 'RightPane', (SELECT COUNT(*) FROM ModuleInstance))", "@p", page, "@d", definition);
				_program.Sql("INSERT INTO ModuleInstanceSetting (ModuleInstanceId, Name, Value) VALUES (@m, 'OasAdvertisementPosition', @v)", "@m", module, "@v", position);
			}

			var response = _program.Get("/", Host);
			string body = response.Content.ReadAsStringAsync().Result;

			Assert.True(response.StatusCode == HttpStatusCode.OK, body);
			int code = body.IndexOf("<script>var oas={listpos:'Top,Right'};</script>", StringComparison.Ordinal);
			Assert.True(code > 0 && code < body.IndexOf("</head>", StringComparison.Ordinal), body);
			Assert.Contains("<script type=\"text/javascript\">OAS_AD('Top')</script>", body);
			Assert.Contains("<script type=\"text/javascript\">OAS_AD('Right')</script>", body);
		}
	}
}
