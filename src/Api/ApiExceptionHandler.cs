using System;
using Rallatro.Networking;
using Rallatro.Utils;

namespace Rallatro.Web.Api
{
    /// <summary>
    /// Код ошибки вызова метода API.
    /// </summary>
    public enum ErrorCode
    {
        /// <summary>Нет ошибки.</summary>
        None,
        /// <summary>Неверные параметры запроса.</summary>
        IncorrectRequest,
        /// <summary>Сообщение для пользователя.</summary>
        UserMessage,
        /// <summary>Соединение с сервером не установлено или разорвано.</summary>
        NoConnection,
        /// <summary>Внутренняя ошибка.</summary>
        ServerError
    }

    /// <summary>
    /// Преобразует исключение при вызове метода API в ошибку для клиента.
    /// </summary>
    internal static class ApiExceptionHandler
    {
        private static readonly string CLASS_NAME = typeof(ApiExceptionHandler).FullName;

        /// <summary>
        /// Возвращает ошибку для клиента по исключению.
        /// </summary>
        /// <param name="exception">Исключение.</param>
        /// <param name="message">Описание действия, при котором оно возникло.</param>
        internal static ApiError Handle(Exception exception, string message)
        {
            // Connection failures are checked before the user-message group, so a type that
            // matches both groups maps to NoConnection. The exception text goes to the client as
            // is.
            if (exception is ApiNoConnectionException || exception is NoConnectionException || exception is ServerConnectionException || exception is RequestDisconnectException)
                return new ApiError { ErrorCode = ErrorCode.NoConnection, ErrorMessage = exception.Message };

            // These exceptions carry text meant for the user, so the message is passed through
            // unchanged and nothing is logged.
            if (exception is AuthorizationFailedException || exception is PermissionDeniedException || exception is RequestTimeoutException || exception is RallatroException)
                return new ApiError { ErrorCode = ErrorCode.UserMessage, ErrorMessage = exception.Message };

            // Only unexpected exceptions reach this point. The full dump goes to the log.
            AppLogger.LogError(message + "\n\n" + ExceptionUtils.Dump(exception), CLASS_NAME);
            // The client gets only the action description, never the exception text.
            return new ApiError { ErrorCode = ErrorCode.ServerError, ErrorMessage = message };
        }
    }
}
