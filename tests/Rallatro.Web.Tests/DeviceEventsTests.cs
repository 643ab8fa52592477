/*
 * Tests of the device events page for object 1: the event grid for the default period and for
 * applied periods, the four exports, and the messages or redirects for a point without a device,
 * bad IDs and a missing right. Rows parses the grid's data rows from the HTML by regex. Apply
 * posts a period on the form of the page it is given, so several posts can start from the same
 * page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace Rallatro.Web.Tests
{
	[Collection("Site")]
	public class DeviceEventsTests
	{
		private const string Url = "/Main/DeviceEvents.aspx?ObjectId=1";
		private readonly SiteFixture site;

		public DeviceEventsTests(SiteFixture site)
		{
			this.site = site;
		}

		/// <summary>Тексты ячеек строк таблицы событий (строки без ключа).</summary>
		private static IEnumerable<string[]> Rows(Page page)
		{
			// Narrows the HTML to the table whose id ends in deviceEventsGrid_T, up to its first
			// closing table tag.
			var table = Regex.Match(page.Html, "id=\"[^\"]*deviceEventsGrid_T\".*?</table>", RegexOptions.Singleline).Value;
			// Cell text is HTML-decoded and trimmed, so an empty cell, such as the power event's
			// missing end time, gives "".
			return Regex.Matches(table, "<tr class=\"dxgvDataRow[^>]*>(.*?)</tr>", RegexOptions.Singleline).Cast<Match>()
				.Select(row => Regex.Matches(row.Groups[1].Value, "<td[^>]*>(.*?)</td>").Cast<Match>().Select(cell => WebUtility.HtmlDecode(cell.Groups[1].Value).Trim()).ToArray());
		}

		private static Page Apply(Browser browser, Page page, DateTime start, DateTime end)
		{
			return browser.Post(Url, page, new Dictionary<string, string>
			{
				[page.Name("startDateEdit")] = start.ToString("yyyy-MM-dd"),
				[page.Name("endDateEdit")] = end.ToString("yyyy-MM-dd"),
				[page.Name("applyButton")] = "Применить"
			});
		}

		[Fact]
		public void Events_OfThePeriod_WithArchiveAndLeadIn_AndApplyChecksThePeriod()
		{
			var browser = site.SignedIn("admin");
			var page = browser.Get(Url);
			string day1 = DateTime.Today.AddDays(-1).ToString("dd.MM.yyyy"), day2 = DateTime.Today.AddDays(-2).ToString("dd.MM.yyyy");

			// All three posts reuse the first page's form state, so none depends on the one
			// before.
			var oneDay = Apply(browser, page, DateTime.Today.AddDays(-1), DateTime.Today.AddDays(-1));
			var none = Apply(browser, page, DateTime.Today, DateTime.Today);
			var wrong = Apply(browser, page, DateTime.Today, DateTime.Today.AddDays(-1));

			Assert.Contains(">Котельная № 9 — Отопление<", page.Html);
			// The default period holds two events, oldest first, with the cells in grid column
			// order.
			Assert.Equal(new[]
			{
				new[] { day2 + " 10:00", day2 + " 11:30", "Нештатные ситуации", "1", "12", "Обрыв датчика температуры" },
				new[] { day1 + " 04:00", "", "Питание", "общ.", "3", "Отключение питания" }
			}, Rows(page));
			// A valid period leaves no message.
			Assert.Null(oneDay.Message);
			Assert.Equal(new[] { "Отключение питания" }, Rows(oneDay).Select(row => row[5]));
			Assert.Empty(Rows(none));
			Assert.StartsWith("Период задан неверно.", wrong.Message);
		}

		[Fact]
		public void Export_DownloadsTheRows()
		{
			var browser = site.SignedIn("admin");
			var page = browser.Get(Url);

			// In xlsx, the cell texts are read from the shared strings part.
			var xlsx = Download.Export(site, browser, Url, page, "xlsx").Entry("xl/sharedStrings.xml");
			var rtf = Download.Export(site, browser, Url, page, "rtf");
			var xls = Download.Export(site, browser, Url, page, "xls");
			var pdf = Download.Export(site, browser, Url, page, "pdf");

			foreach (var text in new[] { "Нештатные ситуации", "Обрыв датчика температуры", "Питание", "общ.", "Отключение питания" })
				Assert.Contains(text, xlsx);
			// The rtf file name is sent in the UTF-8'' extended form, with the title
			// percent-escaped.
			Assert.Contains("filename*=UTF-8''" + Uri.EscapeDataString("Котельная № 9 — Отопление") + ".rtf", rtf.Disposition);
			Assert.StartsWith("{\\rtf", rtf.Text);
			Assert.Equal(new byte[] { 0xD0, 0xCF, 0x11, 0xE0 }, xls.Data.Take(4));
			Assert.StartsWith("%PDF", pdf.Text);
		}

		[Fact]
		public void PointWithoutDevice_MissingRightOrBadObjectId_EndsWhereTheCodeSendsIt()
		{
			var browser = site.SignedIn("admin");

			// Object 3 has no device, so the page shows the setup message instead of redirecting.
			Assert.Contains("У выбранной точки учета не задано устройство. Настройте устройство в свойствах точки учета.", browser.Get("/Main/DeviceEvents.aspx?ObjectId=3").Html);
			Assert.Equal("/Main/MeasurePointList.aspx", browser.Get("/Main/DeviceEvents.aspx?ObjectId=x").Location);
			Assert.Equal("/Main/MeasurePointList.aspx", browser.Get("/Main/DeviceEvents.aspx?ObjectId=99").Location);
			Assert.Contains("Учетная запись не обладает разрешением &quot;Просмотр архива событий устройства&quot;", site.SignedIn("operator").Get(Url).Html);
		}
	}
}
