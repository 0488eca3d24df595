using System;
using System.Diagnostics.CodeAnalysis;

namespace ValreNex.Messaging
{
    /// <summary>
    /// Provides a method of performing multiple non-transactional asynchronous processing operations.
    /// </summary>
    public interface IMessageHandler : IDisposable
    {
        /// <summary>
        /// Gets the client identity associated with this handler.
        /// </summary>
        QueueIdentity Identity { get; }

        /// <summary>
        /// Gets the current operational state of this handler.
        /// </summary>
        ListenerState State { get; }

        /// <summary>
        /// Gets a value indicating whether message throttling is currently active.
        /// </summary>
        /// <remarks>
        /// Note that this is false by default, throttling has not been requested, and
        /// active when throttling has been requested and is actually limiting the rate
        /// at which messages are retrieved from the queue.
        /// </remarks>
        bool IsThrottleActive { get; }

        /// <summary>
        /// Gets or sets the <see cref="IDataMessageProcessor" /> used to process the
        /// data sent to this client.
        /// </summary>
        IDataMessageProcessor DataProcessor { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="IControlMessageProcessor" /> used to process
        /// control messages.
        /// </summary>
        IControlMessageProcessor ControlProcessor { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="IKeepAliveProcessor" /> used to process
        /// keep-alive <see cref="DataMessage" />s sent from the router.
        /// </summary>
        IKeepAliveProcessor KeepAliveProcessor { get; set; }

        /// <summary>
        /// Starts or resumes message processing.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops message processing.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Stop")]
        void Stop();

        /// <summary>
        /// Occurs when an error has occurred in the message handler, and it is
        /// no longer able to perform its work. Any messages remaining in the
        /// queue will not be processed until this handler is reset.
        /// </summary>
        EventHandler MessageHandlingHalted { get; set; }
    }
}
