namespace Rallatro.Web
{
    public partial class Totals
    {
        protected InputCounterTotalsWindow InputTotalsWindow;

        protected global::DevExpress.Web.ASPxLabel periodLabel;

        protected global::DevExpress.Web.ASPxMenu periodMenu;

        protected global::DevExpress.Web.ASPxRoundPanel totalsPanel;

        protected global::System.Web.UI.WebControls.Table totalsTable;

        protected global::DevExpress.Web.ASPxButton inputTotalsButton;

        protected global::DevExpress.Web.ASPxNavBar navBar;

        protected global::System.Web.UI.UserControl customLeftColumn;
    }
}
