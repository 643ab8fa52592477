namespace Rallatro.Web
{
    public partial class IncidentCard
    {
        protected global::DevExpress.Web.ASPxRoundPanel cardPanel;

        protected global::DevExpress.Web.ASPxLabel objectType;

        protected global::DevExpress.Web.ASPxLabel objectTitle;

        protected global::DevExpress.Web.ASPxLabel address;

        protected global::DevExpress.Web.ASPxLabel type;

        protected global::DevExpress.Web.ASPxImage importanceImage;

        protected global::DevExpress.Web.ASPxLabel importance;

        protected global::DevExpress.Web.ASPxImage isClosedImage;

        protected global::DevExpress.Web.ASPxLabel isClosed;

        protected global::DevExpress.Web.ASPxLabel startDate;

        protected global::DevExpress.Web.ASPxLabel endDate;

        protected global::DevExpress.Web.ASPxLabel description;

        protected global::DevExpress.Web.ASPxRoundPanel incidentLogPanel;

        protected global::DevExpress.Web.ASPxGridView incidentLogGrid;
    }
}
