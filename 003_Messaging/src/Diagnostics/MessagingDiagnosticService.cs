using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.ServiceProcess;
using Microsoft.Win32;

namespace ValreNex.Messaging.Diagnostics
{
	/// <summary>
	/// Provides an interface for accessing messaging diagnostics.
	/// </summary>
	public class MessagingDiagnosticService : IMessagingDiagnosticService
	{
		/// <summary>
		/// Default message queue size limit in bytes.
		/// </summary>
		private const long DEFAULT_QUEUE_SIZE_LIMIT = 1000000000;

		/// <summary>
		/// Stores diagnostic information.
		/// </summary>
		private MessagingDiagnostics _diagnostics;

		/// <summary>
		/// Indicates whether the message queuing service is installed.
		/// </summary>
		private bool _messageQueuingInstalled;

		/// <summary>
		/// Indicates whether the message queuing service is running.
		/// </summary>
		private bool _messageQueuingRunning;

		/// <summary>
		/// Indicates whether size information was successfully retrieved.
		/// </summary>
		private bool _haveMessageQueueSize;

		/// <summary>
		/// Indicates whether the current refresh is the first one with accurate size information.
		/// </summary>
		private bool _firstRateUpdateComplete;

		/// <summary>
		/// Size in bytes recorded by the most recent successful size update.
		/// </summary>
		private long _previousSize;

		/// <summary>
		/// Timestamp of the most recent successful size update.
		/// </summary>
		private DateTime _previousCheckUtc;

		#region Public Interface

		/// <summary>
		/// Initializes a new instance of the MessagingDiagnosticService class.
		/// </summary>
		/// <remarks>
		/// The default message queue size limit is 1 GB (1000000000 bytes).
		/// </remarks>
		public MessagingDiagnosticService()
			: this(DEFAULT_QUEUE_SIZE_LIMIT)
		{
		}

		/// <summary>
		/// Initializes a new instance of the MessagingDiagnosticService class with
		/// the specified message queue size limit.
		/// </summary>
		/// <param name="messageQueueSizeLimit">Size limit in bytes.</param>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="messageQueueSizeLimit"/>
		/// must be greater than zero.</exception>
		public MessagingDiagnosticService(long messageQueueSizeLimit)
		{
			// Only the constructor checks the limit. The property setter accepts any value.
			if (messageQueueSizeLimit <= 0)
				throw new ArgumentOutOfRangeException("messageQueueSizeLimit", "Size limit must be greater than zero.");

			MessageQueueSizeLimit = messageQueueSizeLimit;
		}

		/// <summary>
		/// Gets or sets the message queue size limit in bytes.
		/// </summary>
		public long MessageQueueSizeLimit
		{
			get;
			set;
		}

		/// <summary>
		/// Gets a value indicating whether the messaging system can
		/// accept new listeners.
		/// </summary>
		/// <remarks>
		/// This is a convenience method to determine whether the
		/// messaging system is running and below the configured limit.
		/// </remarks>
		public bool IsAvailable()
		{
			MessagingDiagnostics diagnostics = GetDiagnostics();

			return diagnostics.IsAvailable;
		}

		/// <summary>
		/// Obtains diagnostic information about the message queuing system.
		/// </summary>
		/// <returns>The current diagnostic information.</returns>
		public MessagingDiagnostics GetDiagnostics()
		{
			// Each call builds a fresh result. The installed, running and size flags are fields
			// that carry over from earlier calls and are not reset here.
			_diagnostics = new MessagingDiagnostics { Limit = MessageQueueSizeLimit };

			Logger.WriteDiagnostic(nameof(MessagingDiagnostics), "Starting diagnosticService refresh.");

			// Order matters: size retrieval is skipped unless CheckMessageQueueStatus found the
			// service, and the status step reads the results of both.
			CheckMessageQueueStatus();
			RetrieveSizeInformation();
			ProcessStatusInformation();

			Logger.WriteDiagnostic(nameof(MessagingDiagnostics), "Status refresh completed.");

			Logger.WriteDiagnostic(nameof(MessagingDiagnostics), _diagnostics.ToString());

			return _diagnostics;
		}
		#endregion

		/// <summary>
		/// Process information about storage size once all the facts have been gathered.
		/// </summary>
		/// <param name="size">Actual size in bytes.</param>
		private void ProcessSizeInformation(long size)
		{
			// Saved before the fields are overwritten, so the rate is measured against the
			// previous reading.
			long previousSize = _previousSize;
			DateTime previousCheck = _previousCheckUtc;

			_diagnostics.TotalSize = size;
			_diagnostics.TimestampUtc = DateTime.UtcNow;

			_previousSize = _diagnostics.TotalSize;
			_previousCheckUtc = _diagnostics.TimestampUtc;

			TimeSpan elapsed = (_diagnostics.TimestampUtc - previousCheck);

			// The rate stays 0 unless a valid interval allows it to be computed.
			_diagnostics.Rate = 0;

			// discard the results from this update cycle
			if (!_firstRateUpdateComplete)
			{
				// The first successful reading has no earlier reading to compare with, so its rate
				// is left at 0.
				_firstRateUpdateComplete = true;
				return;
			}

			// Skips a zero or negative interval, as with two readings in the same tick or a clock
			// moved back.
			if (elapsed.TotalSeconds > 0)
			{
				// For example, 2,000,000 bytes and then 2,600,000 bytes 60 s later gives 10,000
				// bytes/s. A shrinking queue gives a negative rate.
				_diagnostics.Rate = (_diagnostics.TotalSize - previousSize) / elapsed.TotalSeconds;
			}
		}

		/// <summary>
		/// Retrieve information about the current size of the message queue storage file system.
		/// </summary>
		/// <remarks>
		/// This call will block until the size has been obtained.
		/// </remarks>
		private void RetrieveSizeInformation()
		{
			// no system -- no size
			if (!_messageQueuingInstalled)
				return;

			// try two methods, getting the size of all queues through the performance
			// counter first ... then if that doesn't work out, try getting the actual
			// size on disk

			if (RetrieveSizeFromPerformanceCounters())
			{
				// Only one source is used per refresh: the performance counter first, the store
				// directory second.
				_haveMessageQueueSize = true;
			}
			else if (RetrieveSizeFromFileSystem())
			{
				_haveMessageQueueSize = true;
			}
			else
			{
				_haveMessageQueueSize = false;
				Logger.WriteDiagnostic(MethodBase.GetCurrentMethod().Name, "Could not retrieve MSMQ size information.");
			}
		}

		/// <summary>
		/// Retrieve size from performance counters.
		/// </summary>
		/// <returns>
		/// True if the size was obtained from the performance counters, otherwise false.
		/// </returns>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		private bool RetrieveSizeFromPerformanceCounters()
		{
			bool success = false;
			long messageQueueSize = 0;

			try
			{
				// A missing category or counter yields false without an exception, so the
				// file-system fallback runs.
				if (PerformanceCounterCategory.Exists("MSMQ Service") && PerformanceCounterCategory.CounterExists("Total bytes in all queues", "MSMQ Service"))
				{
					using (PerformanceCounter opCount = new PerformanceCounter("MSMQ Service", "Total bytes in all queues", true))
					{
						// The counter's float value is converted to whole bytes.
						messageQueueSize = Convert.ToInt64(opCount.NextValue());
						success = true;
					}
				}

				Logger.WriteDiagnostic(nameof(MessagingDiagnostics), $"MSMQ Size from Performance Counters: success={success}, size={messageQueueSize}");
			}
			catch (Exception e)
			{
				success = false;
				Logger.WriteDiagnostic(nameof(MessagingDiagnostics), $"Could not determine message queue size: {e.Message}", e);
			}

			if (success)
			{
				ProcessSizeInformation(messageQueueSize);
			}

			return success;
		}

		/// <summary>
		/// Retrieve size from file system.
		/// </summary>
		/// <returns>
		/// True if the size could be obtained from the file system, otherwise false.
		/// </returns>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		private bool RetrieveSizeFromFileSystem()
		{
			bool success = false;
			long messageQueueSize = 0;

			try
			{
				RegistryKey registry = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\MSMQ\Parameters");
				if (registry != null)
				{
					string path = (string)registry.GetValue("StorePersistentPath");
					Logger.WriteDiagnostic(nameof(MessagingDiagnostics), $"MSMQ File Storage Path: {path}");
					// This measures the store directory on disk, which need not match the
					// counter's total of bytes in all queues.
					messageQueueSize = DirectorySize.Calculate(path);
					success = true;
				}

				Logger.WriteDiagnostic(nameof(MessagingDiagnostics), $"MSMQ Size from file system: success={success}, size={messageQueueSize}");
			}
			catch (Exception ex)
			{
				success = false;
				Logger.WriteDiagnostic(nameof(MessagingDiagnostics), $"Could not obtain directory size from file system: {ex.Message}", ex);
			}

			if (success)
			{
				ProcessSizeInformation(messageQueueSize);
			}

			return success;
		}

		/// <summary>
		/// Set status information based on facts that have been gathered or calculated.
		/// </summary>
		private void ProcessStatusInformation()
		{
			_diagnostics.IsRunning = _messageQueuingInstalled && _messageQueuingRunning;

			// A size exactly at the limit still counts as within it. This flag matters only
			// together with _haveMessageQueueSize.
			bool available = _diagnostics.TotalSize <= _diagnostics.Limit;
			_diagnostics.IsAvailable = _diagnostics.IsRunning && _haveMessageQueueSize && available;

			if (_diagnostics.IsAvailable)
			{
				_diagnostics.Status = MessagingState.Available;
			}
			else if (_messageQueuingInstalled)
			{
				if (_messageQueuingRunning)
				{
					if (_haveMessageQueueSize)
						_diagnostics.Status = available ? MessagingState.IndeterminateFailure : MessagingState.OverSizeLimit;
					else
						_diagnostics.Status = MessagingState.SizeNotAvailable;
				}
				else
				{
					_diagnostics.Status = MessagingState.NotRunning;
				}
			}
			else
			{
				_diagnostics.Status = MessagingState.NotInstalled;
			}
		}

		/// <summary>
		/// Retrieve information about whether message queuing is installed and running.
		/// </summary>
		/// <remarks>
		/// This call blocks until the status of the queuing service has been obtained.
		/// </remarks>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		private void CheckMessageQueueStatus()
		{
			try
			{
				// find whether message queues are installed and running
				var services = ServiceController.GetServices();

				foreach (ServiceController service in services)
				{
					// An exact, case-sensitive match on the service name. If no service matches,
					// the installed and running flags keep their earlier values.
					if (service.ServiceName.Equals("MSMQ"))
					{
						_messageQueuingInstalled = true;
						_messageQueuingRunning = service.Status == ServiceControllerStatus.Running;

						Logger.WriteDiagnostic(nameof(MessagingDiagnostics), $"MSMQ State: installed={_messageQueuingInstalled}; running={_messageQueuingRunning}");
						break;
					}
				}
			}
			catch (Exception ex)
			{
				// On failure the flags keep whatever earlier refreshes set.
				Logger.WriteDiagnostic(nameof(MessagingDiagnostics), $"Could not obtain message queue status: {ex.Message}", ex);
			}
		}
	}
}
