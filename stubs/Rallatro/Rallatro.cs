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
		[System.ComponentModel.Description("Нет")] None = 0,
		[System.ComponentModel.Description("Отопление")] Heat = 1,
		[System.ComponentModel.Description("Горячее водоснабжение")] HotWater = 2,
		[System.ComponentModel.Description("Холодное водоснабжение")] ColdWater = 3,
		[System.ComponentModel.Description("Пар")] Steam = 4,
		[System.ComponentModel.Description("Газ")] Gas = 5,
		GasSupply = Gas,
		Cold = Gas,
		[System.ComponentModel.Description("Электроэнергия")] Electricity = 6,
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
		internal string Account { get; set; }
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
