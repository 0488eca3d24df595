// Stand-in for the maker's Modules.Time library: interprets the date range expressions the product uses,
// "from <point> to <point>" where a point is "now" or "startof (last|this|next minute|hour|day|week|month|year)",
// in a time zone and culture (the first day of a week is the culture's), at a calculation time.
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Framework.Interfaces.Time;

namespace Modules.Time
{
    public class DateRangeSimpleParser : IDateRangeSimpleParser
    {
        private static readonly Regex RangePattern = new Regex(@"^\s*from\s+(.+?)\s+to\s+(.+?)\s*$", RegexOptions.IgnoreCase);

        private static readonly Regex PointPattern = new Regex(
            @"^(?:(?<now>now)|startof\s*\(\s*(?<relative>last|this|next)\s+(?<unit>minute|hour|day|week|month|year)\s*\))$",
            RegexOptions.IgnoreCase);

        public TimeInterval InterpretDateRange(string dateRangeExpression)
        {
            return InterpretDateRange(dateRangeExpression, TimeZoneInfo.Local, CultureInfo.CurrentCulture, DateTime.UtcNow);
        }

        public TimeInterval InterpretDateRange(string dateRangeExpression, TimeZoneInfo timeZone, CultureInfo culture, DateTime calculationDateUtc)
        {
            Match range = RangePattern.Match(dateRangeExpression ?? string.Empty);
            if (!range.Success)
            {
                throw new FormatException("Not a date range expression: '" + dateRangeExpression + "'.");
            }

            DateTime utc = DateTime.SpecifyKind(calculationDateUtc, DateTimeKind.Utc);
            return new TimeInterval(
                InterpretPoint(range.Groups[1].Value, utc, timeZone, culture),
                InterpretPoint(range.Groups[2].Value, utc, timeZone, culture),
                true, false);
        }

        private static DateTimeOffset InterpretPoint(string text, DateTime utc, TimeZoneInfo timeZone, CultureInfo culture)
        {
            DateTime local = TimeZoneInfo.ConvertTimeFromUtc(utc, timeZone);
            Match point = PointPattern.Match(text);
            if (!point.Success)
            {
                throw new FormatException("Not a point in time: '" + text + "'.");
            }
            if (point.Groups["now"].Success)
            {
                return TimeZoneInfo.ConvertTime(new DateTimeOffset(utc), timeZone);
            }

            int shift = point.Groups["relative"].Value.ToLowerInvariant() == "last" ? -1
                : point.Groups["relative"].Value.ToLowerInvariant() == "next" ? 1 : 0;
            DateTime start;
            switch (point.Groups["unit"].Value.ToLowerInvariant())
            {
                case "minute":
                    start = new DateTime(local.Year, local.Month, local.Day, local.Hour, local.Minute, 0).AddMinutes(shift);
                    break;
                case "hour":
                    start = new DateTime(local.Year, local.Month, local.Day, local.Hour, 0, 0).AddHours(shift);
                    break;
                case "day":
                    start = local.Date.AddDays(shift);
                    break;
                case "week":
                    int daysIntoWeek = ((int)local.DayOfWeek - (int)culture.DateTimeFormat.FirstDayOfWeek + 7) % 7;
                    start = local.Date.AddDays(-daysIntoWeek + (7 * shift));
                    break;
                case "month":
                    start = new DateTime(local.Year, local.Month, 1).AddMonths(shift);
                    break;
                default:
                    start = new DateTime(local.Year, 1, 1).AddYears(shift);
                    break;
            }
            return ToOffset(start, timeZone);
        }

        /// <summary>A local time of the zone with its offset; a time that a clock change skips is taken after the change.</summary>
        private static DateTimeOffset ToOffset(DateTime local, TimeZoneInfo timeZone)
        {
            local = DateTime.SpecifyKind(local, DateTimeKind.Unspecified);
            if (timeZone.IsInvalidTime(local))
            {
                local = local.AddHours(1);
            }
            return new DateTimeOffset(local, timeZone.GetUtcOffset(local));
        }
    }
}
