// Stand-in for the reporting platform's data access (ValreNex.Reporting.View.Platform): the product database (SQL Server,
// which these machines lack) through its stored procedures, answered from the in-memory store (IonDataApi.DataStore):
// - a procedure that returns rows answers the store's rows kept under its name without schema ("spDAL_GetAlarms"); a row's
//   keys that start with '@' are the parameter values it answers to (a row without them answers every call), its other keys
//   are its columns;
// - a procedure that writes: "<table>_Insert" adds a row of its parameters (names without '@') to the store's <table>,
//   "<table>_Cleanup" and "<table>_Delete" remove the rows of <table> that match the parameters given (all rows when none is);
//   any other procedure keeps a row of its parameters under its own name;
// - sources are the store's "Sources" rows (ID, Name), measurements its "Measurements" rows (ID, Name, EngineeringName,
//   UnitName, UnitShortName, Cumulative); a source's or measurement's control id is its ID, its data store id the same ID
//   once the store knows it;
// - logged data are the store's "LoggedData" rows (SourceID, QuantityID, TimestampUTC, Value).
// The logical data store a call names ("ReportData", "Configuration", "SystemLog") is the one store.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using IonDataApi;
using ValreNex.Data;
using ValreNex.Reporting.View.ViewArguments;

namespace ValreNex.Reporting.View.Platform
{
    /// <summary>
    /// Which logged data points are left out or replaced: none; the repeated records of a source, measurement and time; the
    /// points without a value (Exclude); or those points given the value before them in their series (Substitute, NaN when
    /// there is none) or NaN (SubstituteNaN).
    /// </summary>
    public enum DataPointExclusionMethod
    {
        None,
        Duplicates,
        Exclude,
        Substitute,
        SubstituteNaN
    }

    public static class PlatformDataAccessFactory
    {
        public static PlatformDataAccess GetInstance() => new PlatformDataAccess();
    }

    public class PlatformDataAccess
    {
        /// <summary>The seconds a command of the product database may take.</summary>
        public int CommandTimeout { get; set; } = 30;

        /// <summary>The connection string of the logical data store ("ReportData"): the program's setting of that name (null when there is none).</summary>
        public string GetConnectionString(string dataStore) => System.Configuration.ConfigurationManager.ConnectionStrings[dataStore]?.ConnectionString;

        #region Stored procedures

        public DataTable ExecuteTableProcedure(string dataStore, string procedureName, ParameterCollection parameters)
        {
            return ExecuteTableProcedure(dataStore, procedureName, parameters, null, null);
        }

        public DataTable ExecuteTableProcedure(string dataStore, string procedureName, ParameterCollection parameters, DataTable destination)
        {
            return ExecuteTableProcedure(dataStore, procedureName, parameters, destination, null);
        }

        /// <summary>
        /// The procedure's rows, filled into the destination table (a new one when none is given) as a data adapter fills it:
        /// a column renamed by the mapping goes to its data set column, a column the table lacks is added.
        /// </summary>
        public DataTable ExecuteTableProcedure(string dataStore, string procedureName, ParameterCollection parameters, DataTable destination, DataTableMapping mapping)
        {
            string name = Store.ProcedureName(procedureName);
            var rows = Store.Rows(name).Where(row => Answers(row, parameters)).ToList();
            return Fill(destination ?? new DataTable(name), rows, mapping);
        }

        /// <summary>The first value of the procedure's first row; null when it returns none.</summary>
        public object ExecuteScalarProcedure(string dataStore, string procedureName, ParameterCollection parameters)
        {
            var table = ExecuteTableProcedure(dataStore, procedureName, parameters);
            return table.Rows.Count > 0 && table.Columns.Count > 0 ? Store.Plain(table.Rows[0][0]) : null;
        }

        /// <summary>Writes as the procedure's name says (see the file's head); returns the number of rows written or removed.</summary>
        public int ExecuteNonQueryProcedure(string dataStore, string procedureName, ParameterCollection parameters)
        {
            string name = Store.ProcedureName(procedureName);
            var values = (parameters ?? new ParameterCollection()).ToDictionary(p => p.ParameterName.TrimStart('@'), p => Store.Plain(p.Value));
            int cut = name.LastIndexOf('_');
            string table = cut < 0 ? name : name.Substring(0, cut);
            string verb = cut < 0 ? string.Empty : name.Substring(cut + 1);
            lock (DataStore.SyncRoot)
            {
                if (verb.Equals("Cleanup", StringComparison.OrdinalIgnoreCase) || verb.Equals("Delete", StringComparison.OrdinalIgnoreCase))
                {
                    return DataStore.Rows(table).RemoveAll(row => values.All(v => Store.Text(Store.Get(row, v.Key)) == Store.Text(v.Value)));
                }
                DataStore.Rows(verb.Equals("Insert", StringComparison.OrdinalIgnoreCase) ? table : name).Add(values);
                return 1;
            }
        }

        private static bool Answers(Dictionary<string, object> row, ParameterCollection parameters)
        {
            return row.Keys.Where(k => k.StartsWith("@", StringComparison.Ordinal)).All(key =>
            {
                var parameter = parameters?.FirstOrDefault(p => string.Equals(p.ParameterName, key, StringComparison.OrdinalIgnoreCase));
                return Store.Text(row[key]) == Store.Text(parameter?.Value);
            });
        }

        private static DataTable Fill(DataTable table, List<Dictionary<string, object>> rows, DataTableMapping mapping)
        {
            string ColumnOf(string key) => mapping != null && mapping.ColumnMappings.Contains(key) ? mapping.ColumnMappings[key].DataSetColumn : key;

            foreach (var key in rows.SelectMany(r => r.Keys).Where(k => !k.StartsWith("@", StringComparison.Ordinal)).Distinct())
            {
                string column = ColumnOf(key);
                if (!table.Columns.Contains(column))
                {
                    var types = rows.Select(r => Store.Get(r, key)?.GetType()).Where(t => t != null).Distinct().ToList();
                    table.Columns.Add(column, types.Count == 1 ? types[0] : typeof(object));
                }
            }
            foreach (var row in rows)
            {
                var tableRow = table.NewRow();
                foreach (var pair in row.Where(p => !p.Key.StartsWith("@", StringComparison.Ordinal)))
                {
                    tableRow[ColumnOf(pair.Key)] = Store.Plain(pair.Value) ?? DBNull.Value;
                }
                table.Rows.Add(tableRow);
            }
            return table;
        }

        #endregion

        #region Identity mappings

        public IdentityMappingCollection GetSourceIdentityMappingCollection(SourceIdListArgument sources)
        {
            var result = new IdentityMappingCollection();
            foreach (string controlId in sources?.SourceIdList ?? new List<string>())
            {
                var row = Find("Sources", controlId);
                result.Add(new SourceIdentityMapping(Store.Text(row == null ? null : Store.Get(row, "Name")), controlId, row == null ? null : controlId));
            }
            return result;
        }

        public IdentityMappingCollection GetMeasurementIdentityMappingCollection(MeasurementIdListArgument measurements)
        {
            var result = new IdentityMappingCollection();
            foreach (int id in measurements?.MeasurementIdList ?? new List<int>())
            {
                string controlId = id.ToString();
                var row = Find("Measurements", controlId);
                result.Add(new MeasurementIdentityMapping(Store.Text(row == null ? null : Store.Get(row, "Name")), controlId, row == null ? null : controlId));
            }
            return result;
        }

        /// <summary>Completes a mapping known by name or control id: the control id of its name, or the name of its control id.</summary>
        public void UpdateIdentityMapping(IIdentityMapping identity)
        {
            if (!(identity is IdentityMapping mapping)) return;
            string table = mapping is SourceIdentityMapping ? "Sources" : "Measurements";
            var row = mapping.ControlId != null ? Find(table, mapping.ControlId)
                : Store.Rows(table).Find(r => Store.Text(Store.Get(r, "Name")) == mapping.Name);
            if (row == null) return;
            mapping.ControlId = Store.Text(Store.Get(row, "ID"));
            mapping.Name = mapping.Name ?? Store.Text(Store.Get(row, "Name"));
        }

        public void UpdateIdentityMapping(IdentityMappingCollection identities)
        {
            identities.ForEach(UpdateIdentityMapping);
        }

        /// <summary>Sets the data store id of each mapping whose control id the store knows.</summary>
        public void GetDataStoreIds(IdentityMappingCollection identities)
        {
            foreach (var mapping in identities.OfType<IdentityMapping>().Where(m => m.ControlId != null))
            {
                bool known = Find(mapping is SourceIdentityMapping ? "Sources" : "Measurements", mapping.ControlId) != null;
                mapping.DataStoreId = known ? mapping.ControlId : null;
            }
        }

        /// <summary>The names of the sources (by control id) that the store knows.</summary>
        public Dictionary<string, string> GetDisplayNameList(string[] sourceControlIds)
        {
            return sourceControlIds.Distinct().Select(id => new { id, row = Find("Sources", id) }).Where(s => s.row != null)
                .ToDictionary(s => s.id, s => Store.Text(Store.Get(s.row, "Name")));
        }

        public MeasurementMetaData GetMeasurementMetaData(string controlMeasurementId)
        {
            var row = controlMeasurementId == null ? null : Find("Measurements", controlMeasurementId);
            if (row == null) return null;
            object cumulative = Store.Get(row, "Cumulative");
            return new MeasurementMetaData
            {
                Name = Store.Text(Store.Get(row, "Name")),
                EngineeringName = Store.Text(Store.Get(row, "EngineeringName")),
                UnitName = Store.Text(Store.Get(row, "UnitName")),
                UnitShortName = Store.Text(Store.Get(row, "UnitShortName")),
                MeasurementCumulative = cumulative is bool isCumulative ? (isCumulative ? "Cumulative" : null) : Store.Text(cumulative)
            };
        }

        /// <summary>The data store ids of the mappings, as a SQL list ("1,2"); null when none has one.</summary>
        public string DataStoreIdsToSqlDelimitedString(IdentityMappingCollection identities)
        {
            return ArrayToSqlDelimitedString(identities.Where(i => i?.DataStoreId != null).Select(i => i.DataStoreId).ToArray());
        }

        /// <summary>The values as a SQL list ("1,2"); null when there are none.</summary>
        public string ArrayToSqlDelimitedString<T>(T[] values)
        {
            return values == null || values.Length == 0 ? null : string.Join(",", values);
        }

        private static Dictionary<string, object> Find(string table, string id) => Store.Rows(table).Find(r => Store.Text(Store.Get(r, "ID")) == id);

        #endregion

        #region Logged data and measurement hierarchies

        /// <summary>An empty table of logged data: SourceId, MeasurementId, TimestampUtc (to the second), FractionOfASecond, Value.</summary>
        public DataTable GetLoggedDataSchema()
        {
            var table = new DataTable("LoggedData");
            table.Columns.Add("SourceId", typeof(string));
            table.Columns.Add("MeasurementId", typeof(int));
            table.Columns.Add("TimestampUtc", typeof(DateTime));
            table.Columns.Add("FractionOfASecond", typeof(float));
            table.Columns.Add("Value", typeof(double));
            return table;
        }

        /// <summary>The logged data of the sources and measurements (by data store id) from startUtc up to endUtc, in time order.</summary>
        public DataTable GetLoggedData(IEnumerable<IIdentityMapping> sources, IEnumerable<IIdentityMapping> measurements, DateTime startUtc, DateTime endUtc, DataPointExclusionMethod exclusion)
        {
            var sourceIds = new HashSet<string>((sources ?? new IIdentityMapping[0]).Where(s => s?.DataStoreId != null).Select(s => s.DataStoreId));
            var measurementIds = new HashSet<string>((measurements ?? new IIdentityMapping[0]).Where(m => m?.DataStoreId != null).Select(m => m.DataStoreId));
            var points = Store.Rows("LoggedData")
                .Select(r => new { Source = Store.Text(Store.Get(r, "SourceID")), Measurement = Store.Text(Store.Get(r, "QuantityID")), Time = Store.Utc(Store.Get(r, "TimestampUTC")), Value = Store.Get(r, "Value") })
                .Where(p => sourceIds.Contains(p.Source) && measurementIds.Contains(p.Measurement) && p.Time >= startUtc.ToUniversalTime() && p.Time < endUtc.ToUniversalTime())
                .OrderBy(p => p.Source).ThenBy(p => int.Parse(p.Measurement)).ThenBy(p => p.Time).ToList();
            if (exclusion == DataPointExclusionMethod.Duplicates)
            {
                points = points.GroupBy(p => new { p.Source, p.Measurement, p.Time }).Select(g => g.First()).ToList();
            }
            if (exclusion == DataPointExclusionMethod.Exclude)
            {
                points = points.Where(p => p.Value != null).ToList();
            }

            var table = GetLoggedDataSchema();
            object last = null;
            for (int i = 0; i < points.Count; i++)
            {
                var point = points[i];
                var second = new DateTime(point.Time.Ticks - point.Time.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc);
                bool sameSeries = i > 0 && points[i - 1].Source == point.Source && points[i - 1].Measurement == point.Measurement;
                object value = point.Value == null ? (object)DBNull.Value : Convert.ToDouble(point.Value);
                if (point.Value == null && (exclusion == DataPointExclusionMethod.SubstituteNaN || exclusion == DataPointExclusionMethod.Substitute))
                {
                    value = exclusion == DataPointExclusionMethod.Substitute && sameSeries && last is double ? last : double.NaN;
                }
                table.Rows.Add(point.Source, int.Parse(point.Measurement), second, (float)(point.Time - second).TotalSeconds, value);
                last = value;
            }
            return table;
        }

        /// <summary>The control ids of the measurements logged for the sources (by control id).</summary>
        public HashSet<string> GetLoggedMeasurements(string[] sourceControlIds)
        {
            var sources = new HashSet<string>(sourceControlIds);
            return new HashSet<string>(Store.Rows("LoggedData").Where(r => sources.Contains(Store.Text(Store.Get(r, "SourceID"))))
                .Select(r => Store.Text(Store.Get(r, "QuantityID"))));
        }

        /// <summary>The simple measurement hierarchy ("99"): the store's "SimpleMeasurementHierarchy" rows, in the columns of spDAL_GetMeasurementHierarchyNodes.</summary>
        public DataTable LoadSimpleMeasurementHierarchy()
        {
            return Fill(new DataTable("SimpleMeasurementHierarchy"), Store.Rows("SimpleMeasurementHierarchy"), null);
        }

        #endregion
    }
}
