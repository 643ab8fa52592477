using System;
using Rallatro.Debugging;

namespace Rallatro.Web
{
    /// <summary>Отчет об ошибке для разработчика.</summary>
    internal static class WebBugReport
    {
        private static readonly string CLASS_NAME = typeof(WebBugReport).FullName;

        /// <summary>Составляет отчет об ошибке из ее описания и сведений о сеансе, настройках, системе и сборках и отправляет его разработчику.</summary>
        /// <param name="message">Краткое описание ошибки.</param>
        /// <param name="details">Подробности ошибки.</param>
        internal static void Send(string message, string details)
        {
            try
            {
                // The description, request info, system and assembly sections are joined with
                // blank lines.
                BugReportService.Send(message, String.Join("\r\n\r\n", details,
                    WebContext.GetFullInfo(), "Система:\r\n" + SystemInfo.GetInfo(), "Сборки:\r\n" + SystemInfo.GetAssembliesInfo()));
            }
            catch (Exception ex)
            {
                // Sending failures are only logged, so reporting never throws out of the exception
                // handler.
                AppLogger.LogError("Не удалось отправить отчет об ошибке.\n\n" + ex, CLASS_NAME);
            }
        }
    }
}
