/*
 * Drives the running program over HTTP to check a request's whole trip through the page pipeline:
 * title, meta tags and canonical link, template, containers with their modules, frame headers,
 * login redirects and error handling. Each test seeds rows straight into the shared database
 * through ProgramFixture, then requests a path with pipeline.local as Host and asserts on status,
 * headers or markup. The constructor adds the site's home, login and not-found pages only when
 * NewSite reports it created the site, so later instances reuse them and tests must give their own
 * pages URLs of their own.
 */
using System;
using System.IO;
using File = System.IO.File;
using System.Net;
using System.Text.RegularExpressions;
using VerticalPlatform.Core.Data.Entities;
using Xunit;

namespace ObmeMex.Tests
{
	/// <summary>The CMS page pipeline (rewriter, Default.aspx, template, containers, modules, errors).</summary>
	[Collection("program")]
	public class PagePipelineTests
	{
		/// <summary>
		/// Sent as the Host header on every request; the site and its primary HTTP alias are
		/// created under this name.
		/// </summary>
		private const string Host = "pipeline.local";
		private readonly ProgramFixture _program;
		/// <summary>
		/// Id of the site answering to Host, found or created by NewSite; every seeding helper
		/// scopes its rows to it.
		/// </summary>
		private readonly int _siteId;

		public PagePipelineTests(ProgramFixture program)
		{
			_program = program;
			// xUnit makes a new instance per test while the fixture's database is shared, so this
			// block runs once; running it again would give the site a second page for each of
			// these URLs.
			if (_program.NewSite(Host, "2", out _siteId))
			{
				int home = _program.AddPage(_siteId, "Home", "/", "Home");
				// The homepage is referenced by id, so the home page row must exist before the
				// site points at it.
				_program.Sql("UPDATE Site SET HomepageId = @p WHERE Id = @s", "@p", home, "@s", _siteId);
				// These two pages are where LogIntoViewPageRedirectsToLoginRegister and
				// UnknownPathEndsOnPageNotFoundErrorPage expect the redirects to land.
				_program.AddPage(_siteId, "LoginRegister", "/login-register", "Log in");
				_program.AddPage(_siteId, "PageNotFoundError", "/page-not-found", "Not found");
			}
		}

		/// <summary>
		/// Adds ~/Containers/&lt;name&gt;/&lt;name&gt;.ascx to a pane and returns its instance id
		/// for use as a module parent; sorted places it after every instance so far, so containers
		/// keep the order they were added in.
		/// </summary>
		private int AddContainer(int pageId, string name, string pane = "ContentPane", string title = null)
		{
			return _program.AddModule(pageId, "~/Containers/" + name + "/" + name + ".ascx", pane, null, title ?? name, sorted: true);
		}

		/// <summary>
		/// Adds a StaticHtml module with no pane, nested under the given container instance, whose
		/// Html setting holds the markup the assertions look for.
		/// </summary>
		private void AddStaticHtml(int pageId, int containerId, string title, string html)
		{
			_program.AddModule(pageId, "~/Modules/StaticHtml/StaticHtml.ascx", null, containerId, title, sorted: true, "Html", html);
		}

		/// <summary>
		/// Stores the enum as its integer value in a SiteParameter row for this site.
		/// </summary>
		private void SiteParameter(ParameterType type, string value)
		{
			_program.Sql("INSERT INTO SiteParameter (SiteId, ParameterType, ParameterValue) VALUES (@s, @t, @v)", "@s", _siteId, "@t", (int)type, "@v", value);
		}

		[Fact]
		public void HomePageShowsTitleMetaCanonicalTemplateAndModules()
		{
			// SQLite hands the id back boxed as a long, so it is unboxed to long before narrowing
			// to int.
			int home = (int)(long)_program.Scalar("SELECT HomepageId FROM Site WHERE Id = @s", "@s", _siteId);
			_program.Sql("UPDATE Page SET Title = 'Antibody Home' WHERE Id = @p", "@p", home);
			SiteParameter(ParameterType.PageTitlePrefix, "TPre");
			SiteParameter(ParameterType.PageTitleSuffix, "| TSuf");
			// The expected description shows the $context value rendered as 0 on the home page.
			SiteParameter(ParameterType.MetaDescriptionPrefix, "DPre $context.FilteredProductCount");
			SiteParameter(ParameterType.MetaDescriptionSuffix, "DSuf");
			AddStaticHtml(home, AddContainer(home, "DefaultContainer"), "Welcome", "<b>home-html</b>");
			// The footer sits in a second container in FooterPane, so both panes must render for
			// the order check below to match.
			_program.AddModule(home, "~/Controls/Footer.ascx", null, AddContainer(home, "DefaultContainer", "FooterPane"), "Footer", sorted: true, "FooterText", "<i>footer-text</i>");

			string body = _program.Body("/", Host);

			// Prefix, page title and suffix are joined with single spaces; the pipe comes from the
			// suffix value itself.
			Assert.Matches(@"<title>\s*TPre Antibody Home \| TSuf\s*</title>", body);
			Assert.Contains("<meta name=\"description\" content=\"DPre 0 Antibody Home DSuf\" />", body);
			Assert.Contains("<meta name=\"keywords\" content=\"Antibody, Home\" />", body);
			// The port is optional in the pattern because the fixture serves on a port picked at
			// run time.
			Assert.Matches("<link rel=\"canonical\" href=\"http://" + Host + "(:\\d+)?/\" />", body);
			// Singleline lets .* cross line breaks, so this checks only the order: template,
			// container, home module, footer.
			Assert.Matches(new Regex("class=\"template\".*class=\"DefaultContainer\".*<b>home-html</b>.*<i>footer-text</i>", RegexOptions.Singleline), body);
		}

		[Fact]
		public void FriendlyUrlPageRendersModulesInEachContainer()
		{
			int page = _program.AddPage(_siteId, "Containers", "/all-containers", "Containers");
			_program.Sql("UPDATE Page SET TitlePrefix = 'PagePre' WHERE Id = @p", "@p", page);
			// Each of these containers gets exactly one StaticHtml child, whose markup must follow
			// that container's class in the body.
			foreach (string name in new[] { "PrimaryContainer", "SearchResultContainer", "AnchorLinkContainer", "ProviderContainer", "SliderContainer" })
				AddStaticHtml(page, AddContainer(page, name), name + " module", "<p>in-" + name + "</p>");
			int tab = AddContainer(page, "TabContainer");
			int accordion = AddContainer(page, "AccordionContainer");
			// Two children each in the tab and accordion containers, so both titles must appear as
			// tabs and as fold headings in insertion order.
			for (int i = 1; i <= 2; i++)
			{
				AddStaticHtml(page, tab, "Tab " + i, "<p>tab-body-" + i + "</p>");
				AddStaticHtml(page, accordion, "Fold " + i, "<p>fold-body-" + i + "</p>");
			}

			string body = _program.Body("/all-containers", Host);

			// The page's own TitlePrefix is applied; \b lets anything follow the title, such as a
			// site suffix another test may have added to this shared site.
			Assert.Matches(@"<title>\s*PagePre Containers\b", body);

			foreach (string name in new[] { "PrimaryContainer", "SearchResultContainer", "AnchorLinkContainer", "ProviderContainer", "SliderContainer" })
				Assert.Matches(new Regex("class=\"" + name + "\".*<p>in-" + name + "</p>", RegexOptions.Singleline), body);
			// The anchor link container lists its child's title as an in-page link with a numeric
			// id.
			Assert.Matches("<li><a id=\"\\d+\" href=\"#[^\"]+\">AnchorLinkContainer module</a></li>", body);
			Assert.Matches(new Regex("class=\"TabContainer\".*<li><a id=\"\\d+\" href=\"#[^\"]+\">Tab 1</a></li><li><a id=\"\\d+\" href=\"#[^\"]+\">Tab 2</a></li>.*tab-body-1.*tab-body-2", RegexOptions.Singleline), body);
			Assert.Matches(new Regex("class=\"AccordionContainer\".*<h3><a>Fold 1</a></h3><div>.*fold-body-1.*</div><h3><a>Fold 2</a></h3><div>.*fold-body-2", RegexOptions.Singleline), body);
		}

		[Fact]
		public void AllowIFramePageParameterTrueLetsThePageBeFramed()
		{
			int framed = _program.AddPage(_siteId, "Framed", "/framed", "Framed");
			int unframed = _program.AddPage(_siteId, "Unframed", "/unframed", "Unframed");
			// One insert seeds both pages with the same parameter type: True for the framed page,
			// False for the other.
			_program.Sql("INSERT INTO PageParameter (PageId, ParameterType, ParameterValue) VALUES (@p, @t, 'True'), (@q, @t, 'False')", "@p", framed, "@q", unframed, "@t", (int)ParameterType.AllowIFrame);

			// Only True drops the header; False and a page with no such parameter (the home page)
			// both get SAMEORIGIN.
			Assert.False(_program.Get("/framed", Host).Headers.Contains("X-Frame-Options"));
			Assert.Equal(new[] { "SAMEORIGIN" }, _program.Get("/unframed", Host).Headers.GetValues("X-Frame-Options"));
			Assert.Equal(new[] { "SAMEORIGIN" }, _program.Get("/", Host).Headers.GetValues("X-Frame-Options"));
		}

		[Fact]
		public void LogIntoViewPageRedirectsToLoginRegister()
		{
			_program.AddPage(_siteId, "Members", "/members-only", "Members", logIntoView: true);

			var response = _program.Get("/members-only", Host);

			Assert.Equal(HttpStatusCode.Found, response.StatusCode);
			// The original path rides along URL-encoded in ru, with a lowercase %2f.
			Assert.Equal("/login-register?ru=%2fmembers-only", response.Headers.Location.OriginalString);
		}

		[Fact]
		public void UnknownPathEndsOnPageNotFoundErrorPage()
		{
			var response = _program.Get("/no-such-page", Host);

			// An unknown path is first answered with a redirect; the not-found page itself then
			// answers 404 while still rendering its title.
			Assert.Equal(HttpStatusCode.Found, response.StatusCode);
			Assert.Equal("/page-not-found", response.Headers.Location.OriginalString);
			var notFound = _program.Get("/page-not-found", Host);
			Assert.Equal(HttpStatusCode.NotFound, notFound.StatusCode);
			Assert.Matches(@"<title>[^<]*Not found[^<]*</title>", notFound.Content.ReadAsStringAsync().Result);
		}

		[Fact]
		public void UnknownHostIsLoggedAsWarningAndErrorPageShowsTheMessage()
		{
			// A fresh GUID-based name has no Site or HttpAlias row, so no site can be resolved for
			// it.
			string host = "nosite-" + Guid.NewGuid().ToString("N") + ".local";

			var response = _program.Get("/", host);
			string body = response.Content.ReadAsStringAsync().Result;

			Assert.DoesNotContain("class=\"template\"", body);
			Assert.Contains("An error occurred", body);
			Assert.Contains(host, body);
			// Regex.Escape keeps the dots in the host literal when matching the WARN entry in the
			// fixture's log file.
			Assert.Matches("WARN .*SiteNotFoundException.*" + Regex.Escape(host), File.ReadAllText(_program.LogFile));
		}
	}
}
