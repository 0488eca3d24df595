// Stand-in for the maker's business time library (ValreNex.Business.Time): a date range, given or relative to now in a time
// zone (a Windows or IANA id, read with TimeZoneConverter; the server's when none is given), and the split of a logged time
// into second and fraction.
using System;
using System.Globalization;
using TimeZoneConverter;

namespace ValreNex.Business.Time
{
    public enum RelativeDateTime
    {
        ThisWeek
    }

    public class IONDateRange
    {
        public IONDateRange(DateTime startDate, DateTime endDate)
        {
            StartDate = startDate;
            EndDate = endDate;
        }

        /// <summary>The range relative to now in the time zone; this week starts on the current culture's first day of the week.</summary>
        public IONDateRange(RelativeDateTime relative, string timeZoneId)
        {
            var zone = string.IsNullOrEmpty(timeZoneId) ? TimeZoneInfo.Local : TZConvert.GetTimeZoneInfo(timeZoneId);
            var today = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, zone).Date;
            StartDate = today.AddDays(-(((int)today.DayOfWeek - (int)CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek + 7) % 7));
            EndDate = StartDate.AddDays(7);
        }

        public DateTime StartDate { get; }

        public DateTime EndDate { get; }
    }

    /// <summary>A date range's time zone, by its Windows or IANA id (the server's when none is given).</summary>
    public class DateRange
    {
        public string TimeZoneId { get; set; }

        public TimeZoneInfo GetTimeZoneInfo() => string.IsNullOrEmpty(TimeZoneId) ? TimeZoneInfo.Local : TZConvert.GetTimeZoneInfo(TimeZoneId);
    }

    public static class ConversionUtilities
    {
        /// <summary>Splits a logged time into its whole second and the fraction of a second after it (as sequence-of-events times are kept).</summary>
        public static void Log2Soe(ref DateTime timestamp, ref double fractionOfASecond)
        {
            long rest = timestamp.Ticks % TimeSpan.TicksPerSecond;
            fractionOfASecond = (double)rest / TimeSpan.TicksPerSecond;
            timestamp = new DateTime(timestamp.Ticks - rest, timestamp.Kind);
        }
    }
}
