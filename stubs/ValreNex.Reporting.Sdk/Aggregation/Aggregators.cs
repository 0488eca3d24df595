// Stand-in for the reporting platform's aggregation (ValreNex.Reporting.Aggregation): sums, means, lows and peaks of a value
// column per group of rows, the rollup periods (day, week, month, year) of shift data and the aggregation periods of rows.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using ValreNex.Reporting.Processor;
using ValreNex.Reporting.View.ViewArguments;

namespace ValreNex.Reporting.Aggregation
{
    public enum AggregationSortOrder
    {
        Ascending,
        Descending
    }

    public abstract class AggregatorBase
    {
        protected AggregatorBase(string valueColumnName)
        {
            ValueColumnName = valueColumnName;
        }

        public string ValueColumnName { get; }

        /// <summary>One row per group of equal values in the group-by columns (in order of first appearance), with the aggregate.</summary>
        public DataTable Aggregate(DataTable input, int[] groupByColumns)
        {
            var columns = groupByColumns.Where(c => c >= 0).Select(c => input.Columns[c]).ToList();
            var groups = input.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted)
                .GroupBy(r => string.Join("\u001f", columns.Select(c => r.IsNull(c) ? "\u0000" : Convert.ToString(r[c], CultureInfo.InvariantCulture))));
            var output = new DataTable(input.TableName);
            return Aggregate(input, columns, groups.Select(g => g.ToList()).ToList(), output);
        }

        /// <summary>One row per source and measurement (by their columns' indexes).</summary>
        public DataTable Aggregate(DataTable input, int sourceIdColumn, int measurementIdColumn) => Aggregate(input, new[] { sourceIdColumn, measurementIdColumn });

        protected abstract DataTable Aggregate(DataTable input, List<DataColumn> groupByColumns, List<List<DataRow>> groups, DataTable output);

        /// <summary>One output row per group: the group-by columns and the value the selector gives from the group's values (null when it has none).</summary>
        protected DataTable AggregateValues(List<DataColumn> groupByColumns, List<List<DataRow>> groups, DataTable output, Func<List<double>, double> selector)
        {
            groupByColumns.ForEach(c => output.Columns.Add(c.ColumnName, c.DataType));
            output.Columns.Add(ValueColumnName, typeof(double));
            foreach (var rows in groups)
            {
                var values = rows.Where(r => !r.IsNull(ValueColumnName)).Select(r => Convert.ToDouble(r[ValueColumnName])).ToList();
                output.Rows.Add(groupByColumns.Select(c => rows[0][c]).Concat(new[] { values.Count > 0 ? (object)selector(values) : DBNull.Value }).ToArray());
            }
            return output;
        }
    }

    /// <summary>The mean of the value column per group (null when the group has no value).</summary>
    public class AverageAggregator : AggregatorBase
    {
        public AverageAggregator(string valueColumnName) : base(valueColumnName) { }

        protected override DataTable Aggregate(DataTable input, List<DataColumn> groupByColumns, List<List<DataRow>> groups, DataTable output) =>
            AggregateValues(groupByColumns, groups, output, values => values.Average());
    }

    /// <summary>The sum of the value column per group (null when the group has no value).</summary>
    public class SumAggregator : AggregatorBase
    {
        public SumAggregator(string valueColumnName) : base(valueColumnName) { }

        protected override DataTable Aggregate(DataTable input, List<DataColumn> groupByColumns, List<List<DataRow>> groups, DataTable output) =>
            AggregateValues(groupByColumns, groups, output, values => values.Sum());
    }

    /// <summary>
    /// The peak of the value column per group: the row of the highest value, the earliest (Ascending) or latest (Descending)
    /// of equal peaks by the timestamp column; the whole peak row, or only the group-by, value and timestamp columns.
    /// </summary>
    public class MaximumAggregator : AggregatorBase
    {
        private readonly string m_TimestampColumnName;
        private readonly AggregationSortOrder m_SortOrder;
        private readonly bool m_IncludeAllColumns;

        /// <summary>The earliest highest value, with the group-by, value and timestamp columns.</summary>
        public MaximumAggregator(string valueColumnName, string timestampColumnName)
            : this(valueColumnName, timestampColumnName, AggregationSortOrder.Ascending, false)
        {
        }

        public MaximumAggregator(string valueColumnName, string timestampColumnName, AggregationSortOrder sortOrder, bool includeAllColumns)
            : base(valueColumnName)
        {
            m_TimestampColumnName = timestampColumnName;
            m_SortOrder = sortOrder;
            m_IncludeAllColumns = includeAllColumns;
        }

        protected override DataTable Aggregate(DataTable input, List<DataColumn> groupByColumns, List<List<DataRow>> groups, DataTable output)
        {
            var columns = m_IncludeAllColumns ? input.Columns.Cast<DataColumn>().ToList()
                : groupByColumns.Concat(new[] { input.Columns[ValueColumnName], input.Columns[m_TimestampColumnName] }).Distinct().ToList();
            columns.ForEach(c => output.Columns.Add(c.ColumnName, c.DataType));
            foreach (var rows in groups)
            {
                var candidates = Order(rows.Where(r => !r.IsNull(ValueColumnName)), r => Convert.ToDouble(r[ValueColumnName]));
                var ordered = m_SortOrder == AggregationSortOrder.Ascending ? candidates.ThenBy(r => r[m_TimestampColumnName]) : candidates.ThenByDescending(r => r[m_TimestampColumnName]);
                var peak = ordered.FirstOrDefault();
                if (peak != null) output.Rows.Add(columns.Select(c => peak[c]).ToArray());
            }
            return output;
        }

        /// <summary>The rows, highest value first.</summary>
        protected virtual IOrderedEnumerable<DataRow> Order(IEnumerable<DataRow> rows, Func<DataRow, double> value) => rows.OrderByDescending(value);
    }

    /// <summary>The lowest value per group: the earliest row of it by the timestamp column, with the group-by, value and timestamp columns.</summary>
    public class MinimumAggregator : MaximumAggregator
    {
        public MinimumAggregator(string valueColumnName, string timestampColumnName) : base(valueColumnName, timestampColumnName) { }

        protected override IOrderedEnumerable<DataRow> Order(IEnumerable<DataRow> rows, Func<DataRow, double> value) => rows.OrderBy(value);
    }

    /// <summary>Writes the start of the rollup period of a row's local time; time after midnight in the shift that crosses midnight counts for the day before.</summary>
    public abstract class ShiftAggregationPeriod : IRowProcessor
    {
        private readonly int m_TimestampColumn, m_RollupValueColumn;

        protected ShiftAggregationPeriod(int timestampColumn, int rollupValueColumn)
        {
            m_TimestampColumn = timestampColumn;
            m_RollupValueColumn = rollupValueColumn;
        }

        public Shift ShiftThatCrossesMidnight { get; set; }

        public void Process(DataRow row)
        {
            if (m_TimestampColumn < 0 || m_RollupValueColumn < 0 || row.IsNull(m_TimestampColumn)) return;
            var time = (DateTime)row[m_TimestampColumn];
            if (ShiftThatCrossesMidnight != null && time.TimeOfDay.TotalMinutes < ShiftThatCrossesMidnight.EndMinute) time = time.AddDays(-1);
            row[m_RollupValueColumn] = GetPeriodStart(time.Date);
        }

        protected abstract DateTime GetPeriodStart(DateTime day);
    }

    public class DailyShiftAggregationPeriod : ShiftAggregationPeriod
    {
        public DailyShiftAggregationPeriod(int timestampColumn, int rollupValueColumn) : base(timestampColumn, rollupValueColumn) { }

        protected override DateTime GetPeriodStart(DateTime day) => day;
    }

    /// <summary>Weeks start on the first day of the week of the current culture.</summary>
    public class WeeklyShiftAggregationPeriod : ShiftAggregationPeriod
    {
        public WeeklyShiftAggregationPeriod(int timestampColumn, int rollupValueColumn) : base(timestampColumn, rollupValueColumn) { }

        protected override DateTime GetPeriodStart(DateTime day) =>
            day.AddDays(-(((int)day.DayOfWeek - (int)CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek + 7) % 7));
    }

    public class MonthlyShiftAggregationPeriod : ShiftAggregationPeriod
    {
        public MonthlyShiftAggregationPeriod(int timestampColumn, int rollupValueColumn) : base(timestampColumn, rollupValueColumn) { }

        protected override DateTime GetPeriodStart(DateTime day) => new DateTime(day.Year, day.Month, 1);
    }

    public class AnnualShiftAggregationPeriod : ShiftAggregationPeriod
    {
        public AnnualShiftAggregationPeriod(int timestampColumn, int rollupValueColumn) : base(timestampColumn, rollupValueColumn) { }

        protected override DateTime GetPeriodStart(DateTime day) => new DateTime(day.Year, 1, 1);
    }

    /// <summary>Writes the end of the day of a row's time (the start of the next day).</summary>
    public class DailyAggregationPeriod : ShiftAggregationPeriod
    {
        public DailyAggregationPeriod(int timestampColumn, int aggregationPeriodColumn) : base(timestampColumn, aggregationPeriodColumn) { }

        protected override DateTime GetPeriodStart(DateTime day) => day.AddDays(1);
    }

    /// <summary>Writes the end of the week of a row's time (weeks start on the current culture's first day of the week).</summary>
    public class WeeklyAggregationPeriod : WeeklyShiftAggregationPeriod
    {
        public WeeklyAggregationPeriod(int timestampColumn, int aggregationPeriodColumn) : base(timestampColumn, aggregationPeriodColumn) { }

        protected override DateTime GetPeriodStart(DateTime day) => base.GetPeriodStart(day).AddDays(7);
    }

    /// <summary>Writes the end of the month of a row's time (the first of the next month).</summary>
    public class MonthlyAggregationPeriod : MonthlyShiftAggregationPeriod
    {
        public MonthlyAggregationPeriod(int timestampColumn, int aggregationPeriodColumn) : base(timestampColumn, aggregationPeriodColumn) { }

        protected override DateTime GetPeriodStart(DateTime day) => base.GetPeriodStart(day).AddMonths(1);
    }
}
