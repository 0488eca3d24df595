// Stand-in for the maker's business time library (ValreNex.Business.Time): a date range, given or relative to now in a time
// zone (a Windows or IANA id, read with TimeZoneConverter; the server's when none is given).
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
}
