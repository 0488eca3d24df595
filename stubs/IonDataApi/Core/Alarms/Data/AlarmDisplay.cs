// Stand-in for the maker's IonDataApi library: an alarm as the alarm viewer shows it (returned as JSON): its definition,
// type, source, cause and effect as shown, priority, times, whether active and acknowledged, incident, and when asked
// its events and power quality event.
using System;
using System.Collections.Generic;
using System.Linq;
using IonDataApi.Core.IonSources;
using IonDataApi.Core.PQEvents;
using IonDataApi.Core.PQEvents.Data;
using IonDataApi.Core.RawEvents.Data;

namespace IonDataApi.Core.Alarms.Data
{
    public class AlarmDisplay
    {
        public int Id { get; set; }

        /// <summary>The alarm definition the alarm is an instance of; null when the store has none.</summary>
        public int? AlarmDefinitionId { get; set; }

        public string Type { get; set; }

        public string TypeDisplayName { get; set; }

        public int? SourceId { get; set; }

        /// <summary>The source's system name.</summary>
        public string SourceName { get; set; }

        public string SourceDisplayName { get; set; }

        public string Cause { get; set; }

        public string Effect { get; set; }

        /// <summary>The alarm's name: its effect as shown, else its cause, else its type's name.</summary>
        public string DisplayName { get; set; }

        public int Priority { get; set; }

        public DateTime StartTimeUtc { get; set; }

        /// <summary>When the alarm ended; null while it is active.</summary>
        public DateTime? EndTimeUtc { get; set; }

        public bool IsActive { get; set; }

        /// <summary>True when every state of the alarm is acknowledged.</summary>
        public bool IsAcknowledged { get; set; }

        /// <summary>How many states (pick-ups and drop-outs) the alarm has.</summary>
        public int StateCount { get; set; }

        /// <summary>How many of them are not acknowledged.</summary>
        public int UnacknowledgedCount { get; set; }

        /// <summary>The incident the alarm belongs to; null while it is in none.</summary>
        public int? IncidentId { get; set; }

        /// <summary>The power quality event the alarm is associated with; null when none.</summary>
        public int? PQEventId { get; set; }

        /// <summary>Its events, oldest first, when asked for; else null.</summary>
        public List<RawEventDisplay> Events { get; set; }

        /// <summary>Its power quality event, when asked for; else null.</summary>
        public PQEventDisplay PQEvent { get; set; }

        internal static AlarmDisplay Create(Alarm alarm, StoreView view, bool includeEvents, bool includePQEvents)
        {
            IonSource source = alarm.Source;
            PQEvent pqEvent = view.PQEventOf(alarm);
            string cause = RawEventFactory.GetProcessedIONString(alarm.Cause);
            string effect = RawEventFactory.GetProcessedIONString(alarm.Effect);
            string typeName = ClassificationLocalizationFactory.Instance.GetAlarmTypeDisplayName(alarm.Type);
            int unacknowledged = view.UnacknowledgedCount(alarm);
            return new AlarmDisplay
            {
                Id = alarm.Id,
                AlarmDefinitionId = view.DefinitionOf(alarm)?.Id,
                Type = alarm.Type,
                TypeDisplayName = typeName,
                SourceId = source?.SourceId,
                SourceName = source?.SystemName,
                SourceDisplayName = StoreView.DisplayNameOf(source),
                Cause = cause,
                Effect = effect,
                DisplayName = effect.Length > 0 ? effect : cause.Length > 0 ? cause : typeName,
                Priority = alarm.Priority,
                StartTimeUtc = alarm.StartTimeUtc,
                EndTimeUtc = alarm.IsActive || alarm.EndTimeUtc == DateTime.MaxValue ? (DateTime?)null : alarm.EndTimeUtc,
                IsActive = alarm.IsActive,
                IsAcknowledged = unacknowledged == 0,
                StateCount = view.StatesOf(alarm.Id).Count,
                UnacknowledgedCount = unacknowledged,
                IncidentId = alarm.AssociatedIncidentId > 0 ? alarm.AssociatedIncidentId : (int?)null,
                PQEventId = pqEvent?.Id,
                Events = includeEvents ? view.EventsOf(alarm).Select(RawEventDisplay.Create).ToList() : null,
                PQEvent = includePQEvents && pqEvent != null ? PQEventDisplay.Create(pqEvent, alarm) : null,
            };
        }
    }
}
