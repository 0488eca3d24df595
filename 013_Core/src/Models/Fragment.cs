namespace DraveDex.Cloud.Core.Models
{
    using Newtonsoft.Json;

    /// <summary>
    /// Portion of a larger message whose total size exceeds the maximum allowed for a message.
    /// </summary>
    [System.Serializable]
    public class CloudFragmentMessage : CloudAgentMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CloudFragmentMessage" /> class.
        /// </summary>
        public CloudFragmentMessage()
            : base("Fragment")
        {
        }

        /// <summary>
        /// Gets or sets the unique message identifier.
        /// </summary>
        [JsonProperty("id")]
        public string MessageId { get; set; }

        /// <summary>
        /// Gets or sets the sequence.
        /// </summary>
        [JsonProperty("sequence")]
        public int Sequence { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this is the last fragment.
        /// </summary>
        [JsonProperty("isfinal")]
        public bool IsFinal { get; set; }

        /// <summary>
        /// Gets or sets the portion of the serialized message carried by this fragment.
        /// </summary>
        [JsonProperty("data")]
        public string Data { get; set; }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString()
        {
            // Example: "Fragment: abc Seq=2 Final=False".
            return $"{this.ContentType}: {this.MessageId} Seq={this.Sequence} Final={this.IsFinal}";
        }
    }
}
