using System;
using System.Globalization;

namespace Framework.Common.Time.GroupingClasses
{
    public class WeekOfMonthBins : GroupingBinsBase
    {
        public WeekOfMonthBins(CultureInfo cultureInfo, IntervalType intervalType) : base(cultureInfo, intervalType)
        {
            int maxBin;
            if (cultureInfo == null)
                throw new ArgumentNullException("cultureInfo");

            // Under FirstDay a partial first week counts as week 1, so a 31-day month starting on
            // the last day of the week spans 6 weeks. The other two rules start week 1 later and
            // reach at most 5.
            switch (cultureInfo.DateTimeFormat.CalendarWeekRule)
            {
                case CalendarWeekRule.FirstDay:
                    maxBin = 6;
                    break;
                case CalendarWeekRule.FirstFullWeek:
                case CalendarWeekRule.FirstFourDayWeek:
                    maxBin = 5;
                    break;
                default:
                    throw new NotImplementedException();
            }

            CreateNumericBins(1, maxBin);
        }

        protected override string DetermineBinName(DateTimeOffset dateTimeOffset)
        {
            // Uses the offset's own wall-clock DateTime, not UTC.
            return GetWeekNumber(dateTimeOffset.DateTime, CultureInfo.DateTimeFormat.CalendarWeekRule,
                                 CultureInfo.DateTimeFormat.FirstDayOfWeek).ToString(CultureInfo);
        }

        public static int GetWeekNumber(DateTime dateTime, CalendarWeekRule calendarWeekRule,
                                        DayOfWeek firstDayOfWeek)
        {
            switch (calendarWeekRule)
            {
                case CalendarWeekRule.FirstDay:
                    return GetWeekNumberForFirstDay(dateTime, firstDayOfWeek);
                case CalendarWeekRule.FirstFourDayWeek:
                    return GetWeekNumberForFirstFourDayWeek(dateTime, firstDayOfWeek);
                case CalendarWeekRule.FirstFullWeek:
                    return GetWeekNumberForFirstFullWeek(dateTime, firstDayOfWeek);
                default:
                    throw new NotImplementedException();
            }
        }

        public static int GetWeekNumber(DateTime dateTime, CultureInfo cultureInfo)
        {
            if (cultureInfo == null)
                throw new ArgumentNullException("cultureInfo");

            return GetWeekNumber(dateTime, cultureInfo.DateTimeFormat.CalendarWeekRule,
                                 cultureInfo.DateTimeFormat.FirstDayOfWeek);
        }

        /// <summary>
        /// Week 1 starts on the 1st. The date is moved to the last day of its week, then whole
        /// weeks since the 1st are counted. Sunday-first, a month starting Wednesday: the 5th moves
        /// to the 11th, and 10 / 7 + 1 = 2.
        /// </summary>
        private static int GetWeekNumberForFirstDay(DateTime dateTime, DayOfWeek firstDayOfWeek)
        {
            DateTime firstDateOfFirstWeek = new DateTime(dateTime.Year, dateTime.Month, 1);

            while (dateTime.Date.AddDays(1).DayOfWeek != firstDayOfWeek)
            {
                dateTime = dateTime.AddDays(1);
            }
            
            // find the week number by calculating the number of days past from the first day of the first week
            return dateTime.Subtract(firstDateOfFirstWeek).Days / 7 + 1;
        }

        /// <summary>
        /// Week 1 is the week holding at least four days of the month. It starts on the first
        /// firstDayOfWeek on or after the 1st, stepped back 7 days when that falls after the 4th,
        /// possibly into the previous month.
        /// </summary>
        private static int GetWeekNumberForFirstFourDayWeek(DateTime dateTime, DayOfWeek firstDayOfWeek)
        {
            DateTime startOfFirstWeek = new DateTime(dateTime.Year, dateTime.Month, 1);

            while (startOfFirstWeek.DayOfWeek != firstDayOfWeek) // until the first day of this month that starts the week... (day of week of that day is this month's first day of the week)
            {
                startOfFirstWeek = startOfFirstWeek.AddDays(1);
            }
            if (startOfFirstWeek.Day > 4) // if the first of the week belongs to the last month, subtract back to that day (first day of first workweek)
            {
                startOfFirstWeek = startOfFirstWeek.AddDays(-7);
            }

            // Days before week 1 are counted from the previous month's week 1. Monday-first, if
            // this month starts Friday and the previous one started Thursday, the 2nd gives 33 / 7
            // + 1 = 5.
            if (dateTime < startOfFirstWeek)
            {
                startOfFirstWeek = (new DateTime(dateTime.Year, dateTime.Month, 1)).AddMonths(-1);  // first get last month

                while (startOfFirstWeek.DayOfWeek != firstDayOfWeek) // get start day
                {
                    startOfFirstWeek = startOfFirstWeek.AddDays(1);
                }
                if (startOfFirstWeek.Day > 4) // if first day of week goes to next month, go back to first week
                {
                    startOfFirstWeek = startOfFirstWeek.AddDays(-7);
                }
            }

            return dateTime.Subtract(startOfFirstWeek).Days / 7 + 1;
        }

        /// <summary>
        /// Week 1 starts on the first firstDayOfWeek on or after the 1st. Earlier days are counted
        /// from the previous month's first full week.
        /// </summary>
        private static int GetWeekNumberForFirstFullWeek(DateTime dateTime, DayOfWeek firstDayOfWeek)
        {
            DateTime startOfFirstWeek = new DateTime(dateTime.Year, dateTime.Month, 1);

            while (startOfFirstWeek.DayOfWeek != firstDayOfWeek) // until the first day of this month that starts the week... (day of week of that day is this month's first day of the week)
            {
                startOfFirstWeek = startOfFirstWeek.AddDays(1);
            }

            if (dateTime < startOfFirstWeek)
            {
                startOfFirstWeek = (new DateTime(dateTime.Year, dateTime.Month, 1)).AddMonths(-1);  // first get last month

                while (startOfFirstWeek.DayOfWeek != firstDayOfWeek) // get start day
                {
                    startOfFirstWeek = startOfFirstWeek.AddDays(1);
                }
            }

            return dateTime.Subtract(startOfFirstWeek).Days / 7 + 1;
        }
    }
}
