/*
 * Defines the ReportView_LoadProfile table: source id, UTC timestamp and fraction of a second,
 * then source name and local time and time-zone columns, then three five-column groups (value,
 * measurement id, measurement name, unit name, unit short name) for kW, kvar and kVA. The public
 * constants are the column names, which LoadProfileSummarySchema reuses and
 * LoadProfileViewProvider uses to find columns during validation. GetColumnList returns the column
 * generators in column order.
 */
using System.Collections.Generic;
using ValreNex.Data;
using ValreNex.Reporting.View.Processor;

namespace ValreNex.Reporting.View.Provider
{
    public class LoadProfileSchema : TableSchemaBase
    {
        #region Constants

        /// <summary>
        /// LoadProfileViewProvider looks up the source and timestamp columns by these constants, so
        /// they must match the names the source id and timestamp generators produce.
        /// </summary>
        public const string SourceIdColumn = "SourceId"; 
        public const string TimestampUtcColumn = "TimestampUtc";
        public const string FractionOfASecondColumn = "FractionOfASecond";
        public const string TimestampColumn = "Timestamp";
        public const string TimeZoneKeyColumn = "TimeZoneKey";
        public const string TimeZoneNameColumn = "TimeZoneName";
        public const string SourceNameColumn = "SourceName";

        /// <summary>
        /// Each quantity uses the same five-column pattern; the kvar and kVA groups below mirror
        /// this one.
        /// </summary>
        public const string KilowattValueColumn = "KwValue";
        public const string KilowattMeasurementIdColumn = "KwMeasurementId";
        public const string KilowattMeasurementNameColumn = "KwMeasurementName";
        public const string KilowattMeasurementUnitNameColumn = "KwMeasurementUnitName";
        public const string KilowattMeasurementUnitShortNameColumn = "KwMeasurementUnitShortName";
        public const string KilovarValueColumn = "KvarValue";
        public const string KilovarMeasurementIdColumn = "KvarMeasurementId";
        public const string KilovarMeasurementNameColumn = "KvarMeasurementName";
        public const string KilovarMeasurementUnitNameColumn = "KvarMeasurementUnitName";
        public const string KilovarMeasurementUnitShortNameColumn = "KvarMeasurementUnitShortName";
        public const string KilovaValueColumn = "KvaValue";
        public const string KilovaMeasurementIdColumn = "KvaMeasurementId";
        public const string KilovaMeasurementNameColumn = "KvaMeasurementName";
        public const string KilovaMeasurementUnitNameColumn = "KvaMeasurementUnitName";
        public const string KilovaMeasurementUnitShortNameColumn = "KvaMeasurementUnitShortName";

        #endregion

        #region Protected Methods

        /// <summary>
        /// The position of each generator in the list is the position of its column in the table.
        /// </summary>
        protected override ColumnGenerator[] GetColumnList()
        {
            // Instantiate the list of column definition generators.
            List<ColumnGenerator> rtn = new List<ColumnGenerator>();

            // Add all the table's column definitions in the order they should appear.
            rtn.Add(new SourceIdColumnGenerator());
            // Must produce the TimestampUtc column that validation looks up through
            // TimestampUtcColumn.
            rtn.Add(new TimestampUtcColumnGenerator());
            // The fraction-of-a-second column is typed as float, separate from the timestamp.
            rtn.Add(new ColumnGenerator(FractionOfASecondColumn, typeof(float)));
            // The source name column definition comes from SourceMetaDataProcessor, the processor
            // type that fills source names.
            rtn.Add(SourceMetaDataProcessor.GetSourceNameOutputColumnGenerator(SourceNameColumn));
            // The local timestamp, time-zone key and time-zone name column definitions come from
            // TimeProcessor.
            rtn.Add(TimeProcessor.GetTimestampOutputColumnGenerator(TimestampColumn));
            rtn.Add(TimeProcessor.GetTimeZoneKeyOutputColumnGenerator(TimeZoneKeyColumn));
            rtn.Add(TimeProcessor.GetTimeZoneNameOutputColumnGenerator(TimeZoneNameColumn));

            // The value is a double and the measurement id an int; the names are plain string
            // columns.
            rtn.Add(new ColumnGenerator(KilowattValueColumn, typeof(double)));
            rtn.Add(new ColumnGenerator(KilowattMeasurementIdColumn, typeof(int)));
            rtn.Add(new StringColumnGenerator(KilowattMeasurementNameColumn));
            rtn.Add(new StringColumnGenerator(KilowattMeasurementUnitNameColumn));
            // Only the unit short name column comes from MeasurementMetaDataProcessor; the other
            // metadata columns are generic.
            rtn.Add(MeasurementMetaDataProcessor.GetMeasurementUnitShortNameOutputColumnGenerator(KilowattMeasurementUnitShortNameColumn));

            // Same layout as the kW group, with Kvar-prefixed names.
            rtn.Add(new ColumnGenerator(KilovarValueColumn, typeof(double)));
            rtn.Add(new ColumnGenerator(KilovarMeasurementIdColumn, typeof(int)));
            rtn.Add(new StringColumnGenerator(KilovarMeasurementNameColumn));
            rtn.Add(new StringColumnGenerator(KilovarMeasurementUnitNameColumn));
            rtn.Add(MeasurementMetaDataProcessor.GetMeasurementUnitShortNameOutputColumnGenerator(KilovarMeasurementUnitShortNameColumn));

            // Same layout as the kW group, with Kva-prefixed names.
            rtn.Add(new ColumnGenerator(KilovaValueColumn, typeof(double)));
            rtn.Add(new ColumnGenerator(KilovaMeasurementIdColumn, typeof(int)));
            rtn.Add(new StringColumnGenerator(KilovaMeasurementNameColumn));
            rtn.Add(new StringColumnGenerator(KilovaMeasurementUnitNameColumn));
            rtn.Add(MeasurementMetaDataProcessor.GetMeasurementUnitShortNameOutputColumnGenerator(KilovaMeasurementUnitShortNameColumn));

            return rtn.ToArray();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Equals the Name of LoadProfileViewProvider.
        /// </summary>
        public override string TableName
        {
            get { return "ReportView_LoadProfile"; }
        }

        #endregion
    }
}
