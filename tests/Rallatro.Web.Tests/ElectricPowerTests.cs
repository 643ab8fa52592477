/*
 * Tests of the electric power profile page for object 4: the default half-hour profile, real
 * versus raw data, averaging, the exports including zipped Xml80020 documents, and the checks for
 * non-electric points, bad IDs and rights. Profile reads the grid's time, P and Q columns back as
 * numbers in ru-RU. Apply posts the period, data kind and averaging index on the form of the page
 * it is given. The tests compare numbers across several Apply results taken from the same starting
 * page.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Rallatro.Web.Tests
{
	[Collection("Site")]
	public class ElectricPowerTests
	{
		private const string Url = "/Main/ElectricPower.aspx?ObjectId=4";
		private static readonly CultureInfo Ru = new CultureInfo("ru-RU");
		private readonly SiteFixture site;

		public ElectricPowerTests(SiteFixture site)
		{
			this.site = site;
		}

		/// <summary>Строки профиля: время, P, Q.</summary>
		private static List<Tuple<DateTime, double, double>> Profile(Page page)
		{
			// Column 0 parses as dd.MM.yyyy HH:mm, and columns 1 and 2 as ru-RU numbers with comma
			// decimals. A cell in any other format throws.
			return page.Rows("electricPowerGrid").Select(row => Tuple.Create(DateTime.ParseExact(row.Value[0], "dd.MM.yyyy HH:mm", Ru),
				double.Parse(row.Value[1], Ru), double.Parse(row.Value[2], Ru))).ToList();
		}

		/// <summary>Применяет параметры: период, исходные данные (raw) и усреднение (индекс в списке).</summary>
		private static Page Apply(Browser browser, Page page, DateTime start, DateTime end, bool raw, int averaging)
		{
			// The radio buttons share the dataKind group name. The posted value is that name with
			// dataKind replaced by the chosen button's name.
			var kind = page.Name("dataKind");
			// The averaging index is the position in the interval combo box: the tests use 1 for
			// hourly rows and 2 for daily rows.
			return browser.Post(Url, page, new Dictionary<string, string>
			{
				[page.Name("startDateEdit")] = start.ToString("yyyy-MM-dd"),
				[page.Name("endDateEdit")] = end.ToString("yyyy-MM-dd"),
				[kind] = kind.Replace("dataKind", raw ? "rawRadioButton" : "realRadioButton"),
				[page.Name("intervalComboBox")] = averaging.ToString(),
				[page.Name("applyButton")] = "Применить"
			});
		}

		[Fact]
		public void Profile_ShowsHalfHourPowerOfThePeriodInChartAndGrid()
		{
			var page = site.SignedIn("admin").Get(Url);
			var profile = Profile(page);

			Assert.Contains(">Котельная № 9 — Электроэнергия<", page.Html);
			Assert.Contains("<svg", page.Html);
			Assert.Contains("Q, квар", page.Html);
			// The default view shows 48 rows.
			Assert.Equal(48, profile.Count);
			Assert.True(profile[0].Item1 >= DateTime.Today.AddDays(-3));
			// Pairs each row from the second onward with the row before it by index i, and
			// requires a 30-minute step.
			Assert.All(profile.Skip(1).Select((row, i) => row.Item1 - profile[i].Item1), step => Assert.Equal(TimeSpan.FromMinutes(30), step));
			// P must stay within 15 to 65.
			Assert.All(profile, row => Assert.InRange(row.Item2, 15, 65));
		}

		[Fact]
		public void RawDataAndAveraging_ChangeTheProfile_AndApplyChecksThePeriod()
		{
			var browser = site.SignedIn("admin");
			var page = browser.Get(Url);
			DateTime start = DateTime.Today.AddDays(-6), end = DateTime.Today.AddDays(-5);

			var real = Profile(Apply(browser, page, start, end, false, 1));
			var raw = Profile(Apply(browser, page, start, end, true, 1));
			var days = Profile(Apply(browser, page, start, end, false, 2));
			var wrong = Apply(browser, page, end, end, false, 1);

			// Two days at index 1 give 48 hourly rows, starting at midnight of the start day.
			Assert.Equal(Enumerable.Range(0, 48).Select(h => start.AddHours(h)), real.Select(row => row.Item1));
			// Raw P and Q equal the real values divided by 40, with a summed difference of at most
			// 0.002. For example, a real P of 40 matches a raw P of 1.0.
			Assert.All(real.Zip(raw, (r, w) => Math.Abs(r.Item2 / 40 - w.Item2) + Math.Abs(r.Item3 / 40 - w.Item3)), d => Assert.InRange(d, 0, 0.002));
			// Index 2 gives one row per day.
			Assert.Equal(new[] { start, end }, days.Select(row => row.Item1));
			// The first day's P equals the mean of its 24 hourly P values to within 0.001.
			Assert.InRange(days[0].Item2 - real.Take(24).Average(row => row.Item2), -0.001, 0.001);
			Assert.StartsWith("Период задан неверно.", wrong.Message);
		}

		[Fact]
		public void Export_Xml80020ZipsADocumentPerDay_OnlyWithTheRight_AndOtherFormatsHoldTheProfile()
		{
			var browser = site.SignedIn("admin");
			DateTime start = DateTime.Today.AddDays(-6), end = DateTime.Today.AddDays(-5);
			var page = Apply(browser, browser.Get(Url), start, end, false, 1);
			var hours = Profile(page);

			// Each export posts the menu item for its format and returns the disposition, text,
			// bytes and entries checked below.
			var zip = Download.Export(site, browser, Url, page, "xml80020");
			var rtf = Download.Export(site, browser, Url, page, "rtf");
			var xlsx = Download.Export(site, browser, Url, page, "xlsx");
			var pdf = Download.Export(site, browser, Url, page, "pdf");
			var denied = site.SignedIn("operator");
			// Operator posts menu item 0 on its own page, using the event target name taken from
			// admin's page, and the refusal comes back as a page message.
			var warning = denied.Post(Url, denied.Get(Url), new Dictionary<string, string> { ["__EVENTTARGET"] = page.Target("exportMenu"), ["__EVENTARGUMENT"] = "0" });

			// The zip name is xml80020_, the start and end dates as ddMMyyyy, then the sender
			// number.
			Assert.Contains("filename=xml80020_" + start.ToString("ddMMyyyy") + "_" + end.ToString("ddMMyyyy") + "_7701234567.zip", zip.Disposition);
			// The zip holds one document per day of the period, each named after its day.
			Assert.Equal(new[] { start, end }.Select(day => "80020_7701234567_" + day.ToString("ddMMyyyy") + "_001.xml"), zip.Entries);
			var message = XElement.Parse(zip.Entry(zip.Entries[0]));
			Assert.Equal("80020", (string)message.Attribute("class"));
			Assert.Equal(start.ToString("yyyyMMdd"), (string)message.Element("datetime").Element("day"));
			Assert.Equal("7701234567", (string)message.Element("area").Element("inn"));
			// The first period of channel 01 runs from 0000 to 0100.
			var activeIn = message.Descendants("measuringchannel").First(channel => (string)channel.Attribute("code") == "01").Elements("period").ToList();
			Assert.Equal(new[] { "0000", "0100" }, new[] { (string)activeIn[0].Attribute("start"), (string)activeIn[0].Attribute("end") });
			// Each period value is that hour's P rounded half away from zero. For example, 37.5
			// becomes 38.
			Assert.Equal(hours.Take(24).Select(row => Math.Round(row.Item2, MidpointRounding.AwayFromZero)), activeIn.Select(period => (double)period.Element("value")));
			// The rtf shows P with three decimals in ru-RU format.
			Assert.Contains(hours[0].Item2.ToString("N3", Ru), rtf.Text);
			Assert.Contains("P, кВт", xlsx.Entry("xl/sharedStrings.xml"));
			Assert.StartsWith("%PDF", pdf.Text);
			Assert.Equal("Учетная запись не обладает разрешением \"Экспорт данных в формат Xml80020\", обратитесь к администратору.", warning.Message);
		}

		[Fact]
		public void NonElectricPointOrBadObjectId_EndsWhereTheCodeSendsIt()
		{
			var browser = site.SignedIn("admin");

			Assert.Contains("Просмотр профиля мощности возможен только для точек учета с системой Электроснабжение.", browser.Get("/Main/ElectricPower.aspx?ObjectId=1").Html);
			Assert.Equal("/Main/MeasurePointList.aspx", browser.Get("/Main/ElectricPower.aspx?ObjectId=x").Location);
			Assert.Equal("/Main/MeasurePointList.aspx", browser.Get("/Main/ElectricPower.aspx?ObjectId=99").Location);
			// guest lacks the data viewing right.
			Assert.Contains("Учетная запись не обладает разрешением &quot;Просмотр данных&quot;", site.SignedIn("guest").Get(Url).Html);
		}
	}
}
