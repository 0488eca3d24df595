/*
 * Wraps a caller-supplied DataTable as a data column of a request. When the column data is
 * retrieved, the chosen timestamp and value columns of each source row are copied, in order, into
 * a fresh timestamp/value result table. A UTC timestamp column is added when data integrity checks
 * are enabled.
 */
using System;
using Framework.Interfaces.CommonDataStructures;
using Framework.Interfaces.Inventory;
using System.Data;
using Framework.Common.Exceptions;
using Framework.Common.Factory;

namespace Framework.Common.Calculation
{
    /// <summary>
    /// Used to add a result table object to a data request and maintain
    /// a consistent result set.
    /// </summary>
    public class ResultTableRequestColumn : RequestColumn
    {
        private readonly DataTable _table;
        /// <summary>
        /// Column indexes into the source table. They are not checked here, so an out-of-range
        /// index fails only when rows are copied.
        /// </summary>
        private readonly int _timestampColumnIndex;
        private readonly int _valueColumnIndex;
        private const string UtcTimestampColumnName = "TimestampUtc";

        public override string TimestampUtcColumnName { get { return ResultTableRequestColumn.UtcTimestampColumnName; } }

        public ResultTableRequestColumn(string displayName, DataTable table, int timestampColumnIndex, int valueColumnIndex)
        {
            if (string.IsNullOrWhiteSpace(displayName)) throw new ArgumentNullException("displayName");
            DisplayName = displayName;

            if (table == null) throw new ArgumentNullException("table");
            _table = table;

            _timestampColumnIndex = timestampColumnIndex;
            _valueColumnIndex = valueColumnIndex;
        }

        public override ColumnType RequestColumnType
        {
            get { return ColumnType.Data; }
        }

        protected override void RetrieveColumnData()
        {
            ResultTable = DataRequest.BuildEmptyTimestampValueTable();
            // The UTC column has to be added before any row is loaded, so that the three-element
            // rows built below match the table's column count.
            if (DataIntegrityChecksEnabled) ResultTable.Columns.Add(new DataColumn(UtcTimestampColumnName, typeof(DateTime)));
            var rowCount = _table.Rows.Count;
            ResultTable.BeginLoadData();
            try
            {
                for (var rowIndex = 0; rowIndex < rowCount; rowIndex++)
                {
                    var sourceRow = _table.Rows[rowIndex];
                    object[] resultRow;
                    if (DataIntegrityChecksEnabled)
                    {
                        // Converts the source timestamp from the column's TimeZone to UTC.
                        // Convert.ToDateTime throws on a DBNull or a non-date value, which aborts
                        // the whole copy.
                        var utcTimestamp = TimeZoneInfo.ConvertTimeToUtc(Convert.ToDateTime(sourceRow[_timestampColumnIndex]), TimeZone);
                        resultRow = new object[]{sourceRow[_timestampColumnIndex], sourceRow[_valueColumnIndex], utcTimestamp};
                    }
                    else
                    {
                        resultRow = new[]{sourceRow[_timestampColumnIndex], sourceRow[_valueColumnIndex]};
                    }
                    ResultTable.Rows.Add(resultRow);
                }
                ResultTable.AcceptChanges();
            }
            finally
            {
                // EndLoadData runs in finally so that notifications, index maintenance and
                // constraints are restored even if adding a row throws.
                ResultTable.EndLoadData();
            }
        }
    }
}
