namespace DraveDex.Cloud.Core
{
    using System;

    /// <summary>
    /// Interface for objects wishing to receive log messages from the Cloud Agent.
    /// </summary>
    public interface ILogWriter
    {
        /// <summary>
        /// Writes the specified log message.
        /// </summary>
        /// <param name="priority">The priority.</param>
        /// <param name="target">The target of the message.</param>
        /// <param name="message">The message.</param>
        /// <param name="exception">An optional exception to be recorded with the log message.</param>
        void Write(CloudLogPriority priority, string target, string message, Exception exception);
    }
}
