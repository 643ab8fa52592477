namespace Rallatro.Web
{
	public partial class MeasurePointList
	{
		protected global::DevExpress.Web.ASPxPopupMenu popupMenu;
		protected global::DevExpress.Web.ASPxPanel toolbox;
		protected global::DevExpress.Web.ASPxComboBox nodeGroupList;
		protected global::DevExpress.Web.ASPxGridView measurePointGrid;
		protected global::DevExpress.Web.ASPxNavBar navBar;
		protected global::System.Web.UI.UserControl customLeftColumn;
	}
}
