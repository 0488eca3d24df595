// Stand-in for the maker's IonDataApi library: alarms of the in-memory store (DataStore.Alarms) by id.
using System;
using System.Collections.Generic;
using System.Linq;
using IonDataApi.Core.Alarms.Data;

namespace IonDataApi.Core.Alarms
{
    public partial class AlarmFactory
    {
        /// <summary>
        /// The alarms with the ids, by id; ids the store does not hold are absent. The flags say what the database loads
        /// with each alarm (its source, its events); the alarms of the store always carry both.
        /// </summary>
        public Dictionary<int, Alarm> GetAlarmsById(List<int> alarmIds, bool includeSource, bool includeEvents)
        {
            if (alarmIds == null)
            {
                throw new ArgumentNullException(nameof(alarmIds));
            }

            var wanted = new HashSet<int>(alarmIds);
            lock (DataStore.SyncRoot)
            {
                var alarms = new Dictionary<int, Alarm>();
                foreach (Alarm alarm in DataStore.Alarms.Where(a => wanted.Contains(a.Id)))
                {
                    if (!alarms.ContainsKey(alarm.Id))
                    {
                        alarms.Add(alarm.Id, alarm);
                    }
                }
                return alarms;
            }
        }
    }
}
