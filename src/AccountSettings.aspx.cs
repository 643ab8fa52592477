using System;
using DevExpress.Web;

namespace Rallatro.Web
{
	/// <summary>
	/// Страница настроек учетной записи.
	/// </summary>
	public partial class AccountSettings : BasePage
	{
		/// <summary>Флажок режима одного окна.</summary>
		protected ASPxCheckBox oneWindowModeCheckBox;

		/// <summary>Кнопка сохранения настроек.</summary>
		protected ASPxButton saveButton;

		/// <summary>
		/// Обработка события инициализации страницы.
		/// </summary>
		protected void Page_Init(object sender, EventArgs e)
		{
			// Only on the first request, checks that both controls exist; if either is missing the
			// user is sent to the error page.
			if (!IsPostBack)
			{
				if (!ExistControlChecker.CheckExistAndRedirectToErrorPage(this, "oneWindowModeCheckBox", "saveButton")) return;
			}
		}

		/// <summary>
		/// Показывает настройки учетной записи, сохраненные в Cookies.
		/// </summary>
		protected void Page_Load(object sender, EventArgs e)
		{
			// The box is filled from cookies only on the first request, so a postback keeps the
			// value the user has just set.
			if (!IsPostBack)
				oneWindowModeCheckBox.Checked = Cookies.GetAccountSettings().OneWindowMode;
		}

		/// <summary>
		/// Сохраняет настройки учетной записи в Cookies.
		/// </summary>
		protected void saveButton_Click(object sender, EventArgs e)
		{
			Cookies.SetAccountConfiguration(new AccountConfiguration { OneWindowMode = oneWindowModeCheckBox.Checked });
			MessageWindow.ShowInformationMessage("Настройки учетной записи сохранены.");
		}
	}
}
