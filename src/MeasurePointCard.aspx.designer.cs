namespace Rallatro.Web
{
	public partial class MeasurePointCard
	{
		protected global::DevExpress.Web.ASPxLabel title;
		protected global::DevExpress.Web.ASPxRoundPanel cardPanel;
		protected global::DevExpress.Web.ASPxLabel address;
		protected global::DevExpress.Web.ASPxImage systemImage;
		protected global::DevExpress.Web.ASPxLabel system;
		protected global::DevExpress.Web.ASPxLabel number;
		protected global::DevExpress.Web.ASPxLabel comment;
		protected global::DevExpress.Web.ASPxLabel device;
		protected global::DevExpress.Web.ASPxLabel deviceSerialNumber;
		protected global::DevExpress.Web.ASPxLabel counter;
		protected global::DevExpress.Web.ASPxLabel counterSerialNumber;
	}
}
