/*
 * Shows the event archive of one measure point's device for a chosen period in a grid, with export
 * to PDF, XLS, XLSX and RTF. Page_Load checks the access right, hooks up the apply button and
 * reads ObjectId. Page_LoadComplete then loads the point with its device, fetches the events for
 * the period and binds them. The period lives in ViewState: on the first request it comes from the
 * cookie or a three-day default, and the apply button replaces it. Control events run after Load
 * and before LoadComplete, so a new period is already stored when the data is fetched.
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
	/// Сводное описание для DeviceEvents.
	/// </summary>
	public class DeviceEvents : BasePage
	{
		/// <summary>
		/// Set by ParseInputParams from the ObjectId query value; it stays zero if parsing fails.
		/// </summary>
		private int objectId;
		private MeasurePoint measurePoint;

		protected ASPxPanel toolbox;
		protected ASPxMenu exportMenu;
		protected ASPxLabel titleLabel;
		protected ASPxGridView deviceEventsGrid;
		protected ASPxGridViewExporter gridExporter;
		protected ASPxNavBar navBar;
		protected ASPxNavBar paramsBar;

		private ASPxDateEdit startDateEdit
		{
			// Found on each access through the panel of the first paramsBar group rather than
			// stored. endDateEdit and applyButton use the same path.
			get { return (ASPxDateEdit)((ASPxPanel)paramsBar.Groups[0].FindControl("panel")).FindControl("startDateEdit"); }
		}
		private ASPxDateEdit endDateEdit
		{
			get { return (ASPxDateEdit)((ASPxPanel)paramsBar.Groups[0].FindControl("panel")).FindControl("endDateEdit"); }
		}
		private ASPxButton applyButton
		{
			get { return (ASPxButton)((ASPxPanel)paramsBar.Groups[0].FindControl("panel")).FindControl("applyButton"); }
		}

		#region Properties

		/// <summary>
		/// Начало периода.
		/// </summary>
		private DateTime startDate
		{
			// The period survives postbacks in ViewState. SetDefaultParams writes it on the first
			// request, and reading it before any write fails when unboxing null.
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
		#endregion

		#region Event Handlers

		protected void Page_Init(object sender, EventArgs e)
		{
			if (!this.IsPostBack)
			{
				if (!ExistControlChecker.CheckExistAndRedirectToErrorPage(this, "toolbox", "exportMenu", "titleLabel",
					"navBar", "deviceEventsGrid", "paramsBar", "panel", "startDateEdit",
					"endDateEdit", "applyButton"))
					return;
			}
		}

		protected void Page_Load(object sender, EventArgs e)
		{
			if (!SessionContext.Server.IsPermissionGranted(AccessRight.ViewDeviceEventsArchive))
			{
				Redirect.ToErrorPage("Учетная запись не обладает разрешением \"Просмотр архива событий устройства\", обратитесь к администратору.");
				return;
			}

			// Attached again on every request, because a handler added in code is not kept across
			// postbacks. It still fires, because button events are raised after Load.
			this.applyButton.Click += new EventHandler(applyButton_Click);
			ParseInputParams();
		}

		/// <summary>
		/// The Page_LoadComplete event handler.
		/// </summary>
		protected void Page_LoadComplete(object sender, EventArgs e)
		{
			// Only the first request takes defaults. Postbacks keep the ViewState period, which
			// applyButton_Click may have just changed.
			if (!this.IsPostBack) SetDefaultParams();

			// Получим точку учета по ее идентификатору
			measurePoint = SessionContext.Server.MeasurePoints.GetById(objectId, MeasurePointInfoFlags.Device);
			if (measurePoint == null)
			{
				Redirect.ToMainPage();
			}
			else
			{
				this.titleLabel.Text = this.measurePoint.FullTitle;
				if (this.measurePoint.Device == null)
				{
					Redirect.ToErrorPage("У выбранной точки учета не задано устройство. Настройте устройство в свойствах точки учета.");
				}
				else
				{
					// Получим данные
					DateTime start = this.startDate;
					// The end is moved to 23:59:59 so the whole last day is included: an end day D
					// gives a range up to D 23:59:59.
					DateTime end = new DateTime(this.endDate.Year, this.endDate.Month, this.endDate.Day, 23, 59, 59);
					DeviceEventRecord[] data = this.measurePoint.Device.EventsData.GetEvents(start, end);
					if (data.Length > 0)
					{
						// Установим источник данных для сетки
						deviceEventsGrid.DataSource = data;
						deviceEventsGrid.DataBind();
					}

					if (!MessageWindow.IsShowOnPageLoad && !ReportWindow.IsShowOnPageLoad) startDateEdit.Focus();
				}
			}
		}

		/// <summary>
		/// The Page_PreRender event handler.
		/// </summary>
		protected void Page_PreRender(object sender, EventArgs e)
		{
			MainMaster.RegisterIncludeScript("/Include/DeviceEvents.js");
			SetEnabledNavBarItems();
		}

		#region Parameters

		private void applyButton_Click(object sender, EventArgs e)
		{
			if (!ValidateInputData()) return;
			// Сохраняем период в Cookies
			Cookies.SetDataPeriod(startDateEdit.Date, endDateEdit.Date);

			InitializeParams();
		}
		/// <summary>
		/// Проверяет корректность введенных пользователем параметров.
		/// </summary>
		/// <returns>
		/// True - если введенные пользователем параметры корректны.
		/// False - если введенные пользователем параметры некорректны.
		/// </returns>
		private bool ValidateInputData()
		{
			// Equal dates pass and give a one-day period; only an end before the start is
			// rejected.
			if (endDateEdit.Date < startDateEdit.Date)
			{
				MessageWindow.ShowErrorMessage("Период задан неверно. Проверьте правильность задания периода.\nДата окончания периода должна быть больше даты начала");
				return false;
			}

			return true;
		}

		/// <summary>
		/// Copies the editor dates into the ViewState period that Page_LoadComplete reads.
		/// </summary>
		private void InitializeParams()
		{
			this.startDate = startDateEdit.Date;
			this.endDate = endDateEdit.Date;
		}

		private void SetDefaultParams()
		{
			Cookies.DataPeriod period = Cookies.GetDataPeriod();
			// A saved period is rejected when it is missing, when start is not before end, or when
			// either year lies outside 1900–2100. The fallback runs from three days before today
			// up to today. A single-day period that ValidateInputData accepted and saved to the
			// cookie is therefore not restored here.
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

			this.InitializeParams();
		}

		/// <summary>
		/// Разбирает входные параметры.
		/// </summary>
		private void ParseInputParams()
		{
			// The value is URL-decoded before parsing; anything that is not an integer sends the
			// user to the main page.
			if (!Int32.TryParse(Server.UrlDecode(Request.QueryString["ObjectId"] ?? ""), out this.objectId))
			{
				Redirect.ToMainPage();
			}
		}
		#endregion

		private void SetEnabledNavBarItems()
		{
			// Only the first group is checked, and items with other names keep their markup state.
			// The table, graph and last-consumption items share the ViewData right.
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

		protected void navBar_ItemClick(object source, NavBarItemEventArgs e)
		{
			throw new Exception(string.Format("Не реализована обработка на стороне сервера пункта панели навигации: \"{0}\"",
				e.Item.Name));
		}

		protected void deviceEventsGrid_CustomUnboundColumnData(object sender, ASPxGridViewColumnDataEventArgs e)
		{
			// Takes the row straight from the DataSource array by ListSourceRowIndex, so it relies
			// on Page_LoadComplete having bound that array in the same request.
			DeviceEventRecord item = ((DeviceEventRecord[])((ASPxGridView)sender).DataSource)[e.ListSourceRowIndex];
			if (e.Column.FieldName == "ArchiveType1")
			{
				e.Value = Utils.EnumUtils.GetDescription(item.ArchiveType);
			}
			if (e.Column.FieldName == "HeatLeadInNumber1")
			{
				// A lead-in number of zero is shown as the text "общ." instead of 0.
				if (item.HeatLeadInNumber == 0) 
					e.Value = "общ.";
				else
					e.Value = item.HeatLeadInNumber;
			}
		}

		/// <summary>
		/// Runs Page_LoadComplete again so the grid has its data source in this request before the
		/// exporter writes it. The title in titleLabel becomes the export file name.
		/// </summary>
		protected void exportMenu_ItemClick(object source, MenuItemEventArgs e)
		{
			// Получим данные и установим источник данных для сетки
			Page_LoadComplete(this, EventArgs.Empty);

			// Формируем файл печати и отдаем его пользователю
			switch (e.Item.Name)
			{
				case "pdf":
					this.gridExporter.WritePdfToResponse(this.titleLabel.Text);
					break;
				case "xls":
					this.gridExporter.WriteXlsToResponse(this.titleLabel.Text);
					break;
				case "xlsx":
					this.gridExporter.WriteXlsxToResponse(this.titleLabel.Text);
					break;
				case "rtf":
					this.gridExporter.WriteRtfToResponse(this.titleLabel.Text);
					break;
				default:
					throw new Exception(string.Format("Не реализована обработка на стороне сервера пункта меню: \"{0}\"",
						e.Item.Name));
			}
		}
		
		#endregion
	}
}
