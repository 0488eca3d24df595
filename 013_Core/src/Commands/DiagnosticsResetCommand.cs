using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace DraveDex.Cloud.Core.Commands
{

	/// <summary>
	/// represents a command to reset the diagnostic data of the given targets..
	/// </summary>
	[Serializable]
	public class DiagnosticsResetCommand : CloudCommand
	{
		/// <summary>
		/// Targets starts empty rather than null. Deserialized JSON can still replace it with null.
		/// </summary>
		public DiagnosticsResetCommand()
			: base( "DiagnosticsReset" )
		{
			Targets = new List<string>();
		}

		[JsonProperty( "targets" )]
		[SuppressMessage( "Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly" )]
		public IList<string> Targets { get; set; }
	}
}
