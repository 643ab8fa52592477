/*
 * Exposes the signed-in user's login, display name and description as static properties for API
 * callers, each reading Authorization.User only after checking Authorization.IsUserAuthorized, and
 * returning an empty string when no session is connected.
 */
using Rallatro.Administration;

namespace Rallatro.Web.Api
{
    /// <summary>Представляет класс, получающий данные о пользователе в системе.</summary>
    public class User
    {
        /// <summary>Сетевое имя учетной записи пользователя.</summary>
        public static string Login
        {
            get
            {
                // The check must come first because Authorization.User is null when nobody is
                // authorized, so reading its members would throw.
                if (Authorization.IsUserAuthorized == false) return string.Empty;
                return Authorization.User.Login;
            }
        }

        /// <summary>Отображаемое имя пользователя.</summary>
        public static string DisplayName
        {
            get
            {
                if (Authorization.IsUserAuthorized == false) return string.Empty;
                return Authorization.User.DisplayName;
            }
        }

        /// <summary>Описание.</summary>
        public static string Description
        {
            get
            {
                if (Authorization.IsUserAuthorized == false) return string.Empty;
                return Authorization.User.Description;
            }
        }
    }
}
