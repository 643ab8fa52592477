/*
 * Checks the notification menu: the icon URL carries the account's notification count as overlay
 * text, and the notification grid lists the messages. These tests build a Browser and call SignIn
 * directly, with the password equal to the login.
 */
using System.Linq;
using System.Net.Http;
using Xunit;

namespace Rallatro.Web.Tests
{
	[Collection("Site")]
	public class NotificationTests
	{
		private readonly SiteFixture site;

		public NotificationTests(SiteFixture site)
		{
			this.site = site;
		}

		[Fact]
		public void Menu_ShowsTheCountAndTheListOfTheAccountsNotifications()
		{
			var browser = new Browser(site);
			browser.SignIn("admin", "admin");
			var page = browser.Get("/Main/MeasurePointList.aspx");

			// In the HTML the ampersand is encoded as &amp;. The request below uses the raw URL
			// from a new HttpClient without the browser's cookies and only checks that the
			// response is a PNG.
			Assert.Contains("/GetImage.aspx?image=notification32&amp;overlaytext=3", page.Html);
			var rows = page.Rows("notificationGrid");
			Assert.Equal(new[] { "Нет связи с прибором на объекте «Котельная № 9».", "Срок поверки теплосчетчика истекает через 30 дней.", "Обновление сервера установлено." }, rows.Select(r => r.Value[1]));
			Assert.Contains("notificationGrid_r0c0_importanceImage\" title=\"Ошибка\" src=\"/Images/importance_error.png\"", page.Html);
			using (var client = new HttpClient())
			{
				var image = client.GetAsync("http://127.0.0.1:" + site.Port + "/GetImage.aspx?image=notification32&overlaytext=3").Result;
				Assert.Equal("image/png", image.Content.Headers.ContentType.MediaType);
			}
		}
	
		[Fact]
		public void AccountWithoutNotifications_ShowsZeroAndAnEmptyList()
		{
			var browser = new Browser(site);
			browser.SignIn("tenant", "tenant");
			var page = browser.Get("/TenantOffice/Totals.aspx");

			// An account with no notifications still gets the icon, with an overlay of 0.
			Assert.Contains("/GetImage.aspx?image=notification32&amp;overlaytext=0", page.Html);
			Assert.Empty(page.Rows("notificationGrid"));
		}
	}
}
