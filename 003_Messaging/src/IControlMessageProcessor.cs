namespace ValreNex.Messaging
{
    /// <summary>
    /// Processes inbound <see cref="ControlMessage" />s.
    /// </summary>
    public interface IControlMessageProcessor
    {
        /// <summary>
        /// Gets or sets the <see cref="IDataMessageFilter" /> that must be satisfied by data messages
        /// before they're processed.
        /// </summary>
        IDataMessageFilter ClientFilter { get; set; }

        /// <summary>
        /// Processes inbound <see cref="ControlMessage"/>s.
        /// </summary>
        /// <param name="controlMessage">The inbound <see cref="ControlMessage" /> to be processed.</param>
        void Process(ControlMessage controlMessage);
    }
}
