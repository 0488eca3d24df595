using ValreNex.Data;

namespace ValreNex.Reporting.View.Provider
{
    /// <summary>
    /// This is the schema of the ReportView_PeriodOverPeriod result table. Each constant is the
    /// column name that the generators below use.
    /// </summary>
    public class PeriodOverPeriodSchema : TableSchemaBase
    {
        /// <summary>
        /// SourceId_DB. Int
        /// </summary>
        public const string SourceIdColumn = "SourceId";

        /// <summary>
        /// SourceName_DB. Nvarchar
        /// </summary>
        public const string SourceNameColumn = "SourceName";

        /// <summary>
        /// MeasSubTypeId_DB. Int - alias to MeasurementId
        /// </summary>
        public const string MeasurementIdColumn = "MeasurementId";

        /// <summary>
        /// MeasDescription_DB. Nvarchar - alias to MeasurementName
        /// </summary>
        public const string MeasurementNameColumn = "MeasurementName";

        /// <summary>
        /// MeasUnitDescription_DB. Nvarchar - alias to MeasUnitName
        /// </summary>
        public const string MeasurementUnitNameColumn = "MeasurementUnitName";

        /// <summary>
        /// MeasUnitDescription_DB. Nvarchar - alias to MeasurementShortUnitName
        /// </summary>
        public const string MeasurementShortUnitNameColumn = "MeasurementShortUnitName";

        /// <summary>
        /// TimestampUtc_DB. DateTime
        /// </summary>
        public const string TimestampUtcColumn = "TimestampUtc";

        /// <summary>
        /// Local timestamp. DateTime
        /// </summary>
        public const string TimestampColumnName = "Timestamp";

        /// <summary>
        /// Time zone name. String
        /// </summary>
        public const string TimezoneColumnName = "TimeZoneName";

        /// <summary>
        /// Value_DB. Float.
        /// </summary>
        public const string ValueColumnName = "Value";

        /// <summary>
        /// Period Type. String. This will indicate what period over period comparison was used.
        /// </summary>
        public const string PeriodTypeColumnName = "PeriodType";

        /// <summary>
        /// IntervalType.
        /// </summary>
        public const string IntervalTypeColumnName = "IntervalType";

        /// <summary>
        /// Gets a list of columns for peroid over period
        /// </summary>
        /// <returns>An array of column generators.</returns>
        protected override ColumnGenerator[] GetColumnList()
        {
            // Each timestamp is stored three ways: as UTC, as local time, and with the name of the
            // zone the local time is in. PeriodType and IntervalType record which comparison
            // produced each row.
            ColumnGenerator[] columnGenerator = new ColumnGenerator[]
                {
                    new SourceIdColumnGenerator(SourceIdColumn),
                    new SourceNameColumnGenerator(),
                    new MeasurementIdColumnGenerator(MeasurementIdColumn),
                    new MeasurementNameColumnGenerator(),
                    new StringColumnGenerator(MeasurementUnitNameColumn),
                    new StringColumnGenerator(MeasurementShortUnitNameColumn),
                    new TimestampUtcColumnGenerator(TimestampUtcColumn),
                    new DateTimeColumnGenerator(TimestampColumnName),
                    new StringColumnGenerator(TimezoneColumnName),
                    new ColumnGenerator(ValueColumnName),
                    new StringColumnGenerator(PeriodTypeColumnName),
                    new StringColumnGenerator(IntervalTypeColumnName)
                };

            return columnGenerator;
        }

        /// <summary>
        /// The name of the table.
        /// </summary>
        public override string TableName
        {
            // The table name is fixed and does not depend on the chosen period or interval.
            get { return "ReportView_PeriodOverPeriod"; }
        }
    }
}
