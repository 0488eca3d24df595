/*
 * Base for senders that put two checks in front of every outgoing message: cloud services must be
 * active according to a registration monitor, and the extraction profile must request the tag.
 * Only then does it pass the message to the subclass's SendMessage. The reading overloads wrap
 * each allowed reading in a TimeSeriesPayload inside a CloudDataMessage. The list overloads put
 * all allowed tags in one message keyed by source name and send nothing when none pass. Active
 * mirrors the monitor and changes only when the monitor's state flips. Disposing releases the
 * monitor and the extraction profile.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using ValreNex.SystemLog;
using PowerMonitoring.LogSubsystem.Pipeline;
using DraveDex.Cloud.Core.ExtractionProfile;
using DraveDex.Cloud.Core.Models;

namespace DraveDex.Cloud.Agent.Pme
{
    /// <summary>
    /// <para>
    /// A checker that summarizes the logic used to decide whether
    /// or not to send a value upstream.
    /// </para>
    ///
    /// <para>
    /// This class pulls operating state out of the following conditions:
    /// <list type="bullet">
    /// 
    ///  <item>
    ///   Is cloud services activated, and available/configured?
    ///  </item>
    ///  <item>
    ///   Is the extraction tag marked as active in the exProfile?
    ///  </item>
    ///  
    /// </list>
    /// </para>
    /// </summary>
    public abstract class ValueSender : IValueSender, IDisposable
    {
        private const string LOG_TARGET = "Cloud Agent";

        private readonly IExtractionProfile _exProfile;

        #region [ Constructors ]

        protected ValueSender(IExtractionProfile extractionProfile)
        {
            // CanSend reads the profile on every send, so a missing profile is rejected up front.
            if (extractionProfile == null)
                throw new ArgumentNullException(nameof(extractionProfile));

            _exProfile = extractionProfile;
            Monitor = new RegistrationMonitor();
            // Active is set from the monitor before subscribing, so the first change event is
            // compared with the state at construction.
            Active = Monitor.IsCloudServicesActive;
            Monitor.ActiveStateChanged += MonitorActiveStateChanged;
        }

        #endregion
       
        private void MonitorActiveStateChanged(object sender, EventArgs e)
        {
            // ActiveStateChanged fires only when the monitor's state differs from the cached
            // Active. RegistrationStateChanged still runs on every monitor event, so subclasses
            // see each notification.
            if (Monitor.IsCloudServicesActive != Active)
            {
                Active = Monitor.IsCloudServicesActive;
                ActiveStateChanged?.Invoke(this, new EventArgs());
            }

            RegistrationStateChanged();
        }

        protected IRegistrationMonitor Monitor { get; }
        
        protected abstract void SendMessage(string dataKey, DateTime timestampUtc, CloudAgentMessage dataMessage);
        
        protected virtual void RegistrationStateChanged()
        {
        }

        /// <summary>
        ///  Sends a single reading if its tag can be sent, given agent status
        ///  and the extraction profile.
        ///
        /// Called by the data processor to send a changed value.
        /// </summary>
        public void Send(string sourceName, DateTime timestampUtc, string measurement, double value)
        {
            // The single reading is sent under its tag key, while the list overloads use the
            // source name as the data key.
            PmeExtractTag tag = new PmeExtractTag(sourceName, measurement);

            if (!CanSend(tag))
                return;
            
            CloudDataMessage message = new CloudDataMessage();
            message.Payload.Add(new TimeSeriesPayload
            {
                Tag = tag.Key,
                Readings = { new TimeSeriesReading(timestampUtc, value) }
            });

            Logger.Write(LogPriority.Debug, LOG_TARGET, LogCategory.Supporting, $"Reading {tag.Key} will be sent.");
            SendMessage(tag.Key, timestampUtc, message);
        }

        /// <summary>
        ///  Sends those readings of a collection whose tags can be sent, given agent status
        ///  and the extraction profile.
        /// </summary>
        public void Send(string sourceName, DateTime timestampUtc, IList<string> measurements, IList<double> values)
        {
            if (string.IsNullOrWhiteSpace(sourceName))
                throw new ArgumentNullException(nameof(sourceName));

            if (measurements == null)
                throw new ArgumentNullException(nameof(measurements));

            if (values == null)
                throw new ArgumentNullException(nameof(values));

            if (measurements.Count != values.Count)
                throw new ArgumentException("Measurements and values must have the same number of entries.");

            if (measurements.Count == 0)
                return;

            CloudDataMessage cloudMessage = new CloudDataMessage();

            // Measurements and values are paired by index. For example, measurements [A, B] with
            // values [1.5, 2.0], where only B is requested, give one payload for B carrying 2.0.
            for (int i = 0; i < measurements.Count; i++)
            {
                PmeExtractTag tag = new PmeExtractTag(sourceName, measurements[i]);

                if (!CanSend(tag))
                    continue;

                cloudMessage.Payload.Add(new TimeSeriesPayload
                {
                    Tag = tag.Key,
                    Readings = { new TimeSeriesReading(timestampUtc, values[i]) }
                });
            }

            // When no tag passes CanSend, no message is sent, rather than an empty one.
            if (cloudMessage.Payload.Count == 0)
                return;

            SendMessage(sourceName, timestampUtc, cloudMessage);
        }

        /// <summary>
        ///  Sends those recorder values whose tags can be sent, given agent status
        ///  and the extraction profile.
        /// </summary>
        public void Send(string sourceName, DateTime timestampUtc, IList<RecorderValue> values)
        {
            if (string.IsNullOrWhiteSpace(sourceName))
                throw new ArgumentNullException(nameof(sourceName));

            if (values == null)
                throw new ArgumentNullException(nameof(values));
            
            // Unlike the list overload there is no count check here: an empty list adds no
            // payloads and is stopped by the check below.
            CloudDataMessage cloudMessage = new CloudDataMessage();

            foreach (RecorderValue value in values)
            {
                PmeExtractTag tag = new PmeExtractTag(sourceName, value.Measurement);

                if (!CanSend(tag))
                    continue;

                cloudMessage.Payload.Add(new TimeSeriesPayload
                {
                    Tag = tag.Key,
                    Readings = { new TimeSeriesReading(timestampUtc, value.Value) }
                });
            }

            if (cloudMessage.Payload.Count == 0)
                return;

            SendMessage(sourceName, timestampUtc, cloudMessage);
        }

        /// <summary>
        /// The ready-made message is sent as is. Only its one tag is checked, so readings inside
        /// the message are not filtered one by one.
        /// </summary>
        public void Send(IExtractTag tag, DateTime timestampUtc, CloudAgentMessage dataMessage)
        {
            if (tag == null)
                throw new ArgumentNullException(nameof(tag));

            if (dataMessage == null)
                throw new ArgumentNullException(nameof(dataMessage));

            if (!CanSend(tag))
                return;

            SendMessage(tag.Key, timestampUtc, dataMessage);
        }
        
        public bool Active { get; private set; }

        public event EventHandler ActiveStateChanged;

        protected static string SerializeReading(CloudAgentMessage dataMessage)
        {
            return JsonConvert.SerializeObject(dataMessage);
        }

        protected bool CanSend(IExtractTag tag)
        {
            bool shouldSend = false;

            // The profile is consulted only while cloud services are active. The monitor is read
            // directly rather than through the cached Active.
            if (Monitor.IsCloudServicesActive)
                shouldSend = _exProfile.IsRequested(tag);

            return shouldSend;
        }

        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "<Monitor>k__BackingField")]
        protected virtual void Dispose(bool disposing)
        {
            // When called with false, nothing is released.
            if (!disposing)
                return;

            ((IDisposable)Monitor).Dispose();
            // The sender takes over the extraction profile it was given and disposes it here when
            // it is disposable.
            _exProfile.DisposeIfDisposable();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
