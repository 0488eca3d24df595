using System;
using System.Diagnostics.CodeAnalysis;

namespace ValreNex.Messaging
{
    /// <summary>
    /// Defines a router client object.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1711:IdentifiersShouldNotHaveIncorrectSuffix")]
    public class RouterClient
    {
        /// <summary>
        /// Gets the identity of the client.
        /// </summary>
        /// <value>The client's <see cref="QueueIdentity"/>.</value>
        public QueueIdentity Identity { get; }

        /// <summary>
        /// Gets the client's data <see cref="IMessageWriter"/> queue.
        /// </summary>
        public IMessageWriter DataQueue { get; protected set; }

        /// <summary>
        /// Gets the client's control <see cref="IMessageWriter"/> queue.
        /// </summary>
        public IMessageWriter ControlQueue { get; protected set; }

        /// <summary>
        /// Gets or sets the client's <see cref="IDataMessageFilter"/>.
        /// </summary>
        /// <value>The <see cref="IDataMessageFilter"/> associated with this client.</value>
        public IDataMessageFilter Filter { get; set; }

        /// <summary>
        /// Creates a new client instance for the specified identity.
        /// </summary>
        /// <param name="client">The client identity</param>
        public RouterClient(QueueIdentity client)
            : this(client, null)
        {
        }

        /// <summary>
        /// Creates a new client instance for the specified identity and filter.
        /// </summary>
        /// <param name="client">The client identity.</param>
        /// <param name="filter">The client's initial <see cref="IDataMessageFilter"/>.</param>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public RouterClient(QueueIdentity client, IDataMessageFilter filter)
        {
            if (client == null)
                throw new ArgumentNullException(nameof(client));

            Identity = client;
            Filter = filter;

            // This virtual call runs before any derived constructor body, so an override cannot
            // rely on fields set there. Identity and Filter are already set.
            ConfigureMessageWriters();
        }

        /// <summary>
        /// Creates write queues for this client.
        /// </summary>
        protected virtual void ConfigureMessageWriters()
        {
            // One writer per queue type, both built from the client's identity.
            DataQueue = new QueueWriter(Identity.GetPath(QueueType.Data));
            ControlQueue = new QueueWriter(Identity.GetPath(QueueType.Control));
        }

        /// <summary>
        /// Determines if the the specified <paramref name="message"/> matches this client's filter. If no <see cref="Filter"/> is defined, a value of <c>true</c> is always returned.
        /// </summary>
        /// <param name="message">The <see cref="DataMessage"/> to test against the client's <see cref="Filter"/>.</param>
        /// <returns><c>True</c> if the specified <paramref name="message"/> matches this client's filter; <c>false</c> otherwise.</returns>
        public bool CheckFilter(DataMessage message)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));

            bool matches = true;

            // The same message object passes through every client, so the flag is reset on each
            // call. It reflects only the client checked most recently.
            message.Filtered = false;
            if (Filter != null)
            {
                matches = Filter.Match(message);
                // RouteDataMessage sends right after this check, so the message sent to a client
                // carries that client's Filtered value.
                message.Filtered = true;
            }

            return matches;
        }

        /// <summary>
        /// Returns the hash code of the client's identity.
        /// </summary>
        /// <returns>Hash code of the router client's identity.</returns>
        public override int GetHashCode()
        {
            // The hash follows Identity, so clients with equal identities hash alike.
            return Identity.GetHashCode();
        }

        /// <summary>
        /// Gets a string representation of the router client.
        /// </summary>
        /// <returns>String that represents the router client.</returns>
        public override string ToString()
        {
            return $"RouterClient: {Identity.Identity}";
        }
    }
}
