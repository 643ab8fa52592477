/*
 * Checks a measure point's consumption table: day rows that expand into hour rows, marks for
 * unreliable and calculated values, and incident and device event columns that depend on the
 * account's rights. It also covers month rows bounded by the reporting day and hour, readings
 * mode, period and type checks, and export. Apply posts the settings panel from a compact change
 * syntax, and Expand posts the row callback found in the markup, so nested grids open by chaining
 * Expand on the returned pages. Rows are found by their data-key, which Key formats from a
 * DateTime.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Rallatro.Web.Tests
{
	[Collection("Site")]
	public class MeasurePointConsumptionTableTests
	{
		private const string Url = "/Main/MeasurePointConsumptionTable.aspx?ObjectId=";
		/// <summary>
		/// Exact attributes of a cell marked unreliable; Calculated holds the mark for calculated
		/// values, and the tests find or count cells containing them.
		/// </summary>
		private const string Bad = "title=\"Данные недостоверны\" style=\"color:IndianRed;width:65px;text-decoration:underline;\"";
		private const string Calculated = "title=\"Данные рассчитаны\" style=\"color:SeaGreen;width:65px;font-style:italic;\"";
		private readonly SiteFixture site;

		public MeasurePointConsumptionTableTests(SiteFixture site)
		{
			this.site = site;
		}

		private static string Key(DateTime time)
		{
			// Matches the grid rows' data-key: midnight of a day becomes
			// yyyy-MM-ddT00:00:00.0000000.
			return time.ToString("yyyy-MM-dd'T'HH:mm:ss.fffffff");
		}

		private static string Date(int days)
		{
			return DateTime.Today.AddDays(days).ToString("yyyy-MM-dd");
		}

		/// <summary>Ячейки строки таблицы с ключом key (разметка td).</summary>
		private static string[] Cells(Page page, string grid, DateTime key)
		{
			// The search starts at this grid's table, so a row with the same key earlier on the
			// page is skipped; the row text ends at its first </tr>.
			var table = page.Html.Substring(page.Html.IndexOf(grid + "_T\""));
			var row = Regex.Match(table, "data-key=\"" + Key(key) + "\">(.*?)</tr>", RegexOptions.Singleline).Groups[1].Value;
			return Regex.Matches(row, "<td[^>]*>.*?</td>", RegexOptions.Singleline).Cast<Match>().Select(m => m.Value).ToArray();
		}

		/// <summary>Применение параметров панели: "id" снимает флажок, "id=значение" задает поле, "группа:id" выбирает переключатель.</summary>
		private static Page Apply(Browser browser, string url, Page page, params string[] changes)
		{
			var fields = new Dictionary<string, string> { [page.Name("applyButton")] = "Применить" };
			foreach (var change in changes)
			{
				// A change containing ':' is a radio choice even if it also has '=':
				// DataMode:readingsRadioButton posts the group name with DataMode replaced by
				// readingsRadioButton. A bare id posts an empty value, id=value posts value, and
				// the tests tick a box by giving its own full name as the value.
				string[] radio = change.Split(':'), field = change.Split('=');
				if (radio.Length > 1)
					fields[page.Name(radio[0])] = page.Name(radio[0]).Replace(radio[0], radio[1]);
				else
					fields[page.Name(field[0])] = field.Length > 1 ? field[1] : "";
			}
			return browser.Post(url, page, fields);
		}

		[Fact]
		public void Table_ShowsDaysExpandingToHours_WithIncidentsDeviceEventsAndMarkedValues()
		{
			var browser = site.SignedIn("admin");
			var page = browser.Get(Url + "1");
			var yesterday = DateTime.Today.AddDays(-1);

			Assert.Equal(new[] { -3, -2, -1, 0 }.Select(d => Key(DateTime.Today.AddDays(d))), page.Rows("consumptionGrid").Select(r => r.Key));
			Assert.Equal(yesterday.ToString("dd.MM.yyyy"), page.Rows("consumptionGrid")[2].Value[1]);
			foreach (var caption in new[] { "Котельная № 9 — Отопление", "T1, °C", "ΔP, мбар", "Работа, мин", "Нештатные ситуации</a>", "События устройства", "Описание" })
				Assert.Contains(caption, page.Html);
			var badDay = Cells(page, "consumptionGrid", yesterday);
			Assert.Equal(new[] { 2, 7 }, Enumerable.Range(0, badDay.Length).Where(i => badDay[i].Contains(Bad)));
			Assert.Equal(18, Cells(page, "consumptionGrid", yesterday.AddDays(-1)).Count(cell => cell.Contains(Calculated) && !cell.Contains("&nbsp;")));

			var hours = Expand(browser, Url + "1", page, yesterday);

			var rows = hours.Rows("hourDataGrid");
			Assert.Equal(Enumerable.Range(0, 24).Select(h => h.ToString("00") + ":00"), rows.Select(r => r.Value[0]));
			Assert.Equal(new[] { "", "" }, rows[3].Value.Skip(20));
			Assert.Equal(new[] { "3", "Отключение питания" }, rows[4].Value.Skip(20));
			Assert.Contains(Bad, Cells(hours, "hourDataGrid", yesterday.AddHours(3))[1]);
		}

		[Fact]
		public void Marks_FollowThePointAndTheTick_AndColumnsTheRights()
		{
			var admin = site.SignedIn("admin");
			var point = admin.Get(Url + "1");

			// With calculated data unticked and the period starting six days back, the fifth row's
			// 18 value columns show - instead of calculated values.
			var unticked = Apply(admin, Url + "1", point, "calculatedDataCheckBox", "startDateEdit=" + Date(-6));
			var hidden = site.SignedIn("admin").Get(Url + "2");
			var user = site.SignedIn("operator").Get(Url + "1").Html;

			Assert.Equal(Enumerable.Repeat("-", 18), unticked.Rows("consumptionGrid")[4].Value.Skip(2).Take(18));
			Assert.Equal("Выход параметра за границы", unticked.Rows("consumptionGrid")[1].Value[20]);
			Assert.Equal("-", hidden.Rows("consumptionGrid")[2].Value[2]);
			Assert.DoesNotContain("IndianRed", hidden.Html);
			Assert.DoesNotContain("Нештатные ситуации</a>", user);
			Assert.DoesNotContain("События устройства", user);
		}

		[Fact]
		public void ReportingDayAndHour_BoundTheNestedMonthDayAndHourRows()
		{
			var browser = site.SignedIn("admin");
			var page = browser.Get(Url + "7");

			// Ticks month and current and starts two months back; the second-to-last row is used,
			// keyed on the 1st of its month.
			var months = Apply(browser, Url + "7", page, "monthCheckBox=" + page.Name("monthCheckBox"), "currentCheckBox=" + page.Name("currentCheckBox"), "startDateEdit=" + DateTime.Today.AddMonths(-2).ToString("yyyy-MM-dd"));
			var rows = months.Rows("consumptionGrid");
			var completed = rows[rows.Count - 2];
			var month = DateTime.Parse(completed.Key);
			var days = Expand(browser, Url + "7", months, month).Rows("dayDataGrid").Select(r => r.Key).ToList();
			// This point's reporting month runs from the 25th of the keyed month to the 24th of
			// the next: the keyed 1st plus 24 days opens it, one month plus 23 days ends it. That
			// last day's hours run from 01:00 to 00:00 of the following day, 24 rows.
			var day = month.AddMonths(1).AddDays(23);
			// The day grid exists only inside the expanded month, so the month is expanded again
			// and the day row expanded on that page.
			var hours = Expand(browser, Url + "7", Expand(browser, Url + "7", months, month), day).Rows("hourDataGrid").Select(r => r.Key).ToList();

			Assert.Equal(month.ToString("MMMM yyyy", new System.Globalization.CultureInfo("ru-RU")) + " г.", completed.Value[1]);
			Assert.Equal(new[] { Key(month.AddDays(24)), Key(day) }, new[] { days.First(), days.Last() });
			Assert.Equal(new[] { Key(day.AddHours(1)), Key(day.AddDays(1)) }, new[] { hours.First(), hours.Last() });
			Assert.Equal(24, hours.Count);
		}

		[Fact]
		public void MonthOfTheLastTwoDays_ShowsTheMonthRow_AndItsDaysUpToToday()
		{
			var browser = site.SignedIn("admin");
			var page = browser.Get(Url + "1");
			var first = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);

			// Starting yesterday with month ticked makes the current month the last row; its days
			// run from the 1st to today, DateTime.Today.Day rows.
			var months = Apply(browser, Url + "1", page, "monthCheckBox=" + page.Name("monthCheckBox"), "startDateEdit=" + Date(-1));
			var days = Expand(browser, Url + "1", months, first).Rows("dayDataGrid").Select(r => r.Key);

			Assert.Equal(Key(first), months.Rows("consumptionGrid").Last().Key);
			Assert.Equal(Enumerable.Range(0, DateTime.Today.Day).Select(d => Key(first.AddDays(d))), days);
		}

		[Fact]
		public void NestedHourRows_PutEachValueUnderItsHeaderColumn()
		{
			var browser = site.SignedIn("admin");
			var page = browser.Get(Url + "4");
			// Maps each header caption to the column index in its sort link, so hour values are
			// looked up by caption rather than by position.
			var leaves = Regex.Matches(page.Html, "consumptionGrid&quot;,&quot;\\|SORT\\|(\\d+)&quot;\\)\">([^<]*)</a>").Cast<Match>().ToDictionary(m => m.Groups[2].Value, m => int.Parse(m.Groups[1].Value));

			var hour = Expand(browser, Url + "4", page, DateTime.Today.AddDays(-1)).Rows("hourDataGrid")[12].Value;

			Func<string, double> value = caption => double.Parse(hour[leaves[caption]], new System.Globalization.CultureInfo("ru-RU"));
			// ∑A+ must equal the sum of tariff columns 1 to 4 to 2 decimal places.
			Assert.Equal(Enumerable.Range(1, 4).Sum(t => value("A+ (Т" + t + "), кВт·ч")), value("∑A+, кВт·ч"), 2);
		}

		/// <summary>Раскрытие строки с ключом key (в любой вложенной таблице).</summary>
		private static Page Expand(Browser browser, string url, Page page, DateTime key)
		{
			// Takes target and argument from the __doPostBack call whose argument holds |EXP| and
			// the key, so rows of any nested grid can be opened; a missing row gives empty fields.
			var call = Regex.Match(page.Html, "__doPostBack\\(&quot;([^&]*)&quot;,&quot;([^&]*\\|EXP\\|" + Key(key) + ")&quot;\\)");
			return browser.Post(url, page, new Dictionary<string, string> { ["__EVENTTARGET"] = call.Groups[1].Value, ["__EVENTARGUMENT"] = call.Groups[2].Value });
		}

		[Fact]
		public void Readings_ShowTheTotalsFlat_RealOrRawForElectricity()
		{
			var browser = site.SignedIn("admin");
			var page = browser.Get(Url + "4");

			var real = Apply(browser, Url + "4", page, "DataMode:readingsRadioButton");
			var raw = Apply(browser, Url + "4", real, "DataKind:rawRadioButton");

			Assert.Equal(new[] { -3, -2, -1, 0 }.Select(d => DateTime.Today.AddDays(d).ToString("dd.MM.yyyy 00:00:00")), real.Rows("consumptionGrid").Select(r => r.Value[0]));
			Assert.DoesNotContain("|EXP|", real.Html);
			// Parses the first row's first value after removing no-break and ordinary spaces used
			// as thousand separators, with ru-RU's decimal comma.
			Func<Page, double> ap1 = p => double.Parse(p.Rows("consumptionGrid")[0].Value[1].Replace("\u00A0", "").Replace(" ", ""), new System.Globalization.CultureInfo("ru-RU"));
			// The raw value must be the real value divided by 40, within 0.01.
			Assert.InRange(ap1(raw), ap1(real) / 40 - 0.01, ap1(real) / 40 + 0.01);
			Assert.Contains("rawRadioButton", page.Html);
			Assert.DoesNotContain("rawRadioButton", browser.Get(Url + "1").Html);
		}

		[Fact]
		public void Apply_ChecksThePeriodAndTypes_AndExportDownloadsTheRows()
		{
			var browser = site.SignedIn("admin");
			var page = browser.Get(Url + "1");

			// A start of tomorrow is rejected, and unticking both day and hour leaves no data
			// type.
			var wrong = Apply(browser, Url + "1", page, "startDateEdit=" + Date(1));
			var none = Apply(browser, Url + "1", page, "dayCheckBox", "hourCheckBox");

			Assert.Equal("Период задан неверно. Проверьте правильность задания периода.", wrong.Message);
			Assert.Equal("Необходимо выбрать тип данных.", none.Message);
			// Each format is paired with the hex of its file's first four bytes, as
			// BitConverter.ToString writes them with the dashes removed.
			foreach (var format in new[] { "pdf:25504446", "xls:D0CF11E0", "xlsx:504B0304", "rtf:7B5C7274" }.Select(f => f.Split(':')))
			{
				var file = Export(browser, page, format[0]);
				Assert.Contains("filename*=UTF-8''" + Uri.EscapeDataString("Котельная № 9 — Отопление") + "." + format[0], file.Key);
				Assert.Equal(format[1], BitConverter.ToString(file.Value, 0, 4).Replace("-", ""));
			}
			var rtf = Encoding.ASCII.GetString(Export(browser, page, "rtf").Value);
			Assert.Equal(4, page.Rows("consumptionGrid").Count(row => rtf.Contains(row.Value[1])));
		}

		/// <summary>Выгрузка пунктом format меню экспорта: заголовок Content-Disposition и файл.</summary>
		private KeyValuePair<string, byte[]> Export(Browser browser, Page page, string format)
		{
			// Unlike Download.Export, redirects are followed, the argument may contain dots, and a
			// missing Content-Disposition header throws; the post always goes to point 1's URL, so
			// page must be point 1's.
			var form = page.Form();
			form["__EVENTTARGET"] = page.Target("exportMenu");
			form["__EVENTARGUMENT"] = Regex.Match(page.Html, "data-name=\"" + format + "\"[^>]*><a href=\"javascript:__doPostBack\\([^,]*,&#39;([\\d.]+)&#39;").Groups[1].Value;
			using (var client = new HttpClient(new HttpClientHandler { CookieContainer = browser.Cookies }) { BaseAddress = new Uri("http://127.0.0.1:" + site.Port) })
			using (var response = client.PostAsync(Url + "1", new FormUrlEncodedContent(form)).Result)
				return new KeyValuePair<string, byte[]>(string.Join(";", response.Content.Headers.GetValues("Content-Disposition")), response.Content.ReadAsByteArrayAsync().Result);
		}

		[Fact]
		public void FlatPointBadObjectIdOrMissingRight_EndWhereTheCodeSendsThem()
		{
			var browser = site.SignedIn("admin");

			Assert.Equal("/Main/MeasurePointList.aspx", browser.Get(Url + "8").Location);
			Assert.Contains("Rallatro.Web.MeasurePointConsumptionTable: Таблица потребления не доступна для квартирной точки учета.", File.ReadAllText(Directory.GetFiles(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "RALLATRO", "Logs"), "*.log").OrderBy(File.GetLastWriteTime).Last()));
			Assert.Equal("/Main/MeasurePointList.aspx", browser.Get(Url + "x").Location);
			Assert.Equal("/Main/MeasurePointList.aspx", browser.Get(Url + "99").Location);
			Assert.Contains("Учетная запись не обладает разрешением &quot;Просмотр данных&quot;", site.SignedIn("guest").Get(Url + "1").Html);
		}
	}
}
