/*
 * Defines the shared column layout for interim event state tables. GetColumnList starts with
 * twelve fixed columns covering timestamps, time zone, source, logical source, measurement type
 * and the interim state. It then calls AddLogicalTwoStateColumns so each subclass appends its own
 * device-specific columns at the end.
 */
using System.Collections.Generic;
using ValreNex.Reporting.View;
using ValreNex.Reporting.View.Processor;
using ValreNex.Data;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    /// <summary>
    /// InterimEventStatesViewSchema
    /// </summary>
    public abstract class InterimEventStatesViewSchema : TableSchemaBase
    {
        public const string TimestampUtcColumn = "TimeStampUtc";
        public const string TimestampColumn = "TimeStamp";
        public const string FractionOfASecondColumn = "FractionOfASecond";
        public const string TimeZoneKeyNameColumn = "TimeZoneKey";
        public const string TimeZoneNameColumn = "TimeZoneName";
        /// <summary>
        /// These constants lack the Column suffix used elsewhere, but they are used as column names
        /// in GetColumnList.
        /// </summary>
        public const string SourceId = "SourceId";
        public const string SourceName = "SourceName";
        public const string LogicalMeasurementTypeId = "LogicalMeasurementTypeId";
        public const string LogicalMeasurementTypeName = "LogicalMeasurementTypeName";
        public const string LogicalSourceId = "LogicalSourceId";
        public const string LogicalSourceName = "LogicalSourceName";
        public const string InterimEventStateColumn = "InterimEventState";
        public const string Active = "Active";
        public const string Inactive = "Inactive";

        /// <summary>
        /// Adds the two state columns.
        /// </summary>
        /// <param name="columnInfo">The column info.</param>
        protected abstract void AddLogicalTwoStateColumns(List<ColumnGenerator> columnInfo);

        /// <summary>
        /// Returns the column info
        /// </summary>
        /// <returns></returns>
        protected override ColumnGenerator[] GetColumnList()
        {
            var columnInfo = new List<ColumnGenerator>();
            columnInfo.Add(new TimestampUtcColumnGenerator(TimestampUtcColumn));
            // The timestamp, time zone key and time zone name columns come from TimeProcessor
            // helpers rather than being built here, so that class decides their types.
            columnInfo.Add(TimeProcessor.GetTimestampOutputColumnGenerator(TimestampColumn));
            columnInfo.Add(TimeProcessor.GetTimeZoneKeyOutputColumnGenerator(TimeZoneKeyNameColumn));
            columnInfo.Add(TimeProcessor.GetTimeZoneNameOutputColumnGenerator(TimeZoneNameColumn));
            columnInfo.Add(new DoubleColumnGenerator(FractionOfASecondColumn));
            columnInfo.Add(new SourceIdColumnGenerator(SourceId));
            // The source name column likewise comes from SourceMetaDataProcessor.
            columnInfo.Add(SourceMetaDataProcessor.GetSourceNameOutputColumnGenerator(SourceName));
            columnInfo.Add(new ColumnGenerator(LogicalSourceId, typeof(int)));
            columnInfo.Add(new StringColumnGenerator(LogicalSourceName));
            columnInfo.Add(new ColumnGenerator(LogicalMeasurementTypeId, typeof(int)));
            columnInfo.Add(new StringColumnGenerator(LogicalMeasurementTypeName));
            columnInfo.Add(new ColumnGenerator(InterimEventStateColumn, typeof(int)));

            // Subclass columns are appended after all fixed columns, so the fixed columns keep the
            // same positions in every subclass table. The generator schema, for example, ends with
            // Starting, Running and Stopped.
            AddLogicalTwoStateColumns(columnInfo);

            return columnInfo.ToArray();
        }
    }
}
