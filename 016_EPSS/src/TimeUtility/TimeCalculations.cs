// Time spans of the EPSS evaluations and the split of a time into second and fraction (as sequence-of-events times are kept).
using System;

namespace TimeUtility
{
    public static class TimeCalculations
    {
        /// <summary>Whether start and stop make a span (an unset start is DateTime.MaxValue, an unset stop DateTime.MinValue).</summary>
        public static bool IsValidTimeSpan(DateTime start, DateTime stop) => start <= stop;

        /// <summary>stop - start; zero when they make no span.</summary>
        public static TimeSpan GetTimeSpan(DateTime start, DateTime stop) => IsValidTimeSpan(start, stop) ? stop - start : TimeSpan.Zero;

        /// <summary>Cuts the time to its whole second; the fraction of a second cut off, in seconds.</summary>
        public static void SplitDateTimeIntoFractionOfASecond(ref DateTime timestamp, out double fractionOfASecond)
        {
            long rest = timestamp.Ticks % TimeSpan.TicksPerSecond;
            fractionOfASecond = (double)rest / TimeSpan.TicksPerSecond;
            timestamp = new DateTime(timestamp.Ticks - rest, timestamp.Kind);
        }
    }
}
