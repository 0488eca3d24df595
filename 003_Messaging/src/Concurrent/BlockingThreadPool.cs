/*
 * Runs a fixed-size set of worker threads that take items one at a time from a single shared slot
 * guarded by _locker. Submit blocks until the slot is empty, places the item and pulses, and a
 * worker takes the item, clears the slot and pulses back before running ItemAction outside the
 * lock. A monitor thread keeps the number of healthy workers at ThreadPoolSize and stops the pool
 * when too many halted workers linger. An unhandled worker error or Halt sets _finished, after
 * which Submit returns false and idle workers exit.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;

namespace ValreNex.Messaging.Concurrent
{
	public partial class BlockingThreadPool<T> : IThreadPool<T> where T : class
	{
		/// <summary>
		/// Upper bound on each Monitor.Wait, so Submit and idle workers re-check _finished and halt
		/// requests at least every 200 ms even when no pulse arrives.
		/// </summary>
		private const int WAIT_TIMEOUT_MS = 200;

		private readonly object _locker;
		/// <summary>
		/// The single hand-off slot, where null means empty, so at most one item waits between
		/// Submit and a worker.
		/// </summary>
		private T _item;
		private bool _finished;
		private readonly Thread _threadPoolMonitor;
		/// <summary>
		/// States are only added here, never removed, so retired and halted workers stay in the bag
		/// and the counting properties filter them out.
		/// </summary>
		private readonly ConcurrentBag<WorkerThreadState<T>> _workerStates;
		private const string LOG_TARGET = "Blocking Thread Pool";
		private readonly List<Exception> _workerExceptions;

		[SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
		public Exception WorkerError
		{
			get
			{
				// No error gives null, one error is returned as is, and several are wrapped in a
				// new AggregateException on each read.
				if (_workerExceptions.Count == 0)
					return null;

				if (_workerExceptions.Count == 1)
					return _workerExceptions[0];

				return new AggregateException(_workerExceptions);
			}
		}

		public bool Finished => _finished;

		public int ThreadPoolSize
		{
			get;
		}

		private void AddWorker()
		{
			// Numbering follows the bag size, so replacements continue the sequence: with 4 states
			// registered, the next one is Worker 5.
			string workerName = $"{GetType().Name} Worker {_workerStates.Count + 1}";
			var state = new WorkerThreadState<T>(workerName, ProcessItems);
			_workerStates.Add(state);
		}

		public bool Submit(T item)
		{
			lock (_locker)
			{
				var stopWatch = Stopwatch.StartNew();

				// block until an item is processed
				while (_item != null)
				{
					if (_finished)
						return false;

					// A worker's PulseAll after emptying the slot wakes this sooner, and each pass
					// re-checks _finished so a stopped pool does not leave Submit blocked.
					Monitor.Wait(_locker, WAIT_TIMEOUT_MS);
				}

				// Checked again after the loop because the pool may have finished while the slot
				// was already empty.
				if (_finished)
					return false;

				// add the next one
				_item = item;

				Diagnostics?.Update(stopWatch.Elapsed);

				// notify that the object is ready
				Monitor.Pulse(_locker);
			}

			return true;
		}

		private void ThreadPoolMonitor()
		{
			while (!_finished)
			{
				// Halted workers that have not yet retired still hold threads, so once they exceed
				// twice the pool size (for example 9 with a size of 4), the pool stops.
				if (PendingHalts > (2 * ThreadPoolSize))
				{
					Logger.WriteWarning(LOG_TARGET, $"There are too many active threads that have not responed to halt requests ({PendingHalts}). Stopping pool.");
					SetFinished();
					break;
				}

				// Halted and retired workers are not counted, so each worker asked to halt by
				// Retire is replaced on the next pass.
				while (WorkingThreadCount < ThreadPoolSize)
				{
					AddWorker();
				}

				Diagnostics?.Update(ActiveThreadCount);

				Thread.Sleep(250);
			}

			Logger.WriteDiagnostic(LOG_TARGET, $"{Thread.CurrentThread.Name} exiting.");
		}

		/// <summary>
		/// Gets the number of threads in the pool that are healthy and working.
		/// </summary>
		/// <remarks>
		/// This excludes retired threads, threads that have been requested
		/// to halt, etc.
		/// </remarks>
		public int WorkingThreadCount
		{
			get
			{
				int count = _workerStates.Count(w => !w.Retired && !w.HaltRequested);
				return count;
			}
		}

		/// <summary>
		/// Gets the number of threads that haven't gone away yet.
		/// </summary>
		private int PendingHalts
		{
			get
			{
				int count = _workerStates.Count(w => !w.Retired && w.HaltRequested);
				return count;
			}
		}

		/// <summary>
		/// Gets the number of threads currently in the pool that are
		/// actively processing a message.
		/// </summary>
		private int ActiveThreadCount
		{
			get
			{
				int count = _workerStates.Count(w => !w.Retired && w.ItemInProgress);
				return count;
			}
		}

		public int Retire(TimeSpan age)
		{
			int countRetired = 0;

			// Selection is by processing duration alone, and only workers whose Halt call reports
			// success are counted.
			var activeThreads = _workerStates.Where(w => w.ProcessDuration > age);
			foreach (WorkerThreadState<T> state in activeThreads)
			{
				bool success = state.Halt($"Retired after {state.ProcessDuration.TotalSeconds} seconds of processing.");
						
				if (success)
				{
					countRetired++;
				}
			}
						
			if (countRetired > 0)
			{
				Logger.WriteDiagnostic(LOG_TARGET, $"Retired {countRetired} worker threads with durations longer than {age.TotalSeconds} seconds.");
			}

			return countRetired;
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
				
		private void SetFinished()
		{
			// PulseAll wakes every blocked Submit and waiting worker, so they see _finished at
			// once rather than after their 200 ms timeout.
			lock (_locker)
			{
				_finished = true;
				Monitor.PulseAll(_locker);
			}
		}

		public void Halt(TimeSpan workerExitDelay)
		{
			// notify worker pool to start the halting process
			SetFinished();

			// Gives the monitor up to 500 ms to notice _finished, so it stops adding workers
			// during shutdown.
			_threadPoolMonitor.Join(500);

			// A zero or negative delay returns without waiting for or aborting any worker.
			if (workerExitDelay <= TimeSpan.Zero)
				return;  // trust the worker process and return

			// there are three phases of sutdown
			// 1. notify the workers to stop
			// 2. wait until all workers have stopped or a timeout occurs
			// 3. Abort threads that take too long to quit

			var failedList = new List<string>();

			var stopwatch = Stopwatch.StartNew();
			while (stopwatch.Elapsed < workerExitDelay)
			{
				if (_workerStates.All(state => state.Worker.ThreadState == System.Threading.ThreadState.Stopped))
				{
					break;
				}

				Thread.Sleep(100);
			}

			foreach (WorkerThreadState<T> state in _workerStates)
			{
				// A zero-timeout Join only tests whether the thread has ended; any worker still
				// running after the delay is aborted and named in the warning.
				bool stopped = state.Worker.Join(TimeSpan.Zero);
				if (!stopped)
				{
					failedList.Add(state.Name);
					state.Worker.Abort();
				}
			}

			if (failedList.Count > 0)
			{
				string failedNames = string.Join("|", failedList);
				Logger.WriteWarning(LOG_TARGET, $"During shutdown {failedList.Count}/{_workerStates.Count} workers did not stop in a timely manner. [{failedNames}]");
			}
		}

		public Action<T> ItemAction
		{
			get;
			set;
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		private void ProcessItems(object state)
		{
			var workerContext = (WorkerThreadState<T>)state;
			
			try
			{
				while (true)
				{
					T item;

					lock (_locker)
					{
						if (_item == null)
						{
							Monitor.Wait(_locker, WAIT_TIMEOUT_MS);
						}

						// If the slot is still empty after the wait, the worker exits when the
						// pool is finished or this worker was asked to halt, and otherwise loops
						// to wait again.
						if (_item == null)
						{
							// handle termination of worker
							if (_finished | workerContext.HaltRequested)
							{
								// Pool shutdown becomes the halt reason here; a worker retired
								// earlier keeps the reason given by Retire.
								if (_finished)
									workerContext.Halt("Thread pool shutting down.");

								Logger.WriteInformation(LOG_TARGET, workerContext.HaltReason);
								break;
							}

							continue;
						}

						// Taking and clearing the slot under the lock gives each item to exactly
						// one worker, and PulseAll wakes the waiting Submit before the item runs
						// outside the lock.
						item = _item;
						_item = null;

						Monitor.PulseAll(_locker);
					}
					
					workerContext.WrapItemProcessing(() => PerformItemAction(item));
				}

				workerContext.ThreadStopped(null);
			}
			catch (Exception e)
			{
				// Only exceptions escaping the loop itself land here, because PerformItemAction
				// catches those from ItemAction; the error is recorded and the whole pool stops.
				Logger.WriteWarning(LOG_TARGET, $"Worker {state} encountered a problem: {e.Message}", e);
				ShutDownPoolOnError(e);               
				workerContext.ThreadStopped(e);
			}
			
			Logger.WriteInformation(LOG_TARGET, $"Stopping [{workerContext}]");
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		private void PerformItemAction(T item)
		{
			// call the handler
			try
			{
				ItemAction?.Invoke(item);
			}
			catch (Exception e)
			{
				var arguments = new WorkerExceptionEventArgs<T>(e, item);
				WorkerException?.Invoke(this, arguments);

				// A handler that sets Continue keeps the pool running and drops the failed item;
				// otherwise the error is recorded and the pool finishes.
				if (arguments.Continue)
				{
					return;
				}

				ShutDownPoolOnError(e);
			}
		}

		private void ShutDownPoolOnError(Exception exception)
		{
			// Recording the error and setting _finished under one lock means a caller who sees
			// Finished also sees the error in WorkerError; the nested lock in SetFinished is
			// reentrant.
			lock(_locker)
			{
				_workerExceptions.Add(exception);
				SetFinished();
			}
		}

		public static IThreadPool<T> Create(int workerCount)
		{
			// When this setting parses as true, the .NET-pool variant is used and workerCount is
			// ignored; a missing or other value gives this class.
			string dotNetSetting = ConfigurationManager.AppSettings["DotNetThreadPool"];
			bool useDotNetPool = false;

			if (bool.TryParse(dotNetSetting, out useDotNetPool) && useDotNetPool)
			{
				Logger.WriteInformation(LOG_TARGET, "Using .NET Thread Pool");
				return new DotNetBlockingThreadPool<T>();
			}

			return new BlockingThreadPool<T>(workerCount);
		}
	}
}
