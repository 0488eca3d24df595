/*
 * Builds the energy-by-shift report table. It reads the source, measurement, date range, rollup
 * and shift-list arguments, then fetches logged readings. Each reading is tagged with a local
 * timestamp, a shift and a rollup bucket, and values are summed per source, measurement, shift,
 * shift start and bucket. GetData drives a fixed pipeline in which stages add columns that later
 * stages look up by name, so the stages cannot be reordered. The identity collections loaded by
 * GetRawData are kept in fields and reused by the expected-pair check, the cumulative conversion
 * and the metadata step, so those steps only work after data has been fetched.
 */
namespace ValreNex.Reporting.View.Provider
{
    using System;
    using System.ComponentModel.Composition;
    using System.Data;
    using System.Data.SqlClient;
    using Argument;
    using Data;
    using Platform;
    using ValreNex.Reporting.Aggregation;
    using ValreNex.Reporting.Processor;
    using Processor;
    using Validation;
    using ViewArguments;

    [Export(typeof(IViewProvider))]
    public class ShiftEnergyViewProvider : ViewProviderBase, ValreNex.Reporting.Common.ILicensableFeature
    {
        /// <summary>
        /// Holds the accepted rollup names. The constants are also the case labels in
        /// GetRollupProcessor, so adding a period means adding a constant, an entry in
        /// GetRollupPeriods and a case there.
        /// </summary>
        public struct RollupPeriod
        {
            public const string Daily = "Daily";
            public const string Weekly = "Weekly";
            public const string Monthly = "Monthly";
            public const string Annual = "Annual";

            /// <summary>
            /// Returns a new array on each call, in the order used by the error message.
            /// </summary>
            public static string[] GetRollupPeriods()
            {
                return new[]
                {
                    Daily,
                    Weekly,
                    Monthly,
                    Annual
                };
            }

            public static string GetRollupPeriodList()
            {
                // Produces "Daily, Weekly, Monthly, Annual" for the invalid-rollup error text.
                return string.Join(", ", GetRollupPeriods());
            }

            /// <summary>
            /// Matches case-sensitively with an invariant comparison, so "daily" is rejected. A
            /// null argument matches no entry and returns false.
            /// </summary>
            public static bool IsValidRollup(string rollup)
            {
                bool retVal = false;

                string[] rollupPeriods = GetRollupPeriods();
                foreach (string rollupPeriod in rollupPeriods)
                {
                    if (rollupPeriod.Equals(rollup, StringComparison.InvariantCulture))
                    {
                        retVal = true;
                        break;
                    }
                }

                return retVal;
            }
        }


        /// <summary>
        /// Created lazily by TableSchema and then reused.
        /// </summary>
        private ShiftEnergySchema m_Schema;
        private SourceIdListArgument m_SourceIdListArgument;
        private MeasurementIdListArgument m_MeasurementIdListArgument;
        private DateRangeArgument m_DateRangeArgument;
        /// <summary>
        /// Set only by the Rollup argument, which is validated as it is read.
        /// </summary>
        private string m_Rollup;
        private ShiftListArgument m_ShiftList;
        /// <summary>
        /// Filled by GetRawData and null until data has been fetched. GetExpectedPairs,
        /// ConvertCumulativeDataToInterval and AddMetadata read it later.
        /// </summary>
        private IdentityMappingCollection m_SourceIdentities;
        private IdentityMappingCollection m_MeasurementIdentities;

        protected string Rollup
        {
            get { return m_Rollup; }
        }


        public override string Name
        {
            get { return "ReportView_ShiftEnergy"; }
        }


        protected override void DeserializeViewArgument(ArgumentEnvelope argument)
        {

            // Argument names not listed here are ignored without error.
            switch (argument.ArgumentName)
            {
                case "MultipleSources":
                    m_SourceIdListArgument = Common.DeserializeSourceIdsArgument(argument);
                    break;
                case "SingleMeasurement":
                    m_MeasurementIdListArgument = Common.DeserializeMeasurementIdsArgument(argument);
                    break;
                case "DateRange":
                    m_DateRangeArgument = Common.DeserializeDateRangeArgument(argument);
                    break;
                case "Rollup":
                    m_Rollup = argument.ArgumentData;
                    // Rejecting an unknown rollup here stops the request before any data is
                    // fetched.
                    if (!(RollupPeriod.IsValidRollup(m_Rollup)))
                    {
                        throw GetInvalidRollupException(m_Rollup);
                    }
                    break;
                case "ShiftList":
                    DeserializeShiftListArgument(argument);
                    break;
            }
        }

        protected override DataTable GetData()
        {
            // Checked first because the cumulative conversion looks only at the first measurement
            // identity.
            ValidateArguments();

            // Runs before GetRawData so that the fetch and the irregular-interval check both use
            // the shifted range.
            AdjustDateRangeArgumentForShiftThatCrossesMidnight();

            DataTable loggedData = GetRawData();

            // Adds the TimestampColumn that the shift and rollup processors look up by name in
            // PerformAggregation.
            AddLocalTimestamps(loggedData);

            ValidateRawData(loggedData);

            DataTable processedData = PerformAggregation(loggedData);

            // The aggregated rows are merged into a table built from the view schema, and metadata
            // is added only after the merge so the merged rows receive names and units.
            DataTable dataTable = GetSampleDataTable();

            MergeData(dataTable, processedData);
            AddMetadata(dataTable);

            return dataTable;
        }

        protected override bool ValidateDataTable(DataTable dataTable)
        {
            // The no-data check runs only when the base validation passes.
            bool retVal = base.ValidateDataTable(dataTable);

            // Built before the base result is known, and relies on GetRawData having filled both
            // identity fields.
            System.Collections.Generic.IList<Pair> expectedPairs = GetExpectedPairs();

            if (retVal)
            {
                retVal = CheckForNoData(dataTable, expectedPairs,
                    dataTable.Columns.IndexOf("SourceId"), dataTable.Columns.IndexOf("MeasurementId"));
            }

            // Called whatever the outcome of the earlier checks, and it does not change the
            // returned value.
            base.CheckForDstTransition(m_DateRangeArgument);

            return retVal;
        }

        protected override PlatformDataAccess GetPlatformDataAccessInstance()
        {
            return PlatformDataAccessFactory.GetInstance();
        }

        protected override ValreNex.Data.ITableSchema TableSchema
        {
            get
            {
                // Lazy creation; later reads return the same schema instance.
                if (m_Schema == null)
                {
                    m_Schema = new ShiftEnergySchema();
                }

                return m_Schema;
            }
        }

        protected void ValidateRawData(DataTable rawData)
        {
            // Uses the adjusted date range, so readings are checked against the window that was
            // actually queried.
            CheckForIrregularIntervalData(
                rawData,
                rawData.Columns.IndexOf("TimestampUtc"),
                rawData.Columns.IndexOf("SourceId"),
                rawData.Columns.IndexOf("MeasurementId"),
                m_DateRangeArgument.StartDateUtc, m_DateRangeArgument.EndDateUtc);
        }

        protected override System.Collections.Generic.IEnumerable<IIdentityMapping> GetSourceIdentities()
        {
            return m_SourceIdentities;
        }

        protected override System.Collections.Generic.IEnumerable<IIdentityMapping> GetMeasurementIdentities()
        {
            return m_MeasurementIdentities;
        }

        protected System.Collections.Generic.IList<Pair> GetExpectedPairs()
        {
            // Capacity is the full cross product, but a pair is added only when both sides have a
            // non-empty DataStoreId, so the list may be shorter. For example, 3 sources and 1
            // measurement, with one source lacking a DataStoreId, give 2 pairs.
            System.Collections.Generic.List<Pair> expectedPairs =
                new System.Collections.Generic.List<Pair>(m_SourceIdentities.Count * m_MeasurementIdentities.Count);

            foreach (IIdentityMapping sourceIdentity in m_SourceIdentities)
            {
                foreach (IIdentityMapping measurementIdentity in m_MeasurementIdentities)
                {
                    if (!string.IsNullOrEmpty(sourceIdentity.DataStoreId) && !string.IsNullOrEmpty(measurementIdentity.DataStoreId))
                    {
                        Pair pair = CreateSourceMeasurementPair(sourceIdentity, measurementIdentity);
                        expectedPairs.Add(pair);
                    }
                }
            }

            return expectedPairs;
        }

        public override string[] GetArgumentNames()
        {
            return Definition.ShiftEnergyViewDefinition.GetArgumentNames();
        }

        public string FeatureId
        {
            get { return "IE7_EnergyUsageByShift"; }
        }

        private void DeserializeShiftListArgument(ArgumentEnvelope argument)
        {
            // Deserializes straight into m_ShiftList and throws on failure, so later steps never
            // run with an unparsed shift list.
            if (!Serializer.TryDeserialize(argument.ArgumentData, out m_ShiftList))
            {
                throw new ArgumentDeserializationException("ShiftList", typeof(ShiftListArgument));
            }
        }

        private void ValidateArguments()
        {
            // Zero or several measurements are refused, because later steps such as the cumulative
            // check take the first identity only.
            if (m_MeasurementIdListArgument.MeasurementIdList.Count != 1)
            {
                throw new ProcessingException(
                    "Measurement list must contain exactly one measurement.");
            }
        }

        private DataTable AddLocalTimestamps(DataTable loggedData)
        {
            int timestampColumnIndex = AddDataColumn(loggedData, "TimestampColumn", typeof(DateTime));

            // The TimeProcessor gets the selected time zone, the TimestampUtc column as input and
            // the new column as output; shifts and rollups are later matched against that output
            // column.
            IRowProcessor timeProcessor =
                new TimeProcessor(
                    m_DateRangeArgument.SelectedTimeZone,
                    -1,
                    loggedData.Columns.IndexOf("TimestampUtc"),
                    -1, -1,
                    timestampColumnIndex,
                    m_DateRangeArgument.GetTimeZoneInfo());

            DataProcessor dataProcessor = new DataProcessor(IsAbortRequested);
            dataProcessor.ProcessRows(loggedData, new[] { timeProcessor });

            // Returns the same table it was given, with the column added and filled.
            return loggedData;
        }

        private DataTable PerformAggregation(DataTable loggedData)
        {
            // Three output columns are appended. Their ordinals go to the row processors and are
            // later used as aggregation keys.
            int columnIndex_Shift = AddDataColumn(loggedData, "ShiftName", typeof(String));
            int columnIndex_ShiftStartTime = AddDataColumn(loggedData, "ShiftStartTime", typeof(DateTime));
            int columnIndex_RollupValue = AddDataColumn(loggedData, "RollupValue", typeof(DateTime));

            int columnIndex_Timestamp = loggedData.Columns.IndexOf("TimestampColumn");

            // The shift and rollup processors are passed to a single ProcessRows call, and both
            // read the local timestamp column.
            IRowProcessor ShiftProcessor = new ShiftRowProcessor(m_ShiftList.Shifts.ToArray(),
                columnIndex_Timestamp, columnIndex_Shift, columnIndex_ShiftStartTime);

            IRowProcessor rollupProcessor = GetRollupProcessor(
                columnIndex_Timestamp, columnIndex_RollupValue);

            DataProcessor dataProcessor = new DataProcessor(IsAbortRequested);

            dataProcessor.ProcessRows(loggedData, new[] { ShiftProcessor, rollupProcessor });

            // Cumulative readings are converted on the full table, before rows outside any shift
            // are dropped.
            ConvertCumulativeDataToInterval(loggedData);
            // RemoveNoShiftRows returns a new table, so the reference is replaced. The stored
            // ordinals still match because ToTable keeps all columns in their order.
            loggedData = RemoveNoShiftRows(loggedData);

            // Value is summed using source, measurement, shift name, shift start time and rollup
            // bucket as the key columns.
            SumAggregator aggregator = new SumAggregator("Value");
            DataTable processedData = aggregator.Aggregate(loggedData, new[] { loggedData.Columns.IndexOf("SourceId"),
                                                                               loggedData.Columns.IndexOf("MeasurementId"),
                                                                               columnIndex_Shift, 
                                                                               columnIndex_ShiftStartTime,
                                                                               columnIndex_RollupValue});

            return processedData;
        }

        private void ConvertCumulativeDataToInterval(DataTable table)
        {
            // Checks only the first identity, relying on the single-measurement rule enforced in
            // ValidateArguments.
            if (IsCumulativeMeasurement(m_MeasurementIdentities[0]))
            {
                IntervalDataCalculator calculator = new IntervalDataCalculator(
                   table.Columns.IndexOf("SourceId"),
                   table.Columns.IndexOf("MeasurementId"),
                   table.Columns.IndexOf("TimestampUtc"),
                   table.Columns.IndexOf("Value"),
                   table.Columns.IndexOf("Value"));

                calculator.Process(table);

                // Each suspected rollover is posted as an information message and does not stop
                // the report.
                ReportRollover(calculator.RolloverDetails);
            }
        }

        private static readonly string c_RolloverMessageFormat =
            @"Possible interval data rollover detected:  Source ID = '{0}', Measurement ID = '{1}', Timestamp UTC = '{2}', Estimated Interval value = {3}";

        private const string c_UnknownInfo = "<unknown>";

        /// <summary>
        /// A null or empty list posts nothing. A missing source id, measurement id or timestamp is
        /// shown as &lt;unknown&gt;, timestamps are formatted to the second, and one message is
        /// posted per detail.
        /// </summary>
        private void ReportRollover(System.Collections.Generic.List<RolloverDetail> rolloverDetails)
        {
            if (rolloverDetails != null && rolloverDetails.Count > 0)
            {
                foreach (RolloverDetail detail in rolloverDetails)
                {
                    string sourceId = string.IsNullOrEmpty(detail.SourceId) ? c_UnknownInfo : detail.SourceId;
                    string measurementId = string.IsNullOrEmpty(detail.MeasurementId) ? c_UnknownInfo : detail.MeasurementId;
                    string timestampUtc = c_UnknownInfo;
                    if (detail.TimestampUtc.HasValue)
                    {
                        timestampUtc = detail.TimestampUtc.Value.ToString(Utilities.DatabaseTools.SortableDatetimeComparisonFormatToTheSecond);
                    }

                    string message = string.Format(c_RolloverMessageFormat, sourceId, measurementId, timestampUtc, detail.IntervalValue);

                    PostInfoMessage("INTERVALDATAROLLOVERDETECTED", message);
                }
            }
        }

        private DataTable RemoveNoShiftRows(DataTable loggedData)
        {
            // The filter keeps only rows whose ShiftName is not null, that is, rows the shift
            // processor assigned to a shift.
            string filterExpression = string.Format("IsNull([{0}], 'Null Field Value') <> 'Null Field Value'",
                    "ShiftName");

            var view = new DataView(loggedData, filterExpression, string.Empty, DataViewRowState.CurrentRows);

            // For example, 100 fetched rows with 95 inside a shift post one message reporting 5
            // records. When all rows match, nothing is posted.
            if (view.Count != loggedData.Rows.Count)
            {
                var noShiftRows = (loggedData.Rows.Count - view.Count);
                PostInfoMessage("UNACCOUNTEDSHIFTFORDATA", string.Format("There were {0} records with a timestamp that did not belong to a shift.", noShiftRows));
            }

            // ToTable copies the filtered rows into a new table with the same columns, so the
            // caller must use the returned table.
            loggedData = view.ToTable();

            return loggedData;
        }

        private IRowProcessor GetRollupProcessor(int timestampColumnIndex, int rollupValueColumnIndex)
        {
            IRowProcessor rollupProcessor;

            // A null rollup, when the argument was never supplied, falls to the default case and
            // throws.
            switch (Rollup)
            {
                case RollupPeriod.Daily:
                    // Each period processor receives the shift that crosses midnight, which may be
                    // null when no shift does.
                    rollupProcessor =
                        new DailyShiftAggregationPeriod(timestampColumnIndex, rollupValueColumnIndex)
                        {
                            ShiftThatCrossesMidnight = m_ShiftList.GetShiftThatCrossesMidnight(),
                        };
                    break;

                case RollupPeriod.Weekly:
                    rollupProcessor =
                        new WeeklyShiftAggregationPeriod(timestampColumnIndex, rollupValueColumnIndex)
                        {
                            ShiftThatCrossesMidnight = m_ShiftList.GetShiftThatCrossesMidnight(),
                        };
                    break;

                case RollupPeriod.Monthly:
                    rollupProcessor =
                        new MonthlyShiftAggregationPeriod(timestampColumnIndex, rollupValueColumnIndex)
                        {
                            ShiftThatCrossesMidnight = m_ShiftList.GetShiftThatCrossesMidnight(),
                        };
                    break;

                case RollupPeriod.Annual:
                     rollupProcessor =
                        new AnnualShiftAggregationPeriod(timestampColumnIndex, rollupValueColumnIndex)
                        {
                            ShiftThatCrossesMidnight = m_ShiftList.GetShiftThatCrossesMidnight(),
                        };
                    break;

                default:
                    throw GetInvalidRollupException(Rollup);
            }

            return rollupProcessor;
        }

        /// <summary>
        /// Callers throw the returned exception. The message lists the supported periods.
        /// </summary>
        private static ApplicationException GetInvalidRollupException(string invalidRollup)
        {
            return new ApplicationException(
                string.Format(
                    "The specified rollup period ({0})is not supported. Supported rollup periods are: {1}.",
                    invalidRollup, RollupPeriod.GetRollupPeriodList()));
        }

        /// <summary>
        /// Returns the new column's ordinal. DataColumnCollection.Add throws if a column with that
        /// name already exists, so each stage can add its columns only once per table.
        /// </summary>
        private static int AddDataColumn(DataTable data, string columnName, Type columnType)
        {
            DataColumn newColumn = data.Columns.Add(columnName, columnType);
            int columnIndex = newColumn.Ordinal;
            return columnIndex;
        }

        private void AddMetadata(DataTable data)
        {
            // Only the measurement id, name and unit columns plus the source id and name are
            // mapped. The last argument applies the engineering-name choice from the measurement
            // argument.
            MeasurementMetaDataProcessor measurementMetaDataProcessor =
                new MeasurementMetaDataProcessor(m_MeasurementIdentities,
                    -1, -1, -1,
                    data.Columns.IndexOf("MeasurementId"),
                    data.Columns.IndexOf("MeasurementName"),
                    -1,
                    -1, -1, -1,
                    data.Columns.IndexOf("MeasurementUnitName"),
                    data.Columns.IndexOf("MeasurementUnitShortName"),
                    m_MeasurementIdListArgument.UseEngineeringNames);

            SourceMetaDataProcessor sourceMetaDataProcessor =
                new SourceMetaDataProcessor(m_SourceIdentities,
                    data.Columns.IndexOf("SourceId"),
                    data.Columns.IndexOf("SourceName"),
                    -1, -1, -1, -1);

            // Both metadata processors are passed to a single ProcessRows call over the output
            // table.
            DataProcessor metaDataProcessor = new DataProcessor(IsAbortRequested);
            metaDataProcessor.ProcessRows(data, new IRowProcessor[] { measurementMetaDataProcessor, sourceMetaDataProcessor });
        }

        private DataTable GetRawData()
        {
            // Stores both identity collections in fields as a side effect; later steps read these
            // fields rather than the arguments.
            m_SourceIdentities = DataAccess.GetSourceIdentityMappingCollection(m_SourceIdListArgument);
            m_MeasurementIdentities = DataAccess.GetMeasurementIdentityMappingCollection(m_MeasurementIdListArgument);

            DataTable loggedData = GetLoggedData(DataAccess, m_SourceIdentities, m_MeasurementIdentities, m_DateRangeArgument);
            return loggedData;
        }

        private void AdjustDateRangeArgumentForShiftThatCrossesMidnight()
        {
            // The range is left unchanged when no shift crosses midnight.
            Shift shiftThatCrossesMidnight = m_ShiftList.GetShiftThatCrossesMidnight();
            if (shiftThatCrossesMidnight != null)
            {
                // The shift applies only when both range ends fall in the hour after midnight
                // (Hour == 0).
                if (m_DateRangeArgument.StartDate.Hour == 0)
                {
                    if (m_DateRangeArgument.EndDate.Hour == 0)
                    {
                        // Moves both ends by the shift's StartMinute minus 1440. For example, a
                        // StartMinute of 1320 gives -120, so a range starting at 00:00 now starts
                        // 120 minutes earlier and keeps the same length.
                        int oneHourBack = shiftThatCrossesMidnight.StartMinute - 24 * 60;
                        m_DateRangeArgument.StartDateTicks = m_DateRangeArgument.StartDate.AddMinutes(oneHourBack).Ticks;
                        m_DateRangeArgument.EndDateTicks = m_DateRangeArgument.EndDate.AddMinutes(oneHourBack).Ticks;
                    }
                }
            }
        }
    }
}
