/*
 * Bundles time-series payloads into larger data messages before sending. Messages with a
 * correlation id or too large to bundle go straight out through the base send. Other messages are
 * merged per tag into one pending message. The pending bundle is sent early when the next payload
 * would push its estimated size past TelemetryTargetBytes, when the collection timer fires, or on
 * Flush. All pending state is guarded by _sendLock, since the timer callback runs on a thread-pool
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using DraveDex.Cloud.Core.Configuration;
using DraveDex.Cloud.Core.Models;

namespace DraveDex.Cloud.Core.Transport
{
    /// <summary>
    /// A transport controller that understand the timeseries content type and can
    /// manage sending multiple timeseries payloads in a single (or few, as needed)
    /// messages.
    /// </summary>
    /// <remarks>
    /// Controllers are not thread safe, the transport controller manager global
    /// lock should be held when calling controller methods.
    /// </remarks>
    public sealed class TimeSeriesTransportController : DataMessageTransportController<CloudDataMessage>, IDisposable
    {
        private const string LOG_TARGET = "Time Series Collector";

        /// <summary>
        /// Pending is defined by the per-tag dictionary; it and the pending message are emptied
        /// together in SendCollectedData.
        /// </summary>
        public override bool IsCollectionPending => _pendingPayloads.Count > 0;
        public override int CollectionSize => GetEstimatedSize();

        /// <summary>
        /// Keyed by Tag; each value is the same instance stored in _pendingDataMessage.Payload, so
        /// readings added here appear in the outgoing message.
        /// </summary>
        private readonly Dictionary<string, TimeSeriesPayload> _pendingPayloads = new Dictionary<string, TimeSeriesPayload>();
        private readonly object _sendLock = new object();
        private double _largestPendingReading;
        private readonly TimeSeriesSizeEstimator _estimator;
        private readonly Timer _collectionTimer;
        private CloudDataMessage _pendingDataMessage;
        /// <summary>
        /// Counts incoming payloads, not tags: three payloads for tag A and one for B leave two
        /// entries but a count of 4, shown as "Bundled (4)".
        /// </summary>
        private int _collectedPayloadCount;
        private bool _disposed;

        public TimeSeriesTransportController(IMessageTransport transporter)
            : base(transporter)
        {
            _estimator = new TimeSeriesSizeEstimator();
            _collectionTimer = new Timer(CollectionTimeoutExpired, default(object), Timeout.Infinite, Timeout.Infinite);
        }

        public override string ContentType => "TimeSeries";

        protected override bool IsCollectionSupported => true;

        protected override void SendMessage(CloudDataMessage message)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));

            // If this is a definitive message, immediately send it to indicate
            // the current state, do not collect it.
            if (message.HasCorrelationId())
            {
                base.SendMessage(message);
                return;
            }

            var estimatedSize = _estimator.EstimateMessageSize(message.Payload);

            // A message whose own estimate already exceeds the target could never fit in a bundle,
            // so it is sent as-is.
            if (estimatedSize > TelemetryTargetBytes || estimatedSize > TelemetryMaximumSize)
            {
                base.SendMessage(message);
                return;
            }

            CollectTimeSeriesPayloads(message.Payload);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void CollectionTimeoutExpired(object state)
        {
            try
            {
                // Runs on a timer thread; failures are logged so an exception cannot escape the
                // callback.
                SendCollectedData();
            }
            catch (Exception ex)
            {
                CloudLog.WriteInformation(LOG_TARGET, $"Could not send collected data: {ex.Message}", ex);
            }
        }

        private void CollectTimeSeriesPayloads(IEnumerable<TimeSeriesPayload> payloads)
        {
            if (payloads == null)
                return;

            lock (_sendLock)
            {
                foreach (TimeSeriesPayload payload in payloads)
                {
                    // Checks the size with the next payload included, so the bundle is sent before
                    // it would exceed the target and this payload starts a new bundle.
                    if (ShouldSendCollectedData(payload))
                        SendCollectedData();

                    AddPendingPayload(payload);
                }

                // Restarting the timer on every call means a bundle waits CollectionTimeout after
                // the most recent collection unless size forces it out sooner.
                SetTimer(CollectionTimeout);
            }
        }

        private void AddPendingPayload(TimeSeriesPayload payload)
        {
            if (_pendingDataMessage == null)
                _pendingDataMessage = new CloudDataMessage();

            // The first payload for a tag creates a merged entry that is registered both in the
            // dictionary and in the pending message.
            if (!_pendingPayloads.TryGetValue(payload.Tag, out TimeSeriesPayload collectedPayload))
            {
                collectedPayload = new TimeSeriesPayload() { Tag = payload.Tag };
                _pendingPayloads.Add(payload.Tag, collectedPayload);
                _pendingDataMessage.Payload.Add(collectedPayload);
            }

            foreach (var reading in payload.Readings)
            {
                // Tracks the largest reading value, which is passed to the estimator alongside the
                // payloads.
                TimeSeriesSizeEstimator.TrackLargestReading(ref _largestPendingReading, reading);
                collectedPayload.Readings.Add(reading);
            }

            _collectedPayloadCount++;
        }

        private bool ShouldSendCollectedData(TimeSeriesPayload nextPayload = null)
        {
            var estimatedSize = GetEstimatedSize(nextPayload);

            return estimatedSize > TelemetryTargetBytes;
        }

        private int GetEstimatedSize(TimeSeriesPayload nextPayload = null)
        {
            // Estimates the pending payloads plus the candidate, using the largest reading seen so
            // far.
            IEnumerable<TimeSeriesPayload> nextPayloads = _pendingPayloads.Values.Concat(new[] { nextPayload });
            return _estimator.EstimateMessageSize(nextPayloads, _largestPendingReading);
        }

        private void SendCollectedData()
        {
            lock (_sendLock)
            {
                // Also entered from CollectTimeSeriesPayloads and Flush while they hold _sendLock;
                // the lock is reentrant, so this does not deadlock.
                if (_pendingPayloads.Count == 0)
                    return;

                _pendingDataMessage.TriggerAction = $"Bundled ({_collectedPayloadCount})";
                base.SendMessage(_pendingDataMessage);

                // State is reset only after the base send returns, so a throwing send leaves the
                // bundle pending for a later attempt.
                _pendingPayloads.Clear();
                _pendingDataMessage = null;
                _collectedPayloadCount = 0;
                _largestPendingReading = 0;

                SetTimer(Timeout.InfiniteTimeSpan);
            }
        }

        private void SetTimer(TimeSpan duration)
        {
            // A disposed Timer throws on Change, so timer updates stop once Dispose has run.
            if (_disposed)
                return;

            _collectionTimer.Change(duration, Timeout.InfiniteTimeSpan);
        }

        public override void Flush()
        {
            lock (_sendLock)
            {
                CloudLog.WriteVerbose(LOG_TARGET, $"Flushing time series with {_pendingPayloads.Count} pending payloads.");
                SendCollectedData();
            }

            base.Flush();
        }

        public void Dispose()
        {
            // Does not send pending data; Flush must run first for collected readings to go out.
            _disposed = true;
            _collectionTimer.Dispose();
        }
    }
}
