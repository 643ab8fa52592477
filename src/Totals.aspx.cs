/*
 * Shows a tenant the meter readings of one room for a chosen month. Page_Load checks the tenant
 * permission and, on the first request, fills the room list from every House node, builds a
 * four-month period menu and selects defaults. It then loads the selected room with its counters
 * into selectedRoom and passes that room to the input window. Page_LoadComplete reads selectedRoom
 * and builds the readings table: a header row, then one row per counter with start, end and
 * difference values for the month chosen in the period menu.
 */
using System;
using System.Linq;
using System.Web.UI.WebControls;

using DevExpress.Web;

using Rallatro.Communal;
using Rallatro.Controls;
using Rallatro.Core;
using Rallatro.Administration;
using Rallatro.Data;
using Rallatro.Utils;
using Rallatro.Web.Client;

namespace Rallatro.Web
{
    public partial class Totals : BasePage
    {
        private static readonly string CLASS_NAME = typeof(Totals).FullName;
        /// <summary>
        /// The month chosen in the period menu. Item names are stored as yyyyMM, so "202403" parses
        /// to 1 March 2024.
        /// </summary>
        private DateTime selectedDate
        {
            get { return DateTime.ParseExact(periodMenu.SelectedItem.Name, "yyyyMM", null); }
        }

        /// <summary>
        /// Looked up on each access inside the panel of the navigation bar's first group, so it
        /// depends on the control IDs "panel" and "roomsListBox".
        /// </summary>
        private ASPxListBox roomsListBox
        {
            get
            {
                ASPxPanel roomsPanel = (ASPxPanel)navBar.Groups[0].FindControl("panel");
                return (ASPxListBox)roomsPanel.FindControl("roomsListBox");
            }
        }
        /// <summary>
        /// Set in Page_Load and read by Page_LoadComplete, so Load must finish before the totals
        /// are shown.
        /// </summary>
        private Room selectedRoom;

        protected void Page_Init(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                if (!ExistControlChecker.CheckExistAndRedirectToErrorPage(Page, "InputTotalsWindow", "periodMenu", "totalsPanel", "navBar")) return;
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Without the tenant permission, an account limited to the tenant office is also
            // logged out before the error redirect.
            if (!SessionContext.Server.IsPermissionGranted(AccessRight.TenantAccess))
            {
                if (SessionContext.Server.Accounts.Current.TenantOfficeOnly) Authorization.Logout();
                Redirect.ToErrorPage("Учетная запись не обладает разрешением \"Личный кабинет жильца\", обратитесь к администратору.");
                return;
            }

            // The handler is attached on every request because dynamically added event handlers do
            // not persist across postbacks.
            roomsListBox.SelectedIndexChanged += roomsListBox_SelectedIndexChanged;
            // Rooms are added only on the first request.
            if (!IsPostBack) FillRooms();

            // Stops when the master page reports it is terminating, before the menu is set up and
            // the room is loaded.
            if (MainMaster.IsTerminating) return;
            if (!IsPostBack) InitializePeriodMenu();

            // Defaults are set after both lists are filled: the first period item and the first
            // room.
            if (!IsPostBack) SetDefaultParams();
            // On postbacks the selection comes from the posted list box. Having no selected room
            // is treated as an error.
            if (roomsListBox.SelectedItem == null) throw new Exception("Помещение не было выбрано");

            // Item values hold the room Id as text, as added in FillRooms.
            int roomId = Convert.ToInt32(roomsListBox.SelectedItem.Value);
            try
            {
                // Counters are requested together with the room so that ShowTotals can iterate
                // them.
                selectedRoom = SessionContext.Server.Rooms.GetById(
                    roomId,
                    RoomInfoFlags.Counters
                );
            }
            catch (RallatroException ex)
            {
                // A server error redirects with its message instead of showing the page.
                Redirect.ToErrorPage(ex.Message);
                return;
            }

            if (selectedRoom == null) throw new Exception("Не удалось получить помещение по идентификатору.");
            // The input window is bound to the same room whose totals are shown.
            InputTotalsWindow.Initialize(selectedRoom);
        }

        protected void Page_LoadComplete(object sender, EventArgs e)
        {
            //Получить все необходимые данные о счетчиках, включая показания и отбразить на странице
            ShowTotals(selectedRoom);
        }

        protected void Page_PreRender(object sender, EventArgs e)
        {
            MainMaster.RegisterIncludeScript("/Include/Totals.js");
            MainMaster.RegisterIncludeScript("/Include/InputCounterTotalsWindow.js");
        }

        private void SetDefaultParams()
        {
            // Item 0 is the current month, because InitializePeriodMenu adds it first.
            periodMenu.Items[0].Selected = true;
            // The guard covers an empty list left by FillRooms.
            if (roomsListBox.Items.Count > 0) roomsListBox.Items[0].Selected = true;
        }

        private void FillRooms()
        {
            // Only House nodes add rooms. Other node types are skipped.
            Node[] nodes = SessionContext.Server.Nodes.GetList();
            foreach (Node nd in nodes)
            {
                House house = nd as House;

                if (house == null)
                    continue;

                // Refreshes the house with FullRooms before its Rooms are read.
                house.Refresh(NodeInfoFlags.FullRooms);

                Room[] rooms = house.Rooms.Select(room => room).ToArray();
                // Rooms within each house are sorted by title with
                // SortUtils.NaturalCompareStrings. Houses keep the order of the node list.
                Array.Sort(
                    rooms,
                    delegate(Room room1, Room room2) { return SortUtils.NaturalCompareStrings(room1.Title, room2.Title); }
                );
                // The text is "address - room title", and the value is the room Id string that
                // Page_Load parses back.
                foreach (Room rm in rooms)
                    roomsListBox.Items.Add(house.Address + " - " + rm.Title, rm.Id.ToString());
            }
            if (roomsListBox.Items.Count == 0)
            {
                Redirect.ToErrorPage("Для учетной записи нет доступных помещений, обратитесь к администратору.");
            }
        }

        /// <summary>
        /// Adds the current month and the three before it, newest first. The text is the month name
        /// and year, and the name is yyyyMM for selectedDate. AddMonths clamps the day, so 31 March
        /// minus one month gives 28 or 29 February, which is still the intended month.
        /// </summary>
        private void InitializePeriodMenu()
        {
            DateTime cDate = DateTime.Today;
            DateTime m1Date = DateTime.Today.AddMonths(-1);
            DateTime m2Date = DateTime.Today.AddMonths(-2);
            DateTime m3Date = DateTime.Today.AddMonths(-3);
            periodMenu.Items.Add(cDate.ToString("MMMM yyyy"), cDate.ToString("yyyyMM"));
            periodMenu.Items.Add(m1Date.ToString("MMMM yyyy"), m1Date.ToString("yyyyMM"));
            periodMenu.Items.Add(m2Date.ToString("MMMM yyyy"), m2Date.ToString("yyyyMM"));
            periodMenu.Items.Add(m3Date.ToString("MMMM yyyy"), m3Date.ToString("yyyyMM"));
        }

        private void ShowTotals(Room room)
        {
            // With counters, the caption is cleared, the input button is shown and a header row is
            // added. Without counters, only the caption explains the empty table.
            if (room.Counters.Length > 0)
            {
                totalsTable.Caption = "";
                inputTotalsButton.Visible = true;

                AddHeaderTotals(totalsTable);
            }
            else
            {
                totalsTable.Caption = "Помещение не содержит счетчиков.";
                inputTotalsButton.Visible = false;
            }

            // Enabled follows the entry permission, independently of whether the button is
            // visible.
            inputTotalsButton.Enabled = SessionContext.Server.IsPermissionGranted(AccessRight.ManagePersonalCounterEntry);
            totalsPanel.HeaderText = "Показания за: " + selectedDate.ToString("MMMM yyyy");

            foreach (NodeEquipment eq in room.Counters)
            {
                // Totals are requested per counter for the year and month of selectedDate, and
                // each counter produces one row.
                CounterReportingMonthTotals totals = eq.GetTotalsForReportingMonth(selectedDate.Year, selectedDate.Month);
                AddRowTotals(totalsTable, eq, totals);
            }
        }

        /// <summary>
        /// Builds nine header cells: an untitled name column, then number, start, end and
        /// difference columns, each preceded by a 10-wide spacer cell. AddRowTotals follows the
        /// same layout.
        /// </summary>
        private void AddHeaderTotals(Table table)
        {

            TableHeaderCell hcell;
            TableHeaderRow trhead = new TableHeaderRow();

            hcell = new TableHeaderCell();
            trhead.Cells.Add(hcell);

            hcell = new TableHeaderCell();
            hcell.Width = 10;
            trhead.Cells.Add(hcell);

            hcell = new TableHeaderCell();
            hcell.Text = "Номер";
            hcell.HorizontalAlign = HorizontalAlign.Right;
            trhead.Cells.Add(hcell);

            hcell = new TableHeaderCell();
            hcell.Width = 10;
            trhead.Cells.Add(hcell);

            hcell = new TableHeaderCell();
            hcell.Text = "На начало";
            hcell.HorizontalAlign = HorizontalAlign.Right;
            trhead.Cells.Add(hcell);

            hcell = new TableHeaderCell();
            hcell.Width = 10;
            trhead.Cells.Add(hcell);

            hcell = new TableHeaderCell();
            hcell.Text = "На конец";
            hcell.HorizontalAlign = HorizontalAlign.Right;
            trhead.Cells.Add(hcell);

            hcell = new TableHeaderCell();
            hcell.Width = 10;
            trhead.Cells.Add(hcell);

            hcell = new TableHeaderCell();
            hcell.Text = "Разница";
            hcell.HorizontalAlign = HorizontalAlign.Right;
            trhead.Cells.Add(hcell);

            table.Rows.Add(trhead);
        }

        /// <summary>
        /// Row cells match the header cells one for one. Electric counters show two lines per
        /// value, tariff 1 from Value1 and tariff 2 from Value2. Other counters show only Value1.
        /// All values use three decimals.
        /// </summary>
        private void AddRowTotals(Table table, NodeEquipment counter, CounterReportingMonthTotals totals)
        {
            TableCell cell;
            TableRow tr = new TableRow();

            //название
            cell = new TableCell();
            string measureUnit = "";
            // The unit depends on the system type: Heat gives Гкал, Electro gives кВт*ч, and any
            // other type gives м³.
            if (counter.Model.SystemTypes == SystemType.Heat)
                measureUnit = "Гкал";
            else if (counter.Model.SystemTypes == SystemType.Electro)
                measureUnit = "кВт*ч";
            else
                measureUnit = "м³";

            if (counter.Model.SystemTypes == SystemType.Electro)
            {
                // The model title is on the first line and the two tariff labels are below it, so
                // the value cells begin with a line break to line up with the labels.
                cell.Text = "<div class='totals_text'>" + counter.Model.Title +
                    "<br/><div style='margin-left: 20px;' >Тариф 1, " + measureUnit + ":" +
                    "<br/>Тариф 2, " + measureUnit + ":</div></div>";
            }
            else
                cell.Text = counter.Model.Title + ", " + measureUnit + ":";

            tr.Cells.Add(cell);

            cell = new TableCell();
            cell.Width = 10;
            tr.Cells.Add(cell);

            //номер
            cell = new TableCell();
            // For electric counters, two non-breaking blank lines give the number cell the same
            // three-line height.
            if (counter.Model.SystemTypes == SystemType.Electro)
                cell.Text = "<div class='totals_text'>" + counter.SerialNumber + "<br/>&nbsp;<br/>&nbsp;</div>";
            else
                cell.Text = counter.SerialNumber;
            tr.Cells.Add(cell);

            cell = new TableCell();
            cell.Width = 10;
            tr.Cells.Add(cell);

            //value start
            cell = new TableCell();
            cell.HorizontalAlign = HorizontalAlign.Right;
            // A missing start reading shows "-" with a no-data tooltip. Otherwise the tooltip
            // gives the reading's timestamp.
            if (totals.StartTotals != null)
            {
                if (counter.Model.SystemTypes == SystemType.Electro)
                    cell.Text = "<div class='totals_text'><br/>" + totals.StartTotals.Value1.ToString("f3") +
                        "<br/>" + totals.StartTotals.Value2.ToString("f3") + "</div>";
                else
                    cell.Text = totals.StartTotals.Value1.ToString("f3");
                cell.ToolTip = "Значение на: " + totals.StartTotals.Date.ToString("dd.MM.yy HH:mm:ss");
            }
            else
            {
                cell.Text = "-";
                cell.ToolTip = "Нет данных";
            }
            tr.Cells.Add(cell);

            cell = new TableCell();
            cell.Width = 10;
            tr.Cells.Add(cell);

            //value end
            cell = new TableCell();
            cell.HorizontalAlign = HorizontalAlign.Right;
            // The end reading follows the same rules as the start reading.
            if (totals.EndTotals != null)
            {
                if (counter.Model.SystemTypes == SystemType.Electro)
                    cell.Text = "<div class='totals_text'><br/>" + totals.EndTotals.Value1.ToString("f3") +
                        "<br/>" + totals.EndTotals.Value2.ToString("f3") + "</div>";
                else
                    cell.Text = totals.EndTotals.Value1.ToString("f3");
                cell.ToolTip = "Значение на: " + totals.EndTotals.Date.ToString("dd.MM.yy HH:mm:ss");
            }
            else
            {
                cell.Text = "-";
                cell.ToolTip = "Нет данных";
            }
            tr.Cells.Add(cell);

            cell = new TableCell();
            cell.Width = 10;
            tr.Cells.Add(cell);

            //value difference
            cell = new TableCell();
            cell.HorizontalAlign = HorizontalAlign.Right;
            // The difference needs both readings. For example, start 120.500 and end 135.250 give
            // 14.750. For electric counters each tariff is subtracted separately.
            if (totals.StartTotals != null && totals.EndTotals != null)
            {
                if (counter.Model.SystemTypes == SystemType.Electro)
                    cell.Text = "<div class='totals_text'><br/>" + (totals.EndTotals.Value1 - totals.StartTotals.Value1).ToString("f3") +
                        "<br/>" + (totals.EndTotals.Value2 - totals.StartTotals.Value2).ToString("f3") + "</div>";
                else
                    cell.Text = (totals.EndTotals.Value1 - totals.StartTotals.Value1).ToString("f3");
                cell.ToolTip = string.Format("Потребление за период с: {0} по: {1}", totals.StartTotals.Date.ToString("dd.MM.yy HH:mm:ss"), totals.EndTotals.Date.ToString("dd.MM.yy HH:mm:ss"));
            }
            else
            {
                cell.Text = "-";
                cell.ToolTip = "Нет данных";
            }
            tr.Cells.Add(cell);

            table.Rows.Add(tr);
        }

        /// <summary>
        /// Does nothing on the server.
        /// </summary>
        protected void navBar_ItemClick(object source, NavBarItemEventArgs e)
        {
        }

        /// <summary>
        /// Does nothing. A new room selection takes effect because Page_Load reads the posted
        /// selected item.
        /// </summary>
        private void roomsListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
        }
    }
}
