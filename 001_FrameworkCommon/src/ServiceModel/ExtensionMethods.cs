namespace Framework.Common.ServiceModel
{
    using System;
    using System.Globalization;
    using System.ServiceModel;

    using Framework.Interfaces.ServiceModel;

    using HostedService = Framework.Interfaces.Inventory.HostedService;

    /// <summary>
    /// Defines extension methods defined for various framework types.
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>
        /// Determines whether the specified service is a host health service.
        /// </summary>
        /// <param name="service">The service.</param>
        /// <returns>
        ///   <c>true</c> if the specified service is a host health service; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsHostHealthService(this HostedService service)
        {
            if (service == null)
            {
                throw new ArgumentNullException(nameof(service));
            }

            // Matched by name, so a hosted service record that stores only a contract name string
            // can still be recognised without loading its type.
            return DoesServiceContractNameMatch(service.ServiceContractAssemblyQualifiedName, typeof(IHostHealthService));
        }

        /// <summary>
        /// Gets the service status based on service host state.
        /// </summary>
        /// <param name="communicationServiceHost">The service.</param>
        /// <returns>The service status.</returns>
        public static ServiceStatus Status(this CommunicationServiceHostBase communicationServiceHost)
        {
            if (communicationServiceHost == null)
            {
                throw new ArgumentNullException(nameof(communicationServiceHost));
            }

            ServiceStatus serviceStatus;
            // Faulted gives Error, Closing and Closed give Unavailable, Created and Opening give
            // Starting, and Opened gives Running.
            switch (communicationServiceHost.CommunicationState)
            {
                case CommunicationState.Faulted:
                    serviceStatus = ServiceStatus.Error;
                    break;

                case CommunicationState.Closing:
                case CommunicationState.Closed:
                    serviceStatus = ServiceStatus.Unavailable;
                    break;

                case CommunicationState.Created:
                case CommunicationState.Opening:
                    serviceStatus = ServiceStatus.Starting;
                    break;

                case CommunicationState.Opened:
                    serviceStatus = ServiceStatus.Running;
                    break;

                default:
                    // Any state not listed above is reported as Unknown.
                    serviceStatus = ServiceStatus.Unknown;
                    break;
            }

            return serviceStatus;
        }

        /// <summary>
        /// Defines a match between the service contract assembly qualified name and the service contract type.
        /// </summary>
        /// <param name="requiredServiceContractAqn">The required service contract AQN.</param>
        /// <param name="providedServiceContractType">The supplied service contract type.</param>
        /// <returns>True if there is a match.</returns>
        private static bool DoesServiceContractNameMatch(string requiredServiceContractAqn, Type providedServiceContractType)
        {
            // A service with no recorded contract name never counts as a match.
            if (string.IsNullOrEmpty(requiredServiceContractAqn))
            {
                return false;
            }

            var providedServiceContractAqn = providedServiceContractType.AssemblyQualifiedName;
            if (string.IsNullOrEmpty(providedServiceContractAqn))
            {
                return false;
            }

            // Partial match, because we will not match version, culture or public key token.
            if (providedServiceContractAqn.StartsWith(requiredServiceContractAqn, false, CultureInfo.InvariantCulture))
            {
                // Case-sensitive prefix test: a required name without the version, culture and key
                // parts still matches the full name that carries them, and any leading part of the
                // full name counts as a match.
                return true;
            }

            return false;
        }
    }
}
