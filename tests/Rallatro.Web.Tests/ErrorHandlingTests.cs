/*
 * Tests of error pages, logging and bug reports, checked through the files the site writes under
 * the common application data folder. WithSetting edits one appSettings key in the site's
 * Web.config, restarts the site and runs the action. In a finally block it then writes the
 * original file back and restarts again. Logged returns what the log files gained during an action
 * by reading each file from the length it had before.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Rallatro.Web.Tests
{
	[Collection("Site")]
	public class ErrorHandlingTests
	{
		private static readonly string Data = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
		private readonly SiteFixture site;

		public ErrorHandlingTests(SiteFixture site)
		{
			this.site = site;
		}

		/// <summary>Выполняет действие с измененной настройкой Web.config сайта и возвращает настройку.</summary>
		private void WithSetting(string key, string value, Action action)
		{
			var path = Path.Combine(SiteFixture.Root, "site", "Web.config");
			var original = File.ReadAllText(path);
			var config = XDocument.Parse(original);
			// Single requires exactly one add element with that key.
			config.Descendants("add").Single(a => (string)a.Attribute("key") == key).SetAttributeValue("value", value);
			config.Save(path);
			try
			{
				site.Restart();
				action();
			}
			finally
			{
				// The restore runs in finally, so a failing action does not leave the changed
				// setting for later tests.
				File.WriteAllText(path, original);
				site.Restart();
			}
		}

		private static string[] Files(string folder, string pattern)
		{
			var path = Path.Combine(Data, "RALLATRO", folder);
			// A missing folder counts as no files.
			return Directory.Exists(path) ? Directory.GetFiles(path, pattern) : new string[0];
		}

		/// <summary>Что действие добавило в журнал.</summary>
		private static string Logged(Action action)
		{
			// Each log's length is recorded first, so only text appended afterwards is read. Logs
			// created during the action are read from the start.
			var before = Files("Logs", "*.log").ToDictionary(f => f, f => new FileInfo(f).Length);
			action();
			return string.Concat(Files("Logs", "*.log").Select(f =>
			{
				long start;
				// FileShare.ReadWrite lets the file be read while the site still has it open for
				// writing.
				using (var reader = new StreamReader(new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
				{
					reader.BaseStream.Seek(before.TryGetValue(f, out start) ? start : 0, SeekOrigin.Begin);
					return reader.ReadToEnd();
				}
			}));
		}

		[Fact]
		public void KnownErrors_ShowTheirMessages()
		{
			var browser = new Browser(site);
			Assert.Contains("Запрашиваемая страница не найдена.", browser.Get("/Main/NoSuchPage.aspx").Html);

			var page = browser.Get("/Default.aspx");
			var refused = browser.Post("/Default.aspx", page, new Dictionary<string, string> { [page.Name("userNameTextBox")] = "<b>admin</b>", [page.Name("enterButton")] = "Войти" });
			// Markup in a form field is rejected by request validation with the framework's
			// message.
			Assert.Contains("A potentially dangerous Request.Form value was detected", refused.Html);

			browser.SignIn("operator", "operator");
			Assert.Contains("Нет разрешения на просмотр нештатных ситуаций.", browser.Get("/Main/IncidentCard.aspx?Id=1").Html);
		}

		/// <summary>Необработанная ошибка кода страницы: пункт панели навигации без обработки на сервере.</summary>
		private void UnhandledError()
		{
			var browser = new Browser(site);
			browser.SignIn("admin", "admin");
			var page = browser.Get("/Main/MeasurePointList.aspx");
			// Posting navigation bar item 0.1 raises an error that the page's code does not
			// handle.
			browser.Post("/Main/MeasurePointList.aspx", page, new Dictionary<string, string> { ["__EVENTTARGET"] = page.Target("navBar"), ["__EVENTARGUMENT"] = "0.1" });
		}

		[Fact]
		public void UnhandledError_IsLoggedWithFullInfo_AndReportedOnlyWithSendBugReport()
		{
			// Reports are counted first, so the check below proves none is written while
			// SendBugReport is off.
			int reports = Files("BugReports", "*.txt").Length;
			Assert.Contains("Необработанное исключение в приложении.", Logged(UnhandledError));
			Assert.Equal(reports, Files("BugReports", "*.txt").Length);

			WithSetting("SendBugReport", "true", UnhandledError);

			// The report with the newest write time is taken as the one just written.
			var report = File.ReadAllText(Files("BugReports", "*.txt").OrderBy(File.GetLastWriteTime).Last());
			foreach (var part in new[] { "Необработанное исключение в приложении.", "TableItem", "SessionID", "Адрес сервера ЛЭРС УЧЕТ", "Имя компьютера", "Rallatro.Web," })
				Assert.Contains(part, report);
		}

		[Fact]
		public void Log_HoldsMessagesWithClassNames_AndDebugLinesOnlyWithDebugLog()
		{
			Action call = () =>
			{
				using (var client = new System.Net.Http.HttpClient())
					client.PostAsync("http://127.0.0.1:" + site.Port + "/Api.asmx/GetMeasurePointList", new System.Net.Http.StringContent("{}", System.Text.Encoding.UTF8, "application/json")).Wait();
			};
			var logged = Logged(() => { call(); new Browser(site).SignIn("admin", "admin"); });
			// Without DebugLog, no debug lines appear in the log.
			Assert.DoesNotContain("[Отладка]", logged);
			Assert.Contains("[Сообщение] Rallatro.Web.Authorization: Вход в систему под именем: admin", logged);

			Assert.Contains("[Отладка] Rallatro.Web.Api.Api: RALLATRO API. Получение списка точек учета.", Logged(() => WithSetting("DebugLog", "true", call)));
		}
	}
}
