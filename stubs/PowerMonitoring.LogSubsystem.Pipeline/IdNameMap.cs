// Stand-in for the maker's PowerMonitoring.LogSubsystem.Pipeline library: maps of names (of measurements, sources)
// to their ids in the product database, loaded by a query of the map's own ("SELECT <columns> FROM <table> ...").
// The rows come from the shared in-memory store (IonDataApi.DataStore): the rows of the query's table, read at
// the columns the query selects (a column named alone, as table.column, or inside CAST(column AS type)).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using IonDataApi;

namespace PowerMonitoring.LogSubsystem.Pipeline
{
    public abstract class IdNameMap
    {
        private static readonly Regex s_Query = new Regex(@"^\s*SELECT\s+(?<columns>.+?)\s+FROM\s+(?<table>[\w\.\[\]]+)",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private static readonly Regex s_Cast = new Regex(@"^CAST\s*\(\s*(?<column>[\w\.\[\]]+)\s+AS\s+\w+\s*\)$", RegexOptions.IgnoreCase);

        private volatile Dictionary<string, int> m_Ids = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        protected abstract string NameMapQuery { get; }

        protected abstract int IdColumnIndex { get; }

        protected abstract int NameColumnIndex { get; }

        /// <summary>(Re)loads the map from the store; where a name comes back more than once, its last row wins.</summary>
        public void Load()
        {
            Match query = s_Query.Match(NameMapQuery);
            if (!query.Success)
            {
                throw new InvalidOperationException("The name map's query names no columns and table: " + NameMapQuery);
            }

            string[] columns = query.Groups["columns"].Value.Split(',').Select(ColumnName).ToArray();
            string idColumn = columns[IdColumnIndex];
            string nameColumn = columns[NameColumnIndex];

            var ids = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            lock (DataStore.SyncRoot)
            {
                foreach (Dictionary<string, object> row in DataStore.Rows(Unquote(query.Groups["table"].Value)))
                {
                    object id = Value(row, idColumn);
                    object name = Value(row, nameColumn);
                    if (id != null && name != null)
                    {
                        ids[Convert.ToString(name, CultureInfo.InvariantCulture)] = Convert.ToInt32(id, CultureInfo.InvariantCulture);
                    }
                }
            }
            m_Ids = ids;
        }

        public bool TryGetId(string name, out int id)
        {
            id = 0;
            return name != null && m_Ids.TryGetValue(name, out id);
        }

        /// <summary>The id of the name, or 0 when the map does not hold it.</summary>
        public int GetId(string name)
        {
            int id;
            return TryGetId(name, out id) ? id : 0;
        }

        private static string ColumnName(string selected)
        {
            string column = selected.Trim();
            Match cast = s_Cast.Match(column);
            if (cast.Success)
            {
                column = cast.Groups["column"].Value;
            }
            return Unquote(column.Split('.').Last());
        }

        private static string Unquote(string name)
        {
            return name.Replace("[", string.Empty).Replace("]", string.Empty);
        }

        private static object Value(Dictionary<string, object> row, string column)
        {
            object value = row.FirstOrDefault(c => string.Equals(c.Key, column, StringComparison.OrdinalIgnoreCase)).Value;
            return value is DBNull ? null : value;
        }
    }

    /// <summary>Measurement (quantity) names to their ids.</summary>
    public class MeasurementNameMap : IdNameMap
    {
        public static MeasurementNameMap Instance { get; } = new MeasurementNameMap();

        protected override string NameMapQuery => "SELECT ID, Name FROM dbo.Quantity";

        protected override int IdColumnIndex => 0;

        protected override int NameColumnIndex => 1;
    }

    /// <summary>Source (device) names to their ids.</summary>
    public class SourceNameMap : IdNameMap
    {
        public static SourceNameMap Instance { get; } = new SourceNameMap();

        protected override string NameMapQuery => "SELECT ID, Name FROM dbo.Source";

        protected override int IdColumnIndex => 0;

        protected override int NameColumnIndex => 1;
    }
}
