using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Xunit;

namespace Rallatro.Web.Tests
{
	/// <summary>Сайт, запущенный run.sh на свободном порту на время тестов.</summary>
	public sealed class SiteFixture : IDisposable
	{
		public SiteFixture()
		{
			// Binding to port 0 lets the OS pick a free port. It is released at once so the site
			// can take it.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			// One data file per port; it is recopied from the site's bin folder on each start, so
			// changes made by tests do not carry over to the next run.
			DataFile = Path.Combine(Path.GetTempPath(), "ServerData-" + Port + ".xml");
			File.Copy(Path.Combine(Root, "site", "bin", "ServerData.xml"), DataFile, true);
			// Run waits for run.sh to exit, so the script must return once the site is up.
			Run(Port.ToString());
		}

		public int Port { get; }

		/// <summary>Копия файла данных сервера, которую читает сайт: тест может изменить в ней данные точек учета.</summary>
		public string DataFile { get; }

		public static string Root
		{
			get
			{
				var dir = AppDomain.CurrentDomain.BaseDirectory;
				// Walks up from the test output folder; run.sh must exist in some ancestor
				// directory.
				while (!File.Exists(Path.Combine(dir, "run.sh")))
					dir = Path.GetDirectoryName(dir);
				return dir;
			}
		}

		public void Dispose()
		{
			// The site is stopped before its data file is deleted.
			Run("stop");
			File.Delete(DataFile);
		}

		/// <summary>Браузер, вошедший в систему под учетной записью с паролем, равным имени.</summary>
		public Browser SignedIn(string login)
		{
			var browser = new Browser(this);
			browser.SignIn(login, login);
			return browser;
		}

		/// <summary>Перезапускает сайт на том же порту (например, после изменения Web.config).</summary>
		public void Restart()
		{
			Run("stop");
			Run(Port.ToString());
		}

		private void Run(string argument)
		{
			var start = new ProcessStartInfo("/bin/sh", "run.sh " + argument) { WorkingDirectory = Root, UseShellExecute = false };
			// The site is told its data file through this variable; every start and stop gets the
			// same one.
			start.EnvironmentVariables["RALLATRO_SERVER_DATA"] = DataFile;
			using (var process = Process.Start(start))
				process.WaitForExit();
		}
	}

	/// <summary>
	/// One site is shared by every test class marked [Collection("Site")], and those classes run
	/// one at a time.
	/// </summary>
	[CollectionDefinition("Site")]
	public class SiteCollection : ICollectionFixture<SiteFixture> { }

	/// <summary>Ответ сайта на запрос.</summary>
	public class Page
	{
		public HttpStatusCode Status;
		public string Location;
		public string Html;

		/// <summary>Поля формы страницы, которые браузер отправит обратно: скрытые поля, текстовые поля и отмеченные флажки.</summary>
		public Dictionary<string, string> Form()
		{
			var form = new Dictionary<string, string>();
			foreach (Match input in Regex.Matches(Html, "<input [^>]*>"))
			{
				string name = Attribute(input.Value, "name"), type = Attribute(input.Value, "type");
				// Like a browser: submit buttons and unchecked boxes are not sent; a clicked
				// button is added by the caller.
				if (name == null || type == "submit" || ((type == "checkbox" || type == "radio") && !input.Value.Contains("checked")))
					continue;
				form[name] = WebUtility.HtmlDecode(Attribute(input.Value, "value") ?? "");
			}
			foreach (Match select in Regex.Matches(Html, "<select [^>]*name=\"([^\"]+)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
			{
				var option = Regex.Match(select.Groups[2].Value, "<option [^>]*selected=\"selected\"[^>]*>");
				// With nothing selected, the first option is posted, as a browser would.
				if (!option.Success)
					option = Regex.Match(select.Groups[2].Value, "<option [^>]*>");
				form[WebUtility.HtmlDecode(select.Groups[1].Value)] = WebUtility.HtmlDecode(Attribute(option.Value, "value") ?? "");
			}
			return form;
		}

		/// <summary>Строки данных таблицы: ключ строки и тексты ее ячеек (без разметки).</summary>
		public List<KeyValuePair<string, string[]>> Rows(string gridId)
		{
			// Takes the first table whose id ends in gridId + "_T"; if there is none, no rows are
			// returned.
			var table = Regex.Match(Html, "id=\"[^\"]*" + gridId + "_T\".*?</table>", RegexOptions.Singleline).Value;
			// Only data rows (dxgvDataRow) are kept; header and empty-grid rows are skipped.
			return Regex.Matches(table, "<tr class=\"dxgvDataRow[^\"]*\"[^>]*data-key=\"([^\"]*)\"[^>]*>(.*?)</tr>", RegexOptions.Singleline).Cast<Match>()
				.Select(row => new KeyValuePair<string, string[]>(row.Groups[1].Value, Regex.Matches(row.Groups[2].Value, "<td[^>]*>(.*?)</td>", RegexOptions.Singleline).Cast<Match>()
					.Select(cell => WebUtility.HtmlDecode(Regex.Replace(cell.Groups[1].Value, "<[^>]+>", "")).Trim()).ToArray()))
				.ToList();
		}

		/// <summary>Имя поля формы элемента управления с заданным ID.</summary>
		public string Name(string id)
		{
			// Matches a name ending in "$" + id; returns "" when there is none.
			return WebUtility.HtmlDecode(Regex.Match(Html, "name=\"([^\"]*\\$" + id + ")\"").Groups[1].Value);
		}

		/// <summary>Имя элемента управления с заданным ID в вызовах __doPostBack страницы.</summary>
		public string Target(string id)
		{
			// The target is quoted with an encoded quote, so the name itself cannot contain '&'.
			return Regex.Match(Html, "__doPostBack\\((?:&#39;|&quot;)([^&]*\\$" + id + ")(?:&#39;|&quot;)").Groups[1].Value;
		}

		/// <summary>Текст сообщения окна сообщений, если оно показано.</summary>
		public string Message
		{
			get
			{
				var window = Regex.Match(Html, "class=\"popup message_window\"( style=\"display:none;\")?.*?class=\"message_text\">(.*?)</td>", RegexOptions.Singleline);
				// A hidden window gives null; a page without a message window gives "".
				return window.Groups[1].Success ? null : window.Groups[2].Value;
			}
		}

		private static string Attribute(string tag, string name)
		{
			// The leading space keeps "name" from matching inside "data-name".
			var match = Regex.Match(tag, " " + name + "=\"([^\"]*)\"");
			return match.Success ? match.Groups[1].Value : null;
		}
	}

	/// <summary>Браузер: хранит cookies, не следует перенаправлениям сам.</summary>
	public class Browser
	{
		private readonly HttpClient client;

		public Browser(SiteFixture site)
		{
			Cookies = new CookieContainer();
			// Redirects are not followed, so tests see the 302 and its Location.
			client = new HttpClient(new HttpClientHandler { CookieContainer = Cookies, AllowAutoRedirect = false }) { BaseAddress = new Uri("http://127.0.0.1:" + site.Port) };
		}

		public CookieContainer Cookies { get; }

		public Page Get(string url)
		{
			return Send(new HttpRequestMessage(HttpMethod.Get, url));
		}

		/// <summary>Обратная отправка формы страницы с измененными полями.</summary>
		public Page Post(string url, Page page, IDictionary<string, string> changes)
		{
			var form = page.Form();
			foreach (var change in changes)
				form[change.Key] = change.Value;
			return Send(new HttpRequestMessage(HttpMethod.Post, url) { Content = new FormUrlEncodedContent(form) });
		}

		/// <summary>Вход в систему через форму входа; возвращает ответ на отправку формы.</summary>
		public Page SignIn(string login, string password, bool remember = false, string url = "/Default.aspx")
		{
			var page = Get(url);
			var fields = new Dictionary<string, string>
			{
				[page.Name("userNameTextBox")] = login,
				[page.Name("passwordTextBox")] = password,
				[page.Name("enterButton")] = "Войти"
			};
			if (remember)
				fields[page.Name("rememberPasswordCheckBox")] = page.Name("rememberPasswordCheckBox");
			return Post(url, page, fields);
		}

		private Page Send(HttpRequestMessage request)
		{
			using (var response = client.SendAsync(request).Result)
				return new Page
				{
					Status = response.StatusCode,
					Location = response.Headers.Location == null ? null : response.Headers.Location.OriginalString,
					Html = response.Content.ReadAsStringAsync().Result
				};
		}
	}
}
