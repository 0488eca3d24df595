using System;
using Newtonsoft.Json;
using DraveDex.Cloud.Core.Models;
using System.Diagnostics.CodeAnalysis;

namespace DraveDex.Cloud.Core.Commands
{
	/// <summary>
	/// represents a response to a request .
	/// </summary>
	[Serializable]
	public class CloudCommandResponse
	{
		/// <summary>
		/// Every other constructor chains here, so a newly built response never has a null
		/// Properties.
		/// </summary>
		public CloudCommandResponse()
		{
			this.Properties = new PropertyDictionary();
		}

		public CloudCommandResponse( string name, string correlationId )
			: this()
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
		/// Copies the name and correlation id so the reply can be matched to its request. Status,
		/// Code and Details stay at null, 0 and null for the caller to fill in.
		/// </summary>
		public CloudCommandResponse( CloudCommand request )
			: this()
		{
			if( request == null )
			{
				throw new ArgumentNullException( "request" );
			}

			this.Name = request.Name;
			this.CorrelationId = request.CorrelationId;
		}

		[SuppressMessage( "Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "DraveDex.Cloud.Core.Commands.CloudCommandResponse.set_Message(System.String)" )]
		public CloudCommandResponse( UnknownCommand unknownCommand )
			: this()
		{
			if( unknownCommand == null )
			{
				throw new ArgumentNullException( "unknownCommand" );
			}

			this.Name = unknownCommand.UnknownName;
			this.CorrelationId = unknownCommand.CorrelationId;
			this.Status = CommandStatus.Unknown;
			this.Code = -1;
			this.Details = "The command was not recognized by the agent.";
		}

		/// <summary>
		/// The name of the command that this response is associated with.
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
		/// The status of the execution of the requested operation.
		/// </summary>
		[JsonProperty( "status" )]
		public string Status { get; set; }

		/// <summary>
		/// An integer that indicates the specific error.
		/// </summary>
		[JsonProperty( "code" )]
		public int Code { get; set; }

		/// <summary>
		/// A human readable string that provides additional information as to why/how the operation succeeded or failed.
		/// </summary>
		[JsonProperty( "details" )]
		public string Details { get; set; }

		/// <summary>
		/// Settable so a serializer can assign it. Assigning null is not prevented.
		/// </summary>
		[JsonProperty( "properties" )]
		[SuppressMessage( "Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly" )]
		public PropertyDictionary Properties { get; set; }
	}
}
