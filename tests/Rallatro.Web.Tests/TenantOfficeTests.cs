/*
 * Drives the tenant office totals page: the room list, the month menu, the readings table and the
 * popup for entering readings. Choose posts the current page's form back with a changed room, a
 * month menu postback, or both, so each step needs the page returned by the step before. Totals
 * reads the readings table as trimmed cell texts. Readings saved through the popup are shown again
 * when the page is fetched later from the same site.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace Rallatro.Web.Tests
{
	[Collection("Site")]
	public class TenantOfficeTests
	{
		private const string Url = "/TenantOffice/Totals.aspx";
		private readonly SiteFixture site;

		public TenantOfficeTests(SiteFixture site)
		{
			this.site = site;
		}

		/// <summary>Строки таблицы показаний: тексты ячеек без разметки и пустых ячеек-разделителей.</summary>
		private static string[][] Totals(Page page)
		{
			// Tags become spaces before whitespace collapses, so a cell holding two tariff values
			// becomes one string such as "1490,000 620,000".
			var table = Regex.Match(page.Html, "totalsTable\".*?</table>", RegexOptions.Singleline).Value;
			return Regex.Matches(table, "<tr>(.*?)</tr>", RegexOptions.Singleline).Cast<Match>().Skip(1)
				.Select(row => Regex.Matches(row.Groups[1].Value, "<td[^>]*>(.*?)</td>", RegexOptions.Singleline).Cast<Match>()
					.Select(cell => WebUtility.HtmlDecode(Regex.Replace(cell.Groups[1].Value, "<[^>]+>", " ")).Replace('\u00A0', ' '))
					.Select(text => Regex.Replace(text, "\\s+", " ").Trim()).Where(text => text.Length > 0).ToArray())
				.ToArray();
		}

		/// <summary>
		/// A value of -1 leaves that control unchanged. room is the list box value and month the
		/// index in the period menu, where 0 is the current month and 1 the month before.
		/// </summary>
		private static Page Choose(Browser browser, Page page, int room = -1, int month = -1)
		{
			var fields = new Dictionary<string, string>();
			if (room >= 0)
				fields[page.Name("roomsListBox")] = room.ToString();
			if (month >= 0)
			{
				fields["__EVENTTARGET"] = page.Target("periodMenu");
				fields["__EVENTARGUMENT"] = month.ToString();
			}
			return browser.Post(Url, page, fields);
		}

		[Fact]
		public void Tenant_SeesTheRoomsOfTheHouses_AndTheReadingsOfTheChosenRoomAndMonth()
		{
			var browser = new Browser(site);
			Assert.Equal(Url, browser.SignIn("tenant", "tenant").Location);
			var page = browser.Get(Url);
			// The period menu must list the current month and the three before it, newest first,
			// as yyyyMM names.
			var months = Enumerable.Range(0, 4).Select(i => DateTime.Today.AddMonths(-i).ToString("yyyyMM"));
			Assert.Equal(months, Regex.Matches(page.Html, "<li class=\"dxm-item[^\"]*\" data-name=\"(\\d{6})\"").Cast<Match>().Select(m => m.Groups[1].Value));

			var previous = Choose(browser, page, month: 1);

			var list = Regex.Match(previous.Html, "roomsListBox\"[^>]*>(.*?)</select>", RegexOptions.Singleline).Groups[1].Value;
			var rooms = Regex.Matches(list, "<option [^>]*>([^<]*)</option>").Cast<Match>().Select(m => m.Groups[1].Value);
			Assert.Equal(new[] { "г. Энск, ул. Ленина, 2 - Кв. 1", "г. Энск, ул. Ленина, 2 - Кв. 2", "г. Энск, ул. Ленина, 2 - Кв. 10" }, rooms);
			Assert.Contains("Показания за: " + DateTime.Today.AddMonths(-1).ToString("MMMM yyyy", new CultureInfo("ru-RU")), previous.Html);
			Assert.Equal(new[]
			{
				new[] { "СВК-15Х, м³:", "ХВ-1001", "115,000", "121,700", "6,700" },
				new[] { "СВК-15Г, м³:", "ГВ-1001", "58,000", "61,200", "3,200" },
				new[] { "Меркурий 200 Тариф 1, кВт*ч: Тариф 2, кВт*ч:", "ЭЛ-1001", "1490,000 620,000", "1620,000 690,000", "130,000 70,000" }
			}, Totals(previous));
			// Room 1 has a counter with no readings, shown as dashes. Room 2 has no counters, so a
			// message replaces the table and the input button is not rendered.
			var noReadings = Choose(browser, previous, room: 1);
			Assert.Equal(new[] { new[] { "СВК-15Х, м³:", "ХВ-1002", "-", "-", "-" } }, Totals(noReadings));
			var noCounters = Choose(browser, noReadings, room: 2);
			Assert.Contains("Помещение не содержит счетчиков.", noCounters.Html);
			Assert.DoesNotContain("Ввод показаний\" />", noCounters.Html);
			// The room list still holds three options after switching rooms.
			Assert.Equal(3, Regex.Matches(Regex.Match(noCounters.Html, "roomsListBox\".*?</select>", RegexOptions.Singleline).Value, "<option ").Count);
		}

		[Fact]
		public void EnteredReadings_ShowInTheTable_AndAValueBelowTheLastKeepsThePopupWithTheServersMessage()
		{
			var browser = new Browser(site);
			browser.SignIn("tenant", "tenant");
			var page = browser.Get(Url);
			Assert.Matches("<input id=\"[^\"]*inputTotalsButton\" type=\"submit\" [^>]*value=\"Ввод показаний\" />", page.Html);
			// The popup and text box field names are taken from the first page and reused in both
			// posts.
			var popup = page.Name("inputTotalsPopup");
			Func<Page, bool> popupShown = p => Regex.IsMatch(p.Html, "class=\"popup input_totals_window\">");

			// Tariff 2 of the electricity meter is entered as 600, below its previous 690. The
			// whole input is refused and the popup stays open with the server's message.
			var refused = browser.Post(Url, page, new Dictionary<string, string>
			{
				[popup] = "1", [page.Name("value1TextBox_10")] = "1000", [page.Name("value1TextBox_12")] = "1700", [page.Name("value2TextBox_12")] = "600",
				[page.Name("inputButton")] = "Ввести"
			});

			Assert.Contains("Ошибка ввода показаний по \"Меркурий 200 № ЭЛ-1001\".", refused.Message);
			Assert.Contains("Показание тарифа 2 600 меньше предыдущего показания 690, введенного", refused.Message);
			Assert.True(popupShown(refused));
			// The refused page's form still holds the other typed values, so only tariff 2 needs
			// to be corrected to 700.
			var saved = browser.Post(Url, refused, new Dictionary<string, string> { [page.Name("value2TextBox_12")] = "700", [page.Name("inputButton")] = "Ввести" });
			Assert.False(popupShown(saved));
			var rows = Totals(saved);
			// Differences: 1000 - 121.7 = 878.3 for the cold water meter, and 1700 - 1620 = 80 and
			// 700 - 690 = 10 for the two electricity tariffs.
			Assert.Equal(new[] { "ХВ-1001", "121,700", "1000,000", "878,300" }, rows[0].Skip(1));
			Assert.Equal(new[] { "1620,000 690,000", "1700,000 700,000", "80,000 10,000" }, rows[2].Skip(2));
		}

		[Fact]
		public void AReadingTypedWithAPoint_IsStoredAndShownAfterReload()
		{
			var browser = new Browser(site);
			browser.SignIn("tenant", "tenant");
			var page = browser.Get(Url);

			// A value typed with a point is saved and shown with a comma as 65,400, giving 65.4 -
			// 61.2 = 4.2 after a fresh GET.
			browser.Post(Url, page, new Dictionary<string, string> { [page.Name("inputTotalsPopup")] = "1", [page.Name("value1TextBox_11")] = "65.4", [page.Name("inputButton")] = "Ввести" });

			Assert.Equal(new[] { "ГВ-1001", "61,200", "65,400", "4,200" }, Totals(browser.Get(Url))[1].Skip(1));
		}

		[Fact]
		public void AccountWithoutTenantAccess_GetsTheErrorPage_AndATenantOnlyOneIsSignedOut()
		{
			var tenant = new Browser(site);
			var user = new Browser(site);
			tenant.SignIn("tenant2", "tenant2");
			user.SignIn("operator", "operator");

			// Both the account without tenant rights and the operator get the error text. On the
			// next request the tenant-only account is sent to sign-in, while the operator keeps
			// its session.
			foreach (var browser in new[] { tenant, user })
				Assert.Contains("Учетная запись не обладает разрешением &quot;Личный кабинет жильца&quot;", browser.Get(Url).Html);
			Assert.StartsWith("/Default.aspx?NoAutoLogin=1", tenant.Get(Url).Location);
			Assert.Equal(HttpStatusCode.OK, user.Get("/Main/NodeList.aspx").Status);
		}
	}
}
