namespace DraveDex.Cloud.Core
{
    /// <summary>
    /// Cloud message log priority descriptions.
    /// </summary>
    public enum CloudLogPriority
    {
        /// <summary>
        /// The diagnostic priority should be used to record verbose diagnostic information
        /// that will not be reported under normal circumstances. This priority may contain
        /// more detail log information.
        /// </summary>
        Diagnostic = 0,

        /// <summary>
        /// The information priority is the default and normal priority.
        /// </summary>
        Information = 1,

        /// <summary>
        /// The warning priority is utilized for all warnings that will not cause the agent to
        /// operate in an error state.
        /// </summary>
        Warning = 2,

        /// <summary>
        /// Logs the exception priority.
        /// </summary>
        Error = 3,

        /// <summary>
        /// Below diagnostic: kept out of the log entry cache.
        /// </summary>
        Verbose = -1,

        /// <summary>
        /// Numerically these two rank above Error, so any comparison by value treats them as more
        /// severe than errors. Verbose, at -1, ranks below Diagnostic.
        /// </summary>
        Informational = 4,

        Important = 5
    }
}
