/*
 * Splits event messages by number of events, with 500 passed to the base as the limit. Events are
 * counted and iterated as whole payloads, never divided. Every added event goes into the message
 * it is given.
 */
using System;
using System.Collections.Generic;
using DraveDex.Cloud.Core.Models;

namespace DraveDex.Cloud.Core.Transport
{
    public class EventMessagePayloadSplitter : MessagePayloadSplitterBase<CloudEventMessage, EventPayload>
    {

        public EventMessagePayloadSplitter()
            : base(500)
        { }

        public EventMessagePayloadSplitter(string correlationId, string triggerAction)
            :base(500, correlationId, triggerAction)
        { }

        protected override CloudEventMessage AddPayload(CloudEventMessage message, EventPayload payloadItem)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));
    
            if (payloadItem == null)
                throw new ArgumentNullException(nameof(payloadItem));

            // Creates the list on first use so the first event can be added to a message whose
            // Payload is null.
            if (message.Payload == null)
                message.Payload = new List<EventPayload>();

            message.Payload.Add(payloadItem);

            return message;
        }

        protected override IEnumerable<EventPayload> IteratePayloads(CloudEventMessage input)
        {
            if (input == null)
                throw new ArgumentNullException(nameof(input));

            // Returns the message's own list, so single events are never split.
            return input.Payload;
        }

        protected override int GetCurrentItemCount(CloudEventMessage input)
        {
            if (input == null)
                throw new ArgumentNullException(nameof(input));

            if (input.Payload == null)
                return 0;

            // Each event counts as one item, unlike the reading counts used by the time-series
            // splitters.
            return input.Payload.Count;
        }
    }
}
