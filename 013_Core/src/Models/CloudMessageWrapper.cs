namespace DraveDex.Cloud.Core.Models
{
    /// <summary>
    /// Temporary container for received C2D messages before deserializing to desired message type.
    /// </summary>
    [System.Serializable]
    public class CloudMessageWrapper : CloudAgentMessage
    {
        /// <summary>
        /// Gets or sets the serialized message.
        /// </summary>
        public string SerializedMessage { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CloudMessageWrapper" /> class.
        /// </summary>
        public CloudMessageWrapper()
            : base(null)
        {
        }
    }
}
