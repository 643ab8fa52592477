using System;
using Rallatro.Common;
using Rallatro.Interop;

namespace Rallatro.Web
{
	/// <summary>
	/// Помощник для отправки запросов серверу.
	/// </summary>
	internal class RequestHelper
	{
		/// <summary>
		/// Отправляет запрос серверу и выбрасывает исключение, если ответ содержит сообщение об ошибке.
		/// </summary>
		public static PropertyBag SendRequest(Operation operation, PropertyBag request, int timeOut)
		{
			var response = SessionContext.Server.ExecuteRequest((int)operation, request, timeOut);

			// Any reply with a "Message" key counts as an error, and its text becomes the
			// exception message.
			if (response.Contains("Message"))
				throw new Exception((string)response["Message"]);
			
			return response;
		}
	}
}
