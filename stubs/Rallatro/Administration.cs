// Заменитель фреймворка Rallatro, пространство имен Rallatro.Administration: учетные записи и права.
using System;
using System.Linq;

namespace Rallatro.Administration
{
	/// <summary>Права учетной записи. Веб-интерфейс называет одно право по-разному на разных страницах:
	/// такие имена — синонимы с одним значением.</summary>
	[Flags]
	public enum AccessRight
	{
		None = 0,
		/// <summary>Просмотр данных (таблица, график, последние данные, профиль мощности).</summary>
		ViewData = 1,
		DataAccess = ViewData,
		DataView = ViewData,
		Measures = ViewData,
		ViewPermission = ViewData,
		CurrentDataWindow = ViewData,
		ElPointDataView = ViewData,
		Parameters = ViewData,
		ManageWithDataList = ViewData,
		/// <summary>Отчеты.</summary>
		ViewReports = 2,
		ViewReport = ViewReports,
		Report = ViewReports,
		Reports = ViewReports,
		ReportsAccess = ViewReports,
		ReportRead = ViewReports,
		ReportGeneration = ViewReports,
		ReportWindow = ViewReports,
		ManageWithReports = ViewReports,
		DocumentView = ViewReports,
		ViewDocuments = ViewReports,
		ElPointDataUploadOtherFormats = ViewReports,
		OperativeData = ViewReports,
		/// <summary>Температурный график.</summary>
		TemperatureGraph = 4,
		ReportTemperatureGraph = TemperatureGraph,
		HeatingSeasonWindow = TemperatureGraph,
		/// <summary>Анализ потребления по договору.</summary>
		AnalyzeConsumption = 8,
		ContractAnalysisWindow = AnalyzeConsumption,
		ReportTprex = AnalyzeConsumption,
		/// <summary>Архив событий прибора.</summary>
		ViewDeviceEventsArchive = 16,
		EventTableWindow = ViewDeviceEventsArchive,
		HotLineStatisticsAnalysis = ViewDeviceEventsArchive,
		ManageDevice = ViewDeviceEventsArchive,
		/// <summary>Выгрузка в XML 80020.</summary>
		ExportXml80020 = 32,
		ExportXml = ExportXml80020,
		/// <summary>Личный кабинет жильца.</summary>
		TenantAccess = 64,
		TenantOfficeAccounting = TenantAccess,
		/// <summary>Ввод показаний квартирных счетчиков.</summary>
		ManagePersonalCounterEntry = 128
	}

	public enum SystemAccountGroup
	{
		Administrators,
		Users
	}

	public enum StartPage
	{
		Default,
		MeasurePointList,
		NodeList,
		Map,
		TenantOffice
	}

	public enum DisconnectionCode
	{
		Unknown,
		ClientVersionIncorrect
	}

	/// <summary>Учетная запись пользователя сервера.</summary>
	public class Account
	{
		public string Login { get; set; }
		public string DisplayName { get; set; }
		public string Description { get; set; }
		public string[] Groups { get; set; }
		public bool TenantOfficeOnly { get; set; }
		public StartPage StartPage { get; set; }
		internal string Password { get; set; }
		internal string Email { get; set; }
		internal AccessRight Rights { get; set; }
		internal int[] Operations { get; set; }

		public bool IsMemberOf(SystemAccountGroup group)
		{
			return Groups != null && Groups.Contains(group.ToString());
		}
	}

	/// <summary>Учетные записи сервера.</summary>
	public class AccountManager
	{
		internal AccountManager(Core.RallatroServer server)
		{
			this.server = server;
		}

		private readonly Core.RallatroServer server;

		/// <summary>Учетная запись текущего соединения.</summary>
		public Account Current { get { return server.CurrentAccount; } }
	}
}
