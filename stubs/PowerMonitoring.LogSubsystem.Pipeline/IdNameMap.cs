// Stand-in for the maker's PowerMonitoring.LogSubsystem.Pipeline library: maps of names (of measurements, sources)
// to their ids in the product database, loaded by a query of the map's own. The rows come from QueryReader when the
// host sets it (to answer from its data store); otherwise the query runs against the ION_Data database.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using ValreNex.Configuration.IONEnterprise;

namespace PowerMonitoring.LogSubsystem.Pipeline
{
    public abstract class IdNameMap
    {
        public const string DatabaseName = "ION_Data";

        private volatile Dictionary<string, int> m_Ids = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Runs a map's query and reads its rows; null runs it against the ION_Data database
        /// (the program's connection string of that name).
        /// </summary>
        public static Func<string, IDataReader> QueryReader { get; set; }

        protected abstract string NameMapQuery { get; }

        protected abstract int IdColumnIndex { get; }

        protected abstract int NameColumnIndex { get; }

        /// <summary>(Re)loads the map; where a name comes back more than once, its last row wins.</summary>
        public void Load()
        {
            var ids = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            Func<string, IDataReader> queryReader = QueryReader;
            if (queryReader != null)
            {
                using (IDataReader reader = queryReader(NameMapQuery))
                {
                    Read(reader, ids);
                }
            }
            else
            {
                using (SqlConnection connection = new ConnectionStringProvider().GetConnection(DatabaseName))
                {
                    connection.Open();
                    using (var command = new SqlCommand(NameMapQuery, connection))
                    using (IDataReader reader = command.ExecuteReader())
                    {
                        Read(reader, ids);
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

        private void Read(IDataReader reader, IDictionary<string, int> ids)
        {
            while (reader.Read())
            {
                if (reader.IsDBNull(IdColumnIndex) || reader.IsDBNull(NameColumnIndex))
                {
                    continue;
                }
                ids[Convert.ToString(reader.GetValue(NameColumnIndex), CultureInfo.InvariantCulture)] =
                    Convert.ToInt32(reader.GetValue(IdColumnIndex), CultureInfo.InvariantCulture);
            }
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
