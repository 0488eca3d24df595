namespace ValreNex.Messaging.Diagnostics
{
    /// <summary>
    /// Indicates and returns a human-readable message about the state of the
    /// local MSMQ subsystem.
    /// </summary>
    public enum MessagingState
    {
        /// <summary>
        /// MSMQ is available, and is not out of space or otherwise busted.
        /// The only thing left to check is whether the message queues
        /// exist or not.
        /// </summary>
        Available,

        /// <summary>
        /// MSMQ services are not running or not installed, so there are no
        /// message queues to access at all.
        /// </summary>
        NotInstalled,
        
        /// <summary>
        /// MSMQ is not running, but is installed. This almost never happens.
        /// </summary>
        NotRunning,
        
        /// <summary>
        /// MSMQ has exceeded its local storage capacity, as configured by
        /// JournalQuotaSize and/or MaximumJournalSize.
        /// </summary>
        SizeLimitExceeded,

        /// <summary>
        /// MSMQ could not provide the current journal size.
        /// </summary>
        SizeNotAvailable,

        /// <summary>
        /// For some reason, the current MSMQ state could not be determined.
        /// </summary>
        Unknown,

        /// <summary>
        /// MSMQ is available but failed for a reason that could not be determined.
        /// </summary>
        IndeterminateFailure,

        /// <summary>
        /// MSMQ's storage is over its size limit.
        /// </summary>
        OverSizeLimit
    }
}
