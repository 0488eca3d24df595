/*
 * Declares read-only flags for cloud-services, customer-registration, site-registration and
 * licensing state, an ActiveStateChanged event and a Refresh method, and requires implementations
 * to be disposable.
 */
using System;

namespace DraveDex.Cloud.Agent.Pme
{
    public interface IRegistrationMonitor : IDisposable
    {
        event EventHandler ActiveStateChanged;

        bool IsCloudServicesEnabled { get; }

        bool IsCustomerRegistrationEnabled { get; }

        bool IsSiteRegistered { get; }

        bool IsLicensed { get; }

        bool IsCloudServicesActive { get; }

        bool IsCustomerRegistrationActive { get; }

        void Refresh();
    }
}
