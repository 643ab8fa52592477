namespace Rallatro.Web
{
    public partial class IncidentList
    {
        protected global::DevExpress.Web.ASPxPopupMenu popupMenu;

        protected global::DevExpress.Web.ASPxPanel toolbox;

        protected global::DevExpress.Web.ASPxComboBox nodeGroupList;

        protected global::DevExpress.Web.ASPxGridView contingencyGrid;

        protected global::DevExpress.Web.ASPxNavBar contingencyNavBar;

        protected global::DevExpress.Web.ASPxNavBar paramsBar;
    }
}
