/*
 * Exercises the SOAP file and cache services end to end through the shared program fixture. Each
 * test posts hand-built envelopes through the Soap helper. It then checks the effect on disk, in
 * the service's XML result, or in pages fetched afterwards from the same host. The constructor
 * gives the test site a home page, and both tests rely on that site's host and id. Each test
 * undoes its changes to files and caches in finally blocks.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Xml.Linq;
using Xunit;
using static ObmeMex.Tests.ProgramFixture;

namespace ObmeMex.Tests
{
	/// <summary>The web services (SOAP: VpFileService, CacheService).</summary>
	[Collection("program")]
	public class WebServicesTests
	{
		/// <summary>
		/// Service calls and page requests both go to this host, so they resolve to the test site.
		/// </summary>
		private const string Host = "webservices.local";
		private const string FileNs = "http://services.example/VerticalPlatform/Public/Services/";
		/// <summary>
		/// Each service has its own namespace, which Soap uses for the element names and the
		/// SOAPAction header.
		/// </summary>
		private const string CacheNs = "http://dorriria.com/VerticalPlatform/Public/Services/";
		private readonly ProgramFixture _program;
		private readonly int _siteId;

		public WebServicesTests(ProgramFixture program)
		{
			_program = program;
			// The home page is added only when NewSite reports the site as new, so repeated
			// constructions do not add a second home page.
			if (_program.NewSite(Host, "wisp", out _siteId))
			{
				int home = _program.AddPage(_siteId, "Home", "/", "Wisp Home");
				_program.Sql("UPDATE Site SET HomepageId = @p WHERE Id = @s", "@p", home, "@s", _siteId);
			}
		}

		/// <summary>Calls a SOAP web method with its parameters (name/value pairs); returns the method's result element.</summary>
		private XElement Soap(string service, string ns, string method, params object[] parameters)
		{
			XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/", x = ns;
			var call = new XElement(x + method);
			// Parameters are read as name/value pairs, so an odd trailing name is ignored. Byte
			// arrays are sent as base64, and other values as their text, e.g. ("path", docs)
			// becomes a path element holding the folder path.
			for (int i = 0; i + 1 < parameters.Length; i += 2)
				call.Add(new XElement(x + (string)parameters[i], parameters[i + 1] is byte[] ? Convert.ToBase64String((byte[])parameters[i + 1]) : parameters[i + 1]));
			var content = new StringContent(new XDocument(new XElement(soap + "Envelope", new XElement(soap + "Body", call))).ToString(), Encoding.UTF8, "text/xml");
			// The action is the quoted namespace followed by the method name.
			content.Headers.Add("SOAPAction", "\"" + ns + method + "\"");
			HttpResponseMessage response = _program.Post("/WebServices/" + service + ".asmx", content, Host);
			string body = response.Content.ReadAsStringAsync().Result;
			// The response body goes into the failure message, so a SOAP fault's text is shown
			// when the status is not OK.
			Assert.True(response.StatusCode == HttpStatusCode.OK, response.StatusCode + ": " + body);
			// Single fails unless exactly one response element comes back. Element returns null
			// when there is no Result element, which the file test checks for GetFile outside the
			// media folder.
			return XDocument.Parse(body).Descendants(x + method + "Response").Single().Element(x + method + "Result");
		}

		private string[] Names(XElement entries)
		{
			// Each entry's Name child is collected and sorted, so assertions do not depend on the
			// order the server lists entries.
			return entries.Elements().Select(e => e.Elements().First(n => n.Name.LocalName == "Name").Value).OrderBy(n => n).ToArray();
		}

		[Fact]
		public void FileServiceManagesTheMediaFolders()
		{
			string site = Path.Combine(Web, "Media", "wispfiles");
			string docs = Path.Combine(site, "Docs");
			try
			{
				Soap("VpFileService", FileNs, "CreateMediaFolder", "siteCode", "wispfiles");
				// Creating the media folder copies the default Article.css into it.
				Assert.Equal(File.ReadAllText(Path.Combine(Web, "Media/Default/Article.css")), File.ReadAllText(Path.Combine(site, "Article.css")));
				Assert.Equal(new[] { "ArticleNote", "ArticleQuote" }, Soap("VpFileService", FileNs, "GetArticleCssClasses", "siteCode", "wispfiles").Elements().Select(e => e.Value));

				Soap("VpFileService", FileNs, "CreateDirectory", "path", docs);
				Soap("VpFileService", FileNs, "CreateDirectory", "path", Path.Combine(site, "Styles"));
				Assert.Equal(new[] { "Docs", "Styles" }, Names(Soap("VpFileService", FileNs, "GetDirectories", "path", site)));
				// An Article.css uploaded into Styles replaces the reported classes with the
				// single class WsBox.
				Soap("VpFileService", FileNs, "UploadFile", "fileContent", Encoding.UTF8.GetBytes(".WsBox{ color: red; }"), "fileName", "Article.css", "physicalPath", Path.Combine(site, "Styles"));
				Assert.Equal("WsBox", Soap("VpFileService", FileNs, "GetArticleCssClasses", "siteCode", "wispfiles").Elements().Single().Value);

				foreach (string name in new[] { "a.txt", "b.txt", "c.log" })
					Soap("VpFileService", FileNs, "UploadFile", "fileContent", Encoding.UTF8.GetBytes("text " + name), "fileName", name, "physicalPath", docs);
				Assert.Equal("text b.txt", Encoding.UTF8.GetString(Convert.FromBase64String(Soap("VpFileService", FileNs, "GetFile", "path", Path.Combine(docs, "b.txt")).Value)));
				Assert.Equal(new[] { "a.txt", "b.txt", "c.log" }, Names(Soap("VpFileService", FileNs, "GetFiles", "path", docs)));
				// With ".txt" the filter matches a.txt and b.txt, so the total is 2 while a page
				// of size 1 holds a single item.
				XElement page = Soap("VpFileService", FileNs, "GetFilteredFiles", "path", docs, "pageSize", 1, "pageIndex", 2, "searchText", ".txt");
				Assert.Equal("2", page.Elements().Single(e => e.Name.LocalName == "TotalCount").Value);
				Assert.Single(Names(page.Elements().Single(e => e.Name.LocalName == "MediaItems")));

				Soap("VpFileService", FileNs, "RenameFile", "sourcePath", Path.Combine(docs, "a.txt"), "destinationPath", Path.Combine(docs, "d.txt"));
				Soap("VpFileService", FileNs, "DeleteFile", "path", Path.Combine(docs, "b.txt"));
				// After renaming a.txt to d.txt and deleting b.txt, only c.log and d.txt remain.
				Assert.Equal(new[] { "c.log", "d.txt" }, Names(Soap("VpFileService", FileNs, "GetFiles", "path", docs)));

				var zip = new MemoryStream();
				// The archive leaves the stream open, and disposing it writes the zip directory,
				// so ToArray must come after the using block.
				using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
				using (var writer = new StreamWriter(archive.CreateEntry("Sub/z.txt").Open()))
					writer.Write("zipped");
				Soap("VpFileService", FileNs, "UploadZipFileAndExtractMedia", "physicalPath", docs, "fileContent", zip.ToArray());
				Assert.Equal("zipped", File.ReadAllText(Path.Combine(docs, "Sub/z.txt")));

				// Nothing outside the media folder is written or read.
				string outside = Path.Combine(Web, "App_Data");
				// Uploading to a path outside the media folder must not create the file.
				Soap("VpFileService", FileNs, "UploadFile", "fileContent", Encoding.UTF8.GetBytes("x"), "fileName", "wisp.txt", "physicalPath", outside);
				Assert.False(File.Exists(Path.Combine(outside, "wisp.txt")));
				Assert.Null(Soap("VpFileService", FileNs, "GetFile", "path", Path.Combine(Web, "web.config")));

				// Docs still holds files and the extracted Sub folder, so this checks that a
				// non-empty directory is removed.
				Soap("VpFileService", FileNs, "DeleteDirectory", "path", docs);
				Assert.False(Directory.Exists(docs));

				Assert.Contains(Path.Combine(Web, "Templates/Default.ascx"), Soap("VpFileService", FileNs, "GetTemplates").Elements().Select(e => e.Value));
				Assert.Contains(Path.Combine(Web, "Containers/DefaultContainer/DefaultContainer.ascx"), Soap("VpFileService", FileNs, "GetContainers").Elements().Select(e => e.Value));
				Assert.Equal(_program.Database, Soap("VpFileService", FileNs, "GetConfigurations").Elements().Single(e => e.Name.LocalName == "Database").Value);
			}
			finally
			{
				// Runs even when an assertion fails, so later runs start without the site's media
				// folder.
				if (Directory.Exists(site))
					Directory.Delete(site, true);
			}
		}

		[Fact]
		public void CacheServiceDropsCachedSitesScriptsAndSiteMaps()
		{
			// A host's site binding is cached: moving the alias shows only after its key is removed, or the cache cleared.
			const string moving = "wispmoving.local";
			int other;
			_program.NewSite("wispother.local", "wispo", out other);
			_program.Sql("UPDATE Site SET HomepageId = @p WHERE Id = @s", "@p", _program.AddPage(other, "Home", "/", "Wisp Other Home"), "@s", other);
			_program.Sql("INSERT INTO HttpAlias (SiteId, HttpAliasName) VALUES (@s, @h)", "@s", _siteId, "@h", moving);
			// The first request caches the alias against the test site.
			Assert.Contains("Wisp Home", _program.Body("/", moving));
			_program.Sql("UPDATE HttpAlias SET SiteId = @s WHERE HttpAliasName = @h", "@s", other, "@h", moving);
			// The database now points the alias at the other site, but the cached binding still
			// serves the old home page.
			Assert.Contains("Wisp Home", _program.Body("/", moving));
			// Removing the alias's cache key makes the next request read the new binding.
			Soap("CacheService", CacheNs, "Remove", "key", "HttpAlias:" + moving);
			Assert.Contains("Wisp Other Home", _program.Body("/", moving));
			_program.Sql("UPDATE HttpAlias SET SiteId = @s WHERE HttpAliasName = @h", "@s", _siteId, "@h", moving);
			// The alias is moved back, and clearing the whole cache also makes the change visible.
			Soap("CacheService", CacheNs, "ClearCache");
			Assert.Contains("Wisp Home", _program.Body("/", moving));

			// The combined scripts and styles are kept until their output cache is cleared.
			string script = WebFile("Scripts/wisp.js", "var wisp = 1;");
			try
			{
				Assert.Contains("var wisp = 1;", _program.Body("/Handlers/CommonJavaScript.ashx", Host, "application/javascript"));
				File.WriteAllText(script, "var wisp = 2;");
				// The rewritten script is not yet served, because the combined output is still
				// cached.
				Assert.Contains("var wisp = 1;", _program.Body("/Handlers/CommonJavaScript.ashx", Host, "application/javascript"));
				Soap("CacheService", CacheNs, "ClearMinifierOutputCache");
				Assert.Contains("var wisp = 2;", _program.Body("/Handlers/CommonJavaScript.ashx", Host, "application/javascript"));
			}
			finally
			{
				Remove(script);
				// Clearing again after removing the script keeps its cached output from reaching
				// later requests.
				Soap("CacheService", CacheNs, "ClearMinifierOutputCache");
			}

			// A site's site map (the breadcrumb's trail) is built once, until its builder is removed.
			int section = _program.AddPage(_siteId, "WispSection", "/wisp-section", "Section One");
			int leaf = _program.AddPage(_siteId, "WispLeaf", "/wisp-section/leaf", "Leaf", section);
			// The insert's result is used as the new module definition's id.
			int definition = _program.Sql("INSERT INTO ModuleDefinition (Name, Path) VALUES ('Breadcrumb', '~/Modules/Header/Breadcrumb.ascx')");
			_program.Sql("INSERT INTO ModuleInstance (PageId, ModuleDefinitionId, Pane) VALUES (@p, @d, 'HeaderPane')", "@p", leaf, "@d", definition);
			// The breadcrumb on the leaf shows the parent section's title in a title attribute.
			Assert.Contains("title=\"Section One\"", _program.Body("/wisp-section/leaf", Host));
			_program.Sql("UPDATE Page SET Title = 'Section Two' WHERE Id = @p", "@p", section);
			// The retitled section is not shown, because the site map is still cached.
			Assert.Contains("title=\"Section One\"", _program.Body("/wisp-section/leaf", Host));
			// Removing only this site's builder rebuilds its site map with "Section Two".
			Soap("CacheService", CacheNs, "RemoveSiteMapBuilder", "siteId", _siteId);
			Assert.Contains("title=\"Section Two\"", _program.Body("/wisp-section/leaf", Host));
			_program.Sql("UPDATE Page SET Title = 'Section Three' WHERE Id = @p", "@p", section);
			// Clearing all builders likewise picks up "Section Three".
			Soap("CacheService", CacheNs, "ClearSiteMapBuilders");
			Assert.Contains("title=\"Section Three\"", _program.Body("/wisp-section/leaf", Host));
		}
	}
}
