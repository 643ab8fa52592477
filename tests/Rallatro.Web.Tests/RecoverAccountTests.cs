/*
 * Drives the password recovery form. Each call loads the form in a fresh, signed-out Browser,
 * reads the captcha code the page prints, and posts the form back with a login and either that
 * code or a fixed wrong one. Success is judged by the confirmation text and by the newest .eml
 * file in the mail folder under common application data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Rallatro.Web.Tests
{
	[Collection("Site")]
	public class RecoverAccountTests
	{
		private const string Url = "/RecoverAccount.aspx";
		private readonly SiteFixture site;

		public RecoverAccountTests(SiteFixture site)
		{
			this.site = site;
		}

		/// <summary>Отправка формы восстановления пароля с кодом, показанным капчей (или неверным).</summary>
		private Page Recover(string login, bool rightCode = true)
		{
			var browser = new Browser(site);
			var page = browser.Get(Url);
			// The code is taken from the element with class dxca-code and sent in lower case, so
			// the success test passes only if the site accepts that case.
			var code = Regex.Match(page.Html, "class=\"dxca-code\">(\\w+)<").Groups[1].Value;
			return browser.Post(Url, page, new Dictionary<string, string>
			{
				[page.Name("userNameTextBox")] = login,
				[page.Name("captcha")] = rightCode ? code.ToLower() : "00000",
				[page.Name("recoveryPasswordButton")] = "Восстановить пароль"
			});
		}

		[Fact]
		public void KnownLogin_WithTheRightCode_SendsTheMessageToTheAccountsEmail()
		{
			// The login is padded with spaces and capitalised, yet the mail must still go to the
			// tenant account.
			var page = Recover(" Tenant ");

			Assert.Contains("было отправлено письмо с инструкцией для сброса пароля", page.Html);
			Assert.Contains("(телефон: +7 (900) 123-45-67).<br><br><a href=\"/Default.aspx\">", page.Html);
			Assert.DoesNotContain("userNameTextBox", page.Html);
			// The .eml file with the latest write time is taken as the message this request
			// produced.
			var mail = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "RALLATRO", "Mail"))
				.GetFiles("*.eml").OrderBy(f => f.LastWriteTime).Last();
			Assert.StartsWith("To: tenant@localhost", File.ReadAllText(mail.FullName));
			Assert.Contains("сброс пароля учетной записи \"tenant\"", File.ReadAllText(mail.FullName));
		}

		/// <summary>
		/// Each case is one refusal: an empty login, a login of 31 characters (one over the limit
		/// in its message), a login that cannot be recovered, a wrong code, and an unknown login.
		/// </summary>
		[Theory]
		[InlineData("", true, "Необходимо указать имя входа.")]
		[InlineData("a234567890123456789012345678901", true, "Длина имени входа превышает максимально допустимую в 30 символов.")]
		[InlineData("PollHost", true, "Невозможно восстановить пароль для указанного имени входа.")]
		[InlineData("tenant", false, "Код введен неверно.")]
		[InlineData("nobody", true, "Учетная запись с именем входа \"nobody\" не найдена.")]
		public void WrongInput_GetsItsMessage_AndTheFormStays(string login, bool rightCode, string message)
		{
			var page = Recover(login, rightCode);

			Assert.Contains(message, page.Html);
			Assert.Contains("value=\"Восстановить пароль\"", page.Html);
			Assert.DoesNotContain("было отправлено письмо", page.Html);
		}

		[Fact]
		public void SignedInUser_GoesToTheMainPage()
		{
			var browser = new Browser(site);
			browser.SignIn("tenant", "tenant");

			// A signed-in account that opens the recovery page is redirected to its start page
			// instead of seeing the form.
			Assert.Equal("/TenantOffice/Totals.aspx", browser.Get(Url).Location);
		}
	}
}
