namespace ValreNex.Messaging
{
    /// <summary>
    /// Defines event priorities for logged messages.
    /// </summary>
    public enum MessageLogPriority
    {
        /// <summary>
        /// Indicates a diagnostic message.
        /// </summary>
        Diagnostic = 0,

        /// <summary>
        /// Indicates an informational message.
        /// </summary>
        Information = 1,

        /// <summary>
        /// Indicates a warning message.
        /// </summary>
        Warning = 2,

        /// <summary>
        /// Indicates an error message.
        /// </summary>
        Error = 3,
    }
}
