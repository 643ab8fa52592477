/*
 * Drives the incident list and incident card pages through a signed-in browser from the shared
 * site fixture and checks the returned HTML. The list test posts the page back through Apply,
 * which picks a period mode and presses the apply button. Each later post starts from a page
 * returned earlier, so that page's form state carries over. Rights are checked by signing in as
 * accounts with and without the incident right, and the card test also covers a malformed and an
 * unknown id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Rallatro.Web.Tests
{
	[Collection("Site")]
	public class IncidentTests
	{
		private const string ListUrl = "/Main/IncidentList.aspx";
		private readonly SiteFixture site;

		public IncidentTests(SiteFixture site)
		{
			this.site = site;
		}

		/// <summary>
		/// Date relative to today, as the page shows it or as yyyy-MM-dd where a date editor is
		/// posted; Day(-1) is yesterday as dd.MM.yyyy.
		/// </summary>
		private static string Day(int days, string format = "dd.MM.yyyy")
		{
			return DateTime.Today.AddDays(days).ToString(format);
		}

		/// <summary>Обратная отправка списка с выбранным режимом периода и кнопкой "Применить".</summary>
		private static Page Apply(Browser browser, Page page, string mode, Dictionary<string, string> changes = null)
		{
			// The radio group and button names are derived from the date editor's full name, so
			// they must share its prefix: mode "month" gives that prefix plus period as the key
			// and the prefix plus monthRadioButton as the value. A dictionary passed in is changed
			// in place.
			var dates = page.Name("startDateEdit");
			changes = changes ?? new Dictionary<string, string>();
			changes[dates.Replace("startDateEdit", "period")] = dates.Replace("startDateEdit", mode + "RadioButton");
			changes[page.Name("applyButton")] = "Применить";
			return browser.Post(ListUrl, page, changes);
		}

		[Fact]
		public void List_ShowsNewOrPeriodIncidents_OfAllNodesOrOneGroup()
		{
			var browser = site.SignedIn("admin");
			var page = browser.Get(ListUrl);

			var rows = page.Rows("contingencyGrid");
			Assert.Equal(new[] { "1", "4" }, rows.Select(r => r.Key));
			// Skip(2) drops the importance image cell and the closed-mark cell that the pattern
			// below checks.
			Assert.Equal(new[] { "Котельная № 9 — ХВС", "Нет данных от счетчика холодной воды", Day(-1), Day(-1) }, rows[0].Value.Skip(2));
			Assert.Matches("data-key=\"1\"[^>]*>\\s*<td[^>]*><img [^>]*src=\"/Images/importance_error.png\"[^>]*></td><td[^>]*>&nbsp;</td>", page.Html);
			Assert.Matches(">\\s*\\(Все\\)\\s*</option><option value=\"Warning\">\\s*Предупреждение\\s*</option><option value=\"Error\">\\s*Ошибка\\s*<", page.Html);

			var month = Apply(browser, page, "month", new Dictionary<string, string> { [page.Name("nodeGroupList")] = "0" });
			Assert.Equal(new[] { "1", "2", "3" }, month.Rows("contingencyGrid").Select(r => r.Key));
			Assert.Matches("data-key=\"2\"[^>]*>\\s*<td[^>]*><img [^>]*src=\"/Images/importance_warning.png\"[^>]*></td><td[^>]*><img [^>]*src=\"/Images/check.png\"", month.Html);

			var day = Apply(browser, page, "period", new Dictionary<string, string> { [page.Name("startDateEdit")] = Day(-5, "yyyy-MM-dd"), [page.Name("endDateEdit")] = Day(-5, "yyyy-MM-dd") });
			Assert.Equal(new[] { "2" }, day.Rows("contingencyGrid").Select(r => r.Key));

			// Only the start changes, to today, while the end stays five days back in the day
			// page's form, so the period is reversed and the grid keeps the rows of the last valid
			// apply.
			var wrong = Apply(browser, day, "period", new Dictionary<string, string> { [page.Name("startDateEdit")] = Day(0, "yyyy-MM-dd") });
			Assert.StartsWith("Период задан неверно", wrong.Message);
			Assert.Equal(new[] { "2" }, wrong.Rows("contingencyGrid").Select(r => r.Key));
		}

		[Fact]
		public void List_NeedsTheIncidentRight_ThatAlsoEnablesTheMenuItem()
		{
			Assert.Contains("Учетная запись не обладает разрешением &quot;Просмотр нештатных ситуаций&quot;", site.SignedIn("operator").Get(ListUrl).Html);
			Assert.Contains("class=\"dxm-item dxm-disabled\" data-name=\"Incident\"", site.SignedIn("operator").Get("/Main/NodeList.aspx").Html);

			var admin = site.SignedIn("admin").Get(ListUrl).Html;
			Assert.Contains("class=\"dxm-item\" data-name=\"Incident\"", admin);
			Assert.Contains("/Include/IncidentList.js", admin);
		}

		[Fact]
		public void Card_ShowsTheIncidentAndItsLog_AndABadIdReturnsToTheMainPage()
		{
			var browser = site.SignedIn("admin");
			var card = browser.Get("/Main/IncidentCard.aspx?Id=2");

			foreach (var text in new[] { "Точка учета", "Котельная № 9 — Отопление", "г. Энск, ул. Заводская, 1", "Выход параметра за границы", "Предупреждение", "Закрыта",
				Day(-5) + " 10:00:00", Day(-5) + " 12:00:00", "Температура подачи ниже допустимой", "/Images/importance_warning.png", "/Images/check2.png" })
				Assert.Contains(text, card.Html);
			Assert.Matches(Day(-5, "dd.MM.yy") + " 10:00:00</td><td[^>]*>T1 = 58 ", card.Html);

			Assert.Contains("Объект учета", browser.Get("/Main/IncidentCard.aspx?Id=3").Html);
			Assert.DoesNotContain("check2.png", browser.Get("/Main/IncidentCard.aspx?Id=1").Html);
			Assert.Equal("/Main/MeasurePointList.aspx", browser.Get("/Main/IncidentCard.aspx?Id=x").Location);
			Assert.Equal("/Main/MeasurePointList.aspx", browser.Get("/Main/IncidentCard.aspx?Id=99").Location);
		}
	}
}
