// Stand-in for the maker's IonDataApi library: a power quality event as the alarm viewer shows it (returned as JSON):
// its type, the alarm type it classifies its alarm as, source, time, alarm and incident.
using System;
using IonDataApi.Core.Alarms;
using IonDataApi.Core.Alarms.Data;
using IonDataApi.Core.IonSources;

namespace IonDataApi.Core.PQEvents.Data
{
    public class PQEventDisplay
    {
        public int Id { get; set; }

        /// <summary>"Sag", "Swell", "Transient", "Interruption" or "Unknown".</summary>
        public string Type { get; set; }

        /// <summary>The alarm type of the event's type, e.g. "ALM_SAG".</summary>
        public string AlarmType { get; set; }

        public string AlarmTypeDisplayName { get; set; }

        public int? SourceId { get; set; }

        /// <summary>The source's system name.</summary>
        public string SourceName { get; set; }

        public string SourceDisplayName { get; set; }

        public DateTime TimestampUtc { get; set; }

        /// <summary>The alarm the event is associated with; null when none.</summary>
        public int? AlarmId { get; set; }

        /// <summary>The incident of that alarm; null when none.</summary>
        public int? IncidentId { get; set; }

        internal static PQEventDisplay Create(PQEvent pqEvent, Alarm alarm)
        {
            IonSource source = pqEvent.Source ?? alarm?.Source;
            string alarmType = PowerQualityHelper.GetAlarmCategoryFromPQEvent(pqEvent.EventType);
            int alarmId = alarm?.Id ?? pqEvent.AlarmId;
            return new PQEventDisplay
            {
                Id = pqEvent.Id,
                Type = pqEvent.EventType.ToString(),
                AlarmType = alarmType,
                AlarmTypeDisplayName = ClassificationLocalizationFactory.Instance.GetAlarmTypeDisplayName(alarmType),
                SourceId = source?.SourceId,
                SourceName = source?.SystemName,
                SourceDisplayName = StoreView.DisplayNameOf(source),
                TimestampUtc = pqEvent.TimestampUtc,
                AlarmId = alarmId > 0 ? alarmId : (int?)null,
                IncidentId = alarm != null && alarm.AssociatedIncidentId > 0 ? alarm.AssociatedIncidentId : (int?)null,
            };
        }
    }
}
