// Заменитель фреймворка Rallatro, пространство имен Rallatro.Reports: шаблоны отчетов и формирование отчетов.
using System;
using System.Linq;
using DevExpress.XtraReports.UI;
using Rallatro.Core;
using Rallatro.Data;

namespace Rallatro.Reports
{
	public enum ReportEntity
	{
		Node,
		MeasurePoint
	}

	public enum ReportType
	{
		Report,
		SystemStateReport
	}

	/// <summary>Ошибка формирования отчета; Data["IsInfoMessage"] = true — информационное сообщение.</summary>
	public class GenerateReportException : Exception
	{
		public GenerateReportException(string message) : base(message) { }
	}

	/// <summary>Шаблон отчета.</summary>
	public class ReportTemplate
	{
		public int Id { get; set; }
		public string Title { get; set; }
		public ReportType Type { get; set; }
		public ReportEntity Entity { get; set; }
	}

	/// <summary>Отчеты сервера.</summary>
	public class ReportManager
	{
		public ReportManager(RallatroServer server)
		{
			this.server = server;
		}

		private readonly RallatroServer server;

		public ReportTemplate[] GetReportTemplateList(ReportType type, ReportEntity entity)
		{
			return server.State.ReportTemplates.Where(t => t.Type == type && t.Entity == entity).ToArray();
		}

		public XtraReport GenerateReport(int entityId, ReportEntity entity, int reportId, DeviceDataType dataType, DateTime startDate, DateTime endDate)
		{
			throw new NotImplementedException();
		}
	}
}
