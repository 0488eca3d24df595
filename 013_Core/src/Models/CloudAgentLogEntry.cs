namespace DraveDex.Cloud.Core.Models
{
    using Newtonsoft.Json;

    /// <summary>
    /// Transmitted log messages.
    /// </summary>
    [System.Serializable]
    public class CloudAgentLogEntry
    {
        /// <summary>
        /// Gets or sets the priority.
        /// </summary>
        [JsonProperty("pri")]
        public CloudLogPriority Priority { get; set; }

        /// <summary>
        /// Gets or sets the timestamp in UTC.
        /// </summary>
        [JsonProperty("ts")]
        public string Timestamp { get; set; }

        /// <summary>
        /// Gets or sets the location.
        /// </summary>
        [JsonProperty("loc")]
        public string Target { get; set; }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        [JsonProperty("msg")]
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the identifier of the log entry.
        /// </summary>
        [JsonProperty("id")]
        public long Id { get; set; }
    }
}
