using System;
using System.Web.UI;

namespace Rallatro.Web
{
	/// <summary>
	/// Страница входа в L-GateWeb.
	/// </summary>
	public partial class Default : BasePage
	{
		/// <summary>
		/// Обработка события инициализации страницы.
		/// </summary>
		protected void Page_Init(object sender, EventArgs e)
		{
			if (!IsPostBack)
			{
				string[] controlsToCheck =
				{
					"customLogin"
				};

				// Checked on the first request only; a false result ends initialization here.
				if (!ExistControlChecker.CheckExistAndRedirectToErrorPage(this, controlsToCheck))
				{
					return;
				}
			}
		}
	}
}
