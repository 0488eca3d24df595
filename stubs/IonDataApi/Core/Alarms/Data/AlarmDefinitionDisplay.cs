// Stand-in for the maker's IonDataApi library: an alarm definition as the alarm viewer's alarm summary shows it
// (returned as JSON): its source, type, cause and effect, priority, and a summary of its alarms (occurrences, how many
// are not acknowledged, whether one is active, first and last occurrence).
using System;
using System.Collections.Generic;
using System.Linq;
using IonDataApi.Core.IonSources;
using IonDataApi.Core.RawEvents.Data;

namespace IonDataApi.Core.Alarms.Data
{
    public class AlarmDefinitionDisplay
    {
        public int Id { get; set; }

        public int? SourceId { get; set; }

        /// <summary>The source's system name.</summary>
        public string SourceName { get; set; }

        public string SourceDisplayName { get; set; }

        /// <summary>The alarm type of its alarms.</summary>
        public string Type { get; set; }

        public string TypeDisplayName { get; set; }

        /// <summary>The measurement that causes it.</summary>
        public string Cause { get; set; }

        public string Effect { get; set; }

        /// <summary>Its name: its effect as shown, else its cause, else its type's name.</summary>
        public string DisplayName { get; set; }

        public int Priority { get; set; }

        /// <summary>How many alarms it had.</summary>
        public int Occurrences { get; set; }

        /// <summary>How many of them are not acknowledged.</summary>
        public int UnacknowledgedCount { get; set; }

        /// <summary>True when all its alarms are acknowledged.</summary>
        public bool IsAcknowledged { get; set; }

        /// <summary>True when one of its alarms is active.</summary>
        public bool IsActive { get; set; }

        /// <summary>Start of its first alarm; null when it had none.</summary>
        public DateTime? FirstOccurrenceUtc { get; set; }

        /// <summary>Start of its last alarm; null when it had none.</summary>
        public DateTime? LastOccurrenceUtc { get; set; }

        internal static AlarmDefinitionDisplay Create(AlarmDefinition definition, StoreView view)
        {
            IonSource source = definition.Source;
            IReadOnlyList<Alarm> alarms = view.AlarmsOf(definition);
            string cause = RawEventFactory.GetProcessedIONString(definition.MeasurementName);
            string effect = RawEventFactory.GetProcessedIONString(definition.Effect);
            string typeName = ClassificationLocalizationFactory.Instance.GetAlarmTypeDisplayName(definition.Type);
            int unacknowledged = alarms.Count(a => !view.IsAcknowledged(a));
            return new AlarmDefinitionDisplay
            {
                Id = definition.Id,
                SourceId = source?.SourceId,
                SourceName = source?.SystemName ?? definition.SourceSystemName,
                SourceDisplayName = StoreView.DisplayNameOf(source) ?? definition.SourceSystemName,
                Type = definition.Type,
                TypeDisplayName = typeName,
                Cause = cause,
                Effect = effect,
                DisplayName = effect.Length > 0 ? effect : cause.Length > 0 ? cause : typeName,
                Priority = definition.Priority,
                Occurrences = alarms.Count,
                UnacknowledgedCount = unacknowledged,
                IsAcknowledged = unacknowledged == 0,
                IsActive = alarms.Any(a => a.IsActive),
                FirstOccurrenceUtc = alarms.Count == 0 ? (DateTime?)null : alarms.Min(a => a.StartTimeUtc),
                LastOccurrenceUtc = alarms.Count == 0 ? (DateTime?)null : alarms.Max(a => a.StartTimeUtc),
            };
        }
    }
}
