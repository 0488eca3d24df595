/*
 * Carries the name of a scheduled activity and the exception it threw to ActivityError handlers.
 */
using System;

namespace DraveDex.Cloud.Agent.Pme.Service
{
	public class ScheduledActivityErrorEventArgs : EventArgs
	{
		public string ActivityName { get; }
		public Exception Error { get; }

		public ScheduledActivityErrorEventArgs( string name, Exception error )
		{
			ActivityName = name;
			Error = error;
		}
	}
}
