using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace ValreNex.Messaging
{
    /// <summary>
    /// Handles forwarding data and control messages between a group of <see cref="RouterClient"/> objects.
    /// </summary>
    public class RouterCore
    {
        private readonly QueueIdentity _identity;

        private string LogTarget => GetType().Name;

        /// <summary>
        /// Gets the identity of the router for which this object is routing messages.
        /// </summary>
        /// <value>Router identity.</value>
        public QueueIdentity Identity
        {
            // Returns a new instance on every call rather than the stored field.
            get { return new QueueIdentity(_identity); }
        }

        /// <summary>
        /// Guards both collections together. The list keeps visit order and the map serves lookups
        /// by identity.
        /// </summary>
        readonly object _syncObject = new object();

        readonly Dictionary<QueueIdentity, RouterClient> _identityClientMap = new Dictionary<QueueIdentity, RouterClient>();
        readonly List<RouterClient> _clients = new List<RouterClient>();

        /// <summary>
        /// Create new instance of <see cref="RouterCore"/> for the specified <see cref="QueueIdentity"/>.
        /// </summary>
        /// <param name="routerIdentity">The identity of the router with which to associate this object.</param>
        public RouterCore(QueueIdentity routerIdentity)
        {
            if (routerIdentity == null)
                throw new ArgumentNullException(nameof(routerIdentity));

            _identity = routerIdentity;
        }

        /// <summary>
        /// The number of clients connected to the router.
        /// </summary>
        /// <value>The count of clients connected to the router.</value>
        public int ClientCount => _clients.Count;

        /// <summary>
        /// Sets the client list to the specified <paramref name="clients"/>.
        /// </summary>
        /// <param name="clients">List of <see cref="QueueIdentity"/> objects to set as the new client list.</param>
        public void SetClients(IEnumerable<RouterClient> clients)
        {
            if (clients == null)
                throw new ArgumentNullException(nameof(clients));

            lock (_syncObject)
            {
                // The whole table is replaced. With duplicate identities the first one wins, and
                // the lazy sequence is enumerated while the lock is held.
                _identityClientMap.Clear();
                _clients.Clear();
                foreach (RouterClient client in clients)
                {
                    if (_identityClientMap.ContainsKey(client.Identity))
                    {
                        Logger.WriteWarning(LogTarget, $"Duplicate router client detected ({client.Identity}). Only one was added.");
                        continue;
                    }
                    _clients.Add(client);
                    _identityClientMap.Add(client.Identity, client);
                    Logger.WriteDiagnostic(LogTarget, client.ToString());
                }
            }
        }

        /// <summary>
        /// Requests filter data from each client.
        /// </summary>
        public void RequestClientFilters()
        {
            // The router is both sender and initial recipient. Recipient is overwritten for each
            // client during routing.
            ControlMessage request = new ControlMessage(_identity, _identity, ControlAction.Filter);
            RouteControlMessage(request);
        }

        /// <summary>
        /// Forwards a received control message to all specified clients.
        /// </summary>
        /// <param name="controlMessage"><see cref="ControlMessage"/> length to route.</param>
        public void RouteControlMessage(ControlMessage controlMessage)
        {
            if (controlMessage == null)
                throw new ArgumentNullException(nameof(controlMessage));

            MessageHelper.QueueDebug("+");
            VisitClients(client =>
            {
                try
                {
                    // One message object is reused and changed for each client. After the call,
                    // Recipient holds the last client reached.
                    controlMessage.Recipient = client.Identity;
                    client.ControlQueue.SendMessage(controlMessage);
                }
                catch (MessageWriteException ex)
                {
                    // An unavailable queue only skips that client, and the broadcast continues.
                    if (ex.QueueNotAvailable)
                    {
                        Logger.WriteDiagnostic(LogTarget, $"Could not send control message '{controlMessage.Action}' to client {client.Identity} because queue is not available.", ex);
                        return true;
                    }
                    if (ex.InsufficientResources)
                    {
                        Logger.WriteWarning(LogTarget, $"Could not send control message '{controlMessage.Action}' due to insufficient message queue resources.", ex);
                        // Insufficient resources stops the broadcast, so later clients are not
                        // sent this message.
                        return false;
                    }
                    // Any other write failure leaves VisitClients. The lock statement releases the
                    // lock as the exception passes.
                    throw;
                }
                return true;
            });
        }

        /// <summary>
        /// Forwards a received data message to all specified clients.
        /// </summary>
        /// <param name="dataMessage"><see cref="DataMessage"/> length to route.</param>
        /// <remarks>Filters are evaluated in <see cref="RouterClient.CheckFilter"/> and only match messages are allowed through.</remarks>
        public void RouteDataMessage(DataMessage dataMessage)
        {
            if (dataMessage == null)
                throw new ArgumentNullException(nameof(dataMessage));

            VisitClients(client =>
            {
                try
                {
                    if (client.CheckFilter(dataMessage))
                        client.DataQueue.SendMessage(dataMessage);
                }
                catch (MessageWriteException ex)
                {
                    // An unavailable client queue is skipped. Insufficient resources is logged and
                    // rethrown like any other failure, so the remaining clients are not reached.
                    if (ex.QueueNotAvailable)
                        return true;
                    if (ex.InsufficientResources)
                        Logger.WriteWarning(LogTarget, "Could not forward data message due to insufficient message queue resources.", ex);
                    throw;
                }
                return true;
            });
        }

        /// <summary>
        /// Provides each <see cref="RouterClient"/> to to the specified callback delegate for processing.
        /// </summary>
        /// <param name="callback">Callback delegate method to provide a <see cref="RouterClient"/> to for processing. If <c>false</c> is returned by the delegate, the enumeration is halted.</param>
        public void VisitClients(Func<RouterClient, bool> callback)
        {
            if (callback == null)
                throw new ArgumentNullException(nameof(callback));

            // Callbacks run while the lock is held. A callback that changes the table on the same
            // thread alters _clients during the foreach, which throws.
            lock (_syncObject)
            {
                foreach (RouterClient client in _clients)
                {
                    if (callback(client) == false)
                        return;
                }
            }
        }

        /// <summary>
        /// Update the filter on the client's end from a new client filter control message.
        /// </summary>
        /// <param name="controlMessage">The <see cref="ControlMessage"/> filter message to parse.</param>
        [SuppressMessage("Microsoft.Design", "CA1011:ConsiderPassingBaseTypesAsParameters")]
        public void UpdateFilter(ControlMessage controlMessage)
        {
            if (controlMessage == null)
                throw new ArgumentNullException(nameof(controlMessage));

            lock (_syncObject)
            {
                // Clients are looked up by the message sender. A sender that is not in the table
                // changes nothing.
                if (_identityClientMap.TryGetValue(controlMessage.Sender, out RouterClient client))
                {
                    // A payload that is not a filter still sets Filter to null, so that client
                    // then matches every data message.
                    client.Filter = controlMessage.Payload as IDataMessageFilter;
                    if (client.Filter == null)
                    {
                        Logger.WriteError(LogTarget, "Received filter control message with Payload that was not a filter.");
                        return;
                    }
                    Logger.WriteDiagnostic(LogTarget, $"Updated filter for client {client.Identity.Identity}.");
                }
                else
                {
                    Logger.WriteWarning(LogTarget, $"Received filter control message from a client that is not in our Routing Table.");
                }
            }
        }
    }
}
