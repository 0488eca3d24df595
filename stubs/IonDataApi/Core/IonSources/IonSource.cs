// Stand-in for the maker's IonDataApi library: a source (a meter) of the product database, and the factory that
// reads it from the in-memory store (DataStore.Sources).
using System.Linq;

namespace IonDataApi.Core.IonSources
{
    public class IonSource
    {
        public int SourceId { get; set; }

        /// <summary>The source's system name, e.g. "Site.Meter".</summary>
        public string SystemName { get; set; }

        public string DisplayName { get; set; }
    }

    public class IonSourceFactory
    {
        public static IonSourceFactory Instance { get; } = new IonSourceFactory();

        /// <summary>The source with the id, or null.</summary>
        public IonSource GetSource(int sourceId)
        {
            lock (DataStore.SyncRoot)
            {
                return DataStore.Sources.FirstOrDefault(s => s.SourceId == sourceId);
            }
        }
    }
}
