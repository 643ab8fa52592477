/*
 * Drives the login control through the page lifecycle. Page_Init checks, on a first request only,
 * that the required child controls exist. Page_Load sends an already authorized user to the main
 * page and reads the ReturnUrl and NoAutoLogin query values into fields. Page_PreRender fills the
 * form from the authorization cookie and may try a silent login with the stored credentials. A
 * click on the enter button validates the typed name and password, then Authorize turns each kind
 * of login exception into a user message and a log entry, and on success saves the credentials to
 * the cookie and redirects.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Rallatro.Networking;
using Rallatro.Web.Client;
using DevExpress.Web;
using DevExpress.Web.Data;

namespace Rallatro.Web
{
    /// <summary>
    /// Пользовательский интерфейс для входа в систему.
    /// </summary>
    public partial class LoginForm : System.Web.UI.UserControl
    {
        /// <summary>
        /// Full type name, passed as the source of each AppLogger entry written by this control.
        /// </summary>
        private static readonly string CLASS_NAME = typeof(LoginForm).FullName;

        /// <summary>
        /// Decoded ReturnUrl query value, or an empty string when the parameter is absent. An empty
        /// value makes Authorize redirect to the main page instead of to this URL.
        /// </summary>
        private string returnUrl;
        /// <summary>
        /// Recomputed from the query string on every request, so it never carries over between
        /// requests. When true, Page_PreRender skips the cookie-based login.
        /// </summary>
        private bool noAutoLogin;

        protected void Page_Init( object sender, EventArgs e )
        {
            // Postbacks skip the control check; only the first request of the page runs it.
            if ( !IsPostBack )
            {
                // проверка, что на текущей странице существуют нужные контролы,
                // если контролла нет - перенаправление на страницу с сообщением об ошибке
                if ( !ExistControlChecker.CheckExistAndRedirectToErrorPage(Page, new string[]{
                    "loginPanel", "passwordTextBox", "rememberPasswordCheckBox", "enterButton" }) )
                    return;
            }
        }

        protected void Page_Load( object sender, EventArgs e )
        {
            // отмена, если приложение завершает работу
            if( MainMaster.IsTerminating )
                return;

            // An already signed-in user never sees the form, and this redirect happens before the
            // query values are parsed.
            if( Authorization.IsUserAuthorized )
                Redirect.ToMainPage();

            // Must run in Page_Load, because button click handlers that read returnUrl and
            // Page_PreRender that reads noAutoLogin both run after it in the same request.
            ParseInputParams();
        }

        protected void Page_PreRender(object sender, System.EventArgs e)
        {
            // отмена, если приложение завершает работу
            if ( MainMaster.IsTerminating )
                return;

            // получение сохраненной информации об авторизации
            AuthorizationData data = AuthorizationData.ReadFromCookie();

            // инициализация элементов управления
            this.userNameTextBox.Text         = data.UserName;
            // The cookie values are reapplied on every PreRender, postbacks included. After a
            // failed login postback, the name box therefore shows the stored name rather than the
            // typed one.
            this.rememberPasswordCheckBox.Checked = data.RememberPassword;

            // автоматический вход в систему
            if ( !IsPostBack && !noAutoLogin && AutomaticLogin() )
            {
                // Automatic login is tried only on a first request without NoAutoLogin=1. On
                // success it goes to the main page and ignores returnUrl, unlike Authorize.
                // Otherwise focus goes to the name box, unless the message window is set to open
                // on load and should keep it.
                Redirect.ToMainPage();
            }
            else if (!MessageWindow.IsShowOnPageLoad)
                userNameTextBox.Focus();
        }

        /// <summary>
        /// A missing ReturnUrl becomes an empty string. Any NoAutoLogin value other than exactly
        /// "1", such as "true" or "01", leaves automatic login enabled.
        /// </summary>
        private void ParseInputParams()
        {
            returnUrl = Server.UrlDecode(Request.QueryString["ReturnUrl"] ?? "");
            if ( (Request.QueryString["NoAutoLogin"] ?? "") == "1" )
                noAutoLogin = true;
            else
                noAutoLogin = false;
        }

        /// <summary>
        /// Проверка данных перед авторизацией.
        /// </summary>
        /// <returns>Признак корректности данных.</returns>
        private bool ValidateData()
        {
            // The checks run in order and stop at the first failure, so only one message is shown.
            // Lengths are measured after trimming, which matches the trimmed values
            // enterButton_Click sends: "  abc  " counts as 3 characters.
            if (userNameTextBox.Text.Trim().Length == 0 || passwordTextBox.Text.Trim().Length == 0)
            {
                MessageWindow.ShowErrorMessage("Необходимо указать имя входа и пароль.");
                return false;
            }

            // The limit of 30 applies to the trimmed name, so a 30-character name with extra
            // surrounding spaces still passes.
            if (userNameTextBox.Text.Trim().Length > 30)
            {
                MessageWindow.ShowErrorMessage("Длина имени входа превышает максимально допустимую в 30 символов.");
                return false;
            }

            if (passwordTextBox.Text.Trim().Length > 30)
            {
                MessageWindow.ShowErrorMessage("Длина пароля превышает максимально допустимую в 30 символов.");
                return false;
            }

            // This login name is refused in any letter case and with surrounding spaces, for
            // example "PollHost ".
            if (userNameTextBox.Text.Trim().ToLower() == "pollhost")
            {
                MessageWindow.ShowErrorMessage("Невозможно войти в систему с использованием указанного имени входа.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Вход в систему с указанными учетными данными.
        /// </summary>
        /// <param name="userName">Имя входа.</param>
        /// <param name="password">Пароль.</param>
        private void Authorize(string userName, string password)
        {
            // Each catch shows a message, writes a warning and returns before the cookie is
            // written, so credentials that failed are not saved.
            try
            {
                Authorization.Login(userName, password);
            }
            catch( RallatroException exc )
            {
                // The contact phone is appended in parentheses only when it is configured. An
                // empty setting ends the sentence with a period instead.
                MessageWindow.ShowErrorMessage(
                    "Ошибка входа в систему.\r\n" +
                    "Попробуйте войти в систему позже.\r\n\r\n" +
                    "Если данная ошибка будет повторяться обратитесь за помощью к администратору" +
                    (Configuration.ContactPhone.Length == 0 ? "." : string.Format(" (телефон: {0}).", Configuration.ContactPhone)) );

                AppLogger.LogWarning("Произошла ошибка соединения. " + exc.Message + "\n\n" + WebContext.GetSessionInfo(), CLASS_NAME);
                return;
            }
            catch (Rallatro.Networking.ServerConnectionException exc )
            {
                MessageWindow.ShowErrorMessage(
                    "Ошибка входа в систему.\r\n" +
                    "Попробуйте войти в систему позже.\r\n\r\n" +
                    "Если данная ошибка будет повторяться обратитесь за помощью к администратору" +
                    (Configuration.ContactPhone.Length == 0 ? "." : string.Format(" (телефон: {0}).", Configuration.ContactPhone)));

                AppLogger.LogWarning("Произошла ошибка соединения. " + exc.Message + "\n\n" + WebContext.GetSessionInfo(), CLASS_NAME);
                return;
            }
            catch( RequestDisconnectException exc )
            {
                // Only a client version disconnect shows the server's own text. Any other
                // disconnection code gets the generic retry message, while the log always records
                // exc.Message.
                if( exc.DisconnectionCode == Rallatro.Administration.DisconnectionCode.ClientVersionIncorrect )
                {
                    MessageWindow.ShowErrorMessage( "Ошибка входа в систему.\r\n" + exc.Message );
                }
                else
                {
                    MessageWindow.ShowErrorMessage(
                    "Ошибка входа в систему.\r\n" +
                    "Попробуйте войти в систему позже.\r\n\r\n" +
                    "Если данная ошибка будет повторяться обратитесь за помощью к администратору" +
                    (Configuration.ContactPhone.Length == 0 ? "." : string.Format(" (телефон: {0}).", Configuration.ContactPhone)) );
                }

                AppLogger.LogWarning("Произошла ошибка соединения. " + exc.Message + "\n\n" + WebContext.GetSessionInfo(), CLASS_NAME);
                return;
            }
            catch (Rallatro.Networking.RequestTimeoutException exc)
            {
                MessageWindow.ShowErrorMessage(
                    "Ошибка входа в систему.\r\n" +
                    "Вышел таймаут на выполнение запроса.\r\n\r\n" +
                    "Попробуйте войти в систему позже. Если данная ошибка будет повторяться обратитесь за помощью к администратору" +
                    (Configuration.ContactPhone.Length == 0 ? "." : string.Format(" (телефон: {0}).", Configuration.ContactPhone)));

                AppLogger.LogWarning("Произошла ошибка соединения. " + exc.Message + "\n\n" + WebContext.GetSessionInfo(), CLASS_NAME);
                return;
            }
            catch( Rallatro.Networking.AuthorizationFailedException exc )
            {
                // Authentication failures show the exception text as is and are logged without
                // session info.
                MessageWindow.ShowErrorMessage(exc.Message);
                AppLogger.LogWarning("Ошибка входа в систему. " + exc.Message, CLASS_NAME);
                return;
            }
            catch( VersionMismatchException exc )
            {
                // The shared handler logs the mismatch and redirects according to the update
                // state.
                WebExceptionHandler.HandleVersionMismatchException(exc);
                return;
            }

            // при удачном входе в систему - сохраняем авторизационные данные
            AuthorizationData data = new AuthorizationData()
            {
                UserName         = userName,
                Password         = password,
                RememberPassword = rememberPasswordCheckBox.Checked,
            };
            // Reached only when Login returned without an exception. RememberPassword is taken
            // from the checkbox at the moment of the click.
            data.WriteToCookie();

            // перенаправление на первоначальный URL-адрес
            if (returnUrl.Length == 0)
                Redirect.ToMainPage();
            else
                Redirect.ToUrl(returnUrl);
        }

        /// <summary>
        /// Событие жмака по кнопке Войти.
        /// </summary>
        /// <remarks>
        /// Проверяется заполнение полей, а также выполняется
        /// вход в систему.
        /// </remarks>
        protected void enterButton_Click(object sender, System.EventArgs e)
        {
            // Authorize receives the same trimmed values that passed validation.
            if ( !ValidateData() )
                return;

            // авторизация с заданными учетными данными
            Authorize(userNameTextBox.Text.Trim(), passwordTextBox.Text.Trim());
        }

        /// <summary>
        /// Автоматический вход в систему по данным авторизации, сохраненным в Cookies.
        /// </summary>
        /// <returns>true, если выполнен успешный вход в систему.</returns>
        private bool AutomaticLogin()
        {
            // получение сохраненной информации об авторизации
            AuthorizationData data = AuthorizationData.ReadFromCookie();

            // Stored credentials are used only when the record exists and both name and password
            // are 1 to 30 characters long, the same length limits ValidateData applies. Otherwise
            // no login attempt is made.
            if( data != null && data.UserName.Length > 0 && data.UserName.Length <= 30 && data.Password.Length > 0 && data.Password.Length <= 30 )
            {
                try
                {
                    // пытаемся авторизоваться
                    Authorization.Login(data.UserName, data.Password);
                    // True makes Page_PreRender redirect to the main page.
                    return true;
                }
                catch( RallatroException exc )
                {
                    // These failures are only logged and no message is shown, so the form simply
                    // stays open for manual entry.
                    AppLogger.LogWarning(
                        "Не удалось автоматически войти в систему.\r\n" +
                        exc.Message, CLASS_NAME);
                }
                catch ( Rallatro.Networking.ServerConnectionException exc )
                {
                    AppLogger.LogWarning(
                        "Не удалось автоматически войти в систему.\r\n" +
                        exc.Message, CLASS_NAME);
                }
                catch ( Rallatro.Networking.RequestTimeoutException exc )
                {
                    AppLogger.LogWarning(
                        "Не удалось автоматически войти в систему.\r\n" +
                        exc.Message, CLASS_NAME);
                }
                catch( Rallatro.Networking.AuthorizationFailedException exc )
                {
                    AppLogger.LogWarning(
                        "Не удалось автоматически войти в систему.\r\n" +
                        exc.Message, CLASS_NAME);
                }
                catch( VersionMismatchException exc )
                {
                    // A version mismatch is the only case here that reaches the user, through the
                    // shared handler.
                    WebExceptionHandler.HandleVersionMismatchException(exc);
                    return false;
                }
            }
            // Reached when the stored data failed the checks or one of the logged exceptions was
            // caught.
            return false;
        }
    }
}
