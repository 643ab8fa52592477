namespace Rallatro.Web
{
    /// <summary>Тип сообщения окна сообщений.</summary>
    internal enum MessageType
    {
        /// <summary>
        /// Declaration order fixes the values: Error is 0, Warning 1, Information 2.
        /// </summary>
        Error,
        Warning,
        Information
    }
}
