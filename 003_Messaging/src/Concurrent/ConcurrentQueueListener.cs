/*
 * Queue listener whose handler is a ConcurrentMessageHandler backed by a worker pool registered
 * with ThreadPoolDiagnostics.
 */
using System;
using System.Messaging;
using ValreNex.Messaging.Diagnostics;

namespace ValreNex.Messaging.Concurrent
{
	/// <summary>
	/// Provides a concurrent message queue listener, i.e.,
	/// a queue listener that can process more than one message concurrently.
	/// </summary>
	public sealed class ConcurrentQueueListener : QueueListener
	{
		public int WorkerCount { get; }

		public ConcurrentQueueListener(int workerCount, QueueIdentity localQueue)
			: this(workerCount, localQueue, null)
		{
		}
		
		public ConcurrentQueueListener(int workerCount, QueueIdentity localQueue, QueueIdentity routerQueue)
			: base(localQueue, routerQueue)
		{
			// Zero or negative counts are rejected here, before any pool is built.
			if (workerCount < 1)
				throw new ArgumentOutOfRangeException(nameof(workerCount), "Worker count must be at least one.");

			WorkerCount = workerCount;
		}

		protected override IMessageHandler GetMessageQueueReader()
		{
			// Depending on the DotNetThreadPool setting, Create may return the .NET-pool variant,
			// which ignores WorkerCount.
			IThreadPool<IProcessingContext> threadPool = BlockingThreadPool<IProcessingContext>.Create(WorkerCount);
			
			threadPool.Diagnostics = ThreadPoolDiagnostics.Instance.Register(Identity, threadPool);

			return new ConcurrentMessageHandler(Identity, threadPool);
		}
	}
}
