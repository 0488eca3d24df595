// Stand-in for the reporting platform's data validation (ValreNex.Reporting.View.Validation): the source/measurement pairs
// a view expects data for, whether a table holds data, and the rows with missing values.
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ValreNex.Reporting.View.Validation
{
    /// <summary>A source and measurement (by data store id, with names) that a view expects data for.</summary>
    public class Pair
    {
        public Pair(string sourceId, string sourceName, string measurementId, string measurementName)
        {
            SourceId = sourceId;
            SourceName = sourceName;
            MeasurementId = measurementId;
            MeasurementName = measurementName;
        }

        public string SourceId { get; }

        public string SourceName { get; }

        public string MeasurementId { get; }

        public string MeasurementName { get; }
    }

    public class DataPresenceValidator
    {
        /// <summary>Whether the table holds a row.</summary>
        public bool ValidateTable(DataTable table) => table != null && table.Rows.Cast<DataRow>().Any(r => r.RowState != DataRowState.Deleted);
    }

    public class NullDetectionValidator
    {
        private readonly int[] m_Columns;

        public NullDetectionValidator(int[] columns)
        {
            m_Columns = columns;
        }

        /// <summary>The rows with no value in any of the columns.</summary>
        public ICollection<DataRow> GetRowsWithNullValues(DataTable table)
        {
            return table.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted && m_Columns.Any(c => c >= 0 && r.IsNull(c))).ToList();
        }
    }
}
