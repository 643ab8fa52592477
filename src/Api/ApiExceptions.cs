using System;

namespace Rallatro.Web.Api
{
    /// <summary>
    /// Ошибка вызова метода API. Соединение не установлено.
    /// </summary>
    public class ApiNoConnectionException : Exception
    {
        /// <summary>
        /// Internal, so only this assembly can throw it; other code can only catch it.
        /// </summary>
        internal ApiNoConnectionException()
            : base("Соединение с сервером не установлено или было разорвано.")
        {

        }
    }
}
