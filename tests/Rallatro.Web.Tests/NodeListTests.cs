/*
 * Tests the node list, the expansion of a node row into a detail grid of its measure points, and
 * the node card, all on the shared running site. Expansion posts the first page's form back with
 * the grid's postback target and an "|EXP|key" argument, so the detail grid exists only in that
 * response.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Rallatro.Web.Tests
{
	[Collection("Site")]
	public class NodeListTests
	{
		private const string ListUrl = "/Main/NodeList.aspx";
		private readonly SiteFixture site;

		public NodeListTests(SiteFixture site)
		{
			this.site = site;
		}

		[Fact]
		public void List_ShowsSystemsOfEachNode_AndExpandsToItsPoints()
		{
			var browser = site.SignedIn("admin");
			var page = browser.Get(ListUrl);

			// Row order comes from the server and is not sorted by key, so the expected keys are
			// listed in display order.
			Assert.Equal(new[] { "3", "1", "2", "4" }, page.Rows("nodeGrid").Select(r => r.Key));
			// The search starts at nodeGrid_T so that an earlier element carrying data-key 2 is
			// not matched. Singleline lets the lazy .*? cross lines and stop at the end of that
			// row.
			var boiler = Regex.Match(page.Html.Substring(page.Html.IndexOf("nodeGrid_T")), "data-key=\"2\">(.*?)</tr>", RegexOptions.Singleline).Groups[1].Value;
			// The image file names in the row, in document order, name the systems shown for node
			// 2.
			Assert.Equal(new[] { "syst_Steam", "syst_Gas" }, Regex.Matches(boiler, "src=\"/Images/(\\w+).png\"").Cast<Match>().Select(m => m.Groups[1].Value));
			// Node 1 offers an expand argument in the markup and node 4 does not.
			Assert.Contains("|EXP|1", page.Html);
			Assert.DoesNotContain("|EXP|4", page.Html);
			Assert.Matches("<option value=\"True\">\\s*Есть\\s*</option>", page.Html);

			var expanded = browser.Post(ListUrl, page, new Dictionary<string, string> { ["__EVENTTARGET"] = page.Target("nodeGrid"), ["__EVENTARGUMENT"] = "|EXP|1" });

			var points = expanded.Rows("detailGrid").ToDictionary(r => r.Key, r => r.Value);
			Assert.Equal(new[] { "1", "2", "3", "4" }, points.Keys.OrderBy(k => k));
			Assert.Equal(new[] { "ХВС", "CW-10", "ВСХ-50" }, points["3"].Skip(3));
			Assert.Matches("src=\"/Images/state_Warning.png\"", expanded.Html);
		}

		[Fact]
		public void NavigationRights_FollowTheAccount()
		{
			var admin = site.SignedIn("admin").Get(ListUrl).Html;
			var user = site.SignedIn("operator").Get(ListUrl).Html;

			Assert.Contains("o[\"cpGraphPermission\"]=true;o[\"cpLastConsumptionPermission\"]=true;o[\"cpReportPermission\"]=true;", admin);
			Assert.Contains("o[\"cpGraphPermission\"]=true;o[\"cpLastConsumptionPermission\"]=true;o[\"cpReportPermission\"]=false;", user);
		}

		[Fact]
		public void Card_ShowsTheNodeAndItsPoints_AndABadObjectIdReturnsToTheMainPage()
		{
			var browser = site.SignedIn("admin");
			var card = browser.Get("/Main/NodeCard.aspx?ObjectId=1");

			foreach (var text in new[] { "Котельная № 9", "г. Энск, ул. Заводская, 1", ">101<", "Основная котельная", "МУП &#171;Теплосеть&#187;", "Петров Петр Петрович", "+7 (900) 111-22-33", "ООО &#171;Сервис-Учет&#187;", "Иванов Иван Иванович" })
				Assert.Contains(text, card.Html);
			// The second cell of each row on the card's point grid is checked, in the order the
			// server returns the rows.
			Assert.Equal(new[] { "ГВС", "Отопление", "ХВС", "Электроэнергия" }, card.Rows("measurePointsGrid").Select(r => r.Value[1]));
			Assert.Equal("/Main/MeasurePointList.aspx", browser.Get("/Main/NodeCard.aspx?ObjectId=x").Location);
		}
	}
}
