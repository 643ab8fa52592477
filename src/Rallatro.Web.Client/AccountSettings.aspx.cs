using System;

namespace Rallatro.Web
{
	/// <summary>
	/// Страница настроек учетной записи.
	/// </summary>
	public partial class AccountSettings : BasePage
	{
	}
}
