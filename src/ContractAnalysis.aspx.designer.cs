namespace Rallatro.Web
{
    public partial class ContractAnalysis
    {
        protected global::DevExpress.Web.ASPxMenu exportMenu;

        protected global::DevExpress.XtraCharts.Web.WebChartControl chartControl;

        protected global::DevExpress.Web.ASPxNavBar navBar;
    }
}
