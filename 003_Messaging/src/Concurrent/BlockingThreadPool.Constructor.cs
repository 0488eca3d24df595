using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace ValreNex.Messaging.Concurrent
{
	public partial class BlockingThreadPool<T>
	{
		/// <summary>
		/// Creates a pool of <paramref name="threadPoolSize"/> workers, kept at that size by a monitor thread.
		/// </summary>
		public BlockingThreadPool(int threadPoolSize)
		{
			// With no worker, Submit would wait forever with nobody to take the item.
			if (threadPoolSize < 1)
				throw new ArgumentOutOfRangeException(nameof(threadPoolSize), "A thread pool needs at least one worker.");

			ThreadPoolSize = threadPoolSize;
			_locker = new object();
			_workerStates = new ConcurrentBag<WorkerThreadState<T>>();
			_workerExceptions = new List<Exception>();
			// As a background thread, the monitor does not keep the process alive; it creates the
			// workers up to ThreadPoolSize.
			_threadPoolMonitor = new Thread(ThreadPoolMonitor) { IsBackground = true, Name = $"{GetType().Name} Monitor" };
			_threadPoolMonitor.Start();
		}
	}
}
