namespace DraveDex.Cloud.Core.Models
{
    using DraveDex.Cloud.Core.Commands;

    using Newtonsoft.Json;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Instructions for the agent to perform.
    /// </summary>
    [System.Serializable]
    public class CloudCommandMessage : CloudAgentMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CloudCommandMessage" /> class.
        /// </summary>
        public CloudCommandMessage()
            : base("Command")
        {
            // Created empty so a command message can be filled, or serialized with no commands,
            // without null checks.
            this.Commands = new List<CloudCommand>();
        }

        /// <summary>
        /// Gets or sets the list of commands to execute.
        /// </summary>
        /// <value>
        /// The commands.
        /// </value>
        [JsonProperty("commands")]
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public IList<CloudCommand> Commands { get; set; }
    }
}
