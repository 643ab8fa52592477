using System;
using System.Web;
using System.Web.UI.WebControls;

namespace Rallatro.Web
{
	/// <summary>
	/// Страница сообщения об ошибке.
	/// </summary>
	/// <remarks>
	/// Параметры: errorMessage — текст ошибки (в виде HTML), ShowLinkDefaultPage=1 — показать ссылку на страницу входа.
	/// </remarks>
	public partial class Error : BasePage
	{
		protected Literal errorMessage;
		protected HyperLink defaultPageLink;

		protected void Page_Load(object sender, EventArgs e)
		{
			string text = Request.QueryString["errorMessage"];
			if (String.IsNullOrEmpty(text))
				text = "Произошла непредвиденная ошибка. Обратитесь за помощью к администратору.";
			errorMessage.Text = HttpUtility.HtmlEncode(HttpUtility.HtmlDecode(text)).Replace("\r", "").Replace("\n", "<br>");
			defaultPageLink.Visible = Request.QueryString["ShowLinkDefaultPage"] == "1";
		}
	}
}
