// Stand-in for the maker's IonDataApi library: the power quality events of the in-memory store (DataStore.PQEvents).
using System.Collections.Generic;
using System.Linq;

namespace IonDataApi.Core.PQEvents.Data
{
    public class PQEventFactory
    {
        public static PQEventFactory Instance { get; } = new PQEventFactory();

        /// <summary>The power quality events, oldest first.</summary>
        public IReadOnlyCollection<PQEvent> GetPQEvents()
        {
            lock (DataStore.SyncRoot)
            {
                return DataStore.PQEvents.OrderBy(e => e.TimestampUtc).ToList();
            }
        }
    }
}
