namespace DraveDex.Cloud.Core.Models
{
    using Newtonsoft.Json;

    /// <summary>
    /// Carries several JSON documents in one string under the content type "TelemetryClient".
    /// </summary>
    [System.Serializable]
    public class TelemetryClientMessage : CloudAgentMessage
    {
        public TelemetryClientMessage() :
            base("TelemetryClient")
        {
        }

        /// <summary>
        /// Gets or sets the payload containing multiple JSON documents.
        /// </summary>
        [JsonProperty("payload")]
        public string Payload { get; set; }
    }
}
