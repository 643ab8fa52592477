using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI.WebControls;
using DevExpress.Web;
using DevExpress.XtraReports.UI;
using Rallatro.Administration;
using Rallatro.Data;
using Rallatro.Reports;
using Rallatro.Web.Client;

namespace Rallatro.Web
{
	/// <summary>
	/// Страница просмотра сформированного отчета.
	/// </summary>
	public partial class ConsumptionReport : BasePage
	{
		/// <summary>
		/// Формат дат периода в строке запроса
		/// </summary>
		private const string DATE_FORMAT = "yyyy-MM-dd";

		protected ASPxButton exportButton;
		protected Literal reportContent;

		private ReportType reportType;
		private int reportId;
		private ReportEntity reportEntity;
		private int[] objectIds;
		private DeviceDataType dataType;
		private DateTime startDate;
		private DateTime endDate;

		/// <summary>
		/// Название отчета (имя файла экспорта)
		/// </summary>
		private string reportTitle;

		/// <summary>
		/// Сформированный отчет (null, если данных нет)
		/// </summary>
		private XtraReport report;

		#region Обработчики событий страницы

		/// <summary>
		/// Обработчик события "Инициализация страницы"
		/// </summary>
		protected void Page_Init(object sender, EventArgs e)
		{
			if (!IsPostBack)
			{
				// Проверить наличие обязательных элементов страницы
				if (!ExistControlChecker.CheckExistAndRedirectToErrorPage(this, "exportButton", "reportContent"))
					return;
			}
		}

		/// <summary>
		/// Обработчик события "Загрузка страницы"
		/// </summary>
		protected void Page_Load(object sender, EventArgs e)
		{
			// The report is built only if parsing did not end the request.
			ParseInputParams();
			if (!MainMaster.IsTerminating)
				GenerateReport();
		}

		/// <summary>
		/// Обработчик события "Перед визуализацией страницы": вывод страниц отчета
		/// </summary>
		protected void Page_PreRender(object sender, EventArgs e)
		{
			// The export button is hidden whenever no report was built: the system state report
			// returned null, the template was missing, or the period was invalid.
			exportButton.Visible = report != null;
			if (report == null)
				return;
			using (MemoryStream ms = new MemoryStream())
			{
				report.ExportToHtml(ms);
				reportContent.Text = Encoding.UTF8.GetString(ms.ToArray());
			}
		}

		/// <summary>
		/// Обработчик нажатия кнопки "Экспорт в PDF"
		/// </summary>
		protected void exportButton_Click(object sender, EventArgs e)
		{
			if (report == null)
				return;
			// Invalid characters are removed and trailing dots are trimmed, so "Отчет." becomes
			// "Отчет.pdf".
			string fileName = Rallatro.Utils.FileUtils.RemoveInvalidFileNameCharacters(reportTitle).TrimEnd('.') + ".pdf";
			using (MemoryStream ms = new MemoryStream())
			{
				report.ExportToPdf(ms);
				Response.Clear();
				Response.AppendHeader("Content-Type", "application/pdf");
				// filename* carries the UTF-8 percent-encoded name so that non-ASCII titles keep
				// their letters.
				Response.AddHeader("Content-Disposition", "attachment; filename=\"" + fileName + "\"; filename*=UTF-8''" + Uri.EscapeDataString(fileName));
				Response.BinaryWrite(ms.ToArray());
				// Ending the response stops the page from appending its HTML after the PDF bytes.
				Response.End();
			}
		}

		#endregion

		#region Служебные методы страницы

		/// <summary>
		/// Разобрать входные параметры: тип отчета; для отчета по шаблону — шаблон, сущность, объекты, тип данных и период
		/// </summary>
		private void ParseInputParams()
		{
			int value;
			// A missing or non-numeric ReportType means Report; SystemStateReport needs no other
			// parameter.
			reportType = Int32.TryParse(Request.QueryString["ReportType"], out value) ? (ReportType)value : ReportType.Report;
			if (reportType == ReportType.SystemStateReport)
				return;

			int entity, type;
			// All five parameters are required, and both dates must match yyyy-MM-dd exactly in
			// invariant culture; any failure leads to the main page.
			if (!Int32.TryParse(Request.QueryString["ReportId"], out reportId)
				|| !Int32.TryParse(Request.QueryString["ReportEntity"], out entity)
				|| !Int32.TryParse(Request.QueryString["DataType"], out type)
				|| !DateTime.TryParseExact(Request.QueryString["StartDate"], DATE_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out startDate)
				|| !DateTime.TryParseExact(Request.QueryString["EndDate"], DATE_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out endDate))
			{
				Redirect.ToMainPage();
				return;
			}
			reportEntity = (ReportEntity)entity;
			dataType = (DeviceDataType)type;
			// Empty, non-numeric and non-positive ids are dropped, so "5,,x,-2,7" gives [5, 7].
			objectIds = (Request.QueryString["ObjectIds"] ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(id => Int32.TryParse(id, out value) ? value : 0).Where(id => id > 0).ToArray();
			if (objectIds.Length == 0)
				Redirect.ToMainPage();
		}

		/// <summary>
		/// Сформировать отчет: о состоянии системы или по шаблону для всех объектов одним отчетом
		/// </summary>
		private void GenerateReport()
		{
			if (reportType == ReportType.SystemStateReport)
			{
				reportTitle = "Состояние системы";
				report = SessionContext.Reports.GenerateSystemStateReport();
				return;
			}

			// The template must belong to the requested entity in the session's list; an unknown
			// id leads to the main page.
			var template = SessionContext.Reports.GetReportTemplateList(ReportType.Report, reportEntity).FirstOrDefault(t => t.Id == reportId);
			if (template == null)
			{
				Redirect.ToMainPage();
				return;
			}
			reportTitle = template.Title;

			// Equal dates are allowed here, so a one-day report is possible.
			if (startDate > endDate)
			{
				MessageWindow.ShowErrorMessage("Период задан неверно. Проверьте правильность задания периода.");
				return;
			}

			var generator = new BatchReportGenerator();
			// The end day is extended to 23:59:59 so the whole last day is included.
			report = generator.GenerateReport(objectIds, reportEntity, reportId, dataType, startDate, endDate.Add(new TimeSpan(23, 59, 59)));
			// объекты без данных: информационное сообщение
			if (generator.ErrorMessage.Length > 0)
				MessageWindow.ShowInformationMessage(generator.ErrorMessage.TrimEnd());
		}

		#endregion

		#region Методы страницы

		/// <summary>
		/// Получает список шаблонов отчетов для сущности (окно формирования отчетов): {id, tt}, tt — название в кодировке HTML
		/// </summary>
		/// <param name="reportEntity">Сущность отчета (ReportEntity).</param>
		[System.Web.Services.WebMethod(EnableSession = true)]
		public static object[] GetReportTemplateList(int reportEntity)
		{
			// Without a session or the ReportWindow right, the client gets null instead of a list.
			if (!SessionContext.IsExists || !SessionContext.Server.IsPermissionGranted(AccessRight.ReportWindow))
				return null;
			return SessionContext.Reports.GetReportTemplateList(ReportType.Report, (ReportEntity)reportEntity)
				.Select(template => (object)new { id = template.Id, tt = HttpUtility.HtmlEncode(template.Title) }).ToArray();
		}

		#endregion
	}
}
