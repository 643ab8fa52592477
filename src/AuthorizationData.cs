using System;
using System.Text;
using System.Web;
using System.Web.Security;

namespace Rallatro.Web
{
    /// <summary>Данные входа в систему, сохраняемые в Cookies браузера.</summary>
    internal class AuthorizationData
    {
        /// <summary>
        /// Also the purpose string passed to MachineKey, so a protected password only unprotects
        /// when read back through this cookie.
        /// </summary>
        private const string COOKIE_NAME = "Authorization";

        /// <summary>Имя входа.</summary>
        public string UserName { get; set; }

        /// <summary>Пароль.</summary>
        public string Password { get; set; }

        /// <summary>Запомнить пароль для автоматического входа.</summary>
        public bool RememberPassword { get; set; }

        /// <summary>Читает данные входа из Cookies; если их нет, возвращает пустые данные.</summary>
        internal static AuthorizationData ReadFromCookie()
        {
            // Starts with empty strings, so callers always get non-null UserName and Password,
            // even when the cookie is missing.
            var data = new AuthorizationData { UserName = "", Password = "" };
            HttpCookie cookie = HttpContext.Current.Request.Cookies[COOKIE_NAME];
            if (cookie == null)
                return data;

            data.UserName = cookie["UserName"] ?? "";
            data.RememberPassword = cookie["RememberPassword"] == "1";
            if (data.RememberPassword && !String.IsNullOrEmpty(cookie["Password"]))
            {
                // Bad Base64, a changed cookie or a changed machine key all end up here and give
                // an empty password instead of an exception.
                try
                {
                    data.Password = Encoding.UTF8.GetString(MachineKey.Unprotect(Convert.FromBase64String(cookie["Password"]), COOKIE_NAME));
                }
                catch (Exception)
                {
                    data.Password = "";
                }
            }
            return data;
        }

        /// <summary>Записывает данные входа в Cookies; пароль сохраняется зашифрованным и только если его нужно запомнить.</summary>
        internal void WriteToCookie()
        {
            // HttpOnly keeps the cookie out of client script. Each write replaces the whole
            // cookie, so a password key that is not written here is dropped.
            var cookie = new HttpCookie(COOKIE_NAME) { Expires = DateTime.Now.AddYears(1), HttpOnly = true };
            cookie["UserName"] = UserName;
            cookie["RememberPassword"] = RememberPassword ? "1" : "0";
            if (RememberPassword)
                cookie["Password"] = Convert.ToBase64String(MachineKey.Protect(Encoding.UTF8.GetBytes(Password), COOKIE_NAME));
            HttpContext.Current.Response.Cookies.Set(cookie);
        }

        /// <summary>Удаляет пароль из Cookies, сохраняя имя входа.</summary>
        internal static void DeletePasswordFromCookie()
        {
            // Reads first so the stored user name survives the rewrite.
            AuthorizationData data = ReadFromCookie();
            data.Password = "";
            data.RememberPassword = false;
            data.WriteToCookie();
        }
    }
}
