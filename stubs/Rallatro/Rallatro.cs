// Заменитель клиентской библиотеки сервера ЛЭРС УЧЕТ (фреймворк Rallatro), корневое пространство имен:
// общие исключения, перечисления и уведомления, видимые из всех пространств имен веб-интерфейса.
using System;

namespace Rallatro
{
	/// <summary>Ошибка, о которой сообщает сервер ЛЭРС УЧЕТ.</summary>
	public class RallatroException : Exception
	{
		public RallatroException(string message) : base(message) { }
	}

	/// <summary>Операции, на выполнение которых проверяются права учетной записи.</summary>
	public enum OperationID
	{
		DataBrowserView = 20100,
		ViewIncidentList = DataBrowserView,
		Map_View = 20123
	}

	/// <summary>Тип системы учета (ресурса).</summary>
	public enum SystemType
	{
		None = 0,
		Heat = 1,
		HotWater = 2,
		ColdWater = 3,
		Steam = 4,
		Gas = 5,
		GasSupply = Gas,
		Cold = Gas,
		Electricity = 6,
		ElectricitySupply = Electricity,
		Electro = Electricity,
		ElectroSnt = Electricity
	}

	/// <summary>Важность уведомления.</summary>
	public enum Importance
	{
		[System.ComponentModel.Description("Информация")] Info,
		[System.ComponentModel.Description("Предупреждение")] Warning,
		[System.ComponentModel.Description("Ошибка")] Error
	}

	/// <summary>Уведомление учетной записи; статические поля — ключи данных уведомления сервера.</summary>
	public class Notification
	{
		public const string Operation = "Operation";
		public const string MeasurePointState = "MeasurePointState";
		public const string MeasurePointID = "MeasurePointID";

		public int Id { get; set; }
		public Importance Importance { get; set; }
		public string Text { get; set; }
		public DateTime Date { get; set; }
	}

	/// <summary>Сведения о версии клиентской библиотеки.</summary>
	public class RallatroInfo : Core.RallatroInfo
	{
	}
}

namespace Rallatro.Core
{
	public class RallatroInfo
	{
		public static int LocalBuildNumber { get { return typeof(RallatroInfo).Assembly.GetName().Version.Build; } }
		public static string LocalFullVersion { get { return typeof(RallatroInfo).Assembly.GetName().Version.ToString(); } }
	}
}
