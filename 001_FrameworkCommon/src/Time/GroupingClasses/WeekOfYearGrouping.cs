/*
 * Groups readings by week of the year, pre-creating one numeric bin per possible week number and
 * naming each reading's bin with the week number from the culture's week rule and first day of
 * week.
 */
using System;
using System.Globalization;

namespace Framework.Common.Time.GroupingClasses
{
    public class WeekOfYearBins : GroupingBinsBase
    {
        public WeekOfYearBins(CultureInfo cultureInfo, IntervalType intervalType) : base(cultureInfo, intervalType)
        {
            if (cultureInfo == null)
                throw new ArgumentNullException("cultureInfo");

            int maxBin;
            // The FirstDay rule needs 54 bins because a year can start and end with partial weeks;
            // the other two rules stop at 53.
            switch (cultureInfo.DateTimeFormat.CalendarWeekRule)
            {
                case CalendarWeekRule.FirstDay:
                    maxBin = 54;    // if first day is used add an extra week that just has the last leftover days of the previous year
                    break;
                case CalendarWeekRule.FirstFullWeek:
                case CalendarWeekRule.FirstFourDayWeek:
                    maxBin = 53;
                    break;
                default:
                    throw new NotImplementedException();
            }

            CreateNumericBins(1, maxBin);
        }

        protected override string DetermineBinName(DateTimeOffset dateTimeOffset)
        {
            // Uses the offset's own clock time, DateTime, not its UTC time.
            return GetWeekNumber(dateTimeOffset.DateTime, CultureInfo).ToString(CultureInfo);
        }

        public static int GetWeekNumber(DateTime dateTime, CalendarWeekRule calendarWeekRule,
                                        DayOfWeek firstDayOfWeek)
        {
            // The week count comes from the calendar of the thread's current culture; only the
            // rule and first day come from the arguments.
            return CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(dateTime, calendarWeekRule, firstDayOfWeek);
        }

        public static int GetWeekNumber(DateTime dateTime, CultureInfo cultureInfo)
        {
            if (cultureInfo == null)
                throw new ArgumentNullException("cultureInfo");
            return GetWeekNumber(dateTime, cultureInfo.DateTimeFormat.CalendarWeekRule,
                                 cultureInfo.DateTimeFormat.FirstDayOfWeek);
        }
    }
}
