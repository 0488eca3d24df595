namespace DraveDex.Cloud.Core.Models
{
    using DraveDex.Cloud.Core.Commands;

    using Newtonsoft.Json;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Response for acknowledged commands.
    /// </summary>
    [System.Serializable]
    public class CloudCommandResponseMessage : CloudAgentMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CloudCommandResponseMessage" /> class.
        /// </summary>
        public CloudCommandResponseMessage()
            : base("CommandResponse")
        {
            // Created empty so responses can be appended directly and a message with none
            // serializes as an empty array.
            this.Responses = new List<CloudCommandResponse>();
        }

        /// <summary>
        /// Gets or sets the list of responses.
        /// </summary>
        /// <value>
        /// The responses.
        /// </value>
        [JsonProperty("responses")]
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public IList<CloudCommandResponse> Responses { get; set; }
    }
}
