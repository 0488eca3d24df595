/*
 * Periodically sends a short-lived message to every registered queue and reads the administration
 * queue's acknowledgements to find queues that did not take it. A Timer calls
 * SendKeepaliveMessages every KeepAliveIntervalMinutes. Each KeepAliveState sends the shared
 * message and returns an id, and the id-to-path map built in that round replaces the previous one.
 * Process sets a retry and logs when a failed acknowledgement's CorrelationId is in that map.
 * _syncLock guards the dictionary and the map, because the timer callback runs on a thread-pool
 * thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Messaging;
using System.Threading;

using Message = System.Messaging.Message;

namespace ValreNex.Messaging
{
    /// <summary>
    /// KeepAliveQueue implementation that uses System.Messaging.MessageQueue
    /// </summary>
    public sealed class QueueKeepAlive : IKeepAliveProcessor, IDisposable
    {
        private const int DEFAULT_KEEPALIVE_INTERVAL_MINUTES = 2;
        private const int DEFAULT_RETRY_COUNT = 360; // (6 minutes * 60 seconds/minute) / 1 second retry
        private const int DEFAULT_KEEPALIVE_TIMEOUT_SECONDS = 60;
        private const string TIMESTAMP_FORMAT = "yyyy-MM-dd HH:mm:ss.f";

        public int KeepAliveIntervalMinutes { get; set; } = DEFAULT_KEEPALIVE_INTERVAL_MINUTES;

        public int KeepAliveTimeoutSeconds { get; set; } = DEFAULT_KEEPALIVE_TIMEOUT_SECONDS;

        public int RetryCount { get; set; } = DEFAULT_RETRY_COUNT;

        /// <summary>
        /// Named as the AdministrationQueue on every keepalive, so negative acknowledgements arrive
        /// here.
        /// </summary>
        private readonly MessageQueue _adminQueue;
        private readonly string _adminIdentity;
        private string LogTarget {
            get { return GetType().Name; }
        }
        private Timer _keepAliveTimer;
        private readonly object _syncLock = new object();
        /// <summary>
        /// Keyed by queue path, with each path present once; AddQueue discards any duplicate state.
        /// </summary>
        private readonly Dictionary<string, KeepAliveState> _keepaliveQueues = new Dictionary<string, KeepAliveState>();
        /// <summary>
        /// Maps each id returned by the latest round of sends to its queue path. It is replaced
        /// rather than merged on every tick, so acknowledgements for older rounds no longer match.
        /// </summary>
        private Hashtable _keepaliveIds = new Hashtable();

        /// <summary>
        /// This constructor does not start the timer, so no keepalives go out until Start is
        /// called.
        /// </summary>
        public QueueKeepAlive(MessageQueue adminQueue)
        {
            if (adminQueue == null)
            {
                throw new ArgumentNullException("adminQueue");
            }
            _adminQueue = adminQueue;
            // Used only as text in the keepalive label.
            _adminIdentity = _adminQueue.QueueName;
        }


        public QueueKeepAlive(QueueIdentity adminQueue)
        {
            if (adminQueue == null)
            {
                throw new ArgumentNullException("adminQueue");
            }
            var path = adminQueue.GetPath(QueueType.Control);
            _adminQueue = MessageHelper.OpenQueue(path);
            _adminIdentity = adminQueue.Identity;

            // Starts the timer at once with the default interval. Later changes to the interval
            // take effect only after Stop and a new Start, because Start keeps an existing timer.
            Start();
        }


        public void Dispose()
        {
            // The timer is stopped first, so that no tick sends through states that are being
            // disposed.
            Stop();
            foreach (var state in _keepaliveQueues.Values)
            {
                state.Dispose();
            }
            _keepaliveQueues.Clear();
        }

        public void Start()
        {
            // Only logs a warning; Start goes ahead with any values.
            CheckTimingValues();
            lock (_syncLock)
            {
                // A second Start keeps the existing timer. The first tick fires after one full
                // interval, not at once.
                if (_keepAliveTimer == null)
                {
                    TimeSpan keepAliveTimeSpan = TimeSpan.FromMinutes(KeepAliveIntervalMinutes);
                    _keepAliveTimer = new Timer(this.SendKeepaliveMessages, null, keepAliveTimeSpan, keepAliveTimeSpan);
                }
            }
        }

        public void Stop()
        {
            lock (_syncLock)
            {
                if (_keepAliveTimer != null)
                {
                    _keepAliveTimer.Dispose();
                    _keepAliveTimer = null;
                }
            }
        }


        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "MessageQueue disposed when object is removed.")]
        public void AddQueue(String queuePath)
        {

            KeepAliveState newQueue = new KeepAliveState(queuePath);
            AddQueue(newQueue);
        }


        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "MessageQueue disposed when object is removed.")]
        public void AddQueue(QueueIdentity queueId)
        {
            KeepAliveState newQueue = new KeepAliveState(queueId);
            AddQueue(newQueue);
        }


        private void AddQueue(KeepAliveState state)
        {
            lock (_syncLock)
            {
                if (!_keepaliveQueues.ContainsKey(state.Path))
                {
                    _keepaliveQueues.Add(state.Path, state);
                }
                else
                {
                    // A path that is already registered keeps its existing state, and the new
                    // state is disposed immediately.
                    state.Dispose();
                }
            }
        }


        public void RemoveQueue(String queuePath)
        {
            lock (_syncLock)
            {
                // An unknown path is ignored.
                _keepaliveQueues.Remove(queuePath);
            }
        }

        public void RemoveQueue(QueueIdentity queueId)
        {
            if (queueId == null)
            {
                return;
            }
            // Removes by the identity's control-queue path; a null identity is ignored.
            var path = queueId.GetPath(QueueType.Control);
            RemoveQueue(path);
        }

        public void ClearQueues()
        {
            lock (_syncLock)
            {
                _keepaliveQueues.Clear();
            }
        }


        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public void Process(Message message)
        {
            try
            {
                if (message != null && IsFailedKeepalive(message.Acknowledgment))
                {
                    lock (_syncLock)
                    {
                        // Only ids from the latest round of sends are present, so a late
                        // acknowledgement for an earlier round is dropped without a log entry.
                        if (_keepaliveIds.Contains(message.CorrelationId))
                        {
                            var queuePath = (String)this._keepaliveIds[message.CorrelationId];
                            // If the path was removed after the send, this lookup throws
                            // KeyNotFoundException, and the outer catch logs it.
                            var state = _keepaliveQueues[queuePath];
                            state.SetRetry(this.RetryCount);
                            string details = string.Format("Keep alive {0}, sent at [{1}]", message.Acknowledgment, state.LastKeepAliveTime.ToString(TIMESTAMP_FORMAT));
                            Logger.WriteError(state.Identity, details);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteError(LogTarget, "Could not process keep alive response.", ex);
            }
        }

        public static AcknowledgeTypes GetAcknowledgementType()
        {
            // NegativeReceive asks the messaging system to acknowledge only when a message is not
            // received, for example when its TimeToBeReceived runs out.
            return AcknowledgeTypes.NegativeReceive;
        }


        private void SendKeepaliveMessages(Object timerState)
        {
            Hashtable newKeepAliveIds = new Hashtable();
            // One message is built per tick and handed to every state.
            Message message = BuildKeepaliveMessage();

            lock (_syncLock)
            {
                foreach (var state in _keepaliveQueues.Values)
                {
                    String keepAliveId = state.SendKeepAlive(message);
                    // An empty id is not recorded, so no acknowledgement for that send can be
                    // matched.
                    if (keepAliveId.Length > 0)
                    {
                        newKeepAliveIds.Add(keepAliveId, state.Path);
                    }
                    // A state that still reports failure gets SetRetry(RetryCount) again on every
                    // tick.
                    if (state.KeepAliveFailed)
                    {
                        state.SetRetry(RetryCount);
                    }
                }
                _keepaliveIds = newKeepAliveIds;
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Caller accepts responsibility to dispose of the message")]
        private Message BuildKeepaliveMessage()
        {
            string label = string.Format("Keepalive from {0}", _adminIdentity);
            var message = new Message(label)
            {
                Label = label,
                AdministrationQueue = _adminQueue,
                AcknowledgeType = GetAcknowledgementType()
            };
            // Each keepalive must be received within KeepAliveTimeoutSeconds (60 by default), or
            // it expires and a negative acknowledgement can follow.
            var timeout = new TimeSpan(0, 0, KeepAliveTimeoutSeconds);
            message.TimeToBeReceived = timeout;
            return message;
        }

        private static Boolean IsFailedKeepalive(Acknowledgment ack)
        {
            // Every value except None, ReachQueue and Receive counts as a failure.
            bool failed = true;
            switch (ack)
            {
                case Acknowledgment.None:
                case Acknowledgment.ReachQueue:
                case Acknowledgment.Receive:
                    failed = false;
                    break;
            }
            return failed;
        }

        private void CheckTimingValues()
        {
            // Converts the interval to seconds using the 60 in DEFAULT_KEEPALIVE_TIMEOUT_SECONDS.
            // Example: an interval of 2 minutes gives 120. A 60 s timeout gives a limit of 120,
            // which is not greater, so there is no warning; a 61 s timeout gives 122 and warns.
            long keepAliveInterval = KeepAliveIntervalMinutes * DEFAULT_KEEPALIVE_TIMEOUT_SECONDS;
            long keepAliveToutLimit = KeepAliveTimeoutSeconds * 2;
            if (keepAliveToutLimit > keepAliveInterval)
            {
                string details = string.Format("Keep alive Timeout ({0}s) may be too large for the keep alive interval ({1} minutes)",
                                     KeepAliveTimeoutSeconds,
                                     KeepAliveIntervalMinutes);
                Logger.WriteWarning(LogTarget, details);
            }
        }
    }
}
