using System;
using AgentWrapper;
using AgentWrapper.WrapperModels;

namespace DraveDex.Cloud.Agent.Dsp.Adapter
{
    /// <summary>
    /// Event argument object for message received event.
    /// </summary>
    /// <seealso cref="System.EventArgs" />
    public class MessageReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        public AgentMessageModel Message { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageReceivedEventArgs"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <exception cref="System.ArgumentNullException">message</exception>
        public MessageReceivedEventArgs(AgentMessageModel message)        
        {
            // Only null is rejected; the model's contents are not checked. Handlers can rely on
            // Message being non-null and nothing more.
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            Message = message;
        }
    }
}
