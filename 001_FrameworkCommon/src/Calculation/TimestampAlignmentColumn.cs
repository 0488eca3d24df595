using System;
using System.Collections.Generic;



namespace Framework.Common.Calculation
{
    /// <summary>
    /// This class provides a request column that adds a specific timestamp onto the result set, to ensure that the timestamp is of the right interval.
    /// </summary>
    [Serializable]
    public class TimestampAlignmentColumn : RequestColumn
    {
        /// <summary>
        /// Constructor to use for the time interval.
        /// </summary>
        /// <param name="intervalTimeSpan">Time span for the type of interval to retrieve.</param>
        public TimestampAlignmentColumn( TimeSpan intervalTimeSpan )
        {
            DisplayName = "Timestamp";
            IntervalTimeSpan = intervalTimeSpan;
        }

        /// <summary>
        /// This property gets or sets the time span for the timestamp alignment request.
        /// </summary>
        public TimeSpan IntervalTimeSpan { get; set; }

        /// <summary>
        /// Constant for this column type.
        /// </summary>
        public override ColumnType RequestColumnType
        {
            get { return ColumnType.Timestamp; }
        }

        /// <summary>
        /// This method builds a table of timestamps at the configured interval across the time range of the parent request.
        /// </summary>
        protected override void RetrieveColumnData()
        {
            ResultTable = DataRequest.BuildEmptyTimestampValueTable();
            // Only the timestamp column remains, which is why each row fills index 0 only.
            ResultTable.Columns.Remove( "DataValue" );
            DateTime start;
            DateTime end;

            // Uses the parent request's overall min/max, not this column's own TimeRangeStart and
            // TimeRangeEnd.
            ParentRequest.GetMinMaxTimes( out start, out end );

            DateTime currentTimestamp = start;
            // The start itself is excluded and the end is included. Start 00:00, end 01:00,
            // 15-minute interval gives 00:15, 00:30, 00:45 and 01:00.
            currentTimestamp = currentTimestamp.Add( IntervalTimeSpan );

            // IntervalTimeSpan must be positive; a zero interval never advances the timestamp.
            for ( /* currentTimestamp set above */; currentTimestamp <= end; currentTimestamp = currentTimestamp.Add( IntervalTimeSpan ) )
            {
                var newRow = ResultTable.NewRow();
                newRow[ 0 ] = currentTimestamp;

                ResultTable.Rows.Add( newRow );
            }
        }
    }
}
