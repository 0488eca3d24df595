/*
 * Produces the message rows logged against one report. It stores the ReportId argument and picks a
 * display time zone from whichever date-range, period-over-period or time-zone argument is
 * present. It then reads the rows from the SystemLog database through dbo.spDAL_GetReportMessages
 * and converts their timestamp columns with a TimeProcessor. GetData depends on fields set during
 * argument deserialization: the stored-procedure parameter and the time zone both come from there.
 * Until then the zone stays at the local machine zone.
 */
using System;
using System.ComponentModel.Composition;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using ValreNex.Data;
using ValreNex.Reporting.Processor;
using ValreNex.Reporting.View;
using ValreNex.Reporting.View.ViewArguments;
using ValreNex.Reporting.View.Processor;
using ValreNex.Reporting.View.Platform;

namespace ValreNex.Reporting.View.Provider
{
    [Export(typeof(IViewProvider))]
    public class MessagesViewProvider : ViewProviderBase
    {
        #region Private Members
        private string m_ReportId;
        /// <summary>
        /// The zone and the zone kind are handed to the TimeProcessor together; both start as local
        /// and are replaced as a pair by DeserializeOptionalArguments.
        /// </summary>
        private TimeZoneInfo m_selectedTimeZoneInfo;
        private DateRangeArgument.TimeZoneType m_selectedTimeZoneType;
        private readonly MessagesSchema m_TableSchema = new MessagesSchema();
        #endregion

        #region Constructor

        public MessagesViewProvider()
        {
            m_selectedTimeZoneInfo = TimeZoneInfo.Local;
            m_selectedTimeZoneType = DateRangeArgument.TimeZoneType.Local;
        }

        #endregion

        #region Properties

        public override string Name
        {
            get { return "ReportView_Messages"; }
        }

        protected override ITableSchema TableSchema
        {
            get { return m_TableSchema; }
        }

        #endregion

        #region Methods

        protected override void DeserializeViewArgument(ArgumentEnvelope argument)
        {
            if (argument.ArgumentName == "ReportId")
            {
                m_ReportId = argument.ArgumentData;
            }

            // The optional time-zone arguments are re-read after every argument handled here, not
            // only after ReportId, so the result depends only on what the Arguments collection
            // holds at that moment.
            DeserializeOptionalArguments();
        }

        /// <summary>
        /// Precedence: a DateRange that deserializes wins and returns at once; otherwise
        /// PeriodOverPeriod is applied and a later TimeZoneId overrides it. Example: with
        /// PeriodOverPeriod and TimeZoneId both present, the zone ends as the TimeZoneId zone with
        /// type ReportTimeZone.
        /// </summary>
        protected virtual void DeserializeOptionalArguments()
        {
            if (Arguments == null) return;

            string argumentName = "DateRange";

            if (Arguments.Contains(argumentName) &&
                !string.IsNullOrEmpty(Arguments[argumentName].ArgumentData))
            {
                var dateRangeArgument = new DateRangeArgument();
                // If the text does not deserialize, control falls through to the remaining
                // arguments instead of failing.
                if (Serializer.TryDeserialize(Arguments[argumentName].ArgumentData, out dateRangeArgument))
                {
                    m_selectedTimeZoneInfo = GetReportTimeZone(dateRangeArgument);
                    m_selectedTimeZoneType = dateRangeArgument.SelectedTimeZone;
                    return;
                }
            }

            argumentName = "PeriodOverPeriod";
            if (Arguments.Contains(argumentName) &&
                !string.IsNullOrEmpty(Arguments[argumentName].ArgumentData))
            {
                var periodOverPeriodArgument = new PeriodOverPeriodArgument();
                if (Serializer.TryDeserialize(Arguments[argumentName].ArgumentData, out periodOverPeriodArgument))
                {
                    m_selectedTimeZoneInfo =
                        DateRangeArgument.GetTimeZoneInfo(periodOverPeriodArgument.SelectedTimeZone,
                                periodOverPeriodArgument.TimeZoneId);
                    m_selectedTimeZoneType = periodOverPeriodArgument.SelectedTimeZone;
                }
            }

            argumentName = "TimeZoneId";
            if (Arguments.Contains(argumentName) &&
                !string.IsNullOrEmpty(Arguments[argumentName].ArgumentData))
            {
                string timezoneId = "";
                if (Serializer.TryDeserialize(Arguments[argumentName].ArgumentData, out timezoneId))
                {
                    // TZConvert accepts either a Windows or an IANA zone id, so either form works
                    // here.
                    m_selectedTimeZoneInfo = TimeZoneConverter.TZConvert.GetTimeZoneInfo(timezoneId);
                    m_selectedTimeZoneType = DateRangeArgument.TimeZoneType.ReportTimeZone;
                }
            }
        }

        protected override DataTable GetData()
        {
            DataTable rawData = GetRawData();
            ProcessData(rawData);
            return rawData;
        }

        private void ProcessData(DataTable data)
        {
            // IndexOf returns -1 when a column is absent, so a result lacking one of these
            // timestamp columns passes -1 for it.
            int timestampUtcColumn = data.Columns.IndexOf("TimestampUtc");
            int timestampServerColumn = data.Columns.IndexOf("TimestampServer");

            var timeProcessor = new TimeProcessor(m_selectedTimeZoneType, -1, timestampUtcColumn, -1, -1, timestampServerColumn, m_selectedTimeZoneInfo);
            var processor = new DataProcessor(IsAbortRequested);
            processor.ProcessRows(data, new IRowProcessor[] { timeProcessor });
        }

        public override string[] GetArgumentNames()
        {
            // Only ReportId is declared; DateRange, PeriodOverPeriod and TimeZoneId are read
            // straight from Arguments when present.
            var argumentNames = new string[]
            {
                "ReportId"
            };

            return argumentNames;
        }

        protected override PlatformDataAccess GetPlatformDataAccessInstance()
        {
            return PlatformDataAccessFactory.GetInstance();
        }

        #endregion

        #region Protected Methods

        protected override bool ValidateDataTable(DataTable dataTable)
        {
            return true;
        }

        #endregion

        #region Private Methods

        private DataTable GetRawData()
        {
            SqlParameter[] parameters =
            {
                new SqlParameter("@ReportId", m_ReportId)
            };
            var pc = new ParameterCollection(parameters);

            // Maps the procedure's result columns onto the schema's names. "Table" is the name
            // ADO.NET gives the first result set, so the mapping applies to it. For example, the
            // procedure's Target column fills ReportId and Details fills ExceptionId.
            var tbm = new DataTableMapping("Table", TableSchema.TableName);
            tbm.ColumnMappings.Add("ID", "MessageId");
            tbm.ColumnMappings.Add("TimestampUTC", "TimestampUtc");
            tbm.ColumnMappings.Add("SourceType", "Type");
            tbm.ColumnMappings.Add("Target", "ReportId");
            tbm.ColumnMappings.Add("Details", "ExceptionId");
            tbm.ColumnMappings.Add("ExceptionDetails", "Exception");

            // The table from GetSampleDataTable is passed in as the target that receives the
            // mapped rows.
            DataTable dataTable = GetSampleDataTable();
            DataTable resultData = DataAccess.ExecuteTableProcedure("SystemLog",
                                                                    "dbo.spDAL_GetReportMessages", pc, dataTable, tbm);

            return resultData;
        }

        #endregion
    }
}
