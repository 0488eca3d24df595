/*
 * Defines the "UpdateTagList" command, which reports a list of tag keys together with the agent
 * host and a creation timestamp.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using DraveDex.Cloud.Core.Models;

namespace DraveDex.Cloud.Core.Commands
{
	/// <summary>
	/// send a list of tags from an agent to the cloud.
	/// </summary>
	[Serializable]
	public class UpdateTagListCommand : CloudCommand
	{
		public UpdateTagListCommand()
			: base( "UpdateTagList" )
		{
			TagKeys = new List<string>();
			// The time is read once here and stored as a formatted string. It therefore records
			// when the command was built, not when it was sent.
			GeneratedAt = DateTime.UtcNow.FormatTimestamp();
		}

		[JsonProperty( "generated-at" )]
		public string GeneratedAt { get; set; }

		[JsonProperty( "agent-host" )]
		public string AgentHost { get; set; }

		[JsonProperty( "tag-keys" )]
		[SuppressMessage( "Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly" )]
		public IList<string> TagKeys { get; set; }
	}
}
