using System.Diagnostics;

namespace Rallatro.Web
{
    /// <summary>
    /// Запись сообщений в журнал событий Windows.
    /// </summary>
    internal class EventLogger
    {
        /// <summary>
        /// Источник событий в журнале.
        /// </summary>
        private const string EVENT_SOURCE = "RallatroWeb";

        /// <summary>
        /// Записать в журнал сообщение об ошибке.
        /// </summary>
        /// <param name="message">Текст сообщения.</param>
        internal static void LogError( string message )
        {
            Log(message, EventLogEntryType.Error);
        }

        /// <summary>
        /// Записать в журнал информационное сообщение.
        /// </summary>
        /// <param name="message">Текст сообщения.</param>
        internal static void LogMessage( string message )
        {
            Log(message, EventLogEntryType.Information);
        }

        /// <summary>
        /// Shared by both public methods. Any failure, including a missing event source, is
        /// swallowed, so logging never throws into the caller.
        /// </summary>
        private static void Log( string message, EventLogEntryType type )
        {
            try
            {
                // запись выполняется только если источник событий зарегистрирован
                if ( !EventLog.SourceExists(EVENT_SOURCE) )
                    return;

                // The source must be set before WriteEntry, and the using block releases the log
                // after each single write.
                using ( EventLog eventLog = new EventLog() { Source = EVENT_SOURCE } )
                {
                    eventLog.WriteEntry(message, type);
                }
            }
            catch
            {
                // ошибки записи в журнал событий игнорируются
            }
        }
    }
}
