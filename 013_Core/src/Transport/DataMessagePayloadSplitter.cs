/*
 * Splits time-series data messages into parts whose size is counted in readings, supplying the
 * hooks MessagePayloadSplitterBase calls. Each payload with more readings than ItemLimit is cut
 * into consecutive pieces that keep its Tag. Counting sums readings across all payloads.
 * AddPayload fills an empty message first, then starts a fresh message for each further payload,
 * copying the correlation id and trigger action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DraveDex.Cloud.Core.Models;

namespace DraveDex.Cloud.Core.Transport
{
    public class DataMessagePayloadSplitter : MessagePayloadSplitterBase<CloudDataMessage, TimeSeriesPayload>
    {
        public string Tag { get; private set; }

        /// <summary>
        /// Passes 4500 to the base along with the correlation id and trigger action; the shorter
        /// constructors chain here with nulls for the values they omit.
        /// </summary>
        public DataMessagePayloadSplitter(string correlationId, string triggerAction, string tag)
            : base(4500, correlationId, triggerAction)
        {
            Tag = tag;
        }

        public DataMessagePayloadSplitter() : this(null, null, null) { }
        public DataMessagePayloadSplitter(string correlationId, string triggerAction) : this(correlationId, triggerAction, null) { }

        protected override CloudDataMessage AddPayload(CloudDataMessage message, TimeSeriesPayload payloadItem)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));

            if (payloadItem == null)
                throw new ArgumentNullException(nameof(payloadItem));

            // If this is the first payload to add, just use the message provided
            CloudDataMessage item2Return = message.Payload.Count == 0 ? message : new CloudDataMessage { CorrelationId = message.CorrelationId, TriggerAction = message.TriggerAction };

            // When the given message already holds a payload, this adds to the new copy instead,
            // leaving the original message with its single payload.
            item2Return.Payload.Add(payloadItem);

            return item2Return;
        }

        protected override IEnumerable<TimeSeriesPayload> IteratePayloads(CloudDataMessage input)
        {
            if (input == null)
                throw new ArgumentNullException(nameof(input));

            return IteratePayloads(input.Payload);
        }

        protected override IEnumerable<TimeSeriesPayload> IteratePayloads(IEnumerable<TimeSeriesPayload> payloadItems)
        {
            if (payloadItems == null)
                throw new ArgumentNullException(nameof(payloadItems));

            // Payloads within ItemLimit pass through as the original instance; only larger ones
            // are copied into new TimeSeriesPayload objects.
            foreach (TimeSeriesPayload payload in payloadItems)
            {
                // Avoid creating a new instance if we don't need to split this payload.
                if (payload.Readings.Count <= ItemLimit)
                {
                    yield return payload;
                    continue;
                }

                // Each piece keeps only the Tag; with an ItemLimit of 4500, a payload of 9,001
                // readings yields 4500, 4500 and 1.
                var splitPayload = new TimeSeriesPayload() { Tag = payload.Tag };

                foreach (var reading in payload.Readings)
                {
                    splitPayload.Readings.Add(reading);

                    if (splitPayload.Readings.Count >= ItemLimit)
                    {
                        yield return splitPayload;
                        splitPayload = new TimeSeriesPayload() { Tag = payload.Tag };
                    }
                }

                // Emits the leftover readings; with no leftover, such as exactly 9,000 readings,
                // nothing more is yielded.
                if (splitPayload.Readings.Count > 0)
                    yield return splitPayload;
            }
        }

        protected override int GetCurrentItemCount(CloudDataMessage input)
        {
            if (input == null)
                throw new ArgumentNullException(nameof(input));

            // A null payload list gives zero, and a payload with null Readings adds zero to the
            // sum.
            if (input.Payload == null)
                return 0;

            // Limit is constructed as the # of readings, not # of payloads
            return input.Payload.Sum(p => p.Readings?.Count ?? 0);
        }
    }
}
