using System;
using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;

namespace DraveDex.Cloud.Core.Commands
{
	/// <summary>
	/// represents a request for the agent to execute a specific action.
	/// </summary>
	[Serializable]
	public class CloudCommand
	{
		/// <summary>
		/// Leaves Name and CorrelationId null until they are set, for example by deserialization.
		/// </summary>
		public CloudCommand()
		{
		}

		/// <summary>
		/// Blank names, including whitespace-only ones, throw ArgumentNullException. The command
		/// gets a new GUID correlation id in the hyphenated "D" format, for example
		/// "0f8fad5b-d9cb-469f-a165-70867728950e".
		/// </summary>
		public CloudCommand( string name )
		{
			if( string.IsNullOrWhiteSpace( name ) )
			{
				throw new ArgumentNullException( "name" );
			}

			this.Name = name;
			this.CorrelationId = Guid.NewGuid().ToString( "D" );
		}

		/// <summary>
		/// Use this overload to keep an existing correlation id. Both values must be non-blank.
		/// </summary>
		public CloudCommand( string name, string correlationId )
		{
			if( string.IsNullOrWhiteSpace( name ) )
			{
				throw new ArgumentNullException( "name" );
			}

			if( string.IsNullOrWhiteSpace( correlationId ) )
			{
				throw new ArgumentNullException( "correlationId" );
			}

			this.Name = name;
			this.CorrelationId = correlationId;
		}

		/// <summary>
		/// The command format version number.
		/// </summary>
		[JsonProperty( "version" )]
		public string Version { get; set; }

		/// <summary>
		/// The name of the command.
		/// </summary>
		[JsonProperty( "name" )]
		public string Name { get; set; }

		/// <summary>
		/// A unique string assigned to each request command, so that subsequent response command can be 
		/// identified as relating the original request.
		/// </summary>
		[JsonProperty( "correlation-id" )]
		public string CorrelationId { get; set; }

		/// <summary>
		/// The name of the action that this command should trigger immediately after the command is done processing.
		/// Valid values are:
		/// - send
		/// - upload
		/// - none
		/// - null (default: send)
		/// </summary>
		[JsonProperty( "trigger-action" )]
		public string TriggerAction { get; set; }
	}
}
