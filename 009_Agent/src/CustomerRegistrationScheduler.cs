using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using CustomerRegistration.Common;
using Framework.Interfaces.Registration;
using ValreNex.SystemLog;
using DraveDex.Cloud.Core;
using DraveDex.Cloud.Core.Configuration;
using DraveDex.Cloud.Core.Customer;
using DraveDex.Cloud.Core.Models;
using DraveDex.Cloud.Core.Transport;

namespace DraveDex.Cloud.Agent.Pme
{
    /// <summary>
    ///     Manages update schedule for uploading customer registry information.
    /// </summary>
    public sealed class PmeCustomerRegistrationScheduler : CloudAgentSettingsConsumer, IDisposable
    {
        /// <summary>
        ///     The log target
        /// </summary>
        private const string LOG_TARGET = "Customer Registration";

        /// <summary>
        ///     The update setting
        /// </summary>
        private const string UPDATE_SETTING = "CustomerRegistrationUpdateMinutes";

        /// <summary>
        ///     The default update interval (minutes)
        /// </summary>
        private const int DEFAULT_UPDATE_INTERVAL_MINUTES = 60;

        /// <summary>
        ///     The minimum allowable update interval (minutes)
        /// </summary>
        private const int MINIMUM_UPDATE_INTERVAL_MINUTES = 5;

        /// <summary>
        ///     The maximum allowable update interval (minutes)
        /// </summary>
        private const int MAXIMUM_UPDATE_INTERVAL_MINUTES = 24 * 60;

        /// <summary>
        ///     The timer
        /// </summary>
        private readonly Timer _timer;

        /// <summary>
        ///     The registration signature
        /// </summary>
        private string _registrationSignature;

        /// <summary>
        /// The send action
        /// </summary>
        private readonly Action<CloudAgentMessage> _sendAction;

        /// <summary>
        ///     The disposed
        /// </summary>
        private bool _disposed = false;

        /// <summary>
        /// The single logger
        /// </summary>
        private readonly SingleMessageLogger _singleLogger = new SingleMessageLogger(LOG_TARGET);

        /// <summary>
        ///     Gets the UTC time of the most recent upload attempt.
        /// </summary>
        [SuppressMessage("ReSharper", "AutoPropertyCanBeMadeGetOnly.Local")]
        public DateTime LastUploadTimeUtc { get; private set; } = DateTime.MinValue;

        /// <summary>
        ///     Gets or sets the update interval.
        /// </summary>
        public TimeSpan UpdateInterval { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PmeCustomerRegistrationScheduler"/> class.
        /// </summary>
        /// <param name="sendAction">The action that sends the message</param>
        /// <exception cref="System.ArgumentNullException">sendAction</exception>
        public PmeCustomerRegistrationScheduler(Action<CloudAgentMessage> sendAction)
            : this()
        {
            // The private constructor has already run by this point, so the interval is loaded and
            // the timer exists before the argument is checked.
            if (sendAction == null)
            {
                throw new ArgumentNullException("sendAction");
            }
            _sendAction = sendAction;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PmeCustomerRegistrationScheduler"/> class.
        /// </summary>
        /// <param name="sender">The message sender</param>
        /// <exception cref="ArgumentNullException">sender</exception>
        public PmeCustomerRegistrationScheduler(ICloudDataSender sender)
            : this()
        {
            if (sender == null)
            {
                throw new ArgumentNullException("sender");
            }
            // The method group binds to this sender instance, so every upload goes through the
            // sender passed here.
            _sendAction = sender.Send;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="PmeCustomerRegistrationScheduler" /> class.
        /// </summary>
        private PmeCustomerRegistrationScheduler()
        {
            // The interval must be set before the first callback. The defaults passed are 60
            // minutes, with bounds of 5 and 1440 minutes (24 * 60, one day).
            SetUpdateInterval();
            // The timer is created with both due time and period infinite, so no check runs until
            // Start is called.
            _timer = new Timer(CheckCustomerRegistration, null, Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        ///     Called when the Cloud Agent settings have changed.
        /// </summary>
        protected override void OnCloudAgentSettingsChanged(CloudSettingsChangedEventArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException("args");
            }

            // The interval is re-read only when its own setting changed. The new value takes
            // effect at the next re-arm in the callback's finally block, not on a check that is
            // already scheduled.
            if (args.AnySettingChanged(UPDATE_SETTING))
            {
                CloudLog.WriteVerbose(LOG_TARGET, "Updating settings");
                SetUpdateInterval();
            }

            base.OnCloudAgentSettingsChanged(args);
        }

        /// <summary>
        ///     Sets the update interval.
        /// </summary>
        private void SetUpdateInterval()
        {
            int intervalMinutes = CloudAgentSettings.GetValue(UPDATE_SETTING, DEFAULT_UPDATE_INTERVAL_MINUTES, MINIMUM_UPDATE_INTERVAL_MINUTES, MAXIMUM_UPDATE_INTERVAL_MINUTES);
            UpdateInterval = TimeSpan.FromMinutes(intervalMinutes);
            Trace($"Set update interval to {intervalMinutes} minutes.");
        }

        /// <summary>
        ///     Starts the trigger timer.
        /// </summary>
        public void Start()
        {
            // This fires one check immediately with no period. Each callback re-arms the timer
            // itself, so the next check is scheduled only after the current one finishes.
            _timer.Change(TimeSpan.Zero, Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        ///     Checks whether customer registration data has changed and delivers an update if needed.
        /// </summary>
        /// <param name="state">The state.</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Timer event handler must protect the thread.")]
        private void CheckCustomerRegistration(object state)
        {
            // A callback that is already queued when Dispose runs returns here without touching
            // the disposed timer.
            if (_disposed)
            {
                return;
            }

            // This variable holds the current stage so the catch block can report which step
            // failed.
            string operation = "perform registration check";
            Trace(operation);

            try
            {
                operation = "read registration information";
                Trace(operation);

                CustomerRegistrationDataAccess dao = new CustomerRegistrationDataAccess();
                RegistrationInformation information = dao.GetRegistrationInformation();
                // A missing or unparsable value leaves this false, so registration is treated as
                // disabled.
                bool.TryParse(information.RegistrationEnabled, out bool isRegistrationEnabled);

                // Do not update when customer registration is not enabled.
                if (!isRegistrationEnabled)
                {
                    // The finally block still re-arms the timer on this early return, so a later
                    // switch to enabled is picked up on the next interval.
                    return;
                }

                operation = "build registration message";
                Trace(operation);

                CustomerRegistrationData data = new CustomerRegistrationData
                                                {
                                                    IsRegistrationEnabled = true,
                                                    Customer = new CustomerDetails
                                                               {
                                                                   City = information.CustomerCity,
                                                                   Company = information.CustomerCompany,
                                                                   Country = information.CustomerCountry,
                                                                   Email = information.CustomerEmail,
                                                                   PostalCode = information.CustomerPostalCode,
                                                                   Region = information.CustomerRegion,
                                                                   Site = information.CustomerSite
                                                               },
                                                    ServiceProvider = new ServiceProvider
                                                                      {
                                                                          Company = information.ProviderCompany,
                                                                          Email = information.ProviderEmail,
                                                                          Telephone = information.ProviderTelephone,
                                                                          Website = information.ProviderWebsite
                                                                      }
                                                };

                // A signature of the serialized content detects changes. The stored signature
                // starts unset, and equal content yields an equal signature, so unchanged data is
                // not sent again.
                string signature = MessageSerializer.Serialize(data).ComputeSignature();

                if (signature == _registrationSignature)
                {
                    // No need to update!
                    return;
                }

                CloudGenericMessage message = new CloudGenericMessage("CustomerRegistration", data);

                operation = "send registration message";
                Trace(operation);

                Logger.WriteInformation(LOG_TARGET, "Refreshing customer registration details.");
                _sendAction.Invoke(message);

                // Both values are recorded only after the send returns. If the send throws, the
                // old signature is kept and the same data is tried again next interval.
                LastUploadTimeUtc = DateTime.UtcNow;
                _registrationSignature = signature;
            }
            catch (Exception exception)
            {
                // Every exception is caught here so a failure cannot escape the timer thread and
                // stop later checks.
                _singleLogger.WriteInformation($"Could not {operation}: {exception.Message}", exception);
            }
            finally
            {
                // The timer is re-armed on every path, including early returns and failures, using
                // whatever UpdateInterval holds at this moment.
                if (!_disposed)
                {
                    _timer.Change(UpdateInterval, Timeout.InfiniteTimeSpan);
                    Trace($"Timer: {UpdateInterval}");
                }
            }
        }

        /// <summary>
        ///     Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose()
        {
            // The flag is set before the timer is disposed so a callback running at the same time
            // skips re-arming.
            _disposed = true;
            _timer.Dispose();
        }

        /// <summary>
        ///     Writes traces to the configured trace listeners.
        /// </summary>
        /// <param name="log">The text to trace.</param>
        private void Trace(string log)
        {
            // Output uses the "SiteInfo" category and is prefixed with the runtime type name.
            System.Diagnostics.Trace.WriteLine($"[{GetType().Name}] {log}", "SiteInfo");
        }
    }
}
