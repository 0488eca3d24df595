/*
 * Contract for a disposable client that sends messages, dispatches command sets and disconnects
 * with a data-quality reason.
 */
using System;
using DraveDex.Cloud.Core;
using DraveDex.Cloud.Core.Models;

namespace DraveDex.Cloud.Agent.Pme.Service
{
	public interface ICloudAgentClient : IDisposable
	{
		void SendMessage( CloudAgentMessage message );
		void DispatchCommands( CommandSet commandSet );
		void Disconnect( DataQualityReason reason );
	}
}
