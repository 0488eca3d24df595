/*
 * Reads measurement, event, settings and log data out of SQL Server databases. Each public method
 * asks the connection-string provider for a connection by name, opens it, runs one query or stored
 * procedure built by GetCommand, and disposes the connection before returning. Results either go
 * row by row to a caller-supplied callback or are collected into a returned value.
 * ReadSourceMeasurements chains five tag queries on one shared connection, and a failure in any of
 * them is logged and skipped so the rest still run; the other readers let exceptions reach the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using ValreNex.SystemLog;
using PowerMonitoring.LogSubsystem.Pipeline;
using DraveDex.Cloud.Core;
using DraveDex.Cloud.Core.Configuration;

namespace DraveDex.Cloud.Agent.Pme
{
    public class PmeDatabase
    {
        // configuration subsystem access
        private readonly ValreNex.Configuration.IONEnterprise.ConnectionStringProvider _connectionStringProvider;

        public PmeDatabase()
        {
            _connectionStringProvider = new ValreNex.Configuration.IONEnterprise.ConnectionStringProvider();
        }

        /// <summary>
        /// Reports source/measurement pairs, one callback per row, from five queries run in a fixed
        /// order. Time-series and waveform quantities come first, then one event-log, one settings
        /// and one burst tag per source. Pairs are not de-duplicated across the queries, so the
        /// callback may see the same pair more than once.
        /// </summary>
        public void ReadSourceMeasurements(Action<string, string> sourceMeasurementAction)
        {
            if (sourceMeasurementAction == null)
            {
                throw new ArgumentNullException("sourceMeasurementAction");
            }

            // One connection serves all five reads, which works because each reader is disposed
            // before the next query starts.
            using (SqlConnection connection = _connectionStringProvider.GetConnection("ION_Data"))
            {
                connection.Open();

                ReadTimeSeriesTags(connection, sourceMeasurementAction);
                ReadWaveformTags(connection, sourceMeasurementAction);
                ReadEventTags(connection, sourceMeasurementAction);
                ReadSourceSettingTags(connection, sourceMeasurementAction);
                ReadBurstRmsTags(connection, sourceMeasurementAction);
            }
        }

        private static readonly SingleMessageLogger SingleLogger = new SingleMessageLogger("Database Query");
        
        /// <summary>
        /// Runs a two-column query and passes columns 0 and 1 of each row to the callback as
        /// strings. Both columns must be non-null text, since GetString does no conversion and
        /// throws on NULL. Any exception, including one thrown by the callback itself, is logged as
        /// a warning with the query text and swallowed. That ends the rest of this query's rows but
        /// lets the caller go on to the next query.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private static void ReadTagRecords(string query, SqlConnection connection,
            Action<string, string> sourceMeasurementAction)
        {
            try
            {
                using (SqlCommand command = GetCommand(query, connection))
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        sourceMeasurementAction(reader.GetString(0), reader.GetString(1));
                    }
                }
            }
            catch (Exception ex)
            {
                SingleLogger.WriteWarning(string.Format("Could not read tag records for '{0}': {1}", query, ex.Message), ex);
            }
        }

        private static void ReadTimeSeriesTags(SqlConnection connection,
            Action<string, string> sourceMeasurementAction)
        {
            ReadTagRecords("SELECT SourceName, QuantityName FROM dbo.vSourceQuantityName", connection,
                sourceMeasurementAction);
        }

        private static void ReadWaveformTags(SqlConnection connection, 
            Action<string, string> sourceMeasurementAction)
        {
            // Walks channel to recorder to source for quantities whose name contains "waveform".
            // DISTINCT collapses a source with several recorders or channels of the same quantity
            // into a single pair.
            ReadTagRecords(
                "SELECT DISTINCT S.Name, Q.Name FROM dbo.Channel AS C JOIN dbo.Quantity as Q on Q.ID = C.QuantityID AND Q.Name LIKE '%waveform%' JOIN dbo.Recorder AS R ON R.ID = C.RecorderID JOIN dbo.Source AS S ON S.ID = R.SourceID ",
                connection,
                sourceMeasurementAction);
        }

        private static void ReadEventTags(SqlConnection connection, 
            Action<string, string> sourceMeasurementAction)
        {
            // Pairs every Source row with the event-log measurement constant, written into the SQL
            // as a string literal, so each source gets an event-log tag whether or not it has any
            // events.
            ReadTagRecords(string.Format("SELECT Name, '{0}' from Source", PmeExtractTag.EventLogMeasurement),
                connection, sourceMeasurementAction);
        }

        private static void ReadSourceSettingTags(SqlConnection connection, 
            Action<string, string> sourceMeasurementAction)
        {
            ReadTagRecords(string.Format("SELECT Name, '{0}' FROM Source", 
                    PmeExtractTag.SourceSettingsMeasurement), connection, sourceMeasurementAction);
        }

        private static void ReadBurstRmsTags(SqlConnection connection, 
            Action<string, string> sourceMeasurementAction)
        {
            // Only sources with at least one Burst row get a burst tag. DISTINCT keeps one row per
            // source however many bursts it has.
            ReadTagRecords(string.Format("SELECT DISTINCT S.Name, '{0}' FROM Burst B JOIN Source S ON S.ID = B.SourceID",
                PmeExtractTag.BurstDataMeasurement), connection, sourceMeasurementAction);
        }

        /// <summary>
        /// Streams the logged values of one source and measurement between the two timestamps
        /// through the stored procedure. For each row it calls readingAction with the UTC timestamp
        /// and either a boxed double or null. Blank or whitespace names are rejected with
        /// ArgumentNullException.
        /// </summary>
        public void ReadSourceMeasurementData(string sourceName, string measurementName,
            DateTime startTimestampUtc, DateTime endTimestampUtc,
            Action<DateTime, object> readingAction)
        {
            if (readingAction == null)
            {
                throw new ArgumentNullException("readingAction");
            }

            if (string.IsNullOrWhiteSpace(sourceName))
            {
                throw new ArgumentNullException("sourceName");
            }

            if (string.IsNullOrWhiteSpace(measurementName))
            {
                throw new ArgumentNullException("measurementName");
            }

            using (SqlConnection connection = _connectionStringProvider.GetConnection("ION_Data"))
            {
                connection.Open();

                using (SqlCommand command = GetCommand("dbo.GetDatalogDataByName", connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@SourceNames", sourceName);
                    command.Parameters.AddWithValue("@QuantityNames", measurementName);
                    command.Parameters.AddWithValue("@MinTimestampUTC", startTimestampUtc);
                    command.Parameters.AddWithValue("@MaxTimestampUTC", endTimestampUtc);

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        // Columns are found by name once, before the loop, so the procedure's
                        // column order doesn't matter. A missing column throws here.
                        int timestampOrdinal = reader.GetOrdinal("TimestampUTC");
                        int valueOrdinal = reader.GetOrdinal("Value");
                        while (reader.Read())
                        {
                            // GetDouble does no conversion, so Value must be an SQL float column,
                            // and NULL is checked first because GetDouble throws on it. The
                            // timestamp gets no such check and must be non-null.
                            object value = reader.IsDBNull(valueOrdinal) ? null : (object)reader.GetDouble(valueOrdinal);
                            readingAction(reader.GetDateTime(timestampOrdinal), value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns system-log rows whose CategoryValue is 800, highest ID first. The DataColumns
        /// are defined first and then reused to build the SELECT list, so the query and the table
        /// always share one column order and rows can be copied by index. The caller owns the
        /// returned table.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        [SuppressMessage("Microsoft.Globalization", "CA1306:SetLocaleForDataTypes")]
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        public DataTable ReadSystemLog()
        {
            DataTable logTable = new DataTable();
            DataColumn logColumn;

            logColumn = new DataColumn("TimeStampUTC", typeof(DateTime));
            // Tags the timestamp column as UTC, so its values are stored and reported as UTC
            // rather than local or unspecified.
            logColumn.DateTimeMode = DataSetDateTime.Utc;
            logTable.Columns.Add(logColumn);
            logColumn = new DataColumn("Priority", typeof(string));
            logTable.Columns.Add(logColumn);
            logColumn = new DataColumn("Description", typeof(string));
            logTable.Columns.Add(logColumn);
            logColumn = new DataColumn("Source", typeof(string));
            logTable.Columns.Add(logColumn);
            logColumn = new DataColumn("Target", typeof(string));
            logTable.Columns.Add(logColumn);
            logColumn = new DataColumn("Computer", typeof(string));
            logTable.Columns.Add(logColumn);
            logColumn = new DataColumn("Category", typeof(string));
            logTable.Columns.Add(logColumn);
            logColumn = new DataColumn("Details", typeof(int));
            logTable.Columns.Add(logColumn);
            logColumn = new DataColumn("ID", typeof(int));
            logTable.Columns.Add(logColumn);

            // query to get the online logs from the database
            string query = "SELECT ";
            // Appends ", " after every name except the last. This gives "SELECT TimeStampUTC,
            // Priority, Description, Source, Target, Computer, Category, Details, ID".
            for (int i = 0; i < logTable.Columns.Count; i++)
            {
                query += logTable.Columns[i].ColumnName;
                if (i != logTable.Columns.Count - 1)
                {
                    query += ", ";
                }
            }
            // Adding, removing or reordering a DataColumn above changes this query too, and each
            // column name must exist in the view.
            query += " FROM dbo.vwSL_Event WHERE CategoryValue = 800 ORDER BY ID DESC";

            using (SqlConnection connection = _connectionStringProvider.GetConnection("ION_SystemLog"))
            {
                connection.Open();
                using (SqlCommand command = GetCommand(query, connection))
                using (SqlDataReader dataReader = command.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        // create a new row
                        DataRow logRow = logTable.NewRow();
                        // get all the values from the data reader
                        for (int i = 0; i < logTable.Columns.Count; i++)
                        {
                            // NULL arrives as DBNull, which the columns accept because they allow
                            // nulls by default. Other values must convert to the column's declared
                            // type.
                            logRow[i] = dataReader[i];
                        }
                        // add the row to the table
                        logTable.Rows.Add(logRow);
                    }
                }
            }

            return logTable;
        }

        /// <summary>
        /// Returns the stored exception text for one event ID. It returns null both when no row
        /// matches, where ExecuteScalar gives null, and when the stored value is NULL, where it
        /// gives DBNull.
        /// </summary>
        public string GetSystemLogException(int id)
        {
            using (SqlConnection connection = _connectionStringProvider.GetConnection("ION_SystemLog"))
            {
                connection.Open();
                using (SqlCommand command = GetCommand("SELECT [ExceptionDetails] FROM [dbo].[EventException] WHERE [EventID] = @id", connection))
                {
                    command.Parameters.AddWithValue("@id", id);
                    command.CommandType = CommandType.Text;

                    var value = command.ExecuteScalar();
                    return value == null || value == DBNull.Value ? null : value.ToString();
                }
            }
        }

        /// <summary>
        /// Streams events of one source with timestamps in [startUtc, endUtc], both ends included
        /// by BETWEEN. Each row becomes the six-entry record built by
        /// PmeEventFactory.CreateEventRecord. Equal bounds are allowed; a start after the end
        /// throws.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
        public void ReadSourceEventLog(string sourceSystemName, DateTime startUtc, DateTime endUtc, Action<string, DateTime, IDictionary<string, Object>> eventAction)
        {
            if (string.IsNullOrWhiteSpace(sourceSystemName))
            {
                throw new ArgumentNullException("sourceSystemName");
            }
            if (startUtc > endUtc)
            {
                throw new ArgumentException("Start time must be earlier than end time.", "startUtc");
            }
            if (eventAction == null)
            {
                throw new ArgumentNullException("eventAction");
            }

            const string query = @"SELECT 
       [SourceSystemName]
      ,[TimestampUTC]
      ,[Priority]
      ,[Type]
      ,[Cause]
      ,[CauseValue]
      ,[Effect]
      ,[EffectValue]
  FROM [dbo].[vEventLog2]
  WHERE SourceSystemName = @source
  AND TimestampUTC BETWEEN @start AND @end";

            using (SqlConnection connection = _connectionStringProvider.GetConnection("ION_Data"))
            {
                connection.Open();
                using (SqlCommand command = GetCommand(query, connection))
                {
                    command.CommandType = CommandType.Text;
                    command.Parameters.AddWithValue("@source", sourceSystemName);
                    command.Parameters.AddWithValue("@start", startUtc);
                    command.Parameters.AddWithValue("@end", endUtc);

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        int nameOrdinal = reader.GetOrdinal("SourceSystemName");
                        int timestampOrdinal = reader.GetOrdinal("TimestampUTC");
                        int priorityOrdinal = reader.GetOrdinal("Priority");
                        int causeOrdinal = reader.GetOrdinal("Cause");
                        int causeValueOrdinal = reader.GetOrdinal("CauseValue");
                        int effectOrdinal = reader.GetOrdinal("Effect");
                        int effectValueOrdinal = reader.GetOrdinal("EffectValue");
                        int typeOrdinal = reader.GetOrdinal("Type");
                        while (reader.Read())
                        {
                            string sourceName = reader.GetString(nameOrdinal);
                            DateTime timestampUtc = reader.GetDateTime(timestampOrdinal);
                            // NULL cause and effect columns and their values become null before
                            // the factory sees them. Priority and type are passed raw, so a NULL
                            // there arrives as DBNull, whose ToString gives an empty string.
                            IDictionary<string, object> eventRecord = PmeEventFactory.CreateEventRecord(
                                reader[priorityOrdinal],
                                reader.IsDBNull(causeOrdinal) ? null : reader[causeOrdinal],
                                reader.IsDBNull(causeValueOrdinal) ? null : reader[causeValueOrdinal],
                                reader.IsDBNull(effectOrdinal) ? null : reader[effectOrdinal],
                                reader.IsDBNull(effectValueOrdinal) ? null : reader[effectValueOrdinal],
                                reader[typeOrdinal]);
                            eventAction(sourceName, timestampUtc, eventRecord);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Streams each stored setting of one source as source name, quantity, value text and
        /// last-verified time. All four columns are read with typed getters, so each must be
        /// non-null and Value must be a character column. A NULL throws and ends the read.
        /// </summary>
        public void ReadSourceSettings(string sourceSystemName, 
            Action<string, string, string, DateTime> sourceSettingsAction)
        {
            if (string.IsNullOrWhiteSpace(sourceSystemName))
            {
                throw new ArgumentNullException("sourceSystemName");
            }
            if (sourceSettingsAction == null)
            {
                throw new ArgumentNullException("sourceSettingsAction");
            }

            const string query = @"SELECT [SourceName], [QuantityName], [Value], [LastVerifiedUTC]
  FROM [dbo].[vDeviceSettings]
  WHERE [SourceName] = @source";

            using (SqlConnection connection = _connectionStringProvider.GetConnection("ION_Data"))
            {
                connection.Open();
                using (SqlCommand command = GetCommand(query, connection))
                {
                    command.CommandType = CommandType.Text;
                    command.Parameters.AddWithValue("@source", sourceSystemName);

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        int nameOrdinal = reader.GetOrdinal("SourceName");
                        int timestampOrdinal = reader.GetOrdinal("LastVerifiedUTC");
                        int quantityOrdinal = reader.GetOrdinal("QuantityName");
                        int valueOrdinal = reader.GetOrdinal("Value");
                        while (reader.Read())
                        {
                            string sourceName = reader.GetString(nameOrdinal);
                            DateTime lastCheckedTimestampUtc = reader.GetDateTime(timestampOrdinal);
                            string quantityName = reader.GetString(quantityOrdinal);
                            string value = reader.GetString(valueOrdinal);
                            sourceSettingsAction(sourceName, quantityName, value, lastCheckedTimestampUtc);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Returns standard measurement names in ascending order. When customMeasurementsOnly is
        /// true, only rows with ID above 10000 are included; otherwise every row is. The names go
        /// into a list because the connection is closed before the caller enumerates the result.
        /// </summary>
        public IEnumerable<string> GetMeasurementStandardNames(bool customMeasurementsOnly)
        {
            List<string> measurements = new List<string>();
            using (SqlConnection connection = _connectionStringProvider.GetConnection("ION_Network"))
            {
                connection.Open();
                using (SqlCommand command = GetCommand(
                    "SELECT [ID], [StandardName] FROM [dbo].[MM_MeasurementMap] WHERE @customOnly = 0 OR ID > 10000 ORDER BY [StandardName] ASC",
                    connection))
                {
                    command.CommandType = CommandType.Text;
                    // The flag is sent as a bit. With 0 the first WHERE condition holds for every
                    // row; with 1 only the ID test filters.
                    command.Parameters.AddWithValue("@customOnly", customMeasurementsOnly);

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        // 0th column is ID, 1st column is name
                        while (reader.Read())
                        {
                            measurements.Add(reader.GetString(1));
                        }
                    }
                }
            }
            return measurements;
        }

        /// <summary>
        /// Returns the Signature of one row as text, or null when the table is empty or the value
        /// is NULL.
        /// </summary>
        public string GetDataSourceSignature()
        {
            string signature = null;
            using (SqlConnection connection = _connectionStringProvider.GetConnection("ApplicationModules"))
            {
                connection.Open();
                using (SqlCommand command = GetCommand(
                    "SELECT TOP 1 [Signature] FROM [DataSourceBus].[DataSource]",
                    connection))
                {
                    command.CommandType = CommandType.Text;
                    object value = command.ExecuteScalar();
                    if (value != null && value != DBNull.Value)
                    {
                        signature = value.ToString();
                    }
                }
            }
            return signature;
        }

        /// <summary>
        /// Binds the query to the connection and sets its timeout in seconds from the agent
        /// settings, passing 300 as the default and 30 and 3600 as the limits. The caller owns the
        /// returned command and must dispose it, as every caller here does with using.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        public static SqlCommand GetCommand(string query, SqlConnection connection)
        {
            SqlCommand command = new SqlCommand(query, connection);

            int timeoutSeconds = DraveDex.Cloud.Core.Configuration.CloudAgentSettings.GetValue<int>(DB_TIMEOUT_SETTING, DB_TIMEOUT_DEFAULT, DB_TIMEOUT_MIN, DB_TIMEOUT_MAX);
            command.CommandTimeout = timeoutSeconds;

            return command;
        }

        private const string DB_TIMEOUT_SETTING = "DatabaseTimeoutSeconds";
        private const int DB_TIMEOUT_DEFAULT = 300;
        private const int DB_TIMEOUT_MIN = 30;
        private const int DB_TIMEOUT_MAX = 3600;
    }
}
