/*
 * Checks the map page: the map list with the first map drawn, switching maps by posting the apply
 * button, the message and error page for accounts without maps or without the right, and the
 * navigation permissions. It also checks the page methods that report changes. The page embeds a
 * cache key, the test edits the site's data file, and Call and Poll post that key as JSON until
 * the changed state and last data come back.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Rallatro.Web.Tests
{
	[Collection("Site")]
	public class MapTests
	{
		private const string MapUrl = "/Main/Map.aspx";
		private readonly SiteFixture site;

		public MapTests(SiteFixture site)
		{
			this.site = site;
		}

		/// <summary>Вызов метода страницы, как его делает PageMethods: JSON с ключом кэша.</summary>
		private string Call(string method, string cacheKey)
		{
			// A fresh client without the browser's cookies posts {"cacheKey":"..."} to
			// Map.aspx/method and returns the raw JSON, where {"d":null} means no changes.
			using (var client = new HttpClient())
				return client.PostAsync("http://127.0.0.1:" + site.Port + MapUrl + "/" + method,
					new StringContent("{\"cacheKey\":\"" + cacheKey + "\"}", Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;
		}

		/// <summary>Опрашивает метод страницы, пока он не вернет изменения (не дольше 10 с).</summary>
		private string Poll(string method, string cacheKey)
		{
			string result = null;
			// Up to 50 calls 200 ms apart, about 10 s; the last answer is returned even if it is
			// still {"d":null}, so the assertion that follows fails on it.
			for (int i = 0; i < 50 && (result = Call(method, cacheKey)) == "{\"d\":null}"; i++)
				Thread.Sleep(200);
			return result;
		}

		[Fact]
		public void Map_ListsTheMapsShowsTheFirst_AndApplyShowsTheChosenOne()
		{
			var browser = site.SignedIn("admin");
			var page = browser.Get(MapUrl);

			Assert.Contains("<option value=\"0\" selected=\"selected\">Котельная № 9</option><option value=\"1\">Котельная № 10</option>", page.Html);
			Assert.Matches("class=\"map_image\" src=\"data:image/svg\\+xml;base64,[^\"]+\" alt=\"\" style=\"height:340px;width:560px;left:2.5%;top:4%;", page.Html);
			Assert.Contains("RealMapBounds =  new Array({x:15,y:15,width:570,height:350});", page.Html);
			Assert.Contains("{tp:3,x:400,y:50,dx:100,dy:100,fc:-3086081,bc:-14725492,bw:2}", page.Html);
			Assert.Contains("{id:3,tt:'Котельная № 9 — ХВС',tp:1,st:3,x:242,y:300}", page.Html);
			Assert.Matches("par:'T_in',tx:'T1 = \\d+,\\d &#176;C'", page.Html);

			var other = browser.Post(MapUrl, page, new Dictionary<string, string> { [page.Name("mapComboBox")] = "1", [page.Name("applyButton")] = "Применить" });

			Assert.Contains("<option value=\"1\" selected=\"selected\">Котельная № 10</option>", other.Html);
			Assert.Contains("{id:6,tt:'Котельная № 10 — Пар',tp:1,st:0,x:280,y:100}", other.Html);
			Assert.Contains("par:'T',tx:'T = - &#176;C'", other.Html);
		}

		[Fact]
		public void WithoutMapsAMessage_WithoutTheRightTheErrorPage()
		{
			var none = site.SignedIn("dispatcher").Get(MapUrl);
			var denied = site.SignedIn("operator").Get(MapUrl);

			Assert.Equal("Нет мнемосхем доступных для просмотра.", none.Message);
			Assert.DoesNotContain("CacheKey", none.Html);
			Assert.Contains("Учетная запись не обладает разрешением &quot;Получение мнемосхемы / списка мнемосхем&quot;", denied.Html);
		}

		[Fact]
		public void ChangesOfStateAndLastData_ReachThePageByItsCacheKey()
		{
			var page = site.SignedIn("admin").Get(MapUrl);
			// This key, which the page writes into its script, is what the page methods are called
			// with.
			var key = Regex.Match(page.Html, "CacheKey =  new Array\\(\"([^\"]+)\"\\)").Groups[1].Value;
			var data = File.ReadAllText(site.DataFile);
			try
			{
				// Point 3's state goes from Error to Warning and point 1's T_in is set to 200, so
				// the polls should report st 2 for id 3 and a T_in near 200.
				File.WriteAllText(site.DataFile, data.Replace("state=\"Error\" commLink=\"Dialup\"", "state=\"Warning\" commLink=\"Dialup\"").Replace("T_in=75~0.08", "T_in=200"));

				Assert.Equal("{\"d\":[{\"id\":3,\"st\":2}]}", Poll("GetChangedMeasurePointStateList", key));
				var lastData = Poll("GetChangedMeasurePointLastDataList", key);
				// RightToLeft takes the last T_in for id 1 in the answer; the range allows for a
				// value that is not exactly 200.
				Assert.InRange(double.Parse(Regex.Match(lastData, "\\{\"id\":1,\"T_in\":([\\d.]+)", RegexOptions.RightToLeft).Groups[1].Value, CultureInfo.InvariantCulture), 190, 210);
				// Once delivered, the changes are not reported again for the same key, and an
				// unknown key gets none.
				Assert.Equal("{\"d\":null}", Call("GetChangedMeasurePointStateList", key));
				Assert.Equal("{\"d\":null}", Call("GetChangedMeasurePointStateList", "other"));
			}
			finally
			{
				// The data file is restored even when an assertion fails, so other tests in the
				// Site collection see the original data; the last poll then sees state 3 again.
				File.WriteAllText(site.DataFile, data);
			}
			Assert.Equal("{\"d\":[{\"id\":3,\"st\":3}]}", Poll("GetChangedMeasurePointStateList", key));
		}

		[Fact]
		public void NavigationRights_FollowTheAccount()
		{
			var admin = site.SignedIn("admin").Get(MapUrl).Html;
			var dispatcher = site.SignedIn("dispatcher").Get(MapUrl).Html;

			Assert.Contains("window[\"navBar\"]=o;o[\"cpTablePermission\"]=true;o[\"cpGraphPermission\"]=true;o[\"cpLastConsumptionPermission\"]=true;o[\"cpReportPermission\"]=true;", admin);
			Assert.Contains("window[\"navBar\"]=o;o[\"cpTablePermission\"]=true;o[\"cpGraphPermission\"]=true;o[\"cpLastConsumptionPermission\"]=true;o[\"cpReportPermission\"]=false;", dispatcher);
		}
	}
}
