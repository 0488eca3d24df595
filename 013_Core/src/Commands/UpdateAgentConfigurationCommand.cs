using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using DraveDex.Cloud.Core.Configuration;

namespace DraveDex.Cloud.Core.Commands
{
	[Serializable]
	public class UpdateAgentConfigurationCommand : CloudCommand
	{
		/// <summary>
		/// All three maps start empty. Json.NET fills them from the "settings", "addresses" and
		/// "tokens" objects.
		/// </summary>
		public UpdateAgentConfigurationCommand()
			: base( "UpdateAgentConfiguration" )
		{
			Settings = new Dictionary<string, string>();
			Addresses = new Dictionary<string, string>();
			// Tokens is a dictionary here, while ReadAgentConfigurationResponse exposes tokens as
			// a list.
			Tokens = new Dictionary<string, string>();
		}

		/// <summary>
		/// The Agent's settings in a JSON-ready format.
		/// </summary>
		[JsonProperty( "settings" )]
		[SuppressMessage( "Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly" )]
		public Dictionary<string, string> Settings { get; set; }

		/// <summary>
		/// The Agent's addresses in a JSON-ready format.
		/// </summary>
		[JsonProperty( "addresses" )]
		[SuppressMessage( "Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly" )]
		public Dictionary<string, string> Addresses { get; set; }

		/// <summary>
		/// The Agent's tokens in a JSON-ready format.
		/// </summary>
		[JsonProperty( "tokens" )]
		[SuppressMessage( "Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly" )]
		public Dictionary<string, string> Tokens { get; set; }
	}
}
