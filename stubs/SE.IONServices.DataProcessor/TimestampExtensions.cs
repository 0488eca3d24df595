// Stand-in for SE.IONServices.DataProcessor's DateTime.TimestampText() extension used by diagnostic output.
using System;
using System.Globalization;

namespace SE.IONServices.DataProcessor
{
    public static class TimestampExtensions
    {
        /// <summary>Formats a timestamp as "yyyy-MM-dd HH:mm:ss.fff" (invariant culture); DateTime.MinValue gives "N/A".</summary>
        public static string TimestampText(this DateTime timestamp)
        {
            if (timestamp == DateTime.MinValue)
                return "N/A";

            return timestamp.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }
    }
}
