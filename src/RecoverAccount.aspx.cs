/*
 * Lets a user who is not signed in request a password reset by login name. On the first request
 * Page_Init checks that the required controls exist, and Page_Load sends users who are already
 * authorized to the main page. The recovery button validates the name and the captcha, opens a
 * server connection through AccountRecovery, then asks it to recover the account. Any failure is
 * reported through MessageWindow and ends the sequence. On success the form is hidden and the
 * message literal says an email with reset instructions was sent.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Rallatro.Networking;
using Rallatro.Security;
using Rallatro.Web.Client;

namespace Rallatro.Web
{
    public partial class RecoverAccount : BasePage
    {
        /// <summary>
        /// Full type name, passed to AppLogger as the source of connection warnings.
        /// </summary>
        private static readonly string CLASS_NAME = typeof(RecoverAccount).FullName;

        protected void Page_Init(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                if (!ExistControlChecker.CheckExistAndRedirectToErrorPage(
                        this, 
                        "message",
                        "formLayout",
                        "userNameTextBox",
                        "captcha",
                        "recoveryPasswordButton"
                        )) return;
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Skips the authorization redirect when the master page reports it is terminating.
            if (MainMaster.IsTerminating) return;

            if (Authorization.IsUserAuthorized) Redirect.ToMainPage();
        }

        protected void Page_PreRender(object sender, EventArgs e)
        {
            if (MainMaster.IsTerminating) return;
            // The name box gets focus only when no message window is set to show on load.
            if (!MessageWindow.IsShowOnPageLoad) userNameTextBox.Focus();
        }

        protected void recoveryPasswordButton_Click(object sender, EventArgs e)
        {

            if (!ValidateData()) return;
            AccountRecovery accountRecovery = CreateAccountRecoveryInstanceAndConnect();
            // Null means the connection failed, and the error has already been shown and logged,
            // so nothing more is done.
            if (accountRecovery == null) return;

            // The trimmed name is sent. A RallatroException ends the handler with its message
            // shown, and the form stays visible.
            try { accountRecovery.RecoverAccount(userNameTextBox.Text.Trim()); }
            catch (Rallatro.RallatroException ex) { MessageWindow.ShowErrorMessage(ex.Message); return; }

            // With an empty ContactPhone the sentence ends in a plain period. Otherwise the phone
            // number is added in parentheses before the period.
            message.Text = String.Format(
                    "На адрес электронной почты, указанный в параметрах учетной записи, " +
                    "было отправлено письмо с инструкцией для сброса пароля.<br><br>" +
                    "Если у вас возникли трудности при сбросе пароля обратитесь за помощью к администратору{0}" +
                    "<br><br><a href=\"/Default.aspx\">Перейти на страницу входа.</a>",
                    Configuration.ContactPhone.Length == 0 ? "." : String.Format(" (телефон: {0}).", Configuration.ContactPhone)
                    );

            // Hiding the layout leaves only the success message on the page.
            formLayout.Visible = false;
        }

        /// <summary>
        /// Returns false at the first check that fails and shows an error for each one except the
        /// captcha.
        /// </summary>
        private bool ValidateData()
        {
            if (userNameTextBox.Text.Trim().Length == 0)
            {
                MessageWindow.ShowErrorMessage("Необходимо указать имя входа.");
                return false;
            }
            // Length is counted after trimming, so a 31-character name fails and surrounding
            // spaces are not counted.
            if (userNameTextBox.Text.Trim().Length > 30)
            {
                MessageWindow.ShowErrorMessage("Длина имени входа превышает максимально допустимую в 30 символов.");
                return false;
            }
            // The comparison is on lowercased text, so this name is refused in any casing.
            if (userNameTextBox.Text.Trim().ToLower() == "pollhost")
            {
                MessageWindow.ShowErrorMessage("Невозможно восстановить пароль для указанного имени входа.");
                return false;
            }
            if (!captcha.IsValid)
                return false;

            return true;
        }

        /// <summary>
        /// Returns a connected AccountRecovery. If ConnectServer throws either caught exception
        /// type, it shows an error, logs a warning with session info and returns null.
        /// </summary>
        private AccountRecovery CreateAccountRecoveryInstanceAndConnect()
        {
            AccountRecovery accountRecovery = new AccountRecovery();

            try
            {
                accountRecovery.ConnectServer(Configuration.ServerAddress, Configuration.ServerPort);
            }
            /*
                * Перехватываем исключение, когда невозможно установить
                * подключения с сервером
                */
            catch (Rallatro.RallatroException ex)
            {
                MessageWindow.ShowErrorMessage(
                    String.Format(
                        "Ошибка сброса пароля. Попробуйте позже.\r\n\r\n" +
                        "Если данная ошибка будет повторяться обратитесь за помощью к администратору{0}",
                        Configuration.ContactPhone.Length == 0 ? "." : String.Format(" (телефон: {0}).", Configuration.ContactPhone)
                    )
                );

                AppLogger.LogWarning("Произошла ошибка соединения. " + ex.Message + "\n\n" + WebContext.GetSessionInfo(), CLASS_NAME);
                return null;
            }
            /*
                * Перехватываем исключение, когда невозможно установить
                * подключения с сервером
                */
            catch (ServerConnectionException ex)
            {
                MessageWindow.ShowErrorMessage(
                    String.Format(
                        "Ошибка сброса пароля. Попробуйте позже.\r\n\r\n" +
                        "Если данная ошибка будет повторяться обратитесь за помощью к администратору{0}",
                        Configuration.ContactPhone.Length == 0 ? "." : String.Format(" (телефон: {0}).", Configuration.ContactPhone)
                    )
                );

                AppLogger.LogWarning("Произошла ошибка соединения. " + ex.Message + "\n\n" + WebContext.GetSessionInfo(), CLASS_NAME);
                return null;
            }

            return accountRecovery;
        }
    }
}
