/*
 * Splits burst-RMS messages into parts sized by readings rather than payloads, supplying the
 * type-specific hooks that MessagePayloadSplitterBase calls. IteratePayloads breaks any payload
 * with more readings than ItemLimit into pieces that keep its Tag and TriggerTime.
 * GetCurrentItemCount reports a message's total readings. AddPayload puts a payload into an empty
 * message, or into a new message that copies the correlation id and trigger action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DraveDex.Cloud.Core.Models;

namespace DraveDex.Cloud.Core.Transport
{
    public class BulkRmsMessageSplitter : MessagePayloadSplitterBase<CloudBurstRmsMessage, BurstRmsPayload>
    {

        /// <summary>
        /// Both constructors pass 4500 to the base; the second also passes the correlation id and
        /// trigger action that split messages carry.
        /// </summary>
        public BulkRmsMessageSplitter()
            : base(4500)
        { }

        public BulkRmsMessageSplitter(string correlationId, string triggerAction)
            :base(4500, correlationId, triggerAction)
        { }

        protected override CloudBurstRmsMessage AddPayload(CloudBurstRmsMessage message, BurstRmsPayload payloadItem)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));

            if (payloadItem == null)
                throw new ArgumentNullException(nameof(payloadItem));

            // If this is the first payload to add, just use the message provided
            CloudBurstRmsMessage item2Return = message.Payload.Count == 0 ? message : new CloudBurstRmsMessage { CorrelationId = message.CorrelationId, TriggerAction = message.TriggerAction };

            // An empty message takes the payload itself; a non-empty message is left untouched and
            // the payload starts a new message, so callers must use the returned instance.
            item2Return.Payload.Add(payloadItem);

            return item2Return;
        }

        protected override IEnumerable<BurstRmsPayload> IteratePayloads(CloudBurstRmsMessage input)
        {
            if (input == null)
                throw new ArgumentNullException(nameof(input));

            return IteratePayloads(input.Payload);
        }

        protected override IEnumerable<BurstRmsPayload> IteratePayloads(IEnumerable<BurstRmsPayload> payloadItems)
        {
            if (payloadItems == null)
                throw new ArgumentNullException(nameof(payloadItems));

            // Payloads at or under ItemLimit are yielded as the same instance, so the output can
            // share objects with the input message.
            foreach (BurstRmsPayload payload in payloadItems)
            {
                // Avoid creating a new instance if we don't need to split this payload.
                if (payload.Readings.Count <= ItemLimit)
                {
                    yield return payload;
                    continue;
                }

                // Oversized payloads are cut in order: with an ItemLimit of 4500, 10,000 readings
                // become pieces of 4500, 4500 and 1000.
                var splitPayload = new BurstRmsPayload() { Tag = payload.Tag, TriggerTime = payload.TriggerTime };

                foreach (var reading in payload.Readings)
                {
                    splitPayload.Readings.Add(reading);

                    if (splitPayload.Readings.Count >= ItemLimit)
                    {
                        yield return splitPayload;
                        splitPayload = new BurstRmsPayload() { Tag = payload.Tag, TriggerTime = payload.TriggerTime };
                    }
                }

                // Yields the remainder; this is skipped when the count is an exact multiple of
                // ItemLimit, since the loop already emitted the last full piece.
                if (splitPayload.Readings.Count > 0)
                    yield return splitPayload;
            }
        }
        
        protected override int GetCurrentItemCount(CloudBurstRmsMessage input)
        {
            if (input == null)
                throw new ArgumentNullException(nameof(input));

            // A null payload list counts as zero readings, as does any payload whose Readings is
            // null.
            if (input.Payload == null)
                return 0;

            // Limit is constructed as the # of readings, not # of payloads
            return input.Payload.Sum(p => p.Readings?.Count ?? 0);
        }
    }
}
