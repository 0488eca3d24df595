// Stand-in for the maker's IonDataApi library: the alarm processor's cache of one alarm definition of one source
// (its representation key) and of the alarms that are its instances. A cache made from a stored definition reads
// the stored instances the first time it is asked for one.
using System;
using System.Collections.Generic;
using System.Linq;
using IonDataApi.Core.Alarms.Data;
using IonDataApi.Core.IonSources;
using IonDataApi.Core.RawEvents;

namespace IonDataApi.Core.Alarms
{
    public class AlarmDefinitionCache
    {
        private const int MaxCachedAlarms = 100000;
        private static int s_CachedAlarms;

        private readonly List<Alarm> _instances = new List<Alarm>();
        private bool _hasAllData;

        /// <param name="representationKey">The definition's key.</param>
        /// <param name="source">Its source.</param>
        /// <param name="type">The alarm type of its instances.</param>
        /// <param name="hasAllData">True when the cache is new and the store holds no instance of it.</param>
        /// <param name="eventsRequired">True when its instances need all their events to work out their state.</param>
        public AlarmDefinitionCache(string representationKey, IonSource source, string type, bool hasAllData, bool eventsRequired)
        {
            RepresentationKey = representationKey;
            Source = source;
            Type = type;
            _hasAllData = hasAllData;
            EventsRequired = eventsRequired;
        }

        public string RepresentationKey { get; }

        public IonSource Source { get; }

        public string Type { get; }

        public bool EventsRequired { get; }

        /// <summary>"sourceId::key", the key the processor keeps caches under.</summary>
        public string SourceAwareRepresentationKey => string.Format("{0}::{1}", Source.SourceId, RepresentationKey);

        /// <summary>True while a bulk back-fill runs (set by the processor).</summary>
        public static bool BulkPerformanceOptions { get; private set; }

        public static void SetCachePerformanceOptions(bool bulk)
        {
            BulkPerformanceOptions = bulk;
        }

        public static bool IsCacheFull()
        {
            return s_CachedAlarms > MaxCachedAlarms;
        }

        public static void ResetCacheCounter()
        {
            s_CachedAlarms = 0;
        }

        public void AddAlarm(Alarm alarm)
        {
            LoadStoredInstances();
            UpdateById(alarm);
        }

        /// <summary>Puts the alarm in the place of the instance with its id (adds it when there is none).</summary>
        public void UpdateById(Alarm alarm)
        {
            int index = alarm.Id > 0 ? _instances.FindIndex(a => a.Id == alarm.Id) : -1;
            if (index >= 0)
            {
                _instances[index] = alarm;
            }
            else if (!_instances.Contains(alarm))
            {
                _instances.Add(alarm);
                s_CachedAlarms++;
            }
        }

        public void RemoveById(int alarmId)
        {
            _instances.RemoveAll(a => a.Id == alarmId);
        }

        /// <summary>The active instance the event belongs to: the latest started at or before it; null when none is active.</summary>
        public Alarm FindMatchingAlarmInstance(RawEvent rawEvent)
        {
            LoadStoredInstances();
            return _instances.Where(a => a.IsActive && a.StartTimeUtc <= rawEvent.TimestampUtc)
                .OrderByDescending(a => a.StartTimeUtc)
                .FirstOrDefault();
        }

        public IEnumerable<Alarm> GetDirtyAlarms()
        {
            return _instances.Where(a => a.IsDirty).ToList();
        }

        /// <summary>True when the time lies before the start of every cached instance.</summary>
        public bool IsOlderThanOldestStartTime(DateTime startTimeUtc)
        {
            return _instances.Count > 0 && startTimeUtc < _instances.Min(a => a.StartTimeUtc);
        }

        /// <summary>Marks the cache as not holding all instances: they are read from the store again when asked for.</summary>
        public void ClearHasAllDataFlag()
        {
            _hasAllData = false;
        }

        public void ClearInstances()
        {
            _instances.Clear();
            _hasAllData = false;
        }

        private void LoadStoredInstances()
        {
            if (_hasAllData)
            {
                return;
            }

            lock (DataStore.SyncRoot)
            {
                foreach (var alarm in DataStore.Alarms.Where(a => a.Source != null && a.Source.SourceId == Source.SourceId && a.RepresentationKey == RepresentationKey))
                {
                    if (!_instances.Any(a => a.Id == alarm.Id))
                    {
                        _instances.Add(alarm);
                        s_CachedAlarms++;
                    }
                }
            }
            _hasAllData = true;
        }
    }
}
