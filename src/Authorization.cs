/*
 * Signs the current user in and out of a remote server held in the per-session SessionContext.
 * Login creates the session context on first use, subscribes to version mismatches and connects
 * with basic credentials. IsUserAuthorized and User read the connection state that Login sets up.
 * Logout disconnects and deletes the stored password cookie.
 */
using System;
using System.Web;
using System.Configuration;
using System.Security.Principal;
using System.Security.Cryptography.X509Certificates;

using Rallatro.Administration;
using Rallatro.Networking;
using Rallatro.Web;

namespace Rallatro.Web
{
    /// <summary>Представляет функционал для аутентификации пользователя в системе.</summary>
    internal class Authorization
    {
        private static readonly string CLASS_NAME = typeof(Authorization).FullName;

        #region Properties

        /// <summary>Возвращает признак авторизован ли пользователь.</summary>
        internal static bool IsUserAuthorized
        {
            get 
            {
                // Without a session context there is no Server to ask, so this test must precede
                // the connection check.
                if (SessionContext.IsExists == false) return false;
                return SessionContext.Server.IsConnected;
            }
        }

        /// <summary>Возвращает аккаунт авторизированного пользователя.</summary>
        internal static Account User
        {
            get 
            {
                if (IsUserAuthorized == false) return null;
                return SessionContext.Server.Accounts.Current;
            }
        }

        #endregion

        #region Methods

        /// <summary>Аутентификация пользователя в системе с помощью логина и пароля.</summary>
        /// <param name="userName">Логин для входа.</param>
        /// <param name="password">Пароль входа.</param>
        internal static void Login(string userName, string password)
        {
            if (SessionContext.IsExists == false)
            {
                SessionContext.Initialize();
                // The handler is attached only when the context is created, so repeated logins in
                // one session do not subscribe it twice.
                SessionContext.Server.VersionMismatch += Server_VersionMismatch;
            }
            AppLogger.LogMessage(String.Format("Вход в систему под именем: {0}", userName), CLASS_NAME);
            System.Security.SecureString securedPassword = SecureStringHelper.ConvertToSecureString(password);
            SessionContext.Server.Connect(Configuration.ServerAddress, Configuration.ServerPort, new BasicAuthenticationInfo(userName, securedPassword));
            AppLogger.LogMessage("Вход выполнен. Версия сервера: " + SessionContext.Server.Version, CLASS_NAME);
        }

        /// <summary>Выход из системы.</summary>
        internal static void Logout()
        {
            if (IsUserAuthorized == false) return;
            // The login is read for the log entry before disconnecting, while Accounts.Current is
            // still taken from the live connection.
            AppLogger.LogMessage(String.Format("Выход пользователя {0}.", SessionContext.Server.Accounts.Current.Login), CLASS_NAME);
            SessionContext.Server.Disconnect(2000);

            AuthorizationData.DeletePasswordFromCookie();
        }

        #endregion

        #region Events handlers

        private static void Server_VersionMismatch(object sender, VersionMismatchEventArgs e)
        {
            // Every version mismatch reported by the server is marked as ignored.
            e.Ignore = true;
        }

        #endregion
    }
}
