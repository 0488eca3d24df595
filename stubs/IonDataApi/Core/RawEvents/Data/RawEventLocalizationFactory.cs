// Stand-in for the maker's IonDataApi library: the events of the in-memory store (DataStore.RawEvents) as the alarm
// viewer shows them, newest first (time, then id).
using System;
using System.Collections.Generic;
using System.Linq;
using IonDataApi.Core.Alarms.Data.Filters;

namespace IonDataApi.Core.RawEvents.Data
{
    public class RawEventLocalizationFactory
    {
        /// <summary>The events that meet the filter's conditions, up to its MaxResults.</summary>
        public IReadOnlyList<RawEventDisplay> GetRawEventDisplays(EventFilter filter)
        {
            if (filter == null)
            {
                throw new ArgumentNullException(nameof(filter));
            }

            lock (DataStore.SyncRoot)
            {
                var events = DataStore.RawEvents
                    .Where(e => e != null
                                && (filter.DeviceFilter == null || filter.DeviceFilter.Matches(e.Source))
                                && PriorityRange.Allows(filter.PriorityFilter, e.Priority)
                                && StoreView.IsWithin(e.TimestampUtc, filter.StartTimeUtc, filter.EndTimeUtc)
                                && (!filter.OnlyAlarmEvents || e.IsAlarmEvent))
                    .OrderByDescending(e => e.TimestampUtc)
                    .ThenByDescending(e => e.Id);
                return StoreView.Limit(events, filter.MaxResults).Select(RawEventDisplay.Create).ToList();
            }
        }
    }
}
