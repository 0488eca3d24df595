// The EPSS configuration and run store, read through the platform's data access (stored procedures of the "Configuration"
// data store; here answered by name from the in-memory store, a row's "@" keys being the parameter values it answers to).
// Each procedure returns the columns below (a missing column reads as no value); times are UTC.
//
// | procedure                      | parameters                 | columns |
// | spEPSS_GetGroups               |                            | GroupID, GroupName, TimeZoneID (Windows or IANA id; the server's zone when empty), TestFrequencyDays |
// | spEPSS_GetLogicalSources       |                            | LogicalSourceID, GroupID, LogicalSourceName, Description, LogicalSourceType ("Generator", "TransferSwitch" or "Equipment"), NamePlateRating, NamePlateUnit, NamePlateLogicalMeasurementID, EvaluationMethodID (GeneratorEvalutionMethod), RequiredTimeToEpsAvailable (seconds), PriorityLevelID, Rating |
// | spEPSS_GetLogicalMeasurements  |                            | LogicalSourceID (0: a definition of no source), LogicalMeasurementID, LogicalMeasurementTypeID (LogicalMeasurementTypes), LogicalMeasurementName, LogicalMeasurementShortName, LogicalMeasurementUnit, SourceID, MeasurementID, IsAggregatable, IsChartable, IsInterval, Enabled (default true), ActiveValue |
// | spEPSS_GetPriorityLevels       |                            | PriorityLevelID, PriorityLevelName, RequiredTransferTimeSeconds, PowerOutageEnabled, PriorityColor (ARGB) |
// | spEPSS_GetEvaluationCriteria   |                            | LogicalSourceID, TestTypeID (TestTypes 1-4), SequenceNumber, Threshold, DurationMinutes |
// | spEPSS_GetGroupLoadSources     |                            | GroupID, SourceID, MeasurementID, PriorityLevelID |
// | spEPSS_GetTestTypes            |                            | TestTypeID, TestTypeName |
// | spEPSS_GetRunHistory           |                            | RunID, GroupID, RunName, StartUtc, EndUtc, RunReasonID (RunReason), InactiveGeneratorIDs, InactiveTransferSwitchIDs ("1,2"), LeadATSID |
// | spEPSS_GetRunResults           | @RunID                     | LogicalSourceID, TestTypeID (TestTypes), SequenceNumber, ActualSeconds, RequiredSeconds, CriteriaMet |
// | spEPSS_GetLogicalSourceEvents  | @LogicalSourceID           | LogicalSourceId, EventStateId (EventStates), TimeStampUtc, PowerOutage |
// | spEPSS_GetRawGeneratorEvents   | @LogicalSourceID           | LogicalMeasurementID, TimeStampUtc, Value |
// | spEPSS_GetStartWaveformInfo    | @SourceID, @MeasurementID  | StartIDs (the start's waveform ids, "12,13"), TimeStampUtc |
// | spEPSS_GetUpsGroups            |                            | UpsGroupID, UpsGroupName, DeviceID, DeviceName, SourceID |
// | spEPSS_RefreshRunHistory       | @GroupID                   | (writes: the store finds the group's new runs) |
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using JaldeMex.Power.Solutions.EPSS.Configuration.Business;
using ValreNex.Data;
using ValreNex.Reporting.View.Platform;

namespace JaldeMex.Power.Solutions.EPSS.Configuration.DataAccess
{
    public class EPSSConfigurationDataAccess : IDataAccess
    {
        /// <summary>
        /// All procedures run against this data store.
        /// </summary>
        private const string DataStore = "Configuration";

        /// <summary>
        /// Column names must match what the business layer reads, and types its Field&lt;T&gt;
        /// calls; Field&lt;int&gt; on a double column throws InvalidCastException.
        /// </summary>
        public DataTable GetGroups() => Read("spEPSS_GetGroups", "GroupID:int GroupName TimeZoneID TestFrequencyDays:double");

        public DataTable GetLogicalSources() => Read("spEPSS_GetLogicalSources",
            "LogicalSourceID:int GroupID:int LogicalSourceName Description LogicalSourceType NamePlateRating:int NamePlateUnit NamePlateLogicalMeasurementID:int EvaluationMethodID:int RequiredTimeToEpsAvailable:double PriorityLevelID:int Rating:double");

        public DataTable GetLogicalMeasurements() => Read("spEPSS_GetLogicalMeasurements",
            "LogicalSourceID:int LogicalMeasurementID:int LogicalMeasurementTypeID:int LogicalMeasurementName LogicalMeasurementShortName LogicalMeasurementUnit SourceID:int MeasurementID:int IsAggregatable:bool IsChartable:bool IsInterval:bool Enabled:bool ActiveValue");

        public DataTable GetPriorityLevels() => Read("spEPSS_GetPriorityLevels", "PriorityLevelID:int PriorityLevelName RequiredTransferTimeSeconds:double PowerOutageEnabled:bool PriorityColor:int");

        public DataTable GetEvaluationCriteria() => Read("spEPSS_GetEvaluationCriteria", "LogicalSourceID:int TestTypeID:int SequenceNumber:int Threshold:double DurationMinutes:double");

        public DataTable GetGroupLoadSources() => Read("spEPSS_GetGroupLoadSources", "GroupID:int SourceID:int MeasurementID:int PriorityLevelID:int");

        public DataTable GetTestTypes() => Read("spEPSS_GetTestTypes", "TestTypeID:int TestTypeName");

        public DataTable GetRunHistory() => Read("spEPSS_GetRunHistory",
            "RunID:int GroupID:int RunName StartUtc:date EndUtc:date RunReasonID:int InactiveGeneratorIDs InactiveTransferSwitchIDs LeadATSID:int");

        public DataTable GetRunResults(int runId) => Read("spEPSS_GetRunResults",
            "LogicalSourceID:int TestTypeID:int SequenceNumber:int ActualSeconds:double RequiredSeconds:double CriteriaMet:bool", "@RunID", runId);

        /// <summary>
        /// One procedure call per source, merged into one table; an empty id list gives a table
        /// with no columns.
        /// </summary>
        public DataTable GetLogicalSourceEvents(List<int> logicalSourceIds, DateTime startUtc, DateTime endUtc) =>
            Between(logicalSourceIds.Select(id => Read("spEPSS_GetLogicalSourceEvents", "LogicalSourceId:int EventStateId:int TimeStampUtc:date PowerOutage:bool", "@LogicalSourceID", id)),
                startUtc, endUtc);

        /// <summary>
        /// The procedure returns all the source's rows; the time range is applied here.
        /// </summary>
        public DataTable GetRawGeneratorEvents(int logicalSourceId, DateTime startUtc, DateTime endUtc) =>
            Between(new[] { Read("spEPSS_GetRawGeneratorEvents", "LogicalMeasurementID:int TimeStampUtc:date Value:double", "@LogicalSourceID", logicalSourceId) }, startUtc, endUtc);

        public void RefreshRunHistory(int groupId)
        {
            var parameters = new ParameterCollection();
            parameters.AddInputParameter("@GroupID", groupId);
            // Nothing is read back; the new runs appear in the next GetRunHistory.
            PlatformDataAccessFactory.GetInstance().ExecuteNonQueryProcedure(DataStore, "spEPSS_RefreshRunHistory", parameters);
        }

        public List<KeyValuePair<string, DateTime>> GetAllStartWaveformInfo(int sourceId, int measurementId) =>
            Read("spEPSS_GetStartWaveformInfo", "StartIDs TimeStampUtc:date", "@SourceID", sourceId, "@MeasurementID", measurementId).AsEnumerable()
                .Select(r => new KeyValuePair<string, DateTime>(r.Field<string>("StartIDs"), r.Field<DateTime>("TimeStampUtc"))).OrderByDescending(p => p.Value).ToList();

        /// <summary>The latest <paramref name="numberOfStarts"/> starts of GetAllStartWaveformInfo.</summary>
        public List<KeyValuePair<string, DateTime>> GetTopNStartWaveformInfo(int sourceId, int measurementId, int numberOfStarts) =>
            GetAllStartWaveformInfo(sourceId, measurementId).Take(numberOfStarts).ToList();

        /// <summary>
        /// The procedure's rows in a table of the given columns ("Name" text, "Name:int", ":double", ":bool", ":date" UTC), converted
        /// from the store's values; parameters are name, value pairs.
        /// </summary>
        internal static DataTable Read(string procedure, string columns, params object[] parameters)
        {
            var parameterCollection = new ParameterCollection();
            // Expects name, value pairs; an odd count throws on the last name.
            for (int i = 0; i < parameters.Length; i += 2)
            {
                parameterCollection.AddInputParameter((string)parameters[i], parameters[i + 1]);
            }
            DataTable rows = PlatformDataAccessFactory.GetInstance().ExecuteTableProcedure(DataStore, procedure, parameterCollection);
            var table = new DataTable(procedure);
            // Names are separated by single spaces and cannot contain one.
            foreach (var column in columns.Split(' ').Select(c => c.Split(':')))
            {
                // Any suffix other than int, double or bool gives a DateTime column, so a
                // misspelled type becomes a date.
                table.Columns.Add(column[0], column.Length == 1 ? typeof(string) : column[1] == "int" ? typeof(int) : column[1] == "double" ? typeof(double) : column[1] == "bool" ? typeof(bool) : typeof(DateTime));
            }
            foreach (DataRow row in rows.Rows)
            {
                // A column the procedure does not return, or a null value, becomes DBNull; columns
                // follow the order given, not the store's.
                table.Rows.Add(table.Columns.Cast<DataColumn>().Select(c => !rows.Columns.Contains(c.ColumnName) || row.IsNull(c.ColumnName) ? DBNull.Value : Convert(row[c.ColumnName], c.DataType)).ToArray());
            }
            return table;
        }

        private static object Convert(object value, Type type)
        {
            // Invariant culture, so "1.5" parses the same on every server; a double converted to
            // int rounds to even, 2.5 giving 2, and text like "1.5" to int throws FormatException.
            if (type != typeof(DateTime)) return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            // Local times are converted to UTC, unspecified ones taken as UTC; text without an
            // offset is UTC, and text with +02:00 moves two hours earlier.
            return value is DateTime time ? DateTime.SpecifyKind(time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : time, DateTimeKind.Utc)
                : DateTime.Parse(value.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
        }

        /// <summary>The rows of the tables whose TimeStampUtc is from startUtc up to endUtc.</summary>
        private static DataTable Between(IEnumerable<DataTable> tables, DateTime startUtc, DateTime endUtc)
        {
            DataTable result = null;
            foreach (var table in tables)
            {
                // The schema comes from the first table; the others come from the same Read, so
                // they have the same columns.
                result = result ?? table.Clone();
                foreach (DataRow row in table.Rows)
                {
                    var time = row.Field<DateTime>("TimeStampUtc");
                    // Start is included and end excluded, so an event exactly at endUtc is left
                    // out.
                    if (time >= startUtc && time < endUtc) result.ImportRow(row);
                }
            }
            // Null only when there were no tables.
            return result ?? new DataTable();
        }
    }
}
