/*
 * Shows a consumption chart for one measurement point, chosen by the ObjectId query value, with
 * one line series per measured parameter and the series grouped into panes by physical quantity.
 * Page_Load checks the view permission, attaches the apply handler and parses the id. On the first
 * request Page_LoadComplete fills the period and data-type inputs from a cookie or from defaults,
 * copies them into ViewState, and builds the panes, axes, series and title. On each request that
 * finds the point, it fetches records for the period and type stored in ViewState, empties flagged
 * bad values when the point hides them, and binds the records to every series. The apply button
 * validates the inputs, saves the period in a cookie and overwrites the ViewState parameters
 * before Page_LoadComplete reads them, so the fetch uses the new choice, while a chart draw
 * handler formats the X axis labels for the data type.
 */
namespace Rallatro.Web
{
    using System;
    using System.Collections.Generic;
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using System.Xml.Linq;
    using DevExpress.Web;
    using DevExpress.XtraCharts;
    using DevExpress.XtraCharts.Web;
    using Rallatro.Administration;
    using Rallatro.Core;
    using Rallatro.Data;

    /// <summary>
    /// Форма "График потребления".
    /// </summary>
    public class MeasurePointConsumptionGraph : Rallatro.Web.BasePage
    {
        #region Константы

        /// <summary>
        /// Имя класса для подсистемы логировании.
        /// </summary>
        private static readonly string CLASS_NAME = typeof(MeasurePointConsumptionGraph).FullName;
        #endregion // Константы

        #region Управляемые элементы формы

        protected ASPxPopupControl toolTip;

        protected ASPxMenu exportMenu;

        /// <summary>
        /// Chart whose diagram is cast to XYDiagram throughout. Panes, secondary axes and series
        /// are added to it on the first request, and on each request its series are bound to the
        /// fetched records.
        /// </summary>
        protected WebChartControl consumptionChart;

        /// <summary>
        /// Navigation bar. SetEnabledNavBarItems enables or disables the items of its first group
        /// by name on every request.
        /// </summary>
        protected ASPxNavBar navBar;

        /// <summary>
        /// Parameter bar. Each input accessor below looks inside a panel named "panel" in the bar's
        /// first group.
        /// </summary>
        protected ASPxNavBar paramsBar;
        #endregion

        #region Элементы управления формы

        /// <summary>
        /// Each accessor searches the control tree again on every read and caches nothing, so the
        /// value always comes from the controls of the current request. A missing panel throws
        /// here, and a missing control yields null, which throws where the value is used.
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

        /// <summary>
        /// These check boxes act as a radio group for the data type. GetCheckedConsumptionDataType
        /// tests current, hour, day and month in that order, so the first checked box wins.
        /// </summary>
        private ASPxCheckBox monthRadioButton
        {
            get 
            { 
                ASPxPanel panel = (ASPxPanel)paramsBar.Groups[0].FindControl("panel");
                return (ASPxCheckBox)panel.FindControl("monthRadioButton");
            }
        }

        private ASPxCheckBox dayRadioButton
        {
            get 
            { 
                ASPxPanel panel = (ASPxPanel)paramsBar.Groups[0].FindControl("panel");
                return (ASPxCheckBox)panel.FindControl("dayRadioButton");
            }
        }

        private ASPxCheckBox hourRadioButton
        {
            get 
            { 
                ASPxPanel panel = (ASPxPanel)paramsBar.Groups[0].FindControl("panel");
                return (ASPxCheckBox)panel.FindControl("hourRadioButton");
            }
        }

        private ASPxCheckBox currentRadioButton
        {
            get 
            { 
                ASPxPanel panel = (ASPxPanel)paramsBar.Groups[0].FindControl("panel");
                return (ASPxCheckBox)panel.FindControl("currentRadioButton");
            }
        }

        /// <summary>
        /// The raw and real boxes select the electric data kind. Page_LoadComplete hides both for
        /// any point whose system type is not electricity.
        /// </summary>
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

        private ASPxLabel electricDataKindLabel
        {
            get
            {
                ASPxPanel panel = (ASPxPanel)paramsBar.Groups[0].FindControl("panel");
                return (ASPxLabel)panel.FindControl("electricDataKindLabel");
            }
        }

        /// <summary>
        /// Page_Load attaches this button's Click handler on every request, because handlers added
        /// in code are not kept between requests.
        /// </summary>
        private ASPxButton applyButton
        {
            get 
            { 
                ASPxPanel panel = (ASPxPanel)paramsBar.Groups[0].FindControl("panel");
                return (ASPxButton)panel.FindControl("applyButton");
            }
        }

        /// <summary>
        /// Its state is stored in calculatedData and passed to the fetch as
        /// IncludeCalculatedRecords. On the first request SetDefaultParams presets it from the
        /// point's ShowCalculatedData.
        /// </summary>
        private ASPxCheckBox calculatedDataCheckBox
        {
            get
            {
                ASPxPanel panel = (ASPxPanel)paramsBar.Groups[0].FindControl("panel");
                return (ASPxCheckBox)panel.FindControl("calculatedDataCheckBox");
            }
        }

        #endregion

        #region ViewState

        /// <summary>
        /// Начальная дата графика.
        /// </summary>
        private DateTime startDate
        {
            // Unboxes the value from ViewState. The key exists only after InitializeParams has run
            // on the first request, and the cast throws if it is missing, so every read must come
            // after SetDefaultParams.
            get
            {
                return (DateTime)ViewState["StartDate"];
            }
            set
            {
                ViewState["StartDate"] = value;
            }
        }

        /// <summary>
        /// Конечная дата графика.
        /// </summary>
        private DateTime endDate
        {
            // Holds the last day of the period as entered. InitializeConsumptionData always
            // extends it to 23:59:59 of that day; ConfigAxisX does so only for current and hourly
            // data.
            get
            {
                return (DateTime)ViewState["EndDate"];
            }
            set
            {
                ViewState["EndDate"] = value;
            }
        }

        /// <summary>
        /// Тип данных потребления.
        /// </summary>
        private DeviceDataType consumptionDataType
        {
            get
            {
                // Holds the DeviceDataType returned by GetCheckedConsumptionDataType. It drives
                // the fetch mask, the X axis unit and range, and the axis label format.
                return (DeviceDataType)ViewState["ConsumptionDataType"];
            }
            set
            {
                ViewState["ConsumptionDataType"] = value;
            }
        }

        /// <summary>
        /// Вид табличных значений (фактические, сырые).
        /// </summary>
        private ElectricDataKind electricDataKind
        {
            get
            {
                // Passed to the fetch as ElectricDataKind. It is stored for every system type and
                // is Real after the first request, because the real box is checked by default.
                return (ElectricDataKind)ViewState["dataKind"];
            }
            set
            {
                ViewState["dataKind"] = value;
            }
        }

        /// <summary>
        /// Расчетные данные.
        /// </summary>
        private bool calculatedData
        {
            get
            {
                // Passed to the fetch as IncludeCalculatedRecords. Like the other ViewState values
                // it is set only by InitializeParams.
                return (bool)ViewState["calculatedData"];
            }
            set
            {
                ViewState["calculatedData"] = value;
            }
        }
        #endregion // ViewState

        #region Поля

        /// <summary>
        /// Идентификатор точки учета.
        /// </summary>
        private int objectId;

        /// <summary>
        /// Объект потребления точки учета.
        /// </summary>
        private MeasurePointConsumption consumption;

        /// <summary>
        /// Точка учета.
        /// </summary>
        private MeasurePoint measurePoint;

        /// <summary>
        /// Данные потребления.
        /// </summary>
        private MeasurePointConsumptionRecordCollection data;
        #endregion // Поля

        #region Управление формой

        /// <summary>
        /// Only on the first request, checks that the listed controls exist. The early return runs
        /// when the checker reports a missing control.
        /// </summary>
        protected void Page_Init(object sender, EventArgs e)
        {
            if (!this.IsPostBack)
            {
                if (!ExistControlChecker.CheckExistAndRedirectToErrorPage(this, new string[] 
                    { 
                        "toolTip", "exportMenu", "consumptionChart", "navBar", "paramsBar", 
                        "panel", "startDateEdit", "endDateEdit", "monthRadioButton", "dayRadioButton", 
                        "hourRadioButton", "currentRadioButton", "applyButton"
                    })) return;
            }
        }

        /// <summary>
        /// Only checks access, wires the button and reads the id. Loading the data is left to
        /// Page_LoadComplete so that on a postback the apply handler, which runs after Load, can
        /// update the ViewState parameters first.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Проверяем, есть ли разрешение на просмотр.
            if (!SessionContext.Server.IsPermissionGranted(AccessRight.ViewPermission))
            {
                // Without the view permission the user is sent to the error page, and the rest of
                // this handler does not run.
                Redirect.ToErrorPage("Учетная запись не обладает разрешением \"Просмотр данных\", обратитесь к администратору.");
                return;
            }

            // The handler is attached before postback events are raised, so a click posted in this
            // request reaches applyButton_Click.
            this.applyButton.Click += new EventHandler(applyButton_Click);

            // Sets objectId, which Page_LoadComplete uses to load the point.
            this.ParseInputParams();
        }

        /// <summary>
        /// The order of steps matters. The point must be loaded before SetDefaultParams, which
        /// reads its ShowCalculatedData. The ViewState parameters must be set, by defaults or by
        /// the apply handler, before InitializeConsumptionData reads them.
        /// </summary>
        protected void Page_LoadComplete(object sender, EventArgs e)
        {
            // Загружаем данные точки учета.
            this.measurePoint = SessionContext.Server.MeasurePoints.GetById(this.objectId);
            
            // если ТУ нет перенаправляем на главную
            if (this.measurePoint == null)
            {
                // An id that matches no point leads to the main page. The return keeps the rest of
                // the method from running with a null point.
                Redirect.ToMainPage();
                return;
            }

            // для квартирных ТУ открывать страницу запрещается
            if (this.measurePoint.Type == MeasurePointType.WaterPrivateFlat)
            {
                // Flat water points are logged as an error under CLASS_NAME and sent to the main
                // page.
                AppLogger.LogError("График потребления не доступна для квартирной точки учета.", CLASS_NAME);
                Redirect.ToMainPage();
                return;
            }

            // Only the first request fills the inputs from the cookie or from defaults. On
            // postbacks ViewState already holds the parameters.
            if (!this.IsPostBack)
            {
                // Первый запуск.
                this.SetDefaultParams();
            }

            // For gas and water points the raw and real choices are hidden. The electric data kind
            // is still sent with the fetch.
            if (measurePoint.SystemType != SystemType.Electricity)
            {
                this.realRadioButton.Visible = false;
                this.rawRadioButton.Visible = false;
            }

            // Fetches for the period and type now in ViewState. On a postback from Apply these
            // already hold the new input, because the click handler ran earlier in this request.
            this.InitializeConsumptionData(measurePoint);

            // Takes the records of the chosen data type from the consumption object.
            this.data = this.consumption.Get(this.consumptionDataType);

            // Title, panes, axes and series are built only once. On postbacks the series already
            // in the chart are rebound below, and the apply handler calls ConfigAxisX itself when
            // the parameters change.
            if (!IsPostBack)
            {
                this.SetTitle(measurePoint);
                this.InitializeConsumptionChart(measurePoint);
                this.ConfigAxisX();
            }

            // With no records the bad-value step and the binding step are both skipped.
            if (this.data.Count > 0)
            {
                // Unless the point is set to show bad values, flagged fields are emptied in place
                // before the copy, so the series receive the emptied values.
                if (!measurePoint.ShowBadValues)
                    this.DeleteBadValues(data);

                // The element type of the array follows the system type, as the casts in
                // DeleteBadValues do: electricity, gas, and everything else treated as water.
                MeasurePointConsumptionRecord[] consumptionRecords;

                if (measurePoint.SystemType == SystemType.Electricity)
                    consumptionRecords = new MeasurePointConsumptionRecordElectricity[data.Count];
                else if (measurePoint.SystemType == SystemType.Gas)
                    consumptionRecords = new MeasurePointConsumptionRecordGas[data.Count];
                else
                    consumptionRecords = new MeasurePointConsumptionRecordWater[data.Count];

                // The array length equals data.Count, and the copy starts at index 0, so every
                // record is copied.
                data.CopyTo(consumptionRecords, 0);

                // All series share one array. Each series reads its own value member, the
                // parameter name, against the "DateTime" argument.
                foreach (Series series in this.consumptionChart.Series)
                    series.DataSource = consumptionRecords;
            }

            // Focus goes to the start date only when neither the message window nor the report
            // window is set to show on load.
            if (!MessageWindow.IsShowOnPageLoad && !ReportWindow.IsShowOnPageLoad )
                this.startDateEdit.Focus();
        }

        /// <summary>
        /// Удаляет плохие значения.
        /// </summary>
        /// <param name="data">Данные потребления.</param>
        private void DeleteBadValues(MeasurePointConsumptionRecordCollection data)
        {
            // For each record with a nonzero BadValuesInt, the mask is cast to the flag enum of
            // the point's system type, and a field is set to null when the mask equals All or has
            // that field's flag. For example, a gas record whose mask holds only the Pressure and
            // Volume flags loses P and V but keeps T, V_std and WorkTime.
            foreach (MeasurePointConsumptionRecord record in data)
            {
                // A zero mask means no value is flagged, so the record is left untouched.
                if (record.BadValuesInt != 0)
                {
                    // The casts below assume each record's class matches the point's system type,
                    // the same assumption as the typed array built in Page_LoadComplete.
                    if (measurePoint.SystemType == SystemType.Electricity)
                    {
                        // electrical
                        ElectricRecordValues value = (ElectricRecordValues)record.BadValuesInt;

                        // The same test repeats for tariffs 1 to 4 of negative and positive active
                        // energy, then negative and positive reactive energy. Either the All value
                        // or the field's own flag clears the field.
                        if (value == ElectricRecordValues.All || value.HasFlag(ElectricRecordValues.Tariff1_A_Negative))
                            ((MeasurePointConsumptionRecordElectricity)record).An1 = null;

                        if (value == ElectricRecordValues.All || value.HasFlag(ElectricRecordValues.Tariff2_A_Negative))
                            ((MeasurePointConsumptionRecordElectricity)record).An2 = null;

                        if (value == ElectricRecordValues.All || value.HasFlag(ElectricRecordValues.Tariff3_A_Negative))
                            ((MeasurePointConsumptionRecordElectricity)record).An3 = null;

                        if (value == ElectricRecordValues.All || value.HasFlag(ElectricRecordValues.Tariff4_A_Negative))
                            ((MeasurePointConsumptionRecordElectricity)record).An4 = null;

                        if (value == ElectricRecordValues.All || value.HasFlag(ElectricRecordValues.Tariff1_A_Positive))
                            ((MeasurePointConsumptionRecordElectricity)record).Ap1 = null;

                        if (value == ElectricRecordValues.All || value.HasFlag(ElectricRecordValues.Tariff2_A_Positive))
                            ((MeasurePointConsumptionRecordElectricity)record).Ap2 = null;

                        if (value == ElectricRecordValues.All || value.HasFlag(ElectricRecordValues.Tariff3_A_Positive))
                            ((MeasurePointConsumptionRecordElectricity)record).Ap3 = null;

                        if (value == ElectricRecordValues.All || value.HasFlag(ElectricRecordValues.Tariff4_A_Positive))
                            ((MeasurePointConsumptionRecordElectricity)record).Ap4 = null;

                        if (value == ElectricRecordValues.All || value.HasFlag(ElectricRecordValues.Tariff1_R_Negative))
                            ((MeasurePointConsumptionRecordElectricity)record).Rn1 = null;

                        if (value == ElectricRecordValues.All || value.HasFlag(ElectricRecordValues.Tariff2_R_Negative))
                            ((MeasurePointConsumptionRecordElectricity)record).Rn2 = null;

                        if (value == ElectricRecordValues.All || value.HasFlag(ElectricRecordValues.Tariff3_R_Negative))
                            ((MeasurePointConsumptionRecordElectricity)record).Rn3 = null;

                        if (value == ElectricRecordValues.All || value.HasFlag(ElectricRecordValues.Tariff4_R_Negative))
                            ((MeasurePointConsumptionRecordElectricity)record).Rn4 = null;

                        if (value == ElectricRecordValues.All || value.HasFlag(ElectricRecordValues.Tariff1_R_Positive))
                            ((MeasurePointConsumptionRecordElectricity)record).Rp1 = null;

                        if (value == ElectricRecordValues.All || value.HasFlag(ElectricRecordValues.Tariff2_R_Positive))
                            ((MeasurePointConsumptionRecordElectricity)record).Rp2 = null;

                        if (value == ElectricRecordValues.All || value.HasFlag(ElectricRecordValues.Tariff3_R_Positive))
                            ((MeasurePointConsumptionRecordElectricity)record).Rp3 = null;

                        if (value == ElectricRecordValues.All || value.HasFlag(ElectricRecordValues.Tariff4_R_Positive))
                            ((MeasurePointConsumptionRecordElectricity)record).Rp4 = null;
                    }
                    else if (measurePoint.SystemType == SystemType.Gas)
                    {
                        // gas
                        GasRecordValues value = (GasRecordValues)record.BadValuesInt;

                        // For gas, five fields can be cleared: pressure, temperature, volume,
                        // standard volume and work time.
                        if (value == GasRecordValues.All || value.HasFlag(GasRecordValues.Pressure))
                            ((MeasurePointConsumptionRecordGas)record).P = null;

                        if (value == GasRecordValues.All || value.HasFlag(GasRecordValues.Temperature))
                            ((MeasurePointConsumptionRecordGas)record).T = null;

                        if (value == GasRecordValues.All || value.HasFlag(GasRecordValues.Volume))
                            ((MeasurePointConsumptionRecordGas)record).V = null;

                        if (value == GasRecordValues.All || value.HasFlag(GasRecordValues.VolumeStd))
                            ((MeasurePointConsumptionRecordGas)record).V_std = null;

                        if (value == GasRecordValues.All || value.HasFlag(GasRecordValues.WorkTime))
                            ((MeasurePointConsumptionRecordGas)record).WorkTime = null;
                    }
                    else
                    {
                        // water
                        WaterRecordValues value = (WaterRecordValues)record.BadValuesInt;

                        // Every system type other than electricity and gas takes this branch. It
                        // covers inlet and outlet mass, pressure, heat and volume, the heat
                        // difference, the inlet, outlet, cold-water and outdoor temperatures, and
                        // work time.
                        if (value == WaterRecordValues.All || value.HasFlag(WaterRecordValues.Mass_In))
                            ((MeasurePointConsumptionRecordWater)record).M_in = null;

                        if (value == WaterRecordValues.All || value.HasFlag(WaterRecordValues.Mass_Out))
                            ((MeasurePointConsumptionRecordWater)record).M_out = null;

                        if (value == WaterRecordValues.All || value.HasFlag(WaterRecordValues.Pressure_In))
                            ((MeasurePointConsumptionRecordWater)record).P_in = null;

                        if (value == WaterRecordValues.All || value.HasFlag(WaterRecordValues.Pressure_Out))
                            ((MeasurePointConsumptionRecordWater)record).P_out = null;

                        if (value == WaterRecordValues.All || value.HasFlag(WaterRecordValues.Heat_Delta))
                            ((MeasurePointConsumptionRecordWater)record).Q_delta = null;

                        if (value == WaterRecordValues.All || value.HasFlag(WaterRecordValues.Heat_In))
                            ((MeasurePointConsumptionRecordWater)record).Q_in = null;

                        if (value == WaterRecordValues.All || value.HasFlag(WaterRecordValues.Heat_Out))
                            ((MeasurePointConsumptionRecordWater)record).Q_out = null;

                        if (value == WaterRecordValues.All || value.HasFlag(WaterRecordValues.TemperatureCold))
                            ((MeasurePointConsumptionRecordWater)record).T_cw = null;

                        if (value == WaterRecordValues.All || value.HasFlag(WaterRecordValues.Temperature_In))
                            ((MeasurePointConsumptionRecordWater)record).T_in = null;

                        if (value == WaterRecordValues.All || value.HasFlag(WaterRecordValues.Temperature_Out))
                            ((MeasurePointConsumptionRecordWater)record).T_out = null;

                        if (value == WaterRecordValues.All || value.HasFlag(WaterRecordValues.TemperatureOutdoor))
                            ((MeasurePointConsumptionRecordWater)record).T_outdoor = null;

                        if (value == WaterRecordValues.All || value.HasFlag(WaterRecordValues.Volume_In))
                            ((MeasurePointConsumptionRecordWater)record).V_in = null;

                        if (value == WaterRecordValues.All || value.HasFlag(WaterRecordValues.Volume_Out))
                            ((MeasurePointConsumptionRecordWater)record).V_out = null;

                        if (value == WaterRecordValues.All || value.HasFlag(WaterRecordValues.WorkTime))
                            ((MeasurePointConsumptionRecordWater)record).WorkTime = null;
                    }
                }
            }
        }

        /// <summary>
        /// Runs after the control events, so the navigation items reflect the permissions at the
        /// end of this request. The script include is registered on each request.
        /// </summary>
        protected void Page_PreRender(object sender, EventArgs e)
        {
            Client.MainMaster.RegisterIncludeScript("/Include/MeasurePointConsumptionGraph.js");

            this.SetEnabledNavBarItems();
        }
        #endregion // Управление формой

        #region Обработка событий от управляемых элементов формы

        /// <summary>
        /// On a postback this runs after Page_Load and before Page_LoadComplete. Invalid input
        /// shows a message and returns, leaving ViewState, and therefore the fetched data and axes,
        /// as they were.
        /// </summary>
        private void applyButton_Click(object sender, EventArgs e)
        {
            if (!this.ValidateInputData())
                return;

            // The saved period is what SetDefaultParams reads the next time the page is opened
            // without a postback.
            Cookies.SetDataPeriod(this.startDateEdit.Date, this.endDateEdit.Date);

            // Overwrites all five ViewState values. Page_LoadComplete then uses them for the fetch
            // in this same request.
            this.InitializeParams();
            // Sets the X axis unit and range of the existing series for the new type and period,
            // because Page_LoadComplete does not call ConfigAxisX on postbacks.
            this.ConfigAxisX();
        }
        #endregion // Обработка событий от управляемых элементов формы

        #region Методы

        /// <summary>
        /// Инициализация объекта потребления.
        /// </summary>
        /// <param name="measurePoint">Точка учета.</param>
        private void InitializeConsumptionData(MeasurePoint measurePoint)
        {
            // The period starts at midnight of the start day, with any time of day dropped.
            DateTime startDt = this.startDate.Date;
            // The end moves to 23:59:59 of the end day, so the whole last day is included. An end
            // day entered at midnight therefore fetches records up to one second before the next
            // day.
            DateTime endDt = new DateTime(this.endDate.Date.Year, this.endDate.Date.Month, this.endDate.Date.Day, 23, 59, 59);

            // Absent records are always requested. The type mask, electric data kind and
            // calculated-records flag come from ViewState.
            this.consumption = measurePoint.Data.GetConsumption(startDt, endDt, new MeasurePointGetConsumptionOptions() 
                {
                    DataTypesMask = this.consumptionDataType,
                    IncludeAbsentRecords = true,
                    ElectricDataKind = this.electricDataKind,
                    IncludeCalculatedRecords = this.calculatedData
                });
        }

        /// <summary>
        /// Устанавливает заголовок графика потребления.
        /// </summary>
        /// <param name="measurePoint">Точка учета.</param>
        private void SetTitle(MeasurePoint measurePoint)
        {
            // Called only on the first request. The title is appended to the chart's Titles
            // collection, so calling this again would add a second title.
            ChartTitle chartTitle = new ChartTitle();
            chartTitle.Text = measurePoint.FullTitle;
            chartTitle.Font = new System.Drawing.Font("Arial", 15);
            // Long full titles wrap instead of widening the chart.
            chartTitle.WordWrap = true;
                
            consumptionChart.Titles.Add(chartTitle);
        }

        /// <summary>
        /// Устанавливает доступные действия для элементов панели навигации.
        /// </summary>
        private void SetEnabledNavBarItems()
        {
            // Only the first group is scanned. TableItem and LastConsumptionItem need the view
            // permission, ReportItem needs report generation, and items with any other name keep
            // their state.
            foreach (NavBarItem barItem in this.navBar.Groups[0].Items)
            {
                switch (barItem.Name)
                {
                    case "TableItem":
                        barItem.Enabled = SessionContext.Server.IsPermissionGranted(AccessRight.ViewPermission);
                        break;
                    case "LastConsumptionItem":
                        barItem.Enabled = SessionContext.Server.IsPermissionGranted(AccessRight.ViewPermission);
                        break;
                    case "ReportItem":
                        barItem.Enabled = SessionContext.Server.IsPermissionGranted(AccessRight.ReportGeneration);
                        break;
                }
            }
        }

        /// <summary>
        /// Устанавливает параметры по умолчанию.
        /// </summary>
        private void SetDefaultParams()
        {
            // The cookie period is used only when it exists, its start is strictly before its end,
            // and both years lie within 1900 to 2100. Otherwise the period falls back to the
            // default.
            Cookies.DataPeriod dates = Cookies.GetDataPeriod();
            if (dates == null 
                || dates.StartDate >= dates.EndDate
                || dates.StartDate.Year < 1900
                || dates.StartDate.Year > 2100
                || dates.EndDate.Year < 1900
                || dates.EndDate.Year > 2100)
            {
                // The default covers the last three days, from DateTime.Today minus 3 days to
                // DateTime.Today, both at midnight.
                this.startDateEdit.Date = DateTime.Today.AddDays(-3);
                this.endDateEdit.Date = DateTime.Today;
            }
            else
            {
                this.startDateEdit.Date = dates.StartDate;
                this.endDateEdit.Date = dates.EndDate;
            }

            // Defaults to daily data and real electric values. Only the day box is checked, so
            // GetCheckedConsumptionDataType returns ConsumptionInDays.
            this.currentRadioButton.Checked = false;
            this.hourRadioButton.Checked = false;
            this.dayRadioButton.Checked = true;
            this.monthRadioButton.Checked = false;
            this.realRadioButton.Checked = true;
            this.rawRadioButton.Checked = false;
            // Reads measurePoint, so this method may only run after Page_LoadComplete has loaded
            // the point.
            this.calculatedDataCheckBox.Checked = measurePoint.ShowCalculatedData;

            // Copies these defaults into ViewState for the fetch that follows in
            // Page_LoadComplete.
            this.InitializeParams();
        }

        /// <summary>
        /// Инициализирует параметры навигации на основе ввода пользователя.
        /// </summary>
        private void InitializeParams()
        {
            // Reads straight from the controls. On the Apply path ValidateInputData runs first; on
            // the first request the values come from SetDefaultParams.
            this.startDate = this.startDateEdit.Date;
            this.endDate = this.endDateEdit.Date;
            // Throws when no data type box is checked.
            this.consumptionDataType = this.GetCheckedConsumptionDataType();
            this.electricDataKind = this.GetCheckedDataKind();
            this.calculatedData = this.calculatedDataCheckBox.Checked;
        }

        /// <summary>
        /// Разобрать входные параметры
        /// </summary>
        private void ParseInputParams()
        {
            // A missing ObjectId becomes an empty string, which TryParse rejects, so the user goes
            // to the main page. The value is URL-decoded before parsing.
            if (!int.TryParse(Server.UrlDecode(Request.QueryString["ObjectId"] ?? ""), out this.objectId))
            {
                Redirect.ToMainPage();
                return;
            }
        }

        /// <summary>
        /// Проверяет корректность входных данных.
        /// </summary>
        /// <returns>true - входные данные корректны, false - входные данные некорректны.</returns>
        private bool ValidateInputData()
        {
            // The end date must be strictly later than the start date, so equal dates are rejected
            // as well.
            if (this.endDateEdit.Date <= this.startDateEdit.Date)
            {
                MessageWindow.ShowErrorMessage("Период задан неверно. Проверьте правильность задания периода.\nДата окончания периода должна быть больше даты начала");
                return false;
            }

            // Reads the choice from the controls rather than from ViewState, which still holds the
            // previous choice at this point.
            DeviceDataType deviceDataType = this.GetCheckedConsumptionDataType();

            switch (deviceDataType)
            {
                // Months are compared by their first day. For example, a start on the 5th and an
                // end on the 28th of the same month both become the 1st of that month and compare
                // equal, so the input is rejected. An end in any later month passes.
                case DeviceDataType.ConsumptionInMonths:
                    // для данных за месяц конечный месяц должен быть больше начального
                    if(new DateTime(this.endDateEdit.Date.Year, this.endDateEdit.Date.Month, 1) 
                        <= new DateTime(this.startDateEdit.Date.Year, this.startDateEdit.Date.Month, 1))
                    {
                        MessageWindow.ShowErrorMessage("Период задан неверно. Проверьте правильность задания периода.\nКонечный месяц должен быть больше начального месяца.");
                        return false;
                    }
                    break;
            }

            // The other data types need only the strict date order checked above.
            return true;
        }

        /// <summary>
        /// Возвращает выбранный тип данных потребления.
        /// </summary>
        /// <returns>Выбранный тип данных потребления.</returns>
        /// <throws cref="System.Exception">Тип данных не выбран.</throws>
        private DeviceDataType GetCheckedConsumptionDataType()
        {
            // The boxes are tested in a fixed order. If several are checked, the first in the
            // order current, hour, day, month wins.
            if (this.currentRadioButton.Checked)
                return DeviceDataType.ConsumptionCurrent;
            
            if (this.hourRadioButton.Checked)
                return DeviceDataType.ConsumptionInHours;
            
            if (this.dayRadioButton.Checked)
                return DeviceDataType.ConsumptionInDays;
            
            if (this.monthRadioButton.Checked)
                return DeviceDataType.ConsumptionInMonths;

            // With no box checked the exception reaches the caller unhandled.
            throw new Exception("Тип данных потребления не выбран.");
        }

        /// <summary>
        /// Возвращает вид табличных значений.
        /// </summary>
        /// <returns>Вид табличных значений.</returns>
        private ElectricDataKind GetCheckedDataKind()
        {
            // Any state other than real checked, including both boxes unchecked, yields Raw.
            if (this.realRadioButton.Checked)
                return ElectricDataKind.Real;

            return ElectricDataKind.Raw;
        }

        /// <summary>
        /// Инициализирует элемент управления графиков потребления.
        /// </summary>
        /// <param name="measurePoint">Точка учета.</param>
        private void InitializeConsumptionChart(MeasurePoint measurePoint)
        {
            // For each data parameter name of the point, this adds a pane, an X axis and a Y axis
            // when they are still missing, and always one series.
            foreach (string parameter in measurePoint.DataParameters)
            {
                // These names are skipped. WorkTime maps to TimeWork, which AddPanel rejects.
                // IncidentDesc and the device event names are not handled by GetMeasuredParameter.
                // The summed Ap, An, Rp and Rn are also left off the chart.
                if (parameter == "WorkTime" || parameter == "IncidentDesc"
                    || parameter == "Ap" || parameter == "An"
                    || parameter == "Rp" || parameter == "Rn"
                    || parameter == "DeviceEvents" || parameter == "DeviceEventsDesc")
                    continue;

                // Any other name that GetMeasuredParameter does not know throws
                // ArgumentOutOfRangeException and stops chart building.
                MeasuredParameter measuredParameter = this.GetMeasuredParameter(parameter);

                // The order matters: CreateView, called from AddSeries, looks up the pane and axes
                // by name, so they must be created first.
                this.AddPanel(measuredParameter);
                this.AddAxisX(measuredParameter);
                this.AddAxisY(measuredParameter);
                this.AddSeries(parameter, measuredParameter, measurePoint);
            }

            // определяем высоту графика

            // 1 область - 500 пикселей
            // несколько областей - по 300 пикселей на каждую

            int panesCount = ((XYDiagram)this.consumptionChart.Diagram).Panes.Count;

            // With one pane or none the chart is 500 pixels high; with more it gets 300 per pane.
            // For example, 2 panes give 600 and 3 give 900.
            this.consumptionChart.Height = panesCount > 1 ? panesCount * 300 : 500;
        }

        /// <summary>
        /// Добавляет ось X.
        /// </summary>
        /// <param name="measuredParameter">Измеряемый параметр.</param>
        private void AddAxisX(MeasuredParameter measuredParameter)
        {
            // One secondary X axis per quantity group is shared by all parameters in that group.
            // Heat and HeatMgVus share HeatAxisX, and the three temperature and three pressure
            // kinds share one axis each. When the named axis already exists, nothing is added.
            SecondaryAxisX secondaryAxisX = null;

            switch (measuredParameter)
            {
                case MeasuredParameter.Mass:
                    if (((XYDiagram)consumptionChart.Diagram).SecondaryAxesX.GetAxisByName("MassAxisX") == null)
                        secondaryAxisX = new SecondaryAxisX("MassAxisX");
                    break;
                case MeasuredParameter.Heat:
                case MeasuredParameter.HeatMgVus:
                    if (((XYDiagram)consumptionChart.Diagram).SecondaryAxesX.GetAxisByName("HeatAxisX") == null)
                        secondaryAxisX = new SecondaryAxisX("HeatAxisX");
                    break;
                case MeasuredParameter.Temperature:
                case MeasuredParameter.TemperatureCw:
                case MeasuredParameter.TemperatureOutdoor:
                    if (((XYDiagram)consumptionChart.Diagram).SecondaryAxesX.GetAxisByName("TempAxisX") == null)
                        secondaryAxisX = new SecondaryAxisX("TempAxisX");
                    break;
                case MeasuredParameter.Pressure:
                case MeasuredParameter.PressureCw:
                case MeasuredParameter.PressureMgVus:
                    if (((XYDiagram)consumptionChart.Diagram).SecondaryAxesX.GetAxisByName("PressAxisX") == null)
                        secondaryAxisX = new SecondaryAxisX("PressAxisX");
                    break;
                case MeasuredParameter.Volume:
                    if (((XYDiagram)consumptionChart.Diagram).SecondaryAxesX.GetAxisByName("VolumeAxisX") == null)
                        secondaryAxisX = new SecondaryAxisX("VolumeAxisX");
                    break;
                case MeasuredParameter.ElectricActive:
                    if (((XYDiagram)consumptionChart.Diagram).SecondaryAxesX.GetAxisByName("ElectricActiveAxisX") == null)
                        secondaryAxisX = new SecondaryAxisX("ElectricActiveAxisX");
                    break;
                case MeasuredParameter.ElectricReactive:
                    if (((XYDiagram)consumptionChart.Diagram).SecondaryAxesX.GetAxisByName("ElectricReactiveAxisX") == null)
                    secondaryAxisX = new SecondaryAxisX("ElectricReactiveAxisX");
                    break;
                default:
                    // Any other value, such as TimeWork, throws.
                    throw new Exception("Неподдерживаемый измеряемый параметр MeasuredParameter: " + measuredParameter);
            }

            if (secondaryAxisX != null)
            {
                // A new axis gets near alignment, grid lines, crossing tickmarks of length 10 and
                // no minor tickmarks. Its date unit and range are set later by ConfigAxisX.
                secondaryAxisX.Alignment = AxisAlignment.Near;
                secondaryAxisX.GridLines.Visible = true;

                secondaryAxisX.Tickmarks.CrossAxis = true;
                secondaryAxisX.Tickmarks.Length = 10;
                secondaryAxisX.Tickmarks.MinorVisible = false;

                ((XYDiagram)this.consumptionChart.Diagram).SecondaryAxesX.Add(secondaryAxisX);
            }

        }

        /// <summary>
        /// Добавляет ось Y.
        /// </summary>
        /// <param name="measuredParameter">Измеряемый параметр.</param>
        private void AddAxisY(MeasuredParameter measuredParameter)
        {
            // Uses the same grouping as AddAxisX, with names ending in AxisY. The title with its
            // unit is built only when the axis is new, so an existing axis keeps its title.
            SecondaryAxisY secondaryAxisY = null;
            string title = "";

            switch (measuredParameter)
            {
                case MeasuredParameter.Mass:
                    if (((XYDiagram)consumptionChart.Diagram).SecondaryAxesY.GetAxisByName("MassAxisY") == null)
                    {
                        secondaryAxisY = new SecondaryAxisY("MassAxisY");
                        title = "Масса, т";
                    }
                    break;
                case MeasuredParameter.Heat:
                case MeasuredParameter.HeatMgVus:
                    if (((XYDiagram)consumptionChart.Diagram).SecondaryAxesY.GetAxisByName("HeatAxisY") == null)
                    {
                        secondaryAxisY = new SecondaryAxisY("HeatAxisY");
                        title = string.Format("Тепло, ГКал");
                    }
                    break;
                case MeasuredParameter.Temperature:
                case MeasuredParameter.TemperatureCw:
                case MeasuredParameter.TemperatureOutdoor:
                    if (((XYDiagram)consumptionChart.Diagram).SecondaryAxesY.GetAxisByName("TempAxisY") == null)
                    {
                        secondaryAxisY = new SecondaryAxisY("TempAxisY");
                        title = String.Format("Температура, °C");
                    }
                    break;
                case MeasuredParameter.Pressure:
                case MeasuredParameter.PressureCw:
                case MeasuredParameter.PressureMgVus:
                    if (((XYDiagram)consumptionChart.Diagram).SecondaryAxesY.GetAxisByName("PressAxisY") == null)
                    {
                        secondaryAxisY = new SecondaryAxisY("PressAxisY");
                        title = "Давление, ат";
                    }
                    break;
                case MeasuredParameter.Volume:
                    if (((XYDiagram)consumptionChart.Diagram).SecondaryAxesY.GetAxisByName("VolumeAxisY") == null)
                    {
                        secondaryAxisY = new SecondaryAxisY("VolumeAxisY");
                        title = "Объем, м³";
                    }
                    break;
                case MeasuredParameter.ElectricActive:
                    if (((XYDiagram)consumptionChart.Diagram).SecondaryAxesY.GetAxisByName("ElectricActiveAxisY") == null)
                    {
                        secondaryAxisY = new SecondaryAxisY("ElectricActiveAxisY");
                        title = "Активная электроэнергия, кВт*ч";
                    }
                    break;
                case MeasuredParameter.ElectricReactive:
                    if (((XYDiagram)consumptionChart.Diagram).SecondaryAxesY.GetAxisByName("ElectricReactiveAxisY") == null)
                    {
                        secondaryAxisY = new SecondaryAxisY("ElectricReactiveAxisY");
                        title = "Реактивная электроэнергия, кВар*ч";
                    }
                    break;
                default:
                    throw new Exception("Неподдерживаемый измеряемый параметр MeasuredParameter: " + measuredParameter);
            }

            // A new axis gets a visible title naming the quantity and unit.
            if (secondaryAxisY != null)
            {
                secondaryAxisY.Title.Visible = true;
                secondaryAxisY.Title.Text = title;

                secondaryAxisY.Alignment = AxisAlignment.Near;
                secondaryAxisY.GridLines.Visible = true;

                ((XYDiagram)this.consumptionChart.Diagram).SecondaryAxesY.Add(secondaryAxisY);
            }
        }

        /// <summary>
        /// Добавляет область графика.
        /// </summary>
        /// <param name="measuredParameter">Измеряемый параметр.</param>
        private void AddPanel(MeasuredParameter measuredParameter)
        {
            // Creates one pane per quantity group, named Mass, Heat, Temp, Press, Volume,
            // ElectricActive or ElectricReactive. These names must match the lookups in
            // CreateView, and the number of panes sets the chart height.
            XYDiagramPane xyDiagramPane = null;

            switch (measuredParameter)
            {
                case MeasuredParameter.Mass:
                    if (((XYDiagram)consumptionChart.Diagram).Panes.GetPaneByName("Mass") == null)
                        xyDiagramPane = new XYDiagramPane("Mass");
                    break;
                case MeasuredParameter.Heat:
                case MeasuredParameter.HeatMgVus:
                    if (((XYDiagram)consumptionChart.Diagram).Panes.GetPaneByName("Heat") == null)
                        xyDiagramPane = new XYDiagramPane("Heat");
                    break;
                case MeasuredParameter.Temperature:
                case MeasuredParameter.TemperatureCw:
                case MeasuredParameter.TemperatureOutdoor:
                    if (((XYDiagram)consumptionChart.Diagram).Panes.GetPaneByName("Temp") == null)
                        xyDiagramPane = new XYDiagramPane("Temp");
                    break;
                case MeasuredParameter.Pressure:
                case MeasuredParameter.PressureCw:
                case MeasuredParameter.PressureMgVus:
                    if (((XYDiagram)consumptionChart.Diagram).Panes.GetPaneByName("Press") == null)
                        xyDiagramPane = new XYDiagramPane("Press");
                    break;
                case MeasuredParameter.Volume:
                    if (((XYDiagram)consumptionChart.Diagram).Panes.GetPaneByName("Volume") == null)
                        xyDiagramPane = new XYDiagramPane("Volume");
                    break;
                case MeasuredParameter.ElectricActive:
                    if (((XYDiagram)consumptionChart.Diagram).Panes.GetPaneByName("ElectricActive") == null)
                        xyDiagramPane = new XYDiagramPane("ElectricActive");
                    break;
                case MeasuredParameter.ElectricReactive:
                    if (((XYDiagram)consumptionChart.Diagram).Panes.GetPaneByName("ElectricReactive") == null)
                        xyDiagramPane = new XYDiagramPane("ElectricReactive");
                    break;
                default:
                    throw new Exception("Неподдерживаемый измеряемый параметр MeasuredParameter: " + measuredParameter);
            }

            if (xyDiagramPane != null)
                ((XYDiagram)this.consumptionChart.Diagram).Panes.Add(xyDiagramPane);
        }

        /// <summary>
        /// Добавляет серию.
        /// </summary>
        /// <param name="parameter">Параметр.</param>
        /// <param name="measuredParameter">Измеряемый параметр.</param>
        /// <param name="measurePoint">Точка учета.</param>
        private void AddSeries(string parameter, MeasuredParameter measuredParameter, MeasurePoint measurePoint)
        {
            // The series name is the display name from GetDisplayNameParameter. Its argument comes
            // from each record's DateTime member and its value from the member named exactly like
            // the parameter, so parameter names must match the record properties.
            Series series = new Series(GetDisplayNameParameter(parameter), ViewType.Line);
            series.ArgumentDataMember = "DateTime";
            series.ValueDataMembers.AddRange(new string[] { parameter });
            series.ValueScaleType = ScaleType.Numerical;
            series.ArgumentScaleType = ScaleType.DateTime;
            // Point labels are hidden, so only the line is drawn.
            series.Label.Visible = false;
            // The view ties the series to the pane and axes of its quantity group.
            series.View = CreateView(measuredParameter);
            
            this.consumptionChart.Series.Add(series);
        }

        /// <summary>
        /// Создает объект графика.
        /// </summary>
        /// <param name="measuredParameter">Измеряемый параметр.</param>
        private LineSeriesView CreateView(MeasuredParameter measuredParameter)
        {
            // Lines are drawn 2 pixels thick with markers turned off.
            LineSeriesView view = new DevExpress.XtraCharts.LineSeriesView();

            view.LineStyle.Thickness = 2;
            view.LineMarkerOptions.Visible = false;

            XYDiagram diagram = (XYDiagram)consumptionChart.Diagram;

            // The lookups return null when no element has that name, so this must run after
            // AddPanel, AddAxisX and AddAxisY for the same group.
            switch (measuredParameter)
            {
                case MeasuredParameter.Mass:
                    view.Pane = diagram.Panes.GetPaneByName("Mass");
                    view.AxisX = diagram.SecondaryAxesX.GetAxisByName("MassAxisX");
                    view.AxisY = diagram.SecondaryAxesY.GetAxisByName("MassAxisY");
                    break;
                case MeasuredParameter.Heat:
                case MeasuredParameter.HeatMgVus:
                    view.Pane = diagram.Panes.GetPaneByName("Heat");
                    view.AxisX = diagram.SecondaryAxesX.GetAxisByName("HeatAxisX");
                    view.AxisY = diagram.SecondaryAxesY.GetAxisByName("HeatAxisY");
                    break;
                case MeasuredParameter.Temperature:
                case MeasuredParameter.TemperatureCw:
                case MeasuredParameter.TemperatureOutdoor:
                    view.Pane = diagram.Panes.GetPaneByName("Temp");
                    view.AxisX = diagram.SecondaryAxesX.GetAxisByName("TempAxisX");
                    view.AxisY = diagram.SecondaryAxesY.GetAxisByName("TempAxisY");
                    break;
                case MeasuredParameter.Pressure:
                case MeasuredParameter.PressureCw:
                case MeasuredParameter.PressureMgVus:
                    view.Pane = diagram.Panes.GetPaneByName("Press");
                    view.AxisX = diagram.SecondaryAxesX.GetAxisByName("PressAxisX");
                    view.AxisY = diagram.SecondaryAxesY.GetAxisByName("PressAxisY");
                    break;
                case MeasuredParameter.Volume:
                    view.Pane = diagram.Panes.GetPaneByName("Volume");
                    view.AxisX = diagram.SecondaryAxesX.GetAxisByName("VolumeAxisX");
                    view.AxisY = diagram.SecondaryAxesY.GetAxisByName("VolumeAxisY");
                    break;
                case MeasuredParameter.ElectricActive:
                    view.Pane = diagram.Panes.GetPaneByName("ElectricActive");
                    view.AxisX = diagram.SecondaryAxesX.GetAxisByName("ElectricActiveAxisX");
                    view.AxisY = diagram.SecondaryAxesY.GetAxisByName("ElectricActiveAxisY");
                    break;
                case MeasuredParameter.ElectricReactive:
                    view.Pane = diagram.Panes.GetPaneByName("ElectricReactive");
                    view.AxisX = diagram.SecondaryAxesX.GetAxisByName("ElectricReactiveAxisX");
                    view.AxisY = diagram.SecondaryAxesY.GetAxisByName("ElectricReactiveAxisY");
                    break;
                default:
                    throw new Exception("Неподдерживаемый измеряемый параметр MeasuredParameter: " + measuredParameter);
            }

            return view;
        }

        /// <summary>
        /// Конфигурирует ось X.
        /// </summary>
        private void ConfigAxisX()
        {
            // Walks every series and configures its X axis. Axes shared by several series are set
            // repeatedly to the same values. The cast expects each series view to be the
            // LineSeriesView that CreateView creates.
            foreach (Series series in this.consumptionChart.Series)
            {
                AxisXBase axisX = ((LineSeriesView)series.View).AxisX;
                // Day and month data keep endDate as stored. Current and hourly data extend it to
                // 23:59:59 of that day, so hourly data runs up to the last second of the end day
                // rather than stopping at its midnight.
                DateTime axisEndDate = this.endDate;

                switch (this.consumptionDataType)
                {
                    case DeviceDataType.ConsumptionCurrent:
                        axisX.DateTimeMeasureUnit = DateTimeMeasurementUnit.Second;
                        axisX.DateTimeGridAlignment = DateTimeMeasurementUnit.Second;
                        axisEndDate = new DateTime(this.endDate.Year, this.endDate.Month, this.endDate.Day, 23, 59, 59);
                        break;
                    case DeviceDataType.ConsumptionInHours:
                        axisX.DateTimeMeasureUnit = DateTimeMeasurementUnit.Hour;
                        axisX.DateTimeGridAlignment = DateTimeMeasurementUnit.Hour;
                        axisEndDate = new DateTime(this.endDate.Year, this.endDate.Month, this.endDate.Day, 23, 59, 59);
                        break;
                    case DeviceDataType.ConsumptionInDays:
                        axisX.DateTimeMeasureUnit = DateTimeMeasurementUnit.Day;
                        axisX.DateTimeGridAlignment = DateTimeMeasurementUnit.Day;
                        break;
                    case DeviceDataType.ConsumptionInMonths:
                        axisX.DateTimeMeasureUnit = DateTimeMeasurementUnit.Month;
                        axisX.DateTimeGridAlignment = DateTimeMeasurementUnit.Month;
                        break;
                    default:
                        throw new Exception("Неподдерживаемый тип данных потребления DeviceDataType: " + this.consumptionDataType);
                }

                // Automatic range is turned off, so the axis spans exactly the chosen period even
                // where records are absent.
                axisX.Range.Auto = false;
                axisX.Range.SetMinMaxValues(this.startDate, axisEndDate);
            }
        }
        #endregion // Методы

        #region Обработка событий от объекта WebChartControl

        /// <summary>
        /// Only labels of axes whose exact type is SecondaryAxisX are rewritten, so Y axis labels
        /// keep their default text. An X value that is not a DateTime gets empty text.
        /// </summary>
        protected void consumptionChart_CustomDrawAxisLabel(object sender, CustomDrawAxisLabelEventArgs e)
        {
            if (Client.MainMaster.IsTerminating)
                return;

            //  форматирование Label для оси Х.
            if (e.Item.Axis.GetType() == typeof(SecondaryAxisX))
            {
                if (e.Item.AxisValue is DateTime)
                    e.Item.Text = GetDisplayTextForAxisXLabel((DateTime)e.Item.AxisValue);                
                else
                    e.Item.Text = "";
            }
        }

        /// <summary>
        /// Возвращает строку для отображения в качестве Label для оси X.
        /// </summary>
        /// <param name="value">Значение.</param>
        /// <returns>Строка для отображения в качестве Label для оси X.</returns>
        /// <throws cref="System.Exception">Неподдерживаемый тип данных потребления.</throws>
        private string GetDisplayTextForAxisXLabel(DateTime value)
        {
            // Labels follow the data type in ViewState, so they change with the last applied
            // choice. For example, an hourly value at 14:00 on day 5 of month 3 reads "05.03 14ч".
            // Month names from "MMM" come from the current culture.
            switch (this.consumptionDataType)
            {
                case DeviceDataType.ConsumptionCurrent:
                    return value.ToString("HH:mm");
                case DeviceDataType.ConsumptionInHours:
                    return value.ToString("dd.MM HH") + "ч";
                case DeviceDataType.ConsumptionInDays:
                    return value.ToString("dd.MM");
                case DeviceDataType.ConsumptionInMonths:
                    return value.ToString("MMM yy");
                default:
                    throw new Exception("Неподдерживаемый тип данных потребления DeviceDataType: " + this.consumptionDataType);
            }
        }
        #endregion // Обработка событий от объекта WebChartControl

        #region Обработка событий от объектов навигации

        protected void navBar_ItemClick(object source, NavBarItemEventArgs e)
        {
            throw new Exception(string.Format("Не реализована обработка на стороне сервера пункта панели навигации: \"{0}\"", e.Item.Name));
        }
        #endregion

        /// <summary>
        /// Возвращает измеряемый параметр по параметру данных.
        /// </summary>
        /// <param name="parameter">Параметр данных.</param>
        /// <returns>Измеряемый параметр.</returns>
        /// <exception cref="System.ArgumentNullException">Параметр не определен.</exception>
        /// <exception cref="System.ArgumentException">Параметр пуст.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">Неподдерживаемый параметр.</exception>
        private MeasuredParameter GetMeasuredParameter(string parameter)
        {
            // Maps a parameter name to its quantity group. Names differing only by an in, out, cw,
            // outdoor, delta or std suffix share a group. An1 to An4, Ap1 to Ap4 and the sums An
            // and Ap map to ElectricActive, and the R names map to ElectricReactive.
            if (parameter == null)
                throw new ArgumentNullException("parameter");
            if (parameter.Length == 0)
                throw new ArgumentException("Наименование параметра не может быть пустым.", "parameter");

            switch (parameter)
            {
                case "T":
                case "T_in":
                case "T_out":
                case "T_cw":
                case "T_outdoor":
                case "T_delta":
                    return MeasuredParameter.Temperature;
                case "V":
                case "V_in":
                case "V_out":
                case "V_delta":
                case "V_std":
                    return MeasuredParameter.Volume;
                case "WorkTime":
                    // TimeWork is returned here, but the pane, axis and view methods throw for it,
                    // which is why InitializeConsumptionChart skips WorkTime.
                    return MeasuredParameter.TimeWork;
                case "P":
                case "P_in":
                case "P_cw":
                case "P_delta":
                case "P_out":
                    return MeasuredParameter.Pressure;
                case "M_in":
                case "M_out":
                case "M_delta":
                    return MeasuredParameter.Mass;
                case "Q_in":
                case "Q_out":
                case "Q_delta":
                    return MeasuredParameter.Heat;
                case "An1": 
                case "An2": 
                case "An3": 
                case "An4": 
                case "Ap1":
                case "Ap2": 
                case "Ap3": 
                case "Ap4":
                case "Ap":
                case "An":
                    return MeasuredParameter.ElectricActive;
                case "Rn1":
                case "Rn2":
                case "Rn3":
                case "Rn4":
                case "Rp1":
                case "Rp2":
                case "Rp3":
                case "Rp4":
                case "Rp":
                case "Rn":
                    return MeasuredParameter.ElectricReactive;
                default:
                    // Any other name throws. This includes IncidentDesc and the device event
                    // names.
                    throw new ArgumentOutOfRangeException("parameter", parameter, "Неподдерживаемый параметр.");
            }
        }

        /// <summary>
        /// Возвращает отображаемое имя параметра.
        /// </summary>
        /// <param name="parameter">Параметр.</param>
        /// <returns>Отображаемое имя параметра.</returns>
        /// <exception cref="System.ArgumentNullException">Параметр не определен.</exception>
        /// <exception cref="System.ArgumentException">Параметр пуст.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">Неподдерживаемый параметр.</exception>
        private string GetDisplayNameParameter(string parameter)
        {
            // Builds the series name shown on the chart. The in and out suffixes become 1 and 2,
            // delta becomes a Δ prefix, tariffs are shown in parentheses and sums get ∑. For
            // example, "Q_delta" becomes "ΔQ" and "Rp3" becomes "R+ (Т3)".
            if (parameter == null)
                throw new ArgumentNullException("parameter");
            if (parameter.Length == 0)
                throw new ArgumentException("Наименование параметра не может быть пустым.", "parameter");

            switch (parameter)
            {
                // температура
                case "T": return "T";
                case "T_in": return "T1";
                case "T_out": return "T2";
                case "T_cw": return "Tхв";
                case "T_outdoor": return "Tнв";
                case "T_delta": return "ΔT";
                // объем
                case "V": return "V";
                case "V_in": return "V1";
                case "V_out": return "V2";
                case "V_delta": return "ΔV";
                case "V_std": return "Vнорм";
                // часы работы
                case "WorkTime": return "Работа";
                // давление
                case "P": return "P";
                case "P_in": return "P1";
                case "P_out": return "P2";
                case "P_cw": return "Pхв";
                case "P_delta": return "ΔP";
                // масса
                case "M_in": return "M1";
                case "M_out": return "M2";
                case "M_delta": return "ΔM";
                // тепло
                case "Q_in": return "Q1";
                case "Q_out": return "Q2";
                case "Q_delta": return "ΔQ";
                // активная отрицательная
                case "An1": return "A- (Т1)";
                case "An2": return "A- (Т2)";
                case "An3": return "A- (Т3)";
                case "An4": return "A- (Т4)";
                // активная положительная
                case "Ap1": return "A+ (Т1)";
                case "Ap2": return "A+ (Т2)";
                case "Ap3": return "A+ (Т3)";
                case "Ap4": return "A+ (Т4)";
                case "Rn1": return "R- (Т1)";
                case "Rn2": return "R- (Т2)";
                case "Rn3": return "R- (Т3)";
                case "Rn4": return "R- (Т4)";
                // реактивная положительная
                case "Rp1": return "R+ (Т1)";
                case "Rp2": return "R+ (Т2)";
                case "Rp3": return "R+ (Т3)";
                case "Rp4": return "R+ (Т4)";
                // активные и реактивные суммарные
                case "Ap": return "∑A+";
                case "An": return "∑A-";
                case "Rp": return "∑R+";
                case "Rn": return "∑R-";
                // нештатные ситуации
                case "IncidentDesc": return "Нештатные ситуации";
                default:
                    throw new ArgumentOutOfRangeException("parameter", parameter, "Неподдерживаемый параметр.");
            }
        }
    }
}
