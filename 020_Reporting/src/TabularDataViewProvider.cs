using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using ValreNex.Data;
using ValreNex.Reporting.Common;
using ValreNex.Reporting.Processor;
using ValreNex.Reporting.View.Platform;
using ValreNex.Reporting.View.Processor;
using ValreNex.Reporting.View.Validation;
using ValreNex.Utilities;

namespace ValreNex.Reporting.View.Provider
{
    public class TabularDataSchema : TableSchemaBase
    {
        #region TableSchemaBase overrides

        /// <summary>
        /// The order added here is the column order of the generated table; the time and metadata
        /// columns start empty and are filled in by the row processors in ProcessData.
        /// </summary>
        protected override ColumnGenerator[] GetColumnList()
        {
            List<ColumnGenerator> columns = new List<ColumnGenerator>();
            columns.Add(new SourceIdColumnGenerator());
            columns.Add(new MeasurementIdColumnGenerator());
            columns.Add(new TimestampUtcColumnGenerator());
            // These three time columns come from TimeProcessor so their types match what the
            // TimeProcessor built in ProcessData writes into them.
            columns.Add(TimeProcessor.GetTimestampOutputColumnGenerator(TimestampColumn));
            columns.Add(TimeProcessor.GetTimeZoneKeyOutputColumnGenerator(TimeZoneKeyNameColumn));
            columns.Add(TimeProcessor.GetTimeZoneNameOutputColumnGenerator(TimeZoneNameColumn));
            columns.Add(new FloatColumnGenerator(FractionOfASecondColumn));
            columns.Add(new DoubleColumnGenerator(LoggedDataValueColumn));
            columns.Add(SourceMetaDataProcessor.GetSourceNameOutputColumnGenerator(SourceNameColumn));
            columns.Add(MeasurementMetaDataProcessor.GetMeasurementNameOutputColumnGenerator(MeasurementNameColumn));
            columns.Add(MeasurementMetaDataProcessor.GetMeasurementUnitShortNameOutputColumnGenerator(MeasurementUnitNameColumn));
            return columns.ToArray();
        }

        public override string TableName
        {
            // Same string as the provider's Name.
            get { return "ReportView_TabularData"; }
        }

        #endregion

        #region Constants

        /// <summary>
        /// Contains name of source Id column.
        /// </summary>
        public const string SourceIdColumn = "SourceId";

        /// <summary>
        /// Contains the name of the measurement Id column.
        /// </summary>
        public const string MeasurementIdColumn = "MeasurementId";

        /// <summary>
        /// Contains the name of the timestamp UTC column.  All timestamps must be in UTC time.
        /// </summary>
        public const string TimestampUtcColumn = "TimestampUtc";

        /// <summary>
        /// Contains the name of the timestamp column.
        /// </summary>
        public const string TimestampColumn = "Timestamp";

        /// <summary>
        /// Contains the name of the column that holds the key to the time zone's name
        /// </summary>
        public const string TimeZoneKeyNameColumn = "TimeZoneKey";

        /// <summary>
        /// Contains the name of the column that holds the time zone's name.
        /// </summary>
        public const string TimeZoneNameColumn = "TimeZoneName";

        /// <summary>
        /// Contains name of the fraction of a second column.
        /// </summary>
        public const string FractionOfASecondColumn = "FractionOfASecond";

        /// <summary>
        /// Contains name of logged data value column.
        /// </summary>
        public const string LoggedDataValueColumn = "Value";

        /// <summary>
        /// Contains the name of the source name column.
        /// </summary>
        public const string SourceNameColumn = "SourceName";

        /// <summary>
        /// Contains the name of the measurement name column.
        /// </summary>
        public const string MeasurementNameColumn = "MeasurementName";

        /// <summary>
        /// Contains the name of the measurement unit name column.
        /// </summary>
        public const string MeasurementUnitNameColumn = "MeasurementUnitName";

        #endregion
    }

    [Export(typeof(IViewProvider))]
    public class TabularDataViewProvider : IntervalDataViewProviderBase, ILicensableFeature
    {
        #region IViewProvider overrides

        /// <summary>
        /// Gets the name of this view provider.
        /// </summary>
        /// <value>The name of this view provider.</value>
        public override string Name
        {
            get { return "ReportView_TabularData"; }
        }

        protected override ITableSchema TableSchema
        {
            get
            {
                // Built on first use and reused by every later call.
                if (m_TableSchema == null)
                {
                    m_TableSchema = new TabularDataSchema();
                }
                return m_TableSchema;
            }
        }

        protected override DataTable GetData()
        {
            // Rows are merged into the sample table before processing, so the processors always
            // see the schema's full column set.
            DataTable tableData = GetRawData();

            ProcessData(tableData);

            return tableData;
        }

        protected override PlatformDataAccess GetPlatformDataAccessInstance()
        {
            return PlatformDataAccessFactory.GetInstance();
        }

        protected override bool ValidateDataTable(DataTable dataTable)
        {
            // An empty table stops validation here, before any of the later checks run.
            bool result = CheckForNoData(dataTable);

            if (!result)
            {
                return false;
            }

            // Measurement and source columns are passed as the grouping columns for the row-limit
            // check.
            CheckForExcelRowCountLimit(dataTable, new[] { dataTable.Columns[TabularDataSchema.MeasurementIdColumn], dataTable.Columns[TabularDataSchema.SourceIdColumn] });

            var expectedData = GetExpectedPairs();

            // Both this check and the irregular-interval check are evaluated before their results
            // are combined, so each runs even when the other fails.
            bool noData = CheckForNoData(dataTable, expectedData, dataTable.Columns.IndexOf(TabularDataSchema.SourceIdColumn), dataTable.Columns.IndexOf(TabularDataSchema.MeasurementIdColumn));

            bool irregular = CheckForIrregularIntervalData(dataTable, dataTable.Columns.IndexOf(TabularDataSchema.TimestampUtcColumn), dataTable.Columns.IndexOf(TabularDataSchema.SourceIdColumn), dataTable.Columns.IndexOf(TabularDataSchema.MeasurementIdColumn), m_DateRange.StartDateUtc, m_DateRange.EndDateUtc);

            // Check if selected time zone observes Daylight Saving Time during the time range and showing the message
            CheckForDstTransition(m_DateRange);

            // True only when every expected source/measurement pair has data and the interval data
            // is regular; the DST check never affects the result.
            return noData && irregular;
        }

        #endregion

        #region Private Functions

        private DataTable GetRawData()
        {
            // Duplicate logged rows are kept or dropped according to m_IncludeDuplicates.
            DataTable loggedDataTable = GetLoggedData(DataAccess, SourceIdentities, MeasurementIdentities, m_DateRange, m_IncludeDuplicates);
            DataTable destinationTable = GetSampleDataTable();

            MergeData(destinationTable, loggedDataTable);

            return destinationTable;
        }

        private void ProcessData(DataTable data)
        {
            // A null or empty table is returned untouched.
            if (data == null || data.Rows == null || data.Rows.Count == 0)
            {
                return;
            }

            int sourceIdColumnOrdinal = data.Columns.IndexOf(TabularDataSchema.SourceIdColumn);
            int sourceNameColumnOrdinal = data.Columns.IndexOf(TabularDataSchema.SourceNameColumn);
            // Positions this schema does not use are passed as -1.
            SourceMetaDataProcessor sourceProcessor = new SourceMetaDataProcessor(SourceIdentities, sourceIdColumnOrdinal, sourceNameColumnOrdinal, -1, -1, -1, -1);

            int measurementIdColumnOrdinal = data.Columns.IndexOf(TabularDataSchema.MeasurementIdColumn);
            int measurementNameColumnOrdinal = data.Columns.IndexOf(TabularDataSchema.MeasurementNameColumn);
            int measurementUnitNameColumnOrdinal = data.Columns.IndexOf(TabularDataSchema.MeasurementUnitNameColumn);
            MeasurementMetaDataProcessor measurementProcessor = new MeasurementMetaDataProcessor(MeasurementIdentities, -1, -1, -1, measurementIdColumnOrdinal, measurementNameColumnOrdinal, -1, -1, -1, -1, -1, measurementUnitNameColumnOrdinal, m_MeasurementIds.UseEngineeringNames);

            int timestampUTCColumnOrdinal = data.Columns.IndexOf(TabularDataSchema.TimestampUtcColumn);
            int timezoneKeyColumnOrdinal = data.Columns.IndexOf(TabularDataSchema.TimeZoneKeyNameColumn);
            int timezoneNameColumnOrdinal = data.Columns.IndexOf(TabularDataSchema.TimeZoneNameColumn);
            int timestampColumnOrdinal = data.Columns.IndexOf(TabularDataSchema.TimestampColumn);
            // The report's time zone is resolved from the same date range that bounded the query.
            TimeZoneInfo timezone = GetReportTimeZone(m_DateRange);

            TimeProcessor timeProcessor = new TimeProcessor(m_DateRange.SelectedTimeZone, -1, timestampUTCColumnOrdinal, timezoneKeyColumnOrdinal, timezoneNameColumnOrdinal, timestampColumnOrdinal, timezone);

            ValreNex.Reporting.Processor.DataProcessor processor = new ValreNex.Reporting.Processor.DataProcessor(IsAbortRequested);

            processor.ProcessRows(data, new IRowProcessor[] { sourceProcessor, measurementProcessor, timeProcessor });
        }
        #endregion
        #region ILicensableFeature Members

        public string FeatureId
        {
            get { return "IE7_Tabular"; }
        }

        #endregion
    }
}
