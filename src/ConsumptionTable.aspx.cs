/*
 * Renders a consumption table for one object, given by the ObjectId query value, with nested
 * levels for month, day, hour and current data. The requested period and the four data-type flags
 * are kept in ViewState. On the first request their defaults come from a cookie; on later requests
 * the apply button copies the editors into them, and Page_LoadComplete then fetches data from the
 * server and binds the main grid. The main grid shows the coarsest checked type, and each row can
 * expand into a detail grid built by DetailRowTemplate for the next finer checked type, which can
 * nest further levels the same way. Grid IDs encode the data type, so GetGridIdByDataType and
 * GetDataTypeByGridId must stay in step for detail grids to be found, filled and formatted. Export
 * menu items rebind the grid and write it out as PDF, XLS, XLSX or RTF.
 */
#region Using directives
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Data;
using DevExpress.Web;
using Rallatro.Administration;
using Rallatro.Data;
using Rallatro.Interop;
using Rallatro.Utils;
using Rallatro.Web.Client;
using Unit = System.Web.UI.WebControls.Unit;
#endregion

namespace Rallatro.Web
{
    /// <summary>
    /// Таблица значений потребления выбранного объекта учетного узла.
    /// </summary>
    public class ConsumptionTable : BasePage
    {
        #region Properties

        #region Controls

        /// <summary>
        /// Server controls from the page markup; Page_Init checks on the first request that these
        /// IDs, together with the parameter editors, can be found.
        /// </summary>
        protected ASPxPanel toolbox;
        protected ASPxMenu exportMenu;
        protected ASPxLabel titleLabel;
        protected ASPxGridView consumptionGrid;
        protected ASPxGridViewExporter gridExporter;
        protected ASPxNavBar navBar;
        protected ASPxNavBar paramsBar;

        /// <summary>
        /// Each parameter editor is looked up on every access: first the control with ID panel
        /// inside the first group of paramsBar, then the editor inside that panel. The getters cast
        /// directly, so a renamed or missing control surfaces as a null reference or cast error
        /// when used.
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

        #endregion

        /// <summary>
        /// The applied period and data-type flags live in ViewState so they survive postbacks
        /// independently of what the editors currently show; only InitializeParams writes them. The
        /// getters unbox directly, so reading any of them before it has been set throws.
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

        /// <summary>
        /// The month, day, hour and current flags decide the table's levels: the coarsest checked
        /// one feeds the main grid and each finer checked one becomes a nested detail grid.
        /// </summary>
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


        #endregion

        #region Event Handlers

        /// <summary>
        /// Инициализация страницы.
        /// </summary>
        protected void Page_Init(Object sender, EventArgs e)
        {
            // The control check runs only on the first request, and a failed check stops further
            // initialization here.
            if (!IsPostBack)
            {
                if (!ExistControlChecker.CheckExistAndRedirectToErrorPage(this,
                    "toolbox", "exportMenu", "titleLabel",
                    "gridExporter", "consumptionGrid", "navBar", "paramsBar", "panel", "startDateEdit", "endDateEdit",
                    "monthCheckBox", "dayCheckBox", "hourCheckBox", "currentCheckBox", "applyButton"))
                    return;
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Accounts without the data-view right are sent to the error page before any handler
            // is attached or data is read.
            if (!SessionContext.Server.IsPermissionGranted(AccessRight.DataAccess))
            {
                Redirect.ToErrorPage("Учетная запись не обладает разрешением \"Просмотр данных\", обратитесь к администратору.");
                return;
            }

            // The click handler is attached in code, so it must be added again on every request,
            // postbacks included, or the button click would not be raised.
            applyButton.Click += applyButton_Click;

            // ObjectId is parsed on every request because the field holding it does not persist
            // between requests.
            ParseInputParams();
        }

        protected void Page_LoadComplete(object sender, EventArgs e)
        {
            // On the first request the defaults are put into the editors and ViewState before they
            // are read below; on postbacks the ViewState values are used, possibly just updated by
            // applyButton_Click.
            if (!IsPostBack)
                SetDefaultParams();

            // Data is fetched again on every request, because the consumption object that the
            // detail grids read from lives only as long as this page instance.
            var result = GetConsumptionData();
            // When the page is terminating nothing below may run, since the result is null when
            // the fetch redirected to the error page.
            if (MainMaster.IsTerminating)
                return;

            titleLabel.Text = result.Node.Title;

            // Columns are generated from the server response only on the first request.
            if (!IsPostBack)
                InitializeConsumptionGrid(result);

            var dataType = GetDataTypeForConsumptionGrid();

            // Rows get an expandable detail row built by DetailRowTemplate only when a type finer
            // than the main one is also checked.
            var detailDataType = GetCheckedDataTypeForDetailGrid(dataType);
            if (detailDataType != DeviceDataType.None)
            {
                consumptionGrid.SettingsDetail.ShowDetailRow = true;
                consumptionGrid.Templates.DetailRow = new DetailRowTemplate();
            }
            else
            {
                // Without a finer checked type the template is removed and rows are not
                // expandable.
                consumptionGrid.SettingsDetail.ShowDetailRow = false;
                consumptionGrid.Templates.DetailRow = null;
            }

            // The main grid is bound with rows of the main type only; detail rows are filled later
            // in consumptionGrid_HtmlRowCreated.
            consumptionGrid.DataSource = consumption.GetConsumptionData(dataType);
            consumptionGrid.DataBind();

            // Focus goes to the start date unless a message or report window is set to appear on
            // load.
            if (!MessageWindow.IsShowOnPageLoad && !ReportWindow.IsShowOnPageLoad)
                startDateEdit.Focus();
        }

        protected void Page_PreRender(object sender, EventArgs e)
        {
            MainMaster.RegisterIncludeScript("/Include/ConsumptionTable.js");

            // Nav items are enabled by access right on every request.
            SetEnabledNavBarItems();
        }

        /// <summary>
        /// Runs after Page_Load and before Page_LoadComplete, so the new period and flags it stores
        /// in ViewState are what Page_LoadComplete uses to refetch and rebind on this same
        /// postback.
        /// </summary>
        private void applyButton_Click(object sender, EventArgs e)
        {
            if (!ValidateInputData())
                return;

            // The chosen period is saved to a cookie, and SetDefaultParams offers it on the next
            // first visit.
            Cookies.SetDataPeriod(startDateEdit.Date, endDateEdit.Date);

            // InitializeParams must run before the width is computed, since
            // GetDataTypeForConsumptionGrid and GetTableDetailLevel read the ViewState flags.
            InitializeParams();

            var dataType = GetDataTypeForConsumptionGrid();
            var detailLevel = GetTableDetailLevel(dataType);
            // The date column widens with the number of nested levels so it lines up with the
            // detail grids, which use the same formula in consumptionGrid_HtmlRowCreated. Level 0
            // gives 109, otherwise 110 plus 23 per extra level; with month, day and hour checked
            // the level is 2 and the width 133.
            consumptionGrid.Columns["DataDate"].Width = new Unit(detailLevel == 0 ? 109 : 110 + 23 * (detailLevel - 1));
            // Expanded rows are collapsed because their detail grids belong to the previous period
            // and levels.
            consumptionGrid.DetailRows.CollapseAllRows();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Проверяет введенные параметры.
        /// </summary>
        private bool ValidateInputData()
        {
            // A period whose start is after its end is rejected; equal dates are accepted and
            // cover one whole day.
            if (startDateEdit.Date > endDateEdit.Date)
            {
                MessageWindow.ShowErrorMessage("Период задан неверно. Проверьте правильность задания периода.");
                return false;
            }

            // At least one type must be checked, which keeps GetDataTypeForConsumptionGrid from
            // throwing for the main grid.
            if (!currentCheckBox.Checked && !hourCheckBox.Checked && !dayCheckBox.Checked && !monthCheckBox.Checked)
            {
                MessageWindow.ShowErrorMessage("Необходимо выбрать тип данных.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Получает данные потребления с сервера.
        /// </summary>
        private NodeConsumptionResponse GetConsumptionData()
        {
            // The flags are combined with bitwise OR, so one server request fetches every checked
            // type at once.
            DeviceDataType dataTypes = DeviceDataType.None;

            if (monthCheck)
                dataTypes |= DeviceDataType.Month;
            if (dayCheck)
                dataTypes |= DeviceDataType.Day;
            if (hourCheck)
                dataTypes |= DeviceDataType.Hour;
            if (currentCheck)
                dataTypes |= DeviceDataType.Current;

            // A new data object is created on each call and kept in the consumption field, which
            // Page_LoadComplete and the detail-row handler then read.
            this.consumption = new NodeConsumptionData(this.objectId);

            try
            {
                // Only the date parts are sent, and the end is moved to 23:59:59 of its day, so a
                // period starting and ending on the same day covers that whole day.
                return this.consumption.GetDataFromServer(
                        this.startDate.Date, this.endDate.Date.Add(new TimeSpan(23, 59, 59)), dataTypes);
            }
            catch (NodeConsumptionData.RallatroErrorMessageException exception)
            {
                // An error message from the server goes to the error page, and null is returned,
                // so callers must not use the result.
                Redirect.ToErrorPage(exception.Message);
                return null;
            }
        }

        /// <summary>
        /// Доступность выбора меню навигации.
        /// </summary>
        private void SetEnabledNavBarItems()
        {
            // Only items of the first nav group are touched, and only the three named ones; any
            // other item keeps its markup state.
            foreach (NavBarItem item in navBar.Groups[0].Items)
            {
                switch (item.Name)
                {
                    case "GraphItem":
                        item.Enabled = SessionContext.Server.IsPermissionGranted(AccessRight.DataAccess);
                        break;
                    case "LastConsumptionItem":
                        item.Enabled = SessionContext.Server.IsPermissionGranted(AccessRight.DataAccess);
                        break;
                    case "ReportItem":
                        item.Enabled = SessionContext.Server.IsPermissionGranted(AccessRight.ReportsAccess);
                        break;

                }
            }
        }

        /// <summary>
        /// Инициализирует параметры входными параметрами.
        /// </summary>
        private void InitializeParams()
        {
            // Copies the editors into ViewState; from then on the fetched data, grid types and
            // date formats follow these values rather than the live editors.
            this.startDate = startDateEdit.Date;
            this.endDate = endDateEdit.Date;
            this.currentCheck = currentCheckBox.Checked;
            this.hourCheck = hourCheckBox.Checked;
            this.dayCheck = dayCheckBox.Checked;
            this.monthCheck = monthCheckBox.Checked;
        }

        /// <summary>
        /// Устанавливает начальными параметрами значения пользовательских настроек.
        /// </summary>
        private void SetDefaultParams()
        {
            // The cookie period is used only if it exists, its start is not after its end, and
            // both years lie between 1900 and 2100; otherwise the period runs from three days
            // before today to today.
            Cookies.DataPeriod dataPeriod = Cookies.GetDataPeriod();
            if (dataPeriod == null || dataPeriod.StartDate > dataPeriod.EndDate || dataPeriod.StartDate.Year < 1900 || dataPeriod.StartDate.Year > 2100 || dataPeriod.EndDate.Year < 1900 || dataPeriod.EndDate.Year > 2100)
            {
                startDateEdit.Date = DateTime.Today.AddDays(-3);
                endDateEdit.Date = DateTime.Today;
            }
            else
            {
                startDateEdit.Date = dataPeriod.StartDate;
                endDateEdit.Date = dataPeriod.EndDate;
            }

            // Hour and day are the default types, so the main grid shows days and each day expands
            // into hours.
            currentCheckBox.Checked = false;
            hourCheckBox.Checked = true;
            dayCheckBox.Checked = true;
            monthCheckBox.Checked = false;
            // Needed on the first request because Page_LoadComplete reads the ViewState values
            // right after this.
            this.InitializeParams();
        }

        /// <summary>
        /// objectId is read from the query string on each request; consumption holds this request's
        /// server data and serves both the main grid and every detail grid.
        /// </summary>
        private int objectId;
        private NodeConsumptionData consumption;

        /// <summary>
        /// Обрабатывает входящие параметры строки запроса.
        /// </summary>
        private void ParseInputParams()
        {
            // A missing ObjectId becomes an empty string, which fails to parse like any
            // non-numeric value and sends the user to the main page.
            if (!int.TryParse(Server.UrlDecode(Request.QueryString["ObjectId"] ?? ""), out objectId))
            {
                Redirect.ToMainPage();
                return;
            }
        }

        /// <summary>
        /// Установка начальных свойств таблицы аттрибутов потребления.
        /// </summary>
        private void InitializeConsumptionGrid(NodeConsumptionResponse consumptionData)
        {
            // Columns are added first so the DataDate column exists when the grid is sorted by it.
            InitializeGridColumns(consumptionData);
            consumptionGrid.SortBy(consumptionGrid.Columns["DataDate"], ColumnSortOrder.Ascending);
        }

        /// <summary>
        /// Добавление колонок в таблицу потребления.
        /// </summary>
        private void InitializeGridColumns(NodeConsumptionResponse consumptionData)
        {
            // visibleIndex is passed by reference through the helpers so leaf columns are numbered
            // in order: the date column gets 0, then come each measure point's columns, then the
            // node columns.
            int visibleIndex = 0;
            AddDataDateColumn(ref visibleIndex);

            foreach (NodeConsumptionResponse.MeasurePoint measurePoint in consumptionData.ParamColumns)
                AddMeasurePointColumns(measurePoint, ref visibleIndex);

            AddNodeColumns(consumptionData, ref visibleIndex);
        }

        /// <summary>
        /// Добавление колонок по расходу и разности масс.
        /// </summary>
        private void AddNodeColumns(NodeConsumptionResponse consumptionData, ref int visibleIndex)
        {
            // The imbalance band is added only when the server returns node columns.
            if (consumptionData.Columns.Length > 0)
            {
                var nodeBandColumn = new GridViewBandColumn { Caption = "Небаланс масс" };
                consumptionGrid.Columns.Add(nodeBandColumn);

                // A single node column is 100 wide; with two or more, each is 65 wide.
                int width = consumptionData.Columns.Length == 1 ? 100 : 65;
                foreach (NodeConsumptionResponse.Column column in consumptionData.Columns)
                {
                    // The caption joins the title with the unit from GetMeasureUnit, which throws
                    // for a parameter it does not map.
                    var textEditColumn = new GridViewDataTextColumn
                    {
                        Caption = column.Title + ", " + GetMeasureUnit(column.MeasuredParameter),
                        FieldName = column.Field,
                        Visible = column.Visible,
                        Width = width,
                        VisibleIndex = visibleIndex
                    };
                    textEditColumn.PropertiesTextEdit.DisplayFormatString = "N";

                    nodeBandColumn.Columns.Add(textEditColumn);
                    visibleIndex++;
                }
            }
        }

        /// <summary>
        /// Добавление колонок по прибору/каналу по бюджетам.
        /// </summary>
        private void AddMeasurePointColumns(NodeConsumptionResponse.MeasurePoint measurePoint, ref int visibleIndex)
        {
            // A measure point with no columns gets no band at all.
            if (measurePoint.Columns.Length <= 0)
                return;

            // The title is HTML-encoded because it becomes band header text.
            var rootBandColumn = new GridViewBandColumn
            {
                Caption = HttpUtility.HtmlEncode(measurePoint.Title),
                Visible = measurePoint.Visible
            };

            // The seven parameter bands start hidden and are shown only once a visible column is
            // placed in them, so empty or fully hidden groups never appear.
            var tempBandColumn = new GridViewBandColumn
            {
                Caption = "Температура",
                Visible = false
            };
            var massBandColumn = new GridViewBandColumn
            {
                Caption = "Масса",
                Visible = false
            };
            var volumeBandColumn = new GridViewBandColumn
            {
                Caption = "Объем",
                Visible = false
            };
            var heatBandColumn = new GridViewBandColumn
            {
                Caption = "Тепло",
                Visible = false
            };
            var pressBandColumn = new GridViewBandColumn
            {
                Caption = "Давление",
                Visible = false
            };
            var electricActiveBandColumn = new GridViewBandColumn
            {
                Caption = "Активная электроэнергия",
                Visible = false
            };
            var electricReactiveBandColumn = new GridViewBandColumn
            {
                Caption = "Реактивная электроэнергия",
                Visible = false
            };

            // Bands are added in a fixed order, so the group order under a measure point does not
            // depend on the order of the server columns.
            consumptionGrid.Columns.Add(rootBandColumn);
            rootBandColumn.Columns.Add(tempBandColumn);
            rootBandColumn.Columns.Add(massBandColumn);
            rootBandColumn.Columns.Add(volumeBandColumn);
            rootBandColumn.Columns.Add(heatBandColumn);
            rootBandColumn.Columns.Add(pressBandColumn);
            rootBandColumn.Columns.Add(electricActiveBandColumn);
            rootBandColumn.Columns.Add(electricReactiveBandColumn);

            // Columns that match no parameter band go straight into the root band's collection.
            AddMeasurePointColumnsByParameter(measurePoint.Columns, tempBandColumn, massBandColumn, volumeBandColumn, heatBandColumn,
                pressBandColumn, electricActiveBandColumn, electricReactiveBandColumn,
                rootBandColumn.Columns, ref visibleIndex);
        }

        /// <summary>
        /// Добавляет группу значений прибора по бюджетам. Заголовок - измеряемый параметр, значения - тариф.
        /// </summary>
        /// <param name="sourceColumns">Коллекция тарифов из всех найденных бюджетов.</param>
        private void AddMeasurePointColumnsByParameter(NodeConsumptionResponse.Column[] sourceColumns,
            GridViewBandColumn tempBandColumn, GridViewBandColumn massBandColumn, GridViewBandColumn volumeBandColumn, GridViewBandColumn heatBandColumn,
            GridViewBandColumn pressBandColumn, GridViewBandColumn electricActiveBandColumn, GridViewBandColumn electricReactiveBandColumn,
            GridViewColumnCollection columns, ref int visibleIndex)
        {
            // Each server column becomes a 65-wide text column placed by its measured parameter,
            // and the counter advances once per column whichever branch is taken.
            foreach (NodeConsumptionResponse.Column column in sourceColumns)
            {
                var textEditColumn = new GridViewDataTextColumn
                {
                    Caption = column.Title + ", " + GetMeasureUnit(column.MeasuredParameter),
                    FieldName = column.Field,
                    Visible = column.Visible,
                    Width = 65,
                    VisibleIndex = visibleIndex
                };
                textEditColumn.PropertiesTextEdit.DisplayFormatString = "N";

                // The three temperature variants share one band. Absolute and differential
                // pressure, accumulated heat and any other unlisted parameter fall to the default
                // branch and sit directly under the measure point.
                switch (column.MeasuredParameter)
                {
                    case MeasuredParameter.TemperatureCelsius:
                    case MeasuredParameter.TemperatureCelsiusAfterCorrect:
                    case MeasuredParameter.TemperatureCelsiusBeforeCorrect:
                        if (column.Visible) tempBandColumn.Visible = true;
                        tempBandColumn.Columns.Add(textEditColumn);
                        visibleIndex++;
                        break;
                    case MeasuredParameter.KilogramsMass:
                        if (column.Visible) massBandColumn.Visible = true;
                        massBandColumn.Columns.Add(textEditColumn);
                        visibleIndex++;
                        break;
                    case MeasuredParameter.LitersVolume:
                        if (column.Visible) volumeBandColumn.Visible = true;
                        volumeBandColumn.Columns.Add(textEditColumn);
                        visibleIndex++;
                        break;
                    case MeasuredParameter.Joules:
                        if (column.Visible) heatBandColumn.Visible = true;
                        heatBandColumn.Columns.Add(textEditColumn);
                        visibleIndex++;
                        break;
                    case MeasuredParameter.KilogramsPerSquareCentimeter:
                        if (column.Visible) pressBandColumn.Visible = true;
                        pressBandColumn.Columns.Add(textEditColumn);
                        visibleIndex++;
                        break;
                    case MeasuredParameter.WattsElectricActive:
                        if (column.Visible) electricActiveBandColumn.Visible = true;
                        electricActiveBandColumn.Columns.Add(textEditColumn);
                        visibleIndex++;
                        break;
                    case MeasuredParameter.VoltAmperesReactive:
                        if (column.Visible) electricReactiveBandColumn.Visible = true;
                        electricReactiveBandColumn.Columns.Add(textEditColumn);
                        visibleIndex++;
                        break;
                    default:
                        columns.Add(textEditColumn);
                        visibleIndex++;
                        break;
                }
            }
        }

        /// <summary>
        /// Добавление колонки с датой.
        /// </summary>
        private void AddDataDateColumn(ref int visibleIndex)
        {
            // DataDate is also the detail grids' key field and the column name used for sorting
            // and width changes elsewhere.
            var dateColumn = new GridViewDataTextColumn
            {
                Caption = "Дата - Время",
                FieldName = "DataDate",
                Width = 110,
                VisibleIndex = visibleIndex
            };
            consumptionGrid.Columns.Add(dateColumn);
            visibleIndex++;
        }

        /// <summary>
        /// Возвращает единицу измерения.
        /// </summary>
        private string GetMeasureUnit(MeasuredParameter measuredParameter)
        {
            // Maps a measured parameter to a unit description for column captions; any parameter
            // not listed throws, which aborts building the columns.
            switch (measuredParameter)
            {
                case MeasuredParameter.Throughput:
                    return "%";
                case MeasuredParameter.TemperatureCelsius:
                case MeasuredParameter.TemperatureCelsiusAfterCorrect:
                case MeasuredParameter.TemperatureCelsiusBeforeCorrect:
                    return Rallatro.Data.Unit.CELSIUS.GetDescription();
                case MeasuredParameter.KilogramsMass:
                    return Rallatro.Data.Unit.KILOGRAMS.GetDescription();
                case MeasuredParameter.LitersVolume:
                    return Rallatro.Data.Unit.CUBE_METERS.GetDescription();
                case MeasuredParameter.Joules:
                case MeasuredParameter.JoulesAccumulated:
                    return Rallatro.Data.Unit.GIGA_CALORIE.GetDescription();
                case MeasuredParameter.KilogramsPerSquareCentimeter:
                case MeasuredParameter.KilogramsPerSquareCentimeterAbsolute:
                case MeasuredParameter.KilogramsPerSquareCentimeterDifferential:
                    return Rallatro.Data.Unit.KILOGRAMS_PER_SQUARE_CENTIMETER.GetDescription();
                case MeasuredParameter.WattsElectricActive:
                    return Rallatro.Data.Unit.KILOWATT_HOUR.GetDescription();
                case MeasuredParameter.VoltAmperesReactive:
                    return Rallatro.Data.Unit.KILOAMPERES_HOUR.GetDescription();
                case MeasuredParameter.CubeMetersDay:
                    return Rallatro.Data.Unit.CUBE_METERS_DAY.GetDescription();
                case MeasuredParameter.CubeMetersHour:
                    return Rallatro.Data.Unit.CUBE_METERS_HOUR.GetDescription();
                case MeasuredParameter.Density:
                    return Rallatro.Data.Unit.KILOGRAMS_PER_CUBE_METER.GetDescription();
                default:
                    throw new Exception("Не поддерживаемый измеряемый параметр MeasuredParameter: " + measuredParameter);
            }
        }


        /// <summary>
        /// Класс для создания подгрид.
        /// </summary>
        private class DetailRowTemplate : ITemplate
        {
            #region ITemplate implementation
            /// <summary>
            /// Устанавливает грид для данных детальной информации.
            /// </summary>
            public void InstantiateIn(Control container)
            {
                // The template holds no reference to the page, so it takes the page from the
                // current handler to reach the flags, the main grid and the row handlers.
                var page = (ConsumptionTable)HttpContext.Current.CurrentHandler;

                // определение типа данных необходимых для скачивания
                var gridId = ((GridViewBaseTemplateContainer)container).Grid.ID;
                // The container grid's ID gives its data type, and the new grid is for the next
                // finer checked type; with month and hour checked, for example, a month row
                // expands into an hour grid.
                var mainDataType = page.GetDataTypeByGridId(gridId);
                var detailDataType = page.GetCheckedDataTypeForDetailGrid(mainDataType);

                // создание грида
                ASPxGridView detailGridView = new ASPxGridView();
                // The ID encodes the type so consumptionGrid_HtmlRowCreated can find this grid
                // under the same name and fill it.
                detailGridView.ID = page.GetGridIdByDataType(detailDataType);
                detailGridView.Width = new Unit("100%");
                // Rows are keyed by DataDate, so a nested level can take each row's timestamp as
                // the start of its range.
                detailGridView.KeyFieldName = "DataDate";
                detailGridView.AutoGenerateColumns = false;
                detailGridView.Settings.ShowColumnHeaders = false;
                detailGridView.SettingsPager.Mode = GridViewPagerMode.ShowAllRecords;
                detailGridView.BorderBottom.BorderWidth = 0;
                detailGridView.BorderTop.BorderWidth = 0;
                detailGridView.Styles.DetailCell.Paddings.Padding = 0;
                detailGridView.SettingsBehavior.ColumnResizeMode = ColumnResizeMode.Control;
                // The page's handlers are reused, so detail rows are filled and formatted the same
                // way as main-grid rows.
                detailGridView.HtmlRowCreated += page.consumptionGrid_HtmlRowCreated;
                detailGridView.CustomColumnDisplayText += page.consumptionGrid_CustomColumnDisplayText;
                detailGridView.EnableRowsCache = false;

                // отображение следующего уровня детализации таблицы, если данные имеются
                if (page.GetCheckedDataTypeForDetailGrid(detailDataType) != DeviceDataType.None)
                {
                    // A further nested level is added only when a still finer type is checked.
                    detailGridView.SettingsDetail.ShowDetailRow = true;
                    detailGridView.Templates.DetailRow = new DetailRowTemplate();
                }

                // добавление колонок
                SetColumns(detailGridView,page.consumptionGrid.Columns);
                // Columns are copied from the main grid before sorting, because DataDate must
                // exist to sort by it.
                detailGridView.SortBy(detailGridView.Columns["DataDate"], ColumnSortOrder.Ascending);

                container.Controls.Add(detailGridView);
            }

            /// <summary>
            /// Flattens the main grid's column tree: bands are walked recursively and each leaf is
            /// copied with its caption, field, width and visibility, numbered by its position.
            /// Detail cells therefore line up under the main columns without band headers. Every
            /// non-band column is cast to a text column, which matches every column this page adds.
            /// </summary>
            private void SetColumns(ASPxGridView detailGrid, GridViewColumnCollection columns)
            {
                foreach (GridViewColumn column in columns)
                    if (column.GetType() == typeof(GridViewBandColumn))
                        SetColumns(detailGrid, ((GridViewBandColumn)column).Columns);
                    else
                    {
                        GridViewDataTextColumn textEditColumn = new GridViewDataTextColumn
                        {
                            Caption = column.Caption,
                            FieldName = ((GridViewDataTextColumn)column).FieldName,
                            Width = column.Width,
                            VisibleIndex = detailGrid.Columns.Count,
                            Visible = column.Visible
                        };
                        detailGrid.Columns.Add(textEditColumn);

                    }
            }

            #endregion
        }

        #endregion

        #region Events

        /// <summary>
        /// Наполнение таблицы данными.
        /// </summary>
        protected void consumptionGrid_HtmlRowCreated(object sender, ASPxGridViewTableRowEventArgs e)
        {
            // проверка прерывания при вычислениях
            if (MainMaster.IsTerminating)
                return;

            // заполнение грида детализации
            if (e.RowType == GridViewRowType.Data)
            {
                #region header

                // The sender can be the main grid or any detail grid, so its type is taken from
                // its ID rather than assumed.
                ASPxGridView grid = (ASPxGridView)sender;
                DeviceDataType gridDataType = GetDataTypeByGridId(grid.ID);
                DeviceDataType detailDataType = GetCheckedDataTypeForDetailGrid(gridDataType);
                // The finest checked level has no detail rows to fill.
                if (detailDataType == DeviceDataType.None) return;
                string detailGridId = GetGridIdByDataType(detailDataType);
                var details = (ASPxGridView)grid.FindDetailRowTemplateControl(e.VisibleIndex, detailGridId);

                // When the row has no detail control with that ID, nothing is bound.
                if (details == null)
                    return;

                // установка ширины первого столбца внутреннего грида
                int detailDataLevel = GetTableDetailLevel(detailDataType);
                // Same width formula as applyButton_Click, applied to the detail type; an hour
                // grid with current also checked is at level 1 and gets 110.
                if (detailDataLevel == 0)
                    details.Columns["DataDate"].Width = new Unit(109);
                else
                    details.Columns["DataDate"].Width = new Unit(110 + 23 * (detailDataLevel - 1));

                // The range starts at the row's timestamp and spans one period of the row's own
                // type, so a day row starting at midnight yields hour rows up to the next
                // midnight. IncrementKeyValue throws for Current, but Current rows never get here
                // because they have no finer type.
                DateTime lowerDate = (DateTime)e.KeyValue;
                DateTime upperDate = IncrementKeyValue(gridDataType, (DateTime)e.KeyValue);
                details.DataSource = consumption.GetConsumptionDataView(detailDataType, lowerDate, upperDate);
                details.DataBind();

                #endregion
            }
        }

        /// <summary>
        /// Отображение ячеек потребления.
        /// </summary>
        protected void consumptionGrid_CustomColumnDisplayText(object sender, ASPxGridViewColumnDisplayTextEventArgs e)
        {
            // проверка прерывания при вычислениях
            if (MainMaster.IsTerminating)
                return;

            #region header

            // A missing value shows as a dash in every column.
            if (e.Value == System.DBNull.Value)
            {
                e.DisplayText = "-";
                return;
            }

            // DataDate is formatted per grid level and the Работа column as work time. Every other
            // value is shown with the N format and must be a float, or the cast throws.
            if (e.Column.FieldName == "DataDate" || e.Column.FieldName == "Работа")
            {
                if (e.Column.FieldName == "DataDate") 
                {
                    ASPxGridView grid = (ASPxGridView)sender;
                    DeviceDataType dataType = GetDataTypeByGridId(grid.ID);
                    e.DisplayText = GetDisplayTextForDataDateColumn(dataType, (DateTime)e.Value);
                }

                if (e.Column.FieldName == "Работа")
                {
                    e.DisplayText = FormatUtils.FormatWorkTime((float)e.Value);
                }
            }
            else
            {
                e.DisplayText = ((float)e.Value).ToString("N");
            }

            

            #endregion
        }

        /// <summary>
        /// Возвращает строку, содержащую дату определенного формата в зависимости от типа данных.
        /// </summary>
        private string GetDisplayTextForDataDateColumn(DeviceDataType dataType, DateTime date)
        {
            // The date is shortened when a parent row already shows it. Current rows show only the
            // time under a day or hour level, and hour rows show only the time under a day level.
            // Under a month with no day level, the full date stays.
            switch (dataType)
            {
                case DeviceDataType.Current: // HH:mm:ss
                    {
                        if (!dayCheck && !hourCheck)
                            return date.ToString("dd.MM.yyyy HH:mm:ss");
                        else
                            return date.ToString("HH:mm:ss");
                    }
                case DeviceDataType.Hour: // dd.MM.yyyy HH:mm
                    {
                        if (!dayCheck)
                            return date.ToString("dd.MM.yyyy HH:mm");
                        else
                            return date.ToString("HH:mm");
                    }
                case DeviceDataType.Day:  // dd.MM.yyyy
                    {
                        return date.ToString("dd.MM.yyyy");
                    }
                case DeviceDataType.Month: // MMMM yyyy г.
                    {
                        // Month rows use the current culture's month name and the year, followed
                        // by the literal " г.".
                        return date.ToString("MMMM yyyy") + " г.";
                    }
                default:
                    throw new Exception("Не поддерживаемый тип данных потребления DeviceDataType: " + dataType);
            }
        }

        /// <summary>
        /// Обработчик события выбора пункта в панели навигации.
        /// </summary>
        protected void navBar_ItemClick(object source, NavBarItemEventArgs e)
        {
            // No item is handled on the server; any item click that reaches here throws with the
            // item's name.
            throw new Exception(String.Format("Не реализована обработка на стороне сервера пункта панели навигации: \"{0}\"", e.Item.Name));
        }

        /// <summary>
        /// Обработчик события выбора пункта экспорта в панели инструментов.
        /// </summary>
        protected void exportMenu_ItemClick(object source, DevExpress.Web.MenuItemEventArgs e)
        {
            // Postback events run before Page_LoadComplete, so without this call the title and the
            // grid's data would not yet be set when the exporter writes them. The title is passed
            // as the exported file name.
            this.Page_LoadComplete(this, EventArgs.Empty);

            switch (e.Item.Name)
            {
                case "pdf":
                    gridExporter.WritePdfToResponse(titleLabel.Text);
                    return;
                case "xls":
                    gridExporter.WriteXlsToResponse(titleLabel.Text);
                    return;
                case "xlsx":
                    gridExporter.WriteXlsxToResponse(titleLabel.Text);
                    return;
                case "rtf":
                    gridExporter.WriteRtfToResponse(titleLabel.Text);
                    return;
                default:
                    throw new Exception(String.Format("Не реализована обработка на стороне сервера пункта меню: \"{0}\"", e.Item.Name));
            }
        }

        #endregion

        #region Areas Implementation

        /// <summary>
        /// Сопоставление колонки гридом создавшим данную колонку.
        /// </summary>
        protected DeviceDataType GetDataTypeByGridId(string gridId)
        {
            // Reverse of GetGridIdByDataType: the main grid's ID maps to the coarsest checked type
            // and each fixed detail ID to its type; an unknown ID throws.
            switch (gridId)
            {
                case "consumptionGrid":
                    return GetDataTypeForConsumptionGrid();
                case "currentDataGrid":
                    return DeviceDataType.Current;
                case "hourDataGrid":
                    return DeviceDataType.Hour;
                case "dayDataGrid":
                    return DeviceDataType.Day;
                case "monthDataGrid":
                    return DeviceDataType.Month;
                default:
                    throw new Exception("Не поддерживаемый тип данных потребления GridId: " + gridId);
            }
        }

        /// <summary>
        /// Сопоставление грида используемым при его создании типа данных.
        /// </summary>
        protected string GetGridIdByDataType(DeviceDataType dataType)
        {
            string gridId;

            // The main grid's type is checked first, so that type always maps to consumptionGrid
            // rather than to its fixed detail ID.
            if (dataType == GetDataTypeForConsumptionGrid())
                gridId = "consumptionGrid";
            else
            {
                switch (dataType)
                {
                    case DeviceDataType.Current:
                        gridId = "currentDataGrid";
                        break;
                    case DeviceDataType.Hour:
                        gridId = "hourDataGrid";
                        break;
                    case DeviceDataType.Day:
                        gridId = "dayDataGrid";
                        break;
                    case DeviceDataType.Month:
                        gridId = "monthDataGrid";
                        break;
                    default:
                        throw new Exception("Не поддерживаемый тип данных потребления DeviceDataType: " + dataType);
                }
            }

            return gridId;
        }

        /// <summary>
        /// Возвращает выбранный тип данных для грида детализации.
        /// </summary>
        protected DeviceDataType GetCheckedDataTypeForDetailGrid(DeviceDataType dataType)
        {
            // Returns the next finer checked type below the given one, skipping unchecked levels,
            // or None when nothing finer is checked. With month and current checked, Month gives
            // Current and Current gives None.
            switch (dataType)
            {
                case DeviceDataType.Month:
                    if (dayCheck)
                        return DeviceDataType.Day;
                    else
                    {
                        if (hourCheck)
                            return DeviceDataType.Hour;
                        else
                        {
                            if (currentCheck)
                                return DeviceDataType.Current;
                            else
                                return DeviceDataType.None;
                        }
                    }
                case DeviceDataType.Day:
                    if (hourCheck)
                        return DeviceDataType.Hour;
                    else
                    {
                        if (currentCheck)
                            return DeviceDataType.Current;
                        else
                            return DeviceDataType.None;
                    }
                case DeviceDataType.Hour:
                    if (currentCheck)
                        return DeviceDataType.Current;
                    else
                        return DeviceDataType.None;
                case DeviceDataType.Current:
                    return DeviceDataType.None;
                default:
                    throw new Exception("Не поддерживаемый тип данных потребления DeviceDataType: " + dataType);
            }
        }

        /// <summary>
        /// Возвращает данные потребления, для которых был создан грид.
        /// </summary>
        private DeviceDataType GetDataTypeForConsumptionGrid()
        {
            // Picks the coarsest checked type in the order month, day, hour, current. It throws
            // when none is checked, which ValidateInputData prevents for applied values and
            // SetDefaultParams avoids by checking day and hour.
            if (monthCheck)
                return DeviceDataType.Month;
            else if (!monthCheck && dayCheck)
                return DeviceDataType.Day;
            else if (!monthCheck && !dayCheck && hourCheck)
                return DeviceDataType.Hour;
            else if (!monthCheck && !dayCheck && !hourCheck && currentCheck)
                return DeviceDataType.Current;
            else
                throw new Exception("Не выбраны типы данных для отображения");
        }

        /// <summary>
        /// Тип подгруппы записей в таблице потребления. 
        /// </summary>
        /// <returns>
        ///     0 - уровень месяца		
        ///     1 - уровень суток.		
        ///     2 - уровень часов.		
        ///     3 - уровень мгновенных.
        /// </returns>
        private int GetTableDetailLevel(DeviceDataType dataType)
        {
            // Counts the checked types finer than the given one, which is the number of nested
            // levels below it. Month with day, hour and current checked gives 3, so the date
            // column width becomes 110 + 23 × 2 = 156.
            int detail = 0;
            switch (dataType)
            {
                case DeviceDataType.Month:
                    {
                        if (currentCheck)
                            detail++;
                        if (hourCheck)
                            detail++;
                        if (dayCheck)
                            detail++;
                        return detail;
                    }
                case DeviceDataType.Day:
                    {
                        if (currentCheck)
                            detail++;
                        if (hourCheck)
                            detail++;
                        return detail;
                    }
                case DeviceDataType.Hour:
                    {
                        if (currentCheck)
                            detail++;
                        return detail;
                    }
                case DeviceDataType.Current:
                    {
                        return 0;
                    }
                default:
                    throw new Exception("Не поддерживаемый тип данных потребления DeviceDataType: " + dataType);
            }
        }

        /// <summary>
        /// Прирост ключевого значения временной метки.
        /// </summary>
        private DateTime IncrementKeyValue(DeviceDataType dataType, DateTime keyValue)
        {
            // Advances a row timestamp by one period of its type to give the end of its detail
            // range; Current has no finer level and throws.
            switch (dataType)
            {
                case DeviceDataType.Month:
                    return keyValue.AddMonths(1);
                case DeviceDataType.Day:
                    return keyValue.AddDays(1);
                case DeviceDataType.Hour:
                    return keyValue.AddHours(1);
                default:
                    throw new Exception("Не поддерживаемый тип данных потребления DeviceDataType: " + dataType);
            }
        }

        #endregion
    }

}
