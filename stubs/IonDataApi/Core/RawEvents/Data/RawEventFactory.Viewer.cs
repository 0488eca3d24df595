// Stand-in for the maker's IonDataApi library: how far the alarm processor's back-fill has come, worked out from the
// in-memory store, for the alarm viewer's start page while the back-fill runs.
using System.Linq;

namespace IonDataApi.Core.RawEvents.Data
{
    public partial class RawEventFactory
    {
        /// <summary>
        /// Three pairs of done and total: the pick-ups and drop-outs in an alarm and all of them; the alarms in an incident
        /// and all alarms; the power quality events associated with an alarm and all of them.
        /// </summary>
        public int[] GetAlarmProcessingReport()
        {
            lock (DataStore.SyncRoot)
            {
                var alarmEvents = DataStore.RawEvents.Where(e => e != null && e.IsAlarmEvent).ToList();
                var alarms = DataStore.Alarms.Where(a => a != null).ToList();
                var pqEvents = DataStore.PQEvents.Where(e => e != null).ToList();
                return new[]
                {
                    alarmEvents.Count(e => e.AlarmId > 0), alarmEvents.Count,
                    alarms.Count(a => a.AssociatedIncidentId > 0), alarms.Count,
                    pqEvents.Count(e => e.AlarmId > 0), pqEvents.Count,
                };
            }
        }
    }
}
