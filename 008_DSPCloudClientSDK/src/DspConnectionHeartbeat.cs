/*
 * Sends a periodic heartbeat message through an ICloudDataSender and watches that sender's
 * confirmation counts to decide whether the cloud connection is still alive. A one-shot timer
 * fires right after construction, and each tick reschedules the next one an interval later until
 * Dispose. When messages have been sent but the latest confirmation is older than
 * MaximumConfirmationAge, ConnectionAlive turns false and ConnectionFailed is raised. After that,
 * ticks send nothing. Interval and timeout come from cloud agent settings and are re-read when
 * either of them changes.
 */
namespace DraveDex.Cloud.Agent.Dsp
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Threading;
    using Core;
    using Core.Configuration;
    using Core.Models;
    using Core.Transport;

    public sealed class DspConnectionHeartbeat : CloudAgentSettingsConsumer, IDisposable
    {
        public event EventHandler ConnectionFailed;

        private const string LOG_TARGET = "Connection Heartbeat";

        public const string IntervalMinutesSetting = "HeartbeatIntervalMinutes";
        private const int DEFAULT_INTERVAL_MINUTES = 5;
        private const int MINIMUM_INTERVAL_MINUTES = 1;
        private const int MAXIMUM_INTERVAL_MINUTES = 15;

        public const string TimeoutMinutesSetting = "HeartbeatTimeoutMinutes";
        private const int DEFAULT_TIMEOUT_MINUTES = 60;

        private readonly ICloudDataSender _sender;
        /// <summary>
        /// Created stopped so the callback cannot run before the constructor has stored it;
        /// ProcessHeartbeat needs _timer to reschedule itself.
        /// </summary>
        private readonly Timer _timer;

        private int _intervalMinutes;

        private bool _disposed;
        private readonly SingleMessageLogger _singleLogger = new SingleMessageLogger("Connection Heartbeat");

        public DateTime StartTimeUtc { get; private set; }

        public bool ConnectionAlive { get; private set; }

        public TimeSpan MaximumConfirmationAge { get; set; }

        public int NextSequence { get; private set; }

        public string TriggerAction { get; set; }

        public DspConnectionHeartbeat(ICloudDataSender sender)
            : this(sender, null)
        {
        }

        public DspConnectionHeartbeat(ICloudDataSender sender, string trigger)
        {
            if (sender == null)
            {
                throw new ArgumentNullException(nameof(sender));
            }

            _sender = sender;
            _timer = StartHeartbeat();

            TriggerAction = trigger;
            // Started only after TriggerAction is set, so the first heartbeat, which is sent right
            // away, carries the trigger.
            _timer.Change(TimeSpan.Zero, Timeout.InfiniteTimeSpan);
        }

        private Timer StartHeartbeat()
        {
            ConfigureHeartbeat();

            ConnectionAlive = true;

            CloudLog.WriteVerbose(LOG_TARGET, $"Starting connection heartbeat with interval of {_intervalMinutes} minutes and timeout of {MaximumConfirmationAge.TotalMinutes} minutes.");

            StartTimeUtc = DateTime.UtcNow;
            return new Timer(ProcessHeartbeat, null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
        }

        private void ConfigureHeartbeat()
        {
            // The interval is requested with bounds 1 and 15 minutes. The timeout is then raised
            // to at least three intervals and written back to settings. For example, interval 15
            // with timeout 30 becomes a stored timeout of 45.
            var interval = CloudAgentSettings.GetValue(IntervalMinutesSetting, DEFAULT_INTERVAL_MINUTES, MINIMUM_INTERVAL_MINUTES, MAXIMUM_INTERVAL_MINUTES);
            var timeout = CloudAgentSettings.GetValue(TimeoutMinutesSetting, DEFAULT_TIMEOUT_MINUTES);
            if (interval * 3 > timeout)
            {
                timeout = interval * 3;
                CloudAgentSettings.SetValue(TimeoutMinutesSetting, timeout);
            }

            _intervalMinutes = interval;
            MaximumConfirmationAge = TimeSpan.FromMinutes(timeout);
        }

        protected override void OnCloudAgentSettingsChanged(CloudSettingsChangedEventArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            // Settings unrelated to the heartbeat are ignored and are not passed to the base
            // handler. A new interval takes effect at the next reschedule, not on the tick already
            // waiting.
            if (!args.AnySettingChanged(IntervalMinutesSetting, TimeoutMinutesSetting))
            {
                return;
            }

            ConfigureHeartbeat();
            base.OnCloudAgentSettingsChanged(args);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void ProcessHeartbeat(object state)
        {
            if (_disposed)
            {
                return;
            }

            try
            {
                if (ConnectionAlive)
                {
                    // The age check runs only once the sender reports at least one sent message.
                    if (ShouldCheckHeartbeatStatus)
                    {
                        CloudLog.WriteVerbose(LOG_TARGET, $"Heartbeat status: Queued={_sender.MessagesSent}; Confirmed={_sender.MessagesConfirmed}; Age={ConfirmedMessageAge:g}");
                        if (ConfirmedMessageAge > MaximumConfirmationAge)
                        {
                            ConnectionAlive = false;
                            // Raised at most once per instance, because ConnectionAlive is cleared
                            // first and nothing after construction sets it back.
                            ConnectionFailed?.Invoke(this, new EventArgs());
                        }
                    }

                    if (ConnectionAlive)
                    {
                        SendHeartbeatMessage();
                    }
                }
            }
            catch (Exception e)
            {
                _singleLogger.WriteWarning($"Problem processing heartbeat: {e.Message}", e);
            }
            finally
            {
                try
                {
                    // The disposed check and the caught ObjectDisposedException together cover
                    // Dispose running between the check and Change.
                    if (!_disposed)
                    {
                        _timer.Change(TimeSpan.FromMinutes(_intervalMinutes), Timeout.InfiniteTimeSpan);
                    }
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }

        /// <summary>
        /// With nothing sent the age is zero. With sends but no confirmations, it is the time since
        /// start; otherwise it is the time since the last confirmation. For example, a heartbeat
        /// started 70 minutes ago with 3 sent and none confirmed gives an age of 70 minutes, which
        /// exceeds a 60-minute limit.
        /// </summary>
        private TimeSpan ConfirmedMessageAge => _sender.MessagesConfirmed == 0 ?
            (_sender.MessagesSent == 0 ? TimeSpan.Zero : DateTime.UtcNow - StartTimeUtc) :
            DateTime.UtcNow - _sender.LastConfirmTime;

        private bool ShouldCheckHeartbeatStatus => _sender.MessagesSent > 0;

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void SendHeartbeatMessage()
        {
            try
            {
                CloudLog.WriteVerbose(LOG_TARGET, $"Sending connection heartbeat with sequence: {NextSequence}.");

                // The post-increment numbers the first heartbeat 0 and advances the sequence even
                // if Send then throws.
                var message = new CloudHeartbeatMessage()
                {
                    Sequence = NextSequence++,
                    IntervalMinutes = _intervalMinutes,
                    StartTime = StartTimeUtc.FormatTimestamp(),
                    TriggerAction = TriggerAction,
                };

                AddLogDetails(message);
                _sender.Send(message);

                _singleLogger.Reset();
            }
            catch (Exception e)
            {
                _singleLogger.Write(CloudLogPriority.Important, $"Could not send heartbeat message: {e.Message}", e);
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private static void AddLogDetails(CloudHeartbeatMessage message)
        {
            if (message == null)
            {
                return;
            }

            // Any failure while collecting log details is swallowed, so the heartbeat is still
            // sent without them. The counts use the invariant culture.
            try
            {
                message.LogEntries = CloudLog.ReadLogEntryCache();
                message.Properties["LogErrorCount"] = CloudLog.ErrorCount.ToString(System.Globalization.CultureInfo.InvariantCulture);
                message.Properties["LogWarningCount"] = CloudLog.WarningCount.ToString(System.Globalization.CultureInfo.InvariantCulture);
                message.Properties["LogInformationCount"] = CloudLog.InformationCount.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
            }
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            // Logs NextSequence - 1, the last sequence number assigned, which is -1 if none was
            // assigned.
            CloudLog.WriteVerbose(LOG_TARGET, $"Shutting down connection heartbeat ({NextSequence - 1}).");
            // Set before the timer is disposed, so a tick already in progress skips rescheduling.
            _disposed = true;
            _timer.Dispose();
        }
    }
}
