/*
 * Launches a worker service. StartLauncher creates the IWorkerService named by the definition's
 * assembly-qualified type, subscribes to its status changes, and calls StartService on a
 * background thread so Start returns at once. Load failures are logged and rethrown to the caller.
 * Start failures are logged on that thread and reported by setting the notification event, and
 * Stopped or Faulted status changes set it too. HaltLauncher asks the worker to stop.
 */
#region Using Directives

using System;
using System.Threading;

using Framework.Interfaces.Diagnostic;
using Framework.Interfaces.ServiceModel;
using Framework.Interfaces.Inventory;

#endregion Using Directives

namespace Framework.Common.ServiceModel
{
    public class WorkerServiceLauncher : ServiceLauncher
    {
        #region Fields

        private IWorkerService                                  _WorkerService;
        /// <summary>
        /// Status reports this value only until a worker instance exists; after that it uses the
        /// worker's own Status.
        /// </summary>
        private ServiceStatus                                   _ServiceStatus;

        private const string WORKER_SERVICE_START_THREAD        = @"Worker Service Start Thread";
        #endregion Fields

        #region Constructors

        /// <summary>
        /// Instantiates a new instance of the <see cref="WorkerServiceLauncher"/> class.
        /// </summary>
        public WorkerServiceLauncher()
        {
            _ServiceStatus = ServiceStatus.NotYetInitialized;
        }

        #endregion Constructors

        #region Primary Methods

        protected override void StartLauncher(HostedService service, AutoResetEvent notificationEvent)
        {
            if (service == null)
            {
                throw new ArgumentNullException(@"service");
            }

            Definition = service;
            NotificationEvent = notificationEvent;

            // If the type name cannot be resolved, type is null and Activator.CreateInstance
            // throws; a type that does not implement IWorkerService fails the cast. Both failures
            // are logged and rethrown.
            CreateWorkerService();

            // Subscribed before the thread starts so no early status change is missed.
            _WorkerService.StatusChange += WorkerServiceStatusChange;

            // A background thread, so it does not keep the process alive at shutdown.
            var startThread = new Thread(StartWorkerService)
            {
                Name = WORKER_SERVICE_START_THREAD,
                IsBackground = true
            };

            LogLocation.LogInformation(null, ServiceModelResources.ServiceHost_StartingWorkerService_2
                , Definition.Id, Definition.ServiceContractAssemblyQualifiedName);
          
            startThread.Start();       
        }

        protected override void HaltLauncher()
        {
            if (_WorkerService == null)
            {
                // Halt before Start, or after a failed load, does nothing.
                return;
            }
            _WorkerService.StopService();
        }
        #endregion Primary Methods

        #region Helpers

        private void CreateWorkerService()
        {
            try
            {
                var type = Type.GetType(Definition.ServiceContractAssemblyQualifiedName);
                _WorkerService = (IWorkerService)Activator.CreateInstance(type);
            }
            catch(Exception exc)
            {
                LogLocation.LogError(null, FrameworkCommonResources.ErrorLoadingWorkerService_3,
                    Definition.Id, Definition.ServiceContractAssemblyQualifiedName, exc.Message);
                // Rethrown so that Start fails and no sponsor is registered.
                throw;
            }
        }

        private void StartWorkerService()
        {
            // Exceptions are caught here because an unhandled exception on this thread would end
            // the process; setting the event lets the waiting host see the failure.
            try
            {
                _WorkerService.StartService();
            }
            catch (Exception exc)
            {
                LogLocation.LogError(null, FrameworkCommonResources.ErrorStartingWorkerService_3,
                    Definition.Id, Definition.ServiceContractAssemblyQualifiedName, exc.Message);
                if (NotificationEvent != null)
                {
                    NotificationEvent.Set();
                }
            }
        }
        private void WorkerServiceStatusChange(object sender, WorkerServiceStatusEventArgs e)
        {
            LastStatusUpdateTime = DateTime.Now;

            LogLocation.Log(null, LogPriority.Information, ServiceModelResources.ServiceHost_StatusWorkerService_3
                        , Definition.Id, Definition.ServiceContractAssemblyQualifiedName, e.Status);

            if (NotificationEvent != null)
            {
                // Stopped and Faulted both signal the host; other statuses are only logged.
                switch (e.Status)
                {
                    case ServiceStatus.Stopped:
                    case ServiceStatus.Faulted:
                        NotificationEvent.Set();
                        break;
                }
            }
        }
        #endregion Helpers

        #region Overrides of ServiceLauncher
        public override ServiceStatus Status
        {
            get { return _WorkerService == null ? _ServiceStatus : _WorkerService.Status; }
        }
        #endregion Overrides of ServiceLauncher
    }
}
