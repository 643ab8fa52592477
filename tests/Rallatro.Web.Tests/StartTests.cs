/*
 * Covers sign-in and the pages around it: where each account lands, why a sign-in is refused, the
 * remembered password, the return address after a signed-out visit, the main menu and exit, and
 * the error page. Browser does not follow redirects, so each step reads the Location header to see
 * where the site sends the user.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace Rallatro.Web.Tests
{
	[Collection("Site")]
	public class StartTests
	{
		private readonly SiteFixture site;

		public StartTests(SiteFixture site)
		{
			this.site = site;
		}

		/// <summary>
		/// Each account gets a 302 to its own start page in answer to the posted login form.
		/// </summary>
		[Theory]
		[InlineData("admin", "/Main/MeasurePointList.aspx")]
		[InlineData("operator", "/Main/NodeList.aspx")]
		[InlineData("tenant", "/TenantOffice/Totals.aspx")]
		public void SignIn_LandsOnTheAccountsStartPage(string login, string startPage)
		{
			var browser = new Browser(site);
			Assert.Contains("Вход в систему", browser.Get("/").Html);

			var page = browser.SignIn(login, login);

			Assert.Equal(HttpStatusCode.Found, page.Status);
			Assert.Equal(startPage, page.Location);
		}

		/// <summary>
		/// A refused sign-in answers 200 with the form and shows the reason in the message window.
		/// The long login is 31 characters.
		/// </summary>
		[Theory]
		[InlineData("admin", "wrong", "Неверное имя входа или пароль.")]
		[InlineData("admin", "", "Необходимо указать имя входа и пароль.")]
		[InlineData("a234567890123456789012345678901", "x", "Длина имени входа превышает")]
		[InlineData("PollHost", "x", "Невозможно войти в систему с использованием указанного имени входа.")]
		public void SignIn_Refused_ShowsTheReasonInTheMessageWindow(string login, string password, string message)
		{
			var page = new Browser(site).SignIn(login, password);

			Assert.Equal(HttpStatusCode.OK, page.Status);
			Assert.Contains(message, page.Message);
		}
	
		[Fact]
		public void RememberedPassword_SignsInAgain_ButNotWithNoAutoLogin()
		{
			var browser = new Browser(site);
			browser.SignIn("admin", "admin", remember: true);
			// Expiring only the session cookie imitates a new browser session while keeping the
			// cookie set by the remembered sign-in.
			Action newSession = () => browser.Cookies.GetCookies(new Uri("http://127.0.0.1:" + site.Port))["ASP.NET_SessionId"].Expired = true;

			newSession();
			// With NoAutoLogin=1 the sign-in form is shown. Without it the remembered login signs
			// admin in again and redirects to its start page.
			Assert.Contains("Вход в систему", browser.Get("/Default.aspx?NoAutoLogin=1").Html);
			Assert.Equal("/Main/MeasurePointList.aspx", browser.Get("/Default.aspx").Location);
			newSession();
			// After a second session loss a protected card opens with 200, so the remembered login
			// also works outside Default.aspx.
			Assert.Equal(HttpStatusCode.OK, browser.Get("/Main/MeasurePointCard.aspx?ObjectId=1").Status);
		}

		[Fact]
		public void PageOpenedSignedOut_ReturnsToItWithAllParametersAfterSignIn()
		{
			var browser = new Browser(site);
			const string url = "/Main/MeasurePointCard.aspx?ObjectId=4&From=test";

			var page = browser.Get(url);
			// The signed-out visit is redirected to sign-in with a ReturnUrl. That Location is
			// then used as the form URL, and the redirect after sign-in must restore the path with
			// both query parameters.
			Assert.StartsWith("/Default.aspx?NoAutoLogin=1&ReturnUrl=", page.Location);

			Assert.Equal(url, browser.SignIn("admin", "admin", url: page.Location).Location);
		}

		[Fact]
		public void MainMenu_FollowsTheRights_AndExitSignsOut()
		{
			var admin = new Browser(site);
			admin.SignIn("admin", "admin");
			var adminMenu = Menu(admin.Get("/Main/MeasurePointCard.aspx?ObjectId=1"));
			var user = new Browser(site);
			user.SignIn("operator", "operator");
			var page = user.Get("/Main/MeasurePointCard.aspx?ObjectId=1");
			var userMenu = Menu(page);

			Assert.Equal(new[] { true, true, true }, new[] { adminMenu["Incident"], adminMenu["Map"], adminMenu["SystemStateReport"] });
			Assert.Equal(new[] { false, false, false }, new[] { userMenu["Incident"], userMenu["Map"], userMenu["SystemStateReport"] });
			Assert.True(adminMenu.ContainsKey("TenantOffice"));
			Assert.False(userMenu.ContainsKey("TenantOffice"));

			// The Exit item's postback argument is the second quoted argument of its __doPostBack
			// call, where the quotes are encoded as &#39;.
			var exit = Regex.Match(page.Html, "data-name=\"Exit\"><a href=\"javascript:__doPostBack\\(&#39;.*?&#39;,&#39;(.*?)&#39;\\)").Groups[1].Value;
			var signedOut = user.Post("/Main/MeasurePointCard.aspx?ObjectId=1", page, new Dictionary<string, string> { ["__EVENTTARGET"] = page.Target("mainMenu"), ["__EVENTARGUMENT"] = exit });
			Assert.Equal("/Default.aspx?NoAutoLogin=1", signedOut.Location);
			// After exit the same card no longer opens and redirects to the sign-in page.
			Assert.StartsWith("/Default.aspx", user.Get("/Main/MeasurePointCard.aspx?ObjectId=1").Location);
		}

		[Fact]
		public void TenantOnlyAccount_IsKeptToTheTenantOffice()
		{
			var browser = new Browser(site);
			browser.SignIn("tenant", "tenant");

			// A tenant-only account opening a main page is redirected back to the tenant office.
			Assert.Equal("/TenantOffice/Totals.aspx", browser.Get("/Main/MeasurePointList.aspx").Location);
		}

		[Fact]
		public void ErrorInsideAPage_EndsOnTheErrorPage_AndIsLogged()
		{
			var browser = new Browser(site);
			browser.SignIn("admin", "admin");
			var page = browser.Get("/Main/MeasurePointList.aspx");

			// A navigation bar argument with no server handler raises an error. The site must show
			// its error page and write the error into the newest .log file under common
			// application data.
			var error = browser.Post("/Main/MeasurePointList.aspx", page, new Dictionary<string, string> { ["__EVENTTARGET"] = page.Target("navBar"), ["__EVENTARGUMENT"] = "0.0" });

			Assert.Contains("Произошла непредвиденная ошибка", error.Html);
			var log = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "RALLATRO", "Logs"))
				.GetFiles("*.log").OrderBy(f => f.LastWriteTime).Last();
			Assert.Contains("Не реализована обработка на стороне сервера пункта панели навигации: \"CardItem\"", File.ReadAllText(log.FullName));
		}

		/// <summary>Пункты главного меню страницы: имя и доступность.</summary>
		private static Dictionary<string, bool> Menu(Page page)
		{
			// Items with dxm-disabled map to false and the others to true. A hidden item has no
			// key at all, which is how the tenant office item is checked; a repeated item name
			// would make ToDictionary throw.
			return Regex.Matches(page.Html, "<li class=\"dxm-item( dxm-disabled)?\" data-name=\"(\\w+)\"")
				.Cast<Match>().ToDictionary(m => m.Groups[2].Value, m => !m.Groups[1].Success);
		}
	}
}
