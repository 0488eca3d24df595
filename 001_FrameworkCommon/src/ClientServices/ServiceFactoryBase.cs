/*
 * Base class for service factories that tracks every implementation handed out and every proxy
 * created, and tears them down on Dispose. Construction refreshes the process-wide service
 * inventory when it is more than one minute old. A static lock with a second age check ensures
 * that concurrent constructors trigger a single reload. On disposal, each tracked WCF client
 * channel is closed, or aborted if faulted, then any IDisposable is disposed, and finally the
 * proxy factory is disposed.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Framework.Common.Factory;
using Framework.Interfaces.Diagnostic;
using Framework.Interfaces.Inventory;

namespace Framework.Common.ClientServices
{
    public class ServiceFactoryBase : IDisposable
    {
        private const int INVENTORY_REFRESH_INTERVAL_MINUTES = 1;
        public const string DefaultLogLocation = "ServiceFactory";
        private static readonly object InventoryRefreshLock = new object();

        private readonly List<object> _interfaceImplementations;
        private readonly ServiceProxyFactory _proxyFactory;
        private bool _disposed;
        private ILogger _logger;

        public string Location { get; private set; }

        /// <summary>
        /// Resolved lazily on first use, so a factory that neither creates proxies nor logs never
        /// resolves an ILogger.
        /// </summary>
        protected virtual ILogger Logger
        {
            get { return _logger ?? (_logger = ObjectFactory.Resolve<ILogger>()); }
        }

        public ServiceFactoryBase()
            : this(DefaultLogLocation)
        {
        }

        public ServiceFactoryBase(string location)
        {
            if (string.IsNullOrWhiteSpace(location)) throw new ArgumentException(FrameworkCommonResources.ArgumentMustHaveValue, "location");
            Location = location;

            _interfaceImplementations = new List<object>();
            _proxyFactory = new ServiceProxyFactory();

            CheckServiceInventory();
        }

        protected void AddInterfaceImplementation(object interfaceImplementation)
        {
            if (interfaceImplementation != null) _interfaceImplementations.Add(interfaceImplementation);
        }

        protected TService CreateServiceProxy<TService>(HostedService hostedService)
        {
            return _proxyFactory.CreateServiceProxy<TService>(hostedService, Logger);
        }

        private static void CheckServiceInventory()
        {
            var maximumAge = TimeSpan.FromMinutes(INVENTORY_REFRESH_INTERVAL_MINUTES);
            // Fast path without locking. The age is checked again inside the lock because another
            // thread may have reloaded in the meantime. The result of TryLoad is ignored, so a
            // failed reload leaves the age unchanged and the next factory tries again.
            if (ServiceInventoryLoader.InventoryAge <= maximumAge) return;
            lock (InventoryRefreshLock)
            {
                if (ServiceInventoryLoader.InventoryAge > maximumAge)
                {
                    ServiceInventoryLoader.TryLoad();
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls harmless, and managed members are released
            // only when disposing is true.
            if (!_disposed)
            {
                if (disposing)
                {
                    DisposeServiceImplementations();
                    _proxyFactory.Dispose();
                }
                _disposed = true;
            }
        }

        private void DisposeServiceImplementations()
        {
            foreach (var implementation in _interfaceImplementations)
            {
                CloseServiceChannel(implementation);
                DisposeManagedResource(implementation);
            }
        }

        private static void DisposeManagedResource(object managedResource)
        {
            var disposable = managedResource as IDisposable;
            if (disposable != null) disposable.Dispose();
        }

        private void CloseServiceChannel(object implementation)
        {
            try
            {
                var channel = implementation as IClientChannel;
                if (channel != null)
                {
                    // A faulted channel is aborted rather than closed. A TimeoutException from
                    // this block is logged at debug level, and disposal then moves on to the next
                    // implementation.
                    if (channel.State != CommunicationState.Faulted) channel.Close();
                    else channel.Abort();
                    channel.Dispose();
                }
            }
            catch (TimeoutException ex)
            {
                Logger.LogDebug(Location, new[] {"Communication"}, ex.Message);
            }
        }
    }
}
