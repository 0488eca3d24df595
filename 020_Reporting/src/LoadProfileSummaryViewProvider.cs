/*
 * Builds the load-profile summary report table. GetData fixes the order: identities and raw rows
 * come from base-class helpers, then row processors fill in time and kW/kvar measurement metadata
 * on the raw rows. Next, kW and kvar values are summed per timestamp and measurement and merged
 * into one table keyed by TimestampUtc. Finally the kVA calculator and kVA metadata processors run
 * on that merged table. The class is exported for composition as a view provider and reports a
 * feature id for licensing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using ValreNex.Data;
using ValreNex.Reporting.Argument;
using ValreNex.Reporting.Common;
using ValreNex.Reporting.Processor;
using ValreNex.Reporting.View.Argument;
using ValreNex.Reporting.View.Common;
using ValreNex.Reporting.View.Definition;
using ValreNex.Reporting.View.Platform;
using ValreNex.Reporting.View.Processor;
using ValreNex.Reporting.View.ViewArguments;
using Aggregation = ValreNex.Reporting.Aggregation;

namespace ValreNex.Reporting.View.Provider
{
    [Export(typeof(IViewProvider))]
    public class LoadProfileSummaryViewProvider : LoadProfileViewProviderBase, ILicensableFeature
    {
        /// <summary>
        /// Created on first read of TableSchema and reused afterwards.
        /// </summary>
        private LoadProfileSummarySchema m_Schema;
        

        public override string Name { get { return "ReportView_LoadProfileSummary"; } }
        protected override DataTable GetData()
        {
            GetIdentities();
            var dt = GetRawData();

            ProcessData(dt);
            // Reassigned because AggregateData returns a new table; the raw rows are not returned.
            dt = AggregateData(dt);
            ProcessApparentData(dt);

            return dt;
        }


        public override string[] GetArgumentNames()
        {
            return LoadProfileSummaryViewDefinition.GetArgumentNames();
        }

        protected override ITableSchema TableSchema
        {
            // Lazy initialisation: the first access creates the schema and caches it in m_Schema.
            get { return m_Schema ?? (m_Schema = new LoadProfileSummarySchema()); }
        }

        protected override bool ValidateDataTable(DataTable dataTable)
        {
            // Every table is accepted; no validation is done here.
            return true;
        }

        protected override PlatformDataAccess GetPlatformDataAccessInstance()
        {
            return PlatformDataAccessFactory.GetInstance();
        }

        /// <summary>
        /// Aggregation runs only when CheckForNoData returns true; otherwise the sample table with
        /// no merged rows is returned.
        /// </summary>
        private DataTable AggregateData(DataTable dt)
        {
            DataTable aggregatedDataTable = GetSampleDataTable();

            // The key makes Merge match rows by TimestampUtc, so kW and kvar sums for the same
            // instant land in one row. For example, kW rows at 10:00 with 5 and 7 become 12, and
            // the kvar sum for 10:00 fills the same row.
            AddPrimaryKeyColumn(aggregatedDataTable, "TimestampUtc");

            if (CheckForNoData(dt))
            {
                DataTable aggregatedKw = AggregateDataForLogicalMeasurement(dt, "KwValue", "KwMeasurementName", "KwMeasurementUnitName", "KwMeasurementUnitShortName");
                DataTable aggregatedKvar = AggregateDataForLogicalMeasurement(dt, "KvarValue", "KvarMeasurementName", "KvarMeasurementUnitName", "KvarMeasurementUnitShortName");

                // preserveChanges false lets the incoming values overwrite the target's, and
                // MissingSchemaAction.Ignore drops columns absent from the sample table.
                aggregatedDataTable.Merge(aggregatedKw, false, MissingSchemaAction.Ignore);
                aggregatedDataTable.Merge(aggregatedKvar, false, MissingSchemaAction.Ignore);
            }
            return aggregatedDataTable;
        }

        /// <summary>
        /// Groups rows by the time columns plus the given measurement's name and unit columns, and
        /// sums valueColumn within each group.
        /// </summary>
        private DataTable AggregateDataForLogicalMeasurement(DataTable dt, string valueColumn, string measurementNameColumn, string measurementUnitNameColumn, string measurementUnitShortNameColumn)
        {
            List<int> groupByColumns = new List<int>();
            groupByColumns.Add(dt.Columns.IndexOf("TimestampUtc"));
            groupByColumns.Add(dt.Columns.IndexOf("FractionOfASecond"));
            groupByColumns.Add(dt.Columns.IndexOf("TimeZoneKey"));
            groupByColumns.Add(dt.Columns.IndexOf("TimeZoneName"));
            groupByColumns.Add(dt.Columns.IndexOf("Timestamp"));
            groupByColumns.Add(dt.Columns.IndexOf(measurementNameColumn));
            groupByColumns.Add(dt.Columns.IndexOf(measurementUnitNameColumn));
            groupByColumns.Add(dt.Columns.IndexOf(measurementUnitShortNameColumn));

            Aggregation.SumAggregator sum = new Aggregation.SumAggregator(valueColumn);

            DataTable aggregatedDataTable = sum.Aggregate(dt, groupByColumns.ToArray());

            // DataTable rejects this key if two groups share a TimestampUtc, so each instant must
            // yield a single name and unit combination.
            AddPrimaryKeyColumn(aggregatedDataTable, "TimestampUtc");

            return aggregatedDataTable;
        }

        /// <summary>
        /// Replaces any existing key with the single named column.
        /// </summary>
        private void AddPrimaryKeyColumn(DataTable dt, string columnName)
        {
            DataColumn primaryKeyColumn = dt.Columns[columnName];
            dt.PrimaryKey = new DataColumn[] { primaryKeyColumn };
        }

        private void ProcessData(DataTable dt)
        {
            if (CheckForNoData(dt))
            {
                TimeProcessor timeProcessor = ConfiguredTimeProcessor(dt);
                MeasurementMetaDataProcessor KwmeasurementMetaDataProcessor = ConfiguredKwMeasurementMetaDataProcessor(dt);
                MeasurementMetaDataProcessor KvarmeasurementMetaDataProcessor = ConfiguredKvarMeasurementMetaDataProcessor(dt);
                LogicalMeasurementMetaDataProcessor KwLogicalmeasurementMetaDataProcessor = ConfiguredKwLogicalMeasurementMetaDataProcessor(dt);
                LogicalMeasurementMetaDataProcessor KvarLogicalmeasurementMetaDataProcessor = ConfiguredKvarLogicalMeasurementMetaDataProcessor(dt);

                ValreNex.Reporting.Processor.DataProcessor processor = new ValreNex.Reporting.Processor.DataProcessor(IsAbortRequested);
                // For each row the processors are applied in array order, and the run can stop
                // early through IsAbortRequested.
                processor.ProcessRows(dt, new IRowProcessor[] { timeProcessor, KwmeasurementMetaDataProcessor, KvarmeasurementMetaDataProcessor, KwLogicalmeasurementMetaDataProcessor, KvarLogicalmeasurementMetaDataProcessor });
            }
        }

        /// <summary>
        /// Runs even when the table has no rows, unlike ProcessData.
        /// </summary>
        private void ProcessApparentData(DataTable dt)
        {
            AddDefaultApparentMeasurementId(dt);
            KvaReadingCalculator kvaReadingCalculator = ConfiguredKvaReadingCalculator(dt);
            MeasurementMetaDataProcessor kvaMeasurementMetaDataProcessor = ConfiguredKvaMeasurementMetaDataProcessor(dt);
            LogicalMeasurementMetaDataProcessor kvaLogicalmeasurementMetaDataProcessor = ConfiguredKvaLogicalMeasurementMetaDataProcessor(dt);
            ValreNex.Reporting.Processor.DataProcessor processor = new ValreNex.Reporting.Processor.DataProcessor(IsAbortRequested);
            processor.ProcessRows(dt, new IRowProcessor[] { kvaReadingCalculator, kvaMeasurementMetaDataProcessor, kvaLogicalmeasurementMetaDataProcessor});
        }
        private void AddDefaultApparentMeasurementId(DataTable dt)
        {
            int defaultValue = GetDefaultApparentMeasurementId();
            // A constant expression turns the column into a computed, read-only one, so every row,
            // including rows added later, reads the default id.
            dt.Columns["KvaMeasurementId"].Expression = defaultValue.ToString();
        }

        public string FeatureId
        {
            get { return "IE7_Load_Profile"; }
        }
    }
}
