using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using ValreNex.Data;
using ValreNex.Reporting.Aggregation;
using ValreNex.Reporting.Processor;
using ValreNex.Reporting.View.Processor;
using ValreNex.Reporting.View.Validation;
using ValreNex.Utilities;

namespace ValreNex.Reporting.View.Provider
{
    /// <summary>
    /// Computes demand peaks from interval readings in three ways: aggregated (readings of all
    /// sources summed per timestamp, then the peak of those sums), coincident (sub meter readings
    /// taken at the main meter's peak) and individual (each source's own peak). Results are merged
    /// into tables built from EnergyAndDemandCostSchema, and input tables are copied rather than
    /// changed.
    /// </summary>
    public class EnergyCostDemandCalculator
    {
        #region Private Member Variables

        //The dependency data for the report provider that the calculator is used in.
        private EnergyCostLogicalMeasurementCollection m_DemandMeasurementInfo;

        /// <summary>
        /// If this is never set, null is handed to every DataProcessor created here.
        /// </summary>
        private HaltDataProcessingDelegate m_HaltProcessing;

        protected const string c_CommaSeparator = ", ";
        protected const string c_ColumnNameFormat = "[{0}]";
        /// <summary>
        /// Seven fractional digits carry the full tick precision of a DateTime, so an equality
        /// filter on a peak timestamp still matches readings with sub-millisecond ticks.
        /// </summary>
        private const string c_DateTimeComparisonFormat = "yyyy/MM/dd HH:mm:ss.fffffff";
        private const string c_SingleQuotedValueFormat = "'{0}'";
        private const string c_EqualToComparisonOperator = "=";
        private const string c_NotEqualToComparisonOperator = "<>";
        private const string c_AndConcatenator = " AND ";
        /// <summary>
        /// ISNULL swaps a null cell for the literal text so a row filter can test for null. With
        /// "=" it matches null cells, e.g. "(ISNULL([TouPeriod], 'DBNull.Value') =
        /// 'DBNull.Value')". With "&lt;&gt;" it matches non-null ones.
        /// </summary>
        private const string c_IsNullExpressionFormat = "(ISNULL({0}, 'DBNull.Value') {1} 'DBNull.Value')";
        /// <summary>
        /// Constant grouping column used for aggregated peaks without TOU; see
        /// ComputeAggregatedDemandPeaks.
        /// </summary>
        private const string c_TemporaryGroupingColumn = "TEMP";

        //Hash table containing all the sources (main and subs) for which there are 
        //null readings.
        //The provider calling the calculator must check this flag after calling calculator functions.
        private Hashtable m_SourcesWithNullReadings = new Hashtable();

        #endregion

        #region Constructors
        /// <summary>
        /// The measurement info is dereferenced without a null check by every public calculation
        /// and by the Is*Required properties, so it must not be null.
        /// </summary>
        public EnergyCostDemandCalculator(EnergyCostLogicalMeasurementCollection measurementInfoCollection)
        {
            m_DemandMeasurementInfo = measurementInfoCollection;
        }

        #endregion

        #region Public Properties
        public HaltDataProcessingDelegate HaltProcessingDelegate
        {
            get
            {
                return m_HaltProcessing;
            }
            set
            {
                m_HaltProcessing = value;
            }
        }
        //Returns true if the measurement info instance used to create
        //this calculator contains rates for KW 
        //else false.
        public bool IsActiveDemandRequired
        {
            get
            {
                // This is an exact, case-sensitive match on the logical name. It throws if
                // LogicalNamesWhereRatesAreConfigured is null, so callers check that list first.
                if (m_DemandMeasurementInfo.LogicalNamesWhereRatesAreConfigured.Contains("kW"))
                {
                    return true;
                }

                return false;
            }
        }

        //Returns true if the measurement info instance used to create
        //this calculator contains rates for KVA 
        //else false.
        public bool IsApparentDemandRequired
        {
            get
            {
                if (m_DemandMeasurementInfo.LogicalNamesWhereRatesAreConfigured.Contains("kVA"))
                {
                    return true;
                }

                return false;
            }
        }

        //Returns true if the measurement info instance used to create
        //this calculator contains rates for KVAR 
        //else false.
        public bool IsReactiveDemandRequired
        {
            get
            {
                if (m_DemandMeasurementInfo.LogicalNamesWhereRatesAreConfigured.Contains("kVAR"))
                {
                    return true;
                }
                return false;
            }
        }

        //Returns TRUE if one or more sources have null readings.
        public bool NullReadingsRecorded
        {
            get
            {
                // The set only grows. Nothing in this class clears it, so a calculator reused for
                // several calls keeps reporting sources from earlier calls.
                if (m_SourcesWithNullReadings != null &&
                    m_SourcesWithNullReadings.Values.Count > 0)
                {
                    return true;
                }
                return false;
            }
        }

        //Returns all source ids that have null readings.
        public string[] SourcesWithNullReadings
        {
            get
            {
                // Returns null rather than an empty array when no source was recorded. The order
                // follows Hashtable enumeration and is not sorted.
                if (m_SourcesWithNullReadings != null &&
                    m_SourcesWithNullReadings.Values.Count > 0)
                {
                    string[] arrayOfSources = new string[m_SourcesWithNullReadings.Values.Count];
                    m_SourcesWithNullReadings.Values.CopyTo(arrayOfSources, 0);
                    return arrayOfSources;
                }

                return null;
            }
        }
        #endregion

        #region Private Methods

        //Populates the measurement id column with the measurement id corresponding
        //to the value in the Source id column using the logical measurement name.
        private void AddMeasurementIdAndColumnToPeaksTable(DataTable demandPeaks, string logicalMeasurementName)
        {
            // Fills an existing MeasurementId column. Rows with a null SourceId are left
            // untouched.
            foreach (DataRow peakRow in demandPeaks.Rows)
            {
                if (!peakRow.IsNull("SourceId"))
                {
                    // The cast requires SourceId to hold strings.
                    string sourceId = (string)peakRow["SourceId"];
                    int? measurementId = m_DemandMeasurementInfo.GetMeasurementIdForLogicalMeasurementAndSource(logicalMeasurementName, sourceId);

                    peakRow["MeasurementId"] = DatabaseTools.DBNullIfNull(measurementId);
                }
            }
        }

        /// <summary>
        /// Builds one row-filter condition from the cell in column.ColumnName. An int 42 gives
        /// "([MeasurementId] = 42)", a string a'b gives "([SourceId] = 'a''b')", and a null cell
        /// uses the ISNULL form.
        /// </summary>
        private string BuildFilterExpressionForColumnValue(DataColumn column, DataRow row, string comparisonOperator)
        {
            string expression;

            string formatedColumnName = FormatColumnName(column.ColumnName);

            object columnValue = DatabaseTools.NullIfDBNull(row[column.ColumnName]);
            if (columnValue == null)
            {
                expression = string.Format(c_IsNullExpressionFormat, formatedColumnName, comparisonOperator);
            }
            else
            {
                string formatedValueToComparedWith;
                switch (column.DataType.FullName)
                {
                    case "System.String":
                        // Doubling single quotes keeps an apostrophe inside the quoted literal, so
                        // a'b becomes 'a''b'.
                        formatedValueToComparedWith = string.Format(c_SingleQuotedValueFormat, columnValue.ToString().Replace("'", "''"));
                        break;
                    case "System.DateTime":
                        DateTime dateTimeValue = (DateTime)columnValue;
                        formatedValueToComparedWith = string.Format(c_SingleQuotedValueFormat, dateTimeValue.ToString(c_DateTimeComparisonFormat));
                        break;
                    default:
                        // Any other type is inserted unquoted, as its ToString() text.
                        formatedValueToComparedWith = columnValue.ToString();
                        break;
                }

                expression = string.Format("({0} {1} {2})", formatedColumnName, comparisonOperator, formatedValueToComparedWith);
            }

            return expression;
        }

        /// <summary>
        /// A null builder is left untouched. Otherwise conditions are joined with AND, and the
        /// first one gets no leading AND.
        /// </summary>
        private void BuildAndAppendFilterExpressionForColumnValue(DataColumn column, DataRow row, StringBuilder filterExpressionBuilder, string comparisonOperator)
        {
            if (filterExpressionBuilder != null)
            {
                if (filterExpressionBuilder.Length > 0)
                {
                    filterExpressionBuilder.Append(c_AndConcatenator);
                }
                string conditionExpressionForColumn = BuildFilterExpressionForColumnValue(column, row, comparisonOperator);
                filterExpressionBuilder.Append(conditionExpressionForColumn);
            }
        }

        private void BuildAndAppendFilterExpressionForColumnValue(DataColumn column, DataRow row, StringBuilder filterExpressionBuilder)
        {
            BuildAndAppendFilterExpressionForColumnValue(column, row, filterExpressionBuilder, c_EqualToComparisonOperator);
        }

        //Builds a filter expression that uniquely identifies the given demand peak from the demand peaks schema table.
        private StringBuilder BuildFilterExpressionForDemandPeak(DataTable demandPeakSchema, DataRow demandPeak, bool includeTou, string measurementIdColumnName)
        {
            // Condition order is measurement id, timestamp, then TOU. Column definitions come from
            // demandPeakSchema and values from demandPeak, so every named column must exist there.
            // The resulting text is applied to other tables that use the same column names, e.g.
            // "([id] = 7) AND ([TimestampUtc] = '...')".
            StringBuilder filterExpressionBuilder = new StringBuilder();

            DataColumn measurementIdColumn = demandPeakSchema.Columns[measurementIdColumnName];
            BuildAndAppendFilterExpressionForColumnValue(measurementIdColumn, demandPeak, filterExpressionBuilder);

            DataColumn timestampColumn = demandPeakSchema.Columns["TimestampUtc"];
            BuildAndAppendFilterExpressionForColumnValue(timestampColumn, demandPeak, filterExpressionBuilder);

            if (includeTou)
            {
                DataColumn touPeriodColumn = demandPeakSchema.Columns["TouPeriod"];
                BuildAndAppendFilterExpressionForColumnValue(touPeriodColumn, demandPeak, filterExpressionBuilder);
            }

            return filterExpressionBuilder;
        }

        //Builds a sort expression containing the column names in the list delimited by a comma
        //and formated as [columnName].
        protected string BuildSortExpression(List<string> sortingColumnNames)
        {
            // A null or empty list gives string.Empty. ["SourceId", "TouPeriod"] gives
            // "[SourceId], [TouPeriod]".
            string sortExpression = string.Empty;

            if (sortingColumnNames != null && sortingColumnNames.Count > 0)
            {
                StringBuilder sortExpressionBuilder = new StringBuilder();

                foreach (string columnName in sortingColumnNames)
                {
                    if (sortExpressionBuilder.Length > 0)
                    {
                        sortExpressionBuilder.Append(EnergyCostDemandCalculator.c_CommaSeparator);
                    }

                    //Format the column name.
                    string formattedColumnName = FormatColumnName(columnName);
                    sortExpressionBuilder.Append(formattedColumnName);
                }

                sortExpression = sortExpressionBuilder.ToString();
            }

            return sortExpression;
        }

        private DataTable CalculateAggregatedDemandForLogicalMeasurement(DataTable rawDemandData, List<string> measurementColumnsToInclude, string measurementIdColumnName, string measurementValueColumnName, bool includeTou)
        {
            // These four steps only work in this order. They produce distinct readings, then the
            // peak of the per-timestamp sums, then one filter row per measurement id (and TOU) at
            // that peak time, then every reading matching a filter row.
            DataTable demandData = ExtractDemandData(rawDemandData, measurementColumnsToInclude, includeTou);
            DataTable aggregatedPeaks = ComputeAggregatedDemandPeaks(demandData, measurementValueColumnName, includeTou);
            DataTable peaksFilter = CreateDemandFilterDataTable(aggregatedPeaks, demandData, measurementIdColumnName, includeTou);
            // The final lookup runs against rawDemandData, not the distinct extract.
            DataTable demandValues = FindAggregateDemandValues(peaksFilter, rawDemandData, includeTou, measurementIdColumnName, measurementValueColumnName);

            return demandValues;
        }

        //Used for any non-aggregated (ie kW or kVAR) demand calculations.
        private DataTable CalculateCoincidentDemandForLogicalMeasurement(
            DataTable mainMeterRawData,
            DataTable subMeterData,
            string measurementIdColumnName,
            string measurementValueColumnName,
            bool includeTou)
        {
            // SourceId is a grouping column too. mainMeterRawData holds a single source, so this
            // yields one overall peak, or one per TOU period.
            List<string> peakGroupingColumns = new List<string>();
            peakGroupingColumns.Add("SourceId");

            if (includeTou)
            {
                peakGroupingColumns.Add("TouPeriod");
            }

            DataTable mainMeterPeaks = ComputeDemandPeaks(mainMeterRawData, peakGroupingColumns, "TimestampUtc", measurementValueColumnName);
            // Measurement ids come from the sub meter data while timestamps come from the main
            // meter peaks. That pairing is what makes the result coincident.
            DataTable peaksFilter = CreateDemandFilterDataTable(mainMeterPeaks, subMeterData, measurementIdColumnName, includeTou);
            DataTable demandValues = FindCoincidentDemandValues(peaksFilter, subMeterData, includeTou, measurementIdColumnName, measurementValueColumnName);

            return demandValues;
        }

        private DataTable ComputeAggregatedDemandPeaks(DataTable rawDemandData, string measurementValueColumnName, bool includeTou)
        {
            DataTable aggregatedPeaks = new DataTable();

            // Both this early exit and the all-null case return a table with no columns, never
            // null.
            if (rawDemandData == null || rawDemandData.Rows.Count == 0)
            {
                return new DataTable();
            }
            // Null readings are dropped here without being recorded. Only the value lookup in
            // FindAggregateDemandValues records sources.
            DataTable filteredDemandData = rawDemandData.Copy();

            //Remove any rows containing null readings. 
            RemoveRowsWithNullReadings(filteredDemandData, measurementValueColumnName, false);

            //Check to see if the readings data contain relevant readings after removing
            //the null readings.
            if (DatabaseTools.DoesDataTableContainData(filteredDemandData))
            {
                List<string> peakValuesGroupingColumns = new List<string>();

                if (includeTou)
                {
                    peakValuesGroupingColumns.Add("TouPeriod");
                }

                //Fix for ticket PPR-19313: If there is no TOU/BEP grouping, we need to add 
                //a temporary one so that the sum aggregator will create a summed dataset.
                //The NT agg engine has a bug due to which it wont create sum aggregates unless 
                //it has a column to group by.
                if (peakValuesGroupingColumns.Count == 0)
                {
                    peakValuesGroupingColumns.Add(c_TemporaryGroupingColumn);
                }

                DataTable sums = ComputeSums(filteredDemandData, measurementValueColumnName, includeTou);

                if (peakValuesGroupingColumns.Count==1 && peakValuesGroupingColumns.Contains(c_TemporaryGroupingColumn) )
                {
                    // The expression column holds the constant 'TEMP', so every summed row falls
                    // into one group and the maximum step returns a single overall peak. It is
                    // added to the sums table because that is the table the peak step groups.
                    sums.Columns.Add(c_TemporaryGroupingColumn, typeof(string), string.Format(c_SingleQuotedValueFormat, c_TemporaryGroupingColumn));
                }
                aggregatedPeaks = ComputeDemandPeaks(sums, peakValuesGroupingColumns, "TimestampUtc", "Value");

                //Once we are done with the aggregate calculaions, remove the temporary column used that was added
                //to aid in grouping.
                if (aggregatedPeaks.Columns.Contains(c_TemporaryGroupingColumn))
                {
                    // Removed so the helper column never reaches the filter table or the merged
                    // result.
                    aggregatedPeaks.Columns.Remove(c_TemporaryGroupingColumn);
                    peakValuesGroupingColumns.Remove(c_TemporaryGroupingColumn);
                }
            }

            return aggregatedPeaks;
        }

        //Computes demand peaks for non-aggregate logical measurement kW, kVAR.
        //Returns NULL if no readings remain after removing the null readings.
        private DataTable ComputeDemandPeaks(DataTable rawDemandData, List<string> groupingColumnNames, string timestampColumnName, string valueColumnName)
        {
            //Work on copies of the dataset so that we dont change the parameter/input datasets.
            DataTable filteredDemandData = rawDemandData.Copy();
            // Stays null when no non-null readings remain, unlike the empty tables the other
            // helpers return. It is also applied to the per-timestamp sums, with "Value" as the
            // value column.
            DataTable peaks = null;

            //Remove any rows containing null readings. 
            RemoveRowsWithNullReadings(filteredDemandData, valueColumnName, false);

            //Check to see if the readings data contain relevant readings after removing
            //the null readings.
            if (DatabaseTools.DoesDataTableContainData(filteredDemandData))
            {
                List<int> columnIndices = new List<int>();
                //Locate the index of each grouping column.
                if (groupingColumnNames != null && groupingColumnNames.Count > 0)
                {
                    foreach (string name in groupingColumnNames)
                    {
                        int index = filteredDemandData.Columns.IndexOf(name);
                        // A grouping name missing from the table is skipped without error. For
                        // example, TouPeriod is ignored if the readings lack that column.
                        if (index >= 0)
                        {
                            columnIndices.Add(index);
                        }
                    }
                }

                MaximumAggregator maximumAggregator = new MaximumAggregator(valueColumnName, timestampColumnName, AggregationSortOrder.Ascending, true);
                peaks = maximumAggregator.Aggregate(filteredDemandData, columnIndices.ToArray());
            }

            return peaks;
        }

        //Computes the sums for the demand aggregation calculations.
        private DataTable ComputeSums(DataTable inputTable, string valueToAggregateColumnName, bool includeTou)
        {
            if (inputTable == null || inputTable.Rows.Count == 0)
            {
                return new DataTable();
            }

            //Build a summed aggregation that will give us sums by timestamp (and tou depending on the value of parameter includeTou).
            List<int> columnIndices = new List<int>();
            // Grouping is by timestamp (and TOU) only, not SourceId. Readings from all sources at
            // one timestamp are added together, e.g. 3.0 and 4.5 give 7.5.
            int timestampColumnIndex = inputTable.Columns.IndexOf("TimestampUtc");
            columnIndices.Add(timestampColumnIndex);

            if (includeTou)
            {
                int touColumnIndex = inputTable.Columns.IndexOf("TouPeriod");
                columnIndices.Add(touColumnIndex);
            }
            SumAggregator sumAggregator = new SumAggregator(valueToAggregateColumnName);
            DataTable sums = sumAggregator.Aggregate(inputTable, columnIndices.ToArray());

            //The summed values are stored in the aggregated value column. Expose them
            //through a column named Value.
            sums.Columns.Add("Value", typeof(double), valueToAggregateColumnName);

            // "Value" is an expression column that refers to the summed column by its bare name,
            // so it is computed from that column rather than holding a copy.
            return sums;
        }

        //Creates a filter table containing the dates corresponding to the peak dates in parameter demandPeaks from parameter rawDemandData.
        //If parameter includeTou is TRUE, returned table will contain the dates with peaks corresponding to each distinct TOU Period from the demand 
        //peak dates. measurementIdColumnName is the column containing the measurement id in parameter rawDemandData.
        private DataTable CreateDemandFilterDataTable(DataTable demandPeaks, DataTable rawDemandData, string measurementIdColumnName, bool includeTou)
        {
            // A null or empty peak table gives a filter table with no columns. The raw data is
            // copied because rows with a null measurement id or TOU are removed from it below.
            if (demandPeaks == null || demandPeaks.Rows.Count == 0)
            {
                return new DataTable();
            }
            //Work on a copy so that we dont change the original raw data.
            DataTable rawData = rawDemandData.Copy();

            //Need a column for measurement id since that is what we use to distinguish 
            //various logical measurements (kw, kVA, kVAR).
            DataTable demandDataFilter = new DataTable();

            List<string> columnsForRemovingNullRows = new List<string>();

            columnsForRemovingNullRows.Add(measurementIdColumnName);
            demandDataFilter.Columns.Add(measurementIdColumnName, typeof(int));

            demandDataFilter.Columns.Add("TimestampUtc", typeof(DateTime));

            if (includeTou)
            {
                columnsForRemovingNullRows.Add("TouPeriod");
                demandDataFilter.Columns.Add("TouPeriod", typeof(string));
            }

            RemoveRowsWithNullReadings(rawData, columnsForRemovingNullRows, false);
            //Check to see if the data passed in is valid. We could have just removed all the empty 
            //rows due to null readings in which case we cannot proceed.
            if (DatabaseTools.DoesDataTableContainData(rawData))
            {
                // Distinct values are taken over the measurement id (and TOU) only, so each id
                // yields one filter row, or one per TOU period.
                DataTable distinctRawData = rawData.DefaultView.ToTable(true, columnsForRemovingNullRows.ToArray());

                foreach (DataRow rawDataRow in distinctRawData.Rows)
                {
                    DateTime? timestamp;
                    if (includeTou)
                    {
                        //Get the timestamp for peak from the demand peak row corresponding to the tou period 
                        //of the current row from raw data. 
                        if (rawDataRow.IsNull("TouPeriod"))
                        {
                            continue;
                        }

                        // A TOU period with no peak of its own is skipped and gets no filter row.
                        string filterExpression = string.Format("{0} = '{1}'", "TouPeriod", rawDataRow["TouPeriod"].ToString().Replace("'", "''"));
                        DataRow[] correspondingPeakRow = demandPeaks.Select(filterExpression);
                        if (correspondingPeakRow.Length == 0)
                        {
                            continue;
                        }
                        // The peak row must have a non-null TimestampUtc. DBNull here makes the
                        // cast throw.
                        timestamp = (DateTime)correspondingPeakRow[0]["TimestampUtc"];
                    }
                    else
                    {
                        // Without TOU, the first peak row serves every measurement id, so the peak
                        // table is expected to hold one overall peak.
                        timestamp = (DateTime)demandPeaks.Rows[0]["TimestampUtc"];
                    }

                    if (timestamp != null)
                    {
                        DataRow filterRow = demandDataFilter.NewRow();
                        // The filter column is typed int, so the raw measurement id must convert
                        // to int.
                        filterRow[measurementIdColumnName] = rawDataRow[measurementIdColumnName];
                        filterRow["TimestampUtc"] = timestamp;

                        if (includeTou)
                        {
                            filterRow["TouPeriod"] = rawDataRow["TouPeriod"];
                        }

                        demandDataFilter.Rows.Add(filterRow);
                    }
                }
            }

            return demandDataFilter;
        }

        //Extracts demand data from a datatable. Populates a newly created datatable with values from columns TimestampUtc, SourceId,
        //measurement columns in list measurementColumnsToInclude and, depending on parameter includeTou,
        //the column TouPeriod from parameter inputTable. The output table will also not contain duplicates.
        private DataTable ExtractDemandData(DataTable inputTable, List<string> measurementColumnsToInclude, bool includeTou)
        {
            // Every listed column must exist in inputTable, or ToTable throws. FractionOfASecond
            // is kept so readings that differ only there are not collapsed as duplicates.
            List<string> requiredColumns = new List<string>();
            requiredColumns.Add("TimestampUtc");
            requiredColumns.Add("SourceId");
            requiredColumns.Add("FractionOfASecond");
            requiredColumns.AddRange(measurementColumnsToInclude);

            if (includeTou)
            {
                requiredColumns.Add("TouPeriod");
            }

            DataView view = inputTable.DefaultView;
            // The distinct copy is taken through DefaultView, so any row filter or sort the caller
            // has set on that view applies.
            DataTable demandData = view.ToTable(true, requiredColumns.ToArray());

            return demandData;
        }

        //Formats a column name so that it can be used in text based queries.
        protected string FormatColumnName(string columnName)
        {
            return string.Format(c_ColumnNameFormat, columnName);
        }

        //Extracts timestamps (unique) from the Demand data (logical measurements Active and Reactive) and returns them as
        //a list for ease of iteration on the demand data.
        private IList<DateTime> GetUniqueTimestamps(DataTable activeDemandData, DataTable reactiveDemandData)
        {
            // SortedList keeps the union in ascending order.
            SortedList<DateTime, object> timestampList = new SortedList<DateTime, object>();

            DataTable distinctTimestamps = activeDemandData.DefaultView.ToTable(true, "TimestampUtc");
            foreach (DataRow distinctRow in distinctTimestamps.Rows)
            {
                if (!distinctRow.IsNull("TimestampUtc"))
                {
                    DateTime timestamp = ((DateTime)distinctRow["TimestampUtc"]);
                    // Add needs no check here because ToTable(true, ...) already yields distinct
                    // timestamps.
                    timestampList.Add(timestamp, null);
                }
            }

            distinctTimestamps = reactiveDemandData.DefaultView.ToTable(true, "TimestampUtc");
            foreach (DataRow distinctRow in distinctTimestamps.Rows)
            {
                if (!distinctRow.IsNull("TimestampUtc"))
                {
                    DateTime timestamp = ((DateTime)distinctRow["TimestampUtc"]);
                    // The check is needed because SortedList.Add throws on a key already present
                    // from the active data.
                    if (!timestampList.ContainsKey(timestamp))
                    {
                        timestampList.Add(timestamp, null);
                    }
                }
            }

            // Keys is a read-only view.
            return timestampList.Keys;
        }

        //Finds the values corresponding to the maximum aggregated demand from a dataset of raw demand data
        //and returns them in a data table in the demand schema as the demand dataset returned by the calaculator. 
        private DataTable FindAggregateDemandValues(DataTable aggregateDemandPeaks, DataTable rawDemandData, bool includeTou, string measurementIdColumnName, string measurementValueColumnName)
        {
            DataTable demandData = TableGenerator.CreateNewTable(new EnergyAndDemandCostSchema());
            if (DatabaseTools.DoesDataTableContainData(aggregateDemandPeaks) &&
                DatabaseTools.DoesDataTableContainData(rawDemandData))
            {
                // Here null readings are recorded against their SourceId before removal. A peak
                // whose reading is null for some source therefore produces no row for that source.
                DataTable filteredDemandData = rawDemandData.Copy();

                //Remove any rows containing null readings. 
                RemoveRowsWithNullReadings(filteredDemandData, measurementValueColumnName, true);

                //Check to see if the data passed in is valid after we removed all the empty rows due to null readings.
                if (DatabaseTools.DoesDataTableContainData(filteredDemandData))
                {
                    //Now we need to find the values associated with our demand peaks.
                    foreach (DataRow peakRow in aggregateDemandPeaks.Rows)
                    {
                        StringBuilder filterExpressionBuilder = BuildFilterExpressionForDemandPeak(aggregateDemandPeaks, peakRow, includeTou, measurementIdColumnName);

                        // A filter row whose timestamp has no matching reading gives an empty
                        // table and adds nothing.
                        DataView demandDataView = new DataView(filteredDemandData, filterExpressionBuilder.ToString(), string.Empty, DataViewRowState.CurrentRows);
                        DataTable peakRowValues = demandDataView.ToTable();

                        //These columns are not necessarily present in the table - we need the value and measurement id corresponding to the current peak 
                        //the peak to be stored in a consistent format column names so that we can write a single merge function for all (TOU Peaks,
                        //Aggregated Peaks and Coincident Demand).
                        peakRowValues.Columns.Add("MeasurementId", typeof(int), measurementIdColumnName);
                        peakRowValues.Columns.Add("Value", typeof(double), measurementValueColumnName);

                        // MissingSchemaAction.Ignore drops every column that is not in the schema
                        // table. Values arrive only through MeasurementId and Value.
                        demandData.Merge(peakRowValues, true, MissingSchemaAction.Ignore);
                    }
                }
            }

            return demandData;
        }

        //Finds the values corresponding to the sub meter usage recorded at the same time as a demand peak on the main meter from a dataset of raw demand data
        //and returns them in a data table in the demand schema as the demand dataset returned by the calaculator. 
        private DataTable FindCoincidentDemandValues(DataTable mainMeterDemandPeaks, DataTable rawSubMeterData, bool includeTou, string measurementIdColumnName, string measurementValueColumnName)
        {
            DataTable demandData = TableGenerator.CreateNewTable(new EnergyAndDemandCostSchema());
            if (DatabaseTools.DoesDataTableContainData(mainMeterDemandPeaks) &&
                DatabaseTools.DoesDataTableContainData(rawSubMeterData))
            {
                DataTable filteredRawSubMeterData = rawSubMeterData.Copy();

                //Remove any rows containing null readings. 
                RemoveRowsWithNullReadings(filteredRawSubMeterData, measurementValueColumnName, true);

                //Check to see if the data passed in is valid after we removed all the empty rows due to null readings..
                if (DatabaseTools.DoesDataTableContainData(filteredRawSubMeterData))
                {
                    // Sources are taken after null removal, so a sub meter whose readings were all
                    // null gets no lookup.
                    DataTable uniqueSources = filteredRawSubMeterData.DefaultView.ToTable(true, "SourceId");

                    //Now we need to find the values associated with our demand peaks.
                    //We want the readings recorded at the same time as a demand peak on the main meter.
                    foreach (DataRow peakRow in mainMeterDemandPeaks.Rows)
                    {
                        StringBuilder mainMeterFilter = BuildFilterExpressionForDemandPeak(mainMeterDemandPeaks, peakRow, includeTou, measurementIdColumnName);
                        //Filter the Raw Sub Meter Data to find readings recorded on the sub meter the same time as those on the main meter.
                        foreach (DataRow rawDataRow in uniqueSources.Rows)
                        {
                            // Each source starts from a fresh copy of the peak filter, so each
                            // filter holds exactly one SourceId condition. Appending to
                            // mainMeterFilter itself would stack SourceId conditions from earlier
                            // iterations.
                            StringBuilder subMeterFilter = new StringBuilder(mainMeterFilter.ToString());
                            BuildAndAppendFilterExpressionForColumnValue(filteredRawSubMeterData.Columns["SourceId"], rawDataRow, subMeterFilter);

                            DataView demandDataView = new DataView(filteredRawSubMeterData, subMeterFilter.ToString(), string.Empty, DataViewRowState.CurrentRows);
                            DataTable subMeterPeakRowValues = demandDataView.ToTable();

                            //These columns are not necessarily present in the table - we need the value and measurement id corresponding to the current peak 
                            //the peak to be stored in a consistent format column names so that we can write a single merge function for all (TOU Peaks,
                            //Aggregated Peaks and Coincident Demand).
                            subMeterPeakRowValues.Columns.Add("MeasurementId", typeof(int), measurementIdColumnName);
                            subMeterPeakRowValues.Columns.Add("Value", typeof(double), measurementValueColumnName);

                            demandData.Merge(subMeterPeakRowValues, true, MissingSchemaAction.Ignore);
                        }
                    }
                }
            }

            return demandData;
        }

        //Convenience function that verifies the given column name has null values and removes all the rows that contains a 
        //null value for the given column. 
        private void RemoveRowsWithNullReadings(DataTable inputTable, List<string> groupingColumnNames, bool postNullReadings)
        {
            List<int> columnIndices = new List<int>();
            //Locate the index of each grouping column.
            foreach (string name in groupingColumnNames)
            {
                columnIndices.Add(inputTable.Columns.IndexOf(name));
            }

            //For any grouping column included for represting a BEP (or a TOU) we need to make sure that none of the readings in 
            //the aggregation period contain null readings because the demand on the billing period can be calculated only from
            //complete BEP (TOU) loads.
            NullDetectionValidator nullDetectionUtil = new NullDetectionValidator(columnIndices.ToArray());
            ICollection<DataRow> rowsWithNulls = nullDetectionUtil.GetRowsWithNullValues(inputTable);
            // Every row the validator reports is removed. With postNullReadings set, its SourceId
            // is recorded first, keyed by the cell value, so repeated rows from one source leave
            // one entry. Rows without a SourceId are removed but not recorded.
            foreach (DataRow row in rowsWithNulls)
            {
                //Keep track of the sources that had null readings.
                if (postNullReadings && !row.IsNull("SourceId"))
                {
                    //Fix for PPR-20520 - There is a possibility that one source may have multiple entries in the 
                    //EM_LogicalMeasurementData table. Hence its best store a value that'll make the entries in the 
                    //hash table unique in the presence of duplicate source ids.
                    object sourceIdColValue =
                        row["SourceId"];

                    m_SourcesWithNullReadings[sourceIdColValue] = sourceIdColValue.ToString();
                }
                inputTable.Rows.Remove(row);
            }
        }

        //Convenience function that verifies the given column name has null values and removes all the rows that contains a 
        //null value for the given column. 
        private void RemoveRowsWithNullReadings(DataTable inputTable, string groupingColumnName, bool postNullReadings)
        {
            // Single-column form of the overload above.
            List<string> groupingColumnNames = new List<string>();
            groupingColumnNames.Add(groupingColumnName);

            RemoveRowsWithNullReadings(inputTable, groupingColumnNames, postNullReadings);
        }

        #endregion
                
        #region Public Functions

        //Calulates the Apparent Power by iterating over the rows in a copy of the input dataset parameter inputTable using the 
        //KVAReadingCalculator. The input table itself is not changed; the processed copy is returned.
        public DataTable CalculateApparentDemand(DataTable inputTable, bool alwaysCalculateKvaValues)
        {
            //Work on a copy of the input parameter datatable so that we dont change the data
            //passed in by calling provider.
            DataTable calculatedDemandData = inputTable.Copy();

            // The copy is made before the emptiness check, so an empty input still returns a
            // separate table, never inputTable itself.
            if (DatabaseTools.DoesDataTableContainData(inputTable))
            {
                int activeIndex = inputTable.Columns.IndexOf("Active");
                int reactiveIndex = inputTable.Columns.IndexOf("Reactive");
                int apparentIndex = inputTable.Columns.IndexOf("Apparent");
                
                KvaReadingCalculator readingCalculator = new KvaReadingCalculator(activeIndex, reactiveIndex, apparentIndex, alwaysCalculateKvaValues);

                DataProcessor processor = new DataProcessor(HaltProcessingDelegate);
                // The indices were read from inputTable. They still hold for the copy because Copy
                // keeps the column order.
                processor.ProcessRows(calculatedDemandData, readingCalculator);
            }

            return calculatedDemandData;
        }

        //Contains the demand calculator logic that determines maximum demand.
        //Returns a non-null, empty datatable with demand table schema if there are no demand readings 
        //found for the kW, kVAR or kVA logical measurements times the aggregation period (TOU or BEP) thats configured 
        //for the logical measurements or if there is no demand data available.
        public DataTable CalculateAggregatedDemand(DataTable demandDataWithCalculatedApparentValues, bool includeTou)
        {
            DataTable demandData = TableGenerator.CreateNewTable(new EnergyAndDemandCostSchema());

            // The null/empty check on the rated names must come first, because the Is*Required
            // properties call Contains on that list.
            if (DatabaseTools.DoesDataTableContainData(demandDataWithCalculatedApparentValues) &&
                m_DemandMeasurementInfo.LogicalNamesWhereRatesAreConfigured != null &&
                m_DemandMeasurementInfo.LogicalNamesWhereRatesAreConfigured.Count > 0)
            {
                //Get the names of the measurement columns that are returned from the dependency service.
                string measurementIdColumnNameForActiveDemand = m_DemandMeasurementInfo.GetMeasurementIdColumnNameForMeasurement("kW");
                string valueColumnNameForActiveDemand = m_DemandMeasurementInfo.GetValueColumnNameForMeasurement("kW");

                string measurementIdColumnNameForReactiveDemand = m_DemandMeasurementInfo.GetMeasurementIdColumnNameForMeasurement("kVAR");
                string valueColumnNameForReactiveDemand = m_DemandMeasurementInfo.GetValueColumnNameForMeasurement("kVAR");

                string measurementIdColumnNameForKvaDemand = m_DemandMeasurementInfo.GetMeasurementIdColumnNameForMeasurement("kVA");
                string valueColumnNameForKvaDemand = m_DemandMeasurementInfo.GetValueColumnNameForMeasurement("kVA");

                // A kVA rate pulls in active and reactive demand too. kW is computed when kW or
                // kVA is rated, and kVAR when kVAR or kVA is.
                if (IsApparentDemandRequired || IsActiveDemandRequired)
                {
                    List<string> requiredColumns = new List<string>();
                    requiredColumns.Add(measurementIdColumnNameForActiveDemand);
                    requiredColumns.Add(valueColumnNameForActiveDemand);

                    DataTable activePowerDemand = CalculateAggregatedDemandForLogicalMeasurement(demandDataWithCalculatedApparentValues, requiredColumns, measurementIdColumnNameForActiveDemand, valueColumnNameForActiveDemand, includeTou);
                    // The merge keeps only schema columns, so each measurement's figures land in
                    // the shared MeasurementId and Value columns.
                    demandData.Merge(activePowerDemand, true, MissingSchemaAction.Ignore);

                }

                if (IsApparentDemandRequired || IsReactiveDemandRequired)
                {
                    List<string> requiredColumns = new List<string>();
                    requiredColumns.Add(measurementIdColumnNameForReactiveDemand);
                    requiredColumns.Add(valueColumnNameForReactiveDemand);
                    DataTable reactivePowerDemand = CalculateAggregatedDemandForLogicalMeasurement(demandDataWithCalculatedApparentValues, requiredColumns, measurementIdColumnNameForReactiveDemand, valueColumnNameForReactiveDemand, includeTou);
                    demandData.Merge(reactivePowerDemand, true, MissingSchemaAction.Ignore);

                }

                //We evaluate kVA demand only if kVA has a rate.
                if (IsApparentDemandRequired)
                {
                    // The kVA extract keeps the kW and kVAR columns next to kVA, so distinct rows
                    // are taken over all three. Its peak is the maximum of the summed kVA values.
                    List<string> requiredColumns = new List<string>();
                    requiredColumns.Add(measurementIdColumnNameForActiveDemand);
                    requiredColumns.Add(valueColumnNameForActiveDemand);
                    requiredColumns.Add(measurementIdColumnNameForReactiveDemand);
                    requiredColumns.Add(valueColumnNameForReactiveDemand);
                    requiredColumns.Add(measurementIdColumnNameForKvaDemand);
                    requiredColumns.Add(valueColumnNameForKvaDemand);
                    DataTable apparentPowerDemand = CalculateAggregatedDemandForLogicalMeasurement(demandDataWithCalculatedApparentValues, requiredColumns, measurementIdColumnNameForKvaDemand, valueColumnNameForKvaDemand, includeTou);
                    demandData.Merge(apparentPowerDemand, true, MissingSchemaAction.Ignore);
                }
            }

            return demandData;
        }

        /// <summary>
        /// Contains the demand calculator logic that determines coincident demand.
        /// Returns a non-null, empty datatable with demand table schema under the following conditions:
        /// 1. Demand data is empty,
        /// 2. The logical measurements with configured rates are NULL or empty,
        /// 3. There is no data for the main meter or no data for the sub meters, or
        /// 4. There are no corresponding demand readings on the sub meters during the max demand peak on the main meter.
        /// </summary>
        public DataTable CalculateCoincidentDemand(DataTable demandWithCalculatedApparentValues, bool includeTou, int mainMeterId)
        {
            List<string> logicalMeasurements = m_DemandMeasurementInfo.LogicalNamesWhereRatesAreConfigured;
            DataTable demandData = TableGenerator.CreateNewTable(new EnergyAndDemandCostSchema());
            if (DatabaseTools.DoesDataTableContainData(demandWithCalculatedApparentValues) &&
                logicalMeasurements != null &&
                logicalMeasurements.Count > 0)
            {
                DataProcessor processor = new DataProcessor(HaltProcessingDelegate);

                //1. Extract the data corresponding to the BEP and the kw, kVAR and kVA readings from the DB data.
                //Main meter dataset.
                List<string> requiredColumns = new List<string>();
                requiredColumns.Add("SourceId");
                if (includeTou)
                {
                    requiredColumns.Add("TouPeriod");
                }

                //We need to locate the max peak on the main meter.
                string sourceIdFilter = string.Format("{0} {1} {2}", FormatColumnName("SourceId"), EnergyCostDemandCalculator.c_EqualToComparisonOperator, mainMeterId);
                DataView filterView = new DataView(demandWithCalculatedApparentValues, sourceIdFilter, string.Empty, DataViewRowState.CurrentRows);
                DataTable mainMeterData = filterView.ToTable();
                if (mainMeterData.Rows.Count > 0)
                {
                    //Sub meter dataset
                    sourceIdFilter = string.Format("{0} {1} {2}", FormatColumnName("SourceId"), EnergyCostDemandCalculator.c_NotEqualToComparisonOperator, mainMeterId);
                    // The view is reused. The main meter rows were copied out by ToTable before
                    // this RowFilter change replaces them with all other sources.
                    filterView.RowFilter = sourceIdFilter;
                    // With no main meter rows or no sub meter rows, the empty schema table is
                    // returned.
                    if (filterView.Count > 0)
                    {
                        DataTable subMeterData = filterView.ToTable();

                        // Each measurement runs only when its own rate is configured. Unlike
                        // CalculateAggregatedDemand, a kVA rate does not pull in kW or kVAR here.
                        if (IsActiveDemandRequired)
                        {
                            //Get the names of the measurement columns that are returned from the dependency service.
                            string measurementIdColumnNameForActiveDemand = m_DemandMeasurementInfo.GetMeasurementIdColumnNameForMeasurement("kW");
                            string valueColumnNameForActiveDemand = m_DemandMeasurementInfo.GetValueColumnNameForMeasurement("kW");

                            DataTable activePeakRowValues = CalculateCoincidentDemandForLogicalMeasurement(mainMeterData, subMeterData, measurementIdColumnNameForActiveDemand, valueColumnNameForActiveDemand, includeTou);

                            demandData.Merge(activePeakRowValues, true, MissingSchemaAction.Ignore);
                        }

                        if (IsReactiveDemandRequired)
                        {
                            //Get the names of the measurement columns that are returned from the dependency service.
                            string measurementIdColumnNameForReactiveDemand = m_DemandMeasurementInfo.GetMeasurementIdColumnNameForMeasurement("kVAR");
                            string valueColumnNameForReactiveDemand = m_DemandMeasurementInfo.GetValueColumnNameForMeasurement("kVAR");

                            DataTable reactivePeakRowValues = CalculateCoincidentDemandForLogicalMeasurement(mainMeterData, subMeterData, measurementIdColumnNameForReactiveDemand, valueColumnNameForReactiveDemand, includeTou);

                            demandData.Merge(reactivePeakRowValues, true, MissingSchemaAction.Ignore);
                        }

                        //We evaluate kVA demand only if kVA has a rate.
                        if (IsApparentDemandRequired)
                        {
                            //Get the names of the measurement columns that are returned from the dependency service.
                            string measurementIdColumnNameForKvaDemand = m_DemandMeasurementInfo.GetMeasurementIdColumnNameForMeasurement("kVA");
                            string valueColumnNameForKvaDemand = m_DemandMeasurementInfo.GetValueColumnNameForMeasurement("kVA");

                            DataTable apparentPeakRowValues = CalculateCoincidentDemandForLogicalMeasurement(mainMeterData, subMeterData, measurementIdColumnNameForKvaDemand, valueColumnNameForKvaDemand, includeTou);

                            demandData.Merge(apparentPeakRowValues, true, MissingSchemaAction.Ignore);
                        }
                    }
                }
            }
            return demandData;
        }

        //Contains the demand calculator logic that determines individual demand.
        //Returns a non-null, empty datatable with demand table schema only under the following conditions:
        //1. Demand data is empty,
        //2. logicalMeasurements (parameter passed in by the calling provider) is NULL, or empty or
        //3. logicalMeasurements does NOT contain any logical measurements that are in the FAMILY of kW, kVAR or kVA.
        public DataTable CalculateIndividualDemand(
            DataTable rawData, 
            
            bool includeTou)
        {
            List<string> logicalMeasurements = 
                m_DemandMeasurementInfo.LogicalNamesWhereRatesAreConfigured;

            DataTable demandData = TableGenerator.CreateNewTable(new EnergyAndDemandCostSchema());
            if (DatabaseTools.DoesDataTableContainData(rawData) &&
                logicalMeasurements != null &&
                logicalMeasurements.Count > 0)
            {
                List<string> groupingColumnNames = new List<string>();
                groupingColumnNames.Add("SourceId");
             
                if (includeTou)
                {
                    groupingColumnNames.Add("TouPeriod");
                }

                // Every rated logical name is processed, each against the full rawData, with peaks
                // per SourceId (and TOU).
                foreach (string measurement in logicalMeasurements)
                {
                    string measurementValueColumnName = m_DemandMeasurementInfo.GetValueColumnNameForMeasurement(measurement);
                    DataTable demandPeaks = ComputeDemandPeaks(rawData, groupingColumnNames, "TimestampUtc", measurementValueColumnName);

                    if (DatabaseTools.DoesDataTableContainData(demandPeaks))
                    {
                        DataTable demandPeaksWithMeasurementId =
                            TableGenerator.CreateNewTable(
                            new EnergyAndDemandCostSchema());

                        DataColumn column =
                            demandPeaks.Columns[measurementValueColumnName];
                        // The rename touches only the peak table, since ComputeDemandPeaks
                        // aggregated a copy, so the next logical name still finds its own column
                        // in rawData. It must come before the merge so the value lands in the
                        // schema's Value column.
                        column.ColumnName = "Value";

                        demandPeaksWithMeasurementId.Merge(demandPeaks, true, MissingSchemaAction.Ignore);
                        // The id is filled after the merge, in the schema table that has a
                        // MeasurementId column. It is looked up per row from SourceId and this
                        // logical name.
                        AddMeasurementIdAndColumnToPeaksTable(demandPeaksWithMeasurementId, measurement);
                        demandData.Merge(demandPeaksWithMeasurementId, true, MissingSchemaAction.Ignore);
                    }
                }
            }

            return demandData;
        }

        /// <summary>
        /// Creates a datatable that confirms to the demand table schema.
        /// </summary>
        public DataTable CreateNewDemandDataTable()
        {
            // Uses DemandDataSchema, while the calculation methods build their results from
            // EnergyAndDemandCostSchema.
            DemandDataSchema demandSchema = new DemandDataSchema();

            DataTable demandData =
                TableGenerator.CreateNewTable(
                demandSchema);

            return demandData;

        }

        #endregion
    }

}
