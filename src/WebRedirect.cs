using System;
using Rallatro.Common;
using System.Web.UI;
using System.Web;
using DevExpress.Web;
using Rallatro.Web.Client;
using Rallatro.Administration;
    
namespace Rallatro.Web
{
    /// <summary>
    /// Redirects in a way that works for normal requests and for DevExpress callbacks.
    /// </summary>
    class Redirect
    {
        /// <summary>Перенаправляет на заданную страницу или возвращает JavaScript для переадресации на указанную страницу (в случае клиентского обмена)</summary>
        /// <param name="redirectUrl">Путь, на который нужно перенаправить</param>
        internal static void ToUrl(string redirectUrl)
        {
            ToUrl(redirectUrl, false);
        }
        /// <summary>Перенаправляет на заданную страницу или возвращает JavaScript для переадресации на указанную страницу (в случае клиентского обмена)</summary>
        /// <param name="redirectUrl">Путь, на который нужно перенаправить</param>
        /// <param name="execute">Признак, указывающий, требуется ли полная переадресация на страницу</param>
        internal static void ToUrl(string redirectUrl, bool execute)
        {
            if (System.Web.HttpContext.Current == null) return;
            HttpContext context = System.Web.HttpContext.Current;
            // Clears any pending server error so it does not override the navigation below.
            context.Server.ClearError();

            // During a callback the response is handled by client script, so a plain Redirect
            // would not move the browser. DevExpress sends a client-side redirect instead.
            if ((context.CurrentHandler != null) && (context.CurrentHandler is Page) && ((Page)context.CurrentHandler).IsCallback)
            {
                // if the CallBack is occurring, redirect via the client event
                ASPxWebControl.RedirectOnCallback(redirectUrl);
                // complete the request since no PreRenderComplete event is fired on a callback
                context.ApplicationInstance.CompleteRequest();
            }
            else
            {
                // Server.Execute renders the target within the current request, so the browser URL
                // stays unchanged. Passing false for preserveForm drops the posted form values.
                if (execute) //выполняем переадресацию
                    context.Server.Execute(redirectUrl, false);
                else //выполняем перенаправление
                {
                    // Passing false to Redirect does not abort the thread. CompleteRequest then
                    // skips the rest of the pipeline.
                    context.Response.Redirect(redirectUrl, false);
                    context.ApplicationInstance.CompleteRequest();
                }
            }
            // This flag is set after every path above. The method returns before reaching it only
            // when there is no HttpContext.
            MainMaster.IsTerminating = true;
        }

        /// <summary>
        /// Перенаправляет на страницу, отображающую переданное сообщение об ошибке
        /// </summary>
        /// <param name="message">Сообщение об ошибке</param>
        internal static void ToErrorPage(string message)
        {
            ToErrorPage(message, true);
        }

        internal static void ToErrorPage(string message, bool showLinkDefaultPage)
        {
            // The message is HTML-encoded before URL-encoding, so once the query string is
            // decoded, Error.aspx receives HTML-escaped text.
            string errorUrl = "/Error.aspx?errorMessage=" + HttpUtility.UrlEncode(HttpUtility.HtmlEncode(message));
            if (showLinkDefaultPage)
                errorUrl += "&ShowLinkDefaultPage=1";
            // The error page is executed in place rather than redirected to, so the browser keeps
            // its current URL.
            ToUrl(errorUrl, true);
        }

        /// <summary>
        /// Перенаправляет на страницу, информирующую об ошиьке
        /// </summary>
        internal static void ToErrorPage()
        {
            ToUrl("/Error.aspx", true);
        }
        /// <summary>
        /// Перенаправляет на главную страницу.
        /// </summary>
        internal static void ToMainPage()
        {
            ToUrl(GetUrlForMainPage());
        }

        /// <summary>Возвращает адрес главной страницы</summary>
        internal static string GetUrlForMainPage()
        {
            string locationUrl;
            //если пользователь является арендатором, то перенаправляемся на страницу арендатора
            if (SessionContext.IsExists && SessionContext.Server.Accounts.Current.TenantOfficeOnly)
                locationUrl = "/TenantOffice/Totals.aspx";
            else //иначе определяем адрес страницы по выбранному предпочтению или настройкам, если предпочтение нельзя определить
            {
                // Without a session the preference is treated as Default, which falls back to
                // Configuration.DefaultPage.
                StartPage startPage = SessionContext.IsExists ? SessionContext.Server.Accounts.Current.StartPage : StartPage.Default;
                if (startPage == StartPage.Default)
                {
                    switch (Configuration.DefaultPage)
                    {
                        case Configuration.DefaultPages.MeasurePointList:   locationUrl = "/Main/MeasurePointList.aspx";    break; //список ТУ
                        case Configuration.DefaultPages.NodeList:           locationUrl = "/Main/NodeList.aspx";            break; //список ОУ
                        case Configuration.DefaultPages.Map:                locationUrl = "/Main/Map.aspx";                 break; //карта
                        // Unknown values throw instead of picking a page, so a new DefaultPages
                        // member needs its own case here.
                        default: throw new Exception("Неподдерживаемое значение стартовой страницы StartPageType: " + Configuration.DefaultPage);
                    }
                }
                else
                {
                    switch (startPage)
                    {
                        case StartPage.MeasurePointList:    locationUrl = "/Main/MeasurePointList.aspx";  break;
                        case StartPage.NodeList:            locationUrl = "/Main/NodeList.aspx";          break;
                        case StartPage.Map:                 locationUrl = "/Main/Map.aspx";               break;
                        case StartPage.TenantOffice:        locationUrl = "/TenantOffice/Totals.aspx";    break;
                        // Same rule for StartPage: a new member without a case here throws.
                        default: throw new Exception("Неподдерживаемое значение стартовой страницы StartPage: " + startPage);
                    }
                }
            }
            return locationUrl;
        }
    }
}
