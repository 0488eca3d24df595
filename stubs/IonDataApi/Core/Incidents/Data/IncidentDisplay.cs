// Stand-in for the maker's IonDataApi library: an incident as the alarm viewer shows it (returned as JSON): its type,
// source, priority, times, whether active, its alarms (how many, how many not acknowledged), its name (that of its
// highest priority alarm) and whether it holds power quality events.
using System;
using System.Collections.Generic;
using System.Linq;
using IonDataApi.Core.Alarms.Data;
using IonDataApi.Core.IonSources;
using IonDataApi.Core.RawEvents.Data;

namespace IonDataApi.Core.Incidents.Data
{
    public class IncidentDisplay
    {
        public int Id { get; set; }

        public string Type { get; set; }

        public string TypeDisplayName { get; set; }

        /// <summary>The name of its highest priority (then first) alarm; its type's name when it has none.</summary>
        public string DisplayName { get; set; }

        public int? SourceId { get; set; }

        /// <summary>The source's system name.</summary>
        public string SourceName { get; set; }

        public string SourceDisplayName { get; set; }

        public int Priority { get; set; }

        public DateTime StartTimeUtc { get; set; }

        /// <summary>When its last alarm ended; null while it is active.</summary>
        public DateTime? EndTimeUtc { get; set; }

        public bool IsActive { get; set; }

        public int AlarmCount { get; set; }

        /// <summary>How many of its alarms are not acknowledged.</summary>
        public int UnacknowledgedCount { get; set; }

        /// <summary>True when all its alarms are acknowledged.</summary>
        public bool IsAcknowledged { get; set; }

        /// <summary>How many of its alarms have a power quality event.</summary>
        public int PQEventCount { get; set; }

        internal static IncidentDisplay Create(Incident incident, StoreView view)
        {
            IonSource source = incident.Source;
            IReadOnlyList<Alarm> alarms = view.AlarmsOfIncident(incident.Id);
            string typeName = ClassificationLocalizationFactory.Instance.GetIncidentTypeDisplayName(incident.Type);
            Alarm main = alarms.OrderByDescending(a => a.Priority).ThenBy(a => a.StartTimeUtc).ThenBy(a => a.Id).FirstOrDefault();
            string mainName = main == null ? string.Empty : RawEventFactory.GetProcessedIONString(main.Effect);
            if (main != null && mainName.Length == 0)
            {
                mainName = RawEventFactory.GetProcessedIONString(main.Cause);
            }
            int unacknowledged = alarms.Count(a => !view.IsAcknowledged(a));
            return new IncidentDisplay
            {
                Id = incident.Id,
                Type = incident.Type,
                TypeDisplayName = typeName,
                DisplayName = mainName.Length > 0 ? mainName : typeName,
                SourceId = source?.SourceId,
                SourceName = source?.SystemName,
                SourceDisplayName = StoreView.DisplayNameOf(source),
                Priority = incident.Priority,
                StartTimeUtc = incident.StartTimeUtc,
                EndTimeUtc = incident.IsActive || incident.EndTimeUtc == DateTime.MaxValue ? (DateTime?)null : incident.EndTimeUtc,
                IsActive = incident.IsActive,
                AlarmCount = alarms.Count,
                UnacknowledgedCount = unacknowledged,
                IsAcknowledged = unacknowledged == 0,
                PQEventCount = alarms.Count(a => view.PQEventOf(a) != null),
            };
        }
    }
}
