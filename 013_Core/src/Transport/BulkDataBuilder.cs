/*
 * Builds one cloud response message for a bulk data request: GetResponse parses the request's
 * start and end times, picks a payload kind from the request's content type, asks the subclass for
 * that kind of data and wraps it in the matching message type. Subclasses supply the five abstract
 * getters and may read StartTimeUtc and EndTimeUtc from them, because GetResponse sets both before
 * the switch runs. A null from a getter, or an unrecognised content type, makes GetResponse return
 * null; any other result is stamped with the correlation id and counted in MessageCount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using DraveDex.Cloud.Core.Commands;
using DraveDex.Cloud.Core.Models;

namespace DraveDex.Cloud.Core.Transport
{
    public abstract class BulkDataBuilder
    {
        public string CorrelationId { get; set; }
        protected BulkDataRequest Request { get; }

        public DateTime StartTimeUtc { get; private set; }

        public DateTime EndTimeUtc { get; private set; }

        public int MessageCount { get; private set; }

        /// <summary>
        /// A getter returning null means no message is produced; an empty sequence still yields a
        /// message with an empty payload.
        /// </summary>
        protected abstract IEnumerable<EventPayload> GetEvents();

        protected abstract IEnumerable<WaveformPayload> GetWaveforms();

        protected abstract IEnumerable<SourceSettingsPayload> GetSourceSettings();

        protected abstract IEnumerable<BurstRmsPayload> GetBurstData();

        protected abstract TimeSeriesPayload GetTimeSeries();

        protected BulkDataBuilder(BulkDataRequest request, string correlationId)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            CorrelationId = correlationId;
            Request = request;
            // Both times stay DateTime.MinValue until GetResponse has parsed the request.
            StartTimeUtc = DateTime.MinValue;
            EndTimeUtc = DateTime.MinValue;
        }

        public CloudAgentMessage GetResponse()
        {
            // A start or end value that does not parse throws FormatException here, before any
            // getter runs.
            StartTimeUtc = GetDateTime(Request.StartTime, nameof(Request.StartTime));

            EndTimeUtc = GetDateTime(Request.EndTime, nameof(Request.EndTime));

            CloudAgentMessage result;

            // Matching is ordinal and case-sensitive, so "timeseries" falls to the default branch
            // and GetResponse returns null.
            switch (Request.ContentType)
            {
                case "TimeSeries":
                    result = GetTimeSeriesResponse();
                    break;

                case "Waveform":
                    result = GetWaveformResponse();
                    break;

                case "Event":
                    result = GetEventResponse();
                    break;

                case "SourceSettings":
                    result = GetSourceSettingsResponse();
                    break;

                case "BurstRms":
                    result = GetBurstRmsResponse();
                    break;

                default:
                    result = null;
                    break;
            }

            UpdateMessageProperties(result);

            return result;
        }

        private void UpdateMessageProperties(CloudAgentMessage message)
        {
            if (message == null)
                return;

            message.CorrelationId = CorrelationId;
            message.TriggerAction = "BulkDataRequest";
            // Counts across every GetResponse call on this instance, not per call; ToString
            // reports this running total.
            MessageCount++;
        }

        private CloudDataMessage GetTimeSeriesResponse()
        {
            var ts = GetTimeSeries();

            // The collection initializer adds ts to the Payload list the new message already holds
            // rather than replacing that list.
            return ts == null ? null : new CloudDataMessage
            {
                Payload = { ts }
            };
        }

        private CloudWaveformMessage GetWaveformResponse()
        {
            var waveforms = GetWaveforms();

            // ToList enumerates the subclass sequence once here, so a lazily built query runs at
            // this point.
            return waveforms == null ? null : new CloudWaveformMessage
            {
                Payload = waveforms.ToList()
            };
        }

        private CloudEventMessage GetEventResponse()
        {
            var events = GetEvents();

            return events == null ? null : new CloudEventMessage
            {
                Payload = events.ToList()
            };
        }

        private CloudSourceSettingsMessage GetSourceSettingsResponse()
        {
            var sourceSettings = GetSourceSettings();

            return sourceSettings == null ? null : new CloudSourceSettingsMessage
            {
                Payload = sourceSettings.ToList()
            };
        }

        private CloudBurstRmsMessage GetBurstRmsResponse()
        {
            var burstData = GetBurstData();

            return burstData == null ? null : new CloudBurstRmsMessage
            {
                Payload = burstData.ToList()
            };
        }

        private static DateTime GetDateTime(string timeValue, string timeName)
        {
            if (!DateTime.TryParse(timeValue, out var dt))
            {
                throw new FormatException($"The value for {timeName} was not in a valid date time format: {timeValue}");
            }

            // SpecifyKind only relabels the parsed value as UTC; the clock reading is kept, so a
            // string parsed as local time is not shifted.
            return DateTime.SpecifyKind(dt, DateTimeKind.Utc);
        }

        public override string ToString()
        {
            return $"Bulk data: {Request} in {MessageCount} messages.";
        }
    }
}
