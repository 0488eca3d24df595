/*
 * Blocking IThreadPool built on the .NET thread pool. Submit queues the item and waits until its
 * callback has started, so callers are throttled by start-up rather than by a fixed number of
 * workers. _activeItems counts running items for Halt and diagnostics. Any error not marked
 * Continue records the exception and sets _finished, after which Submit returns false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading;


namespace ValreNex.Messaging.Concurrent
{
	public class DotNetBlockingThreadPool<T> : IThreadPool<T> where T : class
	{
		private const string LOG_TARGET = "Blocking Thread Pool";

		private readonly object _locker = new object();
		private readonly List<Exception> _workerExceptions = new List<Exception>();
		private bool _finished;
		private int _activeItems;

		[SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
		public Exception WorkerError
		{
			get
			{
				if (_workerExceptions.Count == 0)
					return null;

				if (_workerExceptions.Count == 1)
					return _workerExceptions[0];

				return new AggregateException(_workerExceptions);
			}
		}

		public bool Finished => _finished;

		public Action<T> ItemAction
		{
			get;
			set;
		}

		public bool Submit(T item)
		{
			lock (_locker)
			{
				if (_finished)
				{
					return false;
				}

				var stopWatch = Stopwatch.StartNew();

				ThreadPool.QueueUserWorkItem(ProcessItem, item);
				// Wait releases _locker so ProcessItem can enter and Pulse; with no timeout,
				// Submit returns only once the work item has started.
				Monitor.Wait(_locker);

				Diagnostics?.Update(stopWatch.Elapsed);
			}

			return true;
		}

		public void Halt(TimeSpan workerExitDelay)
		{
			SetFinished();

			var elapsedTime = Stopwatch.StartNew();
			// Polls every 50 ms until no item is running or the delay passes, and leaves any item
			// still running to finish.
			while (elapsedTime.Elapsed < workerExitDelay && _activeItems > 0)
			{
				Thread.Sleep(50);
			}
		}

		public int Retire(TimeSpan age)
		{
			// there is no good way to control the active processing threads ... there is no IF, thread.sleep, or loop that all
			// have access to ... each message processor would have to be responsible for checking a value and halting itself

			return -1;
		}

		public EventHandler<WorkerExceptionEventArgs<T>> WorkerException
		{
			get;
			set;
		}

		public Diagnostics.ThreadPoolCounter Diagnostics
		{
			get;
			set;
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		private void ProcessItem(object state)
		{
			// Releases the waiting Submit before the item runs.
			lock (_locker)
			{
				Monitor.Pulse(_locker);
			}

			Interlocked.Increment(ref _activeItems);
			Diagnostics?.Update(_activeItems);

			var typedItem = default(T);

			try
			{
				typedItem = (T)state;
				ItemAction?.Invoke(typedItem);
			}
			catch (InvalidCastException e)
			{
				ShutDownPoolOnError(e, "Attempt to process an invalid item type");
			}
			catch (Exception e)
			{
				var arguments = new WorkerExceptionEventArgs<T>(e, typedItem);
				WorkerException?.Invoke(this, arguments);

				if (arguments.Continue)
				{
					// Returning here still runs the finally block, so the active count is
					// decremented.
					return;
				}
				
				ShutDownPoolOnError(e);
			}
			finally
			{
				Interlocked.Decrement(ref _activeItems);
				Diagnostics?.Update(_activeItems);
			}
		}

		private void ShutDownPoolOnError(Exception exception, string reason = null)
		{
			lock (_locker)
			{
				reason = string.IsNullOrWhiteSpace(reason) ? string.Empty : $". {reason}";

				Logger.WriteWarning(LOG_TARGET, $"Thread pool shutting down due to error{reason}: {exception.Message}", exception);

				_workerExceptions.Add(exception);
				SetFinished();
			}
		}

		private void SetFinished()
		{
			lock (_locker)
			{
				_finished = true;
				Monitor.PulseAll(_locker);
			}
		}
	}
}
