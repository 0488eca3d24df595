namespace DraveDex.Cloud.Core.Models
{
    using System;

    using Newtonsoft.Json;

    /// <summary>
    /// Wrapper for all messages intended for the Azure IoT Hub.
    /// </summary>
    [System.Serializable]
    public class CloudAgentMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CloudAgentMessage"/> class.
        /// </summary>
        /// <param name="contentType">Content type of the message.</param>
        /// <exception cref="System.ArgumentNullException">contentType</exception>
        public CloudAgentMessage(string contentType)
        {
            // Whitespace-only values are rejected as well as null, and both raise
            // ArgumentNullException rather than ArgumentException.
            if (string.IsNullOrWhiteSpace(contentType))
            {
                throw new ArgumentNullException(nameof(contentType));
            }

            this.ContentType = contentType;
            // Stamped at construction, not at send time, in round-trip ("o") form with seven
            // fractional digits and a trailing Z, e.g. "…T12:30:05.1234567Z".
            this.GeneratedAt = DateTime.UtcNow.ToString("o");
        }

        /// <summary>
        /// Gets or sets the message version.
        /// </summary>
        [JsonProperty("version")]
        public string Version { get; set; } = "1.0";

        /// <summary>
        /// Gets the format of the payload.
        /// </summary>
        [JsonProperty("content-type")]
        public string ContentType { get; set; }

        /// <summary>
        /// Gets the date and time of when this message was generated.
        /// </summary>
        [JsonProperty("generated-at")]
        public string GeneratedAt { get; set; }

        /// <summary>
        /// Gets or sets the correlation identifier to use for triggered events.
        /// </summary>
        [JsonProperty("correlation-id")]
        public string CorrelationId { get; set; }

        /// <summary>
        /// Gets or sets the triggered action this message is responding to.
        /// </summary>
        /// <value>
        /// The trigger action.
        /// </value>
        [JsonProperty("trigger-action")]
        public string TriggerAction { get; set; }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString()
        {
            // Shows only the content type, e.g. "Message: Command".
            return $"Message: {this.ContentType}";
        }
    }
}
