// Stand-in for the maker's IonDataApi library: the states (pick-ups and drop-outs) of the alarms, read from the
// in-memory store (DataStore.AlarmStates, their alarms in DataStore.Alarms).
using System;
using System.Collections.Generic;
using System.Linq;
using IonDataApi.Core.Alarms.Data;
using IonDataApi.Core.Alarms.Data.Filters;

namespace IonDataApi.Core.Alarms
{
    public class AlarmStateFactory
    {
        public static AlarmStateFactory Instance { get; } = new AlarmStateFactory();

        /// <summary>The states that meet the filter's conditions, oldest first.</summary>
        public IReadOnlyCollection<AlarmState> GetAlarmStates(AlarmStateFilter filter)
        {
            if (filter == null)
            {
                throw new ArgumentNullException(nameof(filter));
            }

            lock (DataStore.SyncRoot)
            {
                var alarms = new Dictionary<int, Alarm>();
                foreach (Alarm alarm in DataStore.Alarms)
                {
                    alarms[alarm.Id] = alarm;
                }

                return DataStore.AlarmStates
                    .Where(state => filter.Matches(state, alarms.TryGetValue(state.AlarmID, out Alarm alarm) ? alarm : null))
                    .OrderBy(state => state.TimestampUtc)
                    .ThenBy(state => state.Id)
                    .ToList();
            }
        }
    }
}
