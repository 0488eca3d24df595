namespace Framework.Common.ServiceModel
{
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;

    /// <summary>
    /// Creates a service and a supporting endpoint for a <see cref="CommunicationServiceHost"/>. 
    /// </summary>
    public abstract class EndpointConfiguratorBase
    {
        #region Methods

        /// <summary>
        /// Gets the address for the hosted service.
        /// </summary>
        /// <returns>
        /// The address to use for the hosted service.
        /// </returns>
        public abstract string GetAddress();

        /// <summary>
        /// Gets the binding <see cref="Binding"/> corresponding to the hosted service.
        /// </summary>
        /// <returns>
        /// The <see cref="Binding"/>
        /// </returns>
        public abstract Binding GetBinding();

        /// <summary>
        /// Adds the service behaviors for a service to the service host.
        /// </summary>
        /// <param name="serviceHost">
        /// The service host to add service behaviors to.
        /// </param>
        protected abstract void AddServiceBehaviors(ServiceHost serviceHost);

        /// <summary>
        /// Adds service endpoint behaviours to the service endpoint.
        /// </summary>
        /// <param name="serviceEndpoint">
        /// The service endpoint to target for new behaviour.
        /// </param>
        protected abstract void AddServiceEndpointBehaviors(ServiceEndpoint serviceEndpoint);

        /// <summary>
        /// Gets the endpoint address.
        /// </summary>
        /// <returns>The endpoint address.</returns>
        public EndpointAddress GetEndpointAddress()
        {
            // GetAddress must return an absolute URI string; EndpointAddress rejects null or
            // malformed addresses.
            return new EndpointAddress(GetAddress());
        }

        /// <summary>
        /// Creates a service host and an endpoint for the service contract type specified.
        /// </summary>
        /// <param name="serviceHost">
        /// The service host to add service behaviors to.
        /// The specified service host cannot be <b>null</b>.
        /// </param>
        /// <param name="serviceContractType">
        /// The referenced service.
        /// </param>
        /// <exception cref="ArgumentNullException">If any of the arguments are null.</exception>
        public void AddEndpoint(ServiceHost serviceHost, Type serviceContractType)
        {
            // Checked before anything is added, so a null host leaves no partial configuration
            // behind.
            if (serviceHost == null)
            {
                throw new ArgumentNullException("serviceHost");
            }

            // Service behaviors go on the host before the endpoint exists; endpoint behaviors can
            // only be added once AddServiceEndpoint has returned the endpoint.
            AddServiceBehaviors(serviceHost);

            // GetBinding and GetAddress are called afresh for each endpoint; the binding passed
            // here is the one whose Namespace is changed next.
            var serviceEndpoint = serviceHost.AddServiceEndpoint(serviceContractType, GetBinding(), GetAddress());

            // Runs before the endpoint behaviors so they see the binding with its final namespace.
            SetServiceEndpointNamespace(serviceEndpoint, serviceContractType);

            AddServiceEndpointBehaviors(serviceEndpoint);
        }

        private static void SetServiceEndpointNamespace(ServiceEndpoint serviceEndpoint, Type serviceContractType)
        {
            if (serviceEndpoint == null)
            {
                return;
            }

            var operationContractNamespace = GetServiceContractNameSpace(serviceContractType);
            // A null or empty contract namespace leaves the binding's own namespace unchanged.
            if (!string.IsNullOrEmpty(operationContractNamespace))
            {
                serviceEndpoint.Binding.Namespace = operationContractNamespace;
            }
        }

        /// <summary>
        /// Returns an empty string when the type is null or carries no ServiceContractAttribute.
        /// </summary>
        private static string GetServiceContractNameSpace(Type serviceContractType)
        {
            var operationContractNamespace = string.Empty;

            if (serviceContractType != null)
            {
                var attributes = serviceContractType.GetCustomAttributes(typeof(ServiceContractAttribute), true);

                // Only the first attribute returned is read.
                if (attributes.GetLength(0) > 0 && attributes[0] is ServiceContractAttribute)
                {
                    operationContractNamespace = ((ServiceContractAttribute)attributes[0]).Namespace;
                }
            }

            return operationContractNamespace;
        }
        #endregion
    }
}
