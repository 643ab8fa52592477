// Заменитель фреймворка Rallatro, пространство имен Rallatro.Reports: шаблоны отчетов и формирование отчетов.
// Отчет строится по архиву потребления точек учета (объекта учета или одной точки) за период и по состоянию
// объектов и точек учета; страницы отчета — документ системы печати XtraReport.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;
using Rallatro.Administration;
using Rallatro.Core;
using Rallatro.Data;
using Rallatro.Networking;
using Rallatro.Utils;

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
		/// <summary>Ширина содержимого страницы отчета, пикселей.</summary>
		private const float Width = 670;

		public ReportManager(RallatroServer server)
		{
			this.server = server;
		}

		private readonly RallatroServer server;

		public ReportTemplate[] GetReportTemplateList(ReportType type, ReportEntity entity)
		{
			return server.State.ReportTemplates.Where(t => t.Type == type && t.Entity == entity).ToArray();
		}

		/// <summary>
		/// Отчет по шаблону для объекта учета (все его точки учета) или точки учета: таблица архива каждой точки учета
		/// с данными за период и строкой итогов. Нет данных ни по одной точке — информационное сообщение.
		/// </summary>
		public XtraReport GenerateReport(int entityId, ReportEntity entity, int reportId, DeviceDataType dataType, DateTime startDate, DateTime endDate)
		{
			if (!server.IsPermissionGranted(AccessRight.ViewReports))
				throw new PermissionDeniedException("Нет разрешения на формирование отчетов.");
			var template = GetReportTemplateList(ReportType.Report, entity).FirstOrDefault(t => t.Id == reportId);
			var node = entity == ReportEntity.Node ? server.Nodes.GetById(entityId, NodeInfoFlags.None) : null;
			var point = entity == ReportEntity.MeasurePoint ? server.MeasurePoints.GetById(entityId) : null;
			if (template == null || node == null && point == null)
				throw new GenerateReportException("Шаблон или объект отчета не найден.");
			var title = node != null ? "Объект учета: " + node.Title : "Точка учета: " + point.FullTitle;
			var archive = dataType.Normalize();
			var data = (node != null ? node.Systems.GetAllMeasurePoints() : new[] { point })
				.Select(p => Tuple.Create(p, p.Data.GetConsumption(startDate, endDate, dataType))).Where(p => p.Item2.Count > 0).ToList();
			var period = string.Format("с {0:dd.MM.yyyy} по {1:dd.MM.yyyy}", startDate, endDate);
			if (data.Count == 0)
			{
				var exception = new GenerateReportException(string.Format("{0}. Нет данных ({1}) за период {2}.", title, archive.GetDescription().ToLower(), period));
				exception.Data["IsInfoMessage"] = true;
				throw exception;
			}
			string dateFormat = archive == DeviceDataType.Hour ? "dd.MM.yyyy HH:mm" : archive == DeviceDataType.Month ? "MM.yyyy" : "dd.MM.yyyy";
			return CreateReport(graph =>
			{
				float y = Header(graph, template.Title, title, "Период: " + period + ", данные: " + archive.GetDescription().ToLower());
				foreach (var item in data)
				{
					y = Row(graph, Row(graph, y, 5, false, BorderSide.None), 10, true, BorderSide.None, item.Item1.Title);
					var columns = Columns(item.Item1.SystemType).Select(c => c.Split(':')).ToArray();
					Func<MeasurePointConsumptionRecord, string, double?> value = (record, name) => (double?)record.GetType().GetProperty(name).GetValue(record, null);
					y = Row(graph, y, 9, true, BorderSide.All, new[] { "Дата" }.Concat(columns.Select(c => c[1])).ToArray());
					foreach (var record in item.Item2)
						y = Row(graph, y, 9, false, BorderSide.All, new[] { record.DateTime.ToString(dateFormat) }.Concat(columns.Select(c => Format(value(record, c[0])))).ToArray());
					y = Row(graph, y, 9, true, BorderSide.All, new[] { "Итого" }.Concat(columns.Select(c =>
					{
						var values = item.Item2.Select(r => value(r, c[0])).Where(v => v != null).Select(v => v.Value).ToList();
						return values.Count == 0 ? "" : Format(PointArchive.IsIntegral(c[0]) ? values.Sum() : values.Average());
					})).ToArray());
				}
			});
		}

		/// <summary>Отчет о состоянии системы: объекты учета и их точки учета с состоянием и временем последних данных.</summary>
		public XtraReport GenerateSystemStateReport()
		{
			if (!server.IsPermissionGranted(AccessRight.ReportRead) || !server.Accounts.Current.IsMemberOf(SystemAccountGroup.Administrators))
				throw new PermissionDeniedException("Нет разрешения на формирование отчета о состоянии системы.");
			var points = server.MeasurePoints.GetList();
			return CreateReport(graph =>
			{
				float y = Row(graph, Header(graph, "Состояние системы", "Организация: " + server.Owner, "На " + DateTime.Now.ToString("dd.MM.yyyy HH:mm")),
					9, true, BorderSide.All, "Объект учета", "Точка учета", "Состояние", "Последние данные");
				foreach (var node in server.Nodes.GetList().OrderBy(n => n.Title, Comparer<string>.Create(SortUtils.NaturalCompareStrings)))
				{
					// точки учета объекта и квартир дома
					var nodePoints = points.Where(p => p.Owner == node).ToArray();
					if (nodePoints.Length == 0)
						y = Row(graph, y, 9, false, BorderSide.All, node.Title, "Нет точек учета", "", "");
					foreach (var point in nodePoints)
					{
						var last = point.Data.GetLastConsumption();
						y = Row(graph, y, 9, false, BorderSide.All, node.Title, point.Title, point.State.GetDescription(), last == null ? "Нет данных" : last.DateTime.ToString("dd.MM.yyyy HH:mm"));
					}
				}
				Row(graph, Row(graph, y, 5, false, BorderSide.None), 10, false, BorderSide.None, "Точек учета: " + points.Length + "; " + string.Join(", ",
					Enum.GetValues(typeof(MeasurePointState)).Cast<MeasurePointState>().Select(state => state.GetDescription() + ": " + points.Count(p => p.State == state))));
			});
		}

		/// <summary>Строит страницы отчета ссылкой на его системе печати.</summary>
		private static XtraReport CreateReport(Action<BrickGraphics> draw)
		{
			var report = new XtraReport();
			var link = new Link(report.PrintingSystem);
			link.CreateDetailArea += (sender, e) => draw(e.Graph);
			link.CreateDocument();
			return report;
		}

		/// <summary>Заголовок отчета и две строки под ним; возвращает отступ сверху после них.</summary>
		private static float Header(BrickGraphics graph, string title, string line1, string line2)
		{
			return Row(graph, Row(graph, Row(graph, 0, 14, true, BorderSide.None, title), 10, false, BorderSide.None, line1), 10, false, BorderSide.None, line2);
		}

		/// <summary>
		/// Строка отчета высотой в два размера шрифта с отступа y: одна строка текста, ячейки таблицы (первый столбец шире)
		/// или пустое место без ячеек; возвращает отступ после нее.
		/// </summary>
		private static float Row(BrickGraphics graph, float y, float size, bool bold, BorderSide sides, params string[] cells)
		{
			graph.Font = new Font("Arial", size, bold ? FontStyle.Bold : FontStyle.Regular);
			float height = size * 2, first = cells.Length == 1 ? Width : 140, width = (Width - first) / Math.Max(cells.Length - 1, 1);
			if (cells.Length == 0)
				graph.DrawEmptyBrick(new RectangleF(0, y, Width, height));
			for (int i = 0; i < cells.Length; i++)
				graph.DrawString(cells[i], Color.Black, new RectangleF(i == 0 ? 0 : first + (i - 1) * width, y, i == 0 ? first : width, height), sides);
			return y + height;
		}

		/// <summary>Столбцы отчета по системе учета: имя значения записи потребления и заголовок.</summary>
		private static string[] Columns(SystemType systemType)
		{
			switch (systemType)
			{
				case SystemType.Electricity:
					return new[] { "Ap:A+, кВт·ч", "An:A-, кВт·ч", "Rp:R+, квар·ч", "Rn:R-, квар·ч" };
				case SystemType.Gas:
					return new[] { "T:T, °C", "P:P, кгс/см²", "V:V, м³", "V_std:Vст, м³" };
				case SystemType.ColdWater:
					return new[] { "M_in:M, т", "V_in:V, м³" };
				default:
					return new[] { "T_in:T1, °C", "T_out:T2, °C", "M_in:M1, т", "M_out:M2, т", "Q_delta:Q, Гкал" };
			}
		}

		private static string Format(double? value)
		{
			return value == null ? "" : value.Value.ToString("0.###");
		}
	}
}
