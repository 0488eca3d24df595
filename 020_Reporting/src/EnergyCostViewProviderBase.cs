/*
 * Gives energy-cost view providers shared helpers that work on DataTables: turning stored readings
 * into interval values and reporting rollovers, wiring source and measurement metadata processors
 * to column positions, summing values by source and measurement (optionally also by TOU period),
 * and filling a cost column from value times rate. Columns are found by name with Columns.IndexOf,
 * so a missing column becomes index -1 passed straight to the processors; only CalculateCosts and
 * the TOU period lookup check for presence first. CalculateIntervalData changes the given table in
 * place and then posts rollover messages. CalculateSums instead returns a new table, or null when
 * the input has no data.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Text;
using ValreNex.Data;
using ValreNex.Reporting.Processor;
using ValreNex.Reporting.View.Processor;
using ValreNex.Reporting.View.Platform;
using ValreNex.Utilities;

namespace ValreNex.Reporting.View.Provider
{
    public abstract class EnergyCostViewProviderBase : ViewProviderBase
    {
        #region Constants

        /// <summary>
        /// Wraps a column name in square brackets, so "Value" becomes "[Value]"; this keeps names
        /// with spaces intact inside a sort expression.
        /// </summary>
        protected const string c_ColumnNameFormat = "[{0}]";
        protected const string c_CommaSeparator = ", ";
        /// <summary>
        /// Placeholders are, in order, source id, measurement id, UTC timestamp and estimated
        /// interval value, as filled in by ReportRollover.
        /// </summary>
        protected const string c_RolloverMessageFormat = "Possible interval data rollover detected:  Source ID = '{0}', Measurement ID = '{1}', Timestamp UTC = '{2}', Estimated Interval value = {3}";
        /// <summary>
        /// Replaces any rollover field that is null or empty, so every placeholder in the message
        /// gets text.
        /// </summary>
        protected const string c_UnknownInfo = "<unknown>";

        #endregion

        #region Methods

        /// <summary>
        /// Maps DBNull to null, then unboxes; a non-null value must be a boxed double, because
        /// unboxing any other numeric type to double? throws InvalidCastException.
        /// </summary>
        protected virtual double? GetNullableDouble(object value)
        {
            double? rtn = (double?)DatabaseTools.NullIfDBNull(value);
            return rtn;
        }

        protected virtual string FormatColumnName(string columnName)
        {
            return string.Format(c_ColumnNameFormat, columnName);
        }

        /// <summary>
        /// Joins the bracketed names with ", ", e.g. ["SourceId", "TimestampUtc"] gives
        /// "[SourceId], [TimestampUtc]"; a null or empty list gives an empty string.
        /// </summary>
        protected virtual string BuildSortExpression(List<string> sortingColumnNames)
        {
            var rtn = string.Empty;

            if ((sortingColumnNames != null) && (sortingColumnNames.Count > 0))
            {
                StringBuilder columnList = new StringBuilder();
                foreach (var columnName in sortingColumnNames)
                {
                    // The separator is added only before the second and later names, so the result
                    // never starts with a comma.
                    if (columnList.Length > 0)
                    {
                        columnList.Append(c_CommaSeparator);
                    }
                    var columnNameFormatted = FormatColumnName(columnName);
                    columnList.Append(columnNameFormatted);
                }

                rtn = columnList.ToString();
            }

            return rtn;
        }

        /// <summary>
        /// Posts one info message per detail; a null or empty list posts nothing.
        /// </summary>
        protected virtual void ReportRollover(List<RolloverDetail> rolloverDetails)
        {
            if ((rolloverDetails != null) && (rolloverDetails.Count > 0))
            {
                foreach (var rolloverDetail in rolloverDetails)
                {
                    var sourceId = string.IsNullOrEmpty(rolloverDetail.SourceId) ? c_UnknownInfo : rolloverDetail.SourceId;
                    var measurementId = string.IsNullOrEmpty(rolloverDetail.MeasurementId) ? c_UnknownInfo : rolloverDetail.MeasurementId;
                    var timestampUtc = c_UnknownInfo;
                    if (rolloverDetail.TimestampUtc.HasValue)
                    {
                        // Formats with the DatabaseTools sortable format to the second; without a
                        // value the field stays "<unknown>".
                        timestampUtc = rolloverDetail.TimestampUtc.Value.ToString(DatabaseTools.SortableDatetimeComparisonFormatToTheSecond);
                    }
                    var message = string.Format(c_RolloverMessageFormat, sourceId, measurementId, timestampUtc, rolloverDetail.IntervalValue);
                    PostInfoMessage("INTERVALDATAROLLOVERDETECTED", message);
                }
            }
        }

        /// <summary>
        /// Does nothing unless the table has data; the four columns are looked up by fixed names,
        /// so callers' tables must use exactly those names.
        /// </summary>
        protected virtual void CalculateIntervalData(DataTable destinationTable)
        {
            if (DatabaseTools.DoesDataTableContainData(destinationTable))
            {
                int sourceIdColumnIndex = destinationTable.Columns.IndexOf("SourceId");
                int measurementIdColumnIndex = destinationTable.Columns.IndexOf("MeasurementId");
                int timestampUtcColumnIndex = destinationTable.Columns.IndexOf("TimestampUtc");
                int valueColumnIndex = destinationTable.Columns.IndexOf("Value");

                // The Value column index is passed for both of the last two arguments, so both
                // positions refer to the same column in the table.
                IntervalDataCalculator intervalDataProcessor = new IntervalDataCalculator(sourceIdColumnIndex, measurementIdColumnIndex, timestampUtcColumnIndex, valueColumnIndex, valueColumnIndex);
                // The abort callback is passed in so a long pass over the table can observe
                // IsAbortRequested.
                DataProcessor dataProcessor = new DataProcessor(IsAbortRequested);
                dataProcessor.ProcessTable(destinationTable, intervalDataProcessor);
                // Rollovers are reported only after the whole table has been processed, from what
                // the calculator gathered.
                ReportRollover(intervalDataProcessor.RolloverDetails);
            }
        }

        /// <summary>
        /// An empty table still returns a new processor, left with its default settings, so callers
        /// never receive null.
        /// </summary>
        protected virtual SourceMetaDataProcessor ConfigureSourceMetaDataProcessor(DataTable destinationTable, IdentityMappingCollection sourceIdentities, string sourceIdColumnName, string sourceNameColumnName)
        {
            SourceMetaDataProcessor rtn = new SourceMetaDataProcessor();

            if (DatabaseTools.DoesDataTableContainData(destinationTable))
            {
                int sourceIdColumnIndex = destinationTable.Columns.IndexOf(sourceIdColumnName);
                int sourceNameColumnIndex = destinationTable.Columns.IndexOf(sourceNameColumnName);

                rtn.SourceIdentityMappings = sourceIdentities;
                rtn.SourceIdColumnIndex = sourceIdColumnIndex;
                rtn.SourceNameOutputColumnIndex = sourceNameColumnIndex;
            }

            return rtn;
        }

        /// <summary>
        /// Same pattern as the source version, but sets four column indexes; any name not present
        /// in the table yields -1.
        /// </summary>
        protected virtual MeasurementMetaDataProcessor ConfigureMeasurementMetaDataProcessor(DataTable destinationTable, IdentityMappingCollection measurementIdentities, string measurementIdColumnName, string measurementNameColumnName, string measurementUnitNameColumnName, string measurementCumulativeColumnName)
        {
            MeasurementMetaDataProcessor rtn = new MeasurementMetaDataProcessor();

            if (DatabaseTools.DoesDataTableContainData(destinationTable))
            {
                int measurementIdColumnIndex = destinationTable.Columns.IndexOf(measurementIdColumnName);
                int measurementNameColumnIndex = destinationTable.Columns.IndexOf(measurementNameColumnName);
                int measurementUnitNameColumnIndex = destinationTable.Columns.IndexOf(measurementUnitNameColumnName);
                int measurementCumulativeColumnIndex = destinationTable.Columns.IndexOf(measurementCumulativeColumnName);

                rtn.MeasurementIdentityMappings = measurementIdentities;
                rtn.IdColumnIndex = measurementIdColumnIndex;
                rtn.NameOutputColumnIndex = measurementNameColumnIndex;
                rtn.UnitShortNameOutputColumnIndex = measurementUnitNameColumnIndex;
                rtn.CumulativeOutputColumnIndex = measurementCumulativeColumnIndex;
            }

            return rtn;
        }

        /// <summary>
        /// Passes null for the cumulative column; DataColumnCollection.IndexOf returns -1 for a
        /// null name, so the cumulative output index becomes -1.
        /// </summary>
        protected virtual MeasurementMetaDataProcessor ConfigureMeasurementMetaDataProcessor(DataTable destinationTable, IdentityMappingCollection measurementIdentities, string measurementIdColumnName, string measurementNameColumnName, string measurementUnitNameColumnName)
        {
            return ConfigureMeasurementMetaDataProcessor(destinationTable, measurementIdentities, measurementIdColumnName, measurementNameColumnName, measurementUnitNameColumnName, null);
        }

        /// <summary>
        /// Groups rows by the source and measurement column indexes, plus the TOU period column
        /// when requested, and aggregates the named value column; returns null for an empty or null
        /// input.
        /// </summary>
        protected virtual DataTable CalculateSums(DataTable inputTable, string sourceIdColumnName, string measurementIdColumnName, string valueColumnName, bool useTouRates, string touPeriodColumnName)
        {
            var rtn = (DataTable)null;

            if (DatabaseTools.DoesDataTableContainData(inputTable))
            {
                int sourceIdColumnIndex = inputTable.Columns.IndexOf(sourceIdColumnName);
                int measurementIdColumnIndex = inputTable.Columns.IndexOf(measurementIdColumnName);

                List<int> columnIndexes = new List<int>() { sourceIdColumnIndex, measurementIdColumnIndex };
                
                if (useTouRates)
                {
                    int touPeriodIdColumnIndex = inputTable.Columns.IndexOf(touPeriodColumnName);
                    // If the TOU period column is missing, grouping silently falls back to source
                    // and measurement only.
                    if (touPeriodIdColumnIndex >= 0)
                    {
                        columnIndexes.Add(touPeriodIdColumnIndex);
                    }
                }

                var aggregator = new ValreNex.Reporting.Aggregation.SumAggregator(valueColumnName);
                // The grouping indexes go to Aggregate in the order source, measurement, then TOU
                // period if present.
                rtn = ((ValreNex.Reporting.Aggregation.AggregatorBase)aggregator).Aggregate(inputTable, columnIndexes.ToArray());
            }

            return rtn;
        }

        /// <summary>
        /// Uses the fixed column names with TOU grouping turned off.
        /// </summary>
        protected virtual DataTable CalculateSums(DataTable inputTable)
        {
            return CalculateSums(inputTable, "SourceId", "MeasurementId", "Value", false, null);
        }

        /// <summary>
        /// Does nothing unless the table has data and contains all three named columns.
        /// </summary>
        protected virtual void CalculateCosts(DataTable destinationTable, string costColumnName, string valueColumnName, string rateColumnName)
        {
            if (DatabaseTools.DoesDataTableContainData(destinationTable) && destinationTable.Columns.Contains(costColumnName) && destinationTable.Columns.Contains(valueColumnName) && destinationTable.Columns.Contains(rateColumnName))
            {
                double? value;
                double? rate;
                double cost;
                foreach (DataRow row in destinationTable.Rows)
                {
                    value = GetNullableDouble(row[valueColumnName]);
                    rate = GetNullableDouble(row[rateColumnName]);

                    // Rows where either value or rate is null keep whatever cost they already had.
                    if (value.HasValue && rate.HasValue)
                    {
                        // The absolute value makes every stored cost non-negative: value -120 and
                        // rate 0.15 give 18.
                        cost = Math.Abs(value.Value * rate.Value);
                        row[costColumnName] = cost;
                    }
                }
            }
        }

        protected override PlatformDataAccess GetPlatformDataAccessInstance()
        {
            return PlatformDataAccessFactory.GetInstance();
        }

        #endregion
    }
}
