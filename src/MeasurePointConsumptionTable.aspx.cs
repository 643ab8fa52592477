/*
 * Shows one measure point's data as a DevExpress grid, either as final totals or as consumption
 * records nested from months down to days, hours and current readings. Page_Load checks the view
 * permission, hooks the apply button and reads ObjectId from the query string. Page_LoadComplete
 * loads the measure point, seeds the defaults on the first request, rebuilds the columns and binds
 * the data; by then a posted-back apply click has already copied the panel's values into
 * ViewState. Each expanded row gets a child grid from DetailRowTemplate, and
 * consumptionGrid_HtmlRowCreated binds it to the slice of the shared consumption data inside the
 * parent row's period. The cell events then rewrite the display text and colour values flagged as
 * bad or calculated.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Data;
using DevExpress.Web;
using DevExpress.Web.Data;
using Rallatro.Administration;
using Rallatro.Core;
using Rallatro.Data;
using Rallatro.Diag;
using Rallatro.Utils;
using Rallatro.Web.Utility;
using Unit = Rallatro.Data.Unit;
using DefaultBoolean = DevExpress.Utils.DefaultBoolean;

namespace Rallatro.Web
{
	///<summary>
	/// Страница представления точки учета в виде таблицы потребления.
	///</summary>
    public class MeasurePointConsumptionTable : BasePage
	{
		/// <summary>
		/// Protected fields whose names match control IDs in the markup, so ASP.NET assigns them
		/// before the page events run.
		/// </summary>
		protected ASPxPanel toolbox;
		protected ASPxMenu exportMenu;
		protected ASPxLabel titleLabel;
		protected ASPxGridView consumptionGrid;
		protected ASPxGridViewExporter gridExporter;
		protected ASPxNavBar navBar;
		protected ASPxNavBar paramsBar;

		/// <summary>
		/// Operation code passed to IsOperationAllowed; it decides whether the incident column is
		/// built and whether the incident log is loaded.
		/// </summary>
		private const int IncidentReportOperation = 8139;

		/// <summary>
		/// Filled by ParseInputParams during Load and read in Page_LoadComplete; it is left at 0
		/// when the query value does not parse.
		/// </summary>
		private int objectId;
		/// <summary>
		/// Loaded in Page_LoadComplete and then read by the grid events and detail rows for
		/// reporting day, reporting hour, system type and display flags.
		/// </summary>
		private MeasurePoint measurePoint;
		/// <summary>
		/// Set only in consumption mode by InitializeConsumptionData, which holds every checked
		/// level at once; the top grid and every detail grid take their rows from this one object.
		/// </summary>
		private MeasurePointConsumption consumption;
		/// <summary>
		/// Stays null unless the incident operation is allowed; GetIncidentsForDateTime then yields
		/// empty text.
		/// </summary>
		private IncidentLogRecord[] incidentLog;
		/// <summary>
		/// Stays null unless the point has a device and the user may manage devices; the event text
		/// helpers then yield empty text.
		/// </summary>
		private DeviceEventRecord[] deviceEvents;
		/// <summary>
		/// Source name handed to AppLogger when an error is logged.
		/// </summary>
		private static readonly string CLASS_NAME = typeof(MeasurePointConsumptionTable).FullName;

		#region Element properties

		/// <summary>
		/// Each getter finds the inner "panel" of the first params bar group on every access and
		/// then looks up its control by ID; Page_Init checks on the first request that these IDs
		/// exist.
		/// </summary>
		private ASPxDateEdit startDateEdit
		{
			get
			{
				ASPxPanel panel = (ASPxPanel)paramsBar.Groups[0].FindControl("panel");
				return (ASPxDateEdit)panel.FindControl("startDateEdit");
			}
		}

		private ASPxDateEdit endDateEdit
		{
			get
			{
				ASPxPanel panel = (ASPxPanel)paramsBar.Groups[0].FindControl("panel");
				return (ASPxDateEdit)panel.FindControl("endDateEdit");
			}
		}

		private ASPxCheckBox monthCheckBox
		{
			get
			{
				ASPxPanel panel = (ASPxPanel)paramsBar.Groups[0].FindControl("panel");
				return (ASPxCheckBox)panel.FindControl("monthCheckBox");
			}
		}

		private ASPxCheckBox dayCheckBox
		{
			get
			{
				ASPxPanel panel = (ASPxPanel)paramsBar.Groups[0].FindControl("panel");
				return (ASPxCheckBox)panel.FindControl("dayCheckBox");
			}
		}

		private ASPxCheckBox hourCheckBox
		{
			get
			{
				ASPxPanel panel = (ASPxPanel)paramsBar.Groups[0].FindControl("panel");
				return (ASPxCheckBox)panel.FindControl("hourCheckBox");
			}
		}

		private ASPxCheckBox currentCheckBox
		{
			get
			{
				ASPxPanel panel = (ASPxPanel)paramsBar.Groups[0].FindControl("panel");
				return (ASPxCheckBox)panel.FindControl("currentCheckBox");
			}
		}
		private ASPxButton applyButton
		{
			get
			{
				ASPxPanel panel = (ASPxPanel)paramsBar.Groups[0].FindControl("panel");
				return (ASPxButton)panel.FindControl("applyButton");
			}
		}
		private ASPxRadioButton consumptionRadioButton
		{
			get
			{
				ASPxPanel panel = (ASPxPanel)paramsBar.Groups[0].FindControl("panel");
				return (ASPxRadioButton)panel.FindControl("consumptionRadioButton");
			}
		}

		private ASPxRadioButton readingsRadioButton
		{
			get
			{
				ASPxPanel panel = (ASPxPanel)paramsBar.Groups[0].FindControl("panel");
				return (ASPxRadioButton)panel.FindControl("readingsRadioButton");
			}
		}

		private ASPxCheckBox rawRadioButton
		{
			get
			{
				ASPxPanel panel = (ASPxPanel)paramsBar.Groups[0].FindControl("panel");
				return (ASPxCheckBox)panel.FindControl("rawRadioButton");
			}
		}

		private ASPxCheckBox realRadioButton
		{
			get
			{
				ASPxPanel panel = (ASPxPanel)paramsBar.Groups[0].FindControl("panel");
				return (ASPxCheckBox)panel.FindControl("realRadioButton");
			}
		}

		private ASPxCheckBox calculatedDataCheckBox
		{
			get
			{
				ASPxPanel panel = (ASPxPanel)paramsBar.Groups[0].FindControl("panel");
				return (ASPxCheckBox)panel.FindControl("calculatedDataCheckBox");
			}
		}

		#endregion View elements

		#region Payload data

		/// <summary>
		/// These values live in ViewState so they survive postbacks. The getters unbox without a
		/// null check, so reading one before InitializeParams has run throws; SetDefaultParams on
		/// the first request and applyButton_Click afterwards both call it.
		/// </summary>
		private DateTime startDate
		{
			get { return (DateTime)ViewState["StartDate"]; }
			set { ViewState["StartDate"] = value; }
		}

		private DateTime endDate
		{
			get { return (DateTime)ViewState["EndDate"]; }
			set { ViewState["EndDate"] = value; }
		}

		private bool monthCheck
		{
			get { return (bool)ViewState["MonthCheck"]; }
			set { ViewState["MonthCheck"] = value; }
		}

		private bool dayCheck
		{
			get { return (bool)ViewState["DayCheck"]; }
			set { ViewState["DayCheck"] = value; }
		}

		private bool hourCheck
		{
			get { return (bool)ViewState["HourCheck"]; }
			set { ViewState["HourCheck"] = value; }
		}

		private bool currentCheck
		{
			get { return (bool)ViewState["CurrentCheck"]; }
			set { ViewState["CurrentCheck"] = value; }
		}

		/// <summary>
		/// True when the consumption radio button is not checked; it switches the page to the
		/// totals query, a fixed date format and no detail rows.
		/// </summary>
		private bool isTotals
		{
			get { return (bool)ViewState["IsTotals"]; }
			set { ViewState["IsTotals"] = value; }
		}

		/// <summary>
		/// Real or Raw, taken from GetCheckedDataKind and passed to both the totals and consumption
		/// queries.
		/// </summary>
		private ElectricDataKind electricDataKind
		{
			get { return (ElectricDataKind)ViewState["dataKind"]; }
			set { ViewState["dataKind"] = value; }
		}

		/// <summary>
		/// Passed to the data queries as IncludeCalculatedRecords; in
		/// consumptionGrid_HtmlDataCellPrepared it decides whether calculated cells are styled or
		/// blanked to " - ".
		/// </summary>
		private bool showCalculatedData
		{
			get { return (bool)ViewState["showCalculatedData"]; }
			set { ViewState["showCalculatedData"] = value; }
		}

		#endregion Payload data

		#region Page events

		///<summary>
		/// Обработка события Init для страницы.
		///</summary>
        protected void Page_Init(object sender, EventArgs e)
		{
            // The control check runs only on the first request; when the helper reports a missing
            // control, the return ends Init.
            if (!IsPostBack)
            {
                if (!ExistControlChecker.CheckExistAndRedirectToErrorPage(
                    Page,
                    "toolbox","exportMenu", "titleLabel", "gridExporter", "consumptionGrid", "navBar", "paramsBar", "panel", "startDateEdit",
                    "endDateEdit", "monthCheckBox", "dayCheckBox", "hourCheckBox", "currentCheckBox",
                    "readingsRadioButton", "consumptionRadioButton", "applyButton"))
                    return;
            }
        }

		///<summary>
		/// Обработка события Load для страницы.
		///</summary>
        protected void Page_Load(object sender, EventArgs e)
		{
            // Without the permission the user is sent to the error page and neither the handler
            // nor the id parsing happens.
            if (!SessionContext.Server.IsPermissionGranted(AccessRight.ManageWithDataList | AccessRight.ViewData))
                Redirect.ToErrorPage("Учетная запись не обладает разрешением \"Просмотр данных\", обратитесь к администратору.");
            else
            {
                // Event subscriptions are not kept across postbacks, so the handler is attached on
                // every request; ASP.NET raises postback events after Load, so attaching it here
                // is early enough.
                applyButton.Click += applyButton_Click;

                // objectId must be set here, before Page_LoadComplete looks the measure point up
                // by it.
                ParseInputParams();
            }
		}

		/// <summary>
		/// Обработка события LoadComplete для страницы.
		/// </summary>
		protected void Page_LoadComplete(object sender, EventArgs e)
		{
			// LoadComplete follows the postback events, so any values applyButton_Click stored in
			// ViewState are already current when the grid is built here.
			measurePoint = SessionContext.Server.MeasurePoints.GetById(objectId, MeasurePointInfoFlags.Equipment);

			if(measurePoint == null)
				Redirect.ToMainPage();
			else
			{
				// Individual points are rejected: an error is logged and the user goes to the main
				// page without any grid being built.
				if(measurePoint.Type == MeasurePointType.Individual)
				{
					AppLogger.LogError("Таблица потребления не доступна для квартирной точки учета.", CLASS_NAME);
					Redirect.ToMainPage();
				}
				else
				{
					// Defaults are set only on the first request and after the point is loaded,
					// because SetDefaultParams reads measurePoint.ShowCalculatedData.
					if (!IsPostBack)
						SetDefaultParams();

					// The Raw/Real choice applies only to electricity points, so it is hidden for
					// every other system type.
					if(measurePoint.SystemType != SystemType.ElectricitySupply)
					{
						realRadioButton.Visible = false;
						rawRadioButton.Visible = false;
					}

					titleLabel.Text = measurePoint.FullTitle;

					// Detail rows are switched off on every pass and turned back on below only
					// when a finer level than the top one is checked.
					consumptionGrid.SettingsDetail.ShowDetailRow = false;
					consumptionGrid.Templates.DetailRow = null;

					// The columns are rebuilt before binding, because the set of columns depends
					// on the mode, the system type and the checked levels.
					InitializeConsumptionGrid(measurePoint);

					// The end is stretched to the last second of its day so that all of the final
					// day is included; for example, an end of the 5th becomes the 5th at 23:59:59.
					DateTime start = startDate.Date;
					DateTime end = new DateTime(endDate.Date.Year, endDate.Date.Month, endDate.Date.Day, 23, 59, 59);

					// Заполняем данными таблицу окончательно рассчитанных итогов.
					if(isTotals)
					{
                        // Totals mode asks only for totals with the chosen data kind and
                        // calculated-record option, and binds them without further filtering.
                        MeasurePointTotalsRecordCollection totalData = measurePoint.Data.GetTotals(start, end, new MeasurePointGetTotalsOptions
						                                                                                       	{
						                                                                                       		ElectricDataKind = electricDataKind, 
																													IncludeCalculatedRecords = showCalculatedData
						                                                                                       	});

						consumptionGrid.DataSource = totalData;
					}

					// Заполняем данными таблицу потребления.
					else
					{
						// The top grid shows the coarsest checked level; for example, with Days
						// and Hours checked it is Daily.
						DeviceDataType consumptionDataType = GetDataTypeForConsumptionGrid();

						// Every checked level is loaded in one call so the nested grids can later
						// slice the same consumption object.
						InitializeConsumptionData(measurePoint);

						// The next finer checked level decides whether rows expand; Invalid means
						// the top level is the only one.
						DeviceDataType innerConsumptionDataType = GetCheckedDataTypeForDetailGrid(consumptionDataType);

						if(innerConsumptionDataType != DeviceDataType.Invalid)
						{
							consumptionGrid.SettingsDetail.ShowDetailRow = true;
							consumptionGrid.Templates.DetailRow = new DetailRowTemplate();
						}

						// consumption may have loaded a wider range than the user chose (see
						// InitializeConsumptionData), so the top grid trims its records back to
						// the chosen period below.
						MeasurePointConsumptionRecordCollection consumptionData = consumption.Get(consumptionDataType);

						// Monthly records are matched on the first of the month; a period from the
						// 10th of one month to the 5th of the next becomes the 1st of each, so
						// both months appear.
						if(consumptionDataType == DeviceDataType.Monthly)
						{
							start = new DateTime(start.Year, start.Month, 1);
							end = new DateTime(end.Year, end.Month, 1);
						}
						else if(consumptionDataType == DeviceDataType.Daily)
						{
							// Daily bounds drop the time, so the 23:59:59 end becomes midnight of
							// the last day.
							start = start.Date;
							end = end.Date;
						}
						else
						{
							// Hourly and current bounds use day marks shifted by the point's
							// reporting hour, computed by DateTimeUtils.
							start = DateTimeUtils.GetFirstTimeMarkForDay(start, measurePoint.ReportingHour);
							end = DateTimeUtils.GetLastTimeMarkForDay(end, measurePoint.ReportingHour);
						}

						// Both ends are inclusive here, unlike the half-open filter used for
						// current detail rows.
						consumptionGrid.DataSource = consumptionData.Where(x => x.DateTime >= start && x.DateTime <= end);
					}

					// Binding runs in both modes after the data source is chosen; detail grids are
					// bound later, row by row, in consumptionGrid_HtmlRowCreated.
					consumptionGrid.DataBind();

                    // Focus goes to the start date only when neither the message window nor the
                    // report window opens on this load.
                    if(!MessageWindow.IsShowOnPageLoad && !ReportWindow.IsShowOnPageLoad) 
                        startDateEdit.Focus();
				}
			}
		}

		///<summary>
		/// Обработка события PreRender для страницы.
		///</summary>
		protected void Page_PreRender(object sender, EventArgs e)
		{
			// The script is registered on every request, and the nav items' enabled state is
			// worked out again each time.
			Client.MainMaster.RegisterIncludeScript("/Include/MeasurePointConsumptionTable.js");
			// Состояние элементов панели навигации.
			SetEnabledNavBarItems();
		}

		#endregion Page events

		#region Controls events

		/// <summary>
		/// Runs on postback after Page_Load and before Page_LoadComplete, so values stored here are
		/// what the grid is rebuilt from in the same request.
		/// </summary>
		private void applyButton_Click(object sender, EventArgs e)
		{
			// On invalid input an error message is shown and the previous ViewState values stay,
			// so the grid is rebuilt with the old settings.
			if(!ValidateInputData())
				return;

			// The chosen period is stored in a cookie and becomes the default in SetDefaultParams
			// on later first visits.
			Cookies.SetDataPeriod(startDateEdit.Date, endDateEdit.Date);

			// Copies the panel's controls into the ViewState-backed fields.
			InitializeParams();

			// Expanded rows are collapsed because the checked levels may have changed, and the
			// detail grids are rebuilt from the new ones.
			consumptionGrid.DetailRows.CollapseAllRows();

			// The level check boxes are enabled on the client only in consumption mode.
			UpdateControlState();
		}

		/// <summary>
		/// Returns false after showing an error; a start equal to the end passes, which gives a
		/// one-day period.
		/// </summary>
		private bool ValidateInputData()
		{
			if(startDateEdit.Date > endDateEdit.Date)
			{
				MessageWindow.ShowErrorMessage("Период задан неверно. Проверьте правильность задания периода.");
				return false;
			}

			// Consumption mode needs at least one level; without one,
			// GetDataTypeForConsumptionGrid would throw. Totals mode ignores the check boxes.
			if(consumptionRadioButton.Checked && !currentCheckBox.Checked && !hourCheckBox.Checked && !dayCheckBox.Checked && !monthCheckBox.Checked)
			{
				MessageWindow.ShowErrorMessage("Необходимо выбрать тип данных.");
				return false;
			}

			return true;
		}

		#endregion Controls events

		#region Initialize data

		/// <summary>
		/// Builds the level mask, widens the range so edge months and days are complete for the
		/// nested grids, then loads consumption and, where permitted, incidents and device events
		/// over that same range.
		/// </summary>
		private void InitializeConsumptionData(MeasurePoint measurePoint)
		{
			// Starts from Invalid and gains one flag for each checked box; for example, Days plus
			// Hours gives Daily | Hourly.
			DeviceDataType dataTypeMask = DeviceDataType.Invalid;

			if(monthCheck)
				dataTypeMask |= DeviceDataType.Monthly;
			if(dayCheck)
				dataTypeMask |= DeviceDataType.Daily;
			if(hourCheck)
				dataTypeMask |= DeviceDataType.Hourly;
			if(currentCheck)
				dataTypeMask |= DeviceDataType.Current;

            // Same day-inclusive bounds as in Page_LoadComplete, taken before any widening.
            DateTime start = startDate.Date;
            DateTime end = new DateTime(endDate.Date.Year, endDate.Date.Month, endDate.Date.Day, 23, 59, 59);

            // When months are shown, the bounds move to the reporting-day month marks, so the
            // first and last months hold all their days for their detail rows.
            if(monthCheck &&
               (dayCheck || monthCheck || currentCheck))
			{
                start = DateTimeUtils.GetFirstTimeMarkForMonth(start, this.measurePoint.ReportingDay);
                end = DateTimeUtils.GetLastTimeMarkForMonth(end, this.measurePoint.ReportingDay);
			}

			// With hours under days or months, the bounds are also moved to reporting-hour day
			// marks; if months were also checked, this applies to the already widened range.
			if(hourCheck &&
			   (dayCheck || monthCheck))
			{
				start = DateTimeUtils.GetFirstTimeMarkForDay(start, this.measurePoint.ReportingHour);
				end = DateTimeUtils.GetLastTimeMarkForDay(end, this.measurePoint.ReportingHour);
			}

			// Absent records are requested too, so every period slot gets a row even when it has
			// no values; those cells then show "-".
			consumption =
				measurePoint.Data.GetConsumption(start,
												 end,
												 new MeasurePointGetConsumptionOptions { DataTypesMask = dataTypeMask, IncludeAbsentRecords = true, IncludeCalculatedRecords = showCalculatedData, ElectricDataKind = electricDataKind});

            // Incidents and device events use the same widened range, so every shown row can find
            // its matching entries.
            if (SessionContext.Server.IsOperationAllowed(IncidentReportOperation))
                incidentLog = measurePoint.GetIncidentLog(start, end);

            if (measurePoint.Device != null && SessionContext.Server.IsPermissionGranted(AccessRight.ManageDevice))
                deviceEvents = measurePoint.Device.EventsData.GetEvents(start, end);
		}
		#endregion Initialize data

		#region State control

		/// <summary>
		/// Only items named GraphItem, LastConsumptionItem and ReportItem are touched; any other
		/// item in the first group keeps its markup state.
		/// </summary>
		private void SetEnabledNavBarItems()
		{
			// Установка доступности элементов группы навигации 
            foreach (NavBarItem item in navBar.Groups[0].Items)
            {
                switch (item.Name)
                {
                    case "GraphItem":
                        item.Enabled = SessionContext.Server.IsPermissionGranted(AccessRight.ManageWithDataList | AccessRight.ViewData);
                        break;
                    case "LastConsumptionItem":
                        item.Enabled = SessionContext.Server.IsPermissionGranted(AccessRight.ManageWithDataList | AccessRight.ViewData);
                        break;
                    case "ReportItem":
                        item.Enabled = SessionContext.Server.IsPermissionGranted(AccessRight.ManageWithReports | AccessRight.ViewReports);
                        break;
                }
            }
		}

		/// <summary>
		/// ClientEnabled sets only the client-side state, so the check box values are still posted
		/// and read by InitializeParams.
		/// </summary>
		private void UpdateControlState()
		{
			if(consumptionRadioButton.Checked)
			{
				monthCheckBox.ClientEnabled = true;
				dayCheckBox.ClientEnabled = true;
				hourCheckBox.ClientEnabled = true;
				currentCheckBox.ClientEnabled = true;
			}
			else
			{
				monthCheckBox.ClientEnabled = false;
				dayCheckBox.ClientEnabled = false;
				hourCheckBox.ClientEnabled = false;
				currentCheckBox.ClientEnabled = false;
			}
		}

		#endregion State control

		#region Parse input params

		/// <summary>
		/// Copies the panel's controls into the ViewState-backed fields. It must run before
		/// Page_LoadComplete reads them, which is why both SetDefaultParams and applyButton_Click
		/// call it.
		/// </summary>
		private void InitializeParams()
		{
			startDate = startDateEdit.Date;
            endDate = endDateEdit.Date;

			currentCheck = currentCheckBox.Checked;

			hourCheck = hourCheckBox.Checked;

			dayCheck = dayCheckBox.Checked;

			monthCheck = monthCheckBox.Checked;

			// Readings mode, with the consumption radio button unchecked, is the totals mode.
			isTotals = !consumptionRadioButton.Checked;

			electricDataKind = GetCheckedDataKind();

			showCalculatedData = calculatedDataCheckBox.Checked;
		}

		/// <summary>
		/// Fills the controls with the cookie period or a fallback, together with fixed level and
		/// kind defaults, then stores them through InitializeParams.
		/// </summary>
		private void SetDefaultParams()
		{
			Cookies.DataPeriod period = Cookies.GetDataPeriod();

			// The cookie period is used only when it exists, its start is not after its end, and
			// both years fall between 1900 and 2100.
			if(period == null || period.StartDate > period.EndDate || period.StartDate.Year < 1900 || period.StartDate.Year > 2100 || period.EndDate.Year < 1900 || period.EndDate.Year > 2100)
			{
                // Fallback period: from three days before today up to today, which is four days
                // once the end day is included.
                startDateEdit.Date = DateTime.Today.AddDays(-3);
                endDateEdit.Date = DateTime.Today;
			}
			else
			{
                startDateEdit.Date = period.StartDate;
                endDateEdit.Date = period.EndDate;
			}

			currentCheckBox.Checked = false;
			hourCheckBox.Checked = true;
			dayCheckBox.Checked = true;
			monthCheckBox.Checked = false;
			consumptionRadioButton.Checked = true;
			realRadioButton.Checked = true;
			rawRadioButton.Checked = false;
			// The starting choice for calculated data comes from the measure point itself, so this
			// runs only after the point is loaded.
			calculatedDataCheckBox.Checked = measurePoint.ShowCalculatedData;
			// Stores the defaults in ViewState straight away, because the rest of
			// Page_LoadComplete reads them in this same request.
			InitializeParams();
		}

		/// <summary>
		/// A missing ObjectId becomes an empty string, which fails TryParse, so both missing and
		/// non-numeric values send the user to the main page.
		/// </summary>
		private void ParseInputParams()
		{
            // object Id
            if(!Int32.TryParse(Server.UrlDecode((Request.QueryString["ObjectId"] ?? "")), out objectId))
			{
				Redirect.ToMainPage();
			}
		}

		/// <summary>
		/// Any state other than Real being checked is taken as Raw.
		/// </summary>
		private ElectricDataKind GetCheckedDataKind()
		{
			if(realRadioButton.Checked)
				return ElectricDataKind.Real;
			return ElectricDataKind.Raw;
		}

		#endregion Parse input params

		#region Initialize grid

		/// <summary>
		/// After the columns are rebuilt, the date column's width grows with the number of nested
		/// levels below the top grid.
		/// </summary>
		private void InitializeConsumptionGrid(MeasurePoint measurePoint)
		{
			InitializeGridColumns(measurePoint);

			// Rows sort by DateTime ascending; the date column is always present because
			// AddDateColumn runs first.
			consumptionGrid.SortBy(consumptionGrid.Columns["DateTime"], ColumnSortOrder.Ascending);

			if (isTotals)
			{
				consumptionGrid.Columns["DateTime"].Width = 130;
			}
			else
			{
				DeviceDataType consumptionDataType = GetDataTypeForConsumptionGrid();

				int detailLevel = GetTableDetailLevel(consumptionDataType);

				// For example, Months with Days and Hours gives detail level 2, so the width is
				// 110 + 23 = 133; with no finer level it is 109.
				consumptionGrid.Columns["DateTime"].Width = detailLevel == 0 ? 109 : (110 + 23 * (detailLevel - 1));
			}
		}

		/// <summary>
		/// Clearing is needed because this runs on every request, and again when an export calls
		/// Page_LoadComplete.
		/// </summary>
		private void InitializeGridColumns(MeasurePoint measurePoint)
		{
			int visibleIndex = 0;

			// Column indices start at 0 for the date column and go up as each column is added.
			consumptionGrid.Columns.Clear();

			AddDateColumn(ref visibleIndex);

			AddMeasurePointColumns(measurePoint, ref visibleIndex);
		}

		/// <summary>
		/// Builds the groups (bands) that columns sit under, plus the incident and device-event
		/// columns. With no data parameters on the point, only the date column remains.
		/// </summary>
		private void AddMeasurePointColumns(MeasurePoint measurePoint, ref int visibleIndex)
		{
			// Each band starts hidden and becomes visible only when
			// AddMeasurePointColumnsByParameter places a column in it, so empty groups never show.
			if(measurePoint.DataParameters.Length > 0)
			{
				GridViewBandColumn tempBandColumn = new GridViewBandColumn
				                                    	{
				                                    		Caption = "Температура",
				                                    		Visible = false,
				                                    		VisibleIndex = visibleIndex++
				                                    	};
				GridViewBandColumn massBandColumn = new GridViewBandColumn
				                                    	{
				                                    		Caption = "Масса",
				                                    		Visible = false,
				                                    		VisibleIndex = visibleIndex++
				                                    	};
				GridViewBandColumn volumeBandColumn = new GridViewBandColumn
				                                      	{
				                                      		Caption = "Объем",
				                                      		Visible = false,
				                                      		VisibleIndex = visibleIndex++
				                                      	};
				GridViewBandColumn heatBandColumn = new GridViewBandColumn
				                                    	{
				                                    		Caption = "Тепло",
				                                    		Visible = false,
				                                    		VisibleIndex = visibleIndex++
				                                    	};
				GridViewBandColumn pressBandColumn = new GridViewBandColumn
				                                     	{
				                                     		Caption = "Давление",
				                                     		Visible = false,
				                                     		VisibleIndex = visibleIndex++
				                                     	};
				// The two electric bands get no VisibleIndex of their own, but the counter still
				// moves on so the later indices keep the same order.
				GridViewBandColumn electricActiveBandColumn = new GridViewBandColumn
				                                              	{
				                                              		Caption = "Активная электроэнергия",
				                                              		Visible = false
				                                              	};
				visibleIndex++;
				GridViewBandColumn electricReactiveBandColumn = new GridViewBandColumn
				                                                	{
				                                                		Caption = "Реактивная электроэнергия",
				                                                		Visible = false
				                                                	};
				visibleIndex++;

				consumptionGrid.Columns.Add(tempBandColumn);
				consumptionGrid.Columns.Add(massBandColumn);
				consumptionGrid.Columns.Add(volumeBandColumn);
				consumptionGrid.Columns.Add(heatBandColumn);
				consumptionGrid.Columns.Add(pressBandColumn);
				consumptionGrid.Columns.Add(electricActiveBandColumn);
				consumptionGrid.Columns.Add(electricReactiveBandColumn);

				AddMeasurePointColumnsByParameter(measurePoint, tempBandColumn, massBandColumn, volumeBandColumn,
				                                  heatBandColumn, pressBandColumn, electricActiveBandColumn, electricReactiveBandColumn,
				                                  consumptionGrid.Columns, ref visibleIndex);

				// The incident and device-event columns appear only in consumption mode, under the
				// same permissions that decide whether their data is loaded.
				if (!isTotals && SessionContext.Server.IsOperationAllowed(IncidentReportOperation))
	                AddIncidentColumns(measurePoint, consumptionGrid.Columns, ref visibleIndex);

	            if (!isTotals && SessionContext.Server.IsPermissionGranted(AccessRight.ManageDevice))
	                AddDeviceEventColumns(measurePoint, ref visibleIndex);
			}
		}

        /// <summary>
        /// Adds one unbound text column named Incident when the point lists IncidentDesc; its text
        /// comes from consumptionGrid_CustomColumnDisplayText.
        /// </summary>
        private void AddIncidentColumns(MeasurePoint measurePoint, GridViewColumnCollection columns, ref int visibleIndex)
        {
            // Points without IncidentDesc get no incident column, and the index is left unchanged.
            if (Array.IndexOf(measurePoint.DataParameters, "IncidentDesc") < 0)
                return;

            // Unbound with a string type; the Name is what the display-text event matches on.
            GridViewDataTextColumn incidentColumn = new GridViewDataTextColumn
            {
                Name = "Incident",
                FieldName = "Incident",
                UnboundType = UnboundColumnType.String,
                VisibleIndex = visibleIndex,
                Caption = "Нештатные ситуации"
            };
            incidentColumn.CellStyle.Wrap = DefaultBoolean.False;
            incidentColumn.Width = 150;

            columns.Add(incidentColumn);

            visibleIndex++;
        }

        /// <summary>
        /// Always adds the device-events band; it becomes visible only if the code or description
        /// column is attached below.
        /// </summary>
        private void AddDeviceEventColumns(MeasurePoint measurePoint, ref int visibleIndex)
        {
            GridViewBandColumn deviceEventBandColumn = new GridViewBandColumn
            {
                Caption = "События устройства",
                Visible = false,
                VisibleIndex = visibleIndex++
            };

            consumptionGrid.Columns.Add(deviceEventBandColumn);

            // The code column's Name is what consumptionGrid_CustomColumnDisplayText matches on to
            // fill in event codes.
            if (Array.IndexOf(measurePoint.DataParameters, "DeviceEvents") >= 0)
            {
                GridViewDataTextColumn deviceEventCodeColumn = new GridViewDataTextColumn
                {
                    Name = "DeviceEventCode",
                    FieldName = "Code",
                    UnboundType = UnboundColumnType.String,
                    VisibleIndex = visibleIndex,
                    Caption = "Код"
                };
                deviceEventCodeColumn.CellStyle.Wrap = DefaultBoolean.False;
                deviceEventCodeColumn.Width = 100;

                deviceEventBandColumn.Visible = true;
                deviceEventBandColumn.Columns.Add(deviceEventCodeColumn);
                visibleIndex++;
            }

            // Reads the measurePoint field, which is the same object Page_LoadComplete passes in
            // as the parameter.
            if (Array.IndexOf(this.measurePoint.DataParameters, "DeviceEventsDesc") >= 0)
            {
                GridViewDataTextColumn deviceEventDescriptionColumn = new GridViewDataTextColumn
                {
                    Name = "DeviceEventDescription",
                    FieldName = "Description",
                    UnboundType = UnboundColumnType.String,
                    VisibleIndex = visibleIndex,
                    Caption = "Описание"
                };
                deviceEventDescriptionColumn.CellStyle.Wrap = DefaultBoolean.False;
                deviceEventDescriptionColumn.Width = 200;

                deviceEventBandColumn.Visible = true;
                deviceEventBandColumn.Columns.Add(deviceEventDescriptionColumn);
                visibleIndex++;
            }
        }

		/// <summary>
		/// Returns the ordered list of possible columns for the system type and mode; this order is
		/// the column order, and only names the point itself lists are used.
		/// </summary>
		private string[] GetDataParameters(SystemType systemType, bool isTotals)
		{
			// Totals lists leave out temperatures and pressure and keep only the accumulated
			// quantities and work time.
			if(isTotals)
			{
				switch(systemType)
				{
					case SystemType.GasSupply:
						return new[]
						       	{
						       		"DateTime", "V", "V_std", "WorkTime"
						       	};


					case SystemType.ElectricitySupply:
						return new[]
						       	{
						       		"DateTime",
						       		"Ap1", "An1", "Rp1", "Rn1",
									"Ap2", "An2", "Rp2", "Rn2",
									"Ap3", "An3", "Rp3", "Rn3",
									"Ap4", "An4", "Rp4", "Rn4",
									"Ap", "An", "Rp", "Rn"
						       	};

					default:
						return new[]
						       	{
						       		"DateTime", "M_in", "M_out", "V_in", "V_out",
									"Q_in", "Q_out", "Q_delta", "WorkTime"
						       	};
				}
			}

			switch(systemType)
			{
				case SystemType.GasSupply:
					return new[]
					       	{
					       		"DateTime", "T", "T_outdoor", "V", "V_std",
								"P", "WorkTime"
					       	};


				case SystemType.ElectricitySupply:
					return new[]
					       	{
					       		"DateTime",
								"Ap1", "An1", "Rp1", "Rn1",
								"Ap2", "An2", "Rp2", "Rn2",
								"Ap3", "An3", "Rp3", "Rn3",
								"Ap4", "An4", "Rp4", "Rn4",
								"Ap", "An", "Rp", "Rn"
					       	};

				default:
					return new[]
					       	{
					       		"DateTime", "T_in", "T_out", "T_delta", "T_cw", "T_outdoor",
								"M_in", "M_out", "M_delta", "V_in", "V_out", "V_delta",
								"Q_in", "Q_out", "Q_delta", "P_in", "P_out", "P_delta", "WorkTime"
					       	};
			}
		}

		/// <summary>
		/// For each listed parameter the point supports, makes a numeric text column and puts it
		/// under its group band; kinds without a band go directly into the grid at top level.
		/// </summary>
		private void AddMeasurePointColumnsByParameter(MeasurePoint measurePoint,
		                                               GridViewBandColumn tempBandColumn,
		                                               GridViewBandColumn massBandColumn,
		                                               GridViewBandColumn volumeBandColumn,
		                                               GridViewBandColumn heatBandColumn,
		                                               GridViewBandColumn pressBandColumn,
		                                               GridViewBandColumn electricActiveBandColumn,
		                                               GridViewBandColumn electricReactiveBandColumn,
		                                               GridViewColumnCollection columns,
		                                               ref int visibleIndex)
		{
			// The candidate list decides the order; measurePoint.DataParameters decides which
			// candidates are kept.
			string[] dataParameters = GetDataParameters(measurePoint.SystemType, isTotals);

			for(int i = 0; i < dataParameters.Length; i++)
			{
				string parameter = dataParameters[i];

				// Parameters the point does not supply are skipped without using up a column
				// index.
				if(Array.IndexOf(measurePoint.DataParameters, parameter) < 0)
					continue;

				// For example, Q_in maps to Q, which gives caption "Q1, " plus the gigacalorie
				// unit and the heat band.
				var type = GetMeasuredParameter(parameter);

				GridViewDataTextColumn column = new GridViewDataTextColumn();
				column.FieldName = parameter;
				column.VisibleIndex = visibleIndex;
				// GetDisplayNameParameter and GetMeasureUnit throw for names and kinds they do not
				// map.
				column.Caption = GetDisplayNameParameter(parameter) + ", " + GetMeasureUnit(type);
				column.Width = 65;
				column.PropertiesTextEdit.DisplayFormatString = "N";

				GridViewBandColumn bandColumn = null;

				// An* and Ap* both map to Ap, so outgoing and incoming active energy share one
				// band; the same holds for reactive energy.
				switch(type)
				{
					case MeasuredParameter.T:
					case MeasuredParameter.T_cw:
					case MeasuredParameter.T_outdoor:
						bandColumn = tempBandColumn;
						break;

					case MeasuredParameter.M:
						bandColumn = massBandColumn;
						break;

					case MeasuredParameter.V:
					case MeasuredParameter.V_std:
						bandColumn = volumeBandColumn;
						break;

					case MeasuredParameter.Q:
						bandColumn = heatBandColumn;
						break;

					case MeasuredParameter.P:
						bandColumn = pressBandColumn;
						break;

					case MeasuredParameter.Ap:
						bandColumn = electricActiveBandColumn;
						break;

					case MeasuredParameter.Rp:
						bandColumn = electricReactiveBandColumn;
						break;

					// WorkTime, for example, maps to its own kind with no band, so it becomes a
					// top-level column captioned "Работа" with the minute unit.
					default:
						columns.Add(column);
						++visibleIndex;
						continue;
				}

				// Attaching a child makes the band visible; the shared index still moves on once
				// per data column.
				bandColumn.Visible = true;
				bandColumn.Columns.Add(column);
				++visibleIndex;
			}
		}

		/// <summary>
		/// The date column is added first, with width 110; InitializeConsumptionGrid later sets the
		/// final width.
		/// </summary>
		private void AddDateColumn(ref int visibleIndex)
		{
			GridViewDataTextColumn dateColumn = new GridViewDataTextColumn
			                                    	{
			                                    		Caption = "Дата - Время",
			                                    		FieldName = "DateTime",
			                                    		Width = 110,
			                                    		VisibleIndex = visibleIndex
			                                    	};

			consumptionGrid.Columns.Add(dateColumn);

			visibleIndex++;
		}

		/// <summary>
		/// Gives the unit text from each Unit member's description; kinds not listed, such as
		/// M_delta-style names that never occur, throw.
		/// </summary>
		private string GetMeasureUnit(MeasuredParameter measuredParameter)
		{
			switch (measuredParameter)
			{
				// Default is the kind GetMeasuredParameter returns for any name it does not know.
				case MeasuredParameter.Default:
					return "%";
				case MeasuredParameter.T:
					return Unit.Celcium.GetDescription();
				case MeasuredParameter.T_outdoor:
					return Unit.Celcium.GetDescription();
				case MeasuredParameter.T_cw:
					return Unit.Celcium.GetDescription();
				case MeasuredParameter.M:
					return Unit.Ton.GetDescription();
				case MeasuredParameter.Q:
					return Unit.GigaCalorie.GetDescription();
				case MeasuredParameter.T_delta:
					return Unit.GigaCalorie.GetDescription();
				case MeasuredParameter.P:
					return Unit.MilliBar.GetDescription();
				case MeasuredParameter.P_delta:
					return Unit.MilliBar.GetDescription();
				case MeasuredParameter.P_cw:
					return Unit.MilliBar.GetDescription();
				case MeasuredParameter.WorkTime:
					return Unit.Minute.GetDescription();
				case MeasuredParameter.Ap:
					return Unit.KiloWattHour.GetDescription();
				case MeasuredParameter.Rp:
					return Unit.KiloVarHour.GetDescription();
				case MeasuredParameter.V:
					return Unit.CubicMeter.GetDescription();
				case MeasuredParameter.V_delta:
					return Unit.CubicMeterPerHour.GetDescription();
				case MeasuredParameter.V_std:
					return Unit.NormalCubicMeter.GetDescription();
				default:
					throw new ArgumentOutOfRangeException("measuredParameter", measuredParameter, "Неподдерживаемый измеряемый параметр.");
			}
		}

		/// <summary>
		/// Collapses column names into a kind that drives both the unit and the band; null or empty
		/// names throw, and unknown names give Default.
		/// </summary>
		private MeasuredParameter GetMeasuredParameter(string parameter)
		{
			if(parameter == null)
				throw new ArgumentNullException("parameter");

			if(parameter.Length == 0)
				throw new ArgumentException(@"Наименование параметра не может быть пустым.", "parameter");

			// Inlet, outlet and delta forms share one kind; for example, T_delta is treated as a
			// temperature, not as its own kind.
			switch (parameter)
			{
				case "T":
				case "T_in":
				case "T_out":
				case "T_cw":
				case "T_outdoor":
				case "T_delta":
					return MeasuredParameter.T;
				case "V":
				case "V_in":
				case "V_out":
				case "V_delta":
					return MeasuredParameter.V;
				case "V_std":
					return MeasuredParameter.V_std;
				case "WorkTime":
					return MeasuredParameter.WorkTime;
				case "P":
				case "P_in":
				case "P_cw":
				case "P_delta":
				case "P_out":
					return MeasuredParameter.P;
				case "M_in":
				case "M_out":
				case "M_delta":
					return MeasuredParameter.M;
				case "Q_in":
				case "Q_out":
				case "Q_delta":
					return MeasuredParameter.Q;
				// Negative-direction energy names map to the same kind as positive ones, so they
				// use the same unit and band.
				case "An":
				case "An1":
				case "An2":
				case "An3":
				case "An4":
				case "Ap":
				case "Ap1":
				case "Ap2":
				case "Ap3":
				case "Ap4":
					return MeasuredParameter.Ap;
				case "Rn":
				case "Rn1":
				case "Rn2":
				case "Rn3":
				case "Rn4":
				case "Rp":
				case "Rp1":
				case "Rp2":
				case "Rp3":
				case "Rp4":
					return MeasuredParameter.Rp;
				default:
					return MeasuredParameter.Default;
			}
		}

		/// <summary>
		/// Maps each parameter name to its short caption; any name missing from this switch throws
		/// ArgumentOutOfRangeException, so new parameters need a case here.
		/// </summary>
		private string GetDisplayNameParameter(string parameter)
		{
			if(parameter == null)
				throw new ArgumentNullException("parameter");

			if(parameter.Length == 0)
				throw new ArgumentException(@"Наименование параметра не может быть пустым.", "parameter");

			// Защита от неправильного обращения к свойствам item.Name в функции GetDataParameters.
			// Свойства имеют жесткую привязку к набору параметров из справочника, в случае несоответсвия, выбрасывается исключение.
			switch (parameter)
			{
				case "T":
					return "T";
				case "T_in":
					return "T1";
				case "T_out":
					return "T2";
				case "T_cw":
					return "Tхв";
				case "T_outdoor":
					return "Tнв";
				case "T_delta":
					return "ΔT";
				case "V":
					return "V";
				case "V_in":
					return "V1";
				case "V_out":
					return "V2";
				case "V_delta":
					return "ΔV";
				case "V_std":
					return "Vнорм";
				case "WorkTime":
					return "Работа";
				case "P":
					return "P";
				case "P_in":
					return "P1";
				case "P_out":
					return "P2";
				case "P_delta":
					return "ΔP";
				case "P_cw":
					return "Pхв";
				case "M_in":
					return "M1";
				case "M_out":
					return "M2";
				case "M_delta":
					return "ΔM";
				case "Q_in":
					return "Q1";
				case "Q_out":
					return "Q2";
				case "Q_delta":
					return "ΔQ";
				case "An":
					return "∑A-";
				case "An1":
					return "A- (Т1)";
				case "An2":
					return "A- (Т2)";
				case "An3":
					return "A- (Т3)";
				case "An4":
					return "A- (Т4)";
				case "Ap":
					return "∑A+";
				case "Ap1":
					return "A+ (Т1)";
				case "Ap2":
					return "A+ (Т2)";
				case "Ap3":
					return "A+ (Т3)";
				case "Ap4":
					return "A+ (Т4)";
				case "Rn":
					return "∑R-";
				case "Rn1":
					return "R- (Т1)";
				case "Rn2":
					return "R- (Т2)";
				case "Rn3":
					return "R- (Т3)";
				case "Rn4":
					return "R- (Т4)";
				case "Rp":
					return "∑R+";
				case "Rp1":
					return "R+ (Т1)";
				case "Rp2":
					return "R+ (Т2)";
				case "Rp3":
					return "R+ (Т3)";
				case "Rp4":
					return "R+ (Т4)";
                case "Incident":
                case "Contingency":
                    return "Нештатные ситуации";
				default:
					throw new ArgumentOutOfRangeException("parameter", parameter, "Неподдерживаемый параметр.");
			}
		}

		/// <summary>
		/// Counts the checked levels finer than the given one; for example, Monthly with Days and
		/// Current checked gives 2. Invalid or other values throw.
		/// </summary>
		private int GetTableDetailLevel(DeviceDataType dataType)
		{
			int result = 0;
			switch(dataType)
			{
				// Each finer checked level adds one step of nesting, which
				// InitializeConsumptionGrid and consumptionGrid_HtmlRowCreated turn into extra
				// date-column width.
				case DeviceDataType.Monthly:
					if(currentCheck) result++;
					if(hourCheck) result++;
					if(dayCheck) result++;
					return result;
				case DeviceDataType.Daily:
					if(currentCheck) result++;
					if(hourCheck) result++;
					return result;
				case DeviceDataType.Hourly:
					if(currentCheck) result++;
					return result;
				case DeviceDataType.Current:
					return 0;
			}

			throw new Exception("Не поддерживаемый тип данных потребления DeviceDataType: " + dataType);
		}

		/// <summary>
		/// Returns the last second of the period that contains keyValue; for example, an hourly key
		/// at 14:20 gives 14:59:59 of the same day.
		/// </summary>
		private DateTime IncrementKeyValue(DeviceDataType dataType, DateTime keyValue)
		{
			switch(dataType)
			{
				case DeviceDataType.Monthly:
					return new DateTime(keyValue.Year, keyValue.Month, DateTime.DaysInMonth(keyValue.Year, keyValue.Month), 23, 59, 59);
				case DeviceDataType.Daily:
					return new DateTime(keyValue.Year, keyValue.Month, keyValue.Day, 23, 59, 59);
				case DeviceDataType.Hourly:
					return new DateTime(keyValue.Year, keyValue.Month, keyValue.Day, keyValue.Hour, 59, 59);
				default:
					throw new Exception("Не поддерживаемый тип данных потребления DeviceDataType: " + dataType);
			}
		}

		#endregion Initialize grid

		#region Grid control

		/// <summary>
		/// Template that builds a child grid inside each expanded row; the child repeats this
		/// template while finer checked levels remain, so the nesting follows the check boxes.
		/// </summary>
		private class DetailRowTemplate : ITemplate
		{
			/// <summary>
			/// The level comes from the parent grid's ID: the parent's type decides the child's
			/// type, and the child's ID encodes it so the handlers can work out their level from
			/// the ID alone.
			/// </summary>
			public void InstantiateIn(Control container)
			{
				// The template has no reference to the page, so it takes the page from the current
				// request's handler.
				MeasurePointConsumptionTable displayedPage = (MeasurePointConsumptionTable)HttpContext.Current.CurrentHandler;
				// Parent IDs are "consumptionGrid" or one of the fixed level IDs from
				// GetGridIdByDataType, and GetDataTypeByGridId accepts exactly those.
				string gridId = ((GridViewBaseTemplateContainer)container).Grid.ID;

				// In the same way as the top grid, the parent's level is decoded from its ID, and
				// the next finer checked level becomes this child's level.
				DeviceDataType consumptionDataType = displayedPage.GetDataTypeByGridId(gridId);
				DeviceDataType innerConsumptionDataType = displayedPage.GetCheckedDataTypeForDetailGrid(consumptionDataType);

				ASPxGridView detailGrid = new ASPxGridView();
				detailGrid.ID = displayedPage.GetGridIdByDataType(innerConsumptionDataType);
				detailGrid.Width = new System.Web.UI.WebControls.Unit("100%");
				// DateTime is the key, so each row's key value is its period start;
				// consumptionGrid_HtmlRowCreated reads it to limit the next child's range.
				detailGrid.KeyFieldName = "DateTime";
				detailGrid.AutoGenerateColumns = false;
				detailGrid.Settings.ShowColumnHeaders = false;
				detailGrid.SettingsPager.Mode = GridViewPagerMode.ShowAllRecords;
				detailGrid.BorderBottom.BorderWidth = 0;
				detailGrid.BorderTop.BorderWidth = 0;
				detailGrid.Styles.DetailCell.Paddings.Padding = 0;
				detailGrid.SettingsBehavior.ColumnResizeMode = ColumnResizeMode.Control;
				// The page's own handlers are attached so child rows get the same display text,
				// cell marks and further nesting as the top grid.
				detailGrid.HtmlRowCreated += displayedPage.consumptionGrid_HtmlRowCreated;
				detailGrid.CustomColumnDisplayText += displayedPage.consumptionGrid_CustomColumnDisplayText;
				detailGrid.HtmlDataCellPrepared += displayedPage.consumptionGrid_HtmlDataCellPrepared;
				// With row caching off, the grid keeps no copy of its rows; its data comes from
				// the binding done in consumptionGrid_HtmlRowCreated.
				detailGrid.EnableRowsCache = false;

				// A further detail template is added only if a level finer than this child's is
				// checked.
				if(displayedPage.GetCheckedDataTypeForDetailGrid(innerConsumptionDataType) != DeviceDataType.Invalid)
				{
					detailGrid.SettingsDetail.ShowDetailRow = true;
					detailGrid.Templates.DetailRow = new DetailRowTemplate();
				}

				// The columns copy the top grid's columns without their bands; headers are hidden,
				// so child rows line up under the parent's headers.
				SetColumns(detailGrid, displayedPage.consumptionGrid.Columns);

				detailGrid.SortBy(detailGrid.Columns["DateTime"], ColumnSortOrder.Ascending);

				container.Controls.Add(detailGrid);
			}

			/// <summary>
			/// Walks the column tree depth-first, copying each leaf column in order; each copy's
			/// VisibleIndex is the current count, so the children keep the parent's left-to-right
			/// order.
			/// </summary>
			private void SetColumns(ASPxGridView detailGrid, GridViewColumnCollection columns)
			{
				foreach (GridViewColumn column in columns)
				{
					// Band columns have no data of their own, so only their children are copied.
					if (column.GetType() == typeof(GridViewBandColumn))
					{
						SetColumns(detailGrid, ((GridViewBandColumn)column).Columns);
					}
					else
					{
						GridViewDataTextColumn col = new GridViewDataTextColumn
						                             	{
						                             		Caption = column.Caption,
						                             		FieldName = ((GridViewDataTextColumn) column).FieldName,
						                             		Name = column.Name,
						                             		Width = column.Width,
						                             		VisibleIndex = detailGrid.Columns.Count,
						                             		Visible = column.Visible,
						                             		UnboundType = ((GridViewDataTextColumn) column).UnboundType
						                             	};
					    detailGrid.Columns.Add(col);
					}
				}
			}
		}

		/// <summary>
		/// For each data row of any grid, finds the row's child grid, sets its date width and binds
		/// it to the next level's records inside that row's period.
		/// </summary>
		protected void consumptionGrid_HtmlRowCreated(object sender, ASPxGridViewTableRowEventArgs e)
		{
            // Nothing is prepared while the master page is terminating.
            if (Client.MainMaster.IsTerminating)
                return;

			// Only data rows have detail grids; headers, footers and the like are skipped.
			if(e.RowType == GridViewRowType.Data)
			{
				ASPxGridView grid = (ASPxGridView)sender;

				// The sender may be the top grid or any child grid, so its level is decoded from
				// its ID.
				DeviceDataType gridConsumptionDataType = GetDataTypeByGridId(grid.ID);
				DeviceDataType detailGridConsumptionDataType = GetCheckedDataTypeForDetailGrid(gridConsumptionDataType);
				if(detailGridConsumptionDataType == DeviceDataType.Invalid)
					return;

				string detailGridId = GetGridIdByDataType(detailGridConsumptionDataType);

				// Null when the row's detail template holds no grid with that ID, and then nothing
				// is bound.
				ASPxGridView detailGrid = (ASPxGridView)grid.FindDetailRowTemplateControl(e.VisibleIndex, detailGridId);

				if(detailGrid != null)
				{
					// Same width rule as the top grid: 109 with no deeper level, otherwise 110
					// plus 23 for each extra level.
					int level = GetTableDetailLevel(detailGridConsumptionDataType);

					if(level == 0)
						detailGrid.Columns["DateTime"].Width = 109;
					else
						detailGrid.Columns["DateTime"].Width = (110 + 23 * (level - 1));

					// These locals hide the ViewState properties of the same names. Both start at
					// the row's key, which is the parent period start.
					DateTime startDate = (DateTime)e.KeyValue;
					DateTime endDate = startDate;

					// In totals mode no detail rows are enabled, so only consumption mode reaches
					// the widening below.
					if(!isTotals)
					{
						// A daily child can only sit under a monthly row, so its range is the
						// reporting-day month around the row key.
						if(detailGridConsumptionDataType == DeviceDataType.Daily)
						{
							if(monthCheck)
							{
								startDate = DateTimeUtils.GetFirstTimeMarkForMonth(startDate, measurePoint.ReportingDay);
								endDate = DateTimeUtils.GetLastTimeMarkForMonth(endDate, measurePoint.ReportingDay);
							}
						}
						else if(detailGridConsumptionDataType == DeviceDataType.Hourly)
						{
							// Under a daily row the hours cover one reporting day; under a monthly
							// row, with days unchecked, they cover the reporting-day month widened
							// to reporting-hour day marks.
							if(dayCheck)
							{
								startDate = DateTimeUtils.GetFirstTimeMarkForDay(startDate, measurePoint.ReportingHour);
								endDate = DateTimeUtils.GetLastTimeMarkForDay(endDate, measurePoint.ReportingHour);
							}
							else
							{
								startDate = DateTimeUtils.GetFirstTimeMarkForMonth(startDate, measurePoint.ReportingDay);
								endDate = DateTimeUtils.GetLastTimeMarkForMonth(endDate, measurePoint.ReportingDay);
								startDate = DateTimeUtils.GetFirstTimeMarkForDay(startDate, measurePoint.ReportingHour);
								endDate = DateTimeUtils.GetLastTimeMarkForDay(endDate, measurePoint.ReportingHour);
							}
						}
						else //current
						{
							// Under an hourly row, current readings cover one hour from the key;
							// under a daily row one reporting day; otherwise one reporting-day
							// month.
							if(hourCheck)
							{
								endDate = startDate.AddHours(1);
							}
							else if(dayCheck)
							{
								startDate = DateTimeUtils.GetFirstTimeMarkForDay(startDate, measurePoint.ReportingHour);
								endDate = DateTimeUtils.GetLastTimeMarkForDay(endDate, measurePoint.ReportingHour);
							}
							else
							{
								startDate = DateTimeUtils.GetFirstTimeMarkForMonth(startDate, measurePoint.ReportingDay);
								endDate = DateTimeUtils.GetLastTimeMarkForMonth(endDate, measurePoint.ReportingDay);
							}
						}
					}

					// Data comes from the shared consumption object, already loaded over the
					// widened range in InitializeConsumptionData.
					MeasurePointConsumptionRecordCollection data =
						consumption.Get(detailGridConsumptionDataType);

					// Current readings use a half-open range so a reading exactly at the next hour
					// goes to the next row; for example, key 14:00 takes readings from 14:00 up to
					// but not including 15:00.
					if(detailGridConsumptionDataType == DeviceDataType.Current)
						detailGrid.DataSource = data.Where(x => x.DateTime >= startDate && x.DateTime < endDate);
					else
						detailGrid.DataSource = data.Where(x => x.DateTime >= startDate && x.DateTime <= endDate);

					detailGrid.DataBind();
				}
			}
		}

		/// <summary>
		/// Sets each cell's display text: unbound incident and event columns by Name, then nulls,
		/// dates, work time and plain numbers. Event and incident columns widen to about 7 px per
		/// character.
		/// </summary>
		protected void consumptionGrid_CustomColumnDisplayText(object sender, ASPxGridViewColumnDisplayTextEventArgs e)
		{
            if (Client.MainMaster.IsTerminating)
                return;

            // The unbound columns look up text for the row's DateTime in the logs loaded by
            // InitializeConsumptionData.
            if (e.Column.Name == "Incident")
            {
                MeasurePointConsumptionRecord row = (MeasurePointConsumptionRecord)((ASPxGridView)sender).GetRow(e.VisibleRowIndex);
                e.DisplayText = GetIncidentsForDateTime(row.DateTime);
                // For example, 30 characters of text need 210 px, so a 150-wide incident column
                // grows to 210; columns never shrink.
                if (e.Column.Width.Value < e.DisplayText.Length * 7)
                    e.Column.Width = e.DisplayText.Length * 7;
            }
            else if (e.Column.Name == "DeviceEventCode")
            {
                MeasurePointConsumptionRecord row = (MeasurePointConsumptionRecord)((ASPxGridView)sender).GetRow(e.VisibleRowIndex);
                e.DisplayText = GetDeviceEventCodesForDateTime(row.DateTime);
                if (e.Column.Width.Value < e.DisplayText.Length * 7)
                    e.Column.Width = e.DisplayText.Length * 7;
            }
            else if (e.Column.Name == "DeviceEventDescription")
            {
                MeasurePointConsumptionRecord row = (MeasurePointConsumptionRecord)((ASPxGridView)sender).GetRow(e.VisibleRowIndex);
                e.DisplayText = GetDeviceEventDescForDateTime(row.DateTime);
                if (e.Column.Width.Value < e.DisplayText.Length * 7)
                    e.Column.Width = e.DisplayText.Length * 7;
            }
            else if (e.Value == null)
			{
				// Missing values, such as the absent-record slots requested from the data layer,
				// show as "-".
				e.DisplayText = "-";
			}
			else if(e.Column.FieldName == "DateTime")
			{
				// Totals dates are always shown in full; consumption dates take a format that
				// depends on the grid's level and on which parent levels are checked.
				if(isTotals)
					e.DisplayText = ((DateTime)e.Value).ToString("dd.MM.yyyy HH:mm:ss");
				else
				{
					DeviceDataType dataType = GetDataTypeByGridId(((ASPxGridView)sender).ID);

					e.DisplayText = GetDisplayTextForDateColumn(dataType, (DateTime)e.Value);
				}
			}
			else if(e.Column.FieldName == "WorkTime")
			{
				// Work time appears as a plain number in totals and goes through
				// FormatUtils.FormatWorkTime in consumption mode.
				if (isTotals)
                    e.DisplayText = ((double)e.Value).ToString("N");
				else
					e.DisplayText = FormatUtils.FormatWorkTime((double)e.Value);
			}
			else
				e.DisplayText = ((double)e.Value).ToString("N");
		}

        /// <summary>
        /// Matches incidents by calendar day only, so every hourly or current row on a day shows
        /// that day's incidents; entries with an empty short message are ignored.
        /// </summary>
        private string GetIncidentsForDateTime(DateTime dateTime)
        {
            string incidents = string.Empty;

            if (incidentLog != null)
            {
                // Only the type is kept, and Distinct below lists each type once, joined by "; ".
                IEnumerable<IncidentType> incidentTypes = from r in incidentLog where r.DateTime.Year == dateTime.Year && r.DateTime.Month == dateTime.Month && r.DateTime.Day == dateTime.Day && r.ShortMessage.Length > 0 select r.Type;

                // For example, two matching entries of one type and one of another give "A; B",
                // where each part is the type's description.
                foreach (IncidentType type in incidentTypes.Distinct())
                {
                    if (incidents != string.Empty)
                        incidents += "; ";
                    incidents += type.GetDescription();
                }
            }

            return incidents;
        }

        /// <summary>
        /// Collects the distinct codes of events in effect at the row's time and joins them with ";
        /// ".
        /// </summary>
        private string GetDeviceEventCodesForDateTime(DateTime dateTime)
        {
            string codes = string.Empty;

            if (deviceEvents != null)
            {
                // && binds tighter than ||, so an event matches when it is open (no end) and began
                // at or before the time, or when it has an end and the time lies between start and
                // end inclusive.
                IEnumerable<int> eventCodes = from r in deviceEvents where r.StartDateTime != null && r.EndDateTime == null && dateTime >= r.StartDateTime || r.EndDateTime != null && dateTime >= r.StartDateTime && dateTime <= r.EndDateTime select r.Code;

                foreach (int code in eventCodes.Distinct())
                {
                    if (codes.Length != 0)
                        codes += "; ";
                    codes += code.ToString();
                }
            }

            return codes;
        }

        /// <summary>
        /// Same matching as GetDeviceEventCodesForDateTime, but it collects distinct descriptions.
        /// </summary>
        private string GetDeviceEventDescForDateTime(DateTime dateTime)
        {
            string descriptions = string.Empty;

            if (deviceEvents != null)
            {
                IEnumerable<string> eventDescriptions = from r in deviceEvents where r.StartDateTime != null && r.EndDateTime == null && dateTime >= r.StartDateTime || r.EndDateTime != null && dateTime >= r.StartDateTime && dateTime <= r.EndDateTime select r.Description;

                foreach (string description in eventDescriptions.Distinct())
                {
                    if (descriptions.Length != 0)
                        descriptions += "; ";
                    descriptions += description;
                }
            }

            return descriptions;
        }

		/// <summary>
		/// Leaves out the date part when a parent row already shows it, so nested rows stay short.
		/// </summary>
		private string GetDisplayTextForDateColumn(DeviceDataType dataType, DateTime date)
		{
			switch(dataType)
			{
				// Current readings show only the time when they sit under a day or hour row;
				// otherwise they show date and time.
				case DeviceDataType.Current:
					if(!dayCheck && !hourCheck)
						return date.ToString("dd.MM.yyyy HH:mm:ss");
					else
						return date.ToString("HH:mm:ss");
				// Hours drop the date only when Days is checked; under a month row they still show
				// the date.
				case DeviceDataType.Hourly:
					if(!dayCheck)
						return date.ToString("dd.MM.yyyy HH:mm");
					else
						return date.ToString("HH:mm");
				case DeviceDataType.Daily:
					return date.ToString("dd.MM.yyyy");
				// The month name follows the current culture's format.
				case DeviceDataType.Monthly:
					return date.ToString("MMMM yyyy") + " г.";
				default:
					throw new Exception("Не поддерживаемый тип данных потребления DeviceDataType: " + dataType);
			}
		}

		#endregion Grid control

		#region DataType conversion

		/// <summary>
		/// Turns a grid ID into its level; the top grid's level is whatever the coarsest checked
		/// box gives, and unknown IDs throw.
		/// </summary>
		protected DeviceDataType GetDataTypeByGridId(string gridId)
		{
			switch(gridId)
			{
				case "consumptionGrid":
					return GetDataTypeForConsumptionGrid();
				case "currentDataGrid":
					return DeviceDataType.Current;
				case "hourDataGrid":
					return DeviceDataType.Hourly;
				case "dayDataGrid":
					return DeviceDataType.Daily;
				case "monthDataGrid":
					return DeviceDataType.Monthly;
				default:
					throw new Exception("Не поддерживаемый тип данных потребления GridId: " + gridId);
			}
		}

		/// <summary>
		/// The inverse of GetDataTypeByGridId: the top grid's level always maps to
		/// "consumptionGrid", so a round trip through both methods returns the same level.
		/// </summary>
		protected string GetGridIdByDataType(DeviceDataType dataType)
		{
			// This check comes first, so for example with Days as top level, Daily gives
			// "consumptionGrid", not "dayDataGrid".
			if (dataType == GetDataTypeForConsumptionGrid())
				return "consumptionGrid";

			switch(dataType)
			{
				case DeviceDataType.Current:
					return "currentDataGrid";
				case DeviceDataType.Hourly:
					return "hourDataGrid";
				case DeviceDataType.Daily:
					return "dayDataGrid";
				case DeviceDataType.Monthly:
					return "monthDataGrid";
				default:
					throw new Exception("Не поддерживаемый тип данных потребления DeviceDataType: " + dataType);
			}
		}

		/// <summary>
		/// Returns the nearest finer checked level, skipping unchecked ones; for example, Monthly
		/// with only Hours checked below gives Hourly. Invalid means nothing finer is checked.
		/// </summary>
		protected DeviceDataType GetCheckedDataTypeForDetailGrid(DeviceDataType dataType)
		{
			switch(dataType)
			{
				case DeviceDataType.Monthly:
					if(dayCheck) return DeviceDataType.Daily;
					if(hourCheck) return DeviceDataType.Hourly;
					if(currentCheck) return DeviceDataType.Current;
					break;
				case DeviceDataType.Daily:
					if(hourCheck) return DeviceDataType.Hourly;
					if(currentCheck) return DeviceDataType.Current;
					break;
				case DeviceDataType.Hourly:
					if(currentCheck) return DeviceDataType.Current;
					break;
				case DeviceDataType.Current:
					break;
				default:
					throw new Exception("Не поддерживаемый тип данных потребления DeviceDataType: " + dataType);
			}
			return DeviceDataType.Invalid;
		}

		/// <summary>
		/// Picks the coarsest checked level in the order Month, Day, Hour, Current.
		/// </summary>
		private DeviceDataType GetDataTypeForConsumptionGrid()
		{
			if(monthCheck)
				return DeviceDataType.Monthly;
			if(!monthCheck && dayCheck)
				return DeviceDataType.Daily;
			if(!monthCheck && !dayCheck && hourCheck)
				return DeviceDataType.Hourly;
			if(!monthCheck && !dayCheck && !hourCheck && currentCheck)
				return DeviceDataType.Current;

			// Reached only when no level is checked; ValidateInputData prevents this in
			// consumption mode.
			throw new Exception("Не выбраны типы данных для отображения");
		}

		#endregion DataType conversion

		#region NavBar and Menu events

		protected void navBar_ItemClick(object source, NavBarItemEventArgs e)
		{
			switch(e.Item.Name)
			{
				default:
					throw new Exception(string.Format("Не реализована обработка на стороне сервера пункта панели навигации: \"{0}\"", e.Item.Name));
			}
		}

		/// <summary>
		/// Exports the current grid as PDF, XLS, XLSX or RTF, using the title label as the export
		/// title; unknown item names throw.
		/// </summary>
		protected void exportMenu_ItemClick(object source, MenuItemEventArgs e)
		{
		    // Called first to rebuild and bind the grid, so the exporter has the same columns and
		    // rows as the screen.
		    Page_LoadComplete(this, EventArgs.Empty);

			switch(e.Item.Name)
			{
				case "pdf":
					gridExporter.WritePdfToResponse(titleLabel.Text);
					break;
				case "xls":
					gridExporter.WriteXlsToResponse(titleLabel.Text);
					break;
				case "xlsx":
					gridExporter.WriteXlsxToResponse(titleLabel.Text);
					break;
				case "rtf":
					gridExporter.WriteRtfToResponse(titleLabel.Text);
					break;
				default:
					throw new Exception(string.Format("Не реализована обработка на стороне сервера пункта меню: \"{0}\""
					                                   , e.Item.Name));
			}
		}
		#endregion NavBar and Menu events

	    /// <summary>
	    /// Marks data cells: calculated values go green and italic or are blanked, bad values go
	    /// red and underlined or are blanked, following the display flags. The date column is never
	    /// marked.
	    /// </summary>
	    protected void consumptionGrid_HtmlDataCellPrepared(object sender, ASPxGridViewTableDataCellEventArgs e)
		{
			bool showCalculated = false, showBad = false;

			// The date column has no value flags, so both marks stay off.
			if(e.DataColumn.FieldName == "DateTime")
			{
				showBad = false;
				showCalculated = false;
			}
			else
			{
				// 0 means no bad values in the record, -1 means all of them, and any other value
				// is a bit mask read through the enum for the point's system type.
				int badValues = (int)e.GetValue("BadValues");

				// For example, a mask that includes the flag whose name matches this column marks
				// only this column's cell.
				if(badValues == 0)
					showBad = false;
				else if(badValues == -1)
					showBad = true;
				else if(measurePoint.SystemType == SystemType.ElectricitySupply)
				{
					ElectricRecordValues vals = (ElectricRecordValues) badValues;

					ElectricRecordValues column = 0;
					// The field name is parsed case-insensitively into the enum; names with no
					// matching member leave 0, so such columns are never marked from a partial
					// mask.
					Enum.TryParse(e.DataColumn.FieldName, true, out column);

					// HasFlag is tested only for a parsed member, because every value has a zero
					// flag set.
					if(column != 0)
						showBad = vals.HasFlag(column);
				}
				else if(measurePoint.SystemType == SystemType.GasSupply)
				{
					GasRecordValues vals = (GasRecordValues) badValues;

					GasRecordValues column = 0;
					Enum.TryParse(e.DataColumn.FieldName, true, out column);

					if(column != 0)
						showBad = vals.HasFlag(column);
				}
				else
				{
					WaterRecordValues vals = (WaterRecordValues) badValues;

					WaterRecordValues column = 0;
					Enum.TryParse(e.DataColumn.FieldName, true, out column);

					if(column != 0)
						showBad = vals.HasFlag(column);
				}

                // The calculated mask follows the same rules: 0 for none, -1 for all, otherwise a
                // per-column flag.
                int calculatedValues = (int)e.GetValue("CalculatedValues");

                if (calculatedValues == 0)
                    showCalculated = false;
                else if (calculatedValues == -1)
                    showCalculated = true;
                else if (measurePoint.SystemType == SystemType.ElectricitySupply)
                {
                    ElectricRecordValues vals = (ElectricRecordValues)calculatedValues;

                    ElectricRecordValues column = 0;
                    Enum.TryParse(e.DataColumn.FieldName, true, out column);

                    if (column != 0)
                        showCalculated = vals.HasFlag(column);
                }
                else if (measurePoint.SystemType == SystemType.GasSupply)
                {
                    GasRecordValues vals = (GasRecordValues)calculatedValues;

                    GasRecordValues column = 0;
                    Enum.TryParse(e.DataColumn.FieldName, true, out column);

                    if (column != 0)
                        showCalculated = vals.HasFlag(column);
                }
                else
                {
                    WaterRecordValues vals = (WaterRecordValues)calculatedValues;

                    WaterRecordValues column = 0;
                    Enum.TryParse(e.DataColumn.FieldName, true, out column);

                    if (column != 0)
                        showCalculated = vals.HasFlag(column);
                }
			}

		    // Calculated styling is applied first, so when a cell is also bad, the red colour
		    // below replaces the green.
		    if (showCalculated)
		    {
		        if (showCalculatedData)
		        {
		            e.Cell.ForeColor = Color.SeaGreen;
		            e.Cell.Font.Italic = true;
		            e.Cell.Attributes.Add("title", "Данные рассчитаны");
		        }
		        else
		            e.Cell.Text = " - ";
		    }

            // Bad values are shown styled only when the measure point allows it; otherwise the
            // cell text becomes " - ".
            if (showBad)
            {
                if (measurePoint.ShowBadValues)
                {
                    e.Cell.ForeColor = Color.IndianRed;
                    e.Cell.Font.Underline = true;
                    e.Cell.Attributes.Add("title", "Данные недостоверны");
                }
                else
                    e.Cell.Text = " - ";
            }
		}
	}
}
