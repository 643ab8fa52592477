/*
 * Tests that the contract analysis page for object 4 opens for admin with its four navigation
 * items and script, redirects bad IDs and refuses operator. Also tests that account settings show
 * the one-window mode box from the cookie unticked, then save it ticked.
 */
using System.Collections.Generic;
using Xunit;

namespace Rallatro.Web.Tests
{
	[Collection("Site")]
	public class ContractAnalysisTests
	{
		private const string Url = "/Main/ContractAnalysis.aspx?ObjectId=";
		private readonly SiteFixture site;

		public ContractAnalysisTests(SiteFixture site)
		{
			this.site = site;
		}

		[Fact]
		public void ContractAnalysis_OpensForTheAllowedAccount_AndRefusesTheOthers()
		{
			var admin = site.SignedIn("admin");
			var page = admin.Get(Url + "4").Html;

			Assert.Contains("Котельная № 9 — Электроэнергия</text>", page);
			foreach (var item in new[] { "TableItem", "GraphItem", "LastConsumptionItem", "ReportItem" })
				Assert.Contains("class=\"dxnb-item\" data-name=\"" + item + "\"", page);
			Assert.Contains("/Include/ContractAnalysis.js", page);
			// A non-numeric ID and an unknown numeric ID both redirect to the measure point list.
			Assert.Equal("/Main/MeasurePointList.aspx", admin.Get(Url + "x").Location);
			Assert.Equal("/Main/MeasurePointList.aspx", admin.Get(Url + "99").Location);
			Assert.Contains("разрешением &quot;Сравнение нагрузок&quot;", site.SignedIn("operator").Get(Url + "4").Html);
		}

		[Fact]
		public void AccountSettings_ShowsTheOneWindowModeFromTheCookie_AndSavesAChange()
		{
			var browser = site.SignedIn("operator");
			var page = browser.Get("/AccountSettings.aspx");
			var checkBox = page.Name("oneWindowModeCheckBox");
			// Searches only from the check box's name onward, so a "checked" earlier in the page
			// does not count.
			Assert.DoesNotContain("checked", page.Html.Substring(page.Html.IndexOf(checkBox)));

			var saved = browser.Post("/AccountSettings.aspx", page, new Dictionary<string, string> { [checkBox] = checkBox, [page.Name("saveButton")] = "Сохранить" });

			Assert.Equal("Настройки учетной записи сохранены.", saved.Message);
			// The $ signs in the control name are escaped for the regex, and a fresh GET must show
			// the box checked.
			Assert.Matches("name=\"" + checkBox.Replace("$", "\\$") + "\" value=\"[^\"]*\" checked=\"checked\"", browser.Get("/AccountSettings.aspx").Html);
		}
	}
}
