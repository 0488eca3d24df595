namespace Framework.Common.ServiceModel
{
    using System;
    using System.Configuration;
    using System.Diagnostics;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;

    using Framework.Common.ServiceModel.Bindings;
    using Framework.Interfaces.Inventory;

    /// <summary>
    /// Creates a service and a supporting endpoint for a <see cref="CommunicationServiceHost"/>. 
    /// </summary>
    public class EndpointConfigurator : EndpointConfiguratorBase
    {
        #region Fields

        private readonly HostedService _hostedService;

        private IServiceBinding _serviceBinding;

        /// <summary>
        /// Authentication defaults to on. Field initializers run before the constructor body, so
        /// the first binding is built with this value.
        /// </summary>
        private bool _useAuthentication = true;

        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating whether the service endpoint requires Windows authentication.
        /// </summary>
        public bool UseAuthentication
        {
            get
            {
                return _useAuthentication;
            }

            // The binding takes the flag when it is created, so it is rebuilt to pick up the new
            // value.
            set
            {
                _useAuthentication = value;
                _serviceBinding = GetServiceBinding();
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Initializes a new instance of the <see cref="EndpointConfigurator"/> class. 
        /// </summary>
        /// <param name="hostedService">
        /// The hosted service.
        /// </param>
        /// <exception cref="ArgumentNullException">If the service is not provided.</exception>
        public EndpointConfigurator(HostedService hostedService)
        {
            if (hostedService == null)
            {
                throw new ArgumentNullException("hostedService");
            }

            _hostedService = hostedService;
            // Enum.Parse throws for a null or unrecognised binding name, so a bad
            // HostedService.Binding fails here at construction.
            _serviceBinding = GetServiceBinding();
        }

        /// <summary>
        /// Gets the address for the hosted service.
        /// </summary>
        /// <returns>
        /// The service address.
        /// </returns>
        public override string GetAddress()
        {
            var uriAssistant = new UriAssistant(_hostedService);
            return uriAssistant.Uri.ToString();
        }

        /// <summary>
        /// Gets the binding <see cref="System.ServiceModel.Channels.Binding"/> corresponding to the hosted service.
        /// </summary>
        /// <returns>
        /// The <see cref="System.ServiceModel.Channels.Binding"/>.
        /// </returns>
        public override Binding GetBinding()
        {
            return _serviceBinding.GetBinding();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Creates the service host used by the service host to create a service.
        /// </summary>
        /// <param name="serviceHost">
        /// The service host to add service behaviors to.
        /// </param>
        /// <exception cref="ArgumentNullException">If the service host is not provided.</exception>
        protected override void AddServiceBehaviors(ServiceHost serviceHost)
        {
            if (serviceHost == null)
            {
                throw new ArgumentNullException("serviceHost");
            }

            // This relies on WCF having put a ServiceBehaviorAttribute into the host description.
            // The cast and indexer assume it is present.
            var behavior = (ServiceBehaviorAttribute)serviceHost.Description.Behaviors[typeof(ServiceBehaviorAttribute)];
            // Removes the cap on the number of objects serialized in one message.
            behavior.MaxItemsInObjectGraph = int.MaxValue;

            // Limiting instances to int.MaxValue leaves MaxConcurrentCalls as the effective limit
            // on concurrent work.
            var throttlingBehavior = new ServiceThrottlingBehavior
            {
                MaxConcurrentCalls = 32, // DefaultMaxConcurrentCalls = 16
                MaxConcurrentInstances = int.MaxValue // DefaultMaxConcurrentInstances = 26
            };

            serviceHost.Description.Behaviors.Add(throttlingBehavior);

            AddSecurityAuditBehavior(serviceHost);
        }

        private void AddSecurityAuditBehavior(ServiceHost serviceHost)
        {
            // Auditing is opt-in through the AuditAuthentication app setting.
            if (!EnableSecurityAuditing)
            {
                return;
            }

            Trace.WriteLine($"Adding security audit behavior for {_hostedService.EndpointName}");

            var serviceSecurityAuditBehavior = new ServiceSecurityAuditBehavior
            {
                AuditLogLocation = AuditLogLocation.Application,
                MessageAuthenticationAuditLevel = AuditLevel.None,
                ServiceAuthorizationAuditLevel = AuditLevel.SuccessOrFailure
            };

            // An existing audit behavior, e.g. one from configuration, is removed first so this
            // one replaces it rather than duplicating the type.
            serviceHost.Description.Behaviors.Remove<ServiceSecurityAuditBehavior>();
            serviceHost.Description.Behaviors.Add(serviceSecurityAuditBehavior);
        }

        /// <summary>
        /// Creates the service endpoint for the service host.
        /// </summary>
        /// <param name="serviceEndpoint">
        /// The serviceEndpoint to add new behaviors to.
        /// </param>
        /// <exception cref="ArgumentNullException">If the service endpoint is not provided.</exception>
        protected override void AddServiceEndpointBehaviors(ServiceEndpoint serviceEndpoint)
        {
            if (serviceEndpoint == null)
            {
                throw new ArgumentNullException("serviceEndpoint");
            }

            // Use the providing service binding to apply behaviours to the service endpoint.
            _serviceBinding.AddBehaviors(serviceEndpoint);
        }

        private static bool EnableSecurityAuditing
        {
            get
            {
                bool enableSecurityAuditing;
                // A missing or unparsable value gives false. Only a value that bool.TryParse reads
                // as true enables auditing.
                enableSecurityAuditing = (bool.TryParse(ConfigurationManager.AppSettings["AuditAuthentication"], out enableSecurityAuditing) && enableSecurityAuditing);

                return enableSecurityAuditing;
            }
        }

        private IServiceBinding GetServiceBinding()
        {
            // Enum.Parse is case-sensitive. A name that parses but is not listed below, such as
            // None, reaches the throw.
            var bindingType = (BindingType)Enum.Parse(typeof(BindingType), _hostedService.Binding);

            switch (bindingType)
            {
                case BindingType.BasicHttpBinding:
                    return new BasicHttpServiceBinding(UseAuthentication);
                case BindingType.NetNamedPipeBinding:
                    return new NetNamedPipeServiceBinding(UseAuthentication);
                case BindingType.WebHttpBinding:
                    return new WebHttpServiceBinding(UseAuthentication);
            }

            throw new InvalidOperationException($"Unknown or invalid binding type: {_hostedService.Binding}");
        }
        #endregion
    }
}
