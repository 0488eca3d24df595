namespace ValreNex.Messaging
{
    /// <summary>
    /// Indicates the operational state of <see cref="IMessageHandler"/> classes.
    /// </summary>
    public enum ListenerState
    {
        /// <summary>
        /// The listener is inactive. Message handling has not been started.
        /// </summary>
        Inactive,

        /// <summary>
        /// Messages are being processed.
        /// </summary>
        Active,

        /// <summary>
        /// Message handling has been suspended by throttling, though other queue operations (like
        /// keep-alive messages and control messages) are operating normally.
        /// </summary>
        Paused
    }
}
