/*
 * Wraps a WCF ServiceHost for one HostedService. The constructor resolves a logger, then
 * ConfigureServiceHost finds the contract and implementation types, builds the host from either an
 * instance or a type, adds the main endpoint and an optional metadata endpoint, and sets the
 * exception-detail debug behavior from app settings. The host's Faulted, Closed and Opened events
 * all feed the base class StateChanged event. Start and Stop act only when the current state calls
 * for it and throw once disposed; Dispose closes the host unless it is faulted.
 */
namespace Framework.Common.ServiceModel
{
    using System;
    using System.Configuration;
    using System.ServiceModel;
    using System.ServiceModel.Description;

    using Framework.Common.Factory;
    using Framework.Interfaces.Diagnostic;
    using Framework.Interfaces.Inventory;

    /// <summary>
    /// Hosts a WCF service.
    /// </summary>
    public class CommunicationServiceHost : CommunicationServiceHostBase
    {
        #region Fields

        /// <summary>
        /// The WCF service host.
        /// </summary>
        private ServiceHost _wcfServiceHost;

        /// <summary>
        /// Set once in the constructor and read by type discovery, endpoint building and log
        /// messages.
        /// </summary>
        private readonly HostedService _hostedService;

        /// <summary>
        /// Set by Dispose; Start and Stop check it before touching the host.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Wraps the resolved ILogger with the "Initialization" category and LOG_LOCATION, and is
        /// used for every message, including those written by Start and Stop.
        /// </summary>
        private readonly LogLocation _logger;

        private const string LOG_LOCATION = "CommunicationsServiceHost";

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the  <see cref="CommunicationServiceHost"/> class.
        /// </summary>
        /// <param name="service">
        /// The service description.
        /// </param>
        public CommunicationServiceHost(HostedService service) : this(service, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the  <see cref="CommunicationServiceHost"/> class.
        /// </summary>
        /// <param name="service">
        /// The service description.
        /// </param>
        /// <param name="serviceInstance">The instance of the service to host.</param>
        /// <exception cref="ArgumentNullException">If the service is null.</exception>
        /// <exception cref="InvalidOperationException">When the service type cannot be determined.</exception>
        /// <exception cref="ResolutionFailedException">If a concrete type cannot be resolved when the service contract assembly qualified name is an interface type.</exception>
        public CommunicationServiceHost(HostedService service, object serviceInstance)
        {
            // Checked first because ConfigureServiceHost and its helpers dereference
            // _hostedService without further checks.
            if (service == null)
            {
                throw new ArgumentNullException("service");
            }

            _hostedService = service;

            // The logger must exist before ConfigureServiceHost, since DiscoverServiceTypes and
            // AddExceptionDetailBehavior log through it.
            var logger = ObjectFactory.Resolve<ILogger>();
            _logger = new LogLocation(logger, new[] { "Initialization" }) { Location = LOG_LOCATION };

            ConfigureServiceHost(serviceInstance);
        }

        private void ConfigureServiceHost(object serviceInstance)
        {
            Type serviceContractType;
            Type serviceClassType;

            // Order matters: the types are needed to create the host, and the host must exist
            // before endpoints and behaviors are added to its Description.
            DiscoverServiceTypes(serviceInstance, out serviceContractType, out serviceClassType);
            CreateServiceHost(serviceInstance, serviceClassType);

            AddServiceEndpoints(serviceContractType);
            AddExceptionDetailBehavior();
        }

        private void AddExceptionDetailBehavior()
        {
            // A missing key is logged and gives false; a value bool.TryParse rejects also gives
            // false, so "True" enables details while "yes" does not.
            string configKeyValue = ConfigurationManager.AppSettings["IncludeExceptionDetailInFaults"];

            bool includeDetailsInFaults = false;

            if (configKeyValue == null)
            {
                _logger.LogInformation(null, "IncludeExceptionDetailInFaults key not found in application configuration file.");
            }
            else if (!bool.TryParse(configKeyValue, out includeDetailsInFaults))
            {
                includeDetailsInFaults = false;
            }

            SetServiceDebugBehaviour(includeDetailsInFaults);
        }

        private void SetServiceDebugBehaviour(bool includeDetailsInFaults)
        {
            // An existing ServiceDebugBehavior is updated in place, because the description's
            // behavior collection is keyed by type and rejects a second instance of the same type.
            var debugBehavior = _wcfServiceHost.Description.Behaviors.Find<ServiceDebugBehavior>();
            if (debugBehavior == null)
            {
                _wcfServiceHost.Description.Behaviors.Add(
                    new ServiceDebugBehavior
                    {
                        IncludeExceptionDetailInFaults = includeDetailsInFaults
                    });
            }
            else
            {
                debugBehavior.IncludeExceptionDetailInFaults = includeDetailsInFaults;
            }
        }

        private void AddServiceEndpoints(Type serviceContractType)
        {
            // The configurator picks the binding from _hostedService.Binding and adds service
            // behaviors before the endpoint; ServiceAddress comes from the same hosted service.
            var endpointConfigurator = new EndpointConfigurator(_hostedService);
            endpointConfigurator.AddEndpoint(_wcfServiceHost, serviceContractType);
            ServiceAddress = endpointConfigurator.GetAddress();

            // When metadata exchange is disabled, MetadataAddress is never assigned and stays
            // null.
            if (_hostedService.IsMetadataExchangeEnabled)
            {
                var mexEndpointConfigurator = new MexEndpointConfigurator(_hostedService);
                mexEndpointConfigurator.AddEndpoint(_wcfServiceHost, typeof(IMetadataExchange));
                MetadataAddress = mexEndpointConfigurator.GetAddress();
            }
        }

        private void CreateServiceHost(object serviceInstance, Type serviceClassType)
        {
            // With an instance supplied, serviceClassType is null, so the instance must be checked
            // first; WCF requires a service hosted from an instance to use single instance context
            // mode.
            _wcfServiceHost = serviceInstance != null ? new ServiceHost(serviceInstance) : new ServiceHost(serviceClassType);

            // All three events share the base handler, which raises StateChanged; subscribers read
            // CommunicationState to learn which state was reached.
            _wcfServiceHost.Faulted += OnWcfServiceHostStateChanged;
            _wcfServiceHost.Closed += OnWcfServiceHostStateChanged;
            _wcfServiceHost.Opened += OnWcfServiceHostStateChanged;
        }

        private void DiscoverServiceTypes(object serviceInstance, out Type serviceContractType, out Type serviceClassType)
        {
            serviceClassType = null;
            // Type.GetType returns null for a name it cannot load, which is turned into an
            // InvalidOperationException naming the configured value.
            serviceContractType = Type.GetType(_hostedService.ServiceContractAssemblyQualifiedName);

            if (serviceContractType == null)
            {
                throw new InvalidOperationException(String.Format(ServiceModelResources.Communication_InvalidAssemblyQualifiedName_1, _hostedService.ServiceContractAssemblyQualifiedName));
            }

            // With an instance, serviceClassType stays null and only the contract type is used,
            // for the endpoint.
            if (serviceInstance != null)
            {
                _logger.LogDebug(null, ServiceModelResources.Communication_ConfigurationServiceInstance_1, _hostedService.Uri);
            }
            else
            {
                // An interface contract needs its implementing type from ObjectFactory; a concrete
                // class serves as both contract and implementation.
                if (serviceContractType.IsInterface)
                {
                    _logger.LogDebug(null, ServiceModelResources.Communication_ConfigurationServiceInterface_1, _hostedService.Uri);
                    serviceClassType = ObjectFactory.GetResolvedType(serviceContractType);

                    if (serviceClassType == null)
                    {
                        ThrowInvalidServiceConfigurationException(serviceContractType);
                    }
                }
                else
                {
                    _logger.LogDebug(null, ServiceModelResources.Communication_ConfigurationServiceClass_1, _hostedService.Uri);
                    serviceClassType = serviceContractType;
                }
            }
        }

        /// <summary>
        /// Logs before throwing, so the failure is recorded even if a caller swallows the
        /// exception.
        /// </summary>
        private void ThrowInvalidServiceConfigurationException(Type serviceContractType)
        {
            _logger.LogError(null, ServiceModelResources.Communication_ContractCannotBeResolved_1, serviceContractType.FullName);
            throw new ResolutionFailedException(serviceContractType, string.Format(ServiceModelResources.Communication_ContractCannotBeResolved_1, serviceContractType.FullName), null);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the underlying state of the communication-oriented object.
        /// </summary>
        public override CommunicationState CommunicationState
        {
            get
            {
                // Reports Faulted when no host exists, as after Dispose nulls it;
                // ExtensionMethods.Status maps that to ServiceStatus.Error.
                return _wcfServiceHost != null ? _wcfServiceHost.State : CommunicationState.Faulted;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Starts the service.
        /// </summary>
        public override void Start()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }

            // Start is a no-op when already opened. Only InvalidOperationException from Open is
            // logged and swallowed, so callers learn of that failure through CommunicationState;
            // other exceptions propagate.
            if (_wcfServiceHost.State != CommunicationState.Opened)
            {
                try
                {
                    _wcfServiceHost.Open();

                    _logger.LogDebug(null, ServiceModelResources.Communication_StartingService_0);
                }
                catch (InvalidOperationException ex)
                {
                    _logger.LogError(null, ServiceModelResources.Communication_OpeningChannelError_2, _hostedService.Uri, ex.Message);
                }
            }
        }

        /// <summary>
        /// Stops the service.
        /// </summary>
        public override void Stop()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }

            // Any state other than Opened does nothing; a closed ServiceHost cannot be opened
            // again, so Start after Stop will not reopen it.
            if (_wcfServiceHost.State == CommunicationState.Opened)
            {
                _wcfServiceHost.Close();

                _logger.LogDebug(null, ServiceModelResources.Communication_StoppingService_0);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Disposes the service host and all resources it's using.
        /// </summary>
        /// <param name="disposing">
        /// <c>True</c> if service host is being disposed; <c>False</c> if service host is being finalized.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // A faulted host is skipped, since Close on a faulted communication object throws;
                // the object is still marked disposed below.
                if (disposing && _wcfServiceHost != null && _wcfServiceHost.State != CommunicationState.Faulted)
                {
                    // Release other managed objects.
                    _wcfServiceHost.Close();
                    ((IDisposable)_wcfServiceHost).Dispose();
                    // Nulling the host makes CommunicationState report Faulted from here on.
                    _wcfServiceHost = null;
                }

                _disposed = true;
            }
        }
        #endregion
    }
}
