/*
 * Event data carrying a ServiceStatus that is fixed at construction, because the setter is
 * private.
 */
using System;


namespace Framework.Interfaces.ServiceModel
{
    public class WorkerServiceStatusEventArgs : EventArgs
    {
        public ServiceStatus Status { get; private set; }

        public WorkerServiceStatusEventArgs(ServiceStatus status)
        {
            Status = status;
        }
    }
}
