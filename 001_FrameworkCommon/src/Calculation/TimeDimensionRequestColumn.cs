using System;
using Framework.Interfaces.CommonDataStructures;
using Framework.Interfaces.Inventory;
using System.Linq;
using System.Data;
using Framework.Common.Exceptions;
using Framework.Common.Factory;
using Framework.Common.Time;

namespace Framework.Common.Calculation
{
    /// <summary>
    /// Inherit from this class to define a time dimension for inclusion in a dynamic data request.
    /// </summary>
    [Serializable]
    public abstract class TimeDimensionRequestColumn : RequestColumn
    {
        #region Time Dimension Properties

        /// <summary>
        /// Boolean value indicating if the date will be parsed as a data roll-up column.  This should always be true for a time dimension column
        /// </summary>
        public bool IsRollupColumn { get; set; }

        /// <summary>
        /// The interval represented as a fixed time span.
        /// </summary>
        public TimeSpan IntervalTimeSpan { get; set; }
        
        /// <summary>
        /// The interval type (start or end)
        /// </summary>
        public DimensionIntervalType IntervalType { get; set; }
        
        /// <summary>
        /// Should only be used in one time dimension column per data request, and it should probably be the same type
        /// as <see cref="IsSeriesFilter"/>.  Reduces data set because it only returns rows where the global filter returns true.
        /// </summary>
        public bool IsGlobalFilter { get; set; }
        
        /// <summary>
        /// Should only be used in one time dimension column per data request, and preferrably  in conjunction
        /// with a <see cref="IsGlobalFilter"/> time dimension column.  This column must have IncludeInTableResult = false.  A column of this
        /// type indictes that the data request should only return records that have a non-null value in this column.  It is meant to reduce
        /// result size to data rows that contain non-null values for all columns of interest.
        /// </summary>
        public bool IsSeriesFilter { get; set; }
        
        /// <summary>
        /// Indicates if the time dimension column result set contains instance ID's rather than string literals.
        /// </summary>
        public bool UseInstanceIds { get; set; }
        
        /// <summary>
        /// If non-null, the result set will be filtered accordingly.
        /// </summary>
        public DimensionFilter Filter { get; set; }
        
        /// <summary>
        /// Indicates if dimensions will be calculated based on instantaneous time row time stamp or on weighted average of all samples
        /// that contribute to a time dimension row.
        /// </summary>
        public bool UseInstantaneousDimensions { get; set; }

        /// <summary>
        /// The alias of the instance column related to this column.
        /// </summary>
        public string ColumnInstanceAlias { get { return ColumnAlias + "_InstanceID"; } }

        /// <summary>
        /// The series filter flag takes precedence. Such a column reports SeriesFilter instead of
        /// TimeDimension, so ResultSetManager's checks for ColumnType.TimeDimension do not treat it
        /// as a time dimension.
        /// </summary>
        public override ColumnType RequestColumnType
        {
            get { return IsSeriesFilter ? ColumnType.SeriesFilter : ColumnType.TimeDimension; }
        }
        #endregion

        /// <summary>
        /// Constructor for time dimension request column
        /// </summary>
        protected TimeDimensionRequestColumn() 
        {
            // The defaults are no filter, visible, interval ending, and grouping by unique values
            // with non-instantaneous dimensions. The interval is one minute, since TimeSpan(0, 1,
            // 0) reads as 0 h, 1 min, 0 s.
            Filter = null;
            IsVisibleInResultSet = true;
            IntervalType = DimensionIntervalType.IntervalEnding;
            IntervalTimeSpan = new TimeSpan(0, 1, 0);
            AggregationMethod = AggregationType.GroupByUniqueValues;
            UseInstantaneousDimensions = false; 
        }

        /// <summary>
        /// Creates result set table for time dimensions.
        /// </summary>
        protected sealed override void RetrieveColumnData()
        {
            // This is sealed, so every time dimension yields the same empty three-column table:
            // Timestamp at 0, DimensionValue at 1, InstanceID at 2. ResultSetManager reads the
            // timestamp and instance ID by these positions, so reordering the columns breaks the
            // merge.
            ResultTable = DataRequest.CreateDataTable();
            ResultTable.Columns.Add(new DataColumn("Timestamp",typeof(DateTime)));
            ResultTable.Columns.Add(new DataColumn("DimensionValue",typeof(string)));
            ResultTable.Columns.Add(new DataColumn("InstanceID",typeof(int)));
        }

        /// <summary>
        /// Instructs the caller to filter values from the query results if the timestamp should be omitted in the data request.
        /// </summary>
        /// <param name="currentTime">The timestamp of the current time dimension row</param>
        /// <returns>A boolean value indicating if the current time dimension time row should be included in the data request</returns>
        /// <remarks>Caller should compare RequestStartDate to a timestamp returned from this method.</remarks>
        public abstract bool IsTimestampValidForFilter(DateTime currentTime);

        /// <summary>
        /// This is called by the <see cref="DataRequest"/> object after the query execution
        /// to process the time stamps used in the time dimension.
        /// </summary>
        /// <param name="rowTimestamp"></param>
        /// <param name="resultRow"></param>
        public abstract void ProcessTimestamp(DateTime rowTimestamp,DataRow resultRow);
    }
}
