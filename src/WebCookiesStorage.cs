/*
 * Stores the user's chosen data period and one-window-mode setting in browser cookies and reads
 * them back. The setters write to the current Response with an expiry one year from now, and the
 * getters read the incoming Request cookies. With no current HTTP context the setters do nothing
 * and the getters return null.
 */
using System;
using System.Web;
using Rallatro.Administration;

namespace Rallatro.Web
{
    public class Cookies
    {
        /// <summary>Сохраняет выбранный период данных в Cookies</summary>
        internal static void SetDataPeriod(DateTime startDate, DateTime endDate)
        {
            if ((HttpContext.Current == null) || (HttpContext.Current.Response == null)) return;
            HttpResponse response = HttpContext.Current.Response;
            // Dates are stored as yyyyMMdd, which drops the time of day; GetDataPeriod parses this
            // same format.
            response.Cookies["StartDate"].Value = startDate.ToString("yyyyMMdd");
            response.Cookies["StartDate"].Expires = DateTime.Now.AddYears(1);
            response.Cookies["EndDate"].Value = endDate.ToString("yyyyMMdd");
            response.Cookies["EndDate"].Expires = DateTime.Now.AddYears(1);
        }
        /// <summary>Заргужает из Cookies выбранный период данных</summary>
        internal static DataPeriod GetDataPeriod()
        {
            DateTime startDate, endDate;
            if ((HttpContext.Current == null) || (HttpContext.Current.Response == null)) return null;
            // Both cookies must exist and parse exactly as yyyyMMdd after URL-decoding; a null
            // value becomes an empty string, which fails to parse. If either date is missing or
            // malformed, the whole period is null, never just one date.
            if (((HttpContext.Current.Request.Cookies["StartDate"] == null) || !DateTime.TryParseExact(HttpUtility.UrlDecode(HttpContext.Current.Request.Cookies["StartDate"].Value ?? ""), "yyyyMMdd", null, System.Globalization.DateTimeStyles.None, out startDate))
                || ((HttpContext.Current.Request.Cookies["EndDate"] == null) || !DateTime.TryParseExact(HttpUtility.UrlDecode(HttpContext.Current.Request.Cookies["EndDate"].Value ?? ""), "yyyyMMdd", null, System.Globalization.DateTimeStyles.None, out endDate)))
            {
                return null;
            }
            return new DataPeriod() { StartDate = startDate, EndDate = endDate };
        }

        /// <summary>
        /// Plain holder for the two parsed dates; nothing checks that StartDate comes before
        /// EndDate.
        /// </summary>
        internal class DataPeriod
        {
            internal DateTime StartDate, EndDate;
        }

        /// <summary>Сохраняет пользовательские настройки учетной записи в Cookies</summary>
        internal static void SetAccountConfiguration(AccountConfiguration configuration)
        {
            if ((HttpContext.Current == null) || (HttpContext.Current.Response == null)) return;
            HttpResponse response = HttpContext.Current.Response;
            // The flag is stored as "1" or "0".
            response.Cookies["OneWindowMode"].Value = configuration.OneWindowMode ? "1" : "0";
            response.Cookies["OneWindowMode"].Expires = DateTime.Now.AddYears(1);
        }
        /// <summary>Загружает из Cookies пользовательские настройки учетной записи</summary>
        internal static AccountConfiguration GetAccountSettings()
        {
            if ((HttpContext.Current == null) || (HttpContext.Current.Response == null)) return null;
            // Only OneWindowMode is filled from the cookie: the value "1" gives true, while a
            // missing cookie or any other value gives false.
            AccountConfiguration result = new AccountConfiguration();
            if((HttpContext.Current.Request.Cookies["OneWindowMode"] == null) || (HttpContext.Current.Request.Cookies["OneWindowMode"].Value != "1"))
                result.OneWindowMode = false;
            else
                result.OneWindowMode = true;
            return result;
        }
    }
}
