using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Mono.Data.Sqlite;
using Xunit;

namespace ObmeMex.Tests
{
	[CollectionDefinition("program")]
	public class ProgramCollection : ICollectionFixture<ProgramFixture>
	{
	}

	/// <summary>Starts ./start on a free port with a fresh database made from schema.sql; stops it afterwards.</summary>
	public class ProgramFixture : IDisposable
	{
		public static readonly string Root = FindRoot();
		public static readonly string Web = Path.Combine(Root, "002_ObmeMex/src");
		public string Database { get; }
		public string BaseUrl { get; }
		public string LogFile { get; }
		/// <summary>The media server stand-in's URL (stubs/media), set for the run so tests can put files on it.</summary>
		public string MediaUrl { get; }
		private readonly Process _process;
		private readonly HttpClient _client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false }) { Timeout = TimeSpan.FromMinutes(3) };

		public ProgramFixture()
		{
			Database = Path.Combine(Path.GetTempPath(), "obmemex-test-" + Guid.NewGuid().ToString("N") + ".db");
			Sql(File.ReadAllText(Path.Combine(Root, "002_ObmeMex/src/App_Data/schema.sql")));
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			MediaUrl = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
			listener.Stop();
			BaseUrl = "http://127.0.0.1:" + port;
			LogFile = Path.ChangeExtension(Database, ".log");

			// setsid makes ./start the leader of its own process group, so stopping it stops all it started.
			var info = new ProcessStartInfo("setsid", "./start") { WorkingDirectory = Root, UseShellExecute = false };
			info.EnvironmentVariables["PORT"] = port.ToString();
			info.EnvironmentVariables["OBMEMEX_DB"] = Database;
			info.EnvironmentVariables["VpMediaServiceUrl"] = MediaUrl;
			_process = Process.Start(info);

			try
			{
				for (DateTime until = DateTime.Now.AddMinutes(3); ; Thread.Sleep(500))
				{
					if (_process.HasExited || DateTime.Now > until)
						throw new Exception("./start did not answer on " + BaseUrl);
					try
					{
						if (Get("/Error.aspx").StatusCode != HttpStatusCode.BadGateway)
							break;
					}
					catch (HttpRequestException)
					{
					}
				}
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		/// <summary>Runs SQL on the program's database with name/value parameter pairs; returns the last insert id.</summary>
		public int Sql(string sql, params object[] nameValuePairs)
		{
			return Convert.ToInt32(Scalar(sql + ";SELECT last_insert_rowid();", nameValuePairs));
		}

		public object Scalar(string sql, params object[] nameValuePairs)
		{
			using (var connection = new SqliteConnection("Data Source=" + Database))
			using (var command = new SqliteCommand(sql, connection))
			{
				connection.Open();
				for (int i = 0; i + 1 < nameValuePairs.Length; i += 2)
					command.Parameters.AddWithValue((string)nameValuePairs[i], nameValuePairs[i + 1] ?? DBNull.Value);
				return command.ExecuteScalar();
			}
		}

		/// <summary>The id of the site answering to host; true when this call created it (with its HTTP alias).</summary>
		public bool NewSite(string host, string code, out int siteId)
		{
			siteId = Convert.ToInt32(Scalar("SELECT Id FROM Site WHERE Name = @n", "@n", host) ?? 0L);
			if (siteId != 0)
				return false;
			siteId = Sql("INSERT INTO Site (Name, Code) VALUES (@n, @c)", "@n", host, "@c", code);
			Sql("INSERT INTO HttpAlias (SiteId, HttpAliasName, IsPrimary) VALUES (@s, @h, 1)", "@s", siteId, "@h", host);
			return true;
		}

		/// <summary>Adds a page with the default template to the site (title defaults to the name); sorted puts it after all pages so far.</summary>
		public int AddPage(int siteId, string name, string url, string title = null, int? parent = null, bool logIntoView = false, bool sorted = false)
		{
			return Sql("INSERT INTO Page (SiteId, Name, Title, Url, Template, ParentPageId, LogIntoView, SortOrder) VALUES (@s, @n, @t, @u, '~/Templates/Default.ascx', @pa, @l, CASE WHEN @o THEN (SELECT COUNT(*) FROM Page) ELSE 0 END)",
				"@s", siteId, "@n", name, "@t", title ?? name, "@u", url, "@pa", parent, "@l", logIntoView ? 1 : 0, "@o", sorted ? 1 : 0);
		}

		/// <summary>Adds a module instance to the page; path is "Folder/Name" under ~/Modules or a whole "~/....ascx" path,
		/// settings are name/value pairs, sorted puts it after all instances so far. Returns the instance id.</summary>
		public int AddModule(int pageId, string path, string pane = "ContentPane", int? parent = null, string title = null, bool sorted = false, params string[] settings)
		{
			if (!path.StartsWith("~/"))
				path = "~/Modules/" + path + ".ascx";
			int definition = Sql("INSERT INTO ModuleDefinition (Name, Path) VALUES (@n, @p)", "@n", Path.GetFileNameWithoutExtension(path), "@p", path);
			int id = Sql("INSERT INTO ModuleInstance (PageId, ModuleDefinitionId, ParentId, Pane, Title, SortOrder) VALUES (@pg, @d, @pa, @pn, @t, CASE WHEN @o THEN (SELECT COUNT(*) FROM ModuleInstance) ELSE 0 END)",
				"@pg", pageId, "@d", definition, "@pa", parent, "@pn", pane, "@t", title, "@o", sorted ? 1 : 0);
			for (int i = 0; i + 1 < settings.Length; i += 2)
				Sql("INSERT INTO ModuleInstanceSetting (ModuleInstanceId, Name, Value) VALUES (@m, @n, @v)", "@m", id, "@n", settings[i], "@v", settings[i + 1]);
			return id;
		}

		/// <summary>GETs the path on host, asserts 200 and the content type; returns the body.</summary>
		public string Body(string pathAndQuery, string host, string contentType = "text/html")
		{
			HttpResponseMessage response = Get(pathAndQuery, host);
			string body = response.Content.ReadAsStringAsync().Result;
			Assert.True(response.StatusCode == HttpStatusCode.OK, response.StatusCode + ": " + body);
			Assert.Equal(contentType, response.Content.Headers.ContentType.MediaType);
			return body;
		}

		/// <summary>Writes a file under the web root for the duration of a test (see Remove).</summary>
		public static string WebFile(string relativePath, string content)
		{
			string path = Path.Combine(Web, relativePath);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, content);
			return path;
		}

		/// <summary>Deletes the files and the folders under the web root that they leave empty.</summary>
		public static void Remove(params string[] paths)
		{
			foreach (string path in paths)
			{
				File.Delete(path);
				for (string dir = Path.GetDirectoryName(path); dir.Length > Web.Length && Directory.GetFileSystemEntries(dir).Length == 0; dir = Path.GetDirectoryName(dir))
					Directory.Delete(dir);
			}
		}

		public HttpResponseMessage Get(string pathAndQuery, string host = "localhost")
		{
			return Send(new HttpRequestMessage(HttpMethod.Get, BaseUrl + pathAndQuery), host);
		}

		public HttpResponseMessage Post(string pathAndQuery, HttpContent content, string host = "localhost")
		{
			return Send(new HttpRequestMessage(HttpMethod.Post, BaseUrl + pathAndQuery) { Content = content }, host);
		}

		public HttpResponseMessage Send(HttpRequestMessage request, string host)
		{
			request.Headers.Host = host;
			return _client.SendAsync(request).GetAwaiter().GetResult();
		}

		public void Dispose()
		{
			Process.Start("kill", "-TERM -- -" + _process.Id).WaitForExit();
			if (!_process.WaitForExit(20000))
				Process.Start("kill", "-KILL -- -" + _process.Id).WaitForExit();
			File.Delete(Database);
			File.Delete(LogFile);
		}

		private static string FindRoot()
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(dir, "start")))
				dir = Path.GetDirectoryName(dir.TrimEnd('/'));
			return dir;
		}
	}
}
