// Stand-in for the maker's IonDataApi library: the power quality events of the in-memory store (DataStore.PQEvents)
// as the alarm viewer shows them, with the alarm each is associated with and that alarm's incident.
using System.Linq;
using IonDataApi.Core.Alarms.Data;

namespace IonDataApi.Core.PQEvents.Data
{
    public class PQEventLocalizationFactory
    {
        /// <summary>The power quality event with the id; null when the store has none.</summary>
        public PQEventDisplay GetPQEventDisplays(int pqEventId)
        {
            lock (DataStore.SyncRoot)
            {
                var pqEvent = DataStore.PQEvents.FirstOrDefault(e => e != null && e.Id == pqEventId);
                if (pqEvent == null)
                {
                    return null;
                }
                var alarm = DataStore.Alarms.FirstOrDefault(a => a != null && a.PQEventID == pqEventId)
                    ?? (pqEvent.AlarmId > 0 ? DataStore.Alarms.FirstOrDefault(a => a != null && a.Id == pqEvent.AlarmId) : null);
                return PQEventDisplay.Create(pqEvent, alarm);
            }
        }

        /// <summary>
        /// The power quality event that stands for the incident: that of its highest priority alarm with one (the first
        /// started on a tie); null when none of its alarms has one.
        /// </summary>
        public PQEventDisplay GetRepresentativePQEvent(int incidentId)
        {
            lock (DataStore.SyncRoot)
            {
                var view = new StoreView();
                var representative = view.AlarmsOfIncident(incidentId)
                    .Select(a => new { Alarm = a, PQEvent = view.PQEventOf(a) })
                    .Where(x => x.PQEvent != null)
                    .OrderByDescending(x => x.Alarm.Priority)
                    .ThenBy(x => x.Alarm.StartTimeUtc)
                    .ThenBy(x => x.PQEvent.TimestampUtc)
                    .FirstOrDefault();
                return representative == null ? null : PQEventDisplay.Create(representative.PQEvent, representative.Alarm);
            }
        }
    }
}
