namespace Framework.Interfaces.ServiceModel
{
    using System;

    /// <summary>
    /// Interface to all BOS Managed Services that run in a walnut
    /// </summary>
    public interface IWorkerService
    {
        /// <summary>
        /// The current status of the service
        /// </summary>
        ServiceStatus Status { get; }

        /// <summary>
        /// Event that the service packages with to report status change
        /// </summary>
        event EventHandler<WorkerServiceStatusEventArgs> StatusChange;
        /// <summary>
        /// Subscribe to StatusChange before calling StartService, or an early status change can be
        /// missed.
        /// </summary>
        void StartService();
        void StopService();
        void PauseService();
        void ContinueService();
        void ShutdownService();
    }
}
