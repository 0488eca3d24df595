namespace Framework.Common.ServiceModel
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Net;
    using System.ServiceModel;
    using System.ServiceModel.Description;

    using Framework.Common.Factory;
    using Framework.Interfaces.Diagnostic;
    using Framework.Interfaces.Inventory;

    /// <summary>
    /// This class encapsulates a client communication endpoint.
    /// </summary>
    /// <typeparam name="T">The contract of the service <see cref="Type" />.</typeparam>
    public class CommunicationClient<T> : IDisposable
    {
        #region Fields

        private ChannelFactory<T> _channelFactory;

        private bool _disposed;

        private ILogger _logger;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the logger.
        /// </summary>
        /// <value>
        /// The logger to use.
        /// </value>
        public ILogger Logger
        {
            get
            {
                // The resolved logger is cached. Setting Logger to null makes the next read
                // resolve one again.
                return _logger ?? (_logger = ObjectFactory.Resolve<ILogger>());
            }
            set
            {
                _logger = value;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CommunicationClient{T}" /> class.
        /// </summary>
        /// <param name="hostedService">
        /// The service description of the service it is connecting to.
        /// </param>
        public CommunicationClient(HostedService hostedService) : this(hostedService, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommunicationClient{T}" /> class.
        /// </summary>
        /// <param name="hostedService">
        /// The service description of the service it is connecting to.
        /// </param>
        /// <param name="logger">The logger.</param>
        /// <exception cref="ArgumentNullException">If the <paramref name="hostedService"/> is not provided.</exception>
        public CommunicationClient(HostedService hostedService, ILogger logger)
        {
            if (hostedService == null)
            {
                throw new ArgumentNullException("hostedService");
            }

            // A null logger leaves the field empty, so the Logger getter resolves one from
            // ObjectFactory on first use.
            Logger = logger;

            var endpointConfigurator = new EndpointConfigurator(hostedService);
            var endpointAddress = endpointConfigurator.GetEndpointAddress();
            var binding = endpointConfigurator.GetBinding();

            CreateChannel(endpointAddress, binding);
        }

        private void CreateChannel(EndpointAddress endpointAddress, System.ServiceModel.Channels.Binding binding)
        {
            _channelFactory = new ChannelFactory<T>(binding, endpointAddress);

            // CreateChannel opens the factory, so credentials and operation behaviours must be set
            // before it. Once the factory is open, changes to them are rejected or ignored.
            SetServiceCredentials();
            SetMaxItemsInObjectGraph();

            Channel = _channelFactory.CreateChannel();
        }

        private void SetServiceCredentials()
        {
            if (_channelFactory.Credentials != null)
            {
                // Windows authentication runs as the identity of the current process or thread.
                _channelFactory.Credentials.Windows.ClientCredential = CredentialCache.DefaultNetworkCredentials;
            }
        }

        private void SetMaxItemsInObjectGraph()
        {
            foreach (var op in _channelFactory.Endpoint.Contract.Operations)
            {
                var dataContractBehavior =
                    op.Behaviors.Find<DataContractSerializerOperationBehavior>();

                if (dataContractBehavior != null)
                {
                    // This lifts the serializer's item limit for every operation that uses
                    // DataContractSerializer, so large object graphs deserialize without a quota
                    // fault. Operations without that behaviour are left unchanged.
                    dataContractBehavior.MaxItemsInObjectGraph = int.MaxValue;
                }
            }
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// The channel for making calls to the remote service.
        /// </summary>
        public T Channel { get; private set; }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Disposes this object and its resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Closing the factory also closes the Channel it created, so Channel must not
                    // be used after Dispose.
                    _channelFactory.Close();
                }

                // Setting this flag makes repeated Dispose calls do nothing, so Close runs at most
                // once.
                _disposed = true;
            }
        }
        #endregion
    }
}
