using System;
using System.Configuration;

namespace Rallatro.Web
{
    /// <summary>Настройки веб-интерфейса из раздела appSettings файла Web.config.</summary>
    internal static class Configuration
    {
        /// <summary>Страницы, которые можно выбрать начальной.</summary>
        internal enum DefaultPages
        {
            MeasurePointList,
            NodeList,
            Map
        }

        /// <summary>Адрес сервера ЛЭРС УЧЕТ.</summary>
        internal static string ServerAddress { get { return GetString("ServerAddress", "localhost"); } }

        /// <summary>Порт сервера ЛЭРС УЧЕТ.</summary>
        internal static int ServerPort { get { return GetInt("ServerPort", 10000); } }

        /// <summary>Время ожидания выполнения запроса к серверу, мс.</summary>
        internal static int OperationTimeout { get { return GetInt("OperationTimeout", 60000); } }

        /// <summary>Писать в журнал отладочные сообщения.</summary>
        internal static bool DebugLog { get { return GetBool("DebugLog"); } }

        /// <summary>Отправлять отчеты об ошибках.</summary>
        internal static bool SendBugReport { get { return GetBool("SendBugReport"); } }

        /// <summary>Телефон службы поддержки.</summary>
        internal static string ContactPhone { get { return GetString("ContactPhone", ""); } }

        /// <summary>Адрес электронной почты службы поддержки.</summary>
        internal static string ContactEmail { get { return GetString("ContactEmail", ""); } }

        /// <summary>Веб-интерфейс встроен в другое приложение.</summary>
        internal static bool IntegratedMode { get { return GetBool("IntegratedMode"); } }

        /// <summary>Начальная страница для учетных записей, у которых она не задана.</summary>
        internal static DefaultPages DefaultPage
        {
            // Parsing ignores letter case, so "map" gives Map; a value naming no member makes
            // Enum.Parse throw on every read of this property.
            get { return (DefaultPages)Enum.Parse(typeof(DefaultPages), GetString("DefaultPage", "MeasurePointList"), true); }
        }

        /// <summary>
        /// Settings are read from appSettings on every property access and never cached.
        /// </summary>
        private static string GetString(string name, string defaultValue)
        {
            // A key missing from appSettings yields the default, but a key present with an empty
            // value yields the empty string.
            return ConfigurationManager.AppSettings[name] ?? defaultValue;
        }

        private static int GetInt(string name, int defaultValue)
        {
            int value;
            // A missing, empty or non-numeric value, or one outside the int range, falls back to
            // the default: "60s" gives 60000.
            return int.TryParse(ConfigurationManager.AppSettings[name], out value) ? value : defaultValue;
        }

        private static bool GetBool(string name)
        {
            bool value;
            // Only a value parsing as true, in any letter case, enables the flag; a missing key or
            // an unparsable value gives false.
            return bool.TryParse(ConfigurationManager.AppSettings[name], out value) && value;
        }
    }
}
