using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using ValreNex.Messaging.Data;

namespace ValreNex.Messaging.Data
{
    /// <summary>
    /// Registration data store manager that stores router client queue registrations in the system configuration file.
    /// </summary>
    public class Registrar : IClientRegistrar
    {
        /// <summary>
        /// Every router writes to this one section. The key from KEY_FORMAT keeps each router's
        /// client list separate, so identity "Alpha" is stored under "Router:Alpha".
        /// </summary>
        private const string CONFIGURATION_SECTION = "Router Registry";
        private const string KEY_FORMAT = "Router:{0}";
        
        /// <summary>
        /// Gets the identity of the router queue to which clients register.
        /// </summary>
        /// <value>The router <see cref="QueueIdentity"/>.</value>
        public QueueIdentity RouterIdentity { get; }

        /// <summary>
        /// Creates a new <see cref="Registrar"/>.
        /// </summary>
        /// <param name="router">The router queue to which clients register.</param>
        public Registrar(QueueIdentity router)
        {
            if (router == null)
                throw new ArgumentNullException(nameof(router));

            RouterIdentity = router;
        }

        /// <summary>
        /// Registers a new <see cref="QueueIdentity"/> client with the configured router queue.
        /// </summary>
        /// <param name="client">The client identity to register.</param>
        public void RegisterClient(QueueIdentity client)
        {
            if (client == null)
                throw new ArgumentNullException(nameof(client));

            try
            {
                // The list is read from storage, changed, and saved back as a whole under this
                // router's key.
                IList<QueueIdentity> existingClients = GetRegisteredClientIdentities();
                // Registering a client that is already listed returns without writing, so repeated
                // Register messages do not trigger a save.
                if (existingClients.Contains(client))
                    return;
                existingClients.Add(client);
                Configurator.SaveObject(CONFIGURATION_SECTION, RouterKey, existingClients);
            }
            catch (Exception ex)
            {
                // Failures from the read and from the save are both rethrown here. Only the
                // message text is carried into the new exception.
                throw new MessagingInitializationException($"Problem during registration: {ex.Message}");
            }
        }

        /// <summary>
        /// Unregisters an existing <see cref="QueueIdentity"/> client from the configured router queue.
        /// </summary>
        /// <param name="client">The client identity to unregister.</param>
        public void UnregisterClient(QueueIdentity client)
        {
            if (client == null)
                throw new ArgumentNullException(nameof(client));

            try
            {
                IList<QueueIdentity> existingClients = GetRegisteredClientIdentities();
                // Storage is written only when something was actually removed. Unregistering an
                // unknown client does nothing.
                if (existingClients.Remove(client))
                    Configurator.SaveObject(CONFIGURATION_SECTION, RouterKey, existingClients);
            }
            catch (Exception ex)
            {
                throw new MessagingInitializationException($"Problem while removing registration: {ex.Message}");
            }
        }

        private string RouterKey
        {
            // Built on each access from the current RouterIdentity, so reads and saves always use
            // the same key.
            get { return string.Format(KEY_FORMAT, RouterIdentity.Identity); }
        }

        /// <summary>
        /// Gets currently registered client queue identities.
        /// </summary>
        /// <returns>List of registered clients.</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public IList<QueueIdentity> GetRegisteredClientIdentities()
        {
            try
            {
                // A missing key is not an error. It falls through to a new empty list, so callers
                // always get a list back and never null from this path.
                if (Configurator.TryReadObject<IList<QueueIdentity>>(CONFIGURATION_SECTION, RouterKey, out IList<QueueIdentity> existingClients))
                    return existingClients;
            }
            catch (Exception ex)
            {
                throw new MessagingInitializationException($"Problem reading registered clients: {ex.Message}");
            }

            return new List<QueueIdentity>();
        }
    }
}
