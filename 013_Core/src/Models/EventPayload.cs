namespace DraveDex.Cloud.Core.Models
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    using Newtonsoft.Json;

    /// <summary>
    /// Contains information about an event.
    /// </summary>
    [System.Serializable]
    public class EventPayload
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EventPayload"/> class.
        /// </summary>
        public EventPayload()
        {
            // Properties is the JsonExtensionData target, so JSON members not mapped to tag,
            // timestamp or schema are collected here on read and written back as top-level members
            // on write.
            this.Properties = new Dictionary<string, object>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EventPayload"/> class.
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <param name="timestamp">The timestamp.</param>
        public EventPayload(string tag, DateTime timestamp)
            : this()
        {
            // Whitespace-only tags are rejected too, with ArgumentNullException.
            if (string.IsNullOrWhiteSpace(tag))
            {
                throw new ArgumentNullException(nameof(tag));
            }

            this.Tag = tag;
            // FormatTimestamp relabels the value as UTC without converting it, so the caller must
            // pass UTC.
            this.Timestamp = timestamp.FormatTimestamp();
        }

        /// <summary>
        /// Gets or sets the tag.
        /// </summary>
        [JsonProperty("tag")]
        public string Tag { get; set; }

        /// <summary>
        /// Gets or sets the timestamp.
        /// </summary>
        [JsonProperty("timestamp")]
        public string Timestamp { get; set; }

        /// <summary>
        /// Gets or sets the format of the payload.
        /// </summary>
        [JsonProperty("schema")]
        public string Schema { get; set; }

        /// <summary>
        /// Gets the properties associated with the event.
        /// </summary>
        [JsonExtensionData]
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public IDictionary<string, object> Properties { get; set; }
    }
}
