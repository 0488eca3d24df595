using System;
using System.Data;
using System.Linq;
using JaldeMex.Power.Solutions.EPSS.View.Provider.Resources;
using ValreNex.Reporting.Processor;

namespace JaldeMex.Power.Solutions.EPSS.View.Processor
{
    /// <summary>
    /// The longest continuous load (LCL) of logged data: the longest stretch of consecutive values (in time order) at or above
    /// the threshold, from its first to its last value (the earliest of equally long ones). Made with only the threshold and
    /// duration it holds a result combined by its caller (no stretch: from DateTime.MinValue to DateTime.MaxValue).
    /// </summary>
    public class LongestContinuousLoadProcessor : ITableProcessor
    {
        private readonly string m_TimestampUtcColumn = "TimestampUtc", m_TimestampColumn = "Timestamp", m_ValueColumn = "Value";

        public LongestContinuousLoadProcessor(double threshold, TimeSpan requiredRunDuration)
        {
            Threshold = threshold;
            RequiredRunDuration = requiredRunDuration;
        }

        public LongestContinuousLoadProcessor(string timestampUtcColumn, string timestampColumn, string valueColumn, double threshold, TimeSpan requiredRunDuration)
            : this(threshold, requiredRunDuration)
        {
            m_TimestampUtcColumn = timestampUtcColumn;
            m_TimestampColumn = timestampColumn;
            m_ValueColumn = valueColumn;
        }

        public static string GetPassDescription => EPSSViewProviderResources.Pass;

        public static string GetFailDescription => EPSSViewProviderResources.Fail;

        public double Threshold { get; }

        /// <summary>How long the load must last to pass (the caller judges the LCL by it).</summary>
        public TimeSpan RequiredRunDuration { get; }

        public bool LCLFound { get; set; }

        public DateTime LCLStartDateUTC { get; set; } = DateTime.MinValue;

        public DateTime LCLStopDateUTC { get; set; } = DateTime.MaxValue;

        public DateTime LCLStartDateLocal { get; set; } = DateTime.MinValue;

        public DateTime LCLStopDateLocal { get; set; } = DateTime.MaxValue;

        public void Process(DataTable table)
        {
            DataRow first = null;
            // Rows without a value or a UTC timestamp are dropped before sorting, so they neither
            // extend nor break a stretch. OrderBy is stable, so equal timestamps keep table order.
            // first starts null on every call, so a stretch never spans two tables.
            foreach (DataRow row in table.Rows.Cast<DataRow>().Where(r => !r.IsNull(m_ValueColumn) && !r.IsNull(m_TimestampUtcColumn)).OrderBy(r => (DateTime)r[m_TimestampUtcColumn]))
            {
                // NaN < Threshold is false, so NaN needs its own check to end a stretch.
                if (Convert.ToDouble(row[m_ValueColumn]) < Threshold || double.IsNaN(Convert.ToDouble(row[m_ValueColumn])))
                {
                    first = null;
                    continue;
                }
                first = first ?? row;
                DateTime start = (DateTime)first[m_TimestampUtcColumn], stop = (DateTime)row[m_TimestampUtcColumn];
                // Only a strictly longer stretch replaces the result, so the earliest of equal
                // ones stays. The LCLFound check lets the first stretch past the
                // MinValue-to-MaxValue defaults, and a single row counts with zero length. Results
                // carry over between calls. Example: threshold 5 with values 6,7,2,8,9 a minute
                // apart gives 0–1 and 3–4, both one minute long, so 0–1 is kept.
                if (LCLFound && stop - start <= LCLStopDateUTC - LCLStartDateUTC) continue;
                LCLFound = true;
                LCLStartDateUTC = start;
                LCLStopDateUTC = stop;
                // A null Timestamp falls back to the UTC time.
                LCLStartDateLocal = first.IsNull(m_TimestampColumn) ? start : (DateTime)first[m_TimestampColumn];
                LCLStopDateLocal = row.IsNull(m_TimestampColumn) ? stop : (DateTime)row[m_TimestampColumn];
            }
        }
    }
}
