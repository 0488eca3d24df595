using System;
using System.Messaging;

namespace ValreNex.Messaging
{
    /// <summary>
    /// Define's the requirements for a class that can send messages to a specified queue.
    /// </summary>
    public interface IMessageWriter : IDisposable
    {
        /// <summary>
        /// Gets or sets the fully-qualified queue path to send messages to.
        /// </summary>
        string QueuePath { get; set; }

        /// <summary>
        /// Sends the specified message body to the queue specified in the
        /// current <see cref="QueuePath"/> property.
        /// </summary>
        /// <param name="messageBody">The message body to be sent to the specified queue.</param>
        void SendMessage(MessageBody messageBody);

        /// <summary>
        /// Sends the specified message to the queue specified in the current
        /// <see cref="QueuePath"/> property.
        /// </summary>
        /// <param name="message">The message to be sent to the specified queue.</param>
        void SendMessage(Message message);
    }
}
