using System;

namespace ValreNex.Messaging.Concurrent
{
    public partial class SequencingThreadPool
    {
        /// <summary>
        /// Creates a pool of <paramref name="workerCount"/> workers that processes the contexts of one key in the
        /// order they were submitted, one at a time.
        /// </summary>
        public SequencingThreadPool(int workerCount, Func<IProcessingContext, string> keyGenerator)
        {
            if (keyGenerator == null)
                throw new ArgumentNullException(nameof(keyGenerator));

            _keyGen = keyGenerator;
            _threadPool = BlockingThreadPool<ContextSequence>.Create(workerCount);
            // The inner pool runs whole sequences. ProcessSequence passes each of their contexts
            // to ItemAction one after another.
            _threadPool.ItemAction = ProcessSequence;
            _threadPool.WorkerException = OnWorkerException;
        }
    }
}
