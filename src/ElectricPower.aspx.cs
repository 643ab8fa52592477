/*
 * Shows a power profile for one electricity measure point, chosen by the ObjectId query value, as
 * a chart and a grid over a chosen period, and exports that profile. Page_Load checks the view
 * right and reads the id. On the first request Page_LoadComplete fills defaults from the period
 * cookie, then loads the point and binds the same record collection to every chart series and to
 * the grid. The period, data kind and averaging live in ViewState and are written only by
 * InitializeParams, so later requests reuse them and the apply button replaces them. The export
 * menu either zips one XML 80020 file per day or renders chart and grid together to PDF, XLS, XLSX
 * or RTF and ends the response.
 */
namespace Rallatro.Web {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Web;
	using System.Web.Security;
	using System.Web.UI;
	using System.Web.UI.HtmlControls;
	using System.Web.UI.WebControls;
	using System.Web.UI.WebControls.WebParts;
	using System.Text;
	using DevExpress.Web;
	using DevExpress.XtraReports.UI;
	using Rallatro.Data;
	using Rallatro.Administration;
	using Rallatro.Core;
	using Rallatro.Web.Client;
	using System.ComponentModel;
	using System.Data.Sql;
	using System.Timers;
	using System.IO;
	using System.Resources;
	using System.Reflection;
	using System.Runtime.Serialization.Json;

	using System.Web.Services;
	using System.Web.Services.Protocols;

	/// <summary>
	/// Сводное описание для ElectricPower.
	/// </summary>
	public class ElectricPower : BasePage
	{
		/// <summary>
		/// Parsed from the ObjectId query value on every request; left at 0 when parsing fails.
		/// </summary>
		private int objectId;

		/// <summary>
		/// Set in Page_LoadComplete or ExportXml80020 from objectId and null until then, so export
		/// code must load it first.
		/// </summary>
		private MeasurePoint measurePoint;

		/// <summary>
		/// Created anew for each print export before CreateCompositeLink, which builds every link
		/// on it; disposed after the file is written.
		/// </summary>
		private DevExpress.XtraPrinting.PrintingSystem printingSystem;

		protected ASPxPanel toolbox;
		protected ASPxMenu exportMenu;
		protected ASPxLabel titleLabel;
		protected DevExpress.XtraCharts.Web.WebChartControl electricPowerChart;
		protected ASPxGridViewExporter gridExporter;
		protected ASPxGridView electricPowerGrid;
		protected ASPxNavBar navBar;
		protected ASPxNavBar paramsBar;

		/// <summary>
		/// Each accessor walks the first paramsBar group to the "panel" control and finds the
		/// editor by ID on every call, so no control reference is cached between requests.
		/// </summary>
		private ASPxDateEdit startDateEdit
		{
			get { return (ASPxDateEdit)((ASPxPanel)paramsBar.Groups[0].FindControl("panel")).FindControl("startDateEdit"); }
		}
		private ASPxDateEdit endDateEdit
		{
			get { return (ASPxDateEdit)((ASPxPanel)paramsBar.Groups[0].FindControl("panel")).FindControl("endDateEdit"); }
		}
		private ASPxCheckBox rawRadioButton
		{
			get { return (ASPxCheckBox)((ASPxPanel)paramsBar.Groups[0].FindControl("panel")).FindControl("rawRadioButton"); }
		}
		private ASPxCheckBox realRadioButton
		{
			get { return (ASPxCheckBox)((ASPxPanel)paramsBar.Groups[0].FindControl("panel")).FindControl("realRadioButton"); }
		}
		private ASPxButton applyButton
		{
			get { return (ASPxButton)((ASPxPanel)paramsBar.Groups[0].FindControl("panel")).FindControl("applyButton"); }
		}
		private ASPxComboBox intervalComboBox
		{
			get { return (ASPxComboBox)((ASPxPanel)paramsBar.Groups[0].FindControl("panel")).FindControl("intervalComboBox"); }
		}

		#region Properties

		/// <summary>
		/// Начало периода.
		/// </summary>
		private DateTime startDate
		{
			// Unboxing cast: reading before InitializeParams has stored a value throws, because
			// ViewState returns null for a missing key.
			get { return (DateTime)this.ViewState["StartDate"]; }
			set { this.ViewState["StartDate"] = value; }
		}
		/// <summary>
		/// Конец периода.
		/// </summary>
		private DateTime endDate
		{
			get { return (DateTime)this.ViewState["EndDate"]; }
			set { this.ViewState["EndDate"] = value; }
		}
		/// <summary>
		/// Вид данных.
		/// </summary>
		private ElectricDataKind electricDataKind
		{
			get { return (ElectricDataKind)this.ViewState["dataKind"]; }
			set { this.ViewState["dataKind"] = value; }
		}
		/// <summary>
		/// Интервал усреднения.
		/// </summary>
		private ElectricPowerAveraging averagingInterval
		{
			get { return (ElectricPowerAveraging)this.ViewState["averagingInterval"]; }
			set { this.ViewState["averagingInterval"] = value; }
		}
		#endregion

		#region Event Handlers

		/// <summary>
		/// On the first request only, checks that the listed controls exist; the helper redirects
		/// to the error page and returns false when one is missing.
		/// </summary>
		protected void Page_Init(object sender, EventArgs e)
		{
			if (!this.IsPostBack)
			{
				if (!ExistControlChecker.CheckExistAndRedirectToErrorPage(this, "toolbox", "titleLabel",
					"electricPowerChart", "electricPowerGrid", "navBar", "paramsBar", "panel", "startDateEdit",
					"endDateEdit", "applyButton"))
					return;
			}
		}

		protected void Page_Load(object sender, EventArgs e)
		{
			// Permission is checked before anything else, so a user without the view right never
			// reaches parsing or data loading.
			if (!SessionContext.Server.IsPermissionGranted(AccessRight.ViewData))
			{
				Redirect.ToErrorPage("Учетная запись не обладает разрешением \"Просмотр данных\", обратитесь к администратору.");
				return;
			}

			// The handler is attached on every request because event wiring is not kept between
			// requests; postback events fire after Load, so the apply handler updates ViewState
			// before Page_LoadComplete reads it.
			this.applyButton.Click += new EventHandler(applyButton_Click);
			ParseInputParams();
		}

		/// <summary>
		/// The Page_LoadComplete event handler.
		/// </summary>
		protected void Page_LoadComplete(object sender, EventArgs e)
		{
			if (!this.IsPostBack)
			{
				// The combo must be filled before SetDefaultParams, since InitializeParams casts
				// intervalComboBox.Value; with index 0 selected that value is NotSet.
				FillElectricPowerAveraging();
				SetDefaultParams();
			}

			// Получим точку учета по ее идентификатору
			measurePoint = SessionContext.Server.MeasurePoints.GetById(objectId);
			// An unknown id sends the user to the main page, and a point of another system goes to
			// the error page.
			if (measurePoint == null)
			{
				Redirect.ToMainPage();
			}
			else
				if (measurePoint.SystemType != SystemType.Electricity)
				{
					Redirect.ToErrorPage("Просмотр профиля мощности возможен только для точек учета с системой Электроснабжение.");
				}
				else
				{
					this.titleLabel.Text = measurePoint.FullTitle;
					if (!this.IsPostBack)
					{
						// The axis is set here only on the first request; later period changes
						// reach it through applyButton_Click.
						ConfigAxisX();
					}
					// Получим данные и установим источник данных для диаграммы и сетки
					MeasurePointElectricPowerRecordCollection data;
					// The start is cut to midnight and the end stretched to 23:59:59 so the whole
					// end day is included; an end date of Wednesday 00:00 queries through
					// Wednesday 23:59:59.
					data = measurePoint.Data.GetElectricPower(startDate.Date, new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59), electricDataKind, averagingInterval);
					// With no records, no new data source is assigned to the chart series and the
					// grid is not rebound.
					if (data.Count > 0)
					{
						foreach (DevExpress.XtraCharts.Series electricSeries in this.electricPowerChart.Series)
							electricSeries.DataSource = data;
						this.electricPowerGrid.DataSource = data;
						this.electricPowerGrid.DataBind();
					}

					// Focus is skipped when a message or report window opens on load, so the popup
					// keeps it.
					if (!MessageWindow.IsShowOnPageLoad && !ReportWindow.IsShowOnPageLoad) this.startDateEdit.Focus();
				}
		}

		/// <summary>
		/// The Page_PreRender event handler.
		/// </summary>
		protected void Page_PreRender(object sender, EventArgs e)
		{
			MainMaster.RegisterIncludeScript("/Include/ElectricPower.js");
			// Enabled state is recomputed on each render from the current rights.
			SetEnabledNavBarItems();
		}

		#region Parameters

		private void applyButton_Click(object sender, EventArgs e)
		{
			// An invalid period shows a message and leaves ViewState and the axis unchanged.
			if (!ValidateInputData()) return;
			// Сохраняем период в Cookies
			Cookies.SetDataPeriod(startDateEdit.Date, endDateEdit.Date);

			// ViewState is updated first because ConfigAxisX reads startDate and endDate.
			InitializeParams();
			ConfigAxisX();
		}

		private void SetDefaultParams()
		{
			Cookies.DataPeriod period = Cookies.GetDataPeriod();
			// The cookie period is used only if it is present, starts before it ends and has both
			// years within 1900 to 2100; otherwise the range runs from today minus three days to
			// today.
			if (period == null || period.StartDate >= period.EndDate || period.StartDate.Year < 1900 || period.StartDate.Year > 2100 ||
				period.EndDate.Year < 1900 || period.EndDate.Year > 2100)
			{
				this.startDateEdit.Date = DateTime.Today.AddDays(-3);
				this.endDateEdit.Date = DateTime.Today;
			}
			else
			{
				this.startDateEdit.Date = period.StartDate;
				this.endDateEdit.Date = period.EndDate;
			}

			// Real data is the default kind; both boxes are set so GetCheckedDataKind sees exactly
			// one checked.
			this.realRadioButton.Checked = true;
			this.rawRadioButton.Checked = false;

			this.InitializeParams();
		}

		private void FillElectricPowerAveraging()
		{
			// The enum values are stored as item values and read back by the cast in
			// InitializeParams.
			intervalComboBox.Items.Add("По умолчанию", ElectricPowerAveraging.NotSet);
			intervalComboBox.Items.Add("Часовое", ElectricPowerAveraging.Hour);
			intervalComboBox.Items.Add("Суточное", ElectricPowerAveraging.Day);
			intervalComboBox.SelectedIndex = 0;
		}

		/// <summary>
		/// Инициализирует локальные переменные на основе входных параметров.
		/// </summary>
		private void InitializeParams()
		{
			// Copies the editors into ViewState, the only place these four properties are written.
			this.startDate = this.startDateEdit.Date;
			this.endDate = this.endDateEdit.Date;
			this.electricDataKind = this.GetCheckedDataKind();
			this.averagingInterval = (ElectricPowerAveraging)this.intervalComboBox.Value;
		}

		/// <summary>
		/// Разбирает входные параметры.
		/// </summary>
		private void ParseInputParams()
		{
			// A missing ObjectId becomes an empty string, which fails TryParse and redirects to
			// the main page; the value is URL-decoded before parsing.
			if (!Int32.TryParse(Server.UrlDecode(Request.QueryString["ObjectId"] ?? ""), out this.objectId))
			{
				Redirect.ToMainPage();
			}
		}

		private bool ValidateInputData()
		{
			// Equal dates are rejected too, so the end date must fall after the start date.
			if (endDateEdit.Date <= startDateEdit.Date)
			{
				MessageWindow.ShowErrorMessage("Период задан неверно. Проверьте правильность задания периода.\nДата окончания периода должна быть больше даты начала");
				return false;
			}

			return true;
		}

		private void ConfigAxisX()
		{
			foreach (DevExpress.XtraCharts.Series electricSeries in electricPowerChart.Series)
			{
				// Each series view is cast to LineSeriesView; a series with another view type
				// would throw InvalidCastException.
				DevExpress.XtraCharts.AxisXBase axisX = ((DevExpress.XtraCharts.LineSeriesView)electricSeries.View).AxisX;
				// Auto range is turned off so the axis shows the whole chosen period, from start
				// midnight to end 23:59:59, even where data is sparse.
				axisX.VisualRange.Auto = false;
				axisX.WholeRange.SetMinMaxValues(startDate.Date, new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59));
				axisX.VisualRange.SetMinMaxValues(startDate.Date, new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59));
			}
		}
		#endregion

		private void SetEnabledNavBarItems()
		{
			// Only the first group's items are examined, and items with other names keep their
			// current Enabled state; three items follow the view right and the report item follows
			// the report right.
			foreach (NavBarItem item in navBar.Groups[0].Items)
			{
				switch (item.Name)
				{
					case "TableItem":
						item.Enabled = SessionContext.Server.IsPermissionGranted(AccessRight.ViewData);
						break;
					case "GraphItem":
						item.Enabled = SessionContext.Server.IsPermissionGranted(AccessRight.ViewData);
						break;
					case "LastConsumptionItem":
						item.Enabled = SessionContext.Server.IsPermissionGranted(AccessRight.ViewData);
						break;
					case "ReportItem":
						item.Enabled = SessionContext.Server.IsPermissionGranted(AccessRight.ViewReport);
						break;
				}
			}
		}

		private ElectricDataKind GetCheckedDataKind()
		{
			// Real wins when both boxes are checked; with neither checked an exception stops the
			// request.
			if (realRadioButton.Checked) return ElectricDataKind.Real;
			if (rawRadioButton.Checked) return ElectricDataKind.Raw;
			throw new Exception("Вид данных электроэнергии не выбран.");
		}

		protected void navBar_ItemClick(object source, NavBarItemEventArgs e)
		{
			// Any navigation item that posts back to the server throws here, whatever its name.
			throw new Exception(string.Format("Не реализована обработка на стороне сервера пункта панели навигации: \"{0}\"",
				e.Item.Name));
		}
		/// <summary>
		/// Формирует составную ссылку для печати и выгрузки в файлы форматов PDF, XLS, RTF.
		/// </summary>
		/// <param name="title">Заголовок, используется для формирования колонтитула страницы.</param>
		/// <returns>Составную ссылку для печати и выгрузки в файлы форматов PDF, XLS, RTF.</returns>
		private DevExpress.XtraPrintingLinks.CompositeLink CreateCompositeLink(String title)
		{
			// The title goes into the page header of each exported page.
			DevExpress.XtraPrinting.PageHeaderFooter phf = new DevExpress.XtraPrinting.PageHeaderFooter();
			phf.Header.Content.Add(title);

			DevExpress.XtraPrinting.PrintableComponentLink ExportLink = new DevExpress.XtraPrinting.PrintableComponentLink(printingSystem);
			ExportLink.Component = this.gridExporter;

			DevExpress.XtraPrinting.PrintableComponentLink ChartLink = new DevExpress.XtraPrinting.PrintableComponentLink(printingSystem);
			// The chart is bound before being handed to the link so its printed image contains the
			// current data.
			this.electricPowerChart.DataBind();
			ChartLink.Component = this.electricPowerChart.Chart;
			// Объединение ссылок в одну составную
			DevExpress.XtraPrintingLinks.CompositeLink CompositeLink = new DevExpress.XtraPrintingLinks.CompositeLink(printingSystem);
			CompositeLink.PageHeaderFooter = phf;
			CompositeLink.Landscape = true;
			// The chart is added before the grid, so it comes first in the document;
			// CreateDocument builds the pages in the shared printingSystem.
			CompositeLink.Links.AddRange(new object[] { ChartLink, ExportLink });
			CompositeLink.CreateDocument();

			return CompositeLink;
		}

		private string GetVatIdForMeasurePoint(MeasurePoint measurePoint)
		{
			// An empty string is returned when no customer is found, which leaves the VAT part of
			// the file names empty, giving names that start with "80020__".
			string vatId = "";
			// Any type other than Regular is treated as communal and cast accordingly; the
			// customer is taken from the node, or from the house of the point's room.
			if (measurePoint.Type == MeasurePointType.Regular)
			{
				Node node = ((RegularMeasurePoint)measurePoint).GetNode(NodeInfoFlags.Customer);
				if (node != null && node.Customer != null) vatId = node.Customer.VatId;
			}
			else
			{
				Communal.Room room = ((Communal.CommunalMeasurePoint)measurePoint).GetRoom(Communal.RoomInfoFlags.None);
				if (room != null)
				{
					Communal.House house = room.GetHouse(NodeInfoFlags.Customer);
					if (house != null && house.Customer != null) vatId = house.Customer.VatId;
				}
			}
			return vatId;
		}

		private void ExportXml80020()
		{
			// Получим точку учета по ее идентификатору
			measurePoint = SessionContext.Server.MeasurePoints.GetById(objectId);
			if (measurePoint == null)
			{
				Redirect.ToMainPage();
			}
			else
			{
				DateTime dateFrom = startDate.Date;

				string vatId = GetVatIdForMeasurePoint(measurePoint);

				// Получим данные
				Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile();
				try
				{
					// Both bounds are inclusive at day level: a period from Monday to Wednesday
					// yields three entries, each covering one day from 00:00 to 23:59:59.
					for (; dateFrom <= endDate.Date; dateFrom = dateFrom.AddDays(1))
					{
						byte[] buf = measurePoint.Data.ExportElectricPowerToXml80020(dateFrom, new DateTime(dateFrom.Year, dateFrom.Month, dateFrom.Day, 23, 59, 59), electricDataKind, averagingInterval);
						// A null buffer for any day ends the method without sending a response;
						// the finally block still disposes the archive.
						if (buf == null) return;
						// Entry names combine the VAT id and the day in ddMMyyyy form, so each day
						// gets a distinct name within the archive.
						string xmlFileName = "80020_" + vatId + "_" + dateFrom.ToString("ddMMyyyy") + "_001.xml";
						zip.AddEntry(xmlFileName, buf);
					}

					Response.Clear();
					Response.Buffer = false;
					Response.Charset = "UTF-8";
					Response.ContentEncoding = System.Text.Encoding.UTF8;
					Response.AppendHeader("Content-Type", "application/zip; charset=utf-8");
					// The archive name is built from the period bounds and the VAT id.
					string name = string.Format("xml80020_{0}_{1}_{2}.zip", startDate.ToString("ddMMyyyy"), endDate.ToString("ddMMyyyy"), vatId);
					Response.AddHeader("content-disposition", "attachment; filename=" + name);

					// Запись и выгрузка ZIP-архива
					zip.Save(Response.OutputStream);
					// Response.End stops the rest of the page lifecycle, so no page markup is
					// appended to the archive; the finally block still runs.
					Response.End();
				}
				finally
				{
					if (zip != null) zip.Dispose();
				}
 
			}
		}

		protected void exportMenu_ItemClick(object source, MenuItemEventArgs e)
		{
			// Формируем файл печати и отдаем его пользователю
			if (e.Item.Name == "xml80020")
			{
				// XML export needs its own right; without it a warning is shown and the page
				// renders normally.
				if (SessionContext.Server.IsPermissionGranted(AccessRight.ExportXml80020))
					ExportXml80020();
				else
					MessageWindow.ShowWarningMessage("Учетная запись не обладает разрешением \"Экспорт данных в формат Xml80020\", обратитесь к администратору.");
				return;
			}
			

			// Получим данные и установим источник данных для диаграммы и сетки
			Page_LoadComplete(this, EventArgs.Empty);

			// Печать/выгрузка в файл
			printingSystem = new DevExpress.XtraPrinting.PrintingSystem();
			// measurePoint is set here only because Page_LoadComplete was invoked just above; menu
			// events fire before the page's own LoadComplete, when nothing is loaded or bound yet.
			string title = "Профиль мощности " + measurePoint.FullTitle;
			DevExpress.XtraPrintingLinks.CompositeLink CompositeLink = CreateCompositeLink(title);
			// The printing system, the link and the stream are disposed together when Response.End
			// unwinds the block.
			using (printingSystem)
			using (CompositeLink)
			using (MemoryStream ms = new MemoryStream())
			{
				// Задаем имя файла
				string fileName = Utils.FileUtils.RemoveInvalidFileNameCharacters(title);
				// Выгружаем в файл
				Response.Clear();
				Response.Buffer = false;
				Response.Charset = "UTF-8";
				Response.ContentEncoding = System.Text.Encoding.UTF8;

				// Each format sets the extension, the content type and the export call; an unknown
				// item name throws before any bytes are written.
				switch (e.Item.Name)
				{
					case "pdf":
						fileName += ".pdf";
						Response.AppendHeader("Content-Type", "application/pdf; charset=utf-8");
						CompositeLink.PrintingSystem.ExportToPdf(ms);
						break;
					case "xls":
						fileName += ".xls";
						Response.AppendHeader("Content-Type", "application/xls; charset=utf-8");
						CompositeLink.PrintingSystem.ExportToXls(ms);
						break;
					case "xlsx":
						fileName += ".xlsx";
						Response.AppendHeader("Content-Type", "application/xlsx; charset=utf-8");
						CompositeLink.PrintingSystem.ExportToXlsx(ms);
						break;
					case "rtf":
						fileName += ".rtf";
						Response.AppendHeader("Content-Type", "application/rtf; charset=utf-8");
						CompositeLink.PrintingSystem.ExportToRtf(ms);
						break;
					default:
						throw new Exception(string.Format("Не реализована обработка на стороне сервера пункта меню: \"{0}\"",
							e.Item.Name));
				}

				Response.AppendHeader("Content-Transfer-Encoding", "binary");

				string contentDisposition;
				// Browsers reporting IE 7.0 or 8.0 get a bare percent-escaped name; user agents
				// containing "android" get a quoted name with disallowed characters replaced; all
				// others get a plain quoted name plus an RFC 5987 filename* value that carries
				// non-ASCII titles.
				if (Request.Browser.Browser == "IE" && (Request.Browser.Version == "7.0" || Request.Browser.Version == "8.0"))
					contentDisposition = "attachment; filename=" + Uri.EscapeDataString(fileName);
				else if (Request.UserAgent != null && Request.UserAgent.ToLowerInvariant().Contains("android"))
					contentDisposition = "attachment; filename=\"" + MakeAndroidSafeFileName(fileName) + "\"";
				else
					contentDisposition = "attachment; filename=\"" + fileName + "\"; filename*=UTF-8''" + Uri.EscapeDataString(fileName);

				Response.AddHeader("Content-Disposition", contentDisposition);
				// The whole export is held in memory and written in one call.
				Response.BinaryWrite(ms.ToArray());
				Response.End();
			}
		}

		/// <summary>
		/// Permitted characters on Android, enclose the filename with "" to use spaces
		/// but these are not good for a file name as get parameter. We make it entirely safe.
		/// From: https://code.google.com/p/android/issues/detail?id=9922#c6
		/// and: https://code.google.com/p/android/issues/detail?id=9922#c3
		/// </summary>
		private static readonly Dictionary<char, char> AndroidAllowedChars =
			"abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ._-+,@£$€!½§~'=()[]{}0123456789"
				.ToDictionary(c => c, c => c);

		/// <summary>
		/// Converts every character to a safe one for android compatibility
		/// (See: https://code.google.com/p/android/issues/detail?id=9922),
		/// allows for quotation marks but that makes no difference for the get parameter.
		/// Replace any non-ascii characters with underscore.
		/// </summary>
		private string MakeAndroidSafeFileName(string fileName)
		{
			// Each character not in AndroidAllowedChars becomes '_', so a Cyrillic title such as
			// "Профиль мощности" turns into underscores while ".pdf" stays; the length is
			// unchanged.
			char[] chars = fileName.ToCharArray();
			for (int i = 0; i < chars.Length; i++)
			{
				if (!AndroidAllowedChars.ContainsKey(chars[i]))
					chars[i] = '_';
			}

			return new string(chars);
		}
		
		#endregion
	}
}
