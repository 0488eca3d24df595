/*
 * Launches a service through a CommunicationServiceHost built from its HostedService definition.
 * StartLauncher stores the definition and notification event, subscribes to host state changes,
 * logs, and starts the host. Every state change updates LastStatusUpdateTime and is logged, and a
 * Faulted state sets the notification event, releasing a thread that waits on it. Dispose releases
 * the host.
 */
using System;
using System.ServiceModel;
using System.Threading;

using Framework.Interfaces.Diagnostic;
using Framework.Interfaces.Inventory;
using Framework.Interfaces.ServiceModel;

namespace Framework.Common.ServiceModel
{
    public sealed class WebServiceLauncher : ServiceLauncher, IDisposable
    {
        #region Fields

        private CommunicationServiceHost _host;

        #endregion Fields

        #region Constructors

        public WebServiceLauncher()
        {
            _host = null;
        }

        #endregion Constructors

        #region Primary Methods

        protected override void StartLauncher(HostedService service, AutoResetEvent notificationEvent)
        {
            // These must be set before the host is created, because HostStateChanged reads both
            // Definition and NotificationEvent.
            Definition = service;
            NotificationEvent = notificationEvent;
            _host = new CommunicationServiceHost(Definition);
            // Subscribed before Start so that transitions during startup are also logged.
            _host.StateChanged += HostStateChanged;

            LogLocation.LogInformation(null, ServiceModelResources.ServiceHost_StartingWebService_3
                , Definition.Id, Definition.ServiceContractAssemblyQualifiedName, _host.ServiceAddress);

            _host.Start();
        }

        protected override void HaltLauncher()
        {
            if (_host == null)
            {
                // Halt before Start does nothing.
                return;
            }
            _host.Stop();
        }

        #endregion Primary Methods

        #region Helpers

        private void HostStateChanged(object sender, EventArgs e)
        {
            LastStatusUpdateTime = DateTime.Now;

            LogLocation.Log(null, LogPriority.Information, ServiceModelResources.ServiceHost_StatusWebService_3
                , Definition.Id, Definition.ServiceContractAssemblyQualifiedName, _host.CommunicationState);

            // Only Faulted signals; other states, such as Closed, are just logged.
            if (_host.CommunicationState == CommunicationState.Faulted)
            {
                // Let the host know something happened
                if (NotificationEvent != null)
                {
                    NotificationEvent.Set();
                }
            }
        }

        #endregion Helpers

        #region Overrides of ServiceLauncher
        public override ServiceStatus Status
        {
            // Unknown before Start and after Dispose.
            get { return _host == null ? ServiceStatus.Unknown : _host.Status(); }
        }

        #endregion Overrides of ServiceLauncher

        #region Implementation of IDisposable

        public void Dispose()
        {
            if (_host != null)
            {
                _host.Dispose();
                // Cleared so that a second Dispose does nothing.
                _host = null;
            }
        }
        #endregion Implementation of IDisposable
    }
}
