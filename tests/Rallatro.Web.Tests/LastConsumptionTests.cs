/*
 * Checks the last consumption and readings page for a node (ObjectType=1) and for one measure
 * point (ObjectType=2), its export menu, and where bad ids or a missing right lead. Lists pulls
 * the option texts of a point's select lists out of the HTML, and Names cuts each text down to its
 * parameter name. Download posts the page form back as a click on one export menu item and keeps
 * the response header and body, which the export test inspects as text, bytes or zip entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Ionic.Zip;
using Xunit;

namespace Rallatro.Web.Tests
{
	[Collection("Site")]
	public class LastConsumptionTests
	{
		private const string Url = "/Main/LastConsumption.aspx";
		private readonly SiteFixture site;

		public LastConsumptionTests(SiteFixture site)
		{
			this.site = site;
		}

		/// <summary>Списки последних данных точки учета: потребление, затем показания (тексты элементов).</summary>
		private static List<string[]> Lists(Page page, int measurePointId)
		{
			// The id must end in _list plus the point id directly before the closing quote, so
			// point 1 does not also match _list14; each select yields its HTML-decoded option
			// texts in page order.
			return Regex.Matches(page.Html, "<select id=\"[^\"]*_list" + measurePointId + "\"[^>]*>(.*?)</select>", RegexOptions.Singleline).Cast<Match>()
				.Select(list => Regex.Matches(list.Groups[1].Value, "<option[^>]*>(.*?)</option>").Cast<Match>().Select(o => WebUtility.HtmlDecode(o.Groups[1].Value)).ToArray())
				.ToList();
		}

		private static string[] Names(string[] items)
		{
			// Each item must contain " = "; otherwise IndexOf gives -1 and Substring throws,
			// failing the test.
			return items.Select(item => item.Substring(0, item.IndexOf(" = "))).ToArray();
		}

		[Fact]
		public void Node_ShowsEveryPointsLastConsumptionAndReadings_WithTheParametersOfItsSystem()
		{
			var browser = site.SignedIn("admin");
			var page = browser.Get(Url + "?ObjectId=1&ObjectType=1");
			var heat = Lists(page, 1);
			var power = Lists(page, 4);

			Assert.Contains("class=\"last_consumption_title\">Котельная № 9<", page.Html);
			// The node page shows each header four times, with the time on a whole hour.
			Assert.Equal(4, Regex.Matches(page.Html, "Последнее потребление на: \\d\\d\\.\\d\\d\\.\\d{4} \\d\\d:00<").Count);
			Assert.Equal(4, Regex.Matches(page.Html, "Последние показания на: \\d\\d\\.\\d\\d\\.\\d{4} \\d\\d:00<").Count);
			Assert.Equal(new[] { "T1", "T2", "ΔT", "Tхв", "Tнв", "M1", "M2", "ΔM", "V1", "V2", "ΔV", "Q1", "Q2", "ΔQ", "P1", "P2", "ΔP" }, Names(heat[0]));
			Assert.Equal(new[] { "M1", "M2", "V1", "V2", "Q1", "Q2", "ΔQ", "Работа" }, Names(heat[1]));
			// Each item is a name, an optional tariff such as (T1), " = ", a signed number with
			// no-break spaces between thousand groups, a comma and two decimals, then a unit
			// without spaces.
			Assert.All(heat.Concat(power).SelectMany(list => list), item => Assert.Matches("^\\S+( \\(T\\d\\))? = -?\\d{1,3}(\u00A0\\d{3})*,\\d\\d \\S+$", item));
			Assert.Equal(new[] { "∑A+", "∑A-", "∑R+", "∑R-", "P+", "P-", "Q+", "Q-" }, Names(power[0]).Skip(16));
			Assert.EndsWith(" кВт", power[0][20]);
			Assert.EndsWith(" квар·ч", power[1][18]);
			var noData = browser.Get(Url + "?ObjectId=2&ObjectType=1").Html;
			Assert.Contains(">Нет данных потребления<", noData);
			Assert.Contains(">Нет показаний<", noData);
			var empty = browser.Get(Url + "?ObjectId=4&ObjectType=1");
			Assert.Equal("У объекта нет ни одной доступной точки учета. Просмотр последних данных невозможен.", empty.Message);
			Assert.DoesNotContain("exportMenu", empty.Html);
		}

		[Fact]
		public void MeasurePoint_ShowsItsOwnLastData_WithTheDatesAsHeaders()
		{
			var page = site.SignedIn("admin").Get(Url + "?ObjectId=4&ObjectType=2");

			Assert.Contains("class=\"last_consumption_title\">Котельная № 9 — Электроэнергия<", page.Html);
			Assert.Matches("dxrp-header last_consumption_label\">\\s*Последнее потребление на: ", page.Html);
			Assert.Matches("dxrp-header last_consumption_label\">\\s*Последние показания на: ", page.Html);
			Assert.Equal(new[] { 24, 20 }, Lists(page, 4).Select(list => list.Length));
			Assert.Empty(Lists(page, 1));
		}

		[Fact]
		public void Export_DownloadsTheShownValuesInEachFormat()
		{
			var browser = site.SignedIn("admin");
			var page = browser.Get(Url + "?ObjectId=4&ObjectType=2");
			var shown = Lists(page, 4).SelectMany(list => list).ToArray();
			var name = Uri.EscapeDataString("Последние данные потребления по Котельная № 9 — Электроэнергия");

			var pdf = Download.Export(site, browser, Url + "?ObjectId=4&ObjectType=2", page, "pdf");
			var xls = Download.Export(site, browser, Url + "?ObjectId=4&ObjectType=2", page, "xls");
			var xlsx = Download.Export(site, browser, Url + "?ObjectId=4&ObjectType=2", page, "xlsx");
			var rtf = Download.Export(site, browser, Url + "?ObjectId=4&ObjectType=2", page, "rtf");

			Assert.StartsWith("%PDF", pdf.Text);
			Assert.Contains("filename*=UTF-8''" + name + ".pdf", pdf.Disposition);
			Assert.Equal(new byte[] { 0xD0, 0xCF, 0x11, 0xE0 }, xls.Data.Take(4));
			Assert.Contains(name + ".xls", xls.Disposition);
			Assert.All(shown, item => Assert.Contains(item, xlsx.Entry("xl/sharedStrings.xml")));
			// The number is cut from the first shown item: for A+ (T1) = 12 345,67 кВт·ч the text
			// after = is trimmed and split on ordinary spaces, which keeps the no-break-spaced 12
			// 345,67 whole.
			Assert.Contains("A+ (T1) = " + shown[0].Split('=')[1].Trim().Split(' ')[0], rtf.Text);
		}

		[Fact]
		public void BadObjectOrMissingRight_EndsWhereTheCodeSendsIt()
		{
			var browser = site.SignedIn("admin");

			Assert.Equal("/Main/MeasurePointList.aspx", browser.Get(Url + "?ObjectId=x&ObjectType=1").Location);
			Assert.Equal("/Main/MeasurePointList.aspx", browser.Get(Url + "?ObjectId=1&ObjectType=x").Location);
			Assert.Equal("/Main/MeasurePointList.aspx", browser.Get(Url + "?ObjectId=99&ObjectType=2").Location);
			Assert.Equal("/Main/MeasurePointList.aspx", browser.Get(Url + "?ObjectId=99&ObjectType=1").Location);
			Assert.Contains("Учетная запись не обладает разрешением &quot;Просмотр данных&quot;", site.SignedIn("guest").Get(Url + "?ObjectId=1&ObjectType=1").Html);
		}
	}

	/// <summary>Файл, который страница отдает на пункт своего меню экспорта.</summary>
	internal class Download
	{
		public string Disposition;
		public byte[] Data;

		/// <summary>
		/// Decodes the body as UTF-8, which serves only prefix and content checks on binary files.
		/// </summary>
		public string Text
		{
			get { return Encoding.UTF8.GetString(Data); }
		}

		/// <summary>Текст файла из архива (xlsx, zip).</summary>
		public string Entry(string name)
		{
			// Reads the whole body as a zip archive and returns one entry's text, so it fits xlsx
			// downloads and not pdf, xls or rtf.
			using (var zip = ZipFile.Read(new MemoryStream(Data)))
			using (var reader = new StreamReader(zip[name].OpenReader()))
				return reader.ReadToEnd();
		}

		public string[] Entries
		{
			get
			{
				using (var zip = ZipFile.Read(new MemoryStream(Data)))
					return zip.Entries.Select(entry => entry.FileName).ToArray();
			}
		}

		/// <summary>Обратная отправка формы страницы пунктом item меню exportMenu.</summary>
		public static Download Export(SiteFixture site, Browser browser, string url, Page page, string item)
		{
			var form = page.Form();
			// The argument is the digits inside the __doPostBack link of the menu item whose
			// data-name equals item; an item missing from the menu gives an empty argument.
			form["__EVENTTARGET"] = page.Target("exportMenu");
			form["__EVENTARGUMENT"] = Regex.Match(page.Html, "data-name=\"" + item + "\"[^>]*><a href=\"javascript:__doPostBack\\([^,]*,&#39;(\\d+)&#39;\\)").Groups[1].Value;
			// A separate client shares the browser's cookie container, so the post runs under the
			// same sign-in; redirects are not followed, so a redirect comes back as is instead of
			// the file.
			using (var client = new HttpClient(new HttpClientHandler { CookieContainer = browser.Cookies, AllowAutoRedirect = false }) { BaseAddress = new Uri("http://127.0.0.1:" + site.Port) })
			using (var response = client.PostAsync(url, new FormUrlEncodedContent(form)).Result)
			{
				IEnumerable<string> disposition;
				// A response without Content-Disposition yields an empty string instead of
				// throwing.
				return new Download
				{
					Disposition = response.Content.Headers.TryGetValues("Content-Disposition", out disposition) ? string.Join(";", disposition) : "",
					Data = response.Content.ReadAsByteArrayAsync().Result
				};
			}
		}
	}
}
