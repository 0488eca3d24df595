using System.Collections.Generic;

namespace ValreNex.Messaging.Data
{
    /// <summary>
    /// Interface that defines the methods that an <see cref="ControlMessage" /> processor
    /// needs in order to write client registration information to a persistence store.
    /// </summary>
    public interface IClientRegistrar
    {
        /// <summary>
        /// Gets the identity of the router that's keeping track of these registrations.
        /// </summary>
        QueueIdentity RouterIdentity { get; }

        /// <summary>
        /// Gets the list of clients that have registered against this router and will
        /// be receiving copies of all of its data messages.
        /// </summary>
        IList<QueueIdentity> GetRegisteredClientIdentities();

        /// <summary>
        /// Adds a client connection to the underlying store.
        /// </summary>
        /// <param name="client">The <see cref="QueueIdentity" /> of the client to register.</param>
        void RegisterClient(QueueIdentity client);

        /// <summary>
        /// Removes the connection entry for the targeted client identity.
        /// </summary>
        /// <param name="client">The <see cref="QueueIdentity" /> of the client to remove.</param>
        void UnregisterClient(QueueIdentity client);
    }
}
