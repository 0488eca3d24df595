using DraveDex.Cloud.Core.Models;

namespace DraveDex.Cloud.Core.Transport
{
    /// <summary>
    /// Event telemetry messages have no specific collection logic.
    /// </summary>
    public sealed class EventTransportController : DataMessageTransportController<CloudEventMessage>
    {
        public EventTransportController(IMessageTransport transporter)
            : base(transporter)
        { }

        /// <summary>
        /// Routing key used by TransportControllerManager for event messages.
        /// </summary>
        public override string ContentType => "Event";
        protected override bool IsCollectionSupported => false;
    }
}
