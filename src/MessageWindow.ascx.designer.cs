namespace Rallatro.Web
{
    public partial class MessageWindow
    {
        /// <summary>
        /// Всплывающее окно сообщений.
        /// </summary>
        protected global::DevExpress.Web.ASPxPopupControl messageWindow;

        /// <summary>
        /// Панель содержимого окна сообщений.
        /// </summary>
        protected global::DevExpress.Web.ASPxPanel ASPxPanel1;

        /// <summary>
        /// Рисунок, соответствующий типу сообщения.
        /// </summary>
        protected global::DevExpress.Web.ASPxImage image;

        /// <summary>
        /// Текст сообщения.
        /// </summary>
        protected global::System.Web.UI.WebControls.Literal message;

        /// <summary>
        /// Кнопка закрытия окна.
        /// </summary>
        protected global::DevExpress.Web.ASPxButton cancelButton;
    }
}
