/*
 * Lays out a one-row description of a period-over-period argument. The row holds the comparison
 * period, interval, rollup period and comparison count, plus the time zone. It also holds the
 * selected dates as one string and the separator used inside that string.
 */
using System.Collections.Generic;
using ValreNex.Data;

namespace ValreNex.Reporting.View.Provider
{
    public class PeriodOverPeriodDescriptionSchema : TableSchemaBase
    {
        #region constants
        public const string ComparisonPeriodColumn = "ComparisonPeriod";
        public const string RollupPeriodColumn = "RollupPeriod";
        public const string NumberOfComparisonsColumn = "NumberOfComparisons";
        public const string ComparisonIntervalColumn = "ComparisonInterval";
        public const string SelectedDatesColumn = "SelectedDates";
        public const string TimeZoneColumn = "TimeZone";
        /// <summary>
        /// Holds the text that separates single dates within the SelectedDates value.
        /// </summary>
        public const string DateSeparatorColumn = "DateSeparator";
        #endregion

        public override string TableName
        {
            get
            {
                return "ReportView_PeriodOverPeriodArgumentDescription";
            }
        }

        protected override ColumnGenerator[] GetColumnList()
        {
            // The columns are created in a different order from the constants above. The provider
            // assigns values by column name, so this order only sets each column's position.
            List<ColumnGenerator> columns = new List<ColumnGenerator>();
            columns.Add(new StringColumnGenerator(ComparisonPeriodColumn));
            columns.Add(new StringColumnGenerator(ComparisonIntervalColumn));
            columns.Add(new StringColumnGenerator(RollupPeriodColumn));
            columns.Add(new StringColumnGenerator(NumberOfComparisonsColumn));
            columns.Add(new StringColumnGenerator(TimeZoneColumn));
            columns.Add(new StringColumnGenerator(SelectedDatesColumn));
            columns.Add(new StringColumnGenerator(DateSeparatorColumn));

            return columns.ToArray();
        }
    }
}
