namespace DraveDex.Cloud.Core.Models
{
    using Newtonsoft.Json;

    /// <summary>
    /// Base concrete class for data messages transmitted to the cloud.
    /// </summary>
    [System.Serializable]
    public class CloudDataMessageBase : CloudAgentMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CloudDataMessageBase" /> class.
        /// </summary>
        public CloudDataMessageBase(string contentType)
            : base(contentType)
        {
        }

        /// <summary>
        /// Gets or sets the data sequence set.
        /// </summary>
        [JsonProperty("sequence-set")]
        public string SequenceSet { get; set; }

        /// <summary>
        /// Gets or sets the current data sequence, whose value is between
        /// zero and one less than the <see cref="CloudAgentSettings.DataPackageCount"/> value.
        /// </summary>
        [JsonProperty("sequence")]
        public int Sequence { get; set; }
    }
}
