namespace DraveDex.Cloud.Core.Models
{
    using System;

    using Newtonsoft.Json;

    /// <summary>
    /// Message that can be used to send string containing any serialized data.
    /// </summary>
    [Serializable]
    public class CloudGenericMessage : CloudAgentMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CloudGenericMessage" /> class.
        /// </summary>
        public CloudGenericMessage()
            : base("Generic")
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CloudGenericMessage"/> class.
        /// </summary>
        /// <param name="payloadContentType">Type of content to include in the message.</param>
        /// <param name="payload">Serializable payload to include in the message.</param>
        /// <exception cref="ArgumentNullException">
        /// payloadContentType
        /// or
        /// payload
        /// </exception>
        public CloudGenericMessage(string payloadContentType, object payload)
            : this()
        {
            // Whitespace-only content types are rejected too, with ArgumentNullException.
            if (string.IsNullOrWhiteSpace(payloadContentType))
            {
                throw new ArgumentNullException(nameof(payloadContentType));
            }

            if (payload == null)
            {
                throw new ArgumentNullException(nameof(payload));
            }

            // The content type is set only after both checks pass.
            this.PayloadContentType = payloadContentType;
            // The payload is stored as a JSON string, so it appears in the message JSON as an
            // escaped string inside "payload". ConvertPayload reverses this.
            this.Payload = JsonConvert.SerializeObject(payload);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CloudGenericMessage"/> class.
        /// </summary>
        /// <param name="payload">Serializable payload to include in the message.</param>
        /// <exception cref="ArgumentNullException">payload</exception>
        public CloudGenericMessage(object payload)
            : this()
        {
            // A null payload is rejected here rather than being serialized as "null".
            if (payload == null)
            {
                throw new ArgumentNullException(nameof(payload));
            }

            // Uses the namespace-qualified name of the runtime type, not the declared type, so a
            // derived instance is labelled with the derived type.
            this.PayloadContentType = payload.GetType().FullName;
            this.Payload = JsonConvert.SerializeObject(payload);
        }

        /// <summary>
        /// Gets the type of content containing in the payload.
        /// </summary>
        [JsonProperty("payload-content-type")]
        public string PayloadContentType { get; set; }

        /// <summary>
        /// Gets the contents of the message.
        /// </summary>
        [JsonProperty("payload")]
        public string Payload { get; set; }
    }
}
