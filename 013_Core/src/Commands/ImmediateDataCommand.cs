/*
 * Defines the "ImmediateData" request and its response. The request names tag keys and free-form
 * platform entries. The response holds a list of readings, each with a name, a value, a UTC
 * timestamp string and a quality. The response gets its name and correlation id either from the
 * request or from a given id, so a reply can be matched to its request.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace DraveDex.Cloud.Core.Commands
{
	[Serializable]
	public class ImmediateDataCommand : CloudCommand
	{
		public ImmediateDataCommand()
			: base( "ImmediateData" )
		{
			TagKeys = new List<string>();
			PlatformRequests = new Dictionary<string, object>();
		}

		[JsonProperty( "tag-keys" )]
		[SuppressMessage( "Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly" )]
		public IList<string> TagKeys { get; set; }

		[JsonProperty( "platform" )]
		[SuppressMessage( "Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly" )]
		public IDictionary<string, object> PlatformRequests { get; set; }
	}

	[Serializable]
	public class ImmediateDataResponse : CloudCommandResponse
	{
		/// <summary>
		/// The base constructor throws ArgumentNullException when correlationId is null or
		/// whitespace.
		/// </summary>
		public ImmediateDataResponse( string correlationId )
			: base( "ImmediateData", correlationId )
		{
			Data = new List<ImmediateReading>();
		}

		/// <summary>
		/// The base constructor throws ArgumentNullException when request is null.
		/// </summary>
		public ImmediateDataResponse( ImmediateDataCommand request )
			: base( request )
		{
			Data = new List<ImmediateReading>();
		}

		[JsonProperty( "data" )]
		[SuppressMessage( "Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly" )]
		public IList<ImmediateReading> Data { get; set; }
	}

	[Serializable]
	public class ImmediateReading
	{
		[JsonProperty( "name" )]
		public string Name { get; set; }

		/// <summary>
		/// Typed as object, so Json.NET writes whatever runtime value is stored.
		/// </summary>
		[JsonProperty( "value" )]
		public object Value { get; set; }

		[JsonProperty( "timestamp-utc" )]
		public string TimestampUtc { get; set; }

		[JsonProperty( "quality" )]
		public string Quality { get; set; }
	}
}
