using System;

namespace ValreNex.Messaging
{
    /// <summary>
    /// Defines an interface by which the ValreNex.Messaging library can carry out logging operations.
    /// </summary>
    public interface IMessagingLogger
    {
        /// <summary>
        /// Writes the specified message information to the log.
        /// </summary>
        /// <param name="priority">The priority of the event.</param>
        /// <param name="target">The target that the event references.</param>
        /// <param name="message">The descriptive message of the event.</param>
        /// <param name="exception">The exception being logged, if any.</param>
        void Write(MessageLogPriority priority, string target, string message, Exception exception);
    }
}
