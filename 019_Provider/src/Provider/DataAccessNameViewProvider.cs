/*
 * Implements a report view provider that returns a sample table and, as a side effect, writes one
 * value into a database. The host first passes each argument envelope to DeserializeViewArgument,
 * which stores it in a private field. GetData then calls LogDataValue, which does nothing unless
 * LogTotals was true. When it is true, that path makes sure the source and its time zone exist in
 * both databases, looks up the source and measurement IDs, and inserts the value with a timestamp
 * taken from the date range argument. Each database call uses a fresh command and connection built
 * by NewDatabaseCommand from configuration.
 */
using System;
using System.ComponentModel.Composition;
using System.Data;
using System.Data.SqlClient;
using JaldeMex.Reporting.DataAccessNameProviderExtension;
using ValreNex.Reporting.View;
using ValreNex.Reporting.View.ViewArguments;
using ValreNex.Reporting.View.Platform;
using ValreNex.Configuration;
using ValreNex.Data;
using ValreNex.Reporting.View.Processor;

namespace JaldeMex.Reporting.DataAccessNameProviderExtension.Provider
{
    /// <summary>
    /// The Export attribute lets a MEF composition container discover this class as an
    /// IViewProvider.
    /// </summary>
    [Export(typeof(IViewProvider))]
    public class DataAccessNameViewProvider : ViewProviderBase
    {
        /// <summary>
        /// Identifiers passed to NewDatabaseCommand, which resolves a connection string and timeout
        /// for each through Configurator; the first serves inserts and lookups, the second only
        /// time zone and source registration.
        /// </summary>
        private const string c_IonDataDatabase = "ION_Data";
        private const string c_IonNetworkDatabase = "ION_Network";

        /// <summary>
        /// Inline exec text with positional arguments; LogData binds the values by parameter name.
        /// </summary>
        private const string c_InsertStoredProc = "exec ION_Data.dbo.Custom_InsertDataLog @SourceID, @MeasurementID, @TimeStampUTC , @LogValue";
        /// <summary>
        /// The lookup procedures return a scalar that is read as text and parsed to an int, with an
        /// empty result mapped to -1.
        /// </summary>
        private const string c_GetIDForMeasurement = "exec spDAL_GetIDForMeasurement @MeasurementName";
        private const string c_GetIDForSource = "exec spDAL_GetIDForSource @SourceName";

        /// <summary>
        /// Used as both title and body of the info message posted when either ID lookup yields -1.
        /// </summary>
        private const string c_DataWarning = "Could not determine custom Source or Measurement to log data";

        private double m_LogValue;
        private string m_SourceName;

        /// <summary>
        /// Parsed date range. It is null when the DateTimeStamp argument could not be deserialized,
        /// and m_RawDateRange then holds the raw text instead.
        /// </summary>
        private DateRangeArgument m_DateRange;
        private string m_RawDateRange;
        private string m_MeasurementName;

        /// <summary>
        /// Gate for all database work: LogDataValue returns at once unless this is true, and it
        /// stays false until a LogTotals argument sets it.
        /// </summary>
        private bool m_LogTotals;

        /// <summary>
        /// Supplies the base class with the platform data access object taken from the shared
        /// factory.
        /// </summary>
        protected override PlatformDataAccess GetPlatformDataAccessInstance()
        {
            return PlatformDataAccessFactory.GetInstance();
        }

        #region IViewProvider Members
        public override string[] GetArgumentNames()
        {
            return DataAccessNameDefinition.ArgumentNames;
        }

        /// <summary>
        /// Stores each recognised argument in a field and ignores unknown names. A field whose
        /// argument is not supplied keeps whatever value it already had.
        /// </summary>
        protected override void DeserializeViewArgument(ArgumentEnvelope argument)
        {
            switch (argument.ArgumentName)
            {
                case "DateTimeStamp":
                    // The structured form is tried first. On failure the raw text is kept and
                    // m_DateRange is cleared, so CreateSource and LogData take their fallback
                    // branches.
                    if (!Serializer.TryDeserialize<DateRangeArgument>(argument.ArgumentData, out m_DateRange))
                    {
                        // Raw DateRange
                        m_RawDateRange = argument.ArgumentData;
                        m_DateRange = null;
                    }
                    break;
                case "MeasurementName":
                    m_MeasurementName = argument.ArgumentData;
                    break;
                case "SourceName":
                    m_SourceName = argument.ArgumentData;
                    break;
                case "LogValue":
                    m_LogValue = Convert.ToDouble(argument.ArgumentData);
                    break;
                case "LogTotals":
                    // Convert.ToBoolean accepts only "True" or "False", ignoring case and
                    // surrounding spaces; any other text throws FormatException.
                    m_LogTotals = Convert.ToBoolean(argument.ArgumentData);
                    break;
            }
        }

        /// <summary>
        /// The table is built before logging runs. An exception thrown by LogDataValue therefore
        /// propagates out of GetData, and no table is returned.
        /// </summary>
        protected override DataTable GetData()
        {
            DataTable dataTable = GetSampleDataTable();
            LogDataValue();
            return dataTable;
        }

        /// <summary>
        /// The source is created or found before the ID lookups, so a source name seen for the
        /// first time can still resolve to an ID. The measurement is only looked up here, never
        /// created.
        /// </summary>
        private void LogDataValue()
        {
            if (m_LogTotals == false)
                return;

            CreateSource();
            int sourceId = GetSourceID();
            int measurementId = GetMeasurementID();

            // A -1 from either lookup means the name did not resolve. In that case nothing is
            // inserted and only an info message is posted.
            if (sourceId == -1 || measurementId == -1)
            {
                PostInfoMessage(c_DataWarning, c_DataWarning);
            }
            else
                LogData(sourceId, measurementId);
        }

        /// <summary>
        /// Inserts one row through the custom insert procedure. The timestamp is the range's end in
        /// UTC when a parsed range exists; otherwise the raw argument text is sent as a string for
        /// the database to interpret.
        /// </summary>
        private void LogData(int sourceID, int measurementID)
        {
            using (SqlCommand sqlCommand = NewDatabaseCommand(c_IonDataDatabase))
            {
                sqlCommand.CommandText = c_InsertStoredProc;
                sqlCommand.Parameters.Add(new SqlParameter("@SourceID", sourceID));
                sqlCommand.Parameters.Add(new SqlParameter("@MeasurementID", measurementID));

                if (m_DateRange == null)
                {
                    sqlCommand.Parameters.Add(new SqlParameter("@TimestampUTC", m_RawDateRange));
                }
                else
                {
                    sqlCommand.Parameters.Add(new SqlParameter("@TimestampUTC", m_DateRange.EndDateUtc));
                }
                sqlCommand.Parameters.Add(new SqlParameter("@LogValue", m_LogValue));

                // Each command carries its own new connection, which is opened just for this
                // single execution.
                sqlCommand.Connection.Open();
                sqlCommand.ExecuteNonQuery();
                sqlCommand.Connection.Close();
            }
        }

        private int GetSourceID()
        {
            using (SqlCommand sqlCommand = NewDatabaseCommand(c_IonDataDatabase))
            {
                sqlCommand.CommandText = c_GetIDForSource;
                sqlCommand.Parameters.Add(new SqlParameter("@SourceName", m_SourceName));

                sqlCommand.Connection.Open();
                // The scalar is turned into text so an empty result can be detected below. For
                // example, a result of 42 becomes "42" and then the int 42, while a DBNull result
                // becomes an empty string and so -1.
                string id = sqlCommand.ExecuteScalar().ToString();
                sqlCommand.Connection.Close();

                if (!string.IsNullOrEmpty(id))
                    return Convert.ToInt32(id);
                else
                    return -1;
            }
        }

        /// <summary>
        /// Same pattern as GetSourceID, applied to the measurement name.
        /// </summary>
        private int GetMeasurementID()
        {
            using (SqlCommand sqlCommand = NewDatabaseCommand(c_IonDataDatabase))
            {
                sqlCommand.CommandText = c_GetIDForMeasurement;
                sqlCommand.Parameters.Add(new SqlParameter("@MeasurementName", m_MeasurementName));

                sqlCommand.Connection.Open();
                string id = sqlCommand.ExecuteScalar().ToString();
                sqlCommand.Connection.Close();

                if (!string.IsNullOrEmpty(id))
                    return Convert.ToInt32(id);
                else
                    return -1;
            }
        }

        /// <summary>
        /// Picks the source's time zone: server local when there is no parsed range or the range is
        /// marked server-local, otherwise the range's named zone. It then registers the zone, an
        /// "unknown" source type and the source in the data database, followed by the zone and the
        /// source in the network database.
        /// </summary>
        private void CreateSource()
        {
            TimeZoneInfo timeZoneInfo;
            try
            {
                timeZoneInfo = m_DateRange == null || m_DateRange.IsServerLocal
                    ? TimeZoneInfo.Local
                    : TimeZoneInfo.FindSystemTimeZoneById(m_DateRange.CustomTimeZoneName);
            }
            catch (TimeZoneNotFoundException)
            {
                // An unrecognised custom zone name falls back to the server's local zone instead
                // of aborting the log.
                timeZoneInfo = TimeZoneInfo.Local;
            }

            // Each database keeps its own time zone table, so each one gets its own ID for the
            // same TimeZoneInfo.
            short ionDataTimeZoneId = GetIonDataTimeZoneId(timeZoneInfo);
            short ionDataSourceType = GetIonDataUnknownSourceType();
            AddSourceToIonData(m_SourceName, ionDataSourceType, ionDataTimeZoneId);

            short ionNetworkTimeZoneId = GetIonNetworkTimeZoneId(timeZoneInfo);
            AddSourceToIonNetwork(m_SourceName, ionNetworkTimeZoneId);
        }

        /// <summary>
        /// Create a time zone in ION_Data and return its ID
        /// </summary>
        /// <exception cref="ApplicationException">thrown if the stored procedure call failed</exception>
        private short GetIonDataTimeZoneId(TimeZoneInfo timeZoneInfo)
        {
            // The second using disposes the connection as well as the command, which closes it
            // even when an exception is thrown.
            using (SqlCommand sqlCommand = NewDatabaseCommand(c_IonDataDatabase))
            using (sqlCommand.Connection)
            {
                sqlCommand.CommandText = "InsertTimeZone";
                sqlCommand.CommandType = CommandType.StoredProcedure;

                sqlCommand.Parameters.AddWithValue("@DisplayName", timeZoneInfo.DisplayName);
                // Bias is the negated base offset in minutes. For a zone at UTC+02:00,
                // TotalMinutes is 120 and the bias passed is -120.
                sqlCommand.Parameters.AddWithValue("@Bias", -timeZoneInfo.BaseUtcOffset.TotalMinutes);
                sqlCommand.Parameters.AddWithValue("@DaylightBias", 0); // no concepts of standard vs daylight offset here
                sqlCommand.Parameters.AddWithValue("@RegistryKey", timeZoneInfo.Id);

                SqlParameter timeZoneIdParam = new SqlParameter("@ID", SqlDbType.SmallInt)
                {
                    Direction = ParameterDirection.Output
                };
                sqlCommand.Parameters.Add(timeZoneIdParam);

                sqlCommand.Connection.Open();
                sqlCommand.ExecuteNonQuery();

                // The output parameter carries the zone's ID back after ExecuteNonQuery; only a
                // null value is treated as failure here.
                if (timeZoneIdParam.Value == null)
                {
                    throw new ApplicationException(String.Format(
                        "Failed to create/retrieve time zone with display name {0} in the ION_Data database.",
                        timeZoneInfo.DisplayName));
                }

                return (short)timeZoneIdParam.Value;
            }
        }

        /// <summary>
        /// Create a source type named "unknown" in ION_Data and return its ID
        /// </summary>
        /// <exception cref="ApplicationException">thrown if the stored procedure call failed</exception>
        private short GetIonDataUnknownSourceType()
        {
            // Every source registered by this class gets this one source type.
            const string sourceTypeName = "unknown";
            using (SqlCommand sqlCommand = NewDatabaseCommand(c_IonDataDatabase))
            using (sqlCommand.Connection)
            {
                sqlCommand.CommandText = "InsertSourceType";
                sqlCommand.CommandType = CommandType.StoredProcedure;

                sqlCommand.Parameters.AddWithValue("@Name", sourceTypeName);
                SqlParameter sourceTypeIdParam = new SqlParameter("@ID", SqlDbType.SmallInt)
                {
                    Direction = ParameterDirection.Output
                };
                sqlCommand.Parameters.Add(sourceTypeIdParam);

                sqlCommand.Connection.Open();
                sqlCommand.ExecuteNonQuery();

                if (sourceTypeIdParam.Value == null)
                {
                    throw new ApplicationException(String.Format(
                        "Failed to create/retrieve source type \"{0}\" in the ION_Data database.", sourceTypeName));
                }

                return (short)sourceTypeIdParam.Value;
            }
        }

        /// <summary>
        /// Create a source in ION_Data
        /// </summary>
        /// <exception cref="ApplicationException">thrown if the stored procedure call failed</exception>
        private void AddSourceToIonData(string sourceName, short sourceTypeId, short timeZoneId)
        {
            using (SqlCommand sqlCommand = NewDatabaseCommand(c_IonDataDatabase))
            using (sqlCommand.Connection)
            {
                sqlCommand.CommandText = "InsertSource";
                sqlCommand.CommandType = CommandType.StoredProcedure;

                sqlCommand.Parameters.AddWithValue("@Name", sourceName);
                sqlCommand.Parameters.AddWithValue("@NamespaceID", (short)1); // default namespace
                sqlCommand.Parameters.AddWithValue("@SourceTypeID", sourceTypeId);
                sqlCommand.Parameters.AddWithValue("@TimeZoneID", timeZoneId);
                // The source name is reused as both the description and the display name.
                sqlCommand.Parameters.AddWithValue("@Description", sourceName);
                sqlCommand.Parameters.AddWithValue("@DisplayName", sourceName);

                // The returned ID is checked for null and then dropped; LogDataValue obtains the
                // ID afterwards through GetSourceID.
                SqlParameter sourceIdParam = new SqlParameter("@ID", SqlDbType.SmallInt)
                {
                    Direction = ParameterDirection.Output
                };
                sqlCommand.Parameters.Add(sourceIdParam);

                sqlCommand.Connection.Open();
                sqlCommand.ExecuteNonQuery();

                if (sourceIdParam.Value == null)
                {
                    throw new ApplicationException(String.Format(
                        "Failed to create/retrieve source with display name {0} in the ION_Data database.", sourceName));
                }
            }
        }

        /// <summary>
        /// Create a time zone in ION_Network and return its ID
        /// </summary>
        /// <exception cref="ApplicationException">thrown if the stored procedure call failed</exception>
        private short GetIonNetworkTimeZoneId(TimeZoneInfo timeZoneInfo)
        {
            // The network database receives the zone's full Windows registry path, while the data
            // database call receives the bare Id.
            string registryKey = String.Format(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Time Zones\{0}",
                timeZoneInfo.Id);
            using (SqlCommand sqlCommand = NewDatabaseCommand(c_IonNetworkDatabase))
            using (sqlCommand.Connection)
            {
                sqlCommand.CommandText = "spSRC_TimeZone_Add";
                sqlCommand.CommandType = CommandType.StoredProcedure;

                sqlCommand.Parameters.AddWithValue("@aRegistryKey", registryKey);
                sqlCommand.Parameters.AddWithValue("@aDisplayName", timeZoneInfo.DisplayName);

                SqlParameter timeZoneIdParam = new SqlParameter("@newID", SqlDbType.SmallInt)
                {
                    Direction = ParameterDirection.Output
                };
                sqlCommand.Parameters.Add(timeZoneIdParam);

                sqlCommand.Connection.Open();
                sqlCommand.ExecuteNonQuery();

                if (timeZoneIdParam.Value == null)
                {
                    throw new ApplicationException(String.Format(
                        "Failed to create/retrieve time zone with display name {0} in the ION_Network database.",
                        timeZoneInfo.DisplayName));
                }

                return (short)timeZoneIdParam.Value;
            }
        }

        /// <summary>
        /// Create a source in ION_Network
        /// </summary>
        /// <exception cref="ApplicationException">thrown if the stored procedure call failed</exception>
        private void AddSourceToIonNetwork(string sourceName, short timeZoneId)
        {
            using (SqlCommand sqlCommand = NewDatabaseCommand(c_IonNetworkDatabase))
            using (sqlCommand.Connection)
            {
                sqlCommand.CommandText = "spSRC_Source_Add";
                sqlCommand.CommandType = CommandType.StoredProcedure;

                sqlCommand.Parameters.AddWithValue("@aName", sourceName);
                sqlCommand.Parameters.AddWithValue("@aNamespaceID", (short)1); // default namespace
                sqlCommand.Parameters.AddWithValue("@aTimeZoneID", timeZoneId);

                // Here the source ID output is declared Int, unlike the SmallInt outputs used for
                // the data database.
                SqlParameter sourceIdParam = new SqlParameter("@ID", SqlDbType.Int)
                {
                    Direction = ParameterDirection.Output
                };
                sqlCommand.Parameters.Add(sourceIdParam);

                sqlCommand.Connection.Open();
                sqlCommand.ExecuteNonQuery();

                if (sourceIdParam.Value == null)
                {
                    throw new ApplicationException(String.Format(
                        "Failed to create/retrieve source with display name {0} in the ION_Network database.", sourceName));
                }
            }
        }

        /// <summary>
        /// Returns a new Command with the correct connection string
        /// </summary>
        /// <param name="databaseId">The database id.</param>
        /// <returns></returns>
        private static SqlCommand NewDatabaseCommand(string databaseId)
        {
            // A new Configurator is created for every command. Connection string and timeout are
            // both looked up by the same database identifier.
            Configurator config = new Configurator();
            string connectionString = config.GetConnectionString(databaseId);
            int timeout = config.GetTimeoutSeconds(databaseId);

            // The caller owns the returned command and its connection. The connection starts
            // closed, so each caller opens it before executing.
            var sqlCommand = new SqlCommand { CommandTimeout = timeout, Connection = new SqlConnection(connectionString) };

            return sqlCommand;
        }
        #endregion

        protected override ITableSchema TableSchema
        {
            // A new schema object is returned on every access.
            get { return new DataAccessNameViewSchema(); }
        }

        private DataTable GetRawData(DataTable dt)
        {
            LogDataValue();
            return dt;
        }

        private void ProcessData(DataTable dt)
        {
        }

        public override string Name
        {
            // Same text as the schema's TableName.
            get { return "ReportView_DataAccessName"; }
        }

        #region IViewProvider Members

        /// <summary>
        /// Synchronization object for the view provider instance
        /// </summary>
        protected object m_Lock = new object();
        #endregion
    }
}
