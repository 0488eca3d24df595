using System.Collections.Generic;
using DraveDex.Cloud.Core.Models;

namespace DraveDex.Cloud.Core.Transport
{
    /// <summary>
    /// Interface for content specific payload splitting instances. Typically these will
    /// subscribe to a single message type by looking at the ContentType property. Load
    /// a collection of message splitter implementations into a list and search the list
    /// by content type value to locate the appopriate instance for the message type.
    /// </summary>
    public interface IMessageSplitter
    {
        /// <summary>
        /// Gets or sets the limit to the number of items inserted into an outbound message.
        /// </summary>
        int ItemLimit { get; set; }
        /// <summary>
        /// Gets the content-type supported by the splitter.
        /// </summary>
        string ContentType { get; }
        /// <summary>
        /// Splits a single message into multiple messages based on the content type and the ItemLimit property.
        /// </summary>
        /// <param name="input">Single message with multiple payload items containing timestamps.</param>
        /// <returns></returns>
        IEnumerable<CloudAgentMessage> Split(CloudAgentMessage input);
    }
}
