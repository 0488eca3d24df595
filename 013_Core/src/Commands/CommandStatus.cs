namespace DraveDex.Cloud.Core.Commands
{
	public static class CommandStatus
	{
		/// <summary>
		/// received and processed the command successfully.
		/// </summary>
		public const string Ok = "OK";

		/// <summary>
		/// some error happened while executing the command.
		/// </summary>
		public const string Error = "ERROR";

		/// <summary>
		/// the command is badly formatted.
		/// </summary>
		public const string BadRequest = "BADREQUEST";

		/// <summary>
		/// the command is not supported by this agent.
		/// </summary>
		public const string NotSupported = "NOTSUPPORTED";

		/// <summary>
		/// the command is not recognized by this agent.
		/// </summary>
		public const string Unknown = "UNKNOWN";

		/// <summary>
		/// the agent did not respond to the command within the designated time.
		/// </summary>
		public const string Timeout = "TIMEOUT";

		/// <summary>
		/// Exact, case-sensitive match on "OK". A null or "ok" status is not OK.
		/// </summary>
		public static bool IsOk( string status )
		{
			return Ok.Equals( status );
		}

		/// <summary>
		/// A missing response counts as failed, so callers can test the result of a lookup without
		/// checking for null first.
		/// </summary>
		public static bool Succeeded( this CloudCommandResponse response )
		{
			if( response == null )
			{
				return false;
			}

			return IsOk( response.Status );
		}
	}
}
