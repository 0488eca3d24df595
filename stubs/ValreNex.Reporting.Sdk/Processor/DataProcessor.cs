// Stand-in for the reporting platform's data processing (ValreNex.Reporting.Processor): row processors and table processors
// run over a view's data table, stopping when the view is asked to abort.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ValreNex.Reporting.Processor
{
    /// <summary>True when processing should stop (the view was asked to abort).</summary>
    public delegate bool HaltDataProcessingDelegate();

    public interface IRowProcessor
    {
        void Process(DataRow row);
    }

    public interface ITableProcessor
    {
        void Process(DataTable table);
    }

    public class DataProcessor
    {
        private readonly HaltDataProcessingDelegate m_Halt;

        public DataProcessor(HaltDataProcessingDelegate halt)
        {
            m_Halt = halt;
        }

        private bool Halted => m_Halt != null && m_Halt();

        /// <summary>Runs each processor, in order, on each row of the table (until halted).</summary>
        public void ProcessRows(DataTable table, params IRowProcessor[] processors)
        {
            foreach (DataRow row in table.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted).ToList())
            {
                if (Halted) return;
                foreach (var processor in processors)
                {
                    processor.Process(row);
                }
            }
        }

        public void ProcessTable(DataTable table, params ITableProcessor[] processors)
        {
            foreach (var processor in processors)
            {
                if (Halted) return;
                processor.Process(table);
            }
        }
    }

    /// <summary>Writes one value into a column of each row.</summary>
    public class ConstantValueProcessor : IRowProcessor
    {
        private readonly int m_Column;
        private readonly object m_Value;

        public ConstantValueProcessor(int column, object value)
        {
            m_Column = column;
            m_Value = value;
        }

        public void Process(DataRow row)
        {
            if (m_Column >= 0) row[m_Column] = m_Value ?? DBNull.Value;
        }
    }

    /// <summary>Writes one text into a column of each row.</summary>
    public class StringDataWriter : ConstantValueProcessor
    {
        public StringDataWriter(int column, string value) : base(column, value) { }
    }

    /// <summary>A cumulative reading lower than the one before it: the register rolled over (restarted from zero).</summary>
    public class RolloverDetail
    {
        public string SourceId { get; set; }

        public string MeasurementId { get; set; }

        public DateTime? TimestampUtc { get; set; }

        /// <summary>The interval value taken for the rollover: the reading itself (the register counted up from zero).</summary>
        public double IntervalValue { get; set; }
    }

    /// <summary>
    /// Turns the readings of cumulative measurements into interval values: per source and measurement in time order, each
    /// reading less the one before it. The first reading of each source and measurement has no interval and is removed.
    /// </summary>
    public class IntervalDataCalculator : ITableProcessor
    {
        private readonly int m_SourceIdColumn, m_MeasurementIdColumn, m_TimestampUtcColumn, m_ValueColumn, m_OutputColumn;

        public IntervalDataCalculator(int sourceIdColumn, int measurementIdColumn, int timestampUtcColumn, int valueColumn, int outputColumn)
        {
            m_SourceIdColumn = sourceIdColumn;
            m_MeasurementIdColumn = measurementIdColumn;
            m_TimestampUtcColumn = timestampUtcColumn;
            m_ValueColumn = valueColumn;
            m_OutputColumn = outputColumn;
        }

        public List<RolloverDetail> RolloverDetails { get; } = new List<RolloverDetail>();

        public void Process(DataTable table)
        {
            var series = table.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted)
                .GroupBy(r => new { Source = r[m_SourceIdColumn].ToString(), Measurement = r[m_MeasurementIdColumn].ToString() });
            var intervals = new List<KeyValuePair<DataRow, double?>>();
            var firstRows = new List<DataRow>();
            foreach (var rows in series)
            {
                double? previous = null;
                bool first = true;
                foreach (var row in rows.OrderBy(r => (DateTime)r[m_TimestampUtcColumn]))
                {
                    double? reading = row.IsNull(m_ValueColumn) ? (double?)null : Convert.ToDouble(row[m_ValueColumn]);
                    if (first)
                    {
                        firstRows.Add(row);
                        first = false;
                    }
                    else if (reading.HasValue && previous.HasValue && reading < previous)
                    {
                        RolloverDetails.Add(new RolloverDetail { SourceId = rows.Key.Source, MeasurementId = rows.Key.Measurement, TimestampUtc = (DateTime)row[m_TimestampUtcColumn], IntervalValue = reading.Value });
                        intervals.Add(new KeyValuePair<DataRow, double?>(row, reading));
                    }
                    else
                    {
                        intervals.Add(new KeyValuePair<DataRow, double?>(row, reading - previous));
                    }
                    previous = reading ?? previous;
                }
            }
            foreach (var interval in intervals)
            {
                interval.Key[m_OutputColumn] = interval.Value.HasValue ? (object)interval.Value.Value : DBNull.Value;
            }
            firstRows.ForEach(table.Rows.Remove);
        }
    }
}
