using System;

namespace Rallatro.Web
{
    /// <summary>Автоматическое обновление веб-интерфейса до версии сервера.</summary>
    internal static class Updater
    {
        /// <summary>Состояние обновления.</summary>
        internal enum UpdateState
        {
            Disabled,
            AccessDenied,
            Failed,
            NotStarted,
            Performed,
            Success
        }

        /// <summary>Текущее состояние обновления: без установленного агента обновления оно отключено.</summary>
        internal static UpdateState State
        {
            // Always Disabled in this class.
            get { return UpdateState.Disabled; }
        }

        /// <summary>Запускает агент обновления.</summary>
        internal static void RunUpdateAgent()
        {
            // Always throws, so callers must check State before calling.
            throw new InvalidOperationException("Агент обновления ЛЭРС УЧЕТ не установлен.");
        }
    }
}
