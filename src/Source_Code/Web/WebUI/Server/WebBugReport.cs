using System;

namespace Rallatro.Web
{
    /// <summary>Отчет об ошибке для разработчика.</summary>
    internal static class WebBugReport
    {
        /// <summary>Отправляет отчет об ошибке.</summary>
        /// <param name="message">Краткое описание ошибки.</param>
        /// <param name="details">Подробности ошибки.</param>
        internal static void Send(string message, string details)
        {
            throw new NotImplementedException();
        }
    }
}
