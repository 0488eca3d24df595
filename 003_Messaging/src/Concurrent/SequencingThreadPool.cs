using System;
using System.Collections.Generic;

namespace ValreNex.Messaging.Concurrent
{
    /// <summary>
    /// An <see cref="IThreadPool{T}"/> that allows for concurrent execution of <see cref="IProcessingContext"/> items, while guaranteeing 
    /// that worker threads will not operate on two items that share the same key value simultaneously.
    /// </summary>
    public partial class SequencingThreadPool : IThreadPool<IProcessingContext>
    {
        private readonly Func<IProcessingContext, string> _keyGen;

        private readonly IThreadPool<ContextSequence> _threadPool;

        private void OnWorkerException(object sender, WorkerExceptionEventArgs<ContextSequence> e)
        {
            if (e.Item == null)
                return; // Shouldn't happen, but just in case.

            bool shouldContinue = true;
            // One failed sequence is reported once for each context it held: the current one
            // first, then those still queued.
            List<IProcessingContext> items = new List<IProcessingContext>(e.Item.Items);
            if (e.Item.Current != null)
                items.Insert(0, e.Item.Current);
            foreach (IProcessingContext item in items)
            {
                WorkerExceptionEventArgs<IProcessingContext> args = new WorkerExceptionEventArgs<IProcessingContext>(e.Exception, item);
                if (WorkerException != null)
                    WorkerException(this, args);

                // The inner pool goes on only if every context's handler set Continue.
                shouldContinue &= args.Continue;
            }

            e.Continue = shouldContinue;
        }

        /// <summary>
        /// Gets an error that occurred in a worker thread, or <c>null</c> if unset.
        /// </summary>
        public Exception WorkerError
        {
            get { return _threadPool.WorkerError; }
        }

        /// <summary>
        /// Indicates whether the thread pool has been stopped, and isn't processing item
        /// </summary>
        public bool Finished
        {
            get { return _threadPool.Finished; }
        }

        /// <summary>
        /// An action to perform with each submitted item.
        /// </summary>
        public Action<IProcessingContext> ItemAction { get; set; }

        /// <summary>
        /// Requests that the specified item be processed.
        /// </summary>
        /// <returns>A value indicating whether the item may be submitted for processing.</returns>
        public bool Submit(IProcessingContext item)
        {
            if (Finished)
                return false;

            // A null key is treated as empty, which means the item is not sequenced.
            string key = _keyGen.Invoke(item) ?? String.Empty;
            
            // If there's no key value at all for this item, submit it immediately so that it will be picked up by the
            // next available worker thread -- there's nothing to link it to any other worker thread, after all.
            if (key.Length == 0)
                return _threadPool.Submit(new ContextSequence(key, item));

            // Otherwise, if there's a key value, we have to look and see if it's part of another submitted item yet.
            ContextSequence homeless;
            lock (_locker)
            {
                // A key stays in _sequences while its sequence is queued or running.
                // GetNextContext removes it under the same lock in which it finds the queue empty.
                // So an item enqueued here is always dequeued by that sequence's worker.
                if (_sequences.TryGetValue(key, out homeless))
                {
                    // There's a sequence out there somewhere already, so add it to the end of the queue.
                    homeless.Items.Enqueue(item);
                    return true;
                }

                // Create a new sequence for the item, and remember it.
                homeless = new ContextSequence(key, item);
                _sequences.Add(key, homeless);
            }

            // Called outside _locker so that GetNextContext and other Submit calls are not held up
            // while the inner Submit waits.
            return _threadPool.Submit(homeless);
        }

        /// <summary>
        /// Instructs all worker threads to stop reading incoming messages.
        /// </summary>
        /// <param name="workerExitDelay">The amount of time to wait for workers to exit.</param>
        public void Halt(TimeSpan workerExitDelay)
        {
            _threadPool.Halt(workerExitDelay);
        }

        /// <summary>
        /// Signals any worker threads that have exceeded the specified <paramref name="age"/>
        /// to stop once their current item has been processed.
        /// </summary>
        public int Retire(TimeSpan age)
        {
            return _threadPool.Retire(age);
        }

        /// <summary>Occurs when an exception occurs while processing a message.</summary>
        public EventHandler<WorkerExceptionEventArgs<IProcessingContext>> WorkerException { get; set; }
        
        /// <summary>
        /// Gets or sets a per-process diagnostics counter that is updated as work is processed through the thread pool.
        /// </summary>
        public Diagnostics.ThreadPoolCounter Diagnostics
        {
            get { return _threadPool.Diagnostics; }
            set { _threadPool.Diagnostics = value; }
        }

        /// <summary>Occurs when the processing of a message has finished.</summary>
        public event EventHandler<ProcessingFinishedEventArgs> ProcessingFinished;

        private readonly object _locker = new object();
        private readonly Dictionary<string, ContextSequence> _sequences = new Dictionary<string, ContextSequence>();

        private void ProcessSequence(ContextSequence sequence)
        {
            try
            {
                // The first item was enqueued by the ContextSequence constructor, so it is
                // dequeued like every later one. The loop ends only after GetNextContext has
                // unregistered the key.
                for (IProcessingContext context = GetNextContext(sequence); context != null; context = GetNextContext(sequence))
                {
                    // Kept so OnWorkerException can report the context that failed.
                    sequence.Current = context;
                    if (ItemAction != null)
                        ItemAction(context);

                    OnProcessingFinished(context);
                }
            }
            catch
            {
                lock (_locker)
                {
                    // Unregistering lets later items with this key start a fresh sequence. Items
                    // left in this queue are not run. They reach WorkerException through
                    // OnWorkerException once the rethrow reaches the inner pool.
                    _sequences.Remove(sequence.Key);
                }
                throw;
            }
        }

        private IProcessingContext GetNextContext(ContextSequence sequence)
        {
            lock (_locker)
            {
                // The emptiness check and the removal share one lock with Submit. Without that, an
                // item could be enqueued into a sequence whose worker has already left.
                if (sequence.Items.Count == 0)
                {
                    // The sequence is exhausted, so everybody go home and enjoy the sunset!
                    _sequences.Remove(sequence.Key);
                    return null;
                }

                // The sequence still contains items, so we can process the next one safely.
                return sequence.Items.Dequeue();
            }
        }

        private void OnProcessingFinished(IProcessingContext context)
        {
            if (ProcessingFinished != null)
                ProcessingFinished(this, new ProcessingFinishedEventArgs(context));
        }

        /// <summary>
        /// Items and Current are read and changed under the pool's _locker, except in the
        /// constructor, which runs before the sequence is shared. Unkeyed items get a sequence that
        /// is never registered.
        /// </summary>
        private class ContextSequence
        {
            public ContextSequence(string key, IProcessingContext firstItem)
            {
                Key = key;
                Items.Enqueue(firstItem);
            }

            public Queue<IProcessingContext> Items { get; } = new Queue<IProcessingContext>();

            public string Key { get; }

            public IProcessingContext Current { get; set; }

            public override string ToString()
            {
                return $"Sequence[{Key}]={Items.Count}";
            }
        }
    }
}
