/*
 * Runs message reception on a local queue and, when a router identity is given, registers that
 * queue with the router over the router's control queue. After construction, one Initialize method
 * supplies the data, control and keepalive processors exactly once, and SetFilter may then attach
 * a filter. Listen creates or reuses an IMessageHandler, wires the processors and the halted event
 * into it, starts it and registers the queue. Shutdown optionally unregisters and then stops the
 * handler. Dispose releases the handler, the registration and the control writer.
 */
using System;

namespace ValreNex.Messaging
{
    /// <summary>
    /// Implementation for a queue listener class.
    /// </summary>
    public class QueueListener : IDisposable
    {
        /// <summary>
        /// Comes from the constructor or is created by InitializeQueueReader through
        /// GetMessageQueueReader. While it is null the listener reports Inactive.
        /// </summary>
        private IMessageHandler _handler;
        /// <summary>
        /// Points at the router's control queue when a router identity is given. The listener
        /// disposes it, even when the caller supplied it.
        /// </summary>
        private readonly IMessageWriter _controlMessageWriter;

        private readonly QueueIdentity _routerQueueIdentity;
        /// <summary>
        /// Non-null only while the queue is registered. UnregisterQueue clears it, so a later
        /// Listen can register again.
        /// </summary>
        private ClientQueueRegister _register;

        private IDataMessageProcessor _dataProcessor;
        private IControlMessageProcessor _controlProcessor;
        private IKeepAliveProcessor _keepAliveProcessor;

        /// <summary>
        /// Set by every Initialize method, and a second call to any of them throws.
        /// </summary>
        private bool _initialized;


        public QueueListener(QueueIdentity localQueue)
            : this(localQueue, null)
        { }

        public QueueListener(QueueIdentity localQueue, QueueIdentity routerQueue)
            : this(localQueue, routerQueue, null, null)
        { }

        public QueueListener(QueueIdentity localQueue, QueueIdentity routerQueue, IMessageHandler handler)
            :this(localQueue, routerQueue, handler, null)
        { }

        public bool AcceptFilterRequests { get; set; } = true;

        public bool RegisterOnListen { get; set; } = true;


        public QueueListener(QueueIdentity localQueue, QueueIdentity routerQueue, IMessageHandler handler, IMessageWriter controlMessageWriter)
        {
            if (localQueue == null)
                throw new ArgumentNullException("localQueue", "QueueListener requires a valid queue identity to listen on");

            Identity = localQueue;
            _routerQueueIdentity = routerQueue;
            _handler = handler;
            _controlMessageWriter = controlMessageWriter;

            // Without a router identity, a supplied writer keeps its own QueuePath, no writer is
            // created, and RegisterQueue does nothing.
            if (_routerQueueIdentity != null)
            {
                if (_controlMessageWriter != null)
                {
                    _controlMessageWriter.QueuePath = _routerQueueIdentity.GetPath(QueueType.Control);
                }
                else
                {
                    _controlMessageWriter = new QueueWriter(_routerQueueIdentity.GetPath(QueueType.Control));
                }
            }
        }


        private string LogTarget {
            get { return this.GetType().Name; }
        }

        internal ListenerState State
        {
            get { return _handler == null ? ListenerState.Inactive : _handler.State; }
        }

        public QueueIdentity Identity
        {
            get;
        }

        public bool RouterMode
        {
            get;
            set;
        }

        public bool UnregisterOnShutdown
        {
            get;
            set;
        }


        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "QueueListener is disposed at shutdown.")]
        public QueueListener InitializeClient(Action<DataMessage> dataAction, Action<ControlMessage> controlAction)
        {
            if (_initialized)
            {
                throw new InvalidOperationException("Listener already initialized.");
            }

            _dataProcessor = new DataMessageProcessor(dataAction);
            // The router identity may be null here and is passed on as given.
            _controlProcessor = new ClientControlMessageProcessor(Identity, _routerQueueIdentity, controlAction);
            // Client listeners ignore keepalives through a no-op processor.
            _keepAliveProcessor = new NoOpKeepAliveProcessor();
            _initialized = true;
            return this;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "QueueListener is disposed at shutdown.")]
        public QueueListener InitializeClient(Action<DataMessage> dataAction)
        {
            if (_initialized)
            {
                throw new InvalidOperationException("Listener already initialized.");
            }

            _dataProcessor = new DataMessageProcessor(dataAction);
            // Control messages still go through the client control processor, but the action given
            // to it discards them.
            _controlProcessor = new ClientControlMessageProcessor(Identity, _routerQueueIdentity, message => { /* ignore */ });
            _keepAliveProcessor = new NoOpKeepAliveProcessor();
            _initialized = true;
            return this;
        }


        public QueueListener Initialize(IDataMessageProcessor dataProcessor, IControlMessageProcessor controlProcessor, IKeepAliveProcessor keepAliveProcessor)
        {
            if (_initialized)
            {
                throw new InvalidOperationException("Listener already initialized.");
            }

            if (dataProcessor == null)
            {
                throw new ArgumentNullException("dataProcessor");
            }
            if (controlProcessor == null)
            {
                throw new ArgumentNullException("controlProcessor");
            }
            if (keepAliveProcessor == null)
            {
                throw new ArgumentNullException("keepAliveProcessor");
            }

            _dataProcessor = dataProcessor;
            _controlProcessor = controlProcessor;
            _keepAliveProcessor = keepAliveProcessor;
            _initialized = true;
            return this;
        }

        public QueueListener SetFilter(IDataMessageFilter filter)
        {
            if (!_initialized)
            {
                throw new InvalidOperationException("Listener must be initialized before setting the filter.");
            }
            if (_dataProcessor == null || _controlProcessor == null)
            {
                throw new InvalidOperationException("Processors must be initialized before setting the filter.");
            }

            // The same filter goes to data processing and to the control processor's client
            // filter; null is passed on without a check.
            _dataProcessor.Filter = filter;
            _controlProcessor.ClientFilter = filter;
            return this;
        }


        public void Listen()
        {
            // Listen is allowed only when there is no handler yet or the existing handler reports
            // Inactive.
            if (State == ListenerState.Inactive)
            {
                // Processors are wired in before the handler starts, and registration follows
                // Start. A PmMessagingException passes through unchanged; any other exception is
                // wrapped in one, with the original as the inner exception.
                try
                {
                    InitializeQueueReader();
                    _handler.Start();
                    RegisterQueue();
                }
                catch (PmMessagingException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    throw new PmMessagingException("Problem occurred listening to message queue: " + ex.Message, ex);
                }
            }
            else
            {
                throw new InvalidOperationException("Listen called when State is not Inactive (" + State + ").");
            }
        }


        public void Shutdown()
        {
            try
            {
                // Unregistering comes before the handler stops. A failure there is logged inside
                // UnregisterQueue and does not prevent the stop.
                if (UnregisterOnShutdown)
                {
                    UnregisterQueue();
                }
                _handler?.Stop();
            }
            catch (Exception ex)
            {
                // Any exception, including one from Stop, is wrapped.
                throw new PmMessagingException("Problem shutting down: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// This is a property rather than an event, so an assignment replaces or clears all
        /// handlers at once.
        /// </summary>
        public EventHandler ListeningHalted { get; set; }

        private void InitializeQueueReader()
        {
            if (_handler != null)
            {
                // A handler supplied to the constructor, or left from an earlier Listen, is reused
                // only while it is Inactive.
                if (_handler.State != ListenerState.Inactive)
                {
                    throw new InvalidOperationException("Cannot initialize the queue reader unless it is Inactive.");
                }
            }
            else
            {
                _handler = GetMessageQueueReader();
            }
            _handler.DataProcessor = _dataProcessor;
            _handler.ControlProcessor = _controlProcessor;
            _handler.KeepAliveProcessor = _keepAliveProcessor;
            // Forwards the handler's halt to ListeningHalted through OnListenerHalted.
            _handler.MessageHandlingHalted += this.MessageHandlingHalted;
        }

        private void MessageHandlingHalted(object sender, EventArgs e)
        {
            OnListenerHalted();
        }

        protected void OnListenerHalted()
        {
            ListeningHalted?.Invoke(this, new EventArgs());
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Message queue reader is disposed during object Dispose.")]
        protected virtual IMessageHandler GetMessageQueueReader()
        {
            // Virtual so that a subclass can supply another handler; the default handler is built
            // from the local Identity.
            return new MessageHandler(Identity);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void RegisterQueue()
        {
            try
            {
                if (this.RegisterOnListen)
                {
                    // Registers only when a router identity exists and no registration is held. A
                    // failure is logged rather than thrown, so Listen still succeeds even if the
                    // router never learns of the queue.
                    if (_routerQueueIdentity != null && _register == null)
                    {
                        _register = new ClientQueueRegister(_routerQueueIdentity, Identity, _controlMessageWriter);
                        _register.Register();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteError(LogTarget, string.Format("Could not register queue - DATA MAY NOT BE RECEIVED: {0}", ex.Message), ex);
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void UnregisterQueue()
        {
            try
            {
                if (_register != null)
                {
                    // If Unregister throws, _register stays set and the error is only logged.
                    _register.Unregister();
                    _register = null;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteError(LogTarget, string.Format("Could not un-register queue - {0} may overflow: {1}", Identity, ex.Message), ex);
            }
        }

        #region IDisposable Members
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "_controlMessageWriter", Justification = "Object disposal handled explicitly")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "_register", Justification = "Object disposal handled explicitly")]
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _handler?.Dispose();
                _register?.Dispose();
                // The writer is disposed even when the caller supplied it, so the caller must not
                // use it after this listener is disposed.
                _controlMessageWriter?.Dispose();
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
