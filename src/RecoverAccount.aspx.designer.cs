namespace Rallatro.Web
{
    public partial class RecoverAccount
    {
        protected global::System.Web.UI.WebControls.Literal message;

        protected global::DevExpress.Web.ASPxFormLayout formLayout;

        protected global::DevExpress.Web.ASPxTextBox userNameTextBox;

        protected global::DevExpress.Web.ASPxCaptcha captcha;

        protected global::DevExpress.Web.LayoutItemNestedControlContainer LayoutItemNestedControlContainer1;

        protected global::DevExpress.Web.ASPxButton recoveryPasswordButton;
    }
}
