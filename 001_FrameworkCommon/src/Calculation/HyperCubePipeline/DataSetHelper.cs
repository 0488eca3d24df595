/*
 * Builds a grouped copy of a DataTable in the manner of SQL "select ... group by".
 * SelectGroupByInto turns each comma separated field into a Field, which holds a result column
 * name, a type and a function over a list of rows. It adds those columns to a new table and
 * filters the source rows. It then groups the rows by the group by columns with
 * KeyEqualityComparer, optionally orders the groups with KeyComparer, and adds one row per group
 * by running each Field's function on that group's rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Framework.Common.Calculation.HyperCubePipeline
{
    /// <summary>
    /// Groups the rows of a table, as a SQL "select ... group by" would.
    /// </summary>
    public class DataSetHelper
    {
        /// <summary>
        /// Matches "function(column) alias": a word, the text in the parentheses, then an alias
        /// after at least one space. "sum(Value)" with no alias does not match, so it is taken as a
        /// plain column name.
        /// </summary>
        private static readonly Regex AggregatePattern = new Regex(@"^\s*(\w+)\s*\((.+)\)\s+(.+?)\s*$");

        /// <summary>
        /// Creates a table of one row per group of the source's rows.
        /// </summary>
        /// <param name="tableName">The name of the new table.</param>
        /// <param name="sourceTable">The rows to group.</param>
        /// <param name="fieldList">Comma separated fields: "column" (its first value in the group) or
        /// "function(column) alias", the function one of first, min, max, sum, count, avg, stdevp or midrange.</param>
        /// <param name="rowFilter">A <see cref="DataTable.Select(string)"/> filter of the source rows; empty for all.</param>
        /// <param name="groupBy">Comma separated columns whose values make a group.</param>
        /// <param name="orderByGroup">Whether the groups are ordered by their values; otherwise by first appearance.</param>
        public DataTable SelectGroupByInto(string tableName, DataTable sourceTable, string fieldList, string rowFilter, string groupBy, bool orderByGroup)
        {
            if (sourceTable == null)
            {
                throw new ArgumentNullException("sourceTable");
            }

            // Every field is parsed before the table is built, so an unknown column or function
            // throws before any work is done.
            var fields = fieldList.Split(',').Select(f => ParseField(f, sourceTable)).ToList();
            var result = new DataTable(tableName) { Locale = CultureInfo.InvariantCulture };
            foreach (var field in fields)
            {
                result.Columns.Add(field.Alias, field.ResultType);
            }

            // With no group by columns every key is an empty array, so all filtered rows fall into
            // one group. With no rows the result has no rows.
            string[] keyColumns = string.IsNullOrWhiteSpace(groupBy) ? new string[0] : groupBy.Split(',').Select(c => c.Trim()).ToArray();
            DataRow[] rows = string.IsNullOrEmpty(rowFilter) ? sourceTable.Select() : sourceTable.Select(rowFilter);
            // Keys are arrays, which compare by reference by default and would leave each row in
            // its own group; KeyEqualityComparer compares them item by item.
            var groups = rows.GroupBy(r => keyColumns.Select(c => r[c]).ToArray(), new KeyEqualityComparer());
            if (orderByGroup)
            {
                // Groups are ordered by the key values of their first row, compared column by
                // column.
                groups = groups.OrderBy(g => keyColumns.Select(c => g.First()[c]).ToArray(), new KeyComparer());
            }

            foreach (var group in groups)
            {
                // Values come in field order, matching the column order added above. Example:
                // fields "Site, sum(Value) Total" grouped by Site over rows (A, 2), (A, 4), (B, 5)
                // give the rows (A, 6) and (B, 5).
                result.Rows.Add(fields.Select(f => f.Aggregate(group.ToList())).ToArray());
            }

            return result;
        }

        private static Field ParseField(string text, DataTable source)
        {
            Match match = AggregatePattern.Match(text);
            string function = match.Success ? match.Groups[1].Value.ToUpperInvariant() : "FIRST";
            string column = (match.Success ? match.Groups[2].Value : text).Trim();
            string alias = match.Success ? match.Groups[3].Value : column;
            if (!source.Columns.Contains(column))
            {
                throw new ArgumentException("Unknown column '" + column + "' in field list.", "fieldList");
            }

            Type sourceType = source.Columns[column].DataType;
            switch (function)
            {
                case "FIRST":
                    return new Field(alias, sourceType, rows => rows.Count == 0 ? DBNull.Value : rows[0][column]);
                case "MIN":
                    return new Field(alias, sourceType, rows => Values(rows, column).DefaultIfEmpty(DBNull.Value).Min());
                case "MAX":
                    return new Field(alias, sourceType, rows => Values(rows, column).DefaultIfEmpty(DBNull.Value).Max());
                case "COUNT":
                    // Counts only the values that are neither null nor DBNull, as an int.
                    return new Field(alias, typeof(int), rows => Values(rows, column).Count());
                case "SUM":
                    return new Field(alias, typeof(double), rows => Numeric(rows, column, v => v.Sum()));
                case "AVG":
                    return new Field(alias, typeof(double), rows => Numeric(rows, column, v => v.Average()));
                case "MIDRANGE":
                    return new Field(alias, typeof(double), rows => Numeric(rows, column, v => (v.Min() + v.Max()) / 2));
                case "STDEVP":
                    return new Field(alias, typeof(double), rows => Numeric(rows, column, v =>
                    {
                        double average = v.Average();
                        // Population deviation, dividing by the count. For 2 and 4 the average is
                        // 3, the squared deviations sum to 2, 2 / 2 is 1, and the root is 1.
                        return Math.Sqrt(v.Sum(x => (x - average) * (x - average)) / v.Count);
                    }));
                default:
                    throw new ArgumentException("Unknown aggregate function '" + function + "'.", "fieldList");
            }
        }

        private static IEnumerable<object> Values(IEnumerable<DataRow> rows, string column)
        {
            return rows.Select(r => r[column]).Where(v => v != DBNull.Value && v != null);
        }

        private static object Numeric(IEnumerable<DataRow> rows, string column, Func<List<double>, double> aggregate)
        {
            var values = Values(rows, column).Select(v => Convert.ToDouble(v, CultureInfo.InvariantCulture)).ToList();
            // A group with no usable values yields DBNull, so the aggregates are never handed an
            // empty list.
            return values.Count == 0 ? (object)DBNull.Value : aggregate(values);
        }

        private sealed class Field
        {
            public Field(string alias, Type resultType, Func<List<DataRow>, object> aggregate)
            {
                Alias = alias;
                ResultType = resultType;
                Aggregate = aggregate;
            }

            public string Alias { get; private set; }

            public Type ResultType { get; private set; }

            public Func<List<DataRow>, object> Aggregate { get; private set; }
        }

        private sealed class KeyEqualityComparer : IEqualityComparer<object[]>
        {
            public bool Equals(object[] x, object[] y)
            {
                return x.SequenceEqual(y);
            }

            public int GetHashCode(object[] key)
            {
                // Combines the items' hash codes with 17 and 31; unchecked lets the arithmetic
                // wrap on overflow, and a null item counts as 0.
                return key.Aggregate(17, (h, v) => unchecked(h * 31 + (v == null ? 0 : v.GetHashCode())));
            }
        }

        private sealed class KeyComparer : IComparer<object[]>
        {
            public int Compare(object[] x, object[] y)
            {
                for (int i = 0; i < x.Length; i++)
                {
                    // DBNull is turned into null, which the default comparer puts before any
                    // value, so groups with empty key values sort first.
                    int result = Comparer<object>.Default.Compare(x[i] == DBNull.Value ? null : x[i], y[i] == DBNull.Value ? null : y[i]);
                    if (result != 0)
                    {
                        return result;
                    }
                }

                return 0;
            }
        }
    }
}
