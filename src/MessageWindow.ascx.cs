using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Web;
using DevExpress.Web.Data;
using Rallatro.Web.Client;

namespace Rallatro.Web
{
    /// <summary>
    /// Пользовательский интерфейс для вывода сообщений.
    /// </summary>
    public partial class MessageWindow : System.Web.UI.UserControl
    {
        /// <summary>
        /// The same first-request-only control check as in LoginForm.
        /// </summary>
        protected void Page_Init( object sender, EventArgs e )
        {
            if ( !IsPostBack )
            {
                // проверка, что на текущей странице существуют нужные контролы,
                // если контролла нет - перенаправление на страницу с сообщением об ошибке
                if ( !ExistControlChecker.CheckExistAndRedirectToErrorPage(Page, new string[]{ 
                    "messageWindow", "image", "message", "cancelButton" }) )
                    return;
            }
        }

        /// <summary>
        /// Отобразить сообщение об ошибке.
        /// </summary>
        /// <param name="message">Текст сообщения.</param>
        internal static void ShowErrorMessage( string message )
        {
            // обращение к окну сообщений напрямую из обработчика ошибок
            Page page = (Page)HttpContext.Current.CurrentHandler;
            // The window is reached through HttpContext.Current so static callers without a
            // control reference can show it. Pages without a master show nothing, and a master of
            // any other type than MainMaster makes the cast throw.
            if( page.Master != null )
                ((MainMaster)page.Master).messageWindow.ShowMessage(message, "Ошибка", MessageType.Error, true);
        }

        /// <summary>
        /// Отобразить сообщение с предупреждением.
        /// </summary>
        /// <param name="message">Текст сообщения.</param>
        internal static void ShowWarningMessage( string message )
        {
            // обращение к окну сообщений напрямую из обработчика ошибок
            Page page = (Page)HttpContext.Current.CurrentHandler;
            if( page.Master != null )
                ((MainMaster)page.Master).messageWindow.ShowMessage(message, "Предупреждение", MessageType.Warning, true);
        }

        /// <summary>
        /// Отобразить информационное сообщение.          
        /// </summary>
        /// <param name="message">Текст сообщения.</param>
        internal static void ShowInformationMessage( string message )
        {
            // обращение к окну сообщений напрямую из обработчика ошибок
            Page page = (Page)HttpContext.Current.CurrentHandler;
            if( page.Master != null )
                ((MainMaster)page.Master).messageWindow.ShowMessage(message, "Информация", MessageType.Information, true);
        }

        /// <summary>
        /// Отобразить сообщение об ошибке, которое невозможно закрыть.
        /// </summary>
        /// <param name="message">Текст сообщения.</param>
        internal static void ShowNonClosedErrorMessage( string message )
        {
            // обращение к окну сообщений напрямую из обработчика ошибок
            Page page = (Page)HttpContext.Current.CurrentHandler;
            // Passing false leaves the window with neither a close button nor a cancel button, so
            // it cannot be dismissed.
            if( page.Master != null )
                ((MainMaster)page.Master).messageWindow.ShowMessage(message, "Ошибка", MessageType.Error, false);
        }

        /// <summary>
        /// Tells whether a message is already set to show on this render; LoginForm uses it to keep
        /// focus off the user name field. Returns false without a master.
        /// </summary>
        internal static bool IsShowOnPageLoad
        {
            get
            {
                Page page = (Page)HttpContext.Current.CurrentHandler;
                if( page.Master != null )
                    return ((MainMaster)page.Master).messageWindow.messageWindow.ShowOnPageLoad;
                return false;
            }
        }

        /// <summary>
        /// Отобразить сообщение.
        /// </summary>
        /// <param name="text">Текст сообщения.</param>
        /// <param name="headerText">Заголовок окна сообщений.</param>
        /// <param name="type">Тип сообщения.</param>
        /// <param name="canClosed">true, если сообщение можно закрыть.</param>
        private void ShowMessage( string text, string headerText, MessageType type, bool canClosed )
        {
            // необходимо для корректного отображения
            text = text.Replace("\n", "<br>");

            // получение URL-адреса рисунка, исходя из типа сообщения
            string imageUrl = Images.GetImageUrlForMessageType(type);

            image.ImageUrl         = imageUrl;
            image.AlternateText    = "";
            image.ClientVisible    = true;
            // The Literal receives text with \n already turned into <br>, so "A\r\nB" renders on
            // two lines.
            message.Text           = text;
            messageWindow.HeaderText  = headerText;
            // The close action, the header close button and the cancel button all follow canClosed
            // together. Setting only one would leave a way to close a message meant to stay open.
            messageWindow.CloseAction = canClosed ? CloseAction.CloseButton : CloseAction.None;
            if (!canClosed)
            {
                messageWindow.ShowCloseButton = false;
                cancelButton.ClientVisible = false;
            }
            else
            {
                messageWindow.ShowCloseButton = true;
                cancelButton.ClientVisible = true;
            }
            // IsShowOnPageLoad reads this flag, and LoginForm checks it during PreRender.
            messageWindow.ShowOnPageLoad = true;
            messageWindow.Focus();
        }
    }
}
