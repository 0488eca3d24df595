using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using Newtonsoft.Json.Linq;
using DraveDex.Cloud.Core.Configuration;
using DraveDex.Cloud.Core.Models;

namespace DraveDex.Cloud.Core
{
    /// <summary>
    /// A mechanism to indicate when site information has changed and managed updates of that data.
    /// </summary>
    public abstract class SiteInformationScheduler: CloudAgentSettingsConsumer, IDisposable
    {
        /// <summary>
        /// The log target for this component.
        /// </summary>
        protected const string LogTarget = "Site Information";

        /// <summary>
        /// The key used to indicate how long to wait between updates of site information.
        /// </summary>
        private const string UPDATE_INTERVAL_SETTING_MINUTES = "SiteInformationUpdateMinutes";

        /// <summary>
        /// The default site information update interval.
        /// </summary>
        private const int DEFAULT_UPDATE_INTERVAL_MINUTES = 15;

        /// <summary>
        /// The minimum site information update interval.
        /// </summary>
        private const int MINIMUM_UPDATE_INTERVAL_MINUTES = 5;

        /// <summary>
        /// The maximum site information update interval.
        /// </summary>
        private const int MAXIMUM_UPDATE_INTERVAL_MINUTES = 720;

        private bool _disposed = false;

        /// <summary>
        /// Indicates the last time site information was sent.
        /// </summary>
        public DateTime LastSiteInfoSendTimeUtc { get; private set; } = DateTime.MinValue;

        /// <summary>
        /// Indicates the string signature for the current site info
        /// </summary>
        private string _siteInformationSignature = string.Empty;

        /// <summary>
        /// Indicates if the trigger action should indicate if the send was scheduled.
        /// </summary>
        public bool IndicateScheduledSends { get; set; } = true;

        /// <summary>
        /// The logger used to report problems with site information.
        /// </summary>
        protected SingleMessageLogger SingleLogger { get; } = new SingleMessageLogger(LogTarget);

        /// <summary>
        /// This is null when the parameterless constructor is used, so subclasses built that way
        /// must override SendSiteInformation.
        /// </summary>
        private readonly Action<SiteInformation> _sendSiteInformation;
        private readonly Timer _updateTimer;

        /// <summary>
        /// Gets the current site information.
        /// </summary>
        protected abstract SiteInformation GetSiteInformation();

        /// <summary>
        /// Gets or sets the configured interval between checks of the site information.
        /// </summary>
        public TimeSpan UpdateInterval { get; set; }

        /// <summary>
        /// Gets a value representing the amount of time the site information has been
        /// out of date.
        /// </summary>
        public TimeSpan ElapsedSinceLastSend => (DateTime.UtcNow - LastSiteInfoSendTimeUtc);

        /// <summary>
        /// Indicates what was the cause of this attempt to send site information.
        /// </summary>
        public string TriggerSource { get; set; }

        /// <summary>
        /// A count of the number of messages this instance has sent.
        /// </summary>
        public int Count { get; private set; }

        /// <summary>
        /// Initializes a new instance of the SiteInformationScheduler with an idle update timer.
        /// </summary>
        protected SiteInformationScheduler()
        {
            // The timer is created idle and only fires after Start. Its callback gets a null
            // state, so scheduled runs carry no correlation id and are skipped when the content is
            // unchanged.
            _updateTimer = new Timer(UpdateSiteInformation, null, Timeout.Infinite, Timeout.Infinite);
            // The interval is read here and again on every settings change. It only takes effect
            // when the timer is next armed at the end of a run.
            SetUpdateInterval();
        }

        /// <summary>
        /// Initializes a new instance of the SiteInformationScheduler using the specified sync function.
        /// </summary>
        /// <param name="sendSiteInformation">The action invoked to send site information.</param>
        protected SiteInformationScheduler(Action<SiteInformation> sendSiteInformation) : this()
        {
            // This runs after this(), so the timer already exists and the interval is already set.
            if (sendSiteInformation == null)
                throw new ArgumentNullException(nameof(sendSiteInformation));

            _sendSiteInformation = sendSiteInformation;
        }

        /// <summary>
        /// Override the basic "no invoke needed" implementation from the base to
        /// pick up changes to the update interval.
        /// </summary>
        protected override void OnCloudAgentSettingsChanged(CloudSettingsChangedEventArgs args)
        {
            // A new interval does not reschedule a pending tick. It applies from the end of the
            // next run.
            SetUpdateInterval();
            base.OnCloudAgentSettingsChanged(args);
        }

        /// <summary>
        /// Retrieves the configured update interval and sets it.
        /// </summary>
        private void SetUpdateInterval()
        {
            // Passes a default of 15 minutes and bounds of 5 and 720 minutes. A value of 15
            // becomes an UpdateInterval of 00:15:00.
            int minutes = CloudAgentSettings.GetValue(UPDATE_INTERVAL_SETTING_MINUTES,
                DEFAULT_UPDATE_INTERVAL_MINUTES, MINIMUM_UPDATE_INTERVAL_MINUTES, 
                MAXIMUM_UPDATE_INTERVAL_MINUTES);
            UpdateInterval = TimeSpan.FromMinutes(minutes);
        }

        /// <summary>
        /// Starts the scheduled updates of site information.
        /// </summary>
        public void Start()
        {
            CloudLog.WriteVerbose(LogTarget, "Starting site information scheduler.");
            // The first run is due immediately and the timer is one-shot. Each run rearms it in
            // its finally block, so the next tick is measured from the end of the previous run
            // rather than from its start.
            _updateTimer.Change(TimeSpan.Zero, Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// Send the site information immediately (if it has been updated).
        /// </summary>
        /// <param name="correlationId">An optional identifier for this send operation.</param>
        public void Send(string correlationId)
        {
            // Null becomes an empty string so that a manual send always has a non-null correlation
            // id. That forces a send even when the signature has not changed.
            UpdateSiteInformation(correlationId ?? string.Empty);
        }

        /// <summary>
        /// Updates the site information at the next valid interval (if it has
        /// been updated).
        /// </summary>
        /// <param name="correlationId">An optional identifier for this send operation.</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void UpdateSiteInformation(object correlationId)
        {
            try
            {
                if (_disposed)
                    return;

                // Cancels any pending tick while this run is working. Because the finally block
                // rearms the timer, a manual Send also pushes the next scheduled check a full
                // interval out.
                _updateTimer.Change(-1, -1);

                // Only a string state survives as a correlation id. Any other state object,
                // including the timer's null, is treated as an unforced request.
                var state = new SendState(correlationId);

                // First, get the latest site information and then see if it
                // needs to be sent.  If not, ignore this request.
                if (!TryGetSiteInformation(state))
                    return;

                if (!IsSendRequired(state))
                    return;

                state.Information.CorrelationId = state.CorrelationId;

                CloudLog.WriteVerbose(LogTarget, "Sending updated site information.");

                // This is computed before Count is incremented, so the first successful send is
                // labelled "Initial".
                state.Information.TriggerAction = GetTriggerAction();

                CloudLog.WriteVerbose(LogTarget, $"Sending site information with {state.Information.Tags?.Count ?? 0} tags. [{state.Information.TriggerAction}]");
                SendSiteInformation(state.Information);

                // The time, count and signature are recorded only after the send returns. If it
                // throws, the old signature stays and the next tick retries the same content.
                LastSiteInfoSendTimeUtc = DateTime.UtcNow;
                Count++;
                _siteInformationSignature = state.Signature;

                return;
            }
            catch (Exception ex)
            {
                SingleLogger.Write(CloudLogPriority.Error, $"A problem occurred sending site information: {ex.Message}", ex);
            }
            finally
            {
                // This also runs on the early returns above, so skipped or failed runs still
                // schedule the next check unless disposed.
                if (!_disposed)
                    _updateTimer.Change(UpdateInterval, Timeout.InfiniteTimeSpan);
            }
        }

        /// <summary>
        /// Determine if send action is required, by default, that is if the send is
        /// being forced or the content has changed.
        /// </summary>
        /// <param name="state">The state of the current send operation.</param>
        /// <returns>True if send action is required.</returns>
        protected virtual bool IsSendRequired(SendState state)
        {
            if (state == null)
                throw new ArgumentNullException(nameof(state));

            // Only unforced requests with an identical signature are skipped. Any correlation id,
            // even an empty one, forces a send.
            if (state.CorrelationId == null &&
                state.Signature == _siteInformationSignature)
            {
                // No need to send
                Trace("Not sending site info.");
                return false;
            }

            Trace("Sending site info");
            CloudLog.WriteVerbose(LogTarget, "Site information has been updated.");

            return true;
        }

        /// <summary>
        /// Sends site information.
        /// </summary>
        protected virtual void SendSiteInformation(SiteInformation information)
        {
            _sendSiteInformation.Invoke(information);
        }

        /// <summary>
        /// Captures the current site information as set it in the state, as
        /// well as the hash signature of that content.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private bool TryGetSiteInformation(SendState state)
        {
            try
            {
                state.Information = GetSiteInformation();
                state.Information.SetAgentHostName();
                // The signature is taken after the host name is set, so a host name change alone
                // counts as changed content.
                state.Signature = ComputeSignature(state.Information);
            }
            catch (Exception ex)
            {
                SingleLogger.Write(CloudLogPriority.Error, $"A problem occurred retrieving site information: {ex.Message}", ex);
                return false;
            }

            if (state.Information == null)
            {
                SingleLogger.Write(CloudLogPriority.Error, $"Received null site information from {GetType().FullName}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Compute the signature for the pertinent portions of the site information.
        /// </summary>
        /// <param name="siteInformation">The source site information object.</param>
        /// <returns>A signature of the site information.</returns>
        public string ComputeSignature(SiteInformation siteInformation)
        {
            if (siteInformation == null)
                throw new ArgumentNullException(nameof(siteInformation));

            JObject root = JObject.FromObject(siteInformation);
            PrepareForSignature(root);

            // Unindented output keeps whitespace from affecting the signature.
            string json = root.ToString(Newtonsoft.Json.Formatting.None);

            return json.ComputeSignature();
        }

        /// <summary>
        /// Removes volatile information from the site information in preparation for
        /// computing a signature from the content.
        /// </summary>
        /// <param name="siteInformation">The site information object to prepare.</param>
        protected virtual void PrepareForSignature(JObject siteInformation)
        {
            if (siteInformation == null)
                throw new ArgumentNullException(nameof(siteInformation));

            // Blanks the volatile fields so a new timestamp or correlation id does not change the
            // signature on every run. These keys must match SiteInformation's JSON property names;
            // an unmatched key is added rather than blanked, and the field keeps changing the
            // signature.
            siteInformation["generated-at"] = string.Empty;
            siteInformation["correlation-id"] = string.Empty;
        }

        /// <summary>
        /// Builds a "trigger action" string that indicates both what triggered 
        /// the site info send, as well as if this is an initial or scheduled
        /// send.
        /// </summary>
        private string GetTriggerAction()
        {
            // With TriggerSource "Startup" this gives "Startup - Initial" when Count is 0 and
            // "Startup - Scheduled" afterwards. Every send after the first is labelled
            // "Scheduled", manual sends included.
            string triggerSource = string.IsNullOrWhiteSpace(TriggerSource) ? GetType().Name : TriggerSource;

            if (!IndicateScheduledSends)
                return triggerSource;

            string sendSource = (Count == 0) ? "Initial" : "Scheduled";

            return string.Format("{0} - {1}", triggerSource, sendSource);
        }

        /// <summary>
        /// Protected implementation of Dispose pattern.
        /// </summary>
        /// <param name="disposing">
        /// True if called from the public <see cref="Dispose()"/> mathod.  False if
        /// called in the finalizer.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // The finalizer path (disposing false) releases nothing.
            if (disposing)
            {
                // If already disposed, nothing to do.
                if (_disposed)
                    return;

                // The flag is set before the timer is disposed so that a callback already running
                // does not rearm it.
                _disposed = true;
                _updateTimer.Dispose();
            }
        }

        /// <summary>
        /// Disposes of the <c>SiteInformationScheduler</c> instance.
        /// </summary>
        public void Dispose()
        {
            // Dispose of all managed and unmanaged resources.
            Dispose(true);

            // No need for Finalizer().
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Emit a trace message indicating the subject of this log and including the log description string.
        /// </summary>
        /// <param name="log">The log string.</param>
        protected void Trace(string log)
        {
            System.Diagnostics.Trace.WriteLine($"[{GetType().Name}] {log}", "SiteInfo");
        }

        protected class SendState
        {
            public SendState(object state)
            {
                // A non-string state yields null, which marks the request as unforced.
                CorrelationId = state as string;
            }

            public string CorrelationId { get; set; }
            public SiteInformation Information { get; set; }
            public string Signature { get; set; }
        }
    }
}
