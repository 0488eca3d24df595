// Stand-in for the product database as the reporting platform reads it: the rows of a table or stored procedure in the
// shared in-memory store (IonDataApi.DataStore), and the plain conversions of their values.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using IonDataApi;

namespace ValreNex.Reporting.View.Platform
{
    internal static class Store
    {
        /// <summary>A copy of the rows kept under the name (a table, or a procedure's name without its schema).</summary>
        public static List<Dictionary<string, object>> Rows(string name)
        {
            lock (DataStore.SyncRoot)
            {
                return DataStore.Rows(name).ToList();
            }
        }

        /// <summary>"dbo.spDAL_GetAlarms" and "ION_Data.dbo.spDAL_GetAlarms" are both kept as "spDAL_GetAlarms".</summary>
        public static string ProcedureName(string name) => name.Substring(name.LastIndexOf('.') + 1);

        /// <summary>The row's value of the column (names compare without case); null when it has none.</summary>
        public static object Get(Dictionary<string, object> row, string column)
        {
            if (row.TryGetValue(column, out var value)) return Plain(value);
            return Plain(row.FirstOrDefault(p => string.Equals(p.Key, column, StringComparison.OrdinalIgnoreCase)).Value);
        }

        public static string Text(object value)
        {
            value = Plain(value);
            return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>A stored time, taken as UTC (text in ISO form or a DateTime).</summary>
        public static DateTime Utc(object value)
        {
            value = Plain(value);
            if (value is DateTime time)
                return time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : DateTime.SpecifyKind(time, DateTimeKind.Utc);
            return DateTime.Parse(Text(value), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
        }

        /// <summary>DBNull as null; whole numbers (a JSON file gives them as long) as int where they fit.</summary>
        public static object Plain(object value)
        {
            if (value == null || value is DBNull) return null;
            if (value is long number && number >= int.MinValue && number <= int.MaxValue) return (int)number;
            return value;
        }
    }
}
