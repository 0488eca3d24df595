/*
 * Declares the column layout of the hundred-millisecond logged-data table. Identifier and UTC
 * timestamp columns come first, then the local-time and time-zone outputs supplied by
 * TimeProcessor, then the sub-second fraction and the value, then the name columns from the source
 * and measurement metadata processors. The view provider finds columns by these name constants, so
 * renaming a constant changes every lookup that uses it.
 */
using System;
using System.Collections.Generic;

using ValreNex.Data;
using ValreNex.Reporting.View.Processor;

namespace ValreNex.Reporting.View.Provider
{
    public class HundredMsSchema : TableSchemaBase
    {
        public const String SourceIdColumn = "SourceId";
        public const String MeasurementIdColumn = "MeasurementId";
        public const String TimestampUtcColumn = "TimestampUtc";

        /// <summary>
        /// These three columns are written during row processing; the provider hands their
        /// positions, along with the UTC timestamp column, to TimeProcessor.
        /// </summary>
        public const String TimestampColumn = "Timestamp";
        public const String TimeZoneKeyNameColumn = "TimeZoneKey";
        public const String TimeZoneNameColumn = "TimeZoneName";

        public const String FractionOfASecondColumn = "FractionOfASecond";
        public const String LoggedDataValueColumn = "Value";

        /// <summary>
        /// These name columns are written during row processing by the metadata processors, which
        /// receive their positions.
        /// </summary>
        public const String SourceNameColumn = "SourceName";
        public const String MeasurementNameColumn = "MeasurementName";
        public const String MeasurementUnitNameColumn = "MeasurementUnitName";

        protected override ColumnGenerator[] GetColumnList()
        {
            List<ColumnGenerator> columns = new List<ColumnGenerator>();

            columns.Add(new SourceIdColumnGenerator());
            columns.Add(new MeasurementIdColumnGenerator());
            columns.Add(new TimestampUtcColumnGenerator());

            columns.Add(TimeProcessor.GetTimestampOutputColumnGenerator(TimestampColumn));
            columns.Add(TimeProcessor.GetTimeZoneKeyOutputColumnGenerator(TimeZoneKeyNameColumn));
            columns.Add(TimeProcessor.GetTimeZoneNameOutputColumnGenerator(TimeZoneNameColumn));

            columns.Add(new FloatColumnGenerator(FractionOfASecondColumn));
            columns.Add(new DoubleColumnGenerator(LoggedDataValueColumn));

            columns.Add(SourceMetaDataProcessor.GetSourceNameOutputColumnGenerator(SourceNameColumn));
            columns.Add(MeasurementMetaDataProcessor.GetMeasurementNameOutputColumnGenerator(MeasurementNameColumn));
            columns.Add(MeasurementMetaDataProcessor.GetMeasurementUnitShortNameOutputColumnGenerator(MeasurementUnitNameColumn));

            return columns.ToArray();
        }

        public override string TableName
        {
            get { return "ReportView_HundredMs"; }
        }
    }
}
