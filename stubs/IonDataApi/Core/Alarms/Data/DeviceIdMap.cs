// Stand-in for the maker's IonDataApi library: the map from a source's system name to its device id, read from the
// in-memory store's rows of table "dbo.Device" (DataStore.Rows("dbo.Device")), one row per device with the columns
// "SourceSystemName" (the source's system name, e.g. "Site.Meter"; without case) and "DeviceID" (a whole number).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace IonDataApi.Core.Alarms.Data
{
    public class DeviceIdMap
    {
        public const string DeviceTable = "dbo.Device";
        public const string SourceSystemNameColumn = "SourceSystemName";
        public const string DeviceIdColumn = "DeviceID";

        public static DeviceIdMap Instance { get; } = new DeviceIdMap();

        /// <summary>The device ids of the sources, by the names asked for (without case); names with no device are absent.</summary>
        public Dictionary<string, long> GetDeviceIdsBySourceSystemNames(List<string> sourceSystemNames)
        {
            if (sourceSystemNames == null)
            {
                throw new ArgumentNullException(nameof(sourceSystemNames));
            }

            var deviceIds = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
            lock (DataStore.SyncRoot)
            {
                var rows = DataStore.Rows(DeviceTable);
                foreach (string name in sourceSystemNames.Where(n => n != null && !deviceIds.ContainsKey(n)))
                {
                    var row = rows.FirstOrDefault(r => string.Equals(Column(r, SourceSystemNameColumn) as string, name, StringComparison.OrdinalIgnoreCase));
                    object id = row == null ? null : Column(row, DeviceIdColumn);
                    if (id != null && !(id is DBNull))
                    {
                        deviceIds.Add(name, Convert.ToInt64(id, CultureInfo.InvariantCulture));
                    }
                }
            }
            return deviceIds;
        }

        private static object Column(Dictionary<string, object> row, string column)
        {
            return row.FirstOrDefault(c => string.Equals(c.Key, column, StringComparison.OrdinalIgnoreCase)).Value;
        }
    }
}
