/*
 * Loads consumption data for the object given by the ObjectId query value and draws it on a
 * DevExpress web chart as line series, one pane with its own secondary X and Y axes for each group
 * of measured parameters. On the first request the period comes from a cookie or a fallback, the
 * granularity defaults to days, and both are kept in view state. The Apply button validates the
 * edited period, writes it to the cookie and view state, and rescales the X axes. Every request
 * refetches the data in Page_LoadComplete and rebinds all series, but panes, axes, series and the
 * title are built only on the first request. Axis labels are formatted according to the stored
 * granularity.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Web;
using DevExpress.XtraCharts;
using System.Drawing;
using DevExpress.XtraCharts.Web;
using Rallatro.Administration;
using Rallatro.Data;
using Rallatro.Documents;
using Rallatro.Documents.Cards;
using Rallatro.Exchange;
using Rallatro.Interop;
using Rallatro.Messages;
using Rallatro.Reports;
using Rallatro.Web.Client;
using Rallatro.Web.Exchange;
using Calendar = Rallatro.Documents.Calendar;

namespace Rallatro.Web {
    /// <summary>
    /// The protected control fields are filled by ASP.NET from the markup controls with the same
    /// IDs. The private properties below either look up the nested parameter editors or keep the
    /// current query in view state.
    /// </summary>
    public class ConsumptionGraph : BasePage {
        protected ASPxPopupControl toolTip;
        protected ASPxMenu exportMenu;
        protected WebChartControl consumptionChart;
        protected ASPxNavBar navBar;
        protected ASPxNavBar paramsBar;
        
        /// <summary>
        /// Parsed from the query string on every Load by ParseInputParams. It stays 0 if parsing
        /// fails, in which case the page redirects to the main page.
        /// </summary>
        private int objectId;
        /// <summary>
        /// Recreated on each request by GetConsumptionData. Page_LoadComplete reads the bound table
        /// from it afterwards, so that call must come first.
        /// </summary>
        private NodeConsumptionData consumption;
        /// <summary>
        /// Every editor lives in the control named "panel" inside the first group of paramsBar.
        /// Each property access repeats the FindControl lookup, and Page_Init checks on the first
        /// request that all of these IDs exist.
        /// </summary>
        private ASPxDateEdit startDateEdit {
            get { return (ASPxDateEdit)((ASPxPanel)paramsBar.Groups[0].FindControl("panel")).FindControl("startDateEdit"); }
        }
        private ASPxDateEdit endDateEdit {
            get { return (ASPxDateEdit)((ASPxPanel)paramsBar.Groups[0].FindControl("panel")).FindControl("endDateEdit"); }
        }
        private ASPxCheckBox monthRadioButton
        {
            get { return (ASPxCheckBox)((ASPxPanel)paramsBar.Groups[0].FindControl("panel")).FindControl("monthRadioButton"); }
        }
        private ASPxCheckBox dayRadioButton {
            get { return (ASPxCheckBox)((ASPxPanel)paramsBar.Groups[0].FindControl("panel")).FindControl("dayRadioButton"); }
        }
        private ASPxCheckBox hourRadioButton {
            get { return (ASPxCheckBox)((ASPxPanel)paramsBar.Groups[0].FindControl("panel")).FindControl("hourRadioButton"); }
        }
        private ASPxCheckBox currentRadioButton {
            get { return (ASPxCheckBox)((ASPxPanel)paramsBar.Groups[0].FindControl("panel")).FindControl("currentRadioButton"); }
        }
        private ASPxButton applyButton {
            get { return (ASPxButton)((ASPxPanel)paramsBar.Groups[0].FindControl("panel")).FindControl("applyButton"); }
        }

        /// <summary>
        /// Stored in view state so the query period survives postbacks. The getter unboxes directly
        /// and throws if no value was ever stored, so InitializeParams must run before the first
        /// read, which SetDefaultParams ensures on the first request.
        /// </summary>
        private DateTime startDate {
            get { return (DateTime) ViewState["StartDate"]; }
            set { ViewState["StartDate"] = value; }
        }
        private DateTime endDate {
            get { return (DateTime)ViewState["EndDate"]; }
            set { ViewState["EndDate"] = value; }
        }
        /// <summary>
        /// The granularity selected when parameters were last applied. It drives the data request,
        /// the X axis unit and the label format, so all three stay in step.
        /// </summary>
        private DeviceDataType consumptionDataType {
            get { return (DeviceDataType) ViewState["ConsumptionDataType"]; }
            set { ViewState["ConsumptionDataType"] = value; }
        }

        protected void Page_Init(object sender, EventArgs e) {
            if (!IsPostBack) {
                // Runs only on the first request. If any named control is missing, the helper's
                // result stops further initialisation here.
                if(!ExistControlChecker.CheckExistAndRedirectToErrorPage(this, "toolTip", "exportMenu", "consumptionChart", "navBar", "paramsBar", "panel", "startDateEdit", "endDateEdit", "monthRadioButton", "dayRadioButton", "hourRadioButton", "currentRadioButton", "applyButton")) {
                    return;
                }
            }
        }

        protected void Page_Load(object sender, EventArgs e) {
            // The page needs the data view right. Without it the user is sent to the error page,
            // and the event handler and query parsing below are skipped.
            if (!SessionContext.Server.IsPermissionGranted(AccessRight.DataView)) {
                Redirect.ToErrorPage("Учетная запись не обладает разрешением \"Просмотр данных\", обратитесь к администратору.");
                return;
            }
            // The handler is attached in code, not in markup, so it has to be wired on every Load.
            // ASP.NET raises postback events after Load, so the click is still delivered.
            applyButton.Click += applyButton_Click;
            ParseInputParams();
        }

        /// <summary>
        /// LoadComplete runs after any Apply click handler. The fetch below therefore uses the
        /// period and type the click has just written to view state.
        /// </summary>
        protected void Page_LoadComplete(object sender, EventArgs e) {
            if (!IsPostBack) {
                SetDefaultParams();
            }
            // On a server error GetConsumptionData redirects and returns null. The IsTerminating
            // check below stops the page before that null value is used.
            NodeConsumptionResponse consumptionData = GetConsumptionData();
            if (MainMaster.IsTerminating) {
                return;
            }
            // Titles, panes, axes and series are created only on the first request. Postbacks
            // reuse whatever the chart control already holds and only rebind the data.
            if (!IsPostBack) {
                SetTitle(consumptionData);
                InitializeConsumptionChart(consumptionData);
                ConfigAxisX();
            }
            // Data is rebound on every request, including postbacks, because the table is rebuilt
            // from the fresh server response.
            DataTable consumptionDataTable = consumption.GetConsumptionData(consumptionDataType);
            foreach (Series series in consumptionChart.Series) {
                series.DataSource = consumptionDataTable;
            }
            // Focus goes to the start date only when no message or report window is set to open on
            // load, so it does not take focus from them.
            if(!MessageWindow.IsShowOnPageLoad && !ReportWindow.IsShowOnPageLoad) startDateEdit.Focus();
        }
        protected void Page_PreRender(object sender, EventArgs e) {
            MainMaster.RegisterIncludeScript("/Include/ConsumptionGraph.js");
            SetEnabledNavBarItems();
        }

        /// <summary>
        /// After a successful check this saves the period to the cookie so later first visits reuse
        /// it, then copies the editors into view state. It sets the X axis range now, while the new
        /// data is fetched later in Page_LoadComplete.
        /// </summary>
        private void applyButton_Click(object sender, EventArgs e) {
            if (!ValidateInputData()) {
                return;
            }
            Cookies.SetDataPeriod(startDateEdit.Date, endDateEdit.Date);
            InitializeParams();
            ConfigAxisX();
        }
        /// <summary>
        /// The end date is widened to 23:59:59 of its day, so a period ending on day D includes all
        /// of day D's readings. Only the page's own server error exception is turned into a
        /// redirect, and any other exception propagates.
        /// </summary>
        private NodeConsumptionResponse GetConsumptionData(){
            consumption = new NodeConsumptionData(objectId);
            try
            {
                return consumption.GetDataFromServer(startDate.Date, endDate.Date.Add(new TimeSpan(23, 59, 59)), consumptionDataType);
            }
            catch (NodeConsumptionData.RallatroErrorMessageException ex)
            {
                Redirect.ToErrorPage(ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Uses the node title from the response as a word-wrapped chart title in 15 pt Arial. It
        /// is called only once, on the first request, so titles do not accumulate.
        /// </summary>
        private void SetTitle(NodeConsumptionResponse consumptionData) {
            string title =  consumptionData.Node.Title;
            ChartTitle myTitle = new ChartTitle {Text = title, Font = new Font("Arial", 15), WordWrap = true};
            consumptionChart.Titles.Add(myTitle);
        }
        /// <summary>
        /// Runs at PreRender on every request. Items are enabled by the matching access right, and
        /// items with other names are left as they are.
        /// </summary>
        private void SetEnabledNavBarItems() {
            foreach (NavBarItem item in navBar.Groups[0].Items) {
                switch (item.Name) {
                    case "TableItem":
                        item.Enabled = SessionContext.Server.IsPermissionGranted(AccessRight.DataView);
                        break;
                    case "LastConsumptionItem":
                        item.Enabled = SessionContext.Server.IsPermissionGranted(AccessRight.DataView);
                        break;
                    case "ReportItem":
                        item.Enabled = SessionContext.Server.IsPermissionGranted(AccessRight.DocumentView);
                        break;
                }
            }
        }
        private void SetDefaultParams() {
            // The cookie period is rejected when it is missing, when the start is not before the
            // end, or when either year is outside 1900 to 2100. In those cases the period falls
            // back to three days before today through today.
            Cookies.DataPeriod lastDataPeriod = Cookies.GetDataPeriod();
            if (lastDataPeriod == null || lastDataPeriod.StartDate >= lastDataPeriod.EndDate || lastDataPeriod.StartDate.Year < 1900 || lastDataPeriod.StartDate.Year > 2100 || lastDataPeriod.EndDate.Year < 1900 || lastDataPeriod.EndDate.Year > 2100)
            {
                startDateEdit.Date = DateTime.Today.AddDays(-3);
                endDateEdit.Date = DateTime.Today;
            }
            else {
                startDateEdit.Date = lastDataPeriod.StartDate;
                endDateEdit.Date = lastDataPeriod.EndDate;
            }
            // Day granularity is the default on the first request. Exactly one box is checked,
            // which GetCheckedConsumptionDataType requires.
            currentRadioButton.Checked = false;
            hourRadioButton.Checked = false;
            dayRadioButton.Checked = true;
            monthRadioButton.Checked = false;
            InitializeParams();
        }

        /// <summary>
        /// The only place where view state gets its values, used both on the first request and
        /// after Apply. It throws if no granularity box is checked.
        /// </summary>
        private void InitializeParams() {
            startDate = startDateEdit.Date;
            endDate = endDateEdit.Date;
            consumptionDataType = GetCheckedConsumptionDataType();
        }
        private void ParseInputParams() {
            // A missing ObjectId becomes an empty string that fails to parse, so both a missing
            // value and a non-numeric value redirect to the main page.
            if (!int.TryParse(Server.UrlDecode(Request.QueryString["ObjectId"] ?? ""), out objectId)) Redirect.ToMainPage();
        }
        private bool ValidateInputData() {
            // The end must be strictly after the start; an equal start and end is rejected.
            if (endDateEdit.Date <= startDateEdit.Date) {
                MessageWindow.ShowErrorMessage(
                    "Период задан неверно. Проверьте правильность задания периода.\nДата окончания периода должна быть больше даты начала");
                return false;
            }
            switch (GetCheckedConsumptionDataType()) {
                // For monthly data both dates are moved to the first day of their month. A start
                // on the 10th and an end on the 25th of the same month both become day 1, the
                // difference is zero, and the period is rejected. Other granularities need only
                // the check above.
                case DeviceDataType.Month:
                    const int oneMonth = 1;
                    DateTime startMonth =
                        new DateTime(startDateEdit.Date.Year, startDateEdit.Date.Month, oneMonth);
                    DateTime endMonth =
                        new DateTime(endDateEdit.Date.Year, endDateEdit.Date.Month, oneMonth);
                    TimeSpan differenseMonth = endMonth - startMonth;
                    if (differenseMonth <= TimeSpan.Zero) {
                        MessageWindow.ShowErrorMessage("Период задан неверно. Проверьте правильность задания периода.\nКонечный месяц должен быть больше начального месяца.");
                        return false;
                    }
                    break;
            }
            return true;
        }
        /// <summary>
        /// The boxes are tested in a fixed order, so if several are checked the finer granularity
        /// wins. The "current" box maps to half-hour data.
        /// </summary>
        private DeviceDataType GetCheckedConsumptionDataType() {
            if(currentRadioButton.Checked) return DeviceDataType.Halfhour;
            if (hourRadioButton.Checked) return DeviceDataType.Hour;
            if (dayRadioButton.Checked) return DeviceDataType.Day;
            if (monthRadioButton.Checked) return DeviceDataType.Month;
            throw new Exception("Тип данных потребления не выбран.");
        }
        private void InitializeConsumptionChart(NodeConsumptionResponse consumptionData) {
            InitializeChartSeries(consumptionData);
        }
        private void InitializeChartSeries(NodeConsumptionResponse consumptionData) {
            // For each measure point, every visible column except WorkingOff gets a pane, axes and
            // a series, in that order. CreateView, called from AddSeries, looks up the pane and
            // axes by name, so they must exist before the series is added.
            foreach (var parameterColumns in consumptionData.ParamColumns) {
                foreach (var column in parameterColumns.Columns) {
                    if (column.Visible && column.MeasuredParameter != MeasuredParameter.WorkingOff) {
                        AddPanel(column);
                        AddAxisX(column);
                        AddAxisY(column);
                        AddSeries(column, parameterColumns);
                    }
                }
            }
            XYDiagram2D diagram = (XYDiagram)consumptionChart.Diagram;
            int paneCount = diagram.Panes.Count;
            // Height grows with the number of panes: three panes give 3 × 300 = 900, while one
            // pane gives 500.
            consumptionChart.Height = paneCount > 1 ? paneCount * 300 : 500;
        }
        /// <summary>
        /// Columns of the same parameter group share one X axis; for example, all three temperature
        /// kinds map to "TempAxisX". The name lookup prevents duplicate axes, and an unsupported
        /// parameter throws. The group-to-name mapping must match AddAxisY, AddPanel and
        /// CreateView.
        /// </summary>
        private void AddAxisX(NodeConsumptionResponse.Column column) {
            SecondaryAxisX axisX = null;
            XYDiagram diagram = (XYDiagram)consumptionChart.Diagram;
            switch (column.MeasuredParameter) {
                case MeasuredParameter.Mass:
                    if (diagram.SecondaryAxesX.GetAxisByName("MassAxisX") == null) {
                        axisX = new SecondaryAxisX("MassAxisX");
                    }
                    break;
                case MeasuredParameter.HeatEnergy:
                case MeasuredParameter.PrimitiveTimer:
                    if (diagram.SecondaryAxesX.GetAxisByName("HeatAxisX") == null) {
                        axisX = new SecondaryAxisX("HeatAxisX");
                    }
                    break;
                case MeasuredParameter.Temperature:
                case MeasuredParameter.TemperatureArctic1:
                case MeasuredParameter.TemperatureArctic2:
                    if (diagram.SecondaryAxesX.GetAxisByName("TempAxisX") == null) {
                        axisX = new SecondaryAxisX("TempAxisX");
                    }
                    break;
                case MeasuredParameter.Pressure:
                case MeasuredParameter.PressureArctic1:
                case MeasuredParameter.PressureArctic2:
                    if (diagram.SecondaryAxesX.GetAxisByName("PressAxisX") == null) {
                        axisX = new SecondaryAxisX("PressAxisX");
                    }
                    break;
                case MeasuredParameter.VolumeAccounting:
                    if (diagram.SecondaryAxesX.GetAxisByName("VolumeAxisX") == null) {
                        axisX = new SecondaryAxisX("VolumeAxisX");
                    }
                    break;
                case MeasuredParameter.EnergyActive:
                    if (diagram.SecondaryAxesX.GetAxisByName("ElectricActiveAxisX") == null) {
                        axisX = new SecondaryAxisX("ElectricActiveAxisX");
                    }
                    break;
                case MeasuredParameter.EnergyReactive:
                    if (diagram.SecondaryAxesX.GetAxisByName("ElectricReactiveAxisX") == null) {
                        axisX = new SecondaryAxisX("ElectricReactiveAxisX");
                    }
                    break;
                default:
                    throw new Exception("Неподдерживаемый измеряемый параметр MeasuredParameter: " + column.MeasuredParameter);
            }
            if (axisX != null) {
                // Styling is applied only to a newly created axis. An axis that already exists for
                // the group is left unchanged.
                axisX.Alignment = AxisAlignment.Near;
                axisX.GridLines.Visible = true;
                axisX.Tickmarks.CrossAxis = true;
                axisX.Tickmarks.Length = 10;
                axisX.Tickmarks.MinorVisible = false;
                diagram.SecondaryAxesX.Add(axisX);
            }
        }
        /// <summary>
        /// Uses the same grouping as AddAxisX and adds a unit title to each new Y axis. HeatEnergy
        /// and PrimitiveTimer share the heat axis and its Gcal title.
        /// </summary>
        private void AddAxisY(NodeConsumptionResponse.Column column) {
            SecondaryAxisY axisY = null;
            string title = "";
            XYDiagram diagram = (XYDiagram)consumptionChart.Diagram;
            switch (column.MeasuredParameter) {
                case MeasuredParameter.Mass:
                    if (diagram.SecondaryAxesY.GetAxisByName("MassAxisY") == null) {
                        axisY = new SecondaryAxisY("MassAxisY");
                        title = "Масса, т";
                    }
                    break;
                case MeasuredParameter.HeatEnergy:
                case MeasuredParameter.PrimitiveTimer:
                    if (diagram.SecondaryAxesY.GetAxisByName("HeatAxisY") == null) {
                        axisY = new SecondaryAxisY("HeatAxisY");
                        title = "Тепло, ГКал";
                    }
                    break;
                case MeasuredParameter.Temperature:
                case MeasuredParameter.TemperatureArctic1:
                case MeasuredParameter.TemperatureArctic2:
                    if (diagram.SecondaryAxesY.GetAxisByName("TempAxisY") == null) {
                        axisY = new SecondaryAxisY("TempAxisY");
                        title = "Температура, °C";
                    }
                    break;
                case MeasuredParameter.Pressure:
                case MeasuredParameter.PressureArctic1:
                case MeasuredParameter.PressureArctic2:
                    if (diagram.SecondaryAxesY.GetAxisByName("PressAxisY") == null) {
                        axisY = new SecondaryAxisY("PressAxisY");
                        title = "Давление, ат";
                    }
                    break;
                case MeasuredParameter.VolumeAccounting:
                    if (diagram.SecondaryAxesY.GetAxisByName("VolumeAxisY") == null) {
                        axisY = new SecondaryAxisY("VolumeAxisY");
                        title = "Объем, м³";
                    }
                    break;
                case MeasuredParameter.EnergyActive:
                    if (diagram.SecondaryAxesY.GetAxisByName("ElectricActiveAxisY") == null) {
                        axisY = new SecondaryAxisY("ElectricActiveAxisY");
                        title = "Активная электроэнергия, кВт*ч";
                    }
                    break;
                case MeasuredParameter.EnergyReactive:
                    if (diagram.SecondaryAxesY.GetAxisByName("ElectricReactiveAxisY") == null) {
                        axisY = new SecondaryAxisY("ElectricReactiveAxisY");
                        title = "Реактивная электроэнергия, кВар*ч";
                    }
                    break;
                default:
                    throw new Exception("Неподдерживаемый измеряемый параметр MeasuredParameter: " + column.MeasuredParameter);
            }
            if (axisY != null) {
                axisY.Title.Visible = true;
                axisY.Title.Text = title;
                axisY.Alignment = AxisAlignment.Near;
                axisY.GridLines.Visible = true;
                diagram.SecondaryAxesY.Add(axisY);
            }
        }
        /// <summary>
        /// Creates one named pane per parameter group if it is not already present. The pane names
        /// must match the ones CreateView looks up.
        /// </summary>
        private void AddPanel(NodeConsumptionResponse.Column column)
        {
            XYDiagram2D diagram = (XYDiagram)consumptionChart.Diagram;
            XYDiagramPane panel = null;
            switch (column.MeasuredParameter) {
                case MeasuredParameter.Mass:
                    if (diagram.Panes.GetPaneByName("Mass") == null)
                    panel = new XYDiagramPane("Mass");
                    break;
                case MeasuredParameter.HeatEnergy:
                case MeasuredParameter.PrimitiveTimer:
                    if (diagram.Panes.GetPaneByName("Heat") == null)
                        panel = new XYDiagramPane("Heat");
                    break;
                case MeasuredParameter.Temperature:
                case MeasuredParameter.TemperatureArctic1:
                case MeasuredParameter.TemperatureArctic2:
                    if (diagram.Panes.GetPaneByName("Temp") == null)
                        panel = new XYDiagramPane("Temp");
                    break;
                case MeasuredParameter.Pressure:
                case MeasuredParameter.PressureArctic1:
                case MeasuredParameter.PressureArctic2:
                    if (diagram.Panes.GetPaneByName("Press") == null)
                        panel = new XYDiagramPane("Press");
                    break;
                case MeasuredParameter.VolumeAccounting:
                    if (diagram.Panes.GetPaneByName("Volume") == null)
                        panel = new XYDiagramPane("Volume");
                    break;
                case MeasuredParameter.EnergyActive:
                    if (diagram.Panes.GetPaneByName("ElectricActive") == null)
                        panel = new XYDiagramPane("ElectricActive");
                    break;
                case MeasuredParameter.EnergyReactive:
                    if (diagram.Panes.GetPaneByName("ElectricReactive") == null)
                        panel = new XYDiagramPane("ElectricReactive");
                    break;
                default:
                    throw new Exception("Неподдерживаемый измеряемый параметр MeasuredParameter: " + column.MeasuredParameter);
            }
            if(panel != null) diagram.Panes.Add(panel);
        }
        /// <summary>
        /// The series name joins the measure point title and the column title. The series reads its
        /// DateTime argument from the "DataDate" field and its numeric value from the column's
        /// Field in the table bound later in Page_LoadComplete.
        /// </summary>
        private void AddSeries(NodeConsumptionResponse.Column column, NodeConsumptionResponse.MeasurePoint measurePoint) {
            string name = measurePoint.Title + " - " + column.Title;
            Series series = new Series(name, ViewType.Line) { 
                Visible = column.Visible,
                ArgumentDataMember = "DataDate",
                ValueScaleType = ScaleType.Numerical,
                ArgumentScaleType = ScaleType.DateTime,
                Label = {Visible = false},
                View = CreateView(column)
            };
            series.ValueDataMembers.AddRange(new[] { column.Field });
            consumptionChart.Series.Add(series);
        }
        /// <summary>
        /// Puts the series in its group's pane and on that group's secondary axes, with a 2 px line
        /// and no markers. It relies on AddPanel, AddAxisX and AddAxisY having already run for this
        /// column.
        /// </summary>
        private LineSeriesView CreateView(NodeConsumptionResponse.Column column) {
            LineSeriesView view = new LineSeriesView();
            view.LineStyle.Thickness = 2;
            view.LineMarkerOptions.Visible = false;
            XYDiagram diagram = (XYDiagram)consumptionChart.Diagram;

            switch (column.MeasuredParameter) {
                case MeasuredParameter.Mass:
                    view.Pane = (XYDiagramPane)diagram.Panes.GetPaneByName("Mass");
                    view.AxisX = diagram.SecondaryAxesX.GetAxisByName("MassAxisX");
                    view.AxisY = diagram.SecondaryAxesY.GetAxisByName("MassAxisY");
                    break;
                case MeasuredParameter.HeatEnergy:
                case MeasuredParameter.PrimitiveTimer:
                    view.Pane = (XYDiagramPane)diagram.Panes.GetPaneByName("Heat");
                    view.AxisX = diagram.SecondaryAxesX.GetAxisByName("HeatAxisX");
                    view.AxisY = diagram.SecondaryAxesY.GetAxisByName("HeatAxisY");
                    break;
                case MeasuredParameter.Temperature:
                case MeasuredParameter.TemperatureArctic1:
                case MeasuredParameter.TemperatureArctic2:
                    view.Pane = (XYDiagramPane)diagram.Panes.GetPaneByName("Temp");
                    view.AxisX = diagram.SecondaryAxesX.GetAxisByName("TempAxisX");
                    view.AxisY = diagram.SecondaryAxesY.GetAxisByName("TempAxisY");
                    break;
                case MeasuredParameter.Pressure:
                case MeasuredParameter.PressureArctic1:
                case MeasuredParameter.PressureArctic2:
                    view.Pane = (XYDiagramPane)diagram.Panes.GetPaneByName("Press");
                    view.AxisX = diagram.SecondaryAxesX.GetAxisByName("PressAxisX");
                    view.AxisY = diagram.SecondaryAxesY.GetAxisByName("PressAxisY");
                    break;
                case MeasuredParameter.VolumeAccounting:
                    view.Pane = (XYDiagramPane)diagram.Panes.GetPaneByName("Volume");
                    view.AxisX = diagram.SecondaryAxesX.GetAxisByName("VolumeAxisX");
                    view.AxisY = diagram.SecondaryAxesY.GetAxisByName("VolumeAxisY");
                    break;
                case MeasuredParameter.EnergyActive:
                    view.Pane = (XYDiagramPane)diagram.Panes.GetPaneByName("ElectricActive");
                    view.AxisX = diagram.SecondaryAxesX.GetAxisByName("ElectricActiveAxisX");
                    view.AxisY = diagram.SecondaryAxesY.GetAxisByName("ElectricActiveAxisY");
                    break;
                case MeasuredParameter.EnergyReactive:
                    view.Pane = (XYDiagramPane)diagram.Panes.GetPaneByName("ElectricReactive");
                    view.AxisX = diagram.SecondaryAxesX.GetAxisByName("ElectricReactiveAxisX");
                    view.AxisY = diagram.SecondaryAxesY.GetAxisByName("ElectricReactiveAxisY");
                    break;
                default:
                    throw new Exception("Неподдерживаемый измеряемый параметр MeasuredParameter: " + column.MeasuredParameter);
            }

            return view;
        }
        /// <summary>
        /// Series of one group share an X axis, so the same axis may be set several times, each
        /// time with identical values. The range is fixed instead of automatic and starts at
        /// startDate.
        /// </summary>
        private void ConfigAxisX() {
            foreach (Series series in consumptionChart.Series)
            {
                AxisXBase axisX = ((LineSeriesView)series.View).AxisX;
                DateTime axisEndDate = endDate;
                switch (consumptionDataType)
                {
                    case DeviceDataType.Halfhour:
                        axisX.DateTimeMeasureUnit = DateTimeMeasurementUnit.Second;
                        axisX.DateTimeGridAlignment = DateTimeMeasurementUnit.Second;
                        // Half-hour and hourly axes are extended to 23:59:59 of the end day so
                        // readings within that day stay visible. Daily and monthly axes end at the
                        // end date's own value.
                        axisEndDate = endDate.Date.Add(new TimeSpan(23, 59, 59));
                        break;
                    case DeviceDataType.Hour:
                        axisX.DateTimeMeasureUnit = DateTimeMeasurementUnit.Hour;
                        axisX.DateTimeGridAlignment = DateTimeMeasurementUnit.Hour;
                        axisEndDate = endDate.Date.Add(new TimeSpan(23, 59, 59));
                        break;
                    case DeviceDataType.Day:
                        axisX.DateTimeMeasureUnit = DateTimeMeasurementUnit.Day;
                        axisX.DateTimeGridAlignment = DateTimeMeasurementUnit.Day;
                        break;
                    case DeviceDataType.Month:
                        axisX.DateTimeMeasureUnit = DateTimeMeasurementUnit.Month;
                        axisX.DateTimeGridAlignment = DateTimeMeasurementUnit.Month;
                        break;
                    default:
                        throw new Exception("Неподдерживаемый тип данных потребления DeviceDataType: " + consumptionDataType);
                }
                
                axisX.Range.Auto = false;
                axisX.Range.SetMinMaxValues(startDate, axisEndDate);
            }
        }

        /// <summary>
        /// Only labels on secondary X axes, found by exact type, are rewritten. A non-DateTime
        /// value on such an axis gets an empty label.
        /// </summary>
        protected void consumptionChart_CustomDrawAxisLabel(object sender, CustomDrawAxisLabelEventArgs e) {
            if (MainMaster.IsTerminating) {
                return;
            }
            if (e.Item.Axis.GetType() == typeof(SecondaryAxisX)) {
                if (e.Item.AxisValue is DateTime) {
                    e.Item.Text = GetDisplayTextForAxisXLabel((DateTime)e.Item.AxisValue);
                } 
                else {
                    e.Item.Text = "";
                }
            }
        }
        /// <summary>
        /// Half-hour labels show only the time, hourly labels show the day, month and hour followed
        /// by "ч", and monthly labels use the current culture's abbreviated month name with a
        /// two-digit year.
        /// </summary>
        private string GetDisplayTextForAxisXLabel(DateTime value) {
            switch (consumptionDataType)
            {
                case DeviceDataType.Halfhour:
                    return value.ToString("HH:mm");
                case DeviceDataType.Hour:
                    return value.ToString("dd.MM HH") + "ч";
                case DeviceDataType.Day:
                    return value.ToString("dd.MM");
                case DeviceDataType.Month:
                    return value.ToString("MMM yy");
                default:
                    throw new Exception("Неподдерживаемый тип данных потребления DeviceDataType: " + consumptionDataType);
            }
        }
        protected void navBar_ItemClick(object source, NavBarItemEventArgs e) {
            throw new Exception(string.Format("Не реализована обработка на стороне сервера пункта панели навигации: \"{0}\"", e.Item.Name));
        }
    }
}
