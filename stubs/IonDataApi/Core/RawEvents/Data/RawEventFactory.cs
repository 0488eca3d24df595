// Stand-in for the maker's IonDataApi library: the events of the in-memory store (DataStore.RawEvents). An event is
// processed once it belongs to an alarm; the alarm framework reads the pick-ups and drop-outs that are not yet.
using System.Collections.Generic;
using System.Linq;

namespace IonDataApi.Core.RawEvents.Data
{
    public partial class RawEventFactory
    {
        public static RawEventFactory Instance { get; } = new RawEventFactory();

        /// <summary>Keeps a newly logged event in the store (an event already there by id is left as it is).</summary>
        public void PreProcessEvent(RawEvent rawEvent)
        {
            lock (DataStore.SyncRoot)
            {
                if (DataStore.RawEvents.All(e => e.Id != rawEvent.Id))
                {
                    DataStore.RawEvents.Add(rawEvent);
                }
            }
        }

        /// <summary>The highest id of an event that belongs to an alarm; 0 when none does.</summary>
        public int GetMaxProccessedEventId()
        {
            lock (DataStore.SyncRoot)
            {
                return DataStore.RawEvents.Where(e => e.AlarmId > 0).Select(e => e.Id).DefaultIfEmpty(0).Max();
            }
        }

        /// <summary>The lowest id of a pick-up or drop-out in no alarm; 0 when there is none.</summary>
        public int GetNextUnprocessedEventId()
        {
            lock (DataStore.SyncRoot)
            {
                return Unprocessed().Select(e => e.Id).DefaultIfEmpty(0).Min();
            }
        }

        /// <summary>Up to <paramref name="batchSize"/> pick-ups and drop-outs in no alarm, with ids above <paramref name="afterEventId"/>, by id.</summary>
        public IReadOnlyCollection<RawEvent> GetEventBatchForProcessing(int batchSize, int afterEventId)
        {
            lock (DataStore.SyncRoot)
            {
                return Unprocessed().Where(e => e.Id > afterEventId).OrderBy(e => e.Id).Take(batchSize).ToList();
            }
        }

        /// <summary>The pick-ups and drop-outs in no alarm below the highest processed id: events an alarm should hold but does not.</summary>
        public IReadOnlyCollection<RawEvent> GetEventsNotInAnAlarmButShouldBe()
        {
            int maxProcessed = GetMaxProccessedEventId();
            lock (DataStore.SyncRoot)
            {
                return Unprocessed().Where(e => e.Id < maxProcessed).OrderBy(e => e.Id).ToList();
            }
        }

        /// <summary>
        /// An ION cause or effect string as shown: a "format|value" pair is formatted ("Setpoint {0}|1" gives "Setpoint 1"),
        /// any other string is trimmed.
        /// </summary>
        public static string GetProcessedIONString(string ionString)
        {
            if (string.IsNullOrEmpty(ionString))
            {
                return string.Empty;
            }

            var parts = ionString.Split('|');
            return parts.Length == 2 ? string.Format(parts[0], parts[1]).Trim() : ionString.Trim();
        }

        private static IEnumerable<RawEvent> Unprocessed()
        {
            return DataStore.RawEvents.Where(e => e.AlarmId == 0 && e.IsAlarmEvent);
        }
    }
}
