/*
 * Tests of the consumption table page for object 1: default grid rows, hour details when a row is
 * expanded, the Apply panel with its data-type check boxes and period cookies, file export, and
 * the filling of missing time steps. The page tests run against the shared site through a
 * signed-in Browser and post back forms built from the page fetched first. FillMissing works
 * without the site: it plants tables in NodeConsumptionData's private consumptionData field by
 * reflection and calls its private GenerateMissingConsumptions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Rallatro.Data;
using Rallatro.Interop;
using Xunit;

namespace Rallatro.Web.Tests
{
	[Collection("Site")]
	public class ConsumptionTableTests
	{
		private const string Url = "/Main/ConsumptionTable.aspx?ObjectId=1";
		private const string Panel = "ctl00$LeftColumnContent$paramsBar$ctl00$panel$";
		private static readonly CultureInfo Russian = new CultureInfo("ru-RU");
		private readonly SiteFixture site;

		public ConsumptionTableTests(SiteFixture site)
		{
			this.site = site;
		}

		/// <summary>
		/// By default, formats the date as dd.MM.yyyy in ru-RU, as shown in the grid.
		/// </summary>
		private static string Day(int days, string format = "dd.MM.yyyy")
		{
			return DateTime.Today.AddDays(days).ToString(format, Russian);
		}

		[Fact]
		public void Table_ShowsDaysOfTheLastThreeDays_WithBandsFormattedValuesAndHourDetails()
		{
			var browser = site.SignedIn("admin");
			var page = browser.Get(Url);
			var days = page.Rows("consumptionGrid");

			Assert.Contains("titleLabel\">Котельная № 9<", page.Html);
			// The default period runs from three days back through today, with one row per day and
			// its date in column 1.
			Assert.Equal(new[] { Day(-3), Day(-2), Day(-1), Day(0) }, days.Select(r => r.Value[1]));
			// Values show two decimals with a comma separator.
			Assert.Matches("^\\d\\d,\\d\\d$", days[0].Value[2]);
			// Today's row has no data, so every value cell after the date shows a dash.
			Assert.All(days[3].Value.Skip(2), text => Assert.Equal("-", text));
			foreach (var caption in new[] { ">Отопление<", ">Температура<", ">Электроэнергия<", ">Реактивная электроэнергия<", ">Небаланс масс<", "T1, °C", "M1, т", "∑R+, квар·ч", "ГВС, %" })
				Assert.Contains(caption, page.Html);

			// Expanding a row posts the grid's event with "|EXP|" plus that row's key.
			var expanded = browser.Post(Url, page, new Dictionary<string, string> { ["__EVENTTARGET"] = page.Target("consumptionGrid"), ["__EVENTARGUMENT"] = "|EXP|" + days[1].Key });
			var hours = expanded.Rows("hourDataGrid");

			// The hour grid lists 24 rows, from 00:00 to 23:00.
			Assert.Equal(Enumerable.Range(0, 24).Select(h => h.ToString("00") + ":00"), hours.Select(r => r.Value[0]));
			// The 10:00 and 11:00 rows show dashes, while 09:00 has a value.
			Assert.Equal(new[] { "-", "-" }, hours.Skip(10).Take(2).Select(r => r.Value[1]));
			Assert.NotEqual("-", hours[9].Value[1]);
		}

		[Fact]
		public void Apply_ReadsEachTypeAndAllFour_SavesThePeriod_AndChecksTheInput()
		{
			var browser = site.SignedIn("admin");
			var page = browser.Get(Url);
			var boxes = new[] { "monthCheckBox", "dayCheckBox", "hourCheckBox", "currentCheckBox" };
			Func<string[], string, string, Page> apply = (ticked, start, end) =>
			{
				// A ticked box posts its own name as its value, and an unticked one posts an empty
				// string.
				var fields = boxes.ToDictionary(box => Panel + box, box => ticked.Contains(box) ? Panel + box : "");
				fields[Panel + "startDateEdit"] = start;
				fields[Panel + "endDateEdit"] = end;
				fields[Panel + "applyButton"] = "Применить";
				return browser.Post(Url, page, fields);
			};
			string from = Day(-2, "yyyy-MM-dd"), to = Day(-1, "yyyy-MM-dd");
			// First and last row labels expected for each type over days -2 and -1. Months show as
			// the full ru-RU month name and year plus " г.", hours run from 00:00 to 23:00, and
			// current data ends at 23:30:00.
			var expected = new Dictionary<string, string[]>
			{
				["monthCheckBox"] = new[] { DateTime.Today.AddDays(-2).ToString("MMMM yyyy", Russian) + " г.", DateTime.Today.AddDays(-1).ToString("MMMM yyyy", Russian) + " г." },
				["dayCheckBox"] = new[] { Day(-2), Day(-1) },
				["hourCheckBox"] = new[] { Day(-2) + " 00:00", Day(-1) + " 23:00" },
				["currentCheckBox"] = new[] { Day(-2) + " 00:00:00", Day(-1) + " 23:30:00" }
			};

			foreach (var type in expected)
			{
				var rows = apply(new[] { type.Key }, from, to).Rows("consumptionGrid").Select(r => r.Value[0]).ToList();
				// Only the first and last rows are compared. When both days fall in one month, the
				// two expected month labels are the same.
				Assert.Equal(type.Value, new[] { rows.First(), rows.Last() });
			}
			var all = apply(boxes, from, to);
			// With all four types ticked, column 1 holds one row per distinct month of the period.
			Assert.Equal(expected["monthCheckBox"].Distinct(), all.Rows("consumptionGrid").Select(r => r.Value[1]));
			// Applying saves the period in the StartDate and EndDate cookies as yyyyMMdd.
			var cookies = browser.Cookies.GetCookies(new Uri("http://127.0.0.1:" + site.Port));
			Assert.Equal(Day(-2, "yyyyMMdd"), cookies["StartDate"].Value);
			Assert.Equal(Day(-1, "yyyyMMdd"), cookies["EndDate"].Value);

			// A start after the end is refused with a message, and so is a post with no type
			// ticked.
			Assert.Equal("Период задан неверно. Проверьте правильность задания периода.", apply(boxes, to, from).Message);
			Assert.Equal("Необходимо выбрать тип данных.", apply(new string[0], from, to).Message);
		}

		[Fact]
		public async Task Export_DownloadsPdfXlsXlsxAndRtfOfTheRowsShown()
		{
			var browser = site.SignedIn("admin");
			var page = browser.Get(Url);
			var formats = new[] { "pdf", "xls", "xlsx", "rtf" };
			// Expected leading characters of each downloaded file, paired by index with formats.
			var magic = new[] { "%PDF", "\xD0\xCF\x11\xE0", "PK\x03\x04", "{\\rtf" };

			// This client shares the browser's cookies, so each download runs in the signed-in
			// session. Each export posts the menu's event with the item index as its argument.
			using (var client = new HttpClient(new HttpClientHandler { CookieContainer = browser.Cookies }))
				for (var i = 0; i < formats.Length; i++)
				{
					var form = page.Form();
					form["__EVENTTARGET"] = page.Target("exportMenu");
					form["__EVENTARGUMENT"] = i.ToString();
					using (var response = await client.PostAsync("http://127.0.0.1:" + site.Port + Url, new FormUrlEncodedContent(form)))
					{
						// A single-byte code page turns every byte into one char, so the binary
						// signatures and the ASCII dates can be matched as text.
						var file = Encoding.GetEncoding(28591).GetString(await response.Content.ReadAsByteArrayAsync());
						Assert.Equal("Котельная № 9." + formats[i], response.Content.Headers.ContentDisposition.FileNameStar);
						Assert.StartsWith(magic[i], file);
						if (formats[i] == "xls" || formats[i] == "rtf")
							Assert.All(new[] { Day(-3), Day(-2), Day(-1), Day(0) }, day => Assert.Contains(day, file));
					}
				}
		}

		[Fact]
		public void WithoutTheRight_ShowsTheErrorPage_AndBadObjectsLeaveThePage()
		{
			var browser = site.SignedIn("admin");

			Assert.Contains("Учетная запись не обладает разрешением &quot;Просмотр данных&quot;", site.SignedIn("reporter").Get(Url).Html);
			// A non-numeric ObjectId redirects to the list, while an unknown numeric one stays on
			// the page and shows the not-found message.
			Assert.Equal("/Main/MeasurePointList.aspx", browser.Get("/Main/ConsumptionTable.aspx?ObjectId=x").Location);
			Assert.Contains("Объект учета не найден (ID 999).", browser.Get("/Main/ConsumptionTable.aspx?ObjectId=999").Html);
		}

		/// <summary>Таблицы потребления после заполнения пропущенных отметок времени за период.</summary>
		private static Dictionary<string, List<DateTime>> FillMissing(DateTime start, DateTime end, params string[] tableNames)
		{
			// Each table gets one real row at 05:30 on the start day, which the fill must keep
			// beside the generated steps.
			var tables = tableNames.Select(name => new DataTable(name) { Columns = { { "DataDate", typeof(DateTime) }, { "Value", typeof(float) } } }).ToArray();
			foreach (var table in tables)
				table.Rows.Add(start.AddHours(5.5), 1f);
			var data = new NodeConsumptionData(1);
			var flags = BindingFlags.Instance | BindingFlags.NonPublic;
			// The helper reaches a private field and a private method by name, so renaming either
			// one breaks it.
			typeof(NodeConsumptionData).GetField("consumptionData", flags).SetValue(data, new NodeConsumptionResponse { Consumption = tables });
			typeof(NodeConsumptionData).GetMethod("GenerateMissingConsumptions", flags).Invoke(data, new object[] { start, end });
			// Sorting the dates makes the comparison independent of the order in which generated
			// rows were added.
			return tables.ToDictionary(t => t.TableName, t => t.Rows.Cast<DataRow>().Select(r => (DateTime)r["DataDate"]).OrderBy(d => d).ToList());
		}

		[Fact]
		public void MissingRows_FillEveryStepOfThePeriod_KeepingTheRowsThatCame()
		{
			// The period runs from 30 Jan to 1 Mar 2026 23:59:59: 2 days of January, 28 of
			// February and 1 of March, 31 days in all.
			DateTime start = new DateTime(2026, 1, 30), end = new DateTime(2026, 3, 1, 23, 59, 59);
			var filled = FillMissing(start, end, "Month", "Day", "Hour", "Current");

			// Month steps start from the first of the start month (1 Jan, 1 Feb, 1 Mar), beside
			// the kept 05:30 row.
			Assert.Equal(new[] { new DateTime(2026, 1, 1), new DateTime(2026, 1, 30, 5, 30, 0), new DateTime(2026, 2, 1), new DateTime(2026, 3, 1) }, filled["Month"]);
			// 31 daily steps plus the kept row.
			Assert.Equal(31 + 1, filled["Day"].Count);
			Assert.Equal(new DateTime(2026, 3, 1), filled["Day"].Last());
			// 31 × 24 = 744 hourly steps plus the kept row, the last one at 23:00 on 1 Mar.
			Assert.Equal(31 * 24 + 1, filled["Hour"].Count);
			Assert.Equal(new DateTime(2026, 3, 1, 23, 0, 0), filled["Hour"].Last());
			// Current matches Hour when both are filled. When Current is alone it keeps only its
			// real row. Next to Month, its third row falls on 28 Feb.
			Assert.Equal(filled["Hour"], filled["Current"]);
			Assert.Equal(new[] { new DateTime(2026, 1, 30, 5, 30, 0) }, FillMissing(start, end, "Current")["Current"]);
			Assert.Equal(new DateTime(2026, 2, 28), FillMissing(start, end, "Month", "Current")["Current"][2]);
		}
	}
}
