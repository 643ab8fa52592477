using System.Web;
using System.Web.Services;

namespace Rallatro.Web.Api
{
	/// <summary>
	/// Формат возвращаемого на клиент объекта с ошибкой.
	/// </summary>
	internal class ApiError
	{
		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public string ErrorMessage = "";

		/// <summary>
		/// Код ошибки.
		/// </summary>
		public ErrorCode ErrorCode = ErrorCode.None;
	}
}
