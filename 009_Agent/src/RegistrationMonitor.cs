using DraveDex.Cloud.Core;
using System;
using System.Threading;
using System.Diagnostics.CodeAnalysis;

namespace DraveDex.Cloud.Agent.Pme
{
    /// <summary>
    /// Listens for configuration changes and notifies clients when license has changed. Configures using default setting
    /// of checking for updates once per minute.
    /// </summary>
    public sealed class RegistrationMonitor : IRegistrationMonitor, IDisposable
    {
        #region Constants and Fields

        /// <summary>
        /// Default time interval when this instance will check the state of HKLM for updates.
        /// </summary>
        private const int DEFAULT_UPDATE_MINUTES = 1;

        /// <summary>
        /// Timer used to periodically update registration based on registry changes.
        /// </summary>
        private readonly Timer _updateTimer;

        /// <summary>
        /// Agent configuration management.
        /// </summary>
        private readonly AgentConfiguration _configuration;

        /// <summary>
        /// Logger that suppresses repeated messages.
        /// </summary>
        private readonly SingleMessageLogger _singleLogger = new SingleMessageLogger("Registration Monitor");

        #endregion

        /// <summary>
        /// Creates an instance of the <see cref="T:RegistrationMonitor"/> class.
        /// </summary>
        public RegistrationMonitor(TimeSpan updateInterval)
        {
            // Default to disabled
            IsCloudServicesEnabled = false;
            IsSiteRegistered = false;

            _configuration = new AgentConfiguration();
            UpdateRegistration(null);

            // Only update periodically if the specified update interval is valid
            if (updateInterval > TimeSpan.Zero && updateInterval < TimeSpan.MaxValue)
            {
                _updateTimer = new Timer(UpdateRegistration, null, updateInterval, updateInterval);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RegistrationMonitor"/> class.
        /// </summary>
        public RegistrationMonitor()
            : this (TimeSpan.FromMinutes(DEFAULT_UPDATE_MINUTES))
        {
        }

        #region Properties

        /// <summary>
        /// Gets a value indicating whether cloud services connectivity is enabled.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if cloud services should be utilized for this site; otherwise <see langword="false"/>.
        /// </value>
        public bool IsCloudServicesEnabled { get; private set; }

        /// <summary>
        /// Gets a value indicating whether customer registration is enabled.
        /// </summary>
        /// <value>
        /// <see langword="true" /> if customer registration is enabled; otherwise <see langword="false" />.
        /// </value>
        public bool IsCustomerRegistrationEnabled { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the site is properly registered for services.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if this site is properly registered; otherwise <see langword="false"/>.
        /// </value>
        public bool IsSiteRegistered { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the site has permission to use cloud services.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if this site is properly licensed; otherwise <see langword="false"/>.
        /// </value>
        public bool IsLicensed { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the site is active for cloud services.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if all service state indicates that cloud services should be executed; otherwise <see langword="false"/>.
        /// </value>
        public bool IsCloudServicesActive
        {
            get { return IsCloudServicesEnabled && IsSiteRegistered && IsLicensed; }
        }

        /// <summary>
        /// Gets a value indicating whether the site is active for customer registration.
        /// </summary>
        /// <value>
        /// <see langword="true" /> if all service state indicates that customer registration should be executed; otherwise <see langword="false" />.
        /// </value>
        public bool IsCustomerRegistrationActive
        {
            get { return IsCustomerRegistrationEnabled && IsSiteRegistered && IsLicensed; }
        }

        /// <summary>
        /// Returns a string describing the current active state settings.
        /// </summary>
        /// <returns>Registration state string.</returns>
        public string DescribeActiveState()
        {
            return string.Format("Active={0} [Enabled={1}; CustReg={2}; Registered={3}; Licensed={4}]", 
                IsCustomerRegistrationActive || IsCloudServicesActive, 
                IsCloudServicesEnabled,
                IsCustomerRegistrationEnabled,
                IsSiteRegistered, 
                IsLicensed);
        }
        #endregion

        #region Events

        /// <summary>
        /// Event raised when the site registration has changed.
        /// </summary>
        public event EventHandler ActiveStateChanged;

        #endregion

        /// <summary>
        /// Requests the registration be updated from configuration.
        /// </summary>
        public void Refresh()
        {
            UpdateRegistration(null);
        }

        #region Private Methods

        /// <summary>
        /// Updates the registration.
        /// </summary>
        #if CODE_ANALYSIS
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        #endif
        private void UpdateRegistration(object state)
        {
            try
            {
                var wasCloudActive = IsCloudServicesActive;
                var wasCustRegActive = IsCustomerRegistrationActive;

                IsCloudServicesEnabled = _configuration.IsCloudServicesEnabled;
                IsSiteRegistered = _configuration.IsSiteRegistered;
                IsLicensed = _configuration.IsLicensed;
                IsCustomerRegistrationEnabled = _configuration.IsCustomerRegistrationEnabled;

                if (IsCloudServicesActive != wasCloudActive || IsCustomerRegistrationActive != wasCustRegActive)
                {
                    OnStateChanged();
                }
            }
            catch (Exception e)
            {
                string msg = string.Format("A problem occurred while updating registration: {0}", e.Message);
                _singleLogger.WriteInformation(msg, e);
            }
        }

        #if CODE_ANALYSIS
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        #endif
        // Notifies subscribers of a state change.  Guards against exceptions in subscriber code.
        private void OnStateChanged()
        {
            try
            {
                if (ActiveStateChanged != null)
                {
                    ActiveStateChanged(this, new EventArgs());
                }
            }
            catch (Exception e)
            {
                string msg = string.Format("A problem occurred while notifying clients of state change: {0}", e.Message);
                _singleLogger.WriteInformation(msg, e);
            }
        }
        #endregion

        #region Implementation of IDisposable
        #if CODE_ANALYSIS
        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "_updateTimer")]
        #endif
        public void Dispose()
        {
            if (_updateTimer != null)
            {
                _updateTimer.Dispose();
            }
        }
        #endregion
    }
}
