using System;

namespace ValreNex.Messaging.Concurrent
{
    /// <summary>
    /// A sequencing queue listener that guarantees that all of the messages that share the same key
    /// value are processed in the same order that they were received in, even though multiple messages
    /// can be processed at the same time.
    /// </summary>
    public class SequencingQueueListener : QueueListener
    {
        private readonly Func<IProcessingContext, string> _contextKeyGenerator;

        /// <summary>Initializes a new <see cref="SequencingQueueListener"/> instance.</summary>
        /// <param name="workerCount">The number of concurrent worker threads that will process incoming messages.</param>
        /// <param name="keyGen">A function that determines which client the incoming message is from.</param>
        /// <param name="localQueue">The local client queue on which to receive messages.</param>
        public SequencingQueueListener(int workerCount, Func<IProcessingContext, string> keyGen, QueueIdentity localQueue)
            : this(workerCount, keyGen, localQueue, null)
        {
        }

        /// <summary>Initializes a new <see cref="SequencingQueueListener"/> instance.</summary>
        /// <param name="workerCount">The number of concurrent worker threads that will process incoming messages.</param>
        /// <param name="keyGen">A function that determines which client the incoming message is from.</param>
        /// <param name="localQueue">The local client queue on which to receive messages.</param>
        /// <param name="routerQueue">The parent queue to send control messages to, when subscribing and unsubscribing. May be <c>null</c>.</param>
        public SequencingQueueListener(int workerCount, Func<IProcessingContext, string> keyGen, QueueIdentity localQueue, QueueIdentity routerQueue)
            : base(localQueue, routerQueue)
        {
            // This check runs after the base constructor, because the chained base call always
            // executes before this body.
            if (workerCount < 1)
                throw new ArgumentOutOfRangeException("workerCount", "Worker count must be at least one.");

            WorkerCount = workerCount;

            if (keyGen == null)
                throw new ArgumentNullException("keyGen");

            // Messages for which this function returns the same key are processed in the order
            // they were received.
            _contextKeyGenerator = keyGen;
        }

        /// <summary>
        /// Creates an <see cref="IMessageHandler"/> to read messages from the message queue.
        /// </summary>
        protected override IMessageHandler GetMessageQueueReader()
        {
            // Each call builds a new pool with its own workers and key generator, so every handler
            // gets a separate pool.
            SequencingThreadPool threadPool = new SequencingThreadPool(WorkerCount, _contextKeyGenerator);
            // The event subscription and the diagnostics counter are attached before the pool is
            // handed to the handler.
            threadPool.ProcessingFinished += OnProcessingFinished;
            threadPool.Diagnostics = Diagnostics.ThreadPoolDiagnostics.Instance.Register(Identity, threadPool);

            return new ConcurrentMessageHandler(Identity, threadPool);
        }

        /// <summary>Gets the number of concurrent processes that will be used to process incoming messages.</summary>
        public int WorkerCount
        {
            get;
        }

        /// <summary>Occurs when the processing of a message has finished.</summary>
        public event EventHandler<ProcessingFinishedEventArgs> ProcessingFinished;

        /// <summary>
        /// Raises the pool's event again with this listener as the sender, so subscribers see the
        /// listener rather than the pool.
        /// </summary>
        private void OnProcessingFinished(object sender, ProcessingFinishedEventArgs e)
        {
            if (ProcessingFinished != null)
                ProcessingFinished(this, e);
        }
    }
}
