using System;
using Newtonsoft.Json;

namespace DraveDex.Cloud.Core.Commands
{
	/// <summary>
	/// represents the request for the agent to send information about the system through the cloud.
	/// </summary>
	[Serializable]
	public class SystemDiscoveryCommand : CloudCommand
	{
		/// <summary>
		/// Has no payload. The command name alone carries the request.
		/// </summary>
		public SystemDiscoveryCommand()
			: base( "SystemDiscovery" )
		{
		}
	}
}
