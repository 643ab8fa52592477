namespace Rallatro.Web
{
	/// <summary>Код ошибки Ajax-запроса (AjaxError.ErrorCode), передается клиентским скриптам.</summary>
	public enum AjaxErrorCode
	{
		/// <summary>
		/// None is the zero value. Client scripts receive these codes, so keep the member order.
		/// </summary>
		None,
		NoConnection,
		ServerError
	}
}
