namespace Rallatro.Web
{
    public partial class Map
    {
        protected global::DevExpress.Web.ASPxLoadingPanel loadingPanel;

        protected global::DevExpress.Web.ASPxPanel mapCanvas;

        protected global::DevExpress.Web.ASPxNavBar navBar;

        protected global::DevExpress.Web.ASPxNavBar paramsBar;
    }
}
