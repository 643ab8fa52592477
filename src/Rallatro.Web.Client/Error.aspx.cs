using System;

namespace Rallatro.Web
{
	/// <summary>
	/// Страница сообщения об ошибке.
	/// </summary>
	public partial class Error : BasePage
	{
	}
}
