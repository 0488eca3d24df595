using ValreNex.Data;
using ValreNex.Reporting.View;
using System;
using System.Collections.Generic;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    /// <summary>
    /// Shared columns for comparing a waveform with its reference waveform. Each row pairs the two
    /// sample values at one Offset. Derived classes supply the rest of the schema.
    /// </summary>
    public abstract class WaveformComparisonViewSchemaBase : TableSchemaBase
    {
        #region WaveformComparison Schema Fields

        /// <summary>
        /// The report group columns are created without an explicit type, unlike the id, offset and
        /// timestamp columns below.
        /// </summary>
        public const string ReportGroup = "ReportGroup";
        public const string ReportGroupTimezoneName = "ReportGroupTimezoneName";
        public const string ReportGroupTimezoneId = "ReportGroupTimezoneId";
        public const string LogicalSourceNameColumn = "LogicalSourceName";
        public const string LogicalSourceIdColumn = "LogicalSourceId";
        /// <summary>
        /// Int64 matches the long Offset carried by TimestampValuePairWithOffset, so offsets fit
        /// without narrowing.
        /// </summary>
        public const string OffsetColumn = "Offset";
        public const string WaveformIdColumn = "WaveformId";
        public const string WaveformValueColumn = "WaveformValue";
        public const string ReferenceWaveformIdColumn = "ReferenceWaveformId";
        public const string ReferenceWaveformValueColumn = "ReferenceWaveformValue";
        /// <summary>
        /// The difference is stored per row rather than computed by the reader, so it must be
        /// filled in consistently with the two value columns.
        /// </summary>
        public const string ValueDifferenceColumn = "ValueDifference";
        public const string CumulativeDifferenceColumn = "CumulativeDifference";
        public const string WaveformFirstTimestampColumn = "WaveformFirstTimestamp";
        public const string ReferenceWaveformFirstTimestampColumn = "ReferenceWaveformFirstTimestamp";

        #endregion

        /// <summary>
        /// Column order follows list order. Each name must match a constant in the region above,
        /// because rows are addressed by those names.
        /// </summary>
        protected override ColumnGenerator[] GetColumnList()
        {
            List<ColumnGenerator> columns = new List<ColumnGenerator>
            {
                new ColumnGenerator(ReportGroup),                                                                   // Virtual Column for report group
                new ColumnGenerator(ReportGroupTimezoneName),                                                       // Virtual Column for report group timezone name
                new ColumnGenerator(ReportGroupTimezoneId),                                                        // Virtual Column for report group timezone id
                new StringColumnGenerator(LogicalSourceNameColumn),                                                 // Virtual column for logical source name
                new ColumnGenerator(LogicalSourceIdColumn,             typeof(int)),                                // Logical source id of monitored load
                new ColumnGenerator(OffsetColumn,                      typeof(Int64)),                              // Offset from start time of reading
                new ColumnGenerator(WaveformIdColumn,                  typeof(int)),                                // Unique id for wavershape
                new ColumnGenerator(WaveformFirstTimestampColumn,      typeof(DateTime)),                           // Timestamp of wavershape
                new DoubleColumnGenerator(WaveformValueColumn),                                                     // Sample value of waveform at Offset time X
                new ColumnGenerator(ReferenceWaveformIdColumn,         typeof(int)),                                // Unique id for reference waveform
                new ColumnGenerator(ReferenceWaveformFirstTimestampColumn, typeof(DateTime)),                       // Timestamp of reference wavershape
                new DoubleColumnGenerator(ReferenceWaveformValueColumn),                                            // Sample value of reference waveform at Offset time X
				new DoubleColumnGenerator(ValueDifferenceColumn),                                                   // Difference between WaveformValue and ReferenceWaveformValue
                new DoubleColumnGenerator(CumulativeDifferenceColumn)                                               // Cumulative difference in ReferenceWaveformValue from first offset
            };
            // A new array is built on every call, so changes by a caller do not affect the next
            // call.
            return columns.ToArray();
        }
    }
}
