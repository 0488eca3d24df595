/*
 * Defines the "BulkData" command, which carries a list of requests. Each request names a tag and a
 * content type, with start and end times kept as plain strings. The JSON attributes fix the wire
 * names, such as "content-type".
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace DraveDex.Cloud.Core.Commands
{
	[Serializable]
	public class BulkDataCommand : CloudCommand
	{
		public BulkDataCommand()
			: base( "BulkData" )
		{
			Requests = new List<BulkDataRequest>();
		}

		[JsonProperty( "requests" )]
		[SuppressMessage( "Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly" )]
		public IList<BulkDataRequest> Requests { get; set; }
	}

	[Serializable]
	public class BulkDataRequest
	{
		[JsonProperty( "tag" )]
		public string Tag { get; set; }

		[JsonProperty( "content-type" )]
		public string ContentType { get; set; }

		[JsonProperty( "start" )]
		public string StartTime { get; set; }

		[JsonProperty( "end" )]
		public string EndTime { get; set; }

		/// <summary>
		/// With ContentType "csv", Tag "T1", start "S" and end "E", this returns "csv for [T1] from
		/// S to E UTC.".
		/// </summary>
		public override string ToString()
		{
			return string.Format( "{0} for [{1}] from {2} to {3} UTC.",
				ContentType, Tag, StartTime, EndTime );
		}
	}
}
