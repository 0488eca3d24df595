// Stand-in for the maker's IonDataApi library: looks a source of the in-memory store up by its system name.
using System;
using System.Linq;

namespace IonDataApi.Core.IonSources.Data
{
    public static class IonSourceLookup
    {
        /// <summary>The source with the system name (without case), or null.</summary>
        public static IonSource FindBySystemName(string systemName)
        {
            lock (DataStore.SyncRoot)
            {
                return DataStore.Sources.FirstOrDefault(s => string.Equals(s.SystemName, systemName, StringComparison.OrdinalIgnoreCase));
            }
        }
    }
}
