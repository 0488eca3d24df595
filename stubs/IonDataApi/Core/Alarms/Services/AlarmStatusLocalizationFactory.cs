// Stand-in for the maker's IonDataApi library: the alarm counts the alarm viewer's status banner shows, worked out from
// the in-memory store's alarms and their states: active, unacknowledged (a state not yet acknowledged), both, by
// priority, and the latest alarm (so that a client can tell a new one).
using System;
using System.Collections.Generic;
using System.Linq;
using IonDataApi.Core.Alarms.Data;
using IonDataApi.Core.Alarms.Data.Filters;

namespace IonDataApi.Core.Alarms.Services
{
    /// <summary>The counts of the alarms of one priority.</summary>
    public class AlarmPriorityCount
    {
        public int Priority { get; set; }

        public int ActiveCount { get; set; }

        public int UnacknowledgedCount { get; set; }

        public int ActiveUnacknowledgedCount { get; set; }
    }

    /// <summary>The counts of the alarms a status filter covers (returned as JSON).</summary>
    public class AlarmCounts
    {
        public int ActiveCount { get; set; }

        public int UnacknowledgedCount { get; set; }

        public int ActiveUnacknowledgedCount { get; set; }

        /// <summary>Counts per priority, for the priorities of the alarms that are active or unacknowledged, highest first.</summary>
        public List<AlarmPriorityCount> Priorities { get; set; } = new List<AlarmPriorityCount>();

        /// <summary>Id of the latest alarm covered; null when none.</summary>
        public int? LatestAlarmId { get; set; }

        /// <summary>Start of the latest alarm covered; null when none.</summary>
        public DateTime? LatestStartTimeUtc { get; set; }
    }

    public class AlarmStatusLocalizationFactory
    {
        /// <summary>The counts of the alarms of the filter's devices and priorities.</summary>
        public AlarmCounts GetAlarmCounts(AlarmStatusFilter filter)
        {
            if (filter == null)
            {
                throw new ArgumentNullException(nameof(filter));
            }

            lock (DataStore.SyncRoot)
            {
                var view = new StoreView();
                var alarms = DataStore.Alarms
                    .Where(a => a != null && (filter.DeviceFilter == null || filter.DeviceFilter.Matches(a.Source)) && PriorityRange.Allows(filter.PriorityFilter, a.Priority))
                    .Select(a => new { Alarm = a, Unacknowledged = !view.IsAcknowledged(a) })
                    .ToList();

                var latest = alarms.Select(x => x.Alarm).OrderByDescending(a => a.StartTimeUtc).ThenByDescending(a => a.Id).FirstOrDefault();
                return new AlarmCounts
                {
                    ActiveCount = alarms.Count(x => x.Alarm.IsActive),
                    UnacknowledgedCount = alarms.Count(x => x.Unacknowledged),
                    ActiveUnacknowledgedCount = alarms.Count(x => x.Alarm.IsActive && x.Unacknowledged),
                    Priorities = alarms.Where(x => x.Alarm.IsActive || x.Unacknowledged)
                        .GroupBy(x => x.Alarm.Priority)
                        .OrderByDescending(g => g.Key)
                        .Select(g => new AlarmPriorityCount
                        {
                            Priority = g.Key,
                            ActiveCount = g.Count(x => x.Alarm.IsActive),
                            UnacknowledgedCount = g.Count(x => x.Unacknowledged),
                            ActiveUnacknowledgedCount = g.Count(x => x.Alarm.IsActive && x.Unacknowledged),
                        })
                        .ToList(),
                    LatestAlarmId = latest?.Id,
                    LatestStartTimeUtc = latest?.StartTimeUtc,
                };
            }
        }
    }
}
