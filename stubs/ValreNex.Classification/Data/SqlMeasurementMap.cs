// Stand-in for the maker's ValreNex.Classification library: the map of standard measurement names to the measurement ids of
// the product database (the store's "Measurements" rows: ID, Name).
using System;
using System.Globalization;
using System.Linq;
using IonDataApi;

namespace ValreNex.Classification.Data
{
    public class SqlMeasurementMap
    {
        /// <param name="storageIdentifier">The database the map is of (e.g. "ION_Network"); the store stands in for it.</param>
        public SqlMeasurementMap(string storageIdentifier)
        {
            StorageIdentifier = storageIdentifier;
        }

        public string StorageIdentifier { get; }

        /// <summary>The id of the measurement of that name; -1 when there is none (or an exception when <paramref name="errorIfNoMap"/>).</summary>
        public int GetSqlMapIDFromStandardName(string standardName, bool errorIfNoMap)
        {
            object id;
            lock (DataStore.SyncRoot)
            {
                id = DataStore.Rows("Measurements").Where(r => r.TryGetValue("Name", out var name) && Equals(name, standardName))
                    .Select(r => r.TryGetValue("ID", out var value) ? value : null).FirstOrDefault();
            }
            if (id != null) return Convert.ToInt32(id, CultureInfo.InvariantCulture);
            if (errorIfNoMap) throw new InvalidOperationException($"No measurement of {StorageIdentifier} is named '{standardName}'.");
            return -1;
        }
    }
}
