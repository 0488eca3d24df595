namespace ValreNex.Messaging
{
    /// <summary>
    /// Processes inbound <see cref="DataMessage"/>s.
    /// </summary>
    public interface IDataMessageProcessor
    {
        /// <summary>
        /// Gets or sets the <see cref="IDataMessageFilter" /> used to determine whether the
        /// message meets specified criteria.
        /// </summary>
        IDataMessageFilter Filter { get; set; }

        /// <summary>
        /// Processes inbound <see cref="DataMessage" />s.
        /// </summary>
        /// <param name="context">The <see cref="IProcessingContext"/> for the message to be processed.</param>
        void Process(IProcessingContext context);
    }
}
