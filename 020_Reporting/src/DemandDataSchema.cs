/*
 * Defines the DemandData table layout for demand readings: source, UTC time, fraction of a second
 * and time-of-use period first, then a measurement id and a value for each of the active, reactive
 * and apparent readings. The public constants let code that fills or reads the table find columns
 * by name rather than by position.
 */
using System.Collections.Generic;
using ValreNex.Data;

namespace ValreNex.Reporting.View.Provider
{
    public class DemandDataSchema : TableSchemaBase
    {
        public const string SourceIdColumn = "SourceId";
        public const string TimestampUtcColumn = "TimestampUtc";
        public const string FractionOfASecondColumn = "FractionOfASecond";
        public const string TouPeriodColumn = "TouPeriod";
        
        public const string ActiveMeasurementIdColumn = "ActiveMeasurementID";
        public const string ActiveValueColumn = "Active";
        public const string ReactiveMeasurementIdColumn = "ReactiveMeasurementID";
        public const string ReactiveValueColumn = "Reactive";
        public const string ApparentMeasurementIdColumn = "ApparentMeasurementID";
        public const string ApparentValueColumn = "Apparent";

        public const string ReactiveMeasurementNameColumn = "ReactiveMeasurementName";
        public const string ActiveMeasurementNameColumn = "ActiveMeasurementName";
        public const string ApparentMeasurementNameColumn = "ApparentMeasurementName";

        private const string c_TableName = "DemandData";
        
        /// <summary>
        /// Each value column comes straight after its own measurement id column, so the id and
        /// reading for active, reactive and apparent stay side by side. Numeric columns use
        /// ColumnGenerator with an explicit type: float for the fraction of a second and double for
        /// the three readings.
        /// </summary>
        protected override ColumnGenerator[] GetColumnList()
        {
            List<ColumnGenerator> result = new List<ColumnGenerator>();
            result.Add(new SourceIdColumnGenerator());
            result.Add(new TimestampUtcColumnGenerator());
            result.Add(new ColumnGenerator(FractionOfASecondColumn, typeof(float)));
            result.Add(new StringColumnGenerator(TouPeriodColumn));
            
            result.Add(new MeasurementIdColumnGenerator(ActiveMeasurementIdColumn));
            result.Add(new ColumnGenerator(ActiveValueColumn, typeof(double)));
            result.Add(new MeasurementIdColumnGenerator(ReactiveMeasurementIdColumn));
            result.Add(new ColumnGenerator(ReactiveValueColumn, typeof(double)));
            result.Add(new MeasurementIdColumnGenerator(ApparentMeasurementIdColumn));
            result.Add(new ColumnGenerator(ApparentValueColumn, typeof(double)));
            
            return result.ToArray();
        }

        public override string TableName
        {
            get { return c_TableName; }
        }
    }
}
