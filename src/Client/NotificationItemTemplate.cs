#region

using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Web;

#endregion

namespace Rallatro.Web.Client {
    /// <summary>
    /// Шаблон для элементов меню - уведомления
    /// </summary>
    public class NotificationItemTemplate : Control, ITemplate {

        protected override void CreateChildControls() {
            var panel = new ASPxPanel {Width = new Unit("300px")};
            // Page is set only once InstantiateIn has placed this control in the page tree.
            var control = Page.LoadControl("~/UserControls/NotificationBarControl.ascx");
            control.ID = "notificationBar";
            panel.Controls.Add( control);
            Controls.Add(panel);
        }

        /// <summary>
        /// Метод для отображения подменю уведомлений
        /// </summary>
        /// <param name="container"></param>
        public void InstantiateIn(Control container) {
            // The template adds itself, so one instance serves one container; content is built
            // later in CreateChildControls.
            container.Controls.Add(this);
        }
    }
}
