namespace Rallatro.Web
{
    public partial class LoginForm
    {
        /// <summary>
        /// Панель формы входа.
        /// </summary>
        protected global::DevExpress.Web.ASPxPanel loginPanel;

        /// <summary>
        /// Логотип формы входа.
        /// </summary>
        protected global::System.Web.UI.UserControl customLoginFormLogo;

        /// <summary>
        /// Поле ввода имени входа.
        /// </summary>
        protected global::DevExpress.Web.ASPxTextBox userNameTextBox;

        /// <summary>
        /// Поле ввода пароля.
        /// </summary>
        protected global::DevExpress.Web.ASPxTextBox passwordTextBox;

        /// <summary>
        /// Признак сохранения пароля.
        /// </summary>
        protected global::DevExpress.Web.ASPxCheckBox rememberPasswordCheckBox;

        /// <summary>
        /// Кнопка входа в систему.
        /// </summary>
        protected global::DevExpress.Web.ASPxButton enterButton;
    }
}
