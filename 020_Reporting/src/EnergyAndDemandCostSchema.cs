/*
 * Defines the layout of the report table "ReportView_EnergyAndDemandCost" as an ordered array of
 * column generators, overriding the schema base class. The public name constants let other code
 * refer to the same columns by name. Most columns are typed generators built directly here. The
 * timestamp, time zone, source name and measurement name and unit columns come from factory
 * methods on the time, source and measurement metadata processor classes.
 */
using System;
using System.Collections.Generic;
using ValreNex.Data;
using ValreNex.Reporting.View.Processor;
 
namespace ValreNex.Reporting.View.Provider
{
    public class EnergyAndDemandCostSchema:TableSchemaBase
    {
        public const string SourceIdColumn = "SourceId";
        public const string MeasurementIdColumn = "MeasurementId";
        public const string TimestampUtcColumn = "TimestampUtc";
        public const string TimestampColumn = "Timestamp";
        public const string TimeZoneKeyNameColumn = "TimeZoneKey";
        public const string TimeZoneNameColumn = "TimeZoneName";
        public const string ValueColumn = "Value";
        public const string TouPeriodColumn = "TouPeriod";
        public const string RateColumn = "Rate";
        public const string CostColumn = "Cost";
        public const string SourceNameColumn = "SourceName";
        public const string IsMainMeterColumn = "IsMainMeter";
        public const string MeasurementNameColumn = "MeasurementName";
        public const string MeasurementUnitNameColumn = "MeasurementUnitName";
        public const string MeasurementCategoryColumn = "MeasurementCategory";

        /// <summary>
        /// Columns are built fresh on each call, and the returned array keeps the order of the Add
        /// calls below, so moving a line moves that column's position in the table.
        /// </summary>
        protected override ColumnGenerator[] GetColumnList()
        {
            List<ColumnGenerator> columns = new List<ColumnGenerator>();

            columns.Add(new SourceIdColumnGenerator());
            columns.Add(new MeasurementIdColumnGenerator());
            columns.Add(new TimestampUtcColumnGenerator());
            // The three time columns are created by TimeProcessor, each under the name given by
            // its constant.
            columns.Add(TimeProcessor.GetTimestampOutputColumnGenerator(TimestampColumn));
            columns.Add(TimeProcessor.GetTimeZoneKeyOutputColumnGenerator(TimeZoneKeyNameColumn));
            columns.Add(TimeProcessor.GetTimeZoneNameOutputColumnGenerator(TimeZoneNameColumn));
            columns.Add(new DoubleColumnGenerator(ValueColumn));
            columns.Add(new StringColumnGenerator(TouPeriodColumn));
            columns.Add(new DoubleColumnGenerator(RateColumn));
            columns.Add(new DoubleColumnGenerator(CostColumn));
                                             
            // Source and measurement name columns are made by the metadata processors' factories
            // rather than by typed generators, unlike the category column beside them.
            columns.Add(SourceMetaDataProcessor.GetSourceNameOutputColumnGenerator(SourceNameColumn));
            // IsMainMeter is the only column built with the plain ColumnGenerator and an explicit
            // Boolean type.
            columns.Add(new ColumnGenerator(IsMainMeterColumn, typeof(Boolean)));

            columns.Add(MeasurementMetaDataProcessor.GetMeasurementNameOutputColumnGenerator(MeasurementNameColumn));
            columns.Add(MeasurementMetaDataProcessor.GetMeasurementUnitShortNameOutputColumnGenerator(MeasurementUnitNameColumn));
            columns.Add(new StringColumnGenerator(MeasurementCategoryColumn));

            return columns.ToArray();
        }

        public override string TableName
        {
            get { return "ReportView_EnergyAndDemandCost"; }
        }
    }
}
