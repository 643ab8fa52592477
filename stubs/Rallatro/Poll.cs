// Заменитель фреймворка Rallatro, пространство имен Rallatro.Poll: настройки опроса приборов.
using System.ComponentModel;

namespace Rallatro.Poll
{
	/// <summary>Тип канала связи с прибором.</summary>
	public enum CommunicationLink
	{
		[Description("Нет")] None,
		[Description("Коммутируемая линия")] Dialup,
		[Description("Прямое подключение")] Direct,
		[Description("GPRS")] Gprs,
		[Description("GSM")] Gsm,
		[Description("TCP/IP")] Ip
	}
}
