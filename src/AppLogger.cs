using System;
using System.IO;

namespace Rallatro.Web
{
    /// <summary>Журнал веб-интерфейса: файлы в папке журналов RALLATRO\Logs общих данных приложений;
    /// ошибки и сообщения пишутся также в журнал событий (EventLogger).</summary>
    internal static class AppLogger
    {
        /// <summary>
        /// Serializes appends from concurrent requests to the same daily file.
        /// </summary>
        private static readonly object syncRoot = new object();

        /// <summary>Папка журналов.</summary>
        internal static string LogFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "RALLATRO", "Logs"); }
        }

        /// <summary>
        /// Errors and plain messages also go to EventLogger. Warnings and debug lines stay only in
        /// the file.
        /// </summary>
        internal static void LogError(string message, string className)
        {
            Write("Ошибка", message, className);
            EventLogger.LogError(message);
        }

        internal static void LogWarning(string message, string className)
        {
            Write("Предупреждение", message, className);
        }

        internal static void LogMessage(string message, string className)
        {
            Write("Сообщение", message, className);
            EventLogger.LogMessage(message);
        }

        /// <summary>Отладочное сообщение; пишется только если включена настройка DebugLog.</summary>
        internal static void LogDebug(string message, string className)
        {
            // Debug lines are dropped entirely unless Configuration.DebugLog is set.
            if (Configuration.DebugLog)
                Write("Отладка", message, className);
        }

        private static void Write(string level, string message, string className)
        {
            try
            {
                lock (syncRoot)
                {
                    // Creating the folder is a no-op when it already exists, so it is safe on
                    // every write.
                    Directory.CreateDirectory(LogFolder);
                    // One file per local calendar day. Each line starts with the local time, the
                    // level and the class name.
                    File.AppendAllText(Path.Combine(LogFolder, "RallatroWeb_" + DateTime.Now.ToString("yyyyMMdd") + ".log"),
                        String.Format("{0:yyyy-MM-dd HH:mm:ss} [{1}] {2}: {3}\r\n", DateTime.Now, level, className, message));
                }
            }
            catch (Exception)
            {
                // журнал недоступен: сообщение теряется, но работа страницы не прерывается
            }
        }
    }
}
