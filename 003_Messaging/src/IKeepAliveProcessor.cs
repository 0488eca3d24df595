using System.Messaging;

namespace ValreNex.Messaging
{
    /// <summary>
    /// Processes inbound <see cref="Message" />s that are <see cref="DataMessage" /> keep-alives.
    /// </summary>
    /// <remarks>
    /// Keep-alives are intentionally not done as <see cref="ControlMessage" />s. This allows
    /// control messages to be queued behind a growing set of data messages, for example,
    /// while still allowing the router to test the client's ability to handle inbound messages.
    /// </remarks>
    public interface IKeepAliveProcessor
    {
        /// <summary>
        /// Processes inbound <see cref="Message"/>s that are <see cref="DataMessage" />
        /// keep-alives.
        /// </summary>
        /// <param name="message">The inbound <see cref="Message" /> to be processed.</param>
        void Process(Message message);
    }
}
