// Stand-in for the maker's IonDataApi library: what the alarm viewer's queries read together from the in-memory store
// (the states of an alarm, the definition of an alarm and the alarms of a definition, the alarms of an incident, the
// events and power quality event of an alarm), indexed once per query. Make and use it while DataStore.SyncRoot is held.
using System;
using System.Collections.Generic;
using System.Linq;
using IonDataApi.Core.Alarms.Data;
using IonDataApi.Core.Incidents.Data;
using IonDataApi.Core.IonSources;
using IonDataApi.Core.PQEvents;
using IonDataApi.Core.RawEvents;

namespace IonDataApi.Core
{
    internal sealed class StoreView
    {
        private Dictionary<int, List<AlarmState>> _statesByAlarm;
        private Dictionary<string, AlarmDefinition> _definitionsByKey;
        private Dictionary<string, List<Alarm>> _alarmsByDefinitionKey;
        private Dictionary<int, List<Alarm>> _alarmsByIncident;
        private Dictionary<int, List<RawEvent>> _eventsByAlarm;

        /// <summary>The alarm's states, oldest first.</summary>
        public IReadOnlyList<AlarmState> StatesOf(int alarmId)
        {
            if (_statesByAlarm == null)
            {
                _statesByAlarm = DataStore.AlarmStates.Where(s => s != null)
                    .OrderBy(s => s.TimestampUtc).ThenBy(s => s.Id)
                    .GroupBy(s => s.AlarmID)
                    .ToDictionary(g => g.Key, g => g.ToList());
            }
            return _statesByAlarm.TryGetValue(alarmId, out var states) ? states : new List<AlarmState>();
        }

        /// <summary>The states of the alarm not yet acknowledged.</summary>
        public int UnacknowledgedCount(Alarm alarm)
        {
            return StatesOf(alarm.Id).Count(s => !s.IsAcknowledged);
        }

        /// <summary>True when every state of the alarm is acknowledged (an alarm without states waits for nothing).</summary>
        public bool IsAcknowledged(Alarm alarm)
        {
            return UnacknowledgedCount(alarm) == 0;
        }

        /// <summary>The definition with the alarm's source system name and representation key (the lowest id); null when none.</summary>
        public AlarmDefinition DefinitionOf(Alarm alarm)
        {
            if (_definitionsByKey == null)
            {
                _definitionsByKey = new Dictionary<string, AlarmDefinition>();
                foreach (var definition in DataStore.AlarmDefinitions.Where(d => d != null && d.SourceSystemName != null && d.RepresentationKey != null).OrderBy(d => d.Id))
                {
                    string key = Key(definition.SourceSystemName, definition.RepresentationKey);
                    if (!_definitionsByKey.ContainsKey(key))
                    {
                        _definitionsByKey.Add(key, definition);
                    }
                }
            }
            string alarmKey = KeyOf(alarm);
            return alarmKey != null && _definitionsByKey.TryGetValue(alarmKey, out var found) ? found : null;
        }

        /// <summary>The alarms that are instances of the definition (its source and representation key).</summary>
        public IReadOnlyList<Alarm> AlarmsOf(AlarmDefinition definition)
        {
            if (_alarmsByDefinitionKey == null)
            {
                _alarmsByDefinitionKey = DataStore.Alarms.Where(a => a != null && KeyOf(a) != null)
                    .GroupBy(KeyOf)
                    .ToDictionary(g => g.Key, g => g.ToList());
            }
            if (definition == null || definition.SourceSystemName == null || definition.RepresentationKey == null)
            {
                return new List<Alarm>();
            }
            return _alarmsByDefinitionKey.TryGetValue(Key(definition.SourceSystemName, definition.RepresentationKey), out var alarms) ? alarms : new List<Alarm>();
        }

        /// <summary>The alarms whose incident is the one with the id.</summary>
        public IReadOnlyList<Alarm> AlarmsOfIncident(int incidentId)
        {
            if (_alarmsByIncident == null)
            {
                _alarmsByIncident = DataStore.Alarms.Where(a => a != null && a.AssociatedIncidentId > 0)
                    .GroupBy(a => a.AssociatedIncidentId)
                    .ToDictionary(g => g.Key, g => g.ToList());
            }
            return _alarmsByIncident.TryGetValue(incidentId, out var alarms) ? alarms : new List<Alarm>();
        }

        /// <summary>The alarm's events, oldest first: those it holds and those of the store that name it.</summary>
        public IReadOnlyList<RawEvent> EventsOf(Alarm alarm)
        {
            if (_eventsByAlarm == null)
            {
                _eventsByAlarm = DataStore.RawEvents.Where(e => e != null && e.AlarmId > 0)
                    .GroupBy(e => e.AlarmId)
                    .ToDictionary(g => g.Key, g => g.ToList());
            }

            var events = _eventsByAlarm.TryGetValue(alarm.Id, out var stored) ? new List<RawEvent>(stored) : new List<RawEvent>();
            foreach (var rawEvent in alarm.Events.Where(e => e != null))
            {
                if (!events.Contains(rawEvent) && (rawEvent.Id == 0 || events.All(e => e.Id != rawEvent.Id)))
                {
                    events.Add(rawEvent);
                }
            }
            events.Sort(RawEvent.SortOldestFirstIgnorePickupDropoutTypes);
            return events;
        }

        /// <summary>The alarm's power quality event: the one it names, else one of the store that names it; null when none.</summary>
        public PQEvent PQEventOf(Alarm alarm)
        {
            if (alarm.PQEventID > 0)
            {
                return DataStore.PQEvents.FirstOrDefault(e => e != null && e.Id == alarm.PQEventID) ?? alarm.PQEvent;
            }
            return alarm.PQEvent ?? DataStore.PQEvents.Where(e => e != null && e.AlarmId == alarm.Id && alarm.Id > 0).OrderBy(e => e.TimestampUtc).FirstOrDefault();
        }

        public Alarm AlarmWithId(int alarmId)
        {
            return DataStore.Alarms.FirstOrDefault(a => a != null && a.Id == alarmId);
        }

        /// <summary>The incident with the id, unless it is marked deleted; null when none.</summary>
        public Incident IncidentWithId(int incidentId)
        {
            return DataStore.Incidents.FirstOrDefault(i => i != null && i.Id == incidentId && !i.IsDeleted);
        }

        /// <summary>When the alarm ended; DateTime.MaxValue while it is active.</summary>
        public static DateTime EndOf(Alarm alarm)
        {
            return alarm.IsActive ? DateTime.MaxValue : alarm.EndTimeUtc;
        }

        /// <summary>True when something active from start to end (MaxValue: still active) was active at some time in the range (start included).</summary>
        public static bool IsActiveWithin(DateTime start, DateTime end, DateTime? fromUtc, DateTime? toUtc)
        {
            return (toUtc == null || start < toUtc.Value) && (fromUtc == null || end >= fromUtc.Value);
        }

        public static bool IsActiveWithin(Alarm alarm, DateTime? fromUtc, DateTime? toUtc)
        {
            return IsActiveWithin(alarm.StartTimeUtc, EndOf(alarm), fromUtc, toUtc);
        }

        /// <summary>True when the time lies in the range (start included, end excluded).</summary>
        public static bool IsWithin(DateTime time, DateTime? fromUtc, DateTime? toUtc)
        {
            return (fromUtc == null || time >= fromUtc.Value) && (toUtc == null || time < toUtc.Value);
        }

        /// <summary>One page of the items: pages of pageSize (0 or less: one page of all) numbered from 1 (less than 1 is 1).</summary>
        public static List<T> Page<T>(IEnumerable<T> items, int pageSize, int pageNumber)
        {
            if (pageSize <= 0)
            {
                return items.ToList();
            }
            long skip = (long)(Math.Max(pageNumber, 1) - 1) * pageSize;
            return skip > int.MaxValue ? new List<T>() : items.Skip((int)skip).Take(pageSize).ToList();
        }

        /// <summary>The first items, or all when max is 0 or less.</summary>
        public static List<T> Limit<T>(IEnumerable<T> items, int max)
        {
            return max > 0 ? items.Take(max).ToList() : items.ToList();
        }

        /// <summary>The name a source is shown with: its display name, else its system name.</summary>
        public static string DisplayNameOf(IonSource source)
        {
            return source == null ? null : string.IsNullOrEmpty(source.DisplayName) ? source.SystemName : source.DisplayName;
        }

        private static string KeyOf(Alarm alarm)
        {
            return alarm.Source == null || alarm.Source.SystemName == null || alarm.RepresentationKey == null
                ? null
                : Key(alarm.Source.SystemName, alarm.RepresentationKey);
        }

        private static string Key(string sourceSystemName, string representationKey)
        {
            return sourceSystemName.ToUpperInvariant() + "\u0001" + representationKey;
        }
    }
}
