/*
 * Defines the parameterless "ReadAgentConfiguration" request and its response. The response
 * returns the agent's settings and addresses as string maps and its tokens as a string collection.
 * Each of the three response constructors creates all three collections itself, so a new
 * collection property must be initialised in every constructor or it stays null. The parameterless
 * constructor leaves Name and CorrelationId unset. The other two copy them from the request or
 * take a given correlation id.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace DraveDex.Cloud.Core.Commands
{
	[Serializable]
	public class ReadAgentConfigurationCommand : CloudCommand
	{
		public ReadAgentConfigurationCommand()
			: base( "ReadAgentConfiguration" )
		{
		}
	}

	[Serializable]
	public class ReadAgentConfigurationResponse : CloudCommandResponse
	{
		public ReadAgentConfigurationResponse()
		{
			Settings = new Dictionary<string, string>();
			Addresses = new Dictionary<string, string>();
			Tokens = new System.Collections.ObjectModel.Collection<string>();
		}

		/// <summary>
		/// The base constructor throws ArgumentNullException when correlationId is null or
		/// whitespace, before any collection is created.
		/// </summary>
		public ReadAgentConfigurationResponse( string correlationId )
			: base( "ReadAgentConfiguration", correlationId )
		{
			Settings = new Dictionary<string, string>();
			Addresses = new Dictionary<string, string>();
			Tokens = new System.Collections.ObjectModel.Collection<string>();
		}

		/// <summary>
		/// The base constructor throws ArgumentNullException when request is null.
		/// </summary>
		public ReadAgentConfigurationResponse( ReadAgentConfigurationCommand request )
			: base( request )
		{
			Settings = new Dictionary<string, string>();
			Addresses = new Dictionary<string, string>();
			Tokens = new System.Collections.ObjectModel.Collection<string>();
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
		/// The Agent's tokens.
		/// </summary>
		[JsonProperty( "tokens" )]
		[SuppressMessage( "Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly" )]
		public System.Collections.ObjectModel.Collection<string> Tokens { get; set; }
	}
}
