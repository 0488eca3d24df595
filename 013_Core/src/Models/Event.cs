namespace DraveDex.Cloud.Core.Models
{
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    using Newtonsoft.Json;

    /// <summary>
    /// Collection of events as they occur.
    /// </summary>
    [System.Serializable]
    public class CloudEventMessage : CloudDataMessageBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CloudEventMessage"/> class.
        /// </summary>
        public CloudEventMessage() : base("Event")
        {
            // Starts empty so events can be appended as they occur.
            this.Payload = new List<EventPayload>();
        }

        /// <summary>
        /// Gets the event data.
        /// </summary>
        [JsonProperty("payload")]
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public IList<EventPayload> Payload { get; set; }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString()
        {
            // Three payloads give "Event: tagA + 2 more". An empty list gives "no data + 0 more"
            // and a null list gives "empty".
            string message = "empty";
            if (this.Payload != null)
            {
                string temp = "no data";
                int remaining = this.Payload.Count;

                if (remaining > 0)
                {
                    temp = this.Payload[0].Tag;
                    remaining--;
                }

                message = $"{temp} + {remaining} more";
            }

            return $"{this.ContentType}: {message}";
        }
    }
}
