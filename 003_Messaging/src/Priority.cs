namespace ValreNex.Messaging
{
    /// <summary>
    /// Defines the priority of a message. All messages of higher priority are to be handled first, followed by
    /// all messages of <see cref="Normal"/> priority, followed by all messages of
    /// <see cref="Low"/> priority.
    /// </summary>
    public enum Priority
    {
        /// <summary>The lowest priority a queue will accept.</summary>
        Low = 0,

        /// <summary>The normal queue priority.</summary>
        Normal = 1,

        /// <summary>The highest queue priority.</summary>
        High = 2
    }
}
