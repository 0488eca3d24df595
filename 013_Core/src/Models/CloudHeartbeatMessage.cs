namespace DraveDex.Cloud.Core.Models
{
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    using Newtonsoft.Json;

    /// <summary>
    /// Information about the state of an agent and host.
    /// </summary>
    [System.Serializable]
    public class CloudHeartbeatMessage : CloudAgentMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CloudHeartbeatMessage" /> class.
        /// </summary>
        public CloudHeartbeatMessage()
            : base("Heartbeat")
        {
            // Log entries and properties start empty so a heartbeat serializes empty collections
            // instead of nulls.
            this.LogEntries = new List<CloudAgentLogEntry>();
            // PropertyDictionary keys use the default case-sensitive string comparison, so "Host"
            // and "host" are separate entries.
            this.Properties = new PropertyDictionary();
        }

        /// <summary>
        /// Gets or sets the start time.
        /// </summary>
        [JsonProperty("start")]
        public string StartTime { get; set; }

        /// <summary>
        /// Gets or sets the sequence at runtime.
        /// </summary>
        [JsonProperty("sequence")]
        public int Sequence { get; set; }

        /// <summary>
        /// Gets or sets the triggering interval in minutes.
        /// </summary>
        [JsonProperty("interval")]
        public int IntervalMinutes { get; set; }

        /// <summary>
        /// Gets the properties.
        /// </summary>
        [JsonProperty("properties")]
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public PropertyDictionary Properties { get; set; }

        /// <summary>
        /// Gets the log entries.
        /// </summary>
        [JsonProperty("log-entries")]
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public IList<CloudAgentLogEntry> LogEntries { get; set; }
    }
}
