/*
 * Defines the column layout of the generator data table filled by GeneratorDataViewProvider, which
 * writes to these columns through the public constants. Its TableName equals that provider's Name.
 */
using System.Collections.Generic;
using System.Linq;

using ValreNex.Data;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    public class GeneratorDataViewSchema : TableSchemaBase
    {
        #region Members

        public const string TimestampUTCColumn = "TimestampUtc";
        public const string TimestampLocalColumn = "Timestamp";
        public const string LogicalMeasurementIdColumn = "LogicalMeasurementID";
        public const string LogicalMeasurementNameColumn = "LogicalMeasurementName";
        public const string LogicalMeasurementShortNameColumn = "LogicalMeasurementShortName";
        public const string LogicalMeasurementUnitColumn = "LogicalMeasurementUnit";
        /// <summary>
        /// These constant values are also the source column names the provider reads from
        /// historical rows, so renaming one breaks that copy.
        /// </summary>
        public const string LoggedDataValueColumn = "Value";

        #endregion

        #region TableSchemaBase Overrides

        public override string TableName
        {
            get { return "ReportView_EPSS_GeneratorData"; }
        }

        protected override ColumnGenerator[] GetColumnList()
        {
            // Column order here sets the table's column order: UTC timestamp, local timestamp from
            // the time processor, an int ID, three strings, then a double value.
            List<ColumnGenerator> columns = new List<ColumnGenerator>()
                                                {
                                                    new TimestampUtcColumnGenerator(),
                                                    ValreNex.Reporting.View.Processor.TimeProcessor.GetTimestampOutputColumnGenerator(TimestampLocalColumn),
                                                    new ColumnGenerator(LogicalMeasurementIdColumn, typeof(int)),
                                                    new StringColumnGenerator(LogicalMeasurementNameColumn),
                                                    new StringColumnGenerator(LogicalMeasurementShortNameColumn),
                                                    new StringColumnGenerator(LogicalMeasurementUnitColumn),
                                                    new DoubleColumnGenerator(LoggedDataValueColumn)
                                                };

            return columns.ToArray();
        }
        #endregion

    }
}
