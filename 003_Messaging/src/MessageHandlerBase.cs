using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Messaging;
using System.Threading;

namespace ValreNex.Messaging
{
    public abstract class MessageHandlerBase : IMessageHandler, IDisposable
    {
        /// <summary>
        /// This is the handler-wide retry budget, separate from the per-message limit below.
        /// </summary>
        protected const int RetryLimitValue = 3;
        /// <summary>
        /// A message is requeued once: RetryCount 0→1 is resent, 1→2 is abandoned and logged.
        /// </summary>
        private const int MESSAGE_RETRY_LIMIT = 1;
        private int _failedMessageCount;
        private readonly MessageQueuePeekReader _controlQueueReader;
        private readonly Timer _retryTimer;
        private readonly object _retryCountLock = new object();

        /// <summary>
        /// Start the reader that listens for data messages.
        /// </summary>
        protected abstract void StartDataQueue();

        /// <summary>
        /// Stop the reader that listens for data messages.
        /// </summary>
        protected abstract void StopDataQueue();

        /// <summary>
        /// Retry the specified message.
        /// </summary>
        /// <param name="message">The message that needs to be retried.</param>
        protected abstract void RetryMessage(Message message);

        /// <summary>
        /// The time in seconds to wait before attempting to process messages after a blocking error is encountered.
        /// </summary>
        protected int RetryThrottleSeconds { get; set; } = 30;

        /// <summary>
        /// Starts at 3 and is decremented on each retry. It is restored to 3 on any completed
        /// message.
        /// </summary>
        protected int ClientRetryLimit { get; set; } = RetryLimitValue;

        protected MessageHandlerBase(QueueIdentity identity)
        {
            if (identity == null)
                throw new ArgumentNullException(nameof(identity));

            // The stored identity is read-only.
            Identity = identity.MakeReadOnly();

            _controlQueueReader = new MessageQueuePeekReader(identity, QueueType.Control, HandleControlQueueMessage);
            _controlQueueReader.EnableAcknowledgement = true;

            // The timer is created disarmed; StartRetryTimer schedules the first run.
            _retryTimer = new Timer(ProcessRetryMessages, null, Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Uses the runtime type, so subclasses log under their own name.
        /// </summary>
        protected string LogTarget => GetType().Name;

        public QueueIdentity Identity { get; }

        public ListenerState State { get; private set; }

        /// <summary>
        /// Number of messages that failed to process and were abandoned. Abandoned messages can be reprocessed by reloading to the retry queue.
        /// </summary>
        public int FailedMessageCount => _failedMessageCount;

        /// <summary>
        /// Number of queued messages that are in the retry process and will be reprocessed and removed from the retry queue.
        /// </summary>
        public int RetryMessageCount { get; private set; }

        /// <summary>
        /// Active only below zero. From 3, the fourth consecutive retry without a completion gives
        /// 3→2→1→0→-1.
        /// </summary>
        public bool IsThrottleActive => ClientRetryLimit < 0;

        public IDataMessageProcessor DataProcessor { get; set; }

        public IControlMessageProcessor ControlProcessor { get; set; }

        public IKeepAliveProcessor KeepAliveProcessor { get; set; }

        private void CheckProcessorsAvailable()
        {
            if (DataProcessor == null)
                throw new InvalidOperationException("Data processor must be provided.");

            if (ControlProcessor == null)
                throw new InvalidOperationException("Control processor must be provided.");

            if (KeepAliveProcessor == null)
                throw new InvalidOperationException("Keep alive processor must be provided.");
        }

        public void Start()
        {
            // This check sits outside the try, so a missing processor throws
            // InvalidOperationException unwrapped.
            CheckProcessorsAvailable();
            try
            {
                if (State == ListenerState.Inactive)
                {
                    // State becomes Active before either reader starts.
                    State = ListenerState.Active;
                    StartDataQueue();
                    StartControlQueue();
                }
                else
                {
                    throw new InvalidOperationException("Start called when State is not Inactive (" + State + ").");
                }
            }
            catch (MessagingInitializationException)
            {
                // Rethrown as is, so an initialization error is not wrapped twice.
                throw;
            }
            catch (Exception ex)
            {
                // This also wraps the not-Inactive InvalidOperationException thrown above.
                throw new MessagingInitializationException("Could not start message queue reader: " + ex.Message, ex);
            }
        }

        public void Stop()
        {
            try
            {
                // If StopDataQueue throws, the control reader is not stopped.
                State = ListenerState.Inactive;
                StopDataQueue();
                StopControlQueue();
            }
            catch (Exception ex)
            {
                throw new MessagingInitializationException("Could not stop message queue reader: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Event to raise when this class has stopped listening as a result of an error.
        /// </summary>
        public EventHandler MessageHandlingHalted { get; set; }

        #region DataMessage Processing

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        protected virtual void RetryDataMessage(IProcessingContext context)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            DataMessage dataMessage = context.Data;
            if (dataMessage == null)
            {
                throw new ArgumentException("Cannot update invalid message body.", nameof(context));
            }

            // The count lives on the message itself and so persists through requeueing.
            dataMessage.RetryCount++;

            bool resent = (dataMessage.RetryCount <= MESSAGE_RETRY_LIMIT);
            if (resent)
            {
                RetryMessageCount++;
                try
                {
                    RequeueDataMessage(dataMessage, true);
                }
                catch (Exception ex)
                {
                    // Failure is logged, not rethrown, and RetryMessageCount has already been
                    // incremented.
                    Logger.WriteError(LogTarget, string.Format("Failed to re-queue data message: {0}.", dataMessage), ex);
                }
            }
            else
            {
                string logMessage = string.Format("Message processing failed and the message was abandoned. Details: {0}", dataMessage);
                Logger.WriteError(LogTarget, logMessage, context.ContextException);
            }
        }

        /// <summary>
        /// Updates the failed message count and provides retry handling for processing contexts that are
        /// finished processing.
        /// </summary>
        protected void UpdateFinishedProcessingContext(IProcessingContext context)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            if (context.State == ProcessingState.Retry)
            {
                // The budget is charged before the requeue attempt, whether or not the requeue
                // succeeds.
                TrackRetry();
                RetryDataMessage(context);
            }
            if (context.State == ProcessingState.Failed)
                Interlocked.Increment(ref _failedMessageCount);

            if (context.State == ProcessingState.Complete)
            {
                ResetRetry();
            }
        }

        /// <summary>
        /// Indicates that the handler is in the process of retrying messages.
        /// </summary>
        public bool IsRetryInProgress { get; private set; }

        /// <summary>
        /// Timer callback. It skips the run while throttled or while a run is in progress, but
        /// always re-arms.
        /// </summary>
        private void ProcessRetryMessages(object state)
        {
            if (!IsThrottleActive && !IsRetryInProgress)
            {
                IsRetryInProgress = true;
                using (var retryReader = new MessageRetryReader(Identity, RetryMessage))
                {
                    retryReader.Process();
                }
                IsRetryInProgress = false;
            }
            SetNextRetryStart();
        }

        private void SetNextRetryStart()
        {
            // One-shot with no period, so the next run starts 5 minutes after this one ends and
            // runs cannot overlap.
            _retryTimer.Change(TimeSpan.FromMinutes(5), Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// Start the retry timer according to the set interval.
        /// </summary>
        protected virtual void StartRetryTimer()
        {
            SetNextRetryStart();
        }

        /// <summary>
        /// Sends a data message to the individual source queue's retry queue.
        /// </summary>
        /// <param name="message">The message body to send.</param>
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Requeue")]
        protected virtual void RequeueDataMessage(DataMessage message)
        {
            RequeueDataMessage(message, false);
        }

        /// <summary>
        /// Sends a data message to the individual source queue's retry queue.
        /// </summary>
        /// <param name="dataMessage">The message body to send.</param>
        /// <param name="logWarningForEachMessage"></param>
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Requeue")]
        protected virtual void RequeueDataMessage(DataMessage dataMessage, bool logWarningForEachMessage)
        {
            // Targets the Retry queue of this handler's own identity.
            string retryPath = Identity.GetPath(QueueType.Retry);
            using (var qw = new QueueWriter(retryPath))
            {
                string logMessage = String.Format("A data message has been re-queued: {0}", dataMessage);
                // The diagnostic is always written; the warning is added only when requested.
                Logger.WriteDiagnostic(LogTarget, logMessage);
                qw.SendMessage(dataMessage);
                if (logWarningForEachMessage)
                {
                    Logger.WriteWarning(LogTarget, logMessage);
                }
            }
        }

        private void TrackRetry()
        {
            // The lock keeps the decrement and the transition check together, so activation is
            // logged once, at 0→-1.
            lock (_retryCountLock)
            {
                // Log when we drop below the throttle limit.
                bool lastThrottleCheck = IsThrottleActive;
                ClientRetryLimit--;
                if (lastThrottleCheck != IsThrottleActive)
                {
                    Logger.WriteInformation(LogTarget, "Message throttling is now active due to problems processing messages.");
                }
            }
        }

        private void ResetRetry()
        {
            // Checked before the reset so the message is logged only on a real transition.
            if (IsThrottleActive)
            {
                Logger.WriteInformation(LogTarget, "Message throttling is now inactive.");
            }
            // After a successful message, clear errors and resume normal throughput.
            lock (_retryCountLock)
            {
                ClientRetryLimit = RetryLimitValue;
            }
        }

        /// <summary>
        /// If a blocking error is detected with the data queue, we slow down queue processing to smooth out any
        /// remaining messages in order to rebuild confidence in the data.
        /// </summary>
        protected void ApplyListenThrottle()
        {
            // Start throttle check
            if (IsThrottleActive)
            {
                // Blocks the calling thread; the default 30 seconds sleeps 30000 ms per call.
                Thread.Sleep(RetryThrottleSeconds * 1000);
            }
        }
        #endregion

        #region Control Message Processing

        protected virtual void StartControlQueue()
        {
            _controlQueueReader.Start();
        }

        protected virtual void StopControlQueue()
        {
            _controlQueueReader.Stop();
        }

        protected void HandleControlQueueMessage(Message message)
        {
            if (message == null)
                return;

            // Any body that is not a ControlMessage is passed to the keep-alive processor.
            var controlMessage = message.Body as ControlMessage;
            if (controlMessage != null)
            {
                ControlProcessor.Process(controlMessage);
            }
            else
            {
                KeepAliveProcessor.Process(message);
            }
        }

        #endregion

        #region Event Handling

        protected void OnMessageHandlingHalted()
        {
            MessageHandlingHalted?.Invoke(this, new EventArgs());
        }

        protected void LogErrorAndHalt(Exception exception)
        {
            LogErrorAndHalt(exception, null);
        }

        protected void LogErrorAndHalt(Exception exception, string detail)
        {
            string exceptionMessage = exception.FormatExceptionMessage();
            // Example: detail "x" becomes "(x)"; a blank detail is left out.
            detail = string.IsNullOrWhiteSpace(detail) ? string.Empty : string.Format("({0})", detail);
            // Trim removes the trailing space left when the exception message is empty.
            Logger.WriteError(LogTarget, string.Format("Queue processing is shutting down. Data will no longer be processed. {0} {1}", detail, exceptionMessage).Trim(), exception);
            // Setting Inactive lets a later Start proceed.
            State = ListenerState.Inactive;
            OnMessageHandlingHalted();
        }

        #endregion

        #region Dispose

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Managed members are released only on explicit disposal.
                _retryTimer.Dispose();
                _controlQueueReader.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
