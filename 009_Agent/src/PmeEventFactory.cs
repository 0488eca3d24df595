/*
 * Turns device event-log fields into EventPayload objects tagged with their source's event-log
 * tag. Callers that pass separate fields go through CreateEventRecord, which always builds the six
 * fixed keys, so their payloads skip validation. Callers that supply their own dictionary have it
 * checked for exactly those six keys first.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using PowerMonitoring.LogSubsystem.Pipeline;
using DraveDex.Cloud.Core.Models;

namespace DraveDex.Cloud.Agent.Pme
{
    public static class PmeEventFactory
    {
        public const string EventSchema = "PME-EVENT-1.0";

        public static PmeExtractTag GetEventTag(string sourceName)
        {
            return new PmeExtractTag(sourceName, PmeExtractTag.EventLogMeasurement);
        }

        /// <summary>
        /// Passes false to skip validation, since CreateEventRecord already guarantees the six
        /// keys.
        /// </summary>
        public static EventPayload Create(string sourceName, System.DateTime timestampUtc,
            object priority, object cause, object causeValue, object effect, 
            object effectValue, object type)
        {
            IDictionary<string, object> properties = CreateEventRecord(priority, cause, causeValue,
                effect, effectValue, type);
            return CreateEventPayload(sourceName, timestampUtc, properties, false);
        }

        public static EventPayload Create(string sourceName, System.DateTime timestampUtc, 
            IDictionary<string, object> properties)
        {
            return CreateEventPayload(sourceName, timestampUtc, properties);
        }

        /// <summary>
        /// Throws on a null entry and maps the entry's value fields onto the field-by-field
        /// overload, with CauseIon and EffectIon used as cause and effect.
        /// </summary>
        public static EventPayload Create(EventLogData eventLogData)
        {
            if (eventLogData == null)
            {
                throw new System.ArgumentNullException("eventLogData");
            }
            EventValue value = eventLogData.Value;
            return PmeEventFactory.Create(eventLogData.SourceName, eventLogData.TimestampUtc,
                value.Priority, value.CauseIon, value.CauseValue, value.EffectIon, value.EffectValue, value.EventType);
        }

        /// <summary>
        /// Priority, cause, effect and type are stored as strings, with null staying null. The two
        /// value entries keep their original objects. The read-only wrapper stops consumers from
        /// adding or removing keys.
        /// </summary>
        public static IDictionary<string, object> CreateEventRecord(object priority, object cause,
            object causeValue, object effect, object effectValue, object type)
        {
            // ToString handles unknown enum types, but not null
            string priorityAsString = priority == null ? null : priority.ToString();
            string causeValueAsString = cause == null ? null : cause.ToString();
            string effectValueAsString = effect == null ? null : effect.ToString();
            string typeAsString = type == null ? null : type.ToString();
            
            return new ReadOnlyDictionary<string, object>(new Dictionary<string, object>
            {
                {"priority", priorityAsString}, {"cause", causeValueAsString},
                {"cause-value", causeValue}, {"effect", effectValueAsString}, {"effect-value", effectValue},
                {"type", typeAsString}
            });
        }

        /// <summary>
        /// The tag key has the form "Device Event Log@source", and GetEventTag throws
        /// ArgumentNullException for a blank source name. Validation runs unless the caller passes
        /// false.
        /// </summary>
        private static EventPayload CreateEventPayload(string sourceName, System.DateTime timestampUtc, 
            IDictionary<string, object> properties, bool validateProperties = true)
        {
            if (validateProperties)
            {
                ValidatePropertyDictionary(properties);
            }
            return new EventPayload
            {
                Tag = GetEventTag(sourceName).Key,
                Schema = PmeEventFactory.EventSchema,
                Timestamp = timestampUtc.FormatTimestamp(),
                Properties = properties
            };
        }

        private static void ValidatePropertyDictionary(IDictionary<string, object> properties)
        {
            if (properties == null)
            {
                throw new System.ArgumentNullException("properties");
            }
            // The count and key checks together demand exactly these six keys. The count alone
            // would accept six wrong keys, and the keys alone would accept extra ones.
            if (properties.Count != 6)
            {
                throw new System.ArgumentException(
                    "PME event properties must have the following entries: priority, cause, cause-value, effect, effect-value, type.", "properties");
            }
            string[] neededKeys = new[] {"priority", "cause", "cause-value", "effect", "effect-value", "type"};
            foreach (string key in neededKeys)
            {
                if (!properties.ContainsKey(key))
                {
                    throw new System.ArgumentException(
                        "PME event properties must have the following entries: priority, cause, cause-value, effect, effect-value, type.", "properties");
                }
            }
        }
    }
}
