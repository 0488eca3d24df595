namespace DraveDex.Cloud.Core.Models
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    /// <summary>
    /// Information about a data quality issue.
    /// </summary>
    [System.Serializable]
    public class CloudDataQualityMessage : CloudAgentMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CloudDataQualityMessage"/> class.
        /// </summary>
        public CloudDataQualityMessage() : base("DataQuality")
        {
        }

        /// <summary>
        /// Gets or sets the reason.
        /// </summary>
        [JsonProperty("reason"), JsonConverter(typeof(StringEnumConverter))]
        public DataQualityReason Reason { get; set; }

        /// <summary>
        /// Gets or sets the detailed data quality message.
        /// </summary>
        [JsonProperty("details")]
        public string Details { get; set; }
    }
}
