using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace DraveDex.Cloud.Core.Commands
{
	/// <summary>
	/// represents a request to gather all the diagnostic information from the cloud agent.
	/// </summary>
	[Serializable]
	public class DiagnosticsRequestCommand : CloudCommand
	{
		/// <summary>
		/// Targets starts empty rather than null. Deserialized JSON can still replace it with null.
		/// </summary>
		public DiagnosticsRequestCommand()
			: base( "DiagnosticsRequest" )
		{
			Targets = new List<string>();
		}

		[JsonProperty( "targets" )]
		[SuppressMessage( "Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly" )]
		public IList<string> Targets { get; set; }
	}
}
