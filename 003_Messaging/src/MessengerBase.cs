using System;
using System.Diagnostics.CodeAnalysis;

namespace ValreNex.Messaging
{
    /// <summary>
    /// Base class for component-specific message sending.
    /// </summary>
    /// <remarks>
    /// In general, derived classes should implement specific event triggers and forward along
    /// with the correct message body instances.
    /// </remarks>
    public abstract class MessengerBase : IDisposable
    {
        private IMessageWriter _writer;
        /// <summary>
        /// This is null until Inhibit is first read. The setting is then cached, so later
        /// configuration changes do not affect this instance.
        /// </summary>
        private bool? _inhibit;
        private IMessageThrottle _throttle;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="routerIdentity">Indicates which message router we will send to.</param>
        /// <param name="queueType">Determines whether we send on a data or control queue.</param>
        protected MessengerBase(QueueIdentity routerIdentity, QueueType queueType)
            : this(new MessengerSettings(routerIdentity, queueType))
        { }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="settings">Settings used to configure this messenger.</param>
        protected MessengerBase(MessengerSettings settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }
            Settings = settings;
            // The runtime type name is used, so each derived messenger logs under its own class
            // name.
            LogTarget = GetType().Name;
        }


        protected string LogTarget
        {
            get;
            set;
        }


        /// <summary>
        /// Settings used to run this messenger.
        /// </summary>
        public MessengerSettings Settings
        {
            get;
        }


        /// <summary>
        /// Messaging object for sending messages on the queue.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Messages are disposed as soon as they are sent")]
        private IMessageWriter Writer
        {
            get
            {
                // The writer is built on first use from the current Settings. Call
                // SetMessageWriter before the first send to stop the default QueueWriter from
                // being created.
                if (_writer == null)
                {
                    string path = Settings.GetQueuePath();
                    _writer = new QueueWriter(path)
                    {
                        Recoverable = Settings.Recoverable,
                        TimeToLive = Settings.TimeToLive
                    };
                }
                return _writer;
            }
            set { _writer = value; }
        }

        /// <summary>
        /// The queue to which the router is listening.
        /// </summary>
        public QueueIdentity RouterIdentity
        {
            // A new QueueIdentity is built from Settings.Recipient on every read.
            get { return new QueueIdentity(Settings.Recipient); }
        }

        /// <summary>
        /// Set to true to avoid sending any messages.
        /// </summary>
        public bool Inhibit
        {
            get
            {
                if (!_inhibit.HasValue)
                {
                    string key = GetInhibitAppConfigKey();
                    // The value is read from the "Message Control" section, with false passed as
                    // the default, so sending is on unless it is configured off.
                    _inhibit = Configurator.GetBoolean("Message Control", key, false);
                }
                return _inhibit.Value;
            }
        }

        /// <summary>
        /// An optional attribute that governs how frequently messages are sent.
        /// </summary>
        /// <value>When this value is non-null, it is called to calculate wait times before attempting to
        /// send a message.</value>
        public IMessageThrottle Throttle
        {
            get { return _throttle; }
            set
            {
                // Assigning the same instance again must return here. Otherwise it would be
                // unsubscribed and disposed while it is still in use.
                if (_throttle == value)
                {
                    return;
                }
                if (_throttle != null)
                {
                    // The outgoing throttle is unhooked and then disposed, so the messenger takes
                    // ownership of any throttle assigned to it.
                    _throttle.ThrottleStateChanged -= ThrottleStateChanged;
                    _throttle.DisposeIfDisposable();
                }
                _throttle = value;
                if (_throttle != null)
                {
                    _throttle.ThrottleStateChanged += ThrottleStateChanged;
                }
            }
        }

        private void ThrottleStateChanged(Object sender, EventArgs e)
        {
            // The cast assumes the event is raised with the throttle itself as sender.
            OnThrottleStateChanged((IMessageThrottle)sender);
        }

        /// <summary>
        /// Override this method to handle changes to the throttle state if needed.
        /// </summary>
        /// <param name="throttle">The message throttle which originated the state change.</param>        
        protected virtual void OnThrottleStateChanged(IMessageThrottle throttle)
        {
        }


        /// <summary>
        /// Override the message writer for special cases like testing.
        /// </summary>
        /// <param name="writer">Object that writes the messages to the messaging system.</param>
        public void SetMessageWriter(IMessageWriter writer)
        {
            Writer = writer;
        }


        protected virtual string GetInhibitAppConfigKey()
        {
            return Settings.InhibitKey;
        }

        /// <summary>
        /// Sends a message using the messenger.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns>True if the message was actually sent.</returns>
        protected bool SendMessage(MessageBody message)
        {
            // The throttle gate runs before any send attempt. The default check blocks in Wait,
            // and an override can return false to drop the message.
            if (Throttle != null)
            {
                if (!CheckMessageThrottle())
                {
                    return false;
                }
            }

            // A fresh flag means this overload logs every write failure. Callers that pass their
            // own flag to the ref overload get only the first failure logged.
            bool loggedException = false;
            return SendMessage(message, ref loggedException);
        }


        /// <summary>
        /// By default this waits on the throttle and always allows the send.
        /// </summary>
        protected virtual bool CheckMessageThrottle()
        {
            Throttle.Wait();
            return true;
        }

        /// <summary>
        /// Attempts to send the message.
        /// </summary>
        /// <param name="message">Body of the message to send.</param>
        /// <param name="loggedException">Indicates that an exception was already logged due to messenger failures.</param>
        /// <returns>True if message was sent.</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "After initial messenger problem is logged, no reason to log additional problems on every subsequent send.")]
        [SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", MessageId = "1#", Justification = "Avoid spamming the logs when a messenger crashes.")]
        protected virtual bool SendMessage(MessageBody message, ref bool loggedException)
        {
            bool sent = false;

            try
            {
                // When inhibited, nothing is sent and false is returned with no error logged.
                if (!Inhibit)
                {
                    Writer.SendMessage(message);
                    sent = true;
                }
            }
            catch (MessageWriteException ex)
            {
                // MessageWriteException is logged once per shared flag so a broken queue does not
                // flood the log. Later failures are swallowed silently.
                if (!loggedException)
                {
                    string msg = string.Format("Message Write Failure: {0}", ex.Message);
                    Logger.WriteError(LogTarget, msg, ex);
                    loggedException = true;
                }
            }
            catch (Exception ex)
            {
                // Not much we can do if the message fails - just log the error
                string msg = string.Format("Could not send message [{0}]: {1}", message, ex.Message);
                // Any other exception is logged on every send and never rethrown, so callers only
                // see the false return.
                Logger.WriteError(LogTarget, msg, ex);
            }

            return sent;
        }

        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "_writer", Justification = "Object disposal handled explicitly")]
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _writer?.Dispose();
                Throttle.DisposeIfDisposable();
            }
        }

        /// <summary>
        /// Dispose of this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
