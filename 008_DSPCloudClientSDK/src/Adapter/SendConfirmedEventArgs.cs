using System;
using AgentWrapper;

namespace DraveDex.Cloud.Agent.Dsp.Adapter
{
    /// <summary>
    /// This class contains results of a message send request to the IoT Hub.
    /// </summary>
    /// <seealso cref="System.EventArgs" />
    public class SendConfirmedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the message identifier.
        /// </summary>
        /// <value>
        /// The message identifier.
        /// </value>
        public string MessageId { get; }

        /// <summary>
        /// Gets the result.
        /// </summary>
        /// <value>
        /// The result.
        /// </value>
        public IotHubAgentError Result { get; }

        /// <summary>
        /// Gets the result text.
        /// </summary>
        /// <value>
        /// The result text.
        /// </value>
        public String ResultText { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SendConfirmedEventArgs"/> class.
        /// </summary>
        /// <param name="messageId">The message identifier.</param>
        /// <param name="result">The result.</param>
        /// <exception cref="System.ArgumentNullException">messageId</exception>
        public SendConfirmedEventArgs(string messageId, IotHubAgentError result)
        {
            // Null, empty and whitespace-only ids are all rejected, and each is reported as
            // ArgumentNullException.
            if (String.IsNullOrWhiteSpace(messageId))
            {
                throw new ArgumentNullException("messageId");
            }

            MessageId = messageId;
            Result = result;
            // ResultText is derived once from Result, so it always matches the stored code.
            ResultText = result.GetMessage();
        }
    }
}
