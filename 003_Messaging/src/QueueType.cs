namespace ValreNex.Messaging
{
    /// <summary>
    /// Defines the possible queue types that this system supports.
    /// </summary>
    public enum QueueType
    {
        /// <summary>The type of queue was not specified.</summary>
        Unknown = 0,

        /// <summary>The queue carries <see cref="ControlMessage" />s.</summary>
        Control,

        /// <summary>The queue carries <see cref="DataMessage" />s.</summary>
        Data,

        /// <summary>The queue stores messages that are awaiting a retry for processing.</summary>
        Retry
    }
}
