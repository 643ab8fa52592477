/*
 * Builds a page that shows, for one node or one measure point chosen by the ObjectId and
 * ObjectType query values, the latest consumption record and the latest totals record of each
 * measure point. It can also export that view as PDF, XLS, XLSX or RTF. Page_Load checks the
 * Measures right and parses the query into objectId and objectType. Page_LoadComplete then
 * creates, in code on every request, one ASPxPanel per measure point holding two ASPxRoundPanel
 * controls, each with an ASPxListBox of formatted values. The export handler rebuilds those
 * controls itself and walks them into a DevExpress CompositeLink of text links and ListLink
 * instances.
 */
using System;
using System.IO;
using System.Linq;
using System.Web.UI;

using DevExpress.Web;

using Rallatro.Administration;
using Rallatro.Core;
using Rallatro.Data;

using Unit = System.Web.UI.WebControls.Unit;
using UnitType = System.Web.UI.WebControls.UnitType;

namespace Rallatro.Web
{
    /// <summary>
    /// Форма просмотра последних данных потребления для объекта.
    /// </summary>
    public class LastConsumption : BasePage
    {
        /// <summary>
        /// Идентификатор объекта.
        /// </summary>
        private int objectId;
        /// <summary>
        /// Тип объекта.
        /// </summary>
        private ObjectType objectType;
        /// <summary>
        /// Наименование просмотра последних показаний.
        /// </summary>
        private string title;
        /// <summary>
        /// Система печати для экспорта данных.
        /// </summary>
        private DevExpress.XtraPrinting.PrintingSystem printingSystem;

        /// <summary>
        /// Экспортер таблицы.
        /// </summary>
        protected DevExpress.Web.ASPxGridViewExporter gridExporter;
        /// <summary>
        /// Меню экспорта.
        /// </summary>
        protected DevExpress.Web.ASPxMenu exportMenu;
        /// <summary>
        /// Панель последних данных.
        /// </summary>
        protected DevExpress.Web.ASPxPanel lastConsumptionPanel;
        /// <summary>
        /// Панель навигации.
        /// </summary>
        protected DevExpress.Web.ASPxNavBar navBar;

        /// <summary>
        /// Начало инициализации страницы.
        /// </summary>
        /// <param name="sender">Источник события.</param>
        /// <param name="e">Данные события.</param>
        protected void Page_Init(object sender, EventArgs e)
        {
            // The existence check below runs only on the first request; on a postback the handler
            // returns at once.
            if (IsPostBack)
                return;

            if (!ExistControlChecker.CheckExistAndRedirectToErrorPage(this, new string[] { "lastConsumptionPanel", "navBar" }))
                return;            
        }

        /// <summary>
        /// Загрузка страницы.
        /// </summary>
        /// <param name="sender">Источник события.</param>
        /// <param name="e">Данные события.</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Проверяем, что у текущего пользователя есть необходимое разрешение.
            if (!SessionContext.Server.IsPermissionGranted(AccessRight.Measures))
            {
                // The permission check runs on every request, including postbacks and export
                // clicks; ParseInputParams runs only in the else branch, so without the Measures
                // right objectId and objectType are never set from the query.
                Redirect.ToErrorPage("Учетная запись не обладает разрешением \"Просмотр данных\", обратитесь к администратору.");
            }
            else
                ParseInputParams();
        }

        /// <summary>
        /// Вызывается после завершения стадии загрузки элементов управления на страницу веб-сервера.
        /// </summary>
        /// <param name="sender">Источник события.</param>
        /// <param name="e">Данные события.</param>
        protected void Page_LoadComplete(object sender, EventArgs e)
        {
            // Each switch branch that reaches the Length test assigns this array; the branches
            // that would leave it null return first.
            MeasurePoint[] measurePoints = null;
            // The same label serves as the object heading on screen, as a text link in the export,
            // and as the source of the title field at the end of this method.
            ASPxLabel objectName = new ASPxLabel() { CssClass = "last_consumption_title" };

            // objectType comes from ParseInputParams; any value other than Node or MeasurePoint
            // redirects to the main page and builds nothing.
            switch (objectType)
            {
                case ObjectType.Node:
                    // The node is loaded with NodeInfoFlags.Systems so that root.Systems can
                    // supply the measure points of its systems; a null result redirects to the
                    // main page.
                    Node root = SessionContext.Server.Nodes.GetById(objectId, NodeInfoFlags.Systems);
                    if (root == null)
                    {
                        // Returning here skips the rest of the build, so no panels are added and
                        // title stays unset.
                        Redirect.ToMainPage();
                        return;
                    }
                    objectName.Text = root.Title;
                    measurePoints = root.Systems.GetAllMeasurePoints();
                    break;
                case ObjectType.MeasurePoint:
                    // For a single measure point the array has one element, and its FullTitle
                    // becomes the heading.
                    MeasurePoint measurepoint = SessionContext.Server.MeasurePoints.GetById(objectId);
                    if (measurepoint == null)
                    {
                        Redirect.ToMainPage();
                        return;
                    }
                    objectName.Text = measurepoint.FullTitle;
                    measurePoints = new MeasurePoint[] { measurepoint };
                    break;
                default:
                    Redirect.ToMainPage();
                    return;
            }
            // An empty array takes the else branch: the export menu is hidden, the heading shows a
            // notice instead of a name, and an information message is shown.
            if (measurePoints.Length > 0)
            {
                // The heading label is added before any point panel, so CreateCompositeLink meets
                // it ahead of the point blocks.
                lastConsumptionPanel.Controls.Add(objectName);
                // Each measure point gets its own container panel, consumption first and totals
                // second; CreateCompositeLink later walks these containers in the same order, so
                // the export follows the on-screen order.
                foreach (MeasurePoint measurePoint in measurePoints)
                {
                    var measurePointPanel = new ASPxPanel();
                    AddLastConsumptionPanel(measurePoint, measurePointPanel);
                    AddLastTotalsPanel(measurePoint, measurePointPanel);
                    lastConsumptionPanel.Controls.Add(measurePointPanel);
                }
            }
            else
            {
                exportMenu.Visible = false;
                objectName.Text = "У объекта нет ни одной доступной точки учета";
                lastConsumptionPanel.Controls.Add(objectName);
                MessageWindow.ShowInformationMessage("У объекта нет ни одной доступной точки учета. Просмотр последних данных невозможен.");
            }
            // title feeds the export file name; on the empty branch it holds the notice text.
            title = objectName.Text;
        }

        /// <summary>
        /// Завершается перед выводом содержимого страницы на веб-сервер.
        /// </summary>
        /// <param name="sender">Источник события.</param>
        /// <param name="e">Данные события.</param>
        protected void Page_PreRender(object sender, EventArgs e)
        {
            // Registers the client script on every rendering, then sets the navigation items from
            // the current rights.
            Client.MainMaster.RegisterIncludeScript("/Include/LastConsumption.js");
            SetEnabledNavBarItems();
        }

        /// <summary>
        /// Устанавливает состояние пунктов панели навигации.
        /// </summary>
        private void SetEnabledNavBarItems()
        {
            // Управление пунктами панели быстрого доступа.
            foreach (var item in navBar.Groups[0].Items)
            {
                // Only items of the first group are examined; items with other names keep their
                // current state.
                switch (item.Name)
                {
                    case "GraphItem":
                        // Graph and table items follow the Measures right, the report item follows
                        // the Report right.
                        item.Enabled = SessionContext.Server.IsPermissionGranted(AccessRight.Measures);
                        break;
                    case "TableItem":
                        item.Enabled = SessionContext.Server.IsPermissionGranted(AccessRight.Measures);
                        break;
                    case "ReportItem":
                        item.Enabled = SessionContext.Server.IsPermissionGranted(AccessRight.Report);
                        break;
                }
            }
        }

        /// <summary>
        /// Разбирает входные параметры (по строке запроса).
        /// </summary>
        private void ParseInputParams()
        {
            // A missing ObjectId becomes an empty string, which TryParse rejects just like
            // non-numeric text; objectId is then 0 and the page is redirected.
            if (!Int32.TryParse(Server.UrlDecode(Request.QueryString["ObjectId"] ?? ""), out objectId))
            {
                Redirect.ToMainPage();
                return;
            }

            int type;
            // On success the integer is narrowed to byte before the enum cast; in C#'s default
            // unchecked context only its low eight bits count, so 257 gives the same type as 1 and
            // -1 gives 255.
            if (!Int32.TryParse(Server.UrlDecode(Request.QueryString["ObjectType"] ?? ""), out type))
            {
                Redirect.ToMainPage();
                return;
            }
            else
                objectType = (ObjectType)(byte)type;
        }

        /// <summary>
        /// Добавляет контрол последнего потребления.
        /// </summary>
        /// <param name="measurePoint">Точка учета.</param>
        /// <param name="parentPanel">Родитель панели в которую вставляется контрол.</param>
        private void AddLastConsumptionPanel(MeasurePoint measurePoint, ASPxPanel parentPanel)
        {
            // GetLastConsumption may return null; the else branch below handles that by showing a
            // no-data text instead of a list.
            MeasurePointLastConsumptionRecord lastConsumption = measurePoint.Data.GetLastConsumption();
            var lastConsumptionPanel = new ASPxRoundPanel();             
            // Zero padding on all four sides keeps the list flush with the panel edges.
            lastConsumptionPanel.ContentPaddings.CopyFrom(new Paddings(Unit.Pixel(0), Unit.Pixel(0), Unit.Pixel(0), Unit.Pixel(0)));
            // In node mode the header names the measure point and the date goes into a separate
            // label; in measure point mode the header carries the date itself, because the page
            // heading already names the point.
            if (objectType == ObjectType.Node)
                lastConsumptionPanel.HeaderText = measurePoint.Title;
            lastConsumptionPanel.CssClass = "last_consumption_panel";
            lastConsumptionPanel.HeaderStyle.CssClass = "last_consumption_label";
            // The 350 width matches the 350-unit row width that ListLink uses when printing these
            // lists.
            lastConsumptionPanel.Width = new Unit(350);

            var dateTimeLabel = new ASPxLabel();
            dateTimeLabel.Width = new Unit(100, UnitType.Percentage);
            dateTimeLabel.CssClass = "last_consumption_label";

            // Page_LoadComplete only reaches here for Node or MeasurePoint, so the label is shown
            // only for nodes; in measure point mode it is created but never added.
            if (objectType != ObjectType.MeasurePoint)
                lastConsumptionPanel.Controls.Add(dateTimeLabel);

            if (lastConsumption != null)
            {
                // The date pattern is day.month.year with 24-hour time, so two in the afternoon
                // prints as 14:00.
                string lastConsumptionDateTime = "Последнее потребление на: " + lastConsumption.DateTime.ToString("dd.MM.yyyy HH:mm");
                if (objectType == ObjectType.Node)
                    dateTimeLabel.Text = lastConsumptionDateTime;
                else
                    lastConsumptionPanel.HeaderText = lastConsumptionDateTime;

                var list = new ASPxListBox();
                list.ID = "list" + measurePoint.Id.ToString(); 
                list.CssClass = "last_consumption_list";
                list.Border.BorderWidth = Unit.Pixel(0);

                // false selects the consumption set of names for the system type; the set also
                // holds names such as DateTime and WorkTime, which the filters below must pass or
                // skip.
                string[] dataParameters = GetDataParameters(measurePoint.SystemType, false);
                foreach (var dataParameter in dataParameters)
                {
                    // These names never become consumption rows; of them only WorkTime occurs in
                    // the sets GetDataParameters returns, and it still appears in the totals
                    // panel.
                    if (dataParameter == "IncidentDesc"
                        || dataParameter == "WorkTime"
                        || dataParameter == "DeviceEvents"
                        || dataParameter == "DeviceEventsDesc")
                        continue;

                    // A name is shown only if the measure point declares it in DataParameters, so
                    // a heat point without T_cw gets no T_cw row.
                    if (Array.IndexOf(measurePoint.DataParameters, dataParameter) < 0)
                        continue;

                    // Both unit and label come from the name: GetMeasuredParameter picks the unit
                    // group, and GetDisplayNameParameter picks the short label and throws for any
                    // name it has no case for.
                    MeasuredParameter measuredParameter = GetMeasuredParameter(dataParameter);
                    double? value = lastConsumption.GetValue(dataParameter);
                    
                    string item = "";
                    // N2 gives two decimals with the current culture's separators, so T_in at
                    // 65.237 becomes "T1 = 65.24" followed by the unit; a missing value prints a
                    // dash instead of the number and unit.
                    if (value.HasValue)
                        item = string.Format("{0} = {1:N2} {2}", GetDisplayNameParameter(dataParameter), value, GetMeasureUnit(measuredParameter));
                    else
                        item = string.Format("{0} = - ", GetDisplayNameParameter(dataParameter));

                    list.Items.Add(item);
                }

                // Electricity points get four power rows after the energy rows. They are read by
                // the fixed names Pp, Pn, Qp and Qn, are not filtered by DataParameters, and carry
                // a fixed unit suffix instead of one from GetMeasureUnit.
                if (measurePoint.SystemType == SystemType.Electricity)
                {
                    // Each of the four rows is added even when its value is missing, in which case
                    // it shows a dash.
                    double? value = lastConsumption.GetValue("Pp");
                    string item = "";
                    if (value.HasValue)
                        item = string.Format("P+ = {0:N2} кВт", value);
                    else
                        item = string.Format("P+ = - ");

                    list.Items.Add(item);

                    value = lastConsumption.GetValue("Pn");
                    if (value.HasValue)
                        item = string.Format("P- = {0:N2} кВт", value);
                    else
                        item = string.Format("P- = - ");

                    list.Items.Add(item);

                    value = lastConsumption.GetValue("Qp");
                    if (value.HasValue)
                        item = string.Format("Q+ = {0:N2} кВар", value);
                    else
                        item = string.Format("Q+ = - ");

                    list.Items.Add(item);

                    value = lastConsumption.GetValue("Qn");
                    if (value.HasValue)
                        item = string.Format("Q- = {0:N2} кВар", value);
                    else
                        item = string.Format("Q- = - ");

                    list.Items.Add(item);
                }

                // The height is 22 pixels per row, so six rows give 132 pixels;
                // ListLink.CreateDetail prints with the same row pitch.
                list.Height = Unit.Pixel(list.Items.Count * 22);
                lastConsumptionPanel.Controls.Add(list);
            }
            else
            {
                // Without a record no list is added; AddLastDataRoundPanelIntoCompositeLink finds
                // no list and emits a blank text line in its place.
                if (objectType == ObjectType.Node)
                    dateTimeLabel.Text = "Нет данных потребления";
                else
                    lastConsumptionPanel.HeaderText = "Нет данных потребления";
            }

            parentPanel.Controls.Add(lastConsumptionPanel);
        }

        /// <summary>
        /// Добавляет контрол последних показаний.
        /// </summary>
        /// <param name="measurePoint">Точка учета.</param>
        /// <param name="parentPanel">Родитель панели в которую вставляется контрол.</param>
        private void AddLastTotalsPanel(MeasurePoint measurePoint, ASPxPanel parentPanel)
        {
            // Mirrors AddLastConsumptionPanel but reads GetLastTotals and uses the totals set of
            // names, with no excluded names and no extra power rows, so WorkTime can appear here
            // with the Time unit.
            MeasurePointLastTotalsRecord lastTotals = measurePoint.Data.GetLastTotals();

            var lastTotalsPanel = new ASPxRoundPanel();            
            lastTotalsPanel.ContentPaddings.CopyFrom(new Paddings(Unit.Pixel(0), Unit.Pixel(0), Unit.Pixel(0), Unit.Pixel(0)));
            if (objectType == ObjectType.Node)
                lastTotalsPanel.HeaderText = measurePoint.Title;
            lastTotalsPanel.CssClass = "last_consumption_panel";
            lastTotalsPanel.HeaderStyle.CssClass = "last_consumption_label";
            lastTotalsPanel.Width = new Unit(350);

            var dateTimeLabel = new ASPxLabel();
            dateTimeLabel.Width = new Unit(100, UnitType.Percentage);
            dateTimeLabel.CssClass = "last_consumption_label";

            if (objectType != ObjectType.MeasurePoint)
                lastTotalsPanel.Controls.Add(dateTimeLabel);

            if (lastTotals != null)
            {
                string lastTotalsDateTime = "Последние показания на: " + lastTotals.DateTime.ToString("dd.MM.yyyy HH:mm");
                if (objectType == ObjectType.Node)
                    dateTimeLabel.Text = lastTotalsDateTime;
                else
                    lastTotalsPanel.HeaderText = lastTotalsDateTime;

                var list = new ASPxListBox();
                list.ID = "list" + measurePoint.Id.ToString();
                list.CssClass = "last_consumption_list";
                list.Border.BorderWidth = Unit.Pixel(0);

                // true selects the totals set; for electricity it holds the same names as the
                // consumption set.
                string[] dataParameters = GetDataParameters(measurePoint.SystemType, true);
                foreach (var dataParameter in dataParameters)
                {
                    if (Array.IndexOf(measurePoint.DataParameters, dataParameter) < 0)
                        continue;

                    MeasuredParameter measuredParameter = GetMeasuredParameter(dataParameter);
                    double? value = lastTotals.GetValue(dataParameter);

                    string item = "";
                    if (value.HasValue)
                        item = string.Format("{0} = {1:N2} {2}", GetDisplayNameParameter(dataParameter), value, GetMeasureUnit(measuredParameter));
                    else
                        item = string.Format("{0} = - ", GetDisplayNameParameter(dataParameter));

                    list.Items.Add(item);
                }

                // Same 22-pixel row pitch as the consumption list, so a totals list of three rows
                // is 66 pixels high.
                list.Height = Unit.Pixel(list.Items.Count * 22);
                lastTotalsPanel.Controls.Add(list);
            }
            else
            {
                if (objectType == ObjectType.Node)
                    dateTimeLabel.Text = "Нет показаний";
                else
                    lastTotalsPanel.HeaderText = "Нет показаний";
            }

            parentPanel.Controls.Add(lastTotalsPanel);
        }

        /// <summary>
        /// Возвращает единицу измерения измеряемого параметра.
        /// </summary>
        /// <param name="measuredParameter">Измеряемый параметр точки учета.</param>
        /// <returns>Единица измерения.</returns>
        private string GetMeasureUnit(MeasuredParameter measuredParameter)
        {
            // Every value GetMeasuredParameter returns has a case here, Humidity included for
            // unmatched names, so names routed through it never reach the throwing default.
            switch (measuredParameter)
            {
                case MeasuredParameter.Humidity:
                    return "%";
                case MeasuredParameter.Temperature:
                    // The type is fully qualified because Unit at the top of this file is an alias
                    // for the web control unit type; the text shown is the enum value's
                    // description from EnumUtils.
                    return Rallatro.Utils.EnumUtils.GetDescription(Rallatro.Data.Unit.C);
                case MeasuredParameter.hvs_Vl:
                case MeasuredParameter.ColdWaterSupply:
                    return Rallatro.Utils.EnumUtils.GetDescription(Rallatro.Data.Unit.C);
                case MeasuredParameter.Mass:
                    return Rallatro.Utils.EnumUtils.GetDescription(Rallatro.Data.Unit.T);
                case MeasuredParameter.Heat:
                    return Rallatro.Utils.EnumUtils.GetDescription(Rallatro.Data.Unit.KCal);
                case MeasuredParameter.HotWaterSupply:
                    return Rallatro.Utils.EnumUtils.GetDescription(Rallatro.Data.Unit.KCal);
                case MeasuredParameter.Pressure:
                    return Rallatro.Utils.EnumUtils.GetDescription(Rallatro.Data.Unit.Bar);
                case MeasuredParameter.hvs_P1:
                    return Rallatro.Utils.EnumUtils.GetDescription(Rallatro.Data.Unit.Bar);
                case MeasuredParameter.hvs_P3:
                    return Rallatro.Utils.EnumUtils.GetDescription(Rallatro.Data.Unit.Bar);
                case MeasuredParameter.SoundSpeed:
                    return Rallatro.Utils.EnumUtils.GetDescription(Rallatro.Data.Unit.ms);
                case MeasuredParameter.Volume:
                    return Rallatro.Utils.EnumUtils.GetDescription(Rallatro.Data.Unit.m3);
                case MeasuredParameter.Active_Plus:
                    return Rallatro.Utils.EnumUtils.GetDescription(Rallatro.Data.Unit.KWh);
                case MeasuredParameter.Reactive_Plus:
                    return Rallatro.Utils.EnumUtils.GetDescription(Rallatro.Data.Unit.KVArh);
                case MeasuredParameter.WaterColumn:
                    return Rallatro.Utils.EnumUtils.GetDescription(Rallatro.Data.Unit.mWaterColumn);
                case MeasuredParameter.Time:
                    return Rallatro.Utils.EnumUtils.GetDescription(Rallatro.Data.Unit.Hour);
                default:
                    throw new ArgumentOutOfRangeException("measuredParameter", measuredParameter, "Неподдерживаемый измеряемый параметр.");
            }
        }

        /// <summary>
        /// Возвращает параметры данных в зависимости от типа системы.
        /// </summary>
        /// <param name="systemType">Тип измерительной системы.</param>
        /// <param name="isTotals">Является ли параметр последних данных показаний.</param>
        /// <returns>Параметры данных.</returns>
        private string[] GetDataParameters(SystemType systemType, bool isTotals)
        {
            // Each array lists names in row order. Callers show only the names the measure point
            // declares, so this order becomes the row order on screen and in the export.
            if (isTotals)
            {
                // Cold systems get volume and work time; electricity gets energy names with
                // suffixes 1 to 4 plus unsuffixed sums; any other system type falls through to the
                // last array of mass, volume and heat names.
                if (systemType == SystemType.Cold)
                    return new string[] { "DateTime", "V", "V_std", "WorkTime" };
                else if (systemType == SystemType.Electricity)
                    return new string[] { "DateTime", "Ap1", "An1", "Rp1", "Rn1",
                                                      "Ap2", "An2", "Rp2", "Rn2",
                                                      "Ap3", "An3", "Rp3", "Rn3",
                                                      "Ap4", "An4", "Rp4", "Rn4",
                                                      "Ap", "An", "Rp", "Rn"};
                else
                    return new string[] { "DateTime", "M_in", "M_out", "V_in", "V_out", "Q_in", "Q_out", "Q_delta", "WorkTime" };
            }
            else
            {
                // Consumption sets add temperature and pressure names to the totals sets; the
                // electricity set is identical in both branches.
                if (systemType == SystemType.Cold)
                    return new string[] { "DateTime", "T", "T_outdoor", "V", "V_std", "P", "WorkTime" };
                else if (systemType == SystemType.Electricity)
                    return new string[] { "DateTime", "Ap1", "An1", "Rp1", "Rn1",
                                                      "Ap2", "An2", "Rp2", "Rn2",
                                                      "Ap3", "An3", "Rp3", "Rn3",
                                                      "Ap4", "An4", "Rp4", "Rn4",
                                                      "Ap", "An", "Rp", "Rn"};
                else
                    return new string[] { "DateTime", "T_in", "T_out", "T_delta", "T_cw", "T_outdoor", 
                                                      "M_in", "M_out", "M_delta", 
                                                      "V_in", "V_out", "V_delta", 
                                                      "Q_in", "Q_out", "Q_delta",
                                                      "P_in", "P_out", "P_delta",
                                                      "WorkTime"};            
            }
        }

        /// <summary>
        /// Возвращает значение перечисления измеряемого параметра.
        /// </summary>
        /// <param name="parameter">Наименование параметра.</param>
        /// <returns>Параметр.</returns>
        private MeasuredParameter GetMeasuredParameter(string parameter)
        {
            // Null and empty names are rejected before the switch.
            if (parameter == null)
                throw new ArgumentNullException("parameter");
            if (parameter.Length == 0)
                throw new ArgumentException("Наименование параметра не может быть пустым.", "parameter");

            // Maps a name to the group whose unit it is printed with, for example T_cw to
            // Temperature and V_std to Volume; the n and p variants of the energy names share one
            // group each.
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
                    return MeasuredParameter.Time;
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
                    return MeasuredParameter.Active_Plus;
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
                    return MeasuredParameter.Reactive_Plus;
                default:
                    // Any name not listed falls back to Humidity, so it is printed with a percent
                    // sign.
                    return MeasuredParameter.Humidity;
            }
        }

        /// <summary>
        /// Возвращает отображаемое на форме наименования параметра.
        /// </summary>
        /// <param name="parameter">Наименование параметра.</param>
        /// <returns>Отображаемое наименования параметра.</returns>
        private string GetDisplayNameParameter(string parameter)
        {
            if (parameter == null)
                throw new ArgumentNullException("parameter");
            if (parameter.Length == 0)
                throw new ArgumentException("Наименование параметра не может быть пустым.", "parameter");

            // Maps a data name to its short label, such as Q_delta to ΔQ and Ap3 to A+ (T3).
            // Unlike GetMeasuredParameter it throws for an unknown name, so every name that passes
            // the DataParameters filter needs a case here.
            switch (parameter)
            {
                case "T_in":
                    return "T1";
                case "T_out":
                    return "T2";
                case "T_delta":
                    return "ΔT";
                case "T_cw":
                    return "Tхв";
                case "T_outdoor":
                    return "Tнв";
                case "M_in":
                    return "M1";
                case "M_out":
                    return "M2";
                case "M_delta":
                    return "ΔM";
                case "P_in":
                    return "P1";
                case "P_out":
                    return "P2";
                case "P_delta":
                    return "ΔP";
                case "P_cw":
                    return "Pхв";
                case "V_in":
                    return "V1";
                case "V_out":
                    return "V2";
                case "V_delta":
                    return "ΔV";
                case "Q_in":
                    return "Q1";
                case "Q_out":
                    return "Q2";
                case "Q_delta":
                    return "ΔQ";
                case "Ap1":
                    return "A+ (T1)";
                case "An1":
                    return "A- (T1)";
                case "Ap2":
                    return "A+ (T2)";
                case "An2":
                    return "A- (T2)";
                case "Ap3":
                    return "A+ (T3)";
                case "An3":
                    return "A- (T3)";
                case "Ap4":
                    return "A+ (T4)";
                case "An4":
                    return "A- (T4)";
                case "Rp1":
                    return "R+ (T1)";
                case "Rn1":
                    return "R- (T1)";
                case "Rp2":
                    return "R+ (T2)";
                case "Rn2":
                    return "R- (T2)";
                case "Rp3":
                    return "R+ (T3)";
                case "Rn3":
                    return "R- (T3)";
                case "Rp4":
                    return "R+ (T4)";
                case "Rn4":
                    return "R- (T4)";
                case "Ap":
                    return "∑A+";
                case "An":
                    return "∑A-";
                case "Rp":
                    return "∑R+";
                case "Rn":
                    return "∑R-";
                case "T":
                    return "T";
                case "P":
                    return "P";
                case "V":
                    return "Vраб";
                case "V_std":
                    return "Vнорм";
                case "WorkTime":
                    return "Работа";
                default:
                    throw new ArgumentOutOfRangeException("parameter", parameter, "Неподдерживаемый параметр.");
            }
        }

        /// <summary>
        /// Обработчик события выполнения действия, которое определено для пункта меню панели навигации.
        /// </summary>
        /// <param name="source">Источник события.</param>
        /// <param name="e">Данные события.</param>
        protected void navBar_ItemClick(object source, NavBarItemEventArgs e)        
        {
            // Any server-side click on a navigation item ends in an exception that names the item.
            throw new Exception(string.Format("Не реализована обработка на стороне сервера пункта панели навигации: \"{0}\"", e.Item.Name));
        }

        /// <summary>
        /// Возвращает композитный линк для экспорта данных.
        /// </summary>
        /// <param name="title">Заголовок области просмотра последних показаний.</param>
        /// <returns>Композитный линк.</returns>
        private DevExpress.XtraPrintingLinks.CompositeLink CreateCompositeLink(string title)
        {
            // The text passed in, which is the export file name text, is placed in the page
            // header.
            DevExpress.XtraPrinting.PageHeaderFooter pageHeaderFooter = new DevExpress.XtraPrinting.PageHeaderFooter();
            pageHeaderFooter.Header.Content.Add(title);

            // The composite link is built on the printingSystem field, so exportMenu_ItemClick
            // must assign a new PrintingSystem before calling this method.
            DevExpress.XtraPrintingLinks.CompositeLink compositeLink = new DevExpress.XtraPrintingLinks.CompositeLink(printingSystem);
            compositeLink.PageHeaderFooter = pageHeaderFooter;
            DevExpress.XtraPrinting.Link textLink = null;

            // Walks the top-level controls in the order they were added: labels become text links,
            // and container panels contribute their round panels. Each text link appends one entry
            // to text and one to isMeasurePointTitleFlags, and textLink_CreateDetailArea reads
            // them back by position.
            foreach (Control containerControl in lastConsumptionPanel.Controls)
            {
                if (containerControl is ASPxLabel)
                {
                    textLink = new DevExpress.XtraPrinting.Link();
                    // The heading label is flagged false; when it is the first text link, the
                    // mainTitle branch still draws it as the large title.
                    text.Add(((ASPxLabel)containerControl).Text);
                    isMeasurePointTitleFlags.Add(false);
                    textLink.CreateDetailArea += new DevExpress.XtraPrinting.CreateAreaEventHandler(textLink_CreateDetailArea);
                    compositeLink.Links.Add(textLink);
                }
                else if (containerControl is ASPxPanel)
                {
                    foreach (Control control in ((ASPxPanel)containerControl).Controls)
                    {
                        if (control is ASPxRoundPanel)
                            AddLastDataRoundPanelIntoCompositeLink(control, compositeLink);
                    }
                }
            }
            // Building the document renders the links in the order they were added, so the text
            // handler consumes its lists in that order.
            compositeLink.CreateDocument();
            return compositeLink;
        }

        /// <summary>
        /// Метод, в котором определяется содержимое раздела "Detail", формируемого данным линком,добавляем в композитный линк.
        /// </summary>
        /// <param name="control">Элемент управления последних показаний.</param>
        /// <param name="compositeLink">Композитный линк.</param>
        private void AddLastDataRoundPanelIntoCompositeLink(Control control, DevExpress.XtraPrintingLinks.CompositeLink compositeLink)
        {
            // Each round panel first adds its header as a text link. It is flagged as a measure
            // point title only in node mode, where the header holds the point's name; in measure
            // point mode the header holds a date or no-data text and prints small.
            DevExpress.XtraPrinting.Link textLink = new DevExpress.XtraPrinting.Link();
            text.Add(((ASPxRoundPanel)control).HeaderText);
            if (objectType == ObjectType.Node)
                isMeasurePointTitleFlags.Add(true);
            else
                isMeasurePointTitleFlags.Add(false);
            textLink.CreateDetailArea += new DevExpress.XtraPrinting.CreateAreaEventHandler(textLink_CreateDetailArea);
            compositeLink.Links.Add(textLink);

            // In node mode this finds the date label added by the Add...Panel methods; if no label
            // is found, no text link is added for it.
            ASPxLabel label = (ASPxLabel)FindControlByType(typeof(ASPxLabel), control);
            if (label != null)
            {
                textLink = new DevExpress.XtraPrinting.Link();
                text.Add(label.Text);
                isMeasurePointTitleFlags.Add(false);
                textLink.CreateDetailArea += new DevExpress.XtraPrinting.CreateAreaEventHandler(textLink_CreateDetailArea);
                compositeLink.Links.Add(textLink);
            }

            // A found list is printed through ListLink; without a list (the no-data case), a
            // single-space text link leaves a blank line in its place.
            ASPxListBox listBox = (ASPxListBox)FindControlByType(typeof(ASPxListBox), control);
            if (listBox != null)
            {
                // A list with no rows prints nothing, because ListLink.CreateDocument returns
                // early.
                var linkListBox = new ListLink(printingSystem);
                linkListBox.ASPxListBoxControl = listBox;
                compositeLink.Links.Add(linkListBox);
            }
            else
            {
                textLink = new DevExpress.XtraPrinting.Link();
                text.Add(" ");
                isMeasurePointTitleFlags.Add(false);
                textLink.CreateDetailArea += new DevExpress.XtraPrinting.CreateAreaEventHandler(textLink_CreateDetailArea);
                compositeLink.Links.Add(textLink);
            }
        }

        /// <summary>
        /// Ищет контрол м заданным типом в родителе.
        /// </summary>
        /// <param name="type">Тип искомого контрола.</param>
        /// <param name="parentControl">Родительский контрол.</param>
        /// <returns>Искомый контрол.</returns>
        private Control FindControlByType(Type type, Control parentControl)
        {
            // The search is depth-first, so a child's whole subtree is searched before its next
            // sibling. The match is on the exact runtime type, so derived types are not found, and
            // null means no match anywhere below parentControl.
            foreach (Control control in parentControl.Controls)
            {
                if (control.GetType() == type)
                    return control;

                Control result = FindControlByType(type, control);
                if (result != null)
                    return result;
            }
            return null;
        }

        /// <summary>
        /// Обработчик события Link.CreateDetailArea
        /// </summary>
        /// <param name="sender">Источник события.</param>
        /// <param name="e">Данные события.</param>
        private void textLink_CreateDetailArea(object sender, DevExpress.XtraPrinting.CreateAreaEventArgs e)
        {
            // Each call draws the next string in text, chosen by textIndex, so calls must come in
            // the order the links were added. The first call is drawn as an 18-point bold title in
            // a 600 by 40 box, whatever its flag.
            if (mainTitle)
            {
                e.Graph.Font = new System.Drawing.Font("Arial", 18, System.Drawing.FontStyle.Bold);
                e.Graph.DrawString(text[textIndex], System.Drawing.Color.Black, new System.Drawing.RectangleF(0, 0, 600, 40), DevExpress.XtraPrinting.BorderSide.None);
                mainTitle = false;
            }
            else if (isMeasurePointTitleFlags[textIndex])
            {
                // Flagged entries, which are measure point names in node mode, use 16 points in a
                // box 30 high.
                e.Graph.Font = new System.Drawing.Font("Arial", 16, System.Drawing.FontStyle.Regular);
                e.Graph.DrawString(text[textIndex], System.Drawing.Color.Black, new System.Drawing.RectangleF(0, 0, 600, 30), DevExpress.XtraPrinting.BorderSide.None);
            }
            else
            {
                // Everything else (dates, no-data texts and spacers) uses 12 points in a box 20
                // high.
                e.Graph.Font = new System.Drawing.Font("Arial", 12, System.Drawing.FontStyle.Regular);
                e.Graph.DrawString(text[textIndex], System.Drawing.Color.Black, new System.Drawing.RectangleF(0, 0, 600, 20), DevExpress.XtraPrinting.BorderSide.None);
            }
            // Advancing after every call keeps textIndex equal to the number of text links drawn
            // so far.
            textIndex++;
        }

        /// <summary>
        /// Обработчик события ItemClick.
        /// </summary>
        /// <param name="source">Источник события.</param>
        /// <param name="e">Данные события.</param>
        protected void exportMenu_ItemClick(object source, DevExpress.Web.MenuItemEventArgs e)
        {
            // Postback events run after Page_Load but before LoadComplete, so the panels do not
            // exist yet; calling Page_LoadComplete here builds them and sets title before the
            // export reads them.
            Page_LoadComplete(this, EventArgs.Empty);
            // Must exist before CreateCompositeLink, which hands it to the composite link and to
            // every ListLink.
            printingSystem = new DevExpress.XtraPrinting.PrintingSystem();
            // For a node titled Boiler, the name is the fixed prefix followed by "Boiler" in
            // quotes and a final period; the same text becomes the page header in the export.
            string fileName = string.Format("Последние данные потребления по \"{0}\".", title);
            DevExpress.XtraPrintingLinks.CompositeLink compositeLink = CreateCompositeLink(fileName);
            // The using blocks dispose the stream, the composite link and the printing system, in
            // reverse order, once the block is left.
            using (printingSystem)
            using (compositeLink)
            using (MemoryStream ms = new MemoryStream())
            {
                // The format string ends in a period; after invalid characters are stripped,
                // TrimEnd removes trailing periods so the extension added below follows without a
                // double dot.
                fileName = Rallatro.Utils.FileUtils.RemoveInvalidFileNameCharacters(fileName).TrimEnd('.');

                // Clears anything already buffered and turns buffering off, so the file bytes are
                // the only body content.
                Response.Clear();
                Response.Buffer = false;
                Response.Charset = "UTF-8";
                Response.ContentEncoding = System.Text.Encoding.UTF8;

                // The menu item name picks both the extension and the exporter; an unknown name
                // throws before any Content-Type is added.
                switch (e.Item.Name)
                {
                    case "pdf":
                        fileName += ".pdf";
                        Response.AppendHeader("Content-Type", "application/pdf; charset=utf-8");
                        compositeLink.PrintingSystem.ExportToPdf(ms);
                        break;
                    case "xls":
                        fileName += ".xls";
                        Response.AppendHeader("Content-Type", "application/xls; charset=utf-8");
                        compositeLink.PrintingSystem.ExportToXls(ms);
                        break;
                    case "xlsx":
                        fileName += ".xlsx";
                        Response.AppendHeader("Content-Type", "application/xlsx; charset=utf-8");
                        compositeLink.PrintingSystem.ExportToXlsx(ms);
                        break;
                    case "rtf":
                        fileName += ".rtf";
                        Response.AppendHeader("Content-Type", "application/rtf; charset=utf-8");
                        compositeLink.PrintingSystem.ExportToRtf(ms);
                        break;
                    default:
                        throw new Exception(string.Format("Не реализована обработка на стороне сервера пункта меню: \"{0}\"", e.Item.Name));
                }

                Response.AppendHeader("Content-Transfer-Encoding", "binary");

                string cdHeader;

                // IE 7 and 8 get a bare percent-encoded name, Android browsers get a quoted name
                // reduced to allowed characters, and all others get a quoted plain name plus a
                // filename* parameter with the UTF-8 percent-encoded name.
                if (Request.Browser.Browser == "IE" && (Request.Browser.Version == "7.0" || Request.Browser.Version == "8.0"))
                {
                    // http://msdn.microsoft.com/en-us/library/ie/ms535258(v=vs.85).aspx
                    cdHeader = "attachment; filename=" + Uri.EscapeDataString(fileName);
                }
                else if (Request.UserAgent != null && Request.UserAgent.ToLowerInvariant().Contains("android"))
                {
                    // Cyrillic letters, spaces and quotes are outside the allowed set, so the
                    // Cyrillic prefix of the name turns into underscores.
                    cdHeader = "attachment; filename=\"" + MakeAndroidSafeFileName(fileName) + "\"";
                }
                else
                {
                    // A space is encoded as %20 in the filename* part, while the plain filename
                    // keeps the characters as they are for clients that ignore filename*.
                    cdHeader = "attachment; filename=\"" + fileName + "\"; filename*=UTF-8''" + Uri.EscapeDataString(fileName);
                }

                Response.AddHeader("Content-Disposition", cdHeader);
                // ToArray copies the whole stream regardless of its position, so no rewind is
                // needed after exporting.
                Response.BinaryWrite(ms.ToArray());
                // Response.End stops the request, so for an export click the normal LoadComplete
                // and PreRender stages do not run.
                Response.End();
            }
        }

        /// <summary>
        /// Формирует имя файла, подходящее для Android браузеров.
        /// </summary>
        /// <param name="fileName">Имя файла, которое надо обработать.</param>
        /// <returns>Имя файла, подходящее для Android браузеров.</returns>
        private string MakeAndroidSafeFileName(string fileName)
        {
            // Each character not in AndroidAllowedChars becomes an underscore and the length is
            // kept, so "a b(1).pdf" becomes "a_b(1).pdf".
            var safe = fileName.ToCharArray();
            for (int i = 0; i < safe.Length; i++)
            {
                if (!AndroidAllowedChars.ContainsKey(safe[i]))
                    safe[i] = '_';
            }
            return new string(safe);
        }
        /// <summary>
        /// Parallel lists filled while the composite link is assembled: entry i is the text of the
        /// i-th text link and whether it is drawn as a measure point title. They belong to the page
        /// instance, so they start empty on each request.
        /// </summary>
        private System.Collections.Generic.List<string> text = new System.Collections.Generic.List<string>();
        private System.Collections.Generic.List<bool> isMeasurePointTitleFlags = new System.Collections.Generic.List<bool>();
        /// <summary>
        /// Position of the next text link to draw; textLink_CreateDetailArea advances it once per
        /// call.
        /// </summary>
        private int textIndex = 0;
        /// <summary>
        /// True until the first text link is drawn, which then gets the title font.
        /// </summary>
        private bool mainTitle = true;

        #region Constants

        /// <summary>
        /// Строка содержит символы, которые разрешены для имени файла в Android браузерах.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<char, char> AndroidAllowedChars =
            "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ._-+,@£$€!½§~'=()[]{}0123456789"
                .ToDictionary(c => c);
        #endregion

        /// <summary>
        /// Класс ListLink - расширение класса DevExpress.XtraPrinting.Link для ASPxListBox
        /// </summary>
        public class ListLink: DevExpress.XtraPrinting.Link
        {
            /// <summary>
            /// Свойство ASPxListBoxControl (альтернативный вариант создания ListLink)
            /// </summary>     
            public DevExpress.Web.ASPxListBox ASPxListBoxControl
            {
                get
                {
                    return this.listBox;
                }
                set
                {
                    // Must be set before the document is built; while it is null, CreateDocument
                    // emits nothing.
                    this.listBox = value;
                }
            }

            /// <summary>
            /// Объект контрола ListBoxControl  
            /// </summary>    
            private DevExpress.Web.ASPxListBox listBox = null;

            /// <summary>
            /// Конструктор - создает объект ListLink из заданного объекта IContainer
            /// </summary>    
            public ListLink(System.ComponentModel.IContainer container) : base(container) { }

            /// <summary>
            /// Конструктор без параметров
            /// </summary>    
            public ListLink() { }

            /// <summary>
            /// Конструктор - создает объект ListLink из заданного объекта PrintingSystem.
            /// </summary>    
            public ListLink(DevExpress.XtraPrinting.PrintingSystem ps)
                : base(ps)
            {
            }

            /// <summary>
            /// Skips building when no list is set or the list has no rows, so the composite
            /// document gets no block for it; otherwise the base class builds the document, which
            /// calls CreateDetail and CreateDetailFooter.
            /// </summary>
            public override void CreateDocument(DevExpress.XtraPrinting.PrintingSystem ps)
            {
                if (this.listBox == null)
                    return;

                if (this.listBox.Items.Count == 0)
                    return;

                DevExpress.XtraPrinting.BrickGraphics gr = ps.Graph;
                base.CreateDocument(ps);
            }

            protected override void CreateDetail(DevExpress.XtraPrinting.BrickGraphics gr)
            {
                // NoWrap keeps each row on one line, and LineLimit lays out only whole lines, so
                // text wider than 350 is cut off instead of wrapped.
                gr.StringFormat = new DevExpress.XtraPrinting.BrickStringFormat(System.Drawing.StringFormatFlags.NoWrap | System.Drawing.StringFormatFlags.LineLimit);
                // Near line alignment puts the text at the top of its row box.
                gr.StringFormat = gr.StringFormat.ChangeLineAlignment(System.Drawing.StringAlignment.Near);
                // Row i is drawn in a 350 by 22 box at y = i × 22, so the fourth row starts at 66;
                // these sizes match the panel width and list height used on screen.
                for (int i = 0; i < this.listBox.Items.Count; i++)
                    gr.DrawString(this.listBox.Items[i].Text, gr.ForeColor, new System.Drawing.RectangleF(0, i * 22, 350, 22), DevExpress.XtraPrinting.BorderSide.None);
            }

            protected override void CreateDetailFooter(DevExpress.XtraPrinting.BrickGraphics gr)
            {
                // Marks the bricks drawn next as detail footer content.
                gr.Modifier = DevExpress.XtraPrinting.BrickModifier.DetailFooter;
                // A 50-high empty brick leaves space between a list and the next block in the
                // export.
                gr.DrawEmptyBrick(new System.Drawing.RectangleF(0, 0, 350, 50));
            }
        }
    }
}
