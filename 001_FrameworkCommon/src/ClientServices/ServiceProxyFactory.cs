/*
 * Creates communication proxies for hosted services and keeps each underlying CommunicationClient,
 * so that disposing the factory once disposes all of them. Callers receive only the channel.
 */
using System;
using System.Collections.Generic;
using Framework.Common.ServiceModel;
using Framework.Interfaces.Diagnostic;
using Framework.Interfaces.Inventory;

namespace Framework.Common.ClientServices
{
    public sealed class ServiceProxyFactory : IDisposable
    {
        private readonly List<object> _communicationClients = new List<object>();
        private bool _disposed;

        public TService CreateServiceProxy<TService>(HostedService service, ILogger logger)
        {
            var communicationClient = new CommunicationClient<TService>(service, logger);
            // The client is tracked rather than the returned channel, so disposal goes through the
            // client's own Dispose whenever it implements IDisposable.
            _communicationClients.Add(communicationClient);
            return communicationClient.Channel;
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                DisposeCommunicationClients();
                _disposed = true;
            }
            GC.SuppressFinalize(this);
        }

        private void DisposeCommunicationClients()
        {
            foreach (var client in _communicationClients)
            {
                DisposeManagedResource(client);
            }
        }

        private static void DisposeManagedResource(object managedResource)
        {
            var disposable = managedResource as IDisposable;
            if (disposable != null) disposable.Dispose();
        }
    }
}
