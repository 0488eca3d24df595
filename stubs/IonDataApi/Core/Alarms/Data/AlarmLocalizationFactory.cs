// Stand-in for the maker's IonDataApi library: the alarms of the in-memory store (DataStore.Alarms, with their states,
// definitions, events and power quality events) as the alarm viewer shows them. Lists are newest first (start time,
// then id); pages are numbered from 1 (a page size of 0 or less gives all).
using System;
using System.Collections.Generic;
using System.Linq;
using IonDataApi.Core.Alarms.Data.Filters;

namespace IonDataApi.Core.Alarms.Data
{
    public class AlarmLocalizationFactory
    {
        /// <summary>The alarms that meet the filter's conditions, up to its MaxResults.</summary>
        public IReadOnlyList<AlarmDisplay> GetAlarms(AlarmFilter filter)
        {
            if (filter == null)
            {
                throw new ArgumentNullException(nameof(filter));
            }

            lock (DataStore.SyncRoot)
            {
                var view = new StoreView();
                var alarms = DataStore.Alarms.Where(a => a != null && Matches(filter, a, view));
                return StoreView.Limit(NewestFirst(alarms), filter.MaxResults)
                    .Select(a => AlarmDisplay.Create(a, view, filter.IncludeEvents, filter.IncludePQEvents))
                    .ToList();
            }
        }

        /// <summary>One page of the alarms of the incidents.</summary>
        public IReadOnlyList<AlarmDisplay> GetAlarmsForIncidentData(int[] incidentIds, int pageSize, int pageNumber, bool includeEvents, bool includePQEvents)
        {
            if (incidentIds == null)
            {
                throw new ArgumentNullException(nameof(incidentIds));
            }

            lock (DataStore.SyncRoot)
            {
                var view = new StoreView();
                var alarms = incidentIds.Distinct().SelectMany(view.AlarmsOfIncident);
                return StoreView.Page(NewestFirst(alarms), pageSize, pageNumber)
                    .Select(a => AlarmDisplay.Create(a, view, includeEvents, includePQEvents))
                    .ToList();
            }
        }

        /// <summary>One page of the alarms that are instances of the alarm definition.</summary>
        public IReadOnlyList<AlarmDisplay> GetAlarmsForAlarmDefinitionData(int alarmDefinitionId, int pageSize, int pageNumber, bool includeEvents, bool includePQEvents)
        {
            lock (DataStore.SyncRoot)
            {
                var view = new StoreView();
                var definition = DataStore.AlarmDefinitions.FirstOrDefault(d => d != null && d.Id == alarmDefinitionId);
                return StoreView.Page(NewestFirst(view.AlarmsOf(definition)), pageSize, pageNumber)
                    .Select(a => AlarmDisplay.Create(a, view, includeEvents, includePQEvents))
                    .ToList();
            }
        }

        /// <summary>The alarm with the id; null when the store has none.</summary>
        public AlarmDisplay GetAlarmById(int alarmId, bool includeEvents, bool includePQEvents)
        {
            lock (DataStore.SyncRoot)
            {
                var view = new StoreView();
                var alarm = view.AlarmWithId(alarmId);
                return alarm == null ? null : AlarmDisplay.Create(alarm, view, includeEvents, includePQEvents);
            }
        }

        /// <summary>The alarm the event (or the alarm state with the event's id) belongs to; null when none.</summary>
        public AlarmDisplay GetAlarmByEventId(int eventId, bool includeEvents, bool includePQEvents)
        {
            lock (DataStore.SyncRoot)
            {
                var view = new StoreView();
                int alarmId = DataStore.RawEvents.Where(e => e != null && e.Id == eventId && e.AlarmId > 0).Select(e => e.AlarmId).FirstOrDefault();
                if (alarmId == 0)
                {
                    alarmId = DataStore.AlarmStates.Where(s => s != null && s.Id == eventId).Select(s => s.AlarmID).FirstOrDefault();
                }
                var alarm = alarmId > 0 ? view.AlarmWithId(alarmId) : DataStore.Alarms.FirstOrDefault(a => a != null && a.Events.Any(e => e != null && e.Id == eventId));
                return alarm == null ? null : AlarmDisplay.Create(alarm, view, includeEvents, includePQEvents);
            }
        }

        private static bool Matches(AlarmFilter filter, Alarm alarm, StoreView view)
        {
            if (filter.DeviceFilter != null && !filter.DeviceFilter.Matches(alarm.Source))
            {
                return false;
            }
            if (!PriorityRange.Allows(filter.PriorityFilter, alarm.Priority))
            {
                return false;
            }
            if (filter.AlarmTypes != null && filter.AlarmTypes.Count > 0 &&
                !filter.AlarmTypes.Any(t => string.Equals(t, alarm.Type, StringComparison.OrdinalIgnoreCase)))
            {
                return false;
            }
            bool inRange = filter.IncludeAllActivityWithinTimeRange
                ? StoreView.IsActiveWithin(alarm, filter.StartTimeUtc, filter.EndTimeUtc)
                : StoreView.IsWithin(alarm.StartTimeUtc, filter.StartTimeUtc, filter.EndTimeUtc);
            if (!inRange)
            {
                return false;
            }
            if (filter.IsActive.HasValue && alarm.IsActive != filter.IsActive.Value)
            {
                return false;
            }
            return !filter.IsAcknowledged.HasValue || view.IsAcknowledged(alarm) == filter.IsAcknowledged.Value;
        }

        private static IEnumerable<Alarm> NewestFirst(IEnumerable<Alarm> alarms)
        {
            return alarms.OrderByDescending(a => a.StartTimeUtc).ThenByDescending(a => a.Id);
        }
    }
}
