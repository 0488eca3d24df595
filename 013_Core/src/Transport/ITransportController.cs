using System;
using DraveDex.Cloud.Core.Models;

namespace DraveDex.Cloud.Core.Transport
{
    /// <summary>
    /// Interface definition for transport controllers. These instances handle message transmission
    /// batch sizing.
    /// </summary>
    public interface ITransportController
    {
        /// <summary>
        /// Gets the content type associated with the controller.
        /// </summary>
        string ContentType { get; }
        /// <summary>
        /// Gets or sets the maximum size for a single outbound message. This is in place to prevent
        /// exceeding the Azure IoT Hub message size limits. The default value is 32kb, but it should
        /// be reduced to allow protection for some operating environments. Use the IsTargetExceeded
        /// to check the message sizes before adding messages to the collection.
        /// </summary>
        int TelemetryMaximumSize { get; set; }
        /// <summary>
        /// Gets or sets the target size of a single message.
        /// </summary>
        int TelemetryTargetBytes { get; set; }
        /// <summary>
        /// Gets or sets the timeout between the last Send(message) call and when the
        /// messages are forced into the transport layer for delivery.
        /// </summary>
        TimeSpan CollectionTimeout { get; set; }
        /// <summary>
        /// Gets if there are any messages queued for transmission.
        /// </summary>
        bool IsCollectionPending { get; }
        /// <summary>
        /// Gets the number of bytes currently in the collection pending transmission.
        /// </summary>
        int CollectionSize { get; }

        /// <summary>
        /// Adds the messages to the outbound buffer. If the buffer exceeds the 
        /// maximum size, the buffer is forced to flush into the transport.
        /// </summary>
        /// <param name="message">Message to buffer for forthcoming transmission.</param>
        void Send(CloudAgentMessage message);
        /// <summary>
        /// Empties  the buffer and forces all currently collected items into
        /// the transport layer. This should be used sparringly and only at moments
        /// when an immediate forced transmission is required.
        /// </summary>
        void Flush();
    }
}
