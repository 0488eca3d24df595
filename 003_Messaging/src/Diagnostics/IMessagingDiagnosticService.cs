namespace ValreNex.Messaging.Diagnostics
{
    /// <summary>
    /// Provides the ability to query the current state of the messaging subsystem.
    /// At this time, this is implemented using the MSMQ system, but includes
    /// only those abstractions that are considered cross-platform-ish rather
    /// than including any implementation detail, e.g. returning an <see cref="System.Exception"/>
    /// rather than a <see cref="System.Messaging.MessageQueueException" />.
    /// </summary>
    public interface IMessagingDiagnosticService
    {
        /// <summary>
        /// Gets a value indicating whether messaging is available, and that message delivery
        /// operations are supported. This includes checking to make sure that
        /// there's enough disk space to spare.
        /// </summary>
        bool IsAvailable();
        
        /// <summary>
        /// Returns the current state and diagnostic measures for the local messaging system.
        /// </summary>
        MessagingDiagnostics GetDiagnostics();
    }
}
