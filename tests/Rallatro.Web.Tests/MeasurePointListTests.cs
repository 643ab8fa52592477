/*
 * Tests the measure point list and card pages of the running site. Each test signs in with
 * SiteFixture.SignedIn, fetches a page with the returned Browser, and reads grid rows, postback
 * targets and inline script out of the HTML. A grid postback reuses the form of a page fetched
 * just before it, with __EVENTTARGET and __EVENTARGUMENT overridden, so the GET must come first.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Xunit;

namespace Rallatro.Web.Tests
{
	/// <summary>
	/// The Site collection gives every test class one shared SiteFixture, so all classes talk to
	/// the same site process and the same copy of its data file.
	/// </summary>
	[Collection("Site")]
	public class MeasurePointListTests
	{
		private const string ListUrl = "/Main/MeasurePointList.aspx";
		private readonly SiteFixture site;

		public MeasurePointListTests(SiteFixture site)
		{
			this.site = site;
		}

		[Fact]
		public void List_ShowsEveryPointWithIconsStateColourAndMeter()
		{
			var page = site.SignedIn("admin").Get(ListUrl);
			// Rows are keyed by the grid's data-key attribute. The first three cells hold the
			// system, state and link icons, so Skip(3) starts at the name text.
			var rows = page.Rows("measurePointGrid").ToDictionary(r => r.Key, r => r.Value);

			// Keys are strings, so OrderBy sorts them ordinally; with single-digit keys that
			// matches numeric order.
			Assert.Equal(new[] { "1", "2", "3", "4", "5", "6", "7", "8" }, rows.Keys.OrderBy(k => k));
			Assert.Equal(new[] { "Котельная № 9 — Электроэнергия", "г. Энск, ул. Заводская, 1", "EL-230", "Меркурий 230 АRT" }, rows["4"].Skip(3));
			Assert.Equal(new[] { "700123", "Тепловычислитель ТВ7" }, rows["1"].Skip(5));
			Assert.Matches("data-key=\"3\" style=\"background-color:#FF9B9B;\">\\s*<td[^>]*><img [^>]*src=\"/Images/syst_ColdWater.png\"[^>]*></td><td[^>]*><img [^>]*src=\"/Images/state_Error.png\"[^>]*></td><td[^>]*><img [^>]*src=\"/Images/link_Dialup.png\"", page.Html);
			Assert.Matches("<option value=\"Heat\">\\s*Отопление\\s*</option>", page.Html);
		}

		[Fact]
		public void NodeGroupAndNaturalSort_ChooseAndOrderThePoints()
		{
			var browser = site.SignedIn("admin");
			var page = browser.Get(ListUrl);
			var grid = page.Target("measurePointGrid");

			// The test selects group 0 and raises the grid's "|CB|" callback so the server filters
			// the list again. In the expected order "№ 9" comes before "№ 10", which a
			// character-by-character comparison would reverse.
			var group = browser.Post(ListUrl, page, new Dictionary<string, string> { [page.Name("nodeGroupList")] = "0", ["__EVENTTARGET"] = grid, ["__EVENTARGUMENT"] = "|CB|" });

			Assert.Equal(new[] { "Котельная № 9 — ГВС", "Котельная № 9 — Отопление", "Котельная № 9 — ХВС", "Котельная № 9 — Электроэнергия", "Котельная № 10 — Газ", "Котельная № 10 — Пар" },
				group.Rows("measurePointGrid").Select(r => r.Value[3]));
		}

		[Fact]
		public void NavigationRights_FollowTheAccount()
		{
			var admin = site.SignedIn("admin").Get(ListUrl).Html;
			var user = site.SignedIn("operator").Get(ListUrl).Html;

			// Rights are read from the client script object written for navBar: the operator keeps
			// table rights but loses report and device event rights.
			Assert.Contains("window[\"navBar\"]=o;o[\"cpTablePermission\"]=true;", admin);
			Assert.Contains("o[\"cpReportPermission\"]=true;", admin);
			Assert.Contains("window[\"navBar\"]=o;o[\"cpTablePermission\"]=true;", user);
			Assert.Contains("o[\"cpReportPermission\"]=false;", user);
			Assert.Contains("o[\"cpDeviceEventsPermission\"]=false;", user);
		}

		[Fact]
		public void Card_ShowsThePoint_AndABadObjectIdReturnsToTheMainPage()
		{
			var browser = site.SignedIn("admin");
			var card = browser.Get("/Main/MeasurePointCard.aspx?ObjectId=4").Html;

			foreach (var text in new[] { "Котельная № 9 — Электроэнергия", "г. Энск, ул. Заводская, 1", ">4<", "Электроэнергия", "Счетчик Меркурий 230", "2301001", "Меркурий 230 АRT", "EL-230" })
				Assert.Contains(text, card);
			// Browser does not follow redirects, so Location holds the target. Both a non-numeric
			// id and an unknown id must send the user back to the list.
			Assert.Equal(ListUrl, browser.Get("/Main/MeasurePointCard.aspx?ObjectId=x").Location);
			Assert.Equal(ListUrl, browser.Get("/Main/MeasurePointCard.aspx?ObjectId=999").Location);
		}
	}
}
