using DraveDex.Cloud.Core.Models;

namespace DraveDex.Cloud.Core.Transport
{
#pragma warning disable 1591
    /// <summary>
    /// Source settings telemetry messages have no specific collection logic so they
    /// are STILL ignoring the client content sizes and digest size issues.
    /// </summary>
    public class SourceSettingsTransportController : DataMessageTransportController<CloudSourceSettingsMessage>
    {
        public SourceSettingsTransportController(IMessageTransport transporter)
            : base(transporter)
        { }

        /// <summary>
        /// Routing key used by TransportControllerManager for source settings messages.
        /// </summary>
        public override string ContentType => "SourceSettings";
        protected override bool IsCollectionSupported => false;
    }
}
