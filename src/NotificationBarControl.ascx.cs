/*
 * Shows the hosting master page's notifications in a grid and gives each data row an image for its
 * importance. On the first request, Page_Init checks that the grid control exists, and Page_Load
 * binds the master's Notifications array only when a session context exists. As the grid builds
 * each data row, the row-created handler reads the row's Importance value and sets the row's
 * "importanceImage" template control from an image URL and the value's description.
 */
using System;
using DevExpress.Web;
using Rallatro.Web.Client;

namespace Rallatro.Web
{
    public class NotificationBarControl : System.Web.UI.UserControl
    {
        private static readonly string CLASS_NAME = typeof(NotificationBarControl).FullName;

        protected ASPxGridView notificationGrid;

        protected void Page_Init(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                if (!ExistControlChecker.CheckExistAndRedirectToErrorPage(this.Page, new string[] { "notificationGrid" })) return;
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            if ((!IsPostBack) && (SessionContext.IsExists))
            {
                // The current handler is cast to Page and its Master to MainMaster, so binding
                // only works when this control sits under that master; any other master throws an
                // InvalidCastException here.
                Notification[] notifications = ((MainMaster)((System.Web.UI.Page)System.Web.HttpContext.Current.CurrentHandler).Master).Notifications;
                notificationGrid.DataSource = notifications;
                notificationGrid.DataBind();
            }
        }

        protected void notificationGrid_HtmlRowCreated(object sender, DevExpress.Web.ASPxGridViewTableRowEventArgs e)
        {
            if (MainMaster.IsTerminating) return;
            if (e.RowType != GridViewRowType.Data) return; //если не строка данных, выходим
            if (e.VisibleIndex < 0) return; //если строка еще не отображается

            //устанавливаем важность
            SetCellImageForImportance(e.VisibleIndex, (Importance)e.GetValue("Importance"));
        }

        private void SetCellImageForImportance(int visibleIndex, Importance importance)
        {
            string imageUrl = Images.GetImageUrlForImportance(importance);
            SetCellImage(visibleIndex, "importanceImage", imageUrl, Utils.EnumUtils.GetDescription(importance));
        }

        private void SetCellImage(int visibleIndex, string controlId, string imageUrl, string alternateText)
        {
            ASPxImage image = notificationGrid.FindRowCellTemplateControl(visibleIndex, null, controlId) as ASPxImage;
            // An empty URL means this importance has no image, so the image is hidden and a
            // literal non-breaking space is added to its parent to keep the cell from rendering
            // empty.
            if (imageUrl.Length > 0)
            {
                image.ImageUrl = imageUrl;
                image.ToolTip = alternateText;
                image.AlternateText = alternateText;
                image.Visible = true;
            }
            else
            {
                image.Visible = false;
                System.Web.UI.WebControls.Literal space = new System.Web.UI.WebControls.Literal();
                space.Text = "&nbsp;";
                image.Parent.Controls.Add(space);
            }
        }
    }
}
