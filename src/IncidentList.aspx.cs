/*
 * Shows a grid of incidents for a date range (last week, last month or a chosen period) or only
 * the new ones, optionally narrowed to one node group. The range bounds live in ViewState, so they
 * survive postbacks. Each request checks the view permission and wires the apply button in
 * Page_Load. The ASP.NET lifecycle raises the button's click after Load and before LoadComplete,
 * so a newly applied range is already stored when Page_LoadComplete queries the server and rebinds
 * the grid. Grid handlers add importance and closed-state icons, natural string sorting, filter
 * captions and date-only text.
 */
using System;
using System.Web.UI.WebControls;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;
using DevExpress.Web;
using Rallatro.Diag;
using Rallatro.Utils;
using Rallatro.Web.Client;

namespace Rallatro.Web
{
    public partial class IncidentList : BasePage
    {
        private ASPxRadioButton weekRadioButton
        {
            // Each access searches the first group of paramsBar for "panel" and then for the named
            // control. A missing control gives null, and the cast to the DevExpress type does not
            // throw on null.
            get { return (ASPxRadioButton)(((ASPxPanel)paramsBar.Groups[0].FindControl("panel")).FindControl("weekRadioButton")); }
        }

        private ASPxRadioButton monthRadioButton
        {
            get { return (ASPxRadioButton)(((ASPxPanel)paramsBar.Groups[0].FindControl("panel")).FindControl("monthRadioButton")); }
        }

        private ASPxRadioButton periodRadioButton
        {
            get { return (ASPxRadioButton)(((ASPxPanel)paramsBar.Groups[0].FindControl("panel")).FindControl("periodRadioButton")); }
        }

        private ASPxRadioButton newRadioButton
        {
            get { return (ASPxRadioButton)(((ASPxPanel)paramsBar.Groups[0].FindControl("panel")).FindControl("newRadioButton")); }
        }

        private ASPxDateEdit startDateEdit
        {
            get { return (ASPxDateEdit)(((ASPxPanel)paramsBar.Groups[0].FindControl("panel")).FindControl("startDateEdit")); }
        }

        private ASPxDateEdit endDateEdit
        {
            get { return (ASPxDateEdit)(((ASPxPanel)paramsBar.Groups[0].FindControl("panel")).FindControl("endDateEdit")); }
        }

        private ASPxButton applyButton
        {
            get { return (ASPxButton)(((ASPxPanel)paramsBar.Groups[0].FindControl("panel")).FindControl("applyButton")); }
        }

         private DateTime startDate
        {
            // Unboxing from ViewState means reading before the first assignment throws. On the
            // first request SetDefaultParams assigns the value before Page_LoadComplete reads it.
            set { ViewState["StartDate"] = value; }
            get { return (DateTime)ViewState["StartDate"]; }
        }

         private DateTime endDate
        {
            set { ViewState["EndDate"] = value; }
            get { return (DateTime)ViewState["EndDate"]; }
        }

        protected void Page_Init(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                // Checked only on the first request, when the helper's false result ends Page_Init
                // early.
                if (!ExistControlChecker.CheckExistAndRedirectToErrorPage(
                    this,
                    "popupMenu",
                    "toolbox", "nodeGroupList",
                    "contingencyGrid", "contingencyNavBar",
                    "paramsBar", "panel", "newRadioButton", "weekRadioButton", "monthRadioButton", "periodRadioButton", "startDateEdit", "endDateEdit", "applyButton")) return;
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!SessionContext.Server.IsOperationAllowed(OperationID.DataBrowserView))
            {
                Redirect.ToErrorPage(@"Учетная запись не обладает разрешением ""Просмотр нештатных ситуаций"", обратитесь к администратору.");
                return;
            }

            // Event wiring done in code is not kept across postbacks. It is attached on every load
            // so the click event, raised after Load, reaches the handler.
            applyButton.Click += new EventHandler(applyButton_Click);
        }

        protected void Page_LoadComplete(object sender, EventArgs e)
        {
            if (!IsPostBack) SetDefaultParams();

            FillNodeGroupList();

            // The new-incidents mode ignores the stored dates completely.
            if (newRadioButton.Checked)
            {
                if (nodeGroupList.Value == null)
                    contingencyGrid.DataSource = SessionContext.Server.Incidents.GetListNew();
                else
                    contingencyGrid.DataSource = SessionContext.Server.Incidents.GetListNewByNodeGroup((int)nodeGroupList.Value);
            }
            else
            {
                // The end bound is pushed to the last second of its day. For example, an end date
                // of 10.03 becomes 10.03 23:59:59, so incidents from that day are included.
                if (nodeGroupList.Value == null)
                    contingencyGrid.DataSource = SessionContext.Server.Incidents.GetList(startDate, endDate.Date.Add(new TimeSpan(23, 59, 59)));
                else
                    contingencyGrid.DataSource = SessionContext.Server.Incidents.GetListByNodeGroup(startDate, endDate.Date.Add(new TimeSpan(23, 59, 59)), (int)nodeGroupList.Value);
            }

            // The data source is not persisted, so the grid is rebound on every request, postbacks
            // included.
            contingencyGrid.DataBind();
        }

        protected void Page_PreRender(object sender, EventArgs e)
        {
            MainMaster.RegisterIncludeScript(@"/Include/IncidentList.js");

            if (!IsPostBack)
            {
                // The first row is selected only on the initial load, so a user's selection is not
                // reset on postbacks.
                if (contingencyGrid.VisibleRowCount > 0) contingencyGrid.Selection.SelectRow(0);
            }
        }

        private void applyButton_Click(object sender, EventArgs e)
        {
            // An invalid period leaves the stored dates unchanged, so the grid keeps showing the
            // previous range.
            if (!ValidateInputData()) return;

            InitializeParams();
        }

        /// <summary>
        /// Derives the stored range from whichever radio button is checked. With today as the 15th,
        /// week gives 8th to 15th. For month, AddMonths clamps the day, so 31 March gives 28 or 29
        /// February. With only newRadioButton checked, no branch runs and the earlier dates stay.
        /// </summary>
        private void InitializeParams()
        {
            if (weekRadioButton.Checked)
            {
                startDate = DateTime.Today.AddDays(-7);
                endDate = DateTime.Today;
            }
            else if (monthRadioButton.Checked)
            {
                startDate = DateTime.Today.AddMonths(-1);
                endDate = DateTime.Today;
            }
            else if (periodRadioButton.Checked)
            {
                startDate = startDateEdit.Date;
                endDate = endDateEdit.Date;
            }

            // In every mode other than an explicit period, new included, the range is copied into
            // the editors. The editors are then disabled on the client, so they show the range but
            // cannot change it.
            if (!periodRadioButton.Checked)
            {
                startDateEdit.Date = startDate;
                endDateEdit.Date = endDate;
                startDateEdit.ClientEnabled = false; endDateEdit.ClientEnabled = false;
            }
            else
            {
                startDate = startDateEdit.Date; endDate = endDateEdit.Date;
            }
        }

        private void SetDefaultParams()
        {
            // The three-day default must be set before InitializeParams runs. When no preset
            // branch matches, InitializeParams reads and displays these values rather than
            // replacing them.
            startDate = DateTime.Today.AddDays(-3); endDate = DateTime.Today;
            startDateEdit.ClientEnabled = false; endDateEdit.ClientEnabled = false;
            InitializeParams();
        }

        private bool ValidateInputData()
        {
            // Equal dates pass the check, because the whole of the end day is included later.
            if (startDateEdit.Date > endDateEdit.Date)
            {
                MessageWindow.ShowErrorMessage("Период задан неверно. Проверьте правильность задания периода.");
                return false;
            }

            return true;
        }

        private void FillNodeGroupList()
        {
            // Refilled on every request, just before the grid query reads the selected value.
            nodeGroupList.DataSource = SessionContext.Server.NodeGroups.GetList();
            nodeGroupList.DataBind();
        }

        #region contingencyGrid event handlers

        protected void contingencyGrid_HtmlRowCreated(object sender, ASPxGridViewTableRowEventArgs e)
        {
            if (MainMaster.IsTerminating) return;
            // Header, group and footer rows have no incident values, so only data rows with a real
            // visible index get icons.
            if (e.RowType != GridViewRowType.Data) return;
            if (e.VisibleIndex < 0) return;

            // The row values are cast straight to the incident enum and to bool.
            SetCellImageForImportance(e.VisibleIndex, (IncidentImportance)e.GetValue("Importance"));
            SetCellImageForIsClosed(e.VisibleIndex, (bool)e.GetValue("IsClosed"));
        }

        private void SetCellImageForImportance(int visibleIndex, IncidentImportance importance)
        {
            string imageUrl = Images.GetImageUrlForIncidentImportance(importance);
            SetCellImage(visibleIndex, "importanceImage", imageUrl, EnumUtils.GetDescription(importance));
        }

        private void SetCellImageForIsClosed(int visibleIndex, bool isClosed)
        {
            string imageUrl = Images.GetImageUrlForBoolValue(isClosed);
            SetCellImage(visibleIndex, "isClosedImage", imageUrl, "");
        }

        /// <summary>
        /// Finds the named image in the row's cell template. If there is a URL, it sets the image,
        /// tooltip and alt text.
        /// </summary>
        private void SetCellImage(int visibleIndex, string controlId, string imageUrl, string alternateText)
        {
            ASPxImage image =
                    contingencyGrid.FindRowCellTemplateControl(visibleIndex, null, controlId) as ASPxImage;

            if(imageUrl.Length > 0)
            {
                image.ImageUrl = imageUrl;
                image.ToolTip = alternateText;
                image.AlternateText = alternateText;
                image.Visible = true;
            }
            else
            {
                // With an empty URL the image is hidden. A non-breaking space is added to the same
                // parent, so the cell still renders some content.
                image.Visible = false;
                System.Web.UI.WebControls.Literal lit = new System.Web.UI.WebControls.Literal();
                lit.Text = "&nbsp;";
                image.Parent.Controls.Add(lit);
            }
        }

        protected void contingencyGrid_CustomCallback(object sender, ASPxGridViewCustomCallbackEventArgs e)
        {
            if (MainMaster.IsTerminating) return;
            // Every custom callback returns the grid to its first page, whatever the callback
            // argument.
            contingencyGrid.PageIndex = 0;
        }

        #endregion

        protected void contingencyNavBar_ItemClick(object source, NavBarItemEventArgs e)
        {
            throw new Exception(string.Format("Не реализована обработка на стороне сервера пункта панели навигации: \"{0}\"", e.Item.Name));
        }

        protected void popupMenu_ItemClick(object source, MenuItemEventArgs e)
        {
            throw new Exception(string.Format("Не реализована обработка на стороне сервера пункта панели навигации: \"{0}\"", e.Item.Name));
        }

        protected void contingencyGrid_CustomColumnSort(object sender, CustomColumnSortEventArgs e)
        {
            // Only string pairs get the custom comparison. Any other value type keeps the grid's
            // default ordering, because Handled stays false.
            if (e.Value1 is string && e.Value2 is string)
            {
                e.Result = SortUtils.NaturalCompareStrings((string)e.Value1, (string)e.Value2);
                e.Handled = true;
            }
        }

        protected void contingencyGrid_HeaderFilterFillItems(object sender, DevExpress.Web.ASPxGridViewHeaderFilterEventArgs e)
        {
            if (e.Column.Name == "Importance")
            {
                foreach (FilterValue value in e.Values)
                {
                    // Header filter values arrive as strings. Each one is parsed back into the
                    // enum, so the caption shows its description instead of the raw name.
                    if (value.IsFilterByValue)
                        value.DisplayText = EnumUtils.GetDescription((IncidentImportance)Enum.Parse(typeof(IncidentImportance), value.Value));
                }
            }

            if (e.Column.Name == "IsClosed")
            {
                foreach (FilterValue value in e.Values)
                {
                    if (value.IsFilterByValue)
                    {
                        // Only the exact text "True" gets the closed caption. Any other
                        // value-filter entry gets the open caption.
                        if (value.Value == "True") value.DisplayText = "Закрыта"; else value.DisplayText = "Открыта";
                    }
                }
            }
        }

        protected void contingencyGrid_CustomColumnDisplayText(object sender, ASPxGridViewColumnDisplayTextEventArgs e)
        {
            // A negative visible index means the row is not a data row, so its text is left as it
            // is.
            if (e.VisibleRowIndex < 0) return;

            if (e.Column.Name == "StartDate" || e.Column.Name == "EndDate")
            {
                // Dates are shown as day.month.year without the time. The value must be a non-null
                // DateTime for the cast to work.
                e.DisplayText = ((DateTime)e.Value).ToString("dd.MM.yyyy");
            }
        }
    }
}
