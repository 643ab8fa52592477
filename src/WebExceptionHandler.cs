/*
 * Handles the last server error of the current request. Handle fetches it and lets
 * HandleKnownException dispatch by exact type to a dedicated handler. Anything unhandled is logged
 * with full request info, optionally reported, and sent to the error page. The known handlers
 * either redirect, to the error page or to /Default.aspx with NoAutoLogin=1 and the current URL as
 * ReturnUrl, or write an HTML-encoded message straight into the response and clear the error,
 * showing details only to local requests. HandleVersionMismatchException is static and is also
 * called by the login form.
 */
using System;
using System.Text.RegularExpressions;
using System.Web;
using System.Configuration;
using System.IO;
using Rallatro;
using Rallatro.Networking;
using Rallatro.Utils;

namespace Rallatro.Web
{
    /// <summary>
    /// Обработчик исключений, возникших в приложении.
    /// </summary>
    internal class WebExceptionHandler
    {
        /// <summary>
        /// Source name for each AppLogger entry written here.
        /// </summary>
        private static readonly string CLASS_NAME = typeof(WebExceptionHandler).FullName;

        /// <summary>
        /// Выполняет обработку исключения.
        /// </summary>
        internal void Handle()
        {
            
            HttpServerUtility server = HttpContext.Current.Server;
    
            // Nothing is done when no error is recorded for the request.
            Exception exception = server.GetLastError();
            if ( exception == null )
                return;

            // проверка: является ли это исключение известным,
            // такие исключения обрабатываются отдельно
            if ( HandleKnownException(exception) )
                return;

            // The same text heads the log entry and the bug report. A report is sent only when
            // SendBugReport is on and IsRallatroException finds a matching namespace in the dump.
            string message       = "Необработанное исключение в приложении.";
            // The HTTP code is added only when the type is exactly HttpException. Subclasses get
            // an empty string here.
            string officialInfo  = exception.GetType() == typeof(HttpException)
                ? "HttpException: httpCode=" + ((HttpException)exception).GetHttpCode() + "\n"
                : "";

            // запись в журнал событий
            AppLogger.LogError(
                message           + "\n\n" +
                WebContext.GetFullInfo()     + "\n\n" +
                officialInfo      +
                ExceptionUtils.Dump(exception),
                CLASS_NAME );

            // отправка отчета об ошибке
            if ( Configuration.SendBugReport && IsRallatroException(exception) )
                WebBugReport.Send(message, officialInfo + ExceptionUtils.Dump(exception) );

            // открытие страницы с сообщением об ошибке
            Redirect.ToErrorPage();
        }

        /// <summary>
        /// Проверка: является ли переданное исключение ошибкой в системе ЛЭРС УЧЕТ.
        /// Ответ основывается на трассировке стека.
        /// </summary>
        private bool IsRallatroException( Exception exception )
        {
            // Lowercasing the dump lets the lowercase pattern match names such as Rallatro.Web or
            // DevExpress.Web.
            string exceptionDump = ExceptionUtils.Dump(exception).ToLower();
            // The \b before each name stops matches inside longer words: "myrallatro." does not
            // match, because y and r are both word characters. The trailing dot requires a
            // namespace-qualified name.
            Regex rallatroPattern = new Regex(@"\brallatro\.|\bdevexpress\.");
            if ( rallatroPattern.IsMatch(exceptionDump) )
                return true;
            return false;
        }

        /// <summary>
        /// Выполнить перенаправление на соответствующую страницу для известной ошибки.
        /// </summary>
        /// <param name="exception">Информация об ошибке.</param>
        /// <returns>Признак, что удалось обработать ошибки.</returns>
        private bool HandleKnownException(Exception exception)
        {
            // An HttpUnhandledException wrapper is unwrapped one level so the real cause is
            // classified. If it has no inner exception, a new exception is thrown from inside the
            // error handler itself.
            if ( exception.GetType() == typeof(HttpUnhandledException) )
            {
                if ( exception.InnerException == null )
                    throw new Exception("Необработанное исключение не содержит вложенного исключения.");

                exception = exception.InnerException;
            }

            // Types are compared exactly rather than with "is", so a subclass of a listed type
            // falls through to the generic path in Handle.
            if ( exception.GetType() == typeof(HttpException) )
            {
                // The HTTP, NullReference and Argument branches can decline by returning false.
                // Every other listed branch reports the exception as handled.
                return HandleHttpException(exception);
            }
            else if ( exception.GetType() == typeof(HttpRequestValidationException) )
            {
                HandleHttpRequestValidationException(exception);
                return true;
            }
            else if ( exception.GetType() == typeof(ConfigurationErrorsException) )
            {
                HandleConfigurationErrorsException((ConfigurationErrorsException)exception);
                return true;
            }
            else if ( exception.GetType() == typeof(InvalidOperationException) )
            {
                HandleInvalidOperationException(exception);
                return true;
            }
            else if ( exception.GetType() == typeof(HttpParseException) )
            {
                HandleHttpParseException((HttpParseException)exception);
                return true;
            }
            else if( exception.GetType() == typeof(RequestTimeoutException) )
            {
                HandleRequestTimeoutException(exception);
                return true;
            }
            else if( exception.GetType() == typeof(RequestProcessingException) )
            {
                HandleRequestProcessingException(exception);
                return true;
            }
            else if( exception.GetType() == typeof(RequestDisconnectException) )
            {
                HandleRequestDisconnectException(exception);
                return true;
            }
            else if( exception.GetType() == typeof(NoConnectionException) )
            {
                HandleNoConnectionException(exception);
                return true;
            }
            else if( exception.GetType() == typeof(PermissionDeniedException) )
            {
                HandlePermissionDeniedException(exception);
                return true;
            }
            else if ( exception.GetType() == typeof(NullReferenceException) )
            {
                return HandleNullReferenceException(exception);
            }
            else if (exception.GetType() == typeof(FormatException))
            {
                HandleFormatException(exception);
                return true;
            }
            else if (exception.GetType() == typeof(ArgumentException))
            {
                return HandleArgumentException(exception);
            }

            // Unlisted types go to the generic log-and-report path in Handle.
            return false;
        }

        private bool HandleHttpException(Exception exception)
        {
            // Only 400, 403 and 404, logged as warnings with session info, and 500, logged as an
            // error with full info, are handled. Any other code, such as 401, returns false and is
            // handled by the generic path.
            int code = ((HttpException)exception).GetHttpCode();
            switch (code)
            {
                case 400:
                    AppLogger.LogWarning(string.Format("HttpException: Code={0} Неверный запрос\r\n{1}", code, WebContext.GetSessionInfo()), CLASS_NAME);
                    Redirect.ToErrorPage("Неверный запрос.\n\nПроверьте правильность адреса в Вашем браузере.");
                    return true;
                case 403:
                    AppLogger.LogWarning(string.Format("HttpException: Code={0} Доступ к ресурсу запрещен\r\n{1}", code, WebContext.GetSessionInfo()), CLASS_NAME);
                    Redirect.ToErrorPage("Доступ к ресурсу запрещен.\n\nПроверьте правильность адреса в Вашем браузере.");
                    return true;
                case 404:
                    AppLogger.LogWarning(string.Format("HttpException: Code={0} Запрашиваемая страница не найдена\r\n{1}", code, WebContext.GetSessionInfo()), CLASS_NAME);
                    Redirect.ToErrorPage("Запрашиваемая страница не найдена.\n\nПроверьте правильность адреса в Вашем браузере.");
                    return true;
                case 500:
                    AppLogger.LogError(string.Format("HttpException: Code={0} {1}\r\n{2}", code, exception.Message, WebContext.GetFullInfo()), CLASS_NAME);
                    Redirect.ToErrorPage("Произошла внутренняя ошибка сервера.\n\nОбратитесь за помощью к администратору.\n\n");
                    return true;
                default:
                    return false;
            }
        }

        private void HandleHttpRequestValidationException(Exception exception)
        {
            AppLogger.LogWarning(exception.Message, CLASS_NAME);

            // The message is written into the current response instead of redirecting, and
            // ClearError then removes the recorded error from the server.
            if ( HttpContext.Current != null && HttpContext.Current.Response != null )
            {
                // некоторые технические детали не должны выводиться в окончательной версии продукта
                string _message = "";
                // Local requests see the exception text; remote requests see a generic message.
                if ( HttpContext.Current.Request != null && HttpContext.Current.Request.IsLocal )
                    _message = exception.Message;
                else
                    _message = "Произошла непредвиденная ошибка. Обратитесь за помощью к администратору.";

                // HTML-encoding runs before newlines become <br>, so the inserted tags survive
                // while any markup in the message is escaped. Carriage returns are removed first,
                // so "\r\n" yields a single break.
                HttpContext.Current.Response.Write(HttpUtility.HtmlEncode(_message).Replace("\r", "").Replace("\n", "<br>"));
                if ( HttpContext.Current.Server != null )
                    HttpContext.Current.Server.ClearError();
            }
        }

        private void HandleInvalidOperationException(Exception exception)
        {
            AppLogger.LogWarning(exception.Message + "\r\n" + WebContext.GetSessionInfo(), CLASS_NAME);
            Redirect.ToErrorPage(exception.Message);
        }

        private void HandleHttpParseException(HttpParseException exception)
        {
            string _message = string.Format("Произошла ошибка разбора страницы. {0}", exception.Message);
            // File name and line are appended only when the exception carries a virtual path.
            if ( exception.VirtualPath != null )
                _message += string.Format("\r\nИсходный файл: '{0}'\r\nСтрока: {1}", exception.FileName, exception.Line);

            AppLogger.LogError(_message, CLASS_NAME);
            // The detailed text, including file and line, is logged in full. It is replaced by a
            // generic message when the request is missing or not local.
            if ( HttpContext.Current != null && HttpContext.Current.Response != null )
            {
                // некоторые технические детали не должны выводиться в окончательной версии продукта
                if (HttpContext.Current.Request == null || !HttpContext.Current.Request.IsLocal)
                    _message = "Произошла непредвиденная ошибка. Обратитесь за помощью к администратору.";

                HttpContext.Current.Response.Write(HttpUtility.HtmlEncode(_message).Replace("\r", "").Replace("\n", "<br>"));
                if ( HttpContext.Current.Server != null )
                    HttpContext.Current.Server.ClearError();
            }
        }

        private void HandleConfigurationErrorsException(ConfigurationErrorsException exception)
        {
            string _message = exception.Message;

            // Configuration errors are logged as errors and then shown the same way as parse
            // errors.
            AppLogger.LogError(_message, CLASS_NAME);
            if ( HttpContext.Current != null && HttpContext.Current.Response != null )
            {
                // некоторые технические детали не должны выводиться в окончательной версии продукта
                if (HttpContext.Current.Request == null || !HttpContext.Current.Request.IsLocal)
                    _message = "Произошла непредвиденная ошибка. Обратитесь за помощью к администратору.";

                // инициируем вывод сообщения об ошибке
                HttpContext.Current.Response.Write(HttpUtility.HtmlEncode(_message).Replace("\r", "").Replace("\n", "<br>"));
                if ( HttpContext.Current.Server != null )
                    HttpContext.Current.Server.ClearError();
            }
        }

        private void HandleNoConnectionException(Exception exception)
        {
            AppLogger.LogWarning("Подключение с сервером не установлено.", CLASS_NAME);
            // ReturnUrl stays empty when there is no HTTP context.
            string redirectUrl = "";

            if ( HttpContext.Current != null )
                redirectUrl = HttpContext.Current.Server.UrlEncode(HttpContext.Current.Request.RawUrl);
            
            // Uses the NoAutoLogin and ReturnUrl parameter names that LoginForm parses, so stored
            // credentials are not retried and the user can come back. A raw URL /Reports.aspx?id=5
            // becomes ReturnUrl=%2fReports.aspx%3fid%3d5.
            Redirect.ToUrl( string.Format("/Default.aspx?NoAutoLogin=1&ReturnUrl={0}", redirectUrl) );
        }

        private void HandleRequestTimeoutException(Exception exception)
        {
            AppLogger.LogWarning(exception.Message, CLASS_NAME);
            Redirect.ToErrorPage(exception.Message);
        }

        private void HandleRequestProcessingException(Exception exception)
        {
            RequestProcessingException requestException = (RequestProcessingException)exception;
            // These two codes are logged as warnings and their text is shown. Any other code is
            // logged as an error with full info, optionally reported, and ends on the generic
            // error page.
            if( requestException.ErrorCode == RequestProcessingError.TooManySubPointsInReport ||
                requestException.ErrorCode == RequestProcessingError.MonthNotClosedChangeNotAllowed )
            {
                AppLogger.LogWarning(exception.Message, CLASS_NAME);
                Redirect.ToErrorPage(exception.Message);
            }
            else
            {
                AppLogger.LogError("Ошибка выполнения запроса на сервере.\n\n" + WebContext.GetFullInfo() + "\n\n" + ExceptionUtils.Dump(exception), CLASS_NAME);

                if( Configuration.SendBugReport )
                    WebBugReport.Send("Ошибка выполнения запроса на сервере.", ExceptionUtils.Dump(exception));

                Redirect.ToErrorPage();
            }
        }

        private void HandleRequestDisconnectException(Exception exception)
        {
            AppLogger.LogWarning(exception.Message, CLASS_NAME);

            // Same redirect target and parameters as HandleNoConnectionException.
            string redirectUrl = HttpContext.Current.Server.UrlEncode(HttpContext.Current.Request.RawUrl);
            Redirect.ToUrl("/Default.aspx?NoAutoLogin=1&ReturnUrl=" + redirectUrl);
        }

        private void HandlePermissionDeniedException(Exception exception)
        {
            AppLogger.LogWarning(exception.Message, CLASS_NAME);
            Redirect.ToErrorPage(exception.Message);
        }

        /// <summary>
        /// Попытка обработать исключение типа NullReferenceException.
        /// Часто возникает при массированных запросах к DXR.axd.
        /// </summary>
        /// <returns>true, если удалось перенаправить на страницу с ошибкой.</returns>
        private bool HandleNullReferenceException(Exception exception)
        {
            // получение информации о текущем запросе
            HttpRequest request = HttpContext.Current.Request;

            // обработка запросов к DXR.axd
            if ( request.Url.AbsolutePath.ToUpper() == "/DXR.AXD" && 
                (request.QueryString.Count == 0 || request.QueryString.AllKeys[0] == null || request.QueryString.AllKeys[0] == "") )
            {
                // Only a request to /DXR.axd, compared case-insensitively, with no query string or
                // an empty first key gets here. Any other null reference returns false and reaches
                // the generic path.
                AppLogger.LogError(
                    "Ошибка запроса ресурсов по адресу /DXR.axd.\r\n" +
                    WebContext.GetFullInfo()      + "\n\n" +
                    ExceptionUtils.Dump(exception),
                    CLASS_NAME );

                Redirect.ToErrorPage();
                return true;
            }

            return false;
        }
		
        private void HandleFormatException( Exception exception )
        {
            // Logged as an error with full request info and not sent as a bug report.
            AppLogger.LogError(
                "Ошибка неверного формата входных данных.\r\n" +
                WebContext.GetFullInfo() + "\r\n" +
                ExceptionUtils.Dump(exception),
                CLASS_NAME );
            Redirect.ToErrorPage();
        }

        private bool HandleArgumentException( Exception exception )
        {
            // Without a request or response there is nothing to inspect or write to, so the
            // exception goes back to the generic path.
            if (HttpContext.Current == null ||
                HttpContext.Current.Request == null ||
                HttpContext.Current.Response == null)
                return false;

            // получение информации о текущем запросе
            HttpRequest request = HttpContext.Current.Request;

            // проверка на наличие "недопустимых" символов в запросе
            char[] invalidPathChars = Path.GetInvalidPathChars();
            // The path and query are URL-decoded first, so an encoded character such as %00 or %7C
            // is checked in its decoded form.
            string pathAndQuery     = HttpUtility.UrlDecode(request.Url.PathAndQuery);
            for( int i = 0; i < pathAndQuery.Length; i++ )
            {
                char ch = pathAndQuery[i];
                // The first invalid character ends the scan after the message is written. An
                // ArgumentException on a URL with no invalid characters returns false.
                if( Array.IndexOf(invalidPathChars, ch) >= 0 )
                {
                    AppLogger.LogError(
                        "Ошибка неверного формата строки запроса.\r\n" +
                        WebContext.GetFullInfo() + "\r\n" + ExceptionUtils.Dump(exception),
                        CLASS_NAME);

                    // инициируем вывод сообщения об ошибке
                    string _message = "";
                    if( HttpContext.Current.Request.IsLocal )
                        _message = exception.Message;
                    else
                        _message = "Произошла непредвиденная ошибка. Обратитесь за помощью к администратору.";

                    HttpContext.Current.Response.Write(HttpUtility.HtmlEncode(_message).Replace("\r", "").Replace("\n", "<br>"));
                    if( HttpContext.Current.Server != null )
                        HttpContext.Current.Server.ClearError();
                    return true;
                }
            }
            return false;
        }

        public static void HandleVersionMismatchException( VersionMismatchException exception )
        {
            // The mismatch text is logged in every case before any other check.
            AppLogger.LogError( exception.Message, CLASS_NAME );

            string message;
            // For example, server build 100 with client build 120 means the web interface is newer
            // than the server, so the message says an update cannot help.
            if( exception.ServerVersion.BuildNumber < exception.ClientVersion.BuildNumber )
            {
                AppLogger.LogError("Версия веб-интерфейса больше версии сервера ЛЭРС УЧЕТ. Обновление невозможно.", CLASS_NAME);

                // Each user message starts with the exception text, and {0} is filled with the
                // phone suffix or a period.
                message = string.Format( exception.Message + "\n\nВерсия веб-интерфейса больше версии сервера ЛЭРС УЧЕТ. Обновление невозможно.\n\nОбратитесь к администратору для обновления системы ЛЭРС УЧЕТ{0}",
                    (Configuration.ContactPhone.Length == 0 ? "." : string.Format(" (телефон: {0}).", Configuration.ContactPhone)) );

                Redirect.ToErrorPage( message, false );
            }

            // The Disabled, AccessDenied and Failed states each log a reason and redirect with a
            // specific message for the administrator.
            if( Updater.State == Updater.UpdateState.Disabled )
            {
                AppLogger.LogError("Автоматическое обновление компонентов системы отключено.", CLASS_NAME );

                message = string.Format( exception.Message + "\n\nАвтоматическое обновление компонентов системы отключено.\n\nОбратитесь к администратору для обновления веб-интерфейса ЛЭРС УЧЕТ{0}",
                    (Configuration.ContactPhone.Length == 0 ? "." : string.Format(" (телефон: {0}).", Configuration.ContactPhone)) );

                Redirect.ToErrorPage( message, false );
            }

            if( Updater.State == Updater.UpdateState.AccessDenied )
            {
                AppLogger.LogError("Нет разрешения на установку обновлений ЛЭРС УЧЕТ. Добавьте учетную запись Windows под которой работает веб-интерфейс (RallatroWebAccount) в группу \"Обновление ЛЭРС УЧЕТ\".", CLASS_NAME);

                message = string.Format( exception.Message + "\n\nНет разрешения на установку обновлений ЛЭРС УЧЕТ. Более подробную информацию см. в журнале веб-интерфейса\n\nОбратитесь к администратору для обновления веб-интерфейса ЛЭРС УЧЕТ{0}",
                    (Configuration.ContactPhone.Length == 0 ? "." : string.Format(" (телефон: {0}).", Configuration.ContactPhone)) );

                Redirect.ToErrorPage( message, false );
            }

            if( Updater.State == Updater.UpdateState.Failed )
            {
                AppLogger.LogError("Установка обновления завершена с ошибкой. Более подробную информацию см. в журнале агента обновления. Попробуйте перезапустить веб-сервер.", CLASS_NAME);

                message = string.Format( exception.Message + "\n\nУстановка обновления завершена с ошибкой. Более подробную информацию см. в журнале агента обновления. Попробуйте перезапустить веб-сервер.\n\nОбратитесь к администратору для обновления веб-интерфейса ЛЭРС УЧЕТ{0}",
                    (Configuration.ContactPhone.Length == 0 ? "." : string.Format(" (телефон: {0}).",
                    Configuration.ContactPhone)) );

                Redirect.ToErrorPage( message, false );
            }

            // While an update is pending or running, the user is asked to retry later. The update
            // agent is started only from NotStarted, after the redirect call.
            if( Updater.State == Updater.UpdateState.NotStarted || Updater.State == Updater.UpdateState.Performed )
            {
                Redirect.ToErrorPage( "Выполняется автоматическое обновление системы. Повторите запрос позже.", false );
                if ( Updater.State == Updater.UpdateState.NotStarted )
                    Updater.RunUpdateAgent();
            }

            // Success here means the update finished but the old build is still running in memory.
            if( Updater.State == Updater.UpdateState.Success )
			{
                AppLogger.LogError("Обновление успешно завершено, но по какой-то из причин приложение не было выгружено из памяти и выполняется его старая версия. Попробуйте перезапустить пул приложений вручную.", CLASS_NAME);

                message = string.Format( exception.Message + "\n\nОбновление успешно завершено, но по какой-то из причин приложение не было выгружено из памяти и выполняется его старая версия. Попробуйте перезапустить пул приложений вручную.\n\nОбратитесь к администратору для обновления веб-интерфейса ЛЭРС УЧЕТ{0}",
                    (Configuration.ContactPhone.Length == 0 ? "." : string.Format(" (телефон: {0}).", Configuration.ContactPhone)) );

                Redirect.ToErrorPage( message, false );
            }
        }
    }
}
