/*
 * Builds a table of logged historical readings for the selected sources and measurements over a
 * UTC date range, then post-processes it. Callers pass the selection through a public GetData
 * overload, which stores it in instance fields. The protected GetData reads those fields to fetch
 * and merge the logged data. ProcessData then rewrites timestamps and applies the optional row and
 * table processors to the same table in place. Because the selection lives in fields, each public
 * call overwrites the previous one, and concurrent calls on one instance share that state.
 */
using System.Data;
using System.ComponentModel.Composition;
using ValreNex.Reporting.View;
using ValreNex.Data;
using ValreNex.Reporting.View.ViewArguments;
using ValreNex.Reporting.View.Platform;
using ValreNex.Reporting.Processor;
using ValreNex.Reporting.View.Processor;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    /// <summary>
    /// Exported as an IViewProvider so it can be found through composition.
    /// </summary>
    [Export(typeof(IViewProvider))]
    public class GeneratorHistoricalDataViewProvider : ViewProviderBase
    {
        /// <summary>
        /// This is the list of sources currently selected by the user.
        /// </summary>
        SourceIdListArgument m_SourceIDs;

        /// <summary>
        /// This is the list of measurements currently selected by the user
        /// </summary>
        MeasurementIdListArgument m_MeasurementIDs;

        /// <summary>
        /// This is the date range currently selected by the user
        /// </summary>
        DateRangeArgument m_DateRange;

        /// <summary>
        /// Zone handed to TimeProcessor when timestamps are rewritten; it stays UTC until a public
        /// GetData call replaces it.
        /// </summary>
        DateRangeArgument.TimeZoneType m_SelectedTimezoneForTimeProcessing = DateRangeArgument.TimeZoneType.UTC;

        /// <summary>
        /// Optional; null when the parameterless constructor is used, and ProcessData then runs
        /// rows with the time processor only.
        /// </summary>
        IRowProcessor m_RowProcessor;

        /// <summary>
        /// Optional; when null, ProcessData skips the table-level pass.
        /// </summary>
        ITableProcessor m_TableProcessor;

        /// <summary>
        /// Passed to GetLoggedData to choose how excluded data points appear; the default
        /// substitutes NaN.
        /// </summary>
        DataPointExclusionMethod m_DataPointExclusionMethod = DataPointExclusionMethod.SubstituteNaN;

        public GeneratorHistoricalDataViewProvider()
            : base()
        {
            new SourceIdListArgument();
            new MeasurementIdListArgument();
            // One date range instance is kept for the provider's lifetime, and each public GetData
            // call overwrites its ticks and zone.
            m_DateRange = new DateRangeArgument();
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the date range exists before the
        /// processors are stored.
        /// </summary>
        public GeneratorHistoricalDataViewProvider(ITableProcessor TableProcessor, IRowProcessor RowProcessor)
            : this()
        {
            m_TableProcessor = TableProcessor;
            m_RowProcessor = RowProcessor;
        }

        public DataPointExclusionMethod DataPointExclusionMethod
        {
            get
            {
                return m_DataPointExclusionMethod;
            }
            set
            {
                m_DataPointExclusionMethod = value;
            }
        }

        /// <summary>
        /// Wraps each id in a one-element list argument and delegates to the list overload. For
        /// example, SourceID 7 and MeasurementID 3 query source list [7] and measurement list [3].
        /// </summary>
        public DataTable GetData(int SourceID, int MeasurementID, System.DateTime StartDateUTC, System.DateTime StopDateUTC, DateRangeArgument.TimeZoneType SelectedTimeZoneForTimeProcessing)
        {
            SourceIdListArgument sourceIds = new SourceIdListArgument();
            sourceIds.AddSourceId(SourceID);

            MeasurementIdListArgument measureIds = new MeasurementIdListArgument();
            measureIds.AddMeasurementId(MeasurementID);

            return GetData(sourceIds, measureIds, StartDateUTC, StopDateUTC, SelectedTimeZoneForTimeProcessing);
        }

        public DataTable GetData(SourceIdListArgument SourceIDs, MeasurementIdListArgument MeasurementIDs, System.DateTime StartDateUTC, System.DateTime StopDateUTC, DateRangeArgument.TimeZoneType SelectedTimeZoneForTimeProcessing)
        {
            m_DateRange.StartDateTicks = StartDateUTC.Ticks;
            m_DateRange.EndDateTicks = StopDateUTC.Ticks;
            // The query range is tagged UTC because both bounds are stored as UTC ticks. The
            // caller's zone is kept separately and affects only the later timestamp processing.
            m_DateRange.SelectedTimeZone = DateRangeArgument.TimeZoneType.UTC;
            m_SelectedTimezoneForTimeProcessing = SelectedTimeZoneForTimeProcessing;

            // These fields are what GetGeneratorHistoricalData reads, so they must be set before
            // the protected GetData runs.
            m_SourceIDs = SourceIDs;
            m_MeasurementIDs = MeasurementIDs;
            return GetData();
        }

        #region IViewProvider Members

        public override string Name
        {
            get { return "ReportView_EPSS_GeneratorHistoricalData"; }
        }

        protected override ITableSchema TableSchema
        {
            get { return new GeneratorHistoricalDataViewSchema(); }
        }

        /// <summary>
        /// Nothing is read from argument envelopes, so the selection reaches this provider only
        /// through the public GetData overloads.
        /// </summary>
        protected override void DeserializeViewArgument(ArgumentEnvelope argument)
        {
        }

        /// <summary>
        /// The fetched table is processed in place, and that same instance is returned.
        /// </summary>
        protected override DataTable GetData()
        {
            DataTable generatorHistData = GetGeneratorHistoricalData();
            ProcessData(generatorHistData);
            return generatorHistData;
        }

        public override string[] GetArgumentNames()
        {
            return JaldeMex.Power.Solutions.EPSS.View.Definition.GeneratorHistoricalDataViewDefinition.GetArgumentNames();
        }

        protected override PlatformDataAccess GetPlatformDataAccessInstance()
        {
            return PlatformDataAccessFactory.GetInstance();
        }

        #endregion

        private DataTable GetGeneratorHistoricalData()
        {
            DataTable dataTable = GetSampleDataTable();

            // Turns the selected ids into identity mapping collections for the logged-data query.
            IdentityMappingCollection sourceMap = this.DataAccess.GetSourceIdentityMappingCollection(m_SourceIDs);
            IdentityMappingCollection measureMap = this.DataAccess.GetMeasurementIdentityMappingCollection(m_MeasurementIDs);

            DataTable loggedData = GetLoggedData(DataAccess, sourceMap, measureMap, m_DateRange, DataPointExclusionMethod);

            // Copies the logged rows into the table obtained from GetSampleDataTable, so the
            // result keeps that table's columns.
            MergeData(dataTable, loggedData);

            return dataTable;
        }

        private void ProcessData(DataTable data)
        {
            // A missing or empty table has nothing to process, so the method returns before
            // building any processors.
            if (data == null || data.Rows == null || data.Rows.Count == 0)
            {
                return;
            }

            // DataColumnCollection.IndexOf returns -1 when a column is absent, and that value is
            // passed to TimeProcessor unchanged.
            int utcColumnIndex = data.Columns.IndexOf("TimestampUtc");
            int localColumnIndex = data.Columns.IndexOf("Timestamp");

            TimeProcessor timeProcessor = new TimeProcessor(m_SelectedTimezoneForTimeProcessing, -1, utcColumnIndex, -1, -1, localColumnIndex, null);

            // IsAbortRequested is wrapped as the halt delegate, so processing can stop when an
            // abort is requested.
            DataProcessor dataProcessor = new DataProcessor(new HaltDataProcessingDelegate(IsAbortRequested));

            if (m_RowProcessor == null)
            {
                dataProcessor.ProcessRows(data, timeProcessor);
            }
            else
            {
                dataProcessor.ProcessRows(data, timeProcessor, m_RowProcessor);
            }

            // The table processor runs only after every row has gone through the row pass.
            if (m_TableProcessor != null)
            {
                dataProcessor.ProcessTable(data, m_TableProcessor);
            }
        }
    }
}
