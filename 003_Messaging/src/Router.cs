using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using ValreNex.Messaging.Data;

namespace ValreNex.Messaging
{
    /// <summary>
    /// Queue-based message router.
    /// </summary>
    public class Router : IDisposable
    {
        private readonly QueueIdentity _identity;

        private string LogTarget => GetType().Name;

        private QueueListener _listener;

        private QueueKeepAlive _keepAlive;

        private readonly RouterCore _routerCore;

        /// <summary>
        /// Creates a new instance of the <see cref="Router"/> class.
        /// </summary>
        /// <param name="routerIdentity"><see cref="QueueIdentity"/> for this Router.</param>
        public Router(QueueIdentity routerIdentity)
        {
            // listening queue
            _identity = routerIdentity;
            // A null routerIdentity throws ArgumentNullException from RouterCore.
            _routerCore = new RouterCore(_identity);
        }

        /// <summary>
        /// Starts the router listening for new messages.
        /// </summary>
        public void Start()
        {
            OnRouterStarting();

            _listener = new QueueListener(_identity);
            _listener.AcceptFilterRequests = false;
            _listener.RouterMode = true;

            // the router uses a QueueKeepAlive to keep the partner queues end alive to reserve space for monitoring queue exceptions in potentially large banks
            _keepAlive = new QueueKeepAlive(_identity);

            // The routing table, keep-alive queues and filter requests are all set up before
            // Initialize and Listen, so clients are known before the first message is handled.
            SetupClients();

            OnRouterListening();

            _listener.Initialize(new DataMessageProcessor(ProcessDataMessage),
                new RouterControlMessageProcessor(_identity, ProcessControlMessage),
                _keepAlive);

            _listener.Listen();

            OnRouterStarted();
        }

        /// <summary>
        /// Stops the router listener.
        /// </summary>
        public void Stop()
        {
            OnRouterStopping();

            // Null-conditional calls let Stop run before Start. Dispose also calls Stop, so the
            // stopping hooks can fire more than once.
            _listener?.Shutdown();

            _keepAlive?.Stop();

            OnRouterStopped();
        }

        private void ProcessDataMessage(DataMessage dataMessage)
        {
            RouteDataMessage(dataMessage);
        }

        /// <summary>
        /// Forwards a received data message to all specified clients.
        /// </summary>
        /// <param name="dataMessage"><see cref="DataMessage"/> length to route.</param>
        /// <remarks>Filters are evaluated in <see cref="RouterClient.CheckFilter"/> and only match messages are allowed through.</remarks>
        protected virtual void RouteDataMessage(DataMessage dataMessage)
        {
            _routerCore.RouteDataMessage(dataMessage);
        }

        /// <summary>
        /// Forwards a received control message to all specified clients.
        /// </summary>
        /// <param name="controlMessage"><see cref="ControlMessage"/> length to route.</param>
        protected virtual void RouteControlMessage(ControlMessage controlMessage)
        {
            _routerCore.RouteControlMessage(controlMessage);
        }

        private void ProcessControlMessage(ControlMessage controlMessage)
        {
            // Returning true from an override skips all built-in handling, including registration
            // and filter updates.
            if (OnReceiveControlMessage(controlMessage))
                return;

            switch (controlMessage.Action)
            {
                // Update client in memory table and storage
                // Configure keepalive queues with newly updated routing table
                case ControlAction.Register:
                case ControlAction.Unregister:
                    // The change is saved first, then the whole table is rebuilt from storage. If
                    // saving fails, only a warning is logged and the rebuild still runs.
                    UpdateRegistration(controlMessage);
                    // The rebuilt RouterClient objects start without filters, so SetupClients asks
                    // every client to send its filter again.
                    SetupClients();
                    break;

                    // Update given client's filter
                case ControlAction.Filter:
                    _routerCore.UpdateFilter(controlMessage);
                    break;

                // route any other control message
                default:
                    // Every other action is broadcast to all clients in the table.
                    RouteControlMessage(controlMessage);
                    break;
            }
        }

        /// <summary>
        /// Allows derived classes to trap internally handled control messages.
        /// </summary>
        /// <param name="controlMessage">The <see cref="ControlMessage"/> that was just received.</param>
        /// <returns><c>True</c> if the control message was processed, otherwise it will be handled by the router object; otherwise, <c>false</c>.</returns>
        protected virtual bool OnReceiveControlMessage(ControlMessage controlMessage)
        {
            return false;
        }

        /// <summary>
        /// Order matters here. The table must be filled first, because keep-alives and filter
        /// requests both walk the current client list.
        /// </summary>
        private void SetupClients()
        {
            // get the latest client list from Registry
            IList<QueueIdentity> clientIdentities = GetRouterClientIdentities();

            // setup client objects into the routing table
            InitializeRoutingTable(clientIdentities);

            // setup receive queue keepalives
            SetupKeepalives();

            // request filters from each client
            _routerCore.RequestClientFilters();
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void UpdateRegistration(ControlMessage controlMessage)
        {
            // Errors are logged instead of thrown, so the caller still goes on to rebuild the
            // clients from storage.
            try
            {
                ValreNex.Messaging.Data.IClientRegistrar registrar = GetRegistrar();

                if (controlMessage.Action == ControlAction.Register)
                {
                    registrar.RegisterClient(controlMessage.Sender);
                    Logger.WriteDiagnostic(LogTarget, $"Registered client {controlMessage.Sender.Identity}.");
                }
                else
                {
                    registrar.UnregisterClient(controlMessage.Sender);
                    Logger.WriteDiagnostic(LogTarget, $"Unregistered client {controlMessage.Sender.Identity}.");
                }
            }
            catch (Exception ex)
            {
                Logger.WriteWarning(LogTarget, $"Could not update client registrations: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Covers a <see cref="Router"/>-Setup event for derived classes.
        /// </summary>
        protected virtual void OnRouterStarting()
        { }
        /// <summary>
        /// Covers a <see cref="Router"/>-Setup event for derived classes.
        /// </summary>
        protected virtual void OnRouterListening()
        { }

        /// <summary>
        /// Covers a <see cref="Router"/>-Setup event for derived classes.
        /// </summary>
        protected virtual void OnRouterStarted()
        { }

        /// <summary>
        /// Covers a <see cref="Router"/>-Setup event for derived classes.
        /// </summary>
        protected virtual void OnRouterStopping()
        { }
        /// <summary>
        /// Covers a <see cref="Router"/>-Setup event for derived classes.
        /// </summary>
        protected virtual void OnRouterStopped()
        { }

        private void InitializeRoutingTable(IEnumerable<QueueIdentity> clientIdentities)
        {
            // Select is lazy. RouterClient objects, and their queue writers, are created while
            // SetClients enumerates under its lock. A duplicate identity still creates a client
            // that is then dropped.
            IEnumerable<RouterClient> clients = clientIdentities.Select(id => new RouterClient(id));
            _routerCore.SetClients(clients);

            Logger.WriteDiagnostic(LogTarget, $"Finished setting up {_routerCore.ClientCount} clients.");
        }

        private void SetupKeepalives()
        {
            if (_keepAlive != null)
            {
                // Queues are cleared first so that clients no longer in the table stop being kept
                // alive.
                _keepAlive.ClearQueues();
                _routerCore.VisitClients(client => {
                    _keepAlive.AddQueue(client.Identity);
                    // Returning true makes VisitClients go through every client.
                    return true;
                });
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private IList<QueueIdentity> GetRouterClientIdentities()
        {
            IList<QueueIdentity> identities;
            try
            {
                ValreNex.Messaging.Data.IClientRegistrar registrar = GetRegistrar();
                identities = registrar.GetRegisteredClientIdentities();
            }
            catch (Exception ex)
            {
                Logger.WriteWarning(LogTarget, "Could not read registered clients from storage.", ex);
                // A storage failure leaves the router with no clients rather than failing Start or
                // the control message.
                identities = new List<QueueIdentity>();
            }

            Logger.WriteDiagnostic(LogTarget, $"Retrieved {identities.Count} clients.");

            return identities;
        }

        /// <summary>
        /// Returns an instance of the <see cref="ValreNex.Messaging.Data.IClientRegistrar"/> interface - to support mocking in unit tests.
        /// </summary>
        /// <returns></returns>
        protected virtual ValreNex.Messaging.Data.IClientRegistrar GetRegistrar()
        {
            // A new registrar is created on every call. Overrides can return a substitute.
            return new ValreNex.Messaging.Data.Registrar(_identity);
        }

        // Dispose(bool disposing) executes in two distinct scenarios.
        // If disposing equals true, the method has been called directly
        // or indirectly by a user's code. Managed and unmanaged resources
        // can be disposed.
        // If disposing equals false, the method has been called by the
        // runtime from inside the finalizer and you should not reference
        // other objects. Only unmanaged resources can be disposed.
        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "_listener")]
        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "_keepAlive")]
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Stop runs before the listener and keep-alive are disposed, so they are shut down
                // first.
                Stop();
                _listener?.Dispose();
                _keepAlive?.Dispose();
            }
        }

        /// <summary>
        /// This code added to correctly implement the disposable pattern.
        /// </summary>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
