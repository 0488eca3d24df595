/*
 * Declares the column layout and table name of the sequence-of-events report view. The timestamp,
 * time-zone and source-name columns are built by the shared TimeProcessor and
 * SourceMetaDataProcessor helpers. The other columns are plain generators for fraction of a
 * second, measurement type, logical source and event state. The public name constants give other
 * code the strings for these columns.
 */
using System;
using System.Collections.Generic;
using ValreNex.Data;
using ValreNex.Reporting.View;
using ValreNex.Reporting.View.Processor;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    /// <summary>
    /// This is the data table schema for the Sequence Of Events Report
    /// </summary>
    internal class SequenceOfEventsViewSchema : TableSchemaBase
    {
        public const string TimestampUtcColumn = "TimestampUtc";
        public const string TimestampColumn = "Timestamp";
        public const string FractionOfASecondColumn = "FractionOfASecond";
        public const string TimeZoneKeyNameColumn = "TimeZoneKey";
        public const string TimeZoneNameColumn = "TimeZoneName";
        public const string SourceIdColumn = "SourceId";
        public const string SourceNameColumn = "SourceName";
        public const string LogicalMeasurementTypeID = "LogicalMeasurementTypeID";
        public const string LogicalMeasurementTypeName = "LogicalMeasurementTypeName";
        public const string LogicalSourceID = "LogicalSourceID";
        public const string LogicalSourceName = "LogicalSourceName";
        public const string EventStateIDColumn = "EventStateID";
        public const string EventStateColumn = "EventState";
        /// <summary>
        /// Columns are returned in list order. TimestampUtcColumnGenerator and
        /// SourceIdColumnGenerator take no name here, so their column names are set inside those
        /// generator classes. The helper-built timestamp, time-zone and source-name columns take
        /// this class's constants.
        /// </summary>
        protected override ColumnGenerator[] GetColumnList()
        {
            List<ColumnGenerator> columns = new List<ColumnGenerator>()
            {
                new TimestampUtcColumnGenerator(),                
                TimeProcessor.GetTimestampOutputColumnGenerator(TimestampColumn),
                TimeProcessor.GetTimeZoneKeyOutputColumnGenerator(TimeZoneKeyNameColumn),
                TimeProcessor.GetTimeZoneNameOutputColumnGenerator(TimeZoneNameColumn),                
                new DoubleColumnGenerator(FractionOfASecondColumn),
                new SourceIdColumnGenerator(),
                SourceMetaDataProcessor.GetSourceNameOutputColumnGenerator(SourceNameColumn),
                new ColumnGenerator(LogicalMeasurementTypeID, typeof(Int32)),
                new StringColumnGenerator(LogicalMeasurementTypeName),
                new ColumnGenerator(LogicalSourceID, typeof(Int32)),
                new StringColumnGenerator(LogicalSourceName),
                new ColumnGenerator(EventStateIDColumn, typeof(Int32)),
                new StringColumnGenerator(EventStateColumn),
            };

            return columns.ToArray();
        }

        /// <summary>
        /// Gets the name of the table associated with this table schema.
        /// </summary>
        public override string TableName
        {
            // The name is a fixed literal and does not depend on any view argument.
            get
            {
                return "ReportView_EPSS_SequenceOfEvents";
            }
        }
    }
}
