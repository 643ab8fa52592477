/*
 * Checks a measure point's consumption graph: one pane per parameter group with its Y-axis title,
 * the X labels of the default days, points drawn per series, and redrawing for each data type
 * after apply. Panes, Points and LabelsX read these from the chart's SVG markup in the returned
 * HTML, and Apply posts the chosen data type and an optional period. A reversed period, an end
 * month not after the start, no data type, a flat point, a bad id and a missing right are covered
 * too, two of them through the newest log file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Rallatro.Web.Tests
{
	[Collection("Site")]
	public class MeasurePointConsumptionGraphTests
	{
		private const string Url = "/Main/MeasurePointConsumptionGraph.aspx?ObjectId=";
		private readonly SiteFixture site;

		public MeasurePointConsumptionGraphTests(SiteFixture site)
		{
			this.site = site;
		}

		/// <summary>Заголовки осей Y (по одной на область графика).</summary>
		private static string[] Panes(Page page)
		{
			return Regex.Matches(page.Html, "<text [^>]*rotate[^>]*>([^<]*)</text>").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
		}

		/// <summary>Число точек линии серии.</summary>
		private static int Points(Page page, string series)
		{
			// Counts space-separated coordinate pairs over every polyline titled with the series,
			// so a line drawn in pieces counts whole; Regex.Escape is needed because names such as
			// A+ (Т1) hold pattern characters.
			return Regex.Matches(page.Html, "<polyline [^>]*points=\"([^\"]*)\"[^>]*><title>" + Regex.Escape(series) + "</title>").Cast<Match>().Sum(m => m.Groups[1].Value.Split(' ').Length);
		}

		/// <summary>Подписи оси X.</summary>
		private static string[] LabelsX(Page page)
		{
			// Skip(1) drops the first middle-anchored text, and Distinct keeps each label once
			// even if it appears on more than one axis.
			return Regex.Matches(page.Html, "<text [^>]*text-anchor=\"middle\">([^<]*)</text>").Cast<Match>().Skip(1).Select(m => m.Groups[1].Value).Distinct().ToArray();
		}

		private static Page Apply(Browser browser, string url, Page page, string type, string start = null, string end = null)
		{
			var group = page.Name("DataType");
			// The group's value is its own full name with DataType replaced by type plus
			// RadioButton; a null type posts an empty value, which the page treats as no type
			// chosen.
			var fields = new Dictionary<string, string> { [page.Name("applyButton")] = "Применить", [group] = type == null ? "" : group.Replace("DataType", type + "RadioButton") };
			if (start != null)
				fields[page.Name("startDateEdit")] = start;
			if (end != null)
				fields[page.Name("endDateEdit")] = end;
			return browser.Post(url, page, fields);
		}

		[Fact]
		public void Graph_DrawsAPanePerParameterGroup_ForDaysOfTheDefaultPeriod()
		{
			var browser = site.SignedIn("admin");

			var heat = browser.Get(Url + "1");
			var electricity = browser.Get(Url + "4");
			var hidden = browser.Get(Url + "2");

			Assert.Contains(">Котельная № 9 — Отопление</text>", heat.Html);
			Assert.Equal(new[] { "Температура, °C", "Масса, т", "Объем, м³", "Тепло, ГКал", "Давление, ат" }, Panes(heat));
			Assert.Contains("height=\"1500\"", heat.Html);
			Assert.Equal(new[] { "Активная электроэнергия, кВт*ч", "Реактивная электроэнергия, кВар*ч" }, Panes(electricity));
			Assert.Equal(new[] { -3, -2, -1, 0 }.Select(d => DateTime.Today.AddDays(d).ToString("dd.MM")), LabelsX(heat));
			Assert.Equal(3, Points(heat, "T1"));
			Assert.Equal(new[] { 2, 3 }, new[] { Points(hidden, "T1"), Points(hidden, "T2") });
			Assert.Contains("rawRadioButton", electricity.Html);
			Assert.DoesNotContain("rawRadioButton", heat.Html);
		}

		[Fact]
		public void Apply_RedrawsEachDataTypeWithItsLabels_AndChecksThePeriodAndType()
		{
			var browser = site.SignedIn("admin");
			var page = browser.Get(Url + "4");
			var today = DateTime.Today;

			var current = Apply(browser, Url + "4", page, "current");
			var hours = Apply(browser, Url + "4", page, "hour");
			var months = Apply(browser, Url + "4", page, "month", today.AddMonths(-2).ToString("yyyy-MM-dd"));
			// Start on the 1st and end on the 2nd of the current month fall in one month, which
			// the page rejects because the end month is not after the start.
			var sameMonth = Apply(browser, Url + "4", page, "month", new DateTime(today.Year, today.Month, 1).ToString("yyyy-MM-dd"), new DateTime(today.Year, today.Month, 2).ToString("yyyy-MM-dd"));
			var wrong = Apply(browser, Url + "4", page, "day", today.ToString("yyyy-MM-dd"));
			// No data type is posted; the page shows its generic error and writes the exception
			// text to the newest log file.
			var none = Apply(browser, Url + "4", page, null);

			Assert.Contains("00:00", LabelsX(current));
			Assert.Contains(today.AddDays(-1).ToString("dd.MM") + " 12ч", LabelsX(hours));
			Assert.Contains(today.ToString("dd.MM") + " 12ч", LabelsX(hours));
			Assert.Contains(today.AddMonths(-1).ToString("MMM yy", new System.Globalization.CultureInfo("ru-RU")), LabelsX(months));
			// Hourly data over the default period gives more than 48 points, and current data
			// gives more than hourly data.
			Assert.True(Points(hours, "A+ (Т1)") > 48 && Points(current, "A+ (Т1)") > Points(hours, "A+ (Т1)"));
			Assert.StartsWith("Период задан неверно. Проверьте правильность задания периода.", wrong.Message);
			Assert.Contains("Конечный месяц должен быть больше начального месяца.", sameMonth.Message);
			Assert.Contains("Произошла непредвиденная ошибка", none.Html);
			// Reads the most recently written *.log in the Logs folder under the common
			// application data folder.
			Assert.Contains("System.Exception: Тип данных потребления не выбран.", File.ReadAllText(Directory.GetFiles(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "RALLATRO", "Logs"), "*.log").OrderBy(File.GetLastWriteTime).Last()));
		}

		[Fact]
		public void FlatPointBadObjectIdOrMissingRight_EndWhereTheCodeSendsThem()
		{
			var browser = site.SignedIn("admin");

			Assert.Equal("/Main/MeasurePointList.aspx", browser.Get(Url + "8").Location);
			Assert.Contains("Rallatro.Web.MeasurePointConsumptionGraph: График потребления не доступна для квартирной точки учета.", File.ReadAllText(Directory.GetFiles(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "RALLATRO", "Logs"), "*.log").OrderBy(File.GetLastWriteTime).Last()));
			Assert.Equal("/Main/MeasurePointList.aspx", browser.Get(Url + "x").Location);
			Assert.Equal("/Main/MeasurePointList.aspx", browser.Get(Url + "99").Location);
			Assert.Contains("Учетная запись не обладает разрешением &quot;Просмотр данных&quot;", site.SignedIn("guest").Get(Url + "1").Html);
		}
	}
}
