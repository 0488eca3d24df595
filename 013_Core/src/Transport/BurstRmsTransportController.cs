using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DraveDex.Cloud.Core.Models;

namespace DraveDex.Cloud.Core.Transport
{
    /// <summary>
    /// Burst-RMS telemetry messages have no specific collection logic and they
    /// are STILL ignoring the client content sizes and digest size issues.
    /// </summary>
    public class BurstRmsTransportController : DataMessageTransportController<CloudBurstRmsMessage>
    {
        public BurstRmsTransportController(IMessageTransport transporter)
            : base(transporter)
        { }

        /// <summary>
        /// This is the dictionary key in TransportControllerManager; messages whose ContentType is
        /// "BurstRms" are routed here.
        /// </summary>
        public override string ContentType => "BurstRms";
        protected override bool IsCollectionSupported => false;
    }
}
