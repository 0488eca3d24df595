namespace ValreNex.Messaging
{
    /// <summary>
    /// Defines the various states that a message processing context may find itself in.
    /// </summary>
    public enum ProcessingState
    {
        /// <summary>The message is still valid, and should be evaluated again.</summary>
        Pending,

        /// <summary>All wrap-up processing has been completed for the message.</summary>
        Complete,

        /// <summary>A failure has been detected, and the message should be re-enqueued.</summary>
        Retry,

        /// <summary>A failure has occurred, and the message should be saved for analysis.</summary>
        Failed
    }
}
