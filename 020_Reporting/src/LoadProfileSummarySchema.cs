/*
 * Defines the ReportView_LoadProfileSummary table, which has the load profile columns without
 * SourceId and SourceName. Its time and time-zone columns are followed by the kW, kvar and kVA
 * groups, each with value, measurement id, name, unit name and unit short name. Every constant is
 * set from LoadProfileSchema, so the two tables share column names and a rename there carries over
 * here. Only the table name and the absence of the source columns set it apart from
 * LoadProfileSchema.
 */
using System.Collections.Generic;
using ValreNex.Data;
using ValreNex.Reporting.View.Processor;

namespace ValreNex.Reporting.View.Provider
{
    public class LoadProfileSummarySchema : TableSchemaBase
    {
        #region Constants

        /// <summary>
        /// These are compile-time aliases; each value is exactly the matching LoadProfileSchema
        /// constant.
        /// </summary>
        public const string TimestampUtcColumn = LoadProfileSchema.TimestampUtcColumn;
        public const string FractionOfASecondColumn = LoadProfileSchema.FractionOfASecondColumn;
        public const string TimestampColumn = LoadProfileSchema.TimestampColumn;
        public const string TimeZoneKeyColumn = LoadProfileSchema.TimeZoneKeyColumn;
        public const string TimeZoneNameColumn = LoadProfileSchema.TimeZoneNameColumn;
        public const string KilowattValueColumn = LoadProfileSchema.KilowattValueColumn;
        public const string KilowattMeasurementIdColumn = LoadProfileSchema.KilowattMeasurementIdColumn;
        public const string KilowattMeasurementNameColumn = LoadProfileSchema.KilowattMeasurementNameColumn;
        public const string KilowattMeasurementUnitNameColumn = LoadProfileSchema.KilowattMeasurementUnitNameColumn;
        public const string KilowattMeasurementUnitShortNameColumn = LoadProfileSchema.KilowattMeasurementUnitShortNameColumn;
        public const string KilovarValueColumn = LoadProfileSchema.KilovarValueColumn;
        public const string KilovarMeasurementIdColumn = LoadProfileSchema.KilovarMeasurementIdColumn;
        public const string KilovarMeasurementNameColumn = LoadProfileSchema.KilovarMeasurementNameColumn;
        public const string KilovarMeasurementUnitNameColumn = LoadProfileSchema.KilovarMeasurementUnitNameColumn;
        public const string KilovarMeasurementUnitShortNameColumn = LoadProfileSchema.KilovarMeasurementUnitShortNameColumn;
        public const string KilovaValueColumn = LoadProfileSchema.KilovaValueColumn;
        public const string KilovaMeasurementIdColumn = LoadProfileSchema.KilovaMeasurementIdColumn;
        public const string KilovaMeasurementNameColumn = LoadProfileSchema.KilovaMeasurementNameColumn;
        public const string KilovaMeasurementUnitNameColumn = LoadProfileSchema.KilovaMeasurementUnitNameColumn;
        public const string KilovaMeasurementUnitShortNameColumn = LoadProfileSchema.KilovaMeasurementUnitShortNameColumn;

        #endregion

        #region Protected Methods

        /// <summary>
        /// Lists generators in column order; it matches LoadProfileSchema with the source id and
        /// source name entries left out.
        /// </summary>
        protected override ColumnGenerator[] GetColumnList()
        {
            // Instantiate the list of column definition generators.
            List<ColumnGenerator> rtn = new List<ColumnGenerator>();

            // Add all the table's column definitions in the order they should appear.
            rtn.Add(new TimestampUtcColumnGenerator());
            // The fraction-of-a-second column is a float, as in the detailed table.
            rtn.Add(new ColumnGenerator(FractionOfASecondColumn, typeof(float)));
            // The three local time and time-zone column definitions come from TimeProcessor, as in
            // LoadProfileSchema.
            rtn.Add(TimeProcessor.GetTimestampOutputColumnGenerator(TimestampColumn));
            rtn.Add(TimeProcessor.GetTimeZoneKeyOutputColumnGenerator(TimeZoneKeyColumn));
            rtn.Add(TimeProcessor.GetTimeZoneNameOutputColumnGenerator(TimeZoneNameColumn));
            // The kW group follows, with a double value, an int measurement id and string names.
            rtn.Add(new ColumnGenerator(KilowattValueColumn, typeof(double)));
            rtn.Add(new ColumnGenerator(KilowattMeasurementIdColumn, typeof(int)));
            rtn.Add(new StringColumnGenerator(KilowattMeasurementNameColumn));
            rtn.Add(new StringColumnGenerator(KilowattMeasurementUnitNameColumn));
            // The unit short name definition comes from MeasurementMetaDataProcessor, unlike the
            // two plain string name columns.
            rtn.Add(MeasurementMetaDataProcessor.GetMeasurementUnitShortNameOutputColumnGenerator(KilowattMeasurementUnitShortNameColumn));
            // The kvar group repeats the kW layout.
            rtn.Add(new ColumnGenerator(KilovarValueColumn, typeof(double)));
            rtn.Add(new ColumnGenerator(KilovarMeasurementIdColumn, typeof(int)));
            rtn.Add(new StringColumnGenerator(KilovarMeasurementNameColumn));
            rtn.Add(new StringColumnGenerator(KilovarMeasurementUnitNameColumn));
            rtn.Add(MeasurementMetaDataProcessor.GetMeasurementUnitShortNameOutputColumnGenerator(KilovarMeasurementUnitShortNameColumn));
            // The kVA group repeats the kW layout.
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
        /// Differs from the LoadProfileSchema table name, so the two tables stay distinct.
        /// </summary>
        public override string TableName
        {
            get { return "ReportView_LoadProfileSummary"; }
        }

        #endregion
    }
}
