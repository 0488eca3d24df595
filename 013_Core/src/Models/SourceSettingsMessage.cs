namespace DraveDex.Cloud.Core.Models
{
    using Newtonsoft.Json;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Information about a source setting.
    /// </summary>
    [System.Serializable]
    public class SourceSetting
    {
        /// <summary>
        /// Gets or sets the name of the source setting.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the time the value last changed.
        /// </summary>
        [JsonProperty("timestamp")]
        public string Timestamp { get; set; }

        /// <summary>
        /// Gets or sets the value of the setting.
        /// </summary>
        [JsonProperty("value")]
        public object Value { get; set; }
    }

    /// <summary>
    /// Message containing source settings.
    /// </summary>
    [System.Serializable]
    public class CloudSourceSettingsMessage : CloudDataMessageBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CloudSourceSettingsMessage" /> class.
        /// </summary>
        public CloudSourceSettingsMessage()
            : base("SourceSettings")
        {
            // Starts empty so source settings payloads can be appended directly.
            this.Payload = new List<SourceSettingsPayload>();
        }

        /// <summary>
        /// Gets the payload.
        /// </summary>
        [JsonProperty("payload")]
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public IList<SourceSettingsPayload> Payload { get; set; }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString()
        {
            // Three payloads give "SourceSettings: srcA + 2 more". An empty list gives "no data +
            // 0 more" and a null list gives "empty".
            string message = "empty";
            if (this.Payload != null)
            {
                string temp = "no data";
                int remaining = this.Payload.Count;

                if (remaining > 0)
                {
                    // Unlike the other data messages, this shows the payload's Source rather than
                    // a tag.
                    temp = this.Payload[0].Source;
                    remaining--;
                }

                message = $"{temp} + {remaining} more";
            }

            return $"{this.ContentType}: {message}";
        }
    }
}
