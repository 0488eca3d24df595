/*
 * Reads a local MSMQ data queue on a background management thread and hands each data message, as
 * an IProcessingContext, to an IThreadPool whose workers run DataProcessor.Process. Messages stay
 * in the queue while they are processed. _contextsInProgress records what was submitted so a
 * message met again is not submitted twice. After each dispatch, the loop sweeps that dictionary,
 * receiving by id and dropping each context that is no longer Pending. A context pending past the
 * configured timeout makes the pool retire long-running workers. Shutdown joins the management
 * thread, halts the pool and then sweeps once more without retiring.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Messaging;
using System.Threading;
using ValreNex.Messaging.Concurrent;

namespace ValreNex.Messaging.Concurrent
{
    public class ConcurrentMessageHandler : MessageHandlerBase
    {        
        private Thread _messageManagementThread;
        /// <summary>
        /// Set only through SetTestEnumerator, and when present it replaces the queue-backed
        /// enumerator.
        /// </summary>
        private IMessageEnumerator _wrapper;
        
        private const int DEFAULT_WALKING_INTERVAL_MS = 150;
        private const int SHUT_DOWN_DELAY_MS = 5000;

        private readonly IThreadPool<IProcessingContext> _threadPool;
        private MessageQueue _dataQueue;
        /// <summary>
        /// Keys are compared with ProcessingContextEqualityComparer, so a newly created context can
        /// match one already in progress; the values are unused.
        /// </summary>
        private readonly ConcurrentDictionary<IProcessingContext, object> _contextsInProgress = new ConcurrentDictionary<IProcessingContext, object>(new ProcessingContextEqualityComparer());
        /// <summary>
        /// Fallback of 5 minutes, replaced whenever the ConcurrentProcessingTimeoutMinutes setting
        /// holds a positive number.
        /// </summary>
        private TimeSpan _concurrentProcessingTimeout = TimeSpan.FromMinutes(5);


        public ConcurrentMessageHandler(QueueIdentity identity, IThreadPool<IProcessingContext> threadPool) : base(identity)
        {
            if (threadPool == null)
                throw new ArgumentNullException(nameof(threadPool));

            WorkItemTimeout = TimeSpan.FromSeconds(30);
            WalkingInterval = TimeSpan.FromMilliseconds(DEFAULT_WALKING_INTERVAL_MS);

            _threadPool = threadPool;
            // Pool workers call back into ExecuteWorkItem for every submitted context.
            _threadPool.ItemAction = ExecuteWorkItem;
        }

        public void SetTestEnumerator(IMessageEnumerator testClass)
        {
            _wrapper = testClass;
        }

        public TimeSpan WorkItemTimeout
        {
            get;
            set;
        }

        public TimeSpan WalkingInterval
        {
            get;
            set;
        }

        protected override void StartDataQueue()
        {
            InitializeDataQueue();
            
            // The queue is initialized first because the loop's enumerator wraps _dataQueue, and
            // as a background thread the loop does not keep the process alive.
            _messageManagementThread = new Thread(MessageManagementLoop) { IsBackground = true };
            _messageManagementThread.Start();
        }
        
        private void InitializeDataQueue()
        {
            string path = Identity.GetPath(QueueType.Data);
            _dataQueue = MessageHelper.CreateLocalQueue(path);
            // Requests exclusive receive access to the queue for this handler.
            _dataQueue.DenySharedReceive = true;
        }

        protected override void StopDataQueue()
        {
            // The walker is stopped before the pool so no new submissions arrive, and the final
            // sweep runs only after workers have had up to 30 seconds to finish.
            StopMessageManagementThread();
            StopMessageProcessing();

            if (_contextsInProgress.Count > 0)
            {
                Logger.WriteDiagnostic(LogTarget, $"Stopping data queue with {_contextsInProgress.Count} items in progress.");
            }

            // The shutdown sweep removes finished messages but never retires threads, so contexts
            // still Pending stay in the dictionary and in the queue.
            ManageInProgressMessages(true);
        }

        protected override void RetryMessage(Message message)
        {
            // Processed synchronously on the calling thread, bypassing the pool and the
            // in-progress dictionary; a message that is not a data context is logged and not
            // removed here.
            if (ProcessingContext.TryCreate(message, out IProcessingContext context))
            {
                DataProcessor.Process(context);
                UpdateFinishedProcessingContext(context);
                return;
            }
            
            Logger.WriteInformation(LogTarget, "Received an unexpected message type. The message will not be processed.");
        }

        // stop the pool
        private void StopMessageProcessing()
        {
            TimeSpan workerExitDelay = TimeSpan.FromSeconds(30);
            _threadPool.Halt(workerExitDelay);
        }

        // block until the message management thread has stopped walking through messages
        private void StopMessageManagementThread()
        {
            if (_messageManagementThread != null)
            {
                // Waits up to 5 seconds for the loop, which ends once State leaves Active.
                bool stopped = _messageManagementThread.Join(SHUT_DOWN_DELAY_MS);

                if (!stopped)
                {
                    Logger.WriteWarning(LogTarget, $"Walking did not complete within the specified timeout ({SHUT_DOWN_DELAY_MS} ms).");
                }
            }
            else
            {
                Logger.WriteDiagnostic(LogTarget, "Queue reader was active but the message management thread was null.");
            }
        }

        private IMessageEnumerator GetMessageEnumerator()
        {
            IMessageEnumerator enumerator = _wrapper ?? new MessageEnumeratorWrapper(_dataQueue);
            return enumerator;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void MessageManagementLoop()
        {
            Thread.CurrentThread.Name = $"{LogTarget} Message Manager";
            IMessageEnumerator enumerator = null;

            try
            {
                enumerator = GetMessageEnumerator();

                // Each pass throttles, checks the pool, dispatches at most one message and then
                // sweeps in-progress contexts.
                while (State == ListenerState.Active)
                {
                    bool dispatchLockAcquired = false;

                    try
                    {
                        ApplyListenThrottle();

                        // A finished pool can no longer accept work, so the listener is halted,
                        // and continue re-tests State instead of dispatching.
                        if (_threadPool.Finished)
                        {
                            LogErrorAndHalt(null, "Thread pool finished unexpectedly.");
                            continue;
                        }
                        
                        DispatchNextMessage(enumerator);
                        // Only marks that dispatch returned, so the catch can say which step
                        // failed; no lock is involved.
                        dispatchLockAcquired = true;
                        
                        ManageInProgressMessages();
                    }
                    catch (Exception e)
                    {
                        string activity = dispatchLockAcquired ? "managing in-progress messages" : "dispatching message";
                        // An error within a pass is logged and the listener halted, but the loop
                        // keeps going while State is still Active.
                        LogErrorAndHalt(e, $"Problem {activity}: {e.Message}");
                    }
                }

                Logger.WriteInformation(LogTarget, $"Message management loop completed: {State}");
            }
            catch(Exception e)
            {
                // Reached when the enumerator cannot be created; errors within a pass are caught
                // inside the loop.
                LogErrorAndHalt(e, $"Problem initializing queue enumerator: {e.Message}");
            }
            finally
            {
                enumerator?.Dispose();
            }
            
            Logger.WriteInformation(LogTarget, $"Message management loop exiting: {State}");
        }

        private void DispatchNextMessage(IMessageEnumerator enumerator)
        {
            // Waits up to 150 ms for the next message; on timeout nothing is dispatched and the
            // caller still runs the sweep.
            if (enumerator.MoveNext(TimeSpan.FromMilliseconds(DEFAULT_WALKING_INTERVAL_MS)))
            {
                Message message = enumerator.Current;

                // ignore everything but data contexts
                if (!ProcessingContext.TryCreate(message, out IProcessingContext context))
                {
                    Logger.WriteInformation(LogTarget, "Received an unexpected message type. The message will not be processed.");
                    // Non-data messages are taken off the queue so the walker does not meet them
                    // again.
                    RemoveMessage(message);
                }
                else
                {
                    // Don't dispatch the message if it is already in progress
                    if (_contextsInProgress.TryAdd(context, null))
                    {
                        // Submit blocks until a worker takes the previous item, and a false result
                        // is reported according to whether the pool has finished and holds an
                        // error.
                        if (!_threadPool.Submit(context))
                        {
                            if (_threadPool.Finished)
                            {
                                if (_threadPool.WorkerError != null)
                                {
                                    LogErrorAndHalt(_threadPool.WorkerError, $"Thread pool worker error [{_contextsInProgress.Count} in progress].");
                                }
                                else
                                {
                                    LogErrorAndHalt(null, $"Thread pool stopped before processing thread [{_contextsInProgress.Count} in progress].");
                                }
                            }
                            else
                            {
                                LogErrorAndHalt(null, "Unable to submit message to worker pool.");
                            }
                        }
                    }
                }
            }
        }

        private void ManageInProgressMessages(bool shutdown = false)
        {
            // ConcurrentDictionary.Keys returns a snapshot, so entries can be removed during the
            // loop, and contexts added meanwhile wait for the next sweep.
            ICollection<IProcessingContext> contexts = _contextsInProgress.Keys;
            int removed = 0;

            foreach(var context in contexts)
            {
                ReviewInProgressContext(context, shutdown);
                // Any state other than Pending counts as done. For example, with 3 contexts of
                // which 2 have finished, 2 messages are received by id, dropped from the
                // dictionary and logged as removed.
                if (context.State != ProcessingState.Pending)
                {
                    removed++;
                    RemoveMessage(context.MessageId);
                    _contextsInProgress.TryRemove(context, out object ignored);
                }
            }

            if (removed > 0)
            {
                Logger.WriteDiagnostic(LogTarget, $"Removed {removed} messages from queue.");
            }
        }

        // review previously submitted items that are still in progress
        private void ReviewInProgressContext(IProcessingContext context, bool shutdown)
        {
            UpdateFinishedProcessingContext(context);

            // Retirement happens only outside shutdown and only when this context has been pending
            // longer than the timeout, and Retire acts on every worker past that age, not just
            // this context's worker.
            if (!shutdown && context.State == ProcessingState.Pending && context.Age > ConcurrentProcessingTimeout)
            {
                int retired = _threadPool.Retire(ConcurrentProcessingTimeout);
                Logger.WriteInformation(LogTarget, $"Detected long-running message activity and retired {retired} threads.");
            }
        }

        private TimeSpan ConcurrentProcessingTimeout
        {
            get
            {
                // The setting is read on every access, so a change takes effect without a restart;
                // a missing, non-numeric, zero or negative value keeps the last timeout, while
                // "10" switches to 10 minutes and logs once.
                string setting = ConfigurationManager.AppSettings["ConcurrentProcessingTimeoutMinutes"];
                if (int.TryParse(setting, out int timeoutMinutes))
                {
                    if (timeoutMinutes > 0)
                    {
                        var newTimeout = TimeSpan.FromMinutes(timeoutMinutes);
                        if (newTimeout != _concurrentProcessingTimeout)
                        {
                            _concurrentProcessingTimeout = newTimeout;
                            Logger.WriteDiagnostic(LogTarget, $"Using concurrent processing timeout of {timeoutMinutes} minutes.");
                        }
                    }
                }

                return _concurrentProcessingTimeout;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void ExecuteWorkItem(IProcessingContext context)
        {
            // Runs on a pool worker, so an exception goes to the pool's WorkerException handling,
            // which may stop the pool.
            DataProcessor.Process(context);
        }

        private void RemoveMessage(Message message)
        {
            if (message == null)
            {
                return;
            }

            // The id is read before Dispose so the message can still be located afterwards.
            string messageId = message.Id;
            message.Dispose();

            RemoveMessage(messageId);
        }

        private void RemoveMessage(string messageId)
        {
            if (string.IsNullOrEmpty(messageId))
            {
                return;
            }

            try
            {
                // ReceiveById takes the message out of the queue, and the returned copy is
                // disposed at once.
                var message = _dataQueue.ReceiveById(messageId);
                message?.Dispose();
            }
            catch (InvalidOperationException e)
            {
                Logger.WriteDiagnostic(LogTarget, $"Attempted to remove message {messageId} from the data queue but it was not found.", e);
            }
            catch (MessageQueueException e)
            {
                LogErrorAndHalt(e, "Could not remove message from queue.");
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Walking and processing stop before the queue and any test enumerator are
                // disposed.
                StopDataQueue();

                _wrapper?.Dispose();
                _dataQueue?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
