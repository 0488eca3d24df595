using System;
using Newtonsoft.Json;

namespace DraveDex.Cloud.Core.Commands
{
	/// <summary>
	/// Represents a command that was not recognized in the Cloud Agent command registry.
	/// </summary>
	[Serializable]
	public class UnknownCommand : CloudCommand
	{
		/// <summary>
		/// Keeps the original's correlation id so a reply about the unrecognized command can be
		/// matched to its request.
		/// </summary>
		public UnknownCommand( CloudCommand original )
			: base( "Unknown" )
		{
			if( original == null )
			{
				throw new ArgumentNullException( "original" );
			}

			CorrelationId = original.CorrelationId;
			UnknownName = original.Name;
			Original = original;
		}

		/// <summary>
		/// Original stays null with this constructor, because only the name and the id are known.
		/// </summary>
		public UnknownCommand( string unknownName, string correlationId )
			: base( "Unknown", correlationId )
		{
			UnknownName = unknownName;
		}

		public string UnknownName { get; set; }

		public CloudCommand Original { get; set; }
	}
}
