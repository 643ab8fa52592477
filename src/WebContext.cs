/*
 * Gathers diagnostic text about the running web application: assembly title and version, client
 * configuration, the connected server and account, and the current HTTP request and session.
 * GetFullInfo joins the configuration, server and session sections into one report, and the
 * session section embeds the request line and headers built by GetRequestRaw. Values come from the
 * static HttpContext, Authorization, SessionContext and Configuration members, so the result
 * depends on the request thread that calls it. The version string is worked out once and then kept
 * in a static field.
 */
using System;
using System.Text;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.Web;
using System.IO;
using Rallatro.Common;
using Rallatro.Debugging;
using System.Reflection;
using Rallatro.Utils;
using System.Web.UI;

namespace Rallatro.Web
{
    /// <summary>
    /// Класс, описывающий текущий контекст работы веб-приложения
    /// </summary>
    class WebContext
    {
        /// <summary>
        /// Cache for GetApplicationVersion; null means not yet computed, and once the fallback has
        /// run it is never null again.
        /// </summary>
        private static string staticAppVersion = null;

        /// <summary>
        /// Возвращает заголовок веб-приложения (в соответствии со значением атрибута AssemblyTitle)
        /// </summary>
        internal static string GetApplicationTitle()
        {
            Assembly currentAssembly = Assembly.GetExecutingAssembly();
            if (currentAssembly != null)
            {
                // Inherited attributes are excluded (false), and if several title attributes are
                // returned the first one is used.
                object[] attributes = currentAssembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                // When there is no title attribute, the simple assembly name is cut from FullName
                // at the first comma, so "Name, Version=..., Culture=..." gives "Name".
                if ((attributes != null) && (attributes.Length > 0))
                {
                    return ((AssemblyTitleAttribute)attributes[0]).Title;
                }
                else // no AssemblyTitle attribute available, returning the executable name since the process in running
                    return currentAssembly.FullName.Split(new char[] { ',' })[0];
            }
            else
                return "<Неизвестное приложение>";
        }

        /// <summary>
        /// Возвращает текущую версию веб-приложения
        /// </summary>
        public static string GetApplicationVersion()
        {
            // The version is resolved only on the first call, and later calls return the cached
            // string.
            if (staticAppVersion == null)
            {
                string executablePath = GetExecutablePath();
                // An empty path skips the file lookup; ProductVersion is read from the file's
                // version resource and may be null.
                if (!string.IsNullOrEmpty(executablePath))
                    staticAppVersion = FileVersionInfo.GetVersionInfo(executablePath).ProductVersion;
                if (staticAppVersion != null)
                    staticAppVersion = staticAppVersion.Trim();
                // A missing, null or whitespace-only product version falls back to the fixed
                // default, because Trim turns whitespace into an empty string, so the method never
                // returns null or empty.
                if (string.IsNullOrEmpty(staticAppVersion))
                {
                    staticAppVersion = "1.0.0.0";
                }
            }
            return staticAppVersion;
        }
        /// <summary>Возвращает полный путь до текущей сборки</summary>
        private static string GetExecutablePath()
        {
            Assembly currentAssembly = Assembly.GetExecutingAssembly();
            if (currentAssembly != null)
            {
                // Location is the path the assembly was loaded from, normalised by GetFullPath;
                // the empty string in the other branch makes GetApplicationVersion skip the file
                // lookup.
                return Path.GetFullPath(currentAssembly.Location);
            }
            else
                return "";
        }

        /// <summary>Возвращает информацию о конфигурации клиентского ПО</summary>
        internal static string GetConfigurationInfo()
        {
            StringBuilder sb = new StringBuilder();
            // Each line ends with CRLF so that this section can be concatenated into the
            // GetFullInfo report.
            sb.AppendFormat("Версия веб-интерфейса ЛЭРС УЧЕТ: {0}\r\n", RallatroInfo.LocalFullVersion);
            sb.AppendFormat("Адрес сервера ЛЭРС УЧЕТ: {0}:{1}\r\n", Configuration.ServerAddress, Configuration.ServerPort);
            sb.AppendFormat("Включена отладка: {0}\r\n", Configuration.DebugLog);
            sb.AppendFormat("Включена отправка отчетов об ошибке: {0}\r\n", Configuration.SendBugReport);
            return sb.ToString();
        }

        /// <summary>Возвращает информацию о сессии на клиенте </summary>
        internal static string GetSessionInfo()
        {
            // Outside a request, when there is no current HttpContext or Request, a placeholder
            // line is returned instead of throwing.
            if ((HttpContext.Current == null) || (HttpContext.Current.Request == null)) return "<Не удалось получить информацию о сессии>";

            HttpRequest request = HttpContext.Current.Request;
            string ipAddress = request.ServerVariables["REMOTE_ADDR"];
            // REMOTE_ADDR is the direct peer, and X-Forwarded-For is set by forwarding proxies;
            // when absent it is null, which AppendFormat prints as empty.
            string realIpAddress = request.ServerVariables["HTTP_X_FORWARDED_FOR"];

            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("Адрес удаленного хоста, с которого пришел запрос: {0}.\r\nРеальный адрес хоста, с которого пришел запрос: {1}\r\n", ipAddress, realIpAddress);
            sb.AppendFormat("SessionID: {0}\r\n", ((HttpContext.Current.Session == null) ? "<Сессия недоступна>" : HttpContext.Current.Session.SessionID));
            // IsCallback and IsPostBack exist only on Page handlers, so for any other handler, or
            // when no handler is set, a placeholder is printed.
            string isCallback = ((HttpContext.Current.CurrentHandler != null) && HttpContext.Current.CurrentHandler is Page) ? ((Page)HttpContext.Current.CurrentHandler).IsCallback.ToString() : "<значение неизвестно>";
            string isPostBack = ((HttpContext.Current.CurrentHandler != null) && HttpContext.Current.CurrentHandler is Page) ? ((Page)HttpContext.Current.CurrentHandler).IsPostBack.ToString() : "<значение неизвестно>";
            sb.AppendFormat("IsCallBack: {0}\r\nIsPostBack: {1}\r\n", isCallback, isPostBack);
            // Passes false so that only the request line and headers go into the report, never the
            // body.
            sb.AppendFormat("\r\nТекущий запрос:\r\n{0}\r\n", GetRequestRaw(false));
            return sb.ToString();
        }

        /// <summary>
        /// Возвращает информацию о текущей конфигурация на клиенте, а также о сервере ЛЭРС УЧЕТ и сессии 
        /// </summary>
        internal static string GetFullInfo()
        {
            // The sections always appear in the same order: configuration, then server, then
            // session.
            return string.Format("Конфигурация веб-интерфейса:\r\n{0}\r\nИнформация о системе ЛЭРС УЧЕТ:\r\n{1}\r\nИнформация о сессии:\r\n{2}\r\n",
                GetConfigurationInfo(), GetRallatroInfo(), GetSessionInfo());
        }

        /// <summary>Информация о сервере ЛЭРС УЧЕТ</summary>
        internal static string GetRallatroInfo()
        {
            // Without an authorized user nothing is read from SessionContext.Server, so the
            // server, owner and licence lines are left out.
            if (!Authorization.IsUserAuthorized) return "<Соединение с сервером ЛЭРС УЧЕТ не установлено>";

            Rallatro.Administration.Account account = Authorization.User;
            // A null account gives an empty login and display name instead of an exception.
            string login = account == null ? "" : account.Login;
            string accountName = account == null ? "" : account.DisplayName;
            string version = !Authorization.IsUserAuthorized ? "<Версия неизвестна>" : SessionContext.Server.Version.ToString();
            
            StringBuilder result = new StringBuilder();
            result.AppendFormat("Версия сервера ЛЭРС УЧЕТ: {0}\r\n", version);
            result.AppendFormat("Имя входа в ЛЭРС УЧЕТ: '{0}', Отображаемое имя: '{1}', Группы учетных записей: {2}\r\n", login, accountName, GetAccountGroupNames());
            result.AppendFormat("Контактная информация: {0}\r\n", Configuration.ContactEmail);
            result.AppendFormat("Владелец: {0}\r\n", SessionContext.Server.Owner);
            result.AppendFormat("Номер лицензии: {0}\r\n", SessionContext.Server.License.LicenseNumber);
            // Each licence line shows the total count followed by the number in use.
            result.AppendFormat("Лицензий на объекты учета: {0}, используется {1}\r\n", SessionContext.Server.License.NodeLicenseCount, SessionContext.Server.License.NodeLicenseUsed);
            result.AppendFormat("Лицензий на поквартирный опрос: {0}, используется {1}\r\n", SessionContext.Server.License.CommunalPollLicenseCount, SessionContext.Server.License.CommunalPollLicenseUsed);
            return result.ToString();
        }

        /// <summary>
        /// Возвращает текст текущего запроса
        /// </summary>
        /// <param name="getRequestBodyRaw">признак, указывающий необходимо ли вернуть информацию о теле запроса</param>
        private static string GetRequestRaw(bool getRequestBodyRaw)
        {
            // Returns an empty string when there is no request, which leaves the request section
            // of GetSessionInfo empty.
            if ((HttpContext.Current == null) || (HttpContext.Current.Request == null)) return "";
            HttpRequest request = HttpContext.Current.Request;

            // The first line has the form of an HTTP request line: method, absolute URI, then the
            // protocol from SERVER_PROTOCOL.
            string result = request.HttpMethod + " " + request.Url.AbsoluteUri + " " + request.ServerVariables["SERVER_PROTOCOL"] + "\r\n";
            // Every header is written as "Name: value", and IsSecretHeader replaces the Cookie and
            // Authorization values with a placeholder.
            foreach (string key in request.Headers.AllKeys)
                result += string.Format("{0}: {1}\r\n", key, IsSecretHeader(key) ? "<скрыто>" : request.Headers[key]);
            if (getRequestBodyRaw)
            {
                long inputStreamLength = 0;
                // Length can throw for streams that do not support it; the exception is swallowed
                // and the length stays 0, which skips the body.
                try { inputStreamLength = request.InputStream.Length; }
                catch { }
                if (inputStreamLength > 0)
                {
                    byte[] bytes = new byte[inputStreamLength];
                    //запоминаем текущую позицию
                    long originalPosition = request.InputStream.Position;
                    //читаем с начала потока
                    request.InputStream.Position = 0;
                    // Reads from position 0, then restores the original position in finally so
                    // later readers of the input stream find it where it was; a failed restore is
                    // ignored. A single Read may return fewer bytes than requested, and the rest
                    // of the buffer then stays zero.
                    try { request.InputStream.Read(bytes, 0, (int)inputStreamLength); }
                    finally
                    {
                        //устанавливает позицию на прежнюю
                        try { request.InputStream.Position = originalPosition; }
                        catch { }
                    }

                    // The body is decoded as UTF-8 whatever charset the request declares.
                    result += "\r\n" + Encoding.UTF8.GetString(bytes);
                }
            }
            // Trailing CR and LF characters are stripped so the caller decides the final line
            // break.
            return result.TrimEnd('\r', '\n');
        }

        /// <summary>Проверяет, содержит ли заголовок запроса секретные данные</summary>
        private static bool IsSecretHeader(string key)
        {
            // Header names are compared case-insensitively, so "cookie" and "AUTHORIZATION" are
            // masked as well.
            return string.Equals(key, "Cookie", StringComparison.OrdinalIgnoreCase)
                || string.Equals(key, "Authorization", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Вспомогательный метод, формирующий имена групп текущей учетной записи, разделенные запятой</summary>
        private static string GetAccountGroupNames()
        {
            // Returns empty when there is no user or no group list; otherwise the groups are
            // joined with ", ".
            if (Authorization.User != null && Authorization.User.Groups != null)
                return Utils.ArrayUtils.JoinToString(Authorization.User.Groups, ", ");
            return "";
        }
    }
}
