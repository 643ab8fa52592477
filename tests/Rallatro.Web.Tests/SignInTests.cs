using System.Net;
using Xunit;

namespace Rallatro.Web.Tests
{
	[Collection("Site")]
	public class SignInTests
	{
		private readonly SiteFixture site;

		public SignInTests(SiteFixture site)
		{
			this.site = site;
		}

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
	}
}
