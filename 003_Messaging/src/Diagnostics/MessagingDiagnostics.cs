using System;

namespace ValreNex.Messaging.Diagnostics
{
	/// <summary>
	/// Provides a container for messaging diagnostic information.
	/// </summary>
	[Serializable]
	public class MessagingDiagnostics
	{
		/// <summary>
		/// Gets or sets the total size of the messaging storage area.
		/// </summary>
		public long TotalSize
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the size limit of the messaging storage area.
		/// </summary>
		public long Limit
		{
			get;
			set;
		}

		/// <summary>
		/// Gets the rate of change of the storage area.
		/// </summary>
		public double Rate
		{
			get;
			set;
		}

		/// <summary>
		/// Gets a value indicating whether the message queueing system is running.
		/// </summary>
		public bool IsRunning
		{
			get;
			set;
		}

		/// <summary>
		/// Gets a value indicating whether the messaging system is running and
		/// below its configured limit.
		/// </summary>
		public bool IsAvailable
		{
			// Stored as given; nothing here derives it from TotalSize and Limit, so the producer
			// keeps them consistent.
			get;
			set;
		}

		/// <summary>
		/// Gets the status of the messaging service.
		/// </summary>
		public MessagingState Status
		{
			get;
			set;
		}

		/// <summary>
		/// Gets the timestamp of the last size calculation.
		/// </summary>
		public DateTime TimestampUtc
		{
			get;
			set;
		}

		/// <summary>
		/// Provides a debug-friendly string representation of this object.
		/// </summary>
		public override string ToString()
		{
			// Timestamp prints to whole seconds with no zone marker, so its UTC meaning rests on
			// whoever sets TimestampUtc; Rate uses the current culture's number format.
			var displayText = $"Messaging System: TotalSize = {TotalSize}; Limit = {Limit}; " +
							  $"Rate = {Rate}; Running = {IsRunning}; Available = {IsAvailable}; " +
							  $"State = {Status}; TimestampUTC = {TimestampUtc:yyyy-MM-dd HH:mm:ss}";

			return displayText;
		}
	}
}
