using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using System.Linq;
using System.Xml.Linq;

using ValreNex.Data;
using ValreNex.Reporting.Aggregation;
using ValreNex.Reporting.Common;
using ValreNex.Reporting.Processor;
using ValreNex.Reporting.View.Platform;
using ValreNex.Reporting.View.ViewArguments;
using ValreNex.Serialization;
using ValreNex.Reporting.View.Processor;
using ValreNex.Reporting.View.Common;
using ValreNex.Reporting.View.Validation;
using ValreNex.Reporting.View.Definition;

namespace ValreNex.Reporting.View.Provider
{
    /// <summary>
    /// MEF exports this class as an IViewProvider. Name identifies the view and FeatureId
    /// identifies the licensable feature.
    /// </summary>
    [Export(typeof(IViewProvider))]
    public class PeriodOverPeriodViewProvider : ViewProviderBase, ILicensableFeature
    {
        #region Fields

        private PeriodOverPeriodSchema m_Schema;

        private SourceIdListArgument m_SourceIdListArgument;
        private MeasurementIdListArgument m_MeasurementIdListArgument;
        private PeriodOverPeriodArgument m_PeriodArgument;

        private IdentityMappingCollection m_SourceIdentities;
        private IdentityMappingCollection m_MeasurementIdentities;
        
        /// <summary>
        /// This is reset at the start of every GetData call, so each run can post the
        /// irregular-interval message once.
        /// </summary>
        private bool m_IrregularIntervalDataMessagePosted;

        private const string c_RolloverMessageFormat = "Possible interval data rollover detected:  Source ID = '{0}', Measurement ID = '{1}', Timestamp UTC = '{2}', Estimated Interval value = {3}";
        private const string c_UnknownInfo = "<unknown>";

        #endregion

        #region Base Overrides

        /// <summary>
        /// The report view name
        /// </summary>
        public override string Name
        {
            get
            {
                return "ReportView_PeriodOverPeriod";
            }
        }

        /// <summary>
        /// Assigns the argument specific to this report to the member variables. 
        /// </summary>
        /// <param name="argument">The argument to set.</param>
        protected override void DeserializeViewArgument(ArgumentEnvelope argument)
        {

            // Argument names other than these three are ignored. A repeated name replaces the
            // earlier instance.
            switch (argument.ArgumentName)
            {
                case "MultipleSources":
                    this.m_SourceIdListArgument = new SourceIdListArgument();
                    this.DeserializeArgument(argument, ref this.m_SourceIdListArgument);
                    break;

                case "SingleMeasurement":
                    this.m_MeasurementIdListArgument = new MeasurementIdListArgument();
                    this.DeserializeArgument(argument, ref this.m_MeasurementIdListArgument);
                    break;

                case "PeriodOverPeriod":
                    this.m_PeriodArgument = new PeriodOverPeriodArgument();
                    this.DeserializeArgument(argument, ref this.m_PeriodArgument);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Gets raw data without aggregating it
        /// </summary>
        /// <returns>Returns a data table</returns>
        protected override DataTable GetData()
        {
            // Reset IrregularIntervalDataMessagePosted flag for this provider.
            m_IrregularIntervalDataMessagePosted = false;            

            // validate the view arguments
            this.ValidateArguments();

            // GetIntervalData fills m_SourceIdentities and m_MeasurementIdentities.
            // ProcessRollupData, GetExpectedPairs and the identity getters all read them, so it
            // must run before any of these.
            DataTable rollupTable = GetSampleDataTable();

            // get the data for a period-over-period view
            GetIntervalData(rollupTable);

            // rollup the data now, since this process typically reduces the size of the dataset
            ProcessRollupData(rollupTable);

            return rollupTable;
        }

        // Validate View Arguments
        private void ValidateArguments()
        {
            // One single measurement required for Period over Period report
            if (this.m_MeasurementIdListArgument.MeasurementIdList.Count != 1)
            {
                // The guard also protects ProcessCumulativeData, which only looks at
                // m_MeasurementIdentities[0].
                throw new ProcessingException("Measurement list must contain exactly one measurement.");
            }
        }

        /// <summary>
        /// Returns argument names
        /// </summary>
        /// <returns></returns>
        public override string[] GetArgumentNames()
        {
            return PeriodOverPeriodViewDefinition.GetArgumentNames();
        }

        /// <summary>
        /// Returns the table schema for data
        /// </summary>
        protected override ITableSchema TableSchema 
        {
            get
            {
                // The schema is created on first use and reused after that.
                return m_Schema ?? (m_Schema = new PeriodOverPeriodSchema());
            }
        }

        /// <summary>
        /// Override DataTable validation to have one No Data row per source/measurement pair
        /// </summary>
        /// <param name="dataTable">DataTable to be validated.</param>
        /// <returns>True if the DataTable is valid, false otherwise.</returns>
        protected override bool ValidateDataTable(DataTable dataTable)
        {
            bool returnValue = base.ValidateDataTable(dataTable);
            // This is computed even when base validation fails. It needs the identity collections
            // filled by GetIntervalData.
            var expectedPairs = this.GetExpectedPairs();

            // Rows with No Data will exist for each SourceId/MeasurementId combination
            if (returnValue)
            {
                // IndexOf returns -1 when a column is missing.
                bool returnVal = this.CheckForNoData(
                    dataTable,
                    expectedPairs,
                    dataTable.Columns.IndexOf("SourceId"),
                    dataTable.Columns.IndexOf("MeasurementId"));
                returnValue = returnVal;
            }            

            return returnValue;
        }

        /// <summary>
        /// Returns a PlatformDataAccess implementation based on the configured platform type.
        /// </summary>
        /// <returns>PlatformDataAccess object.</returns>
        protected override PlatformDataAccess GetPlatformDataAccessInstance()
        {
            return PlatformDataAccessFactory.GetInstance();
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Gets all interval-data for each specified source/measurement combination.
        /// </summary>
        /// <param name="table">The datatable to append to.</param>
        private void GetIntervalData(DataTable table)
        {
            // Get the list of sources from the argument
            this.m_SourceIdentities = DataAccess.GetSourceIdentityMappingCollection(this.m_SourceIdListArgument);

            // Now get a list of measurement IDs
            this.m_MeasurementIdentities = DataAccess.GetMeasurementIdentityMappingCollection(m_MeasurementIdListArgument);

            // Each date range is fetched, processed and merged on its own. One range is one
            // comparison period.
            PeriodOverPeriodArgumentReader periodArgReader = new PeriodOverPeriodArgumentReader(this.m_PeriodArgument);
            List<DateRangeArgument> allDates = periodArgReader.GetDateRanges();

            // For all date ranges ...
            foreach (DateRangeArgument dateRange in allDates)
            {
                // ... get data and append it to the table.
                DataTable dataForDate = this.GetDataForDateRange(DataAccess,  dateRange);
                // Cumulative values are turned into intervals one date range at a time, before
                // merging. Intervals are therefore never computed across the gap between two
                // comparison periods.
                ProcessCumulativeData(dataForDate);
                // This runs before the merge, so the check sees only this range's rows and its own
                // start and end.
                CheckForIrregularIntervalData(dataForDate, dateRange);
                this.CheckForDstTransition(dateRange);
                
                this.MergeData(table, dataForDate);
            }
        }
        #endregion

        protected override IEnumerable<IIdentityMapping> GetSourceIdentities()
        {
            return this.m_SourceIdentities;
        }

        protected override IEnumerable<IIdentityMapping> GetMeasurementIdentities()
        {
            return this.m_MeasurementIdentities;
        }

        #region Data Retrieval Methods

        // Gets the data for a specific date-range.
        private DataTable GetDataForDateRange(PlatformDataAccess dataAccess, DateRangeArgument dateRange)
        {
            DataTable data = this.GetLoggedData(dataAccess, this.m_SourceIdentities, this.m_MeasurementIdentities, dateRange);

            // The column is dropped whenever the data access returns it, so tables merged into the
            // result never carry it.
            if (data.Columns.Contains("FractionOfASecond"))
            {
                data.Columns.Remove("FractionOfASecond");
            }

            return data;
        }

        #endregion

        #region Data Processing Methods

        private void ProcessRollupData(DataTable table)
        {
            // Set up processors
            IRowProcessor sourceProcessor = this.GetSourceProcessor(table.Columns);
            IRowProcessor measurementProcessor = this.GetMeasurementProcessor(table.Columns);
            IRowProcessor timestampProcessor = this.GetTimestampProcessor(table.Columns); // Adjusts timestamp into report's time zone            
            IRowProcessor periodTypeProcessor = this.GetPeriodProcessor(table.Columns); //The comparison period            
            IRowProcessor intervalTypeProcessor = this.GetIntervalProcessor(table.Columns); //The rollup period

            // Do other common metadata stuff
            DataProcessor processor = new DataProcessor(new HaltDataProcessingDelegate(this.IsAbortRequested));
            processor.ProcessRows(table, new IRowProcessor[] { sourceProcessor, measurementProcessor, timestampProcessor, periodTypeProcessor, intervalTypeProcessor });
        }

        private void ProcessCumulativeData(DataTable table)
        {
            if (this.IsCumulativeMeasurement(this.m_MeasurementIdentities[0]))
            {
                // The same "Value" index is passed as both input and output column, so the
                // computed interval values overwrite the raw cumulative values in place.
                var calc = new IntervalDataCalculator(
                    table.Columns.IndexOf("SourceId"),
                    table.Columns.IndexOf("MeasurementId"),
                    table.Columns.IndexOf("TimestampUtc"),
                    table.Columns.IndexOf("Value"),
                    table.Columns.IndexOf("Value"));

                calc.Process(table);

                this.ReportRollover(calc.RolloverDetails);
            }
        }


        private void ReportRollover(List<RolloverDetail> rolloverDetails)
        {
            // A null or empty list posts no messages.
            if (rolloverDetails != null && rolloverDetails.Count > 0)
            {
                foreach (RolloverDetail rolloverDetail in rolloverDetails)
                {
                    // Empty or null ids are reported as "<unknown>" rather than as a blank field.
                    string sourceId = string.IsNullOrEmpty(rolloverDetail.SourceId) ? c_UnknownInfo : rolloverDetail.SourceId;
                    string measurementId = string.IsNullOrEmpty(rolloverDetail.MeasurementId) ? c_UnknownInfo : rolloverDetail.MeasurementId;
                    string formattedTimestampUtc = c_UnknownInfo;

                    if (rolloverDetail.TimestampUtc.HasValue)
                    {
                        // The timestamp is formatted only to the second, so sub-second parts are
                        // not shown in the message.
                        formattedTimestampUtc = rolloverDetail.TimestampUtc.Value.ToString(ValreNex.Utilities.DatabaseTools.SortableDatetimeComparisonFormatToTheSecond);
                    }

                    // The format arguments follow the placeholders in order: source, measurement,
                    // timestamp, interval value.
                    string message = string.Format(PeriodOverPeriodViewProvider.c_RolloverMessageFormat, sourceId, measurementId, formattedTimestampUtc, rolloverDetail.IntervalValue);

                    this.PostInfoMessage("INTERVALDATAROLLOVERDETECTED", message);
                }
            }
        }

        // Processor to insert TypeOfDataPoint value
        private IRowProcessor GetPeriodProcessor(DataColumnCollection columns)
        {
            int periodType = columns.IndexOf("PeriodType");
            // Every row gets the same ComparisonPeriod text, because the argument holds one value
            // for the whole report.
            IRowProcessor periodTypeProcessor = new ConstantValueProcessor(periodType, this.m_PeriodArgument.ComparisonPeriod.ToString());
            return periodTypeProcessor;
        }

        // Processor to insert IntervalType value
        private IRowProcessor GetIntervalProcessor(DataColumnCollection columns)
        {
            int intervalTypeIndex = columns.IndexOf("IntervalType");
            // Every row gets the same RollupPeriod text.
            IRowProcessor intervalTypeProcessor = new ConstantValueProcessor(intervalTypeIndex, this.m_PeriodArgument.RollupPeriod.ToString());
            return intervalTypeProcessor;
        }

        private IRowProcessor GetSourceProcessor(DataColumnCollection columns)
        {
            // The -1 indexes are the same value IndexOf gives for an absent column. They mark
            // columns this view does not fill.
            SourceMetaDataProcessor processor = new SourceMetaDataProcessor(
                this.m_SourceIdentities,
                columns.IndexOf("SourceId"),
                columns.IndexOf("SourceName"),
                -1,
                -1,
                -1,
                -1);
            return processor;
        }

        private IRowProcessor GetMeasurementProcessor(DataColumnCollection columns)
        {
            MeasurementMetaDataProcessor processor = new MeasurementMetaDataProcessor(
                this.m_MeasurementIdentities,
                -1,// old system (aka settings) id column index
                -1,// new system (aka alias) id column index
                -1,//opp id column index
                columns.IndexOf("MeasurementId"),
                columns.IndexOf("MeasurementName"),
                -1,           // description column index
                -1,      // urn column index
                -1, // physical quantity col index
                -1,         // measurement type column index
                columns.IndexOf("MeasurementUnitName"),
                columns.IndexOf("MeasurementShortUnitName"),
                this.m_MeasurementIdListArgument.UseEngineeringNames);
            return processor;
        }

        private IRowProcessor GetTimestampProcessor(DataColumnCollection columns)
        {
            int timestampUTCIndex = columns.IndexOf("TimestampUtc");
            int timestampLocalIndex = columns.IndexOf("Timestamp");
            int timestampLocalTimeZoneNameIndex = columns.IndexOf("TimeZoneName");
            
            // The date ranges are read again here, separately from GetIntervalData.
            PeriodOverPeriodArgumentReader periodArgReader = new PeriodOverPeriodArgumentReader(this.m_PeriodArgument);
            List<DateRangeArgument> allDates = periodArgReader.GetDateRanges();
            // The report time zone comes from the first date range. FirstOrDefault passes null
            // when the argument yields no ranges.
            TimeZoneInfo reportRtzInfo = this.GetReportTimeZone(allDates.FirstOrDefault());

            TimeProcessor processor = new TimeProcessor(
                this.m_PeriodArgument.SelectedTimeZone,
                -1,                                 // hierarchy column index
                timestampUTCIndex,                  // timestamp utc column
                -1,                                 // grouped utc timestamp index
                timestampLocalTimeZoneNameIndex,    // local timezone name column index
                timestampLocalIndex,                // timestamp local column
                reportRtzInfo);                     // report rtz info
            return processor;
        }

        #endregion Data Processing Methods

        #region Validation
        
        /// <summary>
        /// Get a list of all the expected Source and Measurement pairs
        /// </summary>
        /// <returns></returns>
        protected IList<Pair> GetExpectedPairs()
        {
            // The capacity is an upper bound: sources × measurements, e.g. 4 sources × 1
            // measurement = 4. Pairs with empty ids are skipped, so the list can end up shorter.
            List<Pair> pairs = new List<Pair>(this.m_SourceIdentities.Count * this.m_MeasurementIdentities.Count);

            foreach (IIdentityMapping sourceId in this.m_SourceIdentities)
            {
                foreach (IIdentityMapping measurementId in this.m_MeasurementIdentities)
                {
                    // Don't add pairs with null ids because these indicate that the source/measurement combination is unavailable.
                    if (!string.IsNullOrEmpty(sourceId.DataStoreId) && !string.IsNullOrEmpty(measurementId.DataStoreId))
                    {
                        Pair pair = ViewProviderBase.CreateSourceMeasurementPair(sourceId, measurementId);
                        pairs.Add(pair);
                    }
                }
            }

            return pairs;
        }
        #endregion

        #region Additional utilities

        private void CheckForIrregularIntervalData(DataTable intervalData, ValreNex.Reporting.View.ViewArguments.DateRangeArgument dateRange)
        {
            if (!this.m_IrregularIntervalDataMessagePosted)
            {
                // The flag becomes true when the base check returns false. After that, later date
                // ranges in this GetData run are not checked, so the message is posted at most
                // once per run.
                this.m_IrregularIntervalDataMessagePosted = !this.CheckForIrregularIntervalData(
                    intervalData,
                    intervalData.Columns.IndexOf("TimestampUtc"),
                    intervalData.Columns.IndexOf("SourceId"),
                    intervalData.Columns.IndexOf("MeasurementId"),
                    dateRange.StartDateUtc,
                    dateRange.EndDateUtc);
            }
        }

        #endregion

        public string FeatureId
        {
            get { return "IE7_Energy_PeriodOverPeriod"; }
        }
    }
}
