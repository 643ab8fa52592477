/*
 * Builds and handles a popup form for entering meter readings for one room. Initialize stores the
 * room and fills the table with a header row and one row per meter of the room. ElectroSnt meters
 * get two masked boxes, one per tariff, and every other meter gets one. The click handler finds
 * each meter's boxes again by IDs built from the meter Id, saves positive readings through
 * SetTotals, clears the boxes and hides the popup. It depends on selectedRoom and the boxes that
 * Initialize set up during the same request.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Web;
using Rallatro.Communal;
using Rallatro.TransitionModel;
using Rallatro.Web.Client;

namespace Rallatro.Web
{
    public class InputCounterTotalsWindow : UserControl
    {
        /// <summary>
        /// Set only by Initialize and read by the click handler; the field is not kept between
        /// requests, so it holds only what Initialize stored in the current one.
        /// </summary>
        private Room selectedRoom;

        protected ASPxPopupControl inputTotalsPopup;
        protected ASPxPanel commonPanel;
        protected Table inputTotalsTable;
        protected ASPxButton cancelButton;
        protected ASPxButton inputButton;

        #region Инициализация формы ...

        /// <summary>
        ///  Функция вызывается при Init страницы
        /// </summary>
        protected void Page_Init(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {//проверяем наличие на странице всех контроллов
                // When the check returns false, the handler returns at once.
                if (!ExistControlChecker.CheckExistAndRedirectToErrorPage(this.Page, new String[] { "inputTotalsPopup", "commonPanel", "inputTotalsTable",
                    "cancelButton", "inputButton" })) return;
            }
        }

        protected void Page_PreRender(object sender, EventArgs e)
        {
            // Nothing is done while MainMaster reports that it is terminating.
            if (MainMaster.IsTerminating) return;

            if (!IsPostBack) SetDefaultParams();
        }

        /// <summary>
        /// Загрузка параметров по умолчанию
        /// </summary>
        private void SetDefaultParams()
        {
        }
        #endregion

        #region Проверка введённых значений ...

        private Boolean ValidateInputData()
        {
            return true;
        }

        #endregion

        public void Initialize(Room room)
        {
            selectedRoom = room;

            // заполнение таблицы приборов, через которые ведется подсчет
            AddHeaderTotals(inputTotalsTable);
            // Each meter adds one row whose box IDs carry its Id, e.g. Id 42 gives
            // value1TextBox_42 and, for ElectroSnt, value2TextBox_42.
            foreach (Rallatro.Core.NodeEquipment counter in room.Counters)
                AddRowInputTotals(inputTotalsTable, counter);
        }


        /// <summary>
        /// Добавить заголовок таблицы с приборами учета
        /// </summary>
        private void AddHeaderTotals(Table table)
        {
            TableHeaderCell cell;
            TableHeaderRow row = new TableHeaderRow();

            // Five columns: an untitled label column, a 10-wide spacer, the number, another spacer
            // and the reading.
            cell = new TableHeaderCell();
            row.Cells.Add(cell);

            cell = new TableHeaderCell();
            cell.Width = 10;
            row.Cells.Add(cell);

            cell = new TableHeaderCell();
            cell.Text = "Номер";
            cell.HorizontalAlign = HorizontalAlign.Right;
            row.Cells.Add(cell);

            cell = new TableHeaderCell();
            cell.Width = 10;
            row.Cells.Add(cell);

            cell = new TableHeaderCell();
            cell.Text = "Показание";
            cell.HorizontalAlign = HorizontalAlign.Right;
            row.Cells.Add(cell);

            table.Rows.Add(row);
        }

        /// <summary>
        /// Добавить строку таблицы с приборами учета
        /// </summary>
        private void AddRowInputTotals(Table table, Rallatro.Core.NodeEquipment counter)
        {
            TableCell cell;
            TableRow row = new TableRow();

            cell = new TableCell();
            // ElectroSnt labels add the lines Тариф 1 and Тариф 2 beside the two boxes, while
            // other meters get a plain title with a colon.
            if (counter.Model.SystemTypes == SystemType.ElectroSnt)
                cell.Text = "<div class='totals_text'>" + counter.Model.Title +
                    "<br/><div style='margin-left: 20px;' >Тариф 1:<br/>Тариф 2:</div></div>";
            else
                cell.Text = counter.Model.Title + ":";
            row.Cells.Add(cell);

            cell = new TableCell();
            cell.Width = 10;
            row.Cells.Add(cell);

            cell = new TableCell();
            // The two padding lines give the serial number the same height as the two-tariff
            // label.
            if (counter.Model.SystemTypes == SystemType.ElectroSnt)
                cell.Text = "<div class='totals_text'>" + counter.SerialNumber +
                    "<br/>&nbsp;<br/>&nbsp;</div>";
            else
                cell.Text = counter.SerialNumber;
            row.Cells.Add(cell);

            cell = new TableCell();
            cell.Width = 10;
            row.Cells.Add(cell);

            cell = new TableCell();
            cell.Width = 50;

            // Первый тариф или итоги
            ASPxTextBox textBox1 = new ASPxTextBox();
            // The click handler rebuilds this ID string to find the box, so both places must use
            // the same format.
            textBox1.ID = "value1TextBox_" + counter.Id;
            textBox1.ClientInstanceName = "value1TextBox_" + counter.Id;
            textBox1.Width = 70;
            textBox1.HorizontalAlign = HorizontalAlign.Right;
            // The mask allows up to seven integer digits and up to three decimals.
            textBox1.MaskSettings.Mask = "<0..9999999g>.<0..999>";
            textBox1.ValidationSettings.Display = Display.None;
            cell.Controls.Add(textBox1);

            // Only ElectroSnt meters get a second box, so for the others the click handler finds
            // none and calls the single-value SetTotals.
            if (counter.Model.SystemTypes == SystemType.ElectroSnt)
            {
                // Разделитель
                Literal lit = new Literal();
                lit.Text = "<div style='height: 4px;'>&nbsp;</div>";
                cell.Controls.Add(lit);

                // Второй тариф
                ASPxTextBox textBox2 = new ASPxTextBox();
                textBox2.ID = "value2TextBox_" + counter.Id;
                textBox2.ClientInstanceName = "value2TextBox_" + counter.Id;
                textBox2.Width = 70;
                textBox2.HorizontalAlign = HorizontalAlign.Right;
                textBox2.MaskSettings.Mask = "<0..9999999g>.<0..999>";
                textBox2.ValidationSettings.Display = Display.None;
                // Bottom alignment keeps both boxes in line with the tariff lines of the label.
                cell.VerticalAlign = VerticalAlign.Bottom;
                cell.Controls.Add(textBox2);
            }

            row.Cells.Add(cell);

            table.Rows.Add(row);
        }

        /// <summary>
        /// Обработка нажания на кнопку ввода данных
        /// </summary>
        protected void inputButton_Click(object sender, EventArgs e)
        {
            foreach (Rallatro.Core.NodeEquipment counter in selectedRoom.Counters)
            {
                Control textBox1 = commonPanel.FindControl("value1TextBox_" + counter.Id);
                // This is null for meters without a second tariff.
                Control textBox2 = commonPanel.FindControl("value2TextBox_" + counter.Id);

                if (textBox1 != null)
                {
                    // A null Value converts to 0, which fails the positive check below, so that
                    // meter is not saved.
                    Single totalValue1 = Convert.ToSingle(((ASPxTextBox)textBox1).Value);
                    // The second tariff is saved only when the first value is positive; a zero
                    // first value skips the meter even if the second box is filled.
                    if (totalValue1 > 0)
                    {
                        try
                        {
                            if (textBox2 != null)
                            {
                                Single totalValue2 = Convert.ToSingle(((ASPxTextBox)textBox2).Value);
                                counter.SetTotals(totalValue1, totalValue2);
                            }
                            else
                                counter.SetTotals(totalValue1);
                        }
                        catch (Rallatro.RallatroException ex)
                        {
                            MessageWindow.ShowErrorMessage(String.Format("Ошибка ввода показаний по \"{0}\".\r\n\r\n{1}", counter.ToString(), ex.Message));
                            textBox1.Focus();
                            return;
                        }
                    }
                }

                // очистка полей
                if (textBox1 != null) ((ASPxTextBox)textBox1).Text = "";
                if (textBox2 != null) ((ASPxTextBox)textBox2).Text = "";
            }

            // The popup is hidden only after every meter has been handled without an error.
            inputTotalsPopup.ShowOnPageLoad = false;
        }
    }
}
