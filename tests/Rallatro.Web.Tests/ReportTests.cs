/*
 * Checks the consumption and system state reports by requesting ConsumptionReport.aspx with query
 * parameters and scraping the rendered pages. Url counts the period back in days from today, so
 * expected dates are computed the same way when the test runs. Rows flattens each positioned
 * report row into its cell texts joined by "|", and PageNumbers collects the page footers; tests
 * match report lines against these strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Rallatro.Web.Tests
{
	[Collection("Site")]
	public class ReportTests
	{
		private const string ReportUrl = "/Main/ConsumptionReport.aspx";
		/// <summary>
		/// Parses report totals with ru-RU number rules, in which the comma is the decimal
		/// separator.
		/// </summary>
		private static readonly System.Globalization.CultureInfo Russian = new System.Globalization.CultureInfo("ru-RU");
		private readonly SiteFixture site;

		public ReportTests(SiteFixture site)
		{
			this.site = site;
		}

		/// <summary>Адрес отчета, как его открывает окно формирования отчетов: период — сутки назад от сегодняшнего дня.</summary>
		private static string Url(int reportId, int entity, string ids, int dataType, int fromDays, int toDays)
		{
			// Example: Url(1, 0, "1,2", 4, 5, 1) asks for report 1, entity 0, objects 1 and 2,
			// data type 4, from five days ago to yesterday. Swapping fromDays and toDays gives a
			// start after the end.
			return string.Format("{0}?ReportType=0&ReportId={1}&ReportEntity={2}&ObjectIds={3}&DataType={4}&StartDate={5:yyyy-MM-dd}&EndDate={6:yyyy-MM-dd}",
				ReportUrl, reportId, entity, ids, dataType, DateTime.Today.AddDays(-fromDays), DateTime.Today.AddDays(-toDays));
		}

		/// <summary>Строки страниц отчета: тексты ячеек через "|".</summary>
		private static List<string> Rows(Page page)
		{
			// A row is a div whose style starts with position:relative and that holds only leaf
			// divs. Each leaf text is HTML-decoded and the cells are joined with "|", so an empty
			// cell leaves two bars side by side, as in "Склад|Нет точек учета||".
			return Regex.Matches(page.Html, "<div style=\"position:relative;[^\"]*\">((?:<div [^>]*>[^<]*</div>)*)</div>").Cast<Match>()
				.Select(row => string.Join("|", Regex.Matches(row.Groups[1].Value, "<div [^>]*>([^<]*)</div>").Cast<Match>().Select(cell => WebUtility.HtmlDecode(cell.Groups[1].Value)))).ToList();
		}

		private static string[] PageNumbers(Page page)
		{
			return Regex.Matches(page.Html, "class=\"report_page_number\"[^>]*>([^<]*)<").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
		}

		[Fact]
		public void ReportWindow_ListsTemplates_AndTwoNodesGiveOneReportWithContinuousPages()
		{
			var browser = site.SignedIn("reporter");
			// The report window script lists summary templates only for an account with report
			// rights: the reporter gets them and the operator gets none.
			Assert.Contains("SummaryReportList =  new Array({id:1,tt:'Сводный отчет по потреблению'});", browser.Get("/Main/NodeList.aspx").Html);
			Assert.DoesNotContain("SummaryReportList", site.SignedIn("operator").Get("/Main/NodeList.aspx").Html);
			// The HttpClient shares the browser's cookie container, so the JSON page method runs
			// as the signed-in reporter. The answer is the array wrapped in a "d" property.
			using (var client = new HttpClient(new HttpClientHandler { CookieContainer = browser.Cookies }))
				Assert.Equal("{\"d\":[{\"id\":2,\"tt\":\"Ведомость учета параметров\"}]}", client.PostAsync("http://127.0.0.1:" + site.Port + ReportUrl + "/GetReportTemplateList",
					new StringContent("{\"reportEntity\":1}", Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result);

			// Two nodes in one request must give a single report whose page numbers run across
			// both nodes.
			var page = browser.Get(Url(1, 0, "1,2", 4, 5, 1));
			var rows = Rows(page);

			Assert.Equal(new[] { "Страница 1 из 2", "Страница 2 из 2" }, PageNumbers(page));
			Assert.Equal(new[] { "Объект учета: Котельная № 9", "Объект учета: Котельная № 10" }, rows.Where(r => r.StartsWith("Объект учета")));
			Assert.Contains(string.Format("Период: с {0:dd.MM.yyyy} по {1:dd.MM.yyyy}, данные: суточные", DateTime.Today.AddDays(-5), DateTime.Today.AddDays(-1)), rows);
			// The five days from five days ago to yesterday give a header row, five daily rows and
			// the Итого row, which are the 7 rows after the Электроэнергия caption.
			var electricity = rows.SkipWhile(r => r != "Электроэнергия").Skip(1).Take(7).Select(r => r.Split('|')).ToList();
			Assert.Equal(new[] { "Дата", "A+, кВт·ч", "A-, кВт·ч", "R+, квар·ч", "R-, квар·ч" }, electricity[0]);
			Assert.Equal(DateTime.Today.AddDays(-5).ToString("dd.MM.yyyy"), electricity[1][0]);
			Assert.Equal("Итого", electricity[6][0]);
			// The total must equal the sum of the five daily A+ values, to two decimal places.
			Assert.Equal(electricity.Skip(1).Take(5).Sum(r => double.Parse(r[1], Russian)), double.Parse(electricity[6][1], Russian), 2);

			// A single day, from yesterday to yesterday, must give 24 rows whose first cell is a
			// date with a whole hour.
			var hours = Rows(browser.Get(Url(2, 1, "3", 2, 1, 1)));
			Assert.Equal(24, hours.Count(r => Regex.IsMatch(r, "^\\d\\d\\.\\d\\d\\.\\d{4} \\d\\d:00\\|")));
			// Posting the export button back from the first report page returns the PDF bytes,
			// read as text only to check the header.
			Assert.StartsWith("%PDF", browser.Post(Url(1, 0, "1,2", 4, 5, 1), page, new Dictionary<string, string> { [page.Name("exportButton")] = "Экспорт в PDF" }).Html);
		}

		[Fact]
		public void EntityWithoutData_GivesTheInfoMessage_AndTheOthersTheReport()
		{
			var browser = site.SignedIn("admin");
			// Object 4 has no daily data in the period. The message window replaces the report
			// pages, and Name returns "" because no export button field is rendered.
			var empty = browser.Get(Url(1, 0, "4", 4, 5, 1));
			// Of points 6 and 5, one has no data: it is named in the message while the report
			// keeps the other.
			var mixed = browser.Get(Url(2, 1, "6,5", 4, 5, 1));

			Assert.StartsWith("Объект учета: Склад. Нет данных (суточные) за период с ", empty.Message);
			Assert.DoesNotContain("report_page", empty.Html);
			Assert.Equal("", empty.Name("exportButton"));
			Assert.StartsWith("Точка учета: Котельная № 10 — Пар. Нет данных", mixed.Message);
			Assert.Equal(new[] { "Страница 1 из 1" }, PageNumbers(mixed));
			Assert.Contains("Точка учета: Котельная № 10 — Газ", Rows(mixed));
			// fromDays 1 and toDays 5 put the start four days after the end, which the site
			// refuses.
			Assert.Contains("Период задан неверно.", browser.Get(Url(1, 0, "1", 4, 1, 5)).Message);
		}

		[Fact]
		public void SystemState_ShowsEveryNodeAndPoint_OnlyForAdministratorsWithTheReportRight()
		{
			var browser = site.SignedIn("admin");
			Assert.Contains("<li class=\"dxm-item\" data-name=\"SystemStateReport\"><a href=\"/Main/ConsumptionReport.aspx?ReportType=1\"", browser.Get("/Main/NodeList.aspx").Html);
			var rows = Rows(browser.Get(ReportUrl + "?ReportType=1"));

			Assert.Equal("Состояние системы", rows[0]);
			Assert.Contains(rows, r => Regex.IsMatch(r, "^Котельная № 9\\|ХВС\\|Ошибка\\|\\d\\d\\.\\d\\d\\.\\d{4} \\d\\d:00$"));
			Assert.Contains("Котельная № 10|Пар|Нет данных|Нет данных", rows);
			Assert.Contains("Склад|Нет точек учета||", rows);
			// The footer counts add up to the point count: 1 + 5 + 1 + 1 = 8.
			Assert.Equal("Точек учета: 8; Нет данных: 1, Норма: 5, Предупреждение: 1, Ошибка: 1", rows.Last());

			var reporter = site.SignedIn("reporter");
			// The reporter sees the system state menu item disabled and is also refused when
			// opening its URL directly.
			Assert.Contains("<li class=\"dxm-item dxm-disabled\" data-name=\"SystemStateReport\">", reporter.Get("/Main/NodeList.aspx").Html);
			Assert.Contains("Нет разрешения на формирование отчета о состоянии системы.", reporter.Get(ReportUrl + "?ReportType=1").Html);
			Assert.Contains("Нет разрешения на формирование отчетов.", site.SignedIn("operator").Get(Url(1, 0, "1", 4, 5, 1)).Html);
		}
	}
}
