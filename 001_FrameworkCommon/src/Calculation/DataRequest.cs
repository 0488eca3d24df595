using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using Framework.Common.Calculation.HyperCubePipeline;
using Framework.Common.Calculation.Validation;
using Framework.Interfaces.CommonDataStructures;

namespace Framework.Common.Calculation
{
    /// <summary>
    /// This is a container that contains all the values necessary to execute the Data Request service.
    /// </summary>
    [Serializable]
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "The Data Table is used by the client.")]
    public class DataRequest
    {
        /// <summary>
        /// The constant string value for the column name in the final result set for the timestamp column.
        /// </summary>
        public const string TimestampColumnName = "Timestamp";

        /// <summary>
        /// The constant string value for the column name in the final result set for the data value column.
        /// </summary>
        public const string DataValueColumnName = "DataValue";

        /// <summary>
        /// The constant string value for the column name in the final result set for the dimension value column.
        /// </summary>
        public const string DimensionValueColumnName = "DimensionValue";

        /// <summary>
        /// The constant string value for the column name in the final result set for the time dimension instance id column.
        /// </summary>
        public const string DimensionInstanceIdColumnName = "InstanceID";

        /// <summary>
        /// The is visible display column extended property name used in the column within a Result Table.
        /// </summary>
        public const string VisibleDisplayColumnExtendedPropertyName = "IsVisibleInDisplay";

        /// <summary>
        /// Appended to a column alias to name the extra AVG field that StandardDeviation
        /// aggregation produces. For example, alias "Flow" gives "Flow_STDEVAVG", which
        /// FormatOutput renames to "&lt;DisplayName&gt; AVG" and marks hidden.
        /// </summary>
        private const string StandardDeviationAverageColumnPostfix = "_STDEVAVG";

        /// <summary>
        /// Null means "use local time"; the DefaultTimeZone getter substitutes TimeZoneInfo.Local.
        /// </summary>
        private TimeZoneInfo _timeZone;
        /// <summary>
        /// Not serialized, so a deserialized request has a null ResultTable until PerformRequest
        /// runs again.
        /// </summary>
        [NonSerialized]
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
        public DataTable ResultTable;
        private readonly Stack<string> _timingLevels;

        /// <summary>
        /// Gets or sets the request columns for this DataRequest
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "Required for serialization.")]
        public RequestColumnCollection AllRequestColumns { get; set; }

        /// <summary>
        /// Gets or sets the default start time.
        /// </summary>
        /// <value>
        /// The time range start.
        /// </value>
        public DateTime DefaultTimeRangeStart { get; set; }

        /// <summary>
        /// Gets or sets the default end time.
        /// </summary>
        /// <value>
        /// The time range end.
        /// </value>
        public DateTime DefaultTimeRangeEnd { get; set; }

        /// <summary>
        /// Gets or sets time zone info.
        /// </summary>
        /// <value>
        /// The time zone.
        /// </value>
        public TimeZoneInfo DefaultTimeZone
        {
            // Setting null restores the local-zone default rather than leaving the request without
            // a zone.
            get { return _timeZone ?? TimeZoneInfo.Local; }
            set { _timeZone = value; }
        }

        /// <summary>
        /// Gets or sets the last run diagnostics.
        /// </summary>
        /// <value>
        /// The last run diagnostics.
        /// </value>
        public string LastRunDiagnostics { get; set; }

        /// <summary>
        /// Gets or sets whether to turn aggregation on or off.  If this flag is false, no values are aggregated and the data is returned raw from source.
        /// </summary>
        public bool AggregationEnabled { get; set;}

        /// <summary>
        /// Gets or sets whether to turn data integrity checks on or off.  If this flag is false, all data integrity related filters are ignored.
        /// </summary>
        public bool DataIntegrityChecksEnabled { get; set; }

        /// <summary>
        /// Gets or sets the results of the data integrity checks per column.
        /// Data Validation Results can be used to determine why no data was available for a given column.
        /// </summary>
        /// <value>
        /// The Dictionary of results with key DataValidationResultIdentifier and item List of DataValidationResult.
        /// </value>
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
        public Dictionary<DataValidationResultIdentifier, List<DataIntegrityValidationResult>> DataIntegrityResults { get; set; }

        /// <summary>
        /// Gets or sets the delegate for external processes to cancel the main PerformRequest().
        /// Use this to break out of long processing runs as needed.
        /// </summary>
        /// <value>The continue processing delegate.</value>
        public Func<bool> ContinueProcessingRequest { get; set; }

        /// <summary>
        /// Returns true if the <see cref="ContinueProcessingRequest"/> has been invoked and returned false.
        /// </summary>
        /// <value><c>true</c> if this instance is processing aborted; otherwise, <c>false</c>.</value>
        public bool IsProcessingAborted
        {
            get
            {
                // The delegate is invoked on every read, so successive checks can give different
                // answers. With no delegate the request is never aborted.
                return ContinueProcessingRequest != null && !ContinueProcessingRequest();
            }
        }

        /// <summary>
        /// Filled only when FormatOutput completes. It stays null before the first run, and an
        /// aborted run leaves the previous run's names in place. Timestamp, SeriesFilter, None and
        /// TimeDimension columns are never listed.
        /// </summary>
        public ReadOnlyCollection<string> VisibleOutputDataColumnNames { get; private set; }

        /// <summary>
        /// Returns the Column Names for the final Result Table.
        /// </summary>
        /// <seealso cref="DataTable.Columns" />
        [Obsolete(
          "This property is obsolete. Columns and their names are accessible via the result table or request column collection."
          )]
        public IEnumerable<string> OutputColumnNames
        {
            get
            {
                var columnNames = new string[ResultTable.Columns.Count];
                for (int i = 0; i < columnNames.Length; i++)
                {
                    columnNames[i] = ResultTable.Columns[i].ColumnName;
                }

                return columnNames;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataRequest"/> class.
        /// </summary>
        public DataRequest()
        {
            AllRequestColumns = new RequestColumnCollection();
            DefaultTimeZone = TimeZoneInfo.Local;

            _timingLevels = new Stack<string>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataRequest"/> class.
        /// </summary>
        /// <param name="timeRangeStart">The time range start.</param>
        /// <param name="timeRangeEnd">The time range end.</param>
        public DataRequest(DateTime timeRangeStart, DateTime timeRangeEnd)
            : this()
        {
            // Stored as given: nothing checks that the start precedes the end.
            DefaultTimeRangeEnd = timeRangeEnd;
            DefaultTimeRangeStart = timeRangeStart;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataRequest"/> class.
        /// </summary>
        /// <param name="timeRangeStart">The time range start.</param>
        /// <param name="timeRangeEnd">The time range end.</param>
        /// <param name="timeZone">The time zone.</param>
        public DataRequest(DateTime timeRangeStart, DateTime timeRangeEnd, TimeZoneInfo timeZone)
            : this(timeRangeStart, timeRangeEnd)
        {
            DefaultTimeZone = timeZone;
        }

        /// <summary>
        /// Gets an interpolation start timestamp adjusted by 5ms to ensure that ModifyTimestampStartForTimeRange is not called multiple times on the same value in situations of multiple Data Requests.
        /// </summary>
        /// <param name="startTimestamp">The start timestamp.</param>
        public static DateTime GetAdjustedStartTimestamp(DateTime startTimestamp)
        {
            // Example: 10:00:00.000 becomes 10:00:00.005. GetUnadjustedStartTimestamp subtracts
            // the same 5 ms.
            return startTimestamp.AddMilliseconds(5);
        }

        /// <summary>
        /// Reverses the 5 ms shift on the time range start for UI convenience.
        /// </summary>
        /// <returns>The adjusted start time.</returns>
        public static DateTime GetUnadjustedStartTimestamp(DateTime startTimestamp)
        {
            // Exact inverse of GetAdjustedStartTimestamp, so a round trip returns the original
            // value.
            return startTimestamp.AddMilliseconds(-5);
        }

        /// <summary>
        /// Maps between <see cref="AggregationMethod">AggregationMethod</see> defined in Common Data 
        /// Structures and <see cref="AggregationType">AggregationType</see> defined in Common Calculator Data Requests.
        /// </summary>
        /// <param name="aggregationMethod">Aggregation Method to be mapped.</param>
        /// <returns>The corresponding AggregationType to AggregationMethod passed.</returns>
        public static AggregationType ConvertAggregationMethodToAggregationType(AggregationMethod aggregationMethod)
        {
            AggregationType retType;
            // Only these four methods have a counterpart. Any other AggregationMethod value
            // becomes None, which contributes no aggregate field when grouping.
            switch (aggregationMethod)
            {
                case AggregationMethod.Maximum:
                    retType = AggregationType.Max;
                    break;
                case AggregationMethod.Minimum:
                    retType = AggregationType.Min;
                    break;
                case AggregationMethod.Sum:
                    retType = AggregationType.Sum;
                    break;
                case AggregationMethod.Average:
                    retType = AggregationType.Average;
                    break;
                case AggregationMethod.None:
                default:
                    retType = AggregationType.None;
                    break;
            }

            return retType;
        }

        /// <summary>
        /// Builds an empty table with a timestamp column and a data value column.
        /// </summary>
        /// <returns>An empty Data Table with timestamp and data value columns.</returns>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Factory method. It is the clients responsibility to dispose.")]
        public static DataTable BuildEmptyTimestampValueTable()
        {
            DataTable returnTable = CreateDataTable();
            returnTable.Columns.Add(new DataColumn(DataRequest.TimestampColumnName, typeof(DateTime)));
            returnTable.Columns.Add(new DataColumn(DataRequest.DataValueColumnName, typeof(double)));

            return returnTable;
        }

        /// <summary>
        /// Creates a DataTable with the internal InvariantCulture Locale that must be used internally.
        /// </summary>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Factory method. It is the clients responsibility to dispose.")]
        public static DataTable CreateDataTable()
        {
            return CreateDataTable(null);
        }

        /// <summary>
        /// Creates a DataTable with the given table name and the internal InvariantCulture Locale that must be used internally.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Factory method. It is the clients responsibility to dispose.")]
        public static DataTable CreateDataTable(string tableName)
        {
            DataTable dtToReturn = new DataTable();
            // Invariant locale, so string comparison and sorting inside the table do not vary with
            // the machine culture.
            dtToReturn.Locale = CultureInfo.InvariantCulture;
            // A null name leaves the table's default name in place.
            if (tableName != null)
            {
                dtToReturn.TableName = tableName;
            }
            return dtToReturn;
        }

        /// <summary>
        /// Requests the data and creates a result table in DataRequest.
        /// </summary>
        /// <returns>A Data Table that contains the results of the data request.</returns>
        public DataTable PerformRequest()
        {
            return PerformRequest(null);
        }

        /// <summary>
        /// Requests the data and creates a result table in DataRequest.
        /// </summary>
        /// <param name="continueProcessing">The continue processing delegate.  Called between major calculation steps.  If this function returns false, Processing is aborted.</param>
        /// <returns>A Data Table that contains the results of the data request, or null if processing is aborted.</returns>
        public DataTable PerformRequest(Func<bool> continueProcessing)
        {
            // Stored on the request so IsProcessingAborted and the private steps see it. The
            // parameterless overload passes null, which clears any delegate set earlier, so that
            // run cannot be aborted.
            ContinueProcessingRequest = continueProcessing;

            // Reset on every run; results from a previous run are discarded.
            DataIntegrityResults = new Dictionary<DataValidationResultIdentifier, List<DataIntegrityValidationResult>>();

            // Runs before RetrieveData so each data column already holds the current
            // DataIntegrityChecksEnabled value when it retrieves and is checked.
            PrepareRequestColumnsForDataIntegrity();

            //Retrieve Data from source and perform "Data Level" operations such as interpolation and statistical factor calculations on the resultant data sets.
            RetrieveData();

            // Each abort check returns null and leaves ResultTable as it stood at that point.
            // Before the merge, that is still the previous run's table.
            if (IsProcessingAborted)
            {
                return null;
            }

            DataIntegrityCheckOnData();

            if (IsProcessingAborted)
            {
                return null;
            }

            //Merge Datasets together to return one common data set with distinct dimensions.
            var mergeManager = new ResultSetManager();
            // Replaces any ResultTable left from an earlier run. All later steps work on this
            // merged table by column alias.
            ResultTable = mergeManager.BuildMergedResultSet(this);

            if (IsProcessingAborted)
            {
                return null;
            }

            //Fill any missing data values from the merged data set.  Interpolation, DataIntegrityChecks and Statistical Factor Calculation must have been done.
            FillMissingDataValues();

            //Sum, Average, Min Etc based on defined Dimension Rollup that is performed on the raw data.
            RollUpResults();

            // Missing values are filled and rolled up with no abort check between them. Filling
            // first means the rollup aggregates the filled values.
            if (IsProcessingAborted)
            {
                return null;
            }

            //Aggregate, Sum, Average, Min Etc based on Aggregation of used Dimensions.
            AggregateData();

            // Aggregation runs on the rolled-up rows. It groups by the non-rollup dimensions, so
            // rollup buckets are combined within each of those dimension values.
            if (IsProcessingAborted)
            {
                return null;
            }

            //Add any columns (calculations) that depend on previously created columns.
            AppendDependentColumns();

            // Calculated columns are added after aggregation so their expressions work on the
            // final rows. They are added before FormatOutput because expressions reference aliases
            // that FormatOutput renames to display names.
            if (IsProcessingAborted)
            {
                return null;
            }

            //Label Columns of Results Table.
            FormatOutput();

            return ResultTable;
        }

        /// <summary>
        /// Add the request column.
        /// </summary>
        /// <param name="requestColumn">The request column.</param>
        public void AddRequestColumn(RequestColumn requestColumn)
        {
            // Null is rejected before the column is touched.
            if (requestColumn == null)
                throw new ArgumentNullException("requestColumn");

            // The parent link is set before the column joins the collection, so the column can
            // reach this request's settings from then on.
            requestColumn.ParentRequest = this;
            AllRequestColumns.Add(requestColumn);
        }

        /// <summary>
        /// Gets a End and Start TimeRange for all request columns.
        /// </summary>
        /// <param name="minTimeInRequest">Request Start Time</param>
        /// <param name="maxTimeInRequest">Request End Time</param>
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "1#")]
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "0#")]
        public void GetMinMaxTimes(out DateTime minTimeInRequest, out DateTime maxTimeInRequest)
        {
            // With no non-timestamp columns the outputs stay at MaxValue and MinValue, so min is
            // greater than max. Callers must handle that case.
            minTimeInRequest = DateTime.MaxValue;
            maxTimeInRequest = DateTime.MinValue;

            foreach (RequestColumn rc in AllRequestColumns)
            {
                // Timestamp columns do not widen the range.
                if (rc.RequestColumnType != ColumnType.Timestamp)
                {
                    if (minTimeInRequest > rc.TimeRangeStart)
                        minTimeInRequest = rc.TimeRangeStart;

                    if (maxTimeInRequest < rc.TimeRangeEnd)
                        maxTimeInRequest = rc.TimeRangeEnd;
                }
            }
        }

        /// <summary>
        /// Gets the result table with the given column alias specified.  
        /// Useful for grabbing data in before the results are merged into a common dataset.
        /// </summary>
        /// <param name="columnAlias">The unique column alias for the <see cref="RequestColumn" />.</param>
        /// <returns></returns>
        /// <example>To grab a column before it has been merged use 
        /// <code>System.Data.DataTable rawSouce = DataRequest.GetRequestColumnResultTable("RequestAliasx"); </code></example>
        public DataTable GetRequestColumnResultTable(string columnAlias)
        {
            // Ordinal, case-sensitive alias match; the first match wins and null is returned when
            // none matches.
            foreach (RequestColumn rc in AllRequestColumns)
            {
                if (rc.ColumnAlias == columnAlias)
                {
                    return rc.ResultTable;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the 0 based row index of the occurrence of a matching context for the given <paramref name="matchTargetColumn"/>.
        /// The value of <paramref name="matchTargetColumn"/> must be included in the final results table and can be either a Data or Calculated Column Type.
        /// Available match contexts are <see cref="AggregationType.Min"/> and <see cref="AggregationType.Max"/>.
        /// <remarks>This method can only be performed AFTER the data request has been run.</remarks>
        /// </summary>
        /// <param name="matchTargetColumn">The particular column to search for the match in the ResultSet.</param>
        /// <param name="matchContext">The context of the search.</param>
        /// <returns>The 0 based row index of the row with the matching Min or Max (matchContext) value for the given column, matchTargetColumn.</returns>
        public int GetRowIndexOfMatchContext(RequestColumn matchTargetColumn, AggregationType matchContext)
        {
            // At least one row is required, because row 0 seeds the search.
            if (ResultTable == null ||  ResultTable.Rows.Count == 0)
            {
                throw new InvalidOperationException(
                    "This method can only be run after this Data Request has been performed.  The result table is null or empty.");
            }

            if (matchTargetColumn == null)
            {
                throw new ArgumentNullException("matchTargetColumn");
            }

            if (matchTargetColumn.RequestColumnType != ColumnType.Data
                && matchTargetColumn.RequestColumnType != ColumnType.Calculated)
            {
                throw new ArgumentException(
                    "The matchTargeColumn must be either a Data or Calculated column type.", "matchTargetColumn");
            }

            // Looked up by DisplayName because FormatOutput has already renamed each alias to its
            // display name.
            if (!(AllRequestColumns.Contains(matchTargetColumn))
                || !(ResultTable.Columns.Contains(matchTargetColumn.DisplayName)))
            {
                throw new ArgumentException(
                    "This method requires the matchTargetColumn to exist in the original DataRequest and be visible in the final form.",
                    "matchTargetColumn");
            }

            if (matchContext != AggregationType.Max && matchContext != AggregationType.Min)
            {
                throw new ArgumentException(
                    "This method requires the matchContext to be either Min or Max.", "matchContext");
            }

            int columnAtIndex = ResultTable.Columns.IndexOf(matchTargetColumn.DisplayName);

            // Row 0 is the starting candidate. A null value there is replaced by the first
            // non-null row. Comparisons are strict, so ties keep the earliest row. If every value
            // in the column is null, 0 is returned.
            int resultIndex = 0;
            var matchRow = ResultTable.Rows[resultIndex];

            for (int i = 0; i < ResultTable.Rows.Count; i++)
            {
                if (ResultTable.Rows[i][columnAtIndex] != DBNull.Value)
                {
                    if (matchRow[columnAtIndex] == DBNull.Value)
                    {
                        matchRow = ResultTable.Rows[i];
                        resultIndex = i;
                    }

                    var currentItemValue = Convert.ToDouble(ResultTable.Rows[i][columnAtIndex]);
                    var matchItemValue = Convert.ToDouble(matchRow[columnAtIndex]);

                    if ((matchContext == AggregationType.Max && currentItemValue > matchItemValue)
                        || (matchContext == AggregationType.Min && currentItemValue < matchItemValue))
                    {
                        matchRow = ResultTable.Rows[i];
                        resultIndex = i;
                    }
                }
            }

            return resultIndex;
        }

        #region Private Methods

        /// <summary>
        /// Prepare all data requests as necessary for data integrity handling and validation.
        /// </summary>
        private void PrepareRequestColumnsForDataIntegrity()
        {
            try
            {
                // Only data requests receive the flag; other column types are left unchanged.
                foreach (RequestColumn rc in AllRequestColumns.GetDataRequests())
                {
                    rc.DataIntegrityChecksEnabled = DataIntegrityChecksEnabled;
                }
            }
            catch (Exception ex)
            {
                throw new CalculationException("An error occurred while attempting to prepare columns for Data Integrity.  Retrieval Failed. Error: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Retrieves the data by aliasing column names and creating a data request for each individual data request.
        /// </summary>
        private void RetrieveData()
        {
            try
            {
                // Every column is asked to retrieve, including calculated ones. An abort stops the
                // remaining columns, and PerformRequest then returns null. Any exception is
                // rewrapped as CalculationException with the inner message appended.
                foreach (RequestColumn rc in AllRequestColumns)
                {
                    rc.RetrieveData();

                    if (IsProcessingAborted)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new CalculationException("An error occurred while attempting to retrieve data in the Data Request.  Retrieval Failed. Error: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Data integrity check on data.
        /// </summary>
        /// <exception cref="CalculationException"></exception>
        private void DataIntegrityCheckOnData()
        {
            try
            {
                foreach (RequestColumn rc in AllRequestColumns.GetDataRequests())
                {
                    // Columns without an identifier are skipped entirely and get no entry in
                    // DataIntegrityResults.
                    if (rc.DataIntegritySourceIdentifier != null)
                    {
                        // The entry is created even when checks are disabled, so every identifier
                        // is present, possibly with an empty list. Columns sharing an identifier
                        // append to the same list.
                        if (!DataIntegrityResults.ContainsKey(rc.DataIntegritySourceIdentifier))
                        {
                            DataIntegrityResults.Add(rc.DataIntegritySourceIdentifier,
                                                     new List<DataIntegrityValidationResult>());
                        }

                        if (DataIntegrityChecksEnabled)
                        {
                            // A missing or empty table produces a single no-data result instead of
                            // running validation.
                            if (rc.ResultTable == null || rc.ResultTable.Rows.Count == 0)
                            {
                                //No Data was available for this Source Identifier.
                                var dataIntegrityResult = new DataIntegrityNoDataResult();
                                DataIntegrityResults[rc.DataIntegritySourceIdentifier].Add(dataIntegrityResult);
                            }
                            else
                            {
                                int timestampTestIndex;

                                // The UTC timestamp column is preferred because the validation
                                // range is passed in UTC. Timestamp is the fallback.
                                if (rc.ResultTable.Columns.Contains(rc.TimestampUtcColumnName))
                                {
                                    timestampTestIndex = rc.ResultTable.Columns.IndexOf(rc.TimestampUtcColumnName);
                                }
                                else
                                {
                                    timestampTestIndex = rc.ResultTable.Columns.IndexOf(DataRequest.TimestampColumnName);
                                }

                                // The column's range is converted from its own zone to UTC so it
                                // compares against UTC timestamps.
                                var validation = new DataIntegrityValidation(
                                    TimeZoneInfo.ConvertTimeToUtc(rc.TimeRangeStart,rc.TimeZone),
                                    TimeZoneInfo.ConvertTimeToUtc(rc.TimeRangeEnd,rc.TimeZone),
                                    timestampTestIndex, rc.ResultTableValueColumnIndex, rc.ResultTable,
                                    true, true, true);

                                var returnResults =
                                    new List<DataIntegrityValidationResult>(validation.ValidateResultTable());

                                foreach (DataIntegrityValidationResult result in returnResults)
                                {
                                    //Re-Set Timezone, since we pass this into the data integrity as UTC.
                                    result.UpdateTimestampsToTimeZone(TimeZoneInfo.Utc, rc.TimeZone);
                                }

                                // Sorted by start after conversion back to the column's zone.
                                // Sorting is per column, so a list shared by several columns is
                                // ordered only within each column's batch.
                                returnResults.Sort(
                                    (DataIntegrityValidationResult a, DataIntegrityValidationResult b) =>
                                    a.StartTimestamp.CompareTo(b.StartTimestamp));

                                DataIntegrityResults[rc.DataIntegritySourceIdentifier].AddRange(returnResults);
                            }

                            // Abort is checked only after checks have actually run for a column.
                            if (IsProcessingAborted)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new CalculationException("An error occurred while running Data Integrity Checks in the Data Request.  Retrieval Failed. Error: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Fills the missing data values.
        /// </summary>
        private void FillMissingDataValues()
        {
            try
            {
                foreach (RequestColumn rc in AllRequestColumns.GetDataRequests())
                {
                    // Only OtherValue filling happens at this step; every other fill method gets
                    // no action here.
                    if (rc.MissingValueFillMethod == MissingValueFillType.OtherValue)
                    {
                        rc.FillMissingValues();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new CalculationException("An error occurred while attempting to populate missing data in the Data Request. Error: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Rolls the results.
        /// </summary>
        private void RollUpResults()
        {
            try
            {
                // Builds a field list for SelectGroupByInto. Example: a non-rollup dimension
                // "Area", a rollup "Shift" (instance "ShiftId", UseInstanceIds) and data "Flow"
                // with Average rollup give "MIN(Timestamp) Timestamp,first(Area)
                // Area,Shift,ShiftId,AVG(Flow) Flow", ordered by "ShiftId".
                List<TimeDimensionRequestColumn> rollups = new List<TimeDimensionRequestColumn>();
                string groupByCommand = string.Empty;
                string orderByClause = string.Empty;
                bool useMaxRollupTimestamp = false;

                //Check to see if a DataRollup (Time Dimension) is Specified.  If not, return results normally.
                foreach (TimeDimensionRequestColumn rc in AllRequestColumns.GetDimensionRequests())
                {
                    if (rc.IsRollupColumn)
                    {
                        rollups.Add(rc);
                        // A single column asking for the largest timestamp switches every group's
                        // label to MAX(Timestamp).
                        useMaxRollupTimestamp = useMaxRollupTimestamp || rc.RollupLabelToLargestTimestamp;
                    }
                    else if (!rc.IsGlobalFilter)
                    {
                        // Non-Rollup TimeDimension columns take the first value of that column.
                        groupByCommand = groupByCommand + @"first(" + rc.ColumnAlias + @") " + rc.ColumnAlias + @",";
                        // AggregateData later orders by the instance alias, so that column is kept
                        // through the rollup when aggregation is on.
                        if (AggregationEnabled || rc.UseInstanceIds)
                        {
                            groupByCommand = groupByCommand + @"first(" + rc.ColumnInstanceAlias + @") " + rc.ColumnInstanceAlias + @",";
                        }
                    }
                    
                }

                // Without a rollup column the table is left untouched, even though first() fields
                // may already have been built.
                if (rollups.Count == 0)
                {
                    // Nothing to rollup.  Just return normal results.
                    return;
                }

                foreach (TimeDimensionRequestColumn rc in rollups)
                {
                    // Rows are ordered by the instance alias even when only the plain alias is
                    // grouped.
                    orderByClause = orderByClause + rc.ColumnInstanceAlias + @",";
                    groupByCommand = groupByCommand + rc.ColumnAlias + @",";
                    if (rc.UseInstanceIds)
                    {
                        groupByCommand = groupByCommand + rc.ColumnInstanceAlias + @",";
                    }
                }

                foreach (RequestColumn rc in AllRequestColumns.GetDataRequests())
                {
                    // A rollup method with no aggregate name adds no field for that column.
                    string aggregateMethod = GetValidAggregateMethodName(rc.RollupMethod);
                    if (!string.IsNullOrEmpty(aggregateMethod))
                    {
                        groupByCommand = groupByCommand + aggregateMethod + @"(" + rc.ColumnAlias + @") " + rc.ColumnAlias + @",";
                        useMaxRollupTimestamp = useMaxRollupTimestamp || rc.RollupLabelToLargestTimestamp;
                    }
                }

                // Always non-empty here, because each rollup column added its alias.
                if (groupByCommand.Length > 0)
                {
                    groupByCommand = groupByCommand.TrimEnd(new[] { ',' });
                    orderByClause = orderByClause.TrimEnd(new[] { ',' });

                    string timestampAggregateMethod = @"MIN";
                    if (useMaxRollupTimestamp)
                    {
                        timestampAggregateMethod = @"MAX";
                    }

                    // Timestamp is prepended as the first field. MIN labels each group with its
                    // earliest time; MAX labels it with its latest.
                    groupByCommand = timestampAggregateMethod + @"(Timestamp) Timestamp," + groupByCommand;
                    
                    DataSetHelper helper = new DataSetHelper();
                    ResultTable = helper.SelectGroupByInto("RolledUpData", ResultTable, groupByCommand, string.Empty, orderByClause, true);
                }
            }
            catch (Exception ex)
            {
                throw new CalculationException("An error occurred while attempting to rollup data in the Data Request. Error: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Aggregates the data.
        /// </summary>
        private void AggregateData()
        {
            // With aggregation off, the rolled-up or merged table is returned as is.
            if (!AggregationEnabled)
            {
                //Aggregation turned off.  Return results normally.
                return;
            }

            string groupByCommand = string.Empty;
            string orderByClause = string.Empty;

            foreach (TimeDimensionRequestColumn rc in AllRequestColumns.GetDimensionRequests())
            {
                // Rollup and global-filter dimensions are left out of the grouping, so their
                // values are aggregated across.
                if (!rc.IsRollupColumn && !rc.IsGlobalFilter)
                {
                    orderByClause = orderByClause + rc.ColumnInstanceAlias + @",";
                    groupByCommand = groupByCommand + rc.ColumnAlias + @",";
                    if (rc.UseInstanceIds)
                    {
                        groupByCommand = groupByCommand + rc.ColumnInstanceAlias + @",";
                    }
                }
            }

            foreach (RequestColumn rc in AllRequestColumns.GetDataRequests())
            {
                string aggregateMethod = GetValidAggregateMethodName(rc.AggregationMethod);
                if (!string.IsNullOrEmpty(aggregateMethod))
                {
                    groupByCommand = groupByCommand + aggregateMethod + @"(" + rc.ColumnAlias + @") " + rc.ColumnAlias + @",";

                    // Example: alias "Flow" gives "STDEVP(Flow) Flow,AVG(Flow) Flow_STDEVAVG",
                    // which returns the average from the same grouping.
                    if (rc.AggregationMethod == AggregationType.StandardDeviation)
                    {
                        //Include Average for specified values too so we don't have to do a second retrieval.
                        groupByCommand = groupByCommand + GetValidAggregateMethodName(AggregationType.Average) + @"(" + rc.ColumnAlias + @") " + rc.ColumnAlias + StandardDeviationAverageColumnPostfix + @",";
                    }
                }
            }

            // Empty when there are no grouping dimensions and no aggregated columns; the table is
            // then kept unchanged.
            if (groupByCommand.Length > 0)
            {
                groupByCommand = groupByCommand.TrimEnd(new[] { ',' });
                orderByClause = orderByClause.TrimEnd(new[] { ',' });

                DataSetHelper helper = new DataSetHelper();
                ResultTable = helper.SelectGroupByInto("GroupedData", ResultTable, groupByCommand, string.Empty, orderByClause, false);
            }
        }

        /// <summary>
        /// Processes any calculated <see cref="RequestColumn"/> that requires a value from a RequestColumn object that was not Calculated.
        /// </summary>
        private void AppendDependentColumns()
        {
            // An aborted merge or an empty pipeline can leave no table. An empty one is created so
            // calculated columns can still be added.
            if (ResultTable == null)
            {
                ResultTable = CreateDataTable();
            }

            // Columns are added in the order returned. Adding a DataColumn whose expression names
            // a column not yet in the table fails.
            var dependentRequests = AllRequestColumns.GetDependentRequestsInOrder();

            foreach (RequestColumn rc in dependentRequests)
            {
                var colType = rc.RequestColumnType;

                if (colType == ColumnType.Calculated)
                {
                    AppendCalculatedColumn(rc as CalculatedRequestColumn);
                }
                else
                {
                    // Thrown directly, not wrapped, and it ends the run.
                    throw new CalculationException("Unknown dependent column type.");
                }
            }
        }

        /// <summary>
        /// Appends the calculated column.
        /// </summary>
        /// <param name="calcRc">The calc rc.</param>
        private void AppendCalculatedColumn(CalculatedRequestColumn calcRc)
        {
            // The column is named by alias and typed double. DataTable computes its values from
            // the expression, and FormatOutput renames it later.
            ResultTable.Columns.Add(calcRc.ColumnAlias, typeof(double),
                                    calcRc.Expression);
        }

        /// <summary>
        /// Formats the output.
        /// </summary>
        private void FormatOutput()
        {
            List<string> visibleDataColumnNames = new List<string>();

            if (ResultTable == null)
                return;

            // Remove unwanted columns;
            // need to remove until no change is being made.
            bool columnRemoved = true;
            // CanRemove is false for a column still referenced by an expression column. Once the
            // referencing column is gone, a later pass can remove it. The loop stops after a pass
            // that removes nothing, so blocked columns remain.
            while (columnRemoved)
            {
                columnRemoved = false;
                foreach (RequestColumn rc in AllRequestColumns)
                {
                    var tdRequestColumn = rc as TimeDimensionRequestColumn;
                    if (tdRequestColumn != null)
                    {
                        // The call comes before the OR so it is never short-circuited by an
                        // earlier removal.
                        columnRemoved = TryRemoveDimensionColumn(tdRequestColumn) || columnRemoved;
                    }
                    else if (ResultTable.Columns.Contains(rc.ColumnAlias)
                        && !rc.IsVisibleInResultSet && ResultTable.Columns.CanRemove(ResultTable.Columns[rc.ColumnAlias]))
                    {
                        ResultTable.Columns.Remove(rc.ColumnAlias);
                        columnRemoved = true;
                    }
                }
            }

            // Renaming comes after all removals because the removal loop looks columns up by
            // alias.
            foreach (RequestColumn rc in AllRequestColumns)
            {
                var tdRequestColumn = rc as TimeDimensionRequestColumn;
                if (tdRequestColumn != null)
                {
                    if (tdRequestColumn.UseInstanceIds)
                    {
                        if (ResultTable.Columns.Contains(tdRequestColumn.ColumnInstanceAlias))
                        {
                            ResultTable.Columns[tdRequestColumn.ColumnInstanceAlias].ExtendedProperties.Add(
                                VisibleDisplayColumnExtendedPropertyName, tdRequestColumn.IsVisibleInResultSet);

                            // With instance ids, the instance column is what carries the display
                            // name; the plain alias column was removed above.
                            ResultTable.Columns[tdRequestColumn.ColumnInstanceAlias].ColumnName =
                                tdRequestColumn.DisplayName;
                        }
                    }
                    else
                    {
                        if (ResultTable.Columns.Contains(tdRequestColumn.ColumnAlias))
                        {
                            ResultTable.Columns[tdRequestColumn.ColumnAlias].ExtendedProperties.Add(
                                VisibleDisplayColumnExtendedPropertyName, tdRequestColumn.IsVisibleInResultSet);
                            ResultTable.Columns[tdRequestColumn.ColumnAlias].ColumnName =
                                tdRequestColumn.DisplayName;
                        }
                    }
                }
                else
                {
                    if (ResultTable.Columns.Contains(rc.ColumnAlias))
                    {
                        ResultTable.Columns[rc.ColumnAlias].ExtendedProperties.Add(
                                VisibleDisplayColumnExtendedPropertyName, rc.IsVisibleInResultSet);
                        ResultTable.Columns[rc.ColumnAlias].ColumnName = rc.DisplayName;

                        if (rc.RequestColumnType != ColumnType.Timestamp
                            && rc.RequestColumnType != ColumnType.SeriesFilter
                            && rc.RequestColumnType != ColumnType.None
                            && rc.RequestColumnType != ColumnType.TimeDimension)
                        {
                            visibleDataColumnNames.Add(rc.DisplayName);

                            // Example: display name "Flow" turns the companion "Flow_STDEVAVG"
                            // column into a hidden "Flow AVG" column.
                            if (AggregationEnabled && rc.AggregationMethod == AggregationType.StandardDeviation)
                            {
                                //The standard deviation column also returned by the aggregation the average column.
                                //We're going to use this to calculate the average between all the data points.
                                //The average returned by the SQL Query was equal weighted on the number of data points per query.
                                string standardDeviationAverageColumn = rc.ColumnAlias +
                                                                        StandardDeviationAverageColumnPostfix;

                                if (ResultTable.Columns.Contains(standardDeviationAverageColumn))
                                {
                                    string standardDeviationAverageDisplayName = rc.DisplayName + @" AVG";

                                    ResultTable.Columns[standardDeviationAverageColumn].ExtendedProperties.Add(
                                        VisibleDisplayColumnExtendedPropertyName, false);

                                    ResultTable.Columns[standardDeviationAverageColumn].ColumnName =
                                        standardDeviationAverageDisplayName;
                                }
                            }
                        }
                    }
                }
            }


            // Replaced on every run that reaches formatting.
            this.VisibleOutputDataColumnNames = visibleDataColumnNames.AsReadOnly();
        }

        private bool TryRemoveDimensionColumn(TimeDimensionRequestColumn tdRequestColumn)
        {
            bool columnRemoved = false;
            // A dimension keeps only one of its two columns: the instance alias when
            // UseInstanceIds is set, otherwise the plain alias.
            if (tdRequestColumn.UseInstanceIds)
            {
                if (ResultTable.Columns.Contains(tdRequestColumn.ColumnAlias))
                {
                    ResultTable.Columns.Remove(tdRequestColumn.ColumnAlias);
                    columnRemoved = true;
                }
            }
            else
            {
                if (ResultTable.Columns.Contains(tdRequestColumn.ColumnInstanceAlias))
                {
                    ResultTable.Columns.Remove(tdRequestColumn.ColumnInstanceAlias);
                    columnRemoved = true;
                }
            }
            // Hidden global filters lose both columns regardless of UseInstanceIds.
            if (tdRequestColumn.IsGlobalFilter && !tdRequestColumn.IsVisibleInResultSet)
            {
                // Always remove global filters with display off.
                if (ResultTable.Columns.Contains(tdRequestColumn.ColumnAlias))
                {
                    ResultTable.Columns.Remove(tdRequestColumn.ColumnAlias);
                    columnRemoved = true;
                }
                if (ResultTable.Columns.Contains(tdRequestColumn.ColumnInstanceAlias))
                {
                    ResultTable.Columns.Remove(tdRequestColumn.ColumnInstanceAlias);
                    columnRemoved = true;
                }
            }
            return columnRemoved;
        }

        /// <summary>
        /// Returns the function name used in group-by field lists. Min, Max, Sum, Count and
        /// Midrange pass through as the enum name, such as "Max". An empty result means "no
        /// aggregate field", and callers test for it.
        /// </summary>
        private static string GetValidAggregateMethodName(AggregationType aggregationType)
        {
            switch (aggregationType)
            {
                case AggregationType.Average:
                    return @"AVG";
                case AggregationType.StandardDeviation:
                    return @"STDEVP";
                case AggregationType.Min:
                case AggregationType.Max:
                case AggregationType.Sum:
                case AggregationType.Count:
                case AggregationType.Midrange:
                    return aggregationType.ToString();
                case AggregationType.None:
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Helper function returns the current timing levels, oldest first.
        /// </summary>
        private string[] GetTimingLevels()
        {
            string[] retval;

            // Stack.ToArray lists newest first; reversing gives oldest first.
            Array.Reverse(retval = _timingLevels.ToArray());

            return retval;
        }
        #endregion

    }
}
