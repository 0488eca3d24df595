// Stand-in for the maker's ValreNex.Utilities library: helpers for database values and tables.
using System;
using System.Data;

namespace ValreNex.Utilities
{
    public static class DatabaseTools
    {
        /// <summary>A UTC time as SQL compares it, to the second.</summary>
        public const string SortableDatetimeComparisonFormatToTheSecond = "yyyy-MM-dd HH:mm:ss";

        public static object DBNullIfNull(object value) => value ?? DBNull.Value;

        public static object NullIfDBNull(object value) => value is DBNull ? null : value;

        public static bool IsDataTableDefined(DataTable table) => table != null;

        public static bool DoesDataTableContainData(DataTable table) => table != null && table.Rows.Count > 0;
    }
}
