using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Framework.Common.Factory;
using Framework.Common.Time.GroupingClasses;
using Framework.Interfaces.CommonDataStructures;
using Framework.Interfaces.Time;

namespace Framework.Common.Time
{
    /// <summary>
    /// Utility functions for specific culture.
    /// </summary>
    public static class DateTimeFormat
    {
        /// <summary>
        /// The five-, ten- and fifteen-minute groupings share the hour-of-day label, because the
        /// short time pattern includes minutes (e.g. "2:15 PM" in en-US). Unlisted groupings throw
        /// NotImplementedException.
        /// </summary>
        public static Func<CultureInfo, DateTimeOffset, String> GetLabelDelegate(Grouping grouping)
        {
            switch (grouping)
            {
                case Grouping.ByDayOfWeek:
                    return GetDayOfWeekLabel;
                case Grouping.ByDayOfMonth:
                    return GetDayOfMonthLabel;
                case Grouping.ByMonthOfYear:
                    return GetMonthOfYearLabel;
                case Grouping.ByYear:
                    return GetYearLabel;
                case Grouping.ByWeekOfYear:
                    return GetWeekOfYearLabel;
                case Grouping.ByAbsoluteDayOfMonth:
                    return GetAbsoluteDayOfMonthLabel;
                case Grouping.FiveMinute:
                case Grouping.TenMinute:
                case Grouping.FifteenMinute:
                case Grouping.ByHourOfDay:
                    return GetHourOfDayLabel;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Gets the short time standard format.
        /// </summary>
        /// <param name="culture">
        /// Culture to use in format request.
        /// </param>
        /// <returns>
        /// The short time format
        /// </returns>
        public static string GetHourOfDayLabel(CultureInfo culture, DateTimeOffset dateTime)
        {
            // Every label method treats a null culture as the current culture.
            if (culture == null)
            {
                culture = CultureInfo.CurrentCulture;
            }
            // Custom formatting of a DateTimeOffset uses its own clock time. The offset is not
            // converted to local time.
            return dateTime.ToString(culture.DateTimeFormat.ShortTimePattern, culture);
        }

        /// <summary>
        /// Gets the day of week standard format.
        /// </summary>
        /// <param name="culture">
        /// Culture to use in format request.
        /// </param>
        /// <returns>
        /// The day of week standard format.
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1011:ConsiderPassingBaseTypesAsParameters")]
        public static string GetDayOfWeekLabel(CultureInfo culture, DateTimeOffset dateTime)
        {
            if (culture == null)
            {
                culture = CultureInfo.CurrentCulture;
            }
            // "ddd" gives the culture's abbreviated day name, e.g. "Mon" in en-US.
            return dateTime.ToString("ddd", culture);
        }

        /// <summary>
        /// Gets the day of month standard format.
        /// </summary>
        /// <param name="culture">
        /// Culture to use in format request.
        /// </param>
        /// <returns>
        /// The day of month standard format.
        /// </returns>
        public static string GetDayOfMonthLabel(CultureInfo culture, DateTimeOffset dateTime)
        {
            if (culture == null)
            {
                culture = CultureInfo.CurrentCulture;
            }
            var format = culture.DateTimeFormat.MonthDayPattern;
            // Shortens the month name in the culture's month-day pattern, e.g. en-US "MMMM d"
            // becomes "MMM d" and yields "Jan 5". A pattern without "MMMM" is left unchanged.
            format = format.Replace("MMMM", "MMM");
            
            return dateTime.ToString(format, culture);
        }

        /// <summary>
        /// Gets the day of month standard format.
        /// </summary>
        /// <param name="culture">
        /// Culture to use in format request.
        /// </param>
        /// <returns>
        /// The day of month standard format.
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1011:ConsiderPassingBaseTypesAsParameters")]
        public static string GetAbsoluteDayOfMonthLabel(CultureInfo culture, DateTimeOffset dateTime)
        {
            if (culture == null)
            {
                culture = CultureInfo.CurrentCulture;
            }
            // Only the two-digit day number is kept, without the month, e.g. day 5 gives "05".
            return dateTime.ToString("dd", culture);
        }

        /// <summary>
        /// Gets the month of the year standard format.
        /// </summary>
        /// <param name="culture">
        /// Culture to use in format request.
        /// </param>
        /// <returns>      
        /// The month of the year standard format.
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1011:ConsiderPassingBaseTypesAsParameters")]
        public static string GetMonthOfYearLabel(CultureInfo culture, DateTimeOffset dateTime)
        {
            if (culture == null)
            {
                culture = CultureInfo.CurrentCulture;
            }
            // "MMM" gives the culture's abbreviated month name, e.g. "Jan" in en-US.
            return dateTime.ToString("MMM", culture);
        }

        /// <summary>
        /// Gets the week of the year standard format.
        /// </summary>
        /// <param name="culture">
        /// Culture to use in format request.
        /// </param>
        /// <returns>      
        /// The week of the year standard format.
        /// </returns>
        public static string GetWeekOfYearLabel(CultureInfo culture, DateTimeOffset dateTime)
        {
            if (culture == null)
            {
                culture = CultureInfo.CurrentCulture;
            }
            // dateTime.DateTime keeps the clock time and drops the offset. "D2" pads the week
            // number to two digits, e.g. week 5 gives "05".
            return WeekOfYearBins.GetWeekNumber(dateTime.DateTime, culture).ToString("D2", culture);
        }

        /// <summary>
        /// Gets the yearly standard format.
        /// </summary>
        /// <param name="culture">
        /// Culture to use in format request.
        /// </param>
        /// <returns>      
        /// The yearly standard format.
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1011:ConsiderPassingBaseTypesAsParameters")]
        public static string GetYearLabel(CultureInfo culture, DateTimeOffset dateTime)
        {
            if (culture == null)
            {
                culture = CultureInfo.CurrentCulture;
            }

            // "yyyy" always yields at least four digits, padding shorter years with leading zeros.
            return dateTime.ToString("yyyy", culture);
        }

    }
}
