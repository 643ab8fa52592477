using System;
using System.Web;

namespace Rallatro.Web
{
    /// <summary>
    /// Приложение веб-интерфейса.
    /// </summary>
    public class Global : HttpApplication
    {
        /// <summary>
        /// Необработанная ошибка приложения передается обработчику ошибок веб-интерфейса.
        /// </summary>
        protected void Application_Error(object sender, EventArgs e)
        {
            // Every exception that no page catches ends here, including those thrown by Images for
            // unsupported values.
            new WebExceptionHandler().Handle();
        }
    }
}
