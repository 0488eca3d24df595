/*
 * Carries a batch of raw JSON commands, copied into a new list, along with an empty list to
 * collect unknown commands.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace DraveDex.Cloud.Core.Commands
{
	public class CloudCommandEventArgs : EventArgs
	{
		/// <summary>
		/// Called with no arguments, Commands is an empty list.
		/// </summary>
		public CloudCommandEventArgs( params JObject[] commands )
		{
			Commands = new List<JObject>( commands );
			Unknown = new List<UnknownCommand>();
		}

		public IList<JObject> Commands { get; }

		public IList<UnknownCommand> Unknown { get; }
	}
}
