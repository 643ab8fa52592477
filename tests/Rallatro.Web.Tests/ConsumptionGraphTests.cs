/*
 * Tests of the consumption graph page for object 1, which read the chart's labels straight out of
 * the rendered SVG. Each test signs in through the shared site fixture. The Apply test posts the
 * parameter panel back on the form state of the page fetched first, so each post starts from the
 * same state. Dates are formatted in ru-RU so they match the page's axis labels.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Rallatro.Web.Tests
{
	[Collection("Site")]
	public class ConsumptionGraphTests
	{
		private const string Url = "/Main/ConsumptionGraph.aspx?ObjectId=1";
		/// <summary>
		/// Shared prefix of the panel controls' form names. The radio group value is also a full
		/// control name with this prefix.
		/// </summary>
		private const string Panel = "ctl00$LeftColumnContent$paramsBar$ctl00$panel$";
		private readonly SiteFixture site;

		public ConsumptionGraphTests(SiteFixture site)
		{
			this.site = site;
		}

		/// <summary>Тексты рисунка диаграммы.</summary>
		private static List<string> Texts(Page page)
		{
			// Only the first svg block is scanned. Singleline lets .*? span lines, and the lazy
			// match stops at the first </svg>.
			var svg = Regex.Match(page.Html, "<svg.*?</svg>", RegexOptions.Singleline).Value;
			// Captures text nodes without nested tags in document order, so texts[0] is the chart
			// title.
			return Regex.Matches(svg, "<text[^>]*>([^<]*)</text>").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
		}

		private static string Day(int days, string format)
		{
			return DateTime.Today.AddDays(days).ToString(format, new CultureInfo("ru-RU"));
		}

		[Fact]
		public void Graph_DrawsAPanePerParameterGroup_ForTheDaysOfTheDefaultPeriod()
		{
			var page = site.SignedIn("admin").Get(Url);
			var texts = Texts(page);

			Assert.Equal("Котельная № 9", texts[0]);
			foreach (var axis in new[] { "Температура, °C", "Масса, т", "Объем, м³", "Тепло, ГКал", "Давление, ат", "Активная электроэнергия, кВт*ч", "Реактивная электроэнергия, кВар*ч" })
				Assert.Contains(axis, texts);
			// Expects 40 series polylines, each carrying a tooltip of the form "group -
			// parameter".
			Assert.Equal(40, Regex.Matches(page.Html, "<polyline [^>]*points=\"[^\"]*\"><title>[^<]+ - [^<]+</title>").Count);
			Assert.Contains("<title>Электроэнергия - ∑R+</title>", page.Html);
			Assert.Contains(Day(-3, "dd.MM"), texts);
			Assert.Contains(Day(-1, "dd.MM"), texts);
		}

		[Fact]
		public void Apply_RedrawsCurrentHourAndMonthData_AndChecksThePeriod()
		{
			var browser = site.SignedIn("admin");
			var page = browser.Get(Url);
			Func<string, string, string, Page> apply = (type, start, end) => browser.Post(Url, page, new Dictionary<string, string>
			{
				[Panel + "dataType"] = Panel + type, [Panel + "startDateEdit"] = start, [Panel + "endDateEdit"] = end, [Panel + "applyButton"] = "Применить"
			});
			string from = Day(-2, "yyyy-MM-dd"), to = Day(-1, "yyyy-MM-dd");
			var month = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);

			// Current data labels are clock times in HH:mm form.
			Assert.Contains(Texts(apply("currentRadioButton", from, to)), text => Regex.IsMatch(text, "^\\d\\d:\\d\\d$"));
			var hours = Texts(apply("hourRadioButton", from, to));
			// Hour labels are dd.MM, then the hour, then "ч". For example, midnight of day -2
			// gives "dd.MM 00ч".
			Assert.Contains(Day(-2, "dd.MM 00") + "ч", hours);
			Assert.Contains(Day(-1, "dd.MM 12") + "ч", hours);
			// In month mode, starting two months back, months are labelled by their abbreviated
			// ru-RU name and a two-digit year.
			Assert.Contains(month.AddMonths(-2).ToString("MMM yy", new CultureInfo("ru-RU")), Texts(apply("monthRadioButton", month.AddMonths(-2).ToString("yyyy-MM-dd"), to)));

			// Day data with the same start and end day is refused, and so is month data whose
			// period stays inside one month.
			Assert.Contains("Дата окончания периода должна быть больше даты начала", apply("dayRadioButton", to, to).Message);
			Assert.Contains("Конечный месяц должен быть больше начального месяца.", apply("monthRadioButton", month.ToString("yyyy-MM-dd"), month.AddDays(1).ToString("yyyy-MM-dd")).Message);
		}

		[Fact]
		public void WithoutTheRight_ShowsTheErrorPage_AndABadObjectIdReturnsToTheMainPage()
		{
			Assert.Contains("Учетная запись не обладает разрешением &quot;Просмотр данных&quot;", site.SignedIn("reporter").Get(Url).Html);
			// An empty ObjectId redirects to the measure point list. Location is read, so the
			// redirect is not followed.
			Assert.Equal("/Main/MeasurePointList.aspx", site.SignedIn("admin").Get("/Main/ConsumptionGraph.aspx?ObjectId=").Location);
		}
	}
}
