/*
 * Sends site information either as telemetry or as a file upload, chosen once from a setting read
 * at construction. It does no collection and, because it derives from TransportControllerBase
 * directly, assigns no data-message sequence numbers.
 */
using DraveDex.Cloud.Core.Configuration;
using DraveDex.Cloud.Core.Models;

namespace DraveDex.Cloud.Core.Transport
{
    public class SiteInformationTransportController : TransportControllerBase<SiteInformation>
    {
        private const string USE_TELEMETRY_KEY = "TransportTelemetrySiteInfo";
        public SiteInformationTransportController(IMessageTransport transporter) : base(transporter)
        {
            // Reads the setting once; later changes take effect only by assigning UseTelemetry.
            UseTelemetry = CoreExtensions.IsSettingActive(USE_TELEMETRY_KEY);
        }

        public override string ContentType => "SiteInformation";
        public override int CollectionSize => 0;
        public override bool IsCollectionPending => false;
        protected override bool IsCollectionSupported => false;

        /// <summary>
        /// Gets or sets a value indicating whether to send site information as a telemetry message
        /// as opposed to a file upload.
        /// </summary>
        public bool UseTelemetry { get; set; }

        protected override void SendMessage(SiteInformation message)
        {
            // Bypasses the base send and hands both the message and its serialized form to the
            // chosen transporter method.
            if (UseTelemetry)
                Transporter.SendTelemetry(message, MessageSerializer.Serialize(message));
            else
                Transporter.FileUpload(message, MessageSerializer.Serialize(message));
        }
    }
}
