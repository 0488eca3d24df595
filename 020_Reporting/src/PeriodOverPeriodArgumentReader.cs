using ValreNex.Business.Time;
using ValreNex.Reporting.View.ViewArguments;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ValreNex.Reporting.View.Provider
{
    /// <summary>
    /// This class will parse out date ranges based on a given PeriodOverPeriodArgument. 
    /// </summary>
    public class PeriodOverPeriodArgumentReader
    {
        private readonly PeriodOverPeriodArgument m_Argument;

        private const int DAYS_IN_A_WEEK = 7;
        private const string c_CompIntervalCompPeriodComboInvalidException = "Invalid combination of Comparison Period and Comparison Interval.";

        private GregorianCalendar m_Calendar;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="argument">Argument representing a PeriodOverPeriod report</param>
        public PeriodOverPeriodArgumentReader(PeriodOverPeriodArgument argument)
        {
            if (argument == null)
            {
                throw new ArgumentNullException("argument");
            }

            // A reference to the caller's argument is kept, not a copy. The weekly custom path
            // changes its custom start dates.
            m_Argument = argument;
        }

        /// <summary>
        /// Gest the PeriodOverPeriodArgument of the reader.
        /// </summary>
        public PeriodOverPeriodArgument Argument
        {
            get
            {
                return m_Argument;
            }
        }

        /// <summary>
        /// Returns the localized GregorianCalendar used for week based calculations.
        /// </summary>
        public GregorianCalendar Calendar
        {
            get
            {
                // The calendar is created on first use and reused afterwards. Only the weekly
                // same-week-previous-year path needs it.
                if (m_Calendar == null)
                {
                    m_Calendar = new GregorianCalendar(GregorianCalendarTypes.Localized);
                }

                return m_Calendar;
            }
        }

        /// <summary>
        /// This will take the argument objects and convert it to a Business Layer.
        /// </summary>
        /// <returns></returns>
        public List<DateRangeArgument> GetDateRanges()
        {
            // Each builder puts the current period first, followed by earlier periods from nearest
            // to farthest. If NumberOfComparisons is zero or less, only the current period is
            // returned.
            List<IONDateRange> dateRanges = null;
            switch (Argument.ComparisonPeriod)
            {
                case PeriodOverPeriodArgument.ComparisonPeriodTypes.Daily:
                    dateRanges = BuildDailyDateRanges();
                    break;
                case PeriodOverPeriodArgument.ComparisonPeriodTypes.Weekly:
                    dateRanges = BuildWeeklyDateRanges();
                    break;
                case PeriodOverPeriodArgument.ComparisonPeriodTypes.Monthly:
                    dateRanges = BuildMonthlyDateRanges();
                    break;
                case PeriodOverPeriodArgument.ComparisonPeriodTypes.Yearly:
                    dateRanges = BuildYearlyDateRanges();
                    break;
                default:
                    // Any period type not listed ends here before any ranges are built.
                    throw new InvalidOperationException(
                        "The comparison period " +
                        Argument.ComparisonPeriod +
                        " is not supported.");
            }

            List<DateRangeArgument> venusDateRanges = ConvertDateRanges(dateRanges);
            return venusDateRanges;
        }

        /// <summary>
        /// This is a conversion method to change a list of IONDateRange over to DateRangeArgument
        /// </summary>
        /// <param name="ionDateRanges">List of IONDateRange to convert to DateRangeArgument</param>
        /// <returns></returns>
        private List<DateRangeArgument> ConvertDateRanges(List<IONDateRange> ionDateRanges)
        {
            // The output matches the input one to one and keeps the same order.
            List<DateRangeArgument> dateRangeArgs = new List<DateRangeArgument>(ionDateRanges.Count);

            foreach (IONDateRange ionDateRange in ionDateRanges)
            {
                DateRangeArgument dateRangeArg = new DateRangeArgument();
                // The ticks are wall-clock values in the selected zone, not UTC. The zone travels
                // with each range in the next two fields.
                dateRangeArg.StartDateTicks = ionDateRange.StartDate.Ticks;
                dateRangeArg.EndDateTicks = ionDateRange.EndDate.Ticks;
                dateRangeArg.SelectedTimeZone = Argument.SelectedTimeZone;
                dateRangeArg.CustomTimeZoneName = Argument.TimeZoneId;

                dateRangeArgs.Add(dateRangeArg);
            }

            return dateRangeArgs;
        }

        /// <summary>
        /// Returns a list of <see cref="IONDateRange"/> instances based on the
        /// PeriodOverPeriodArgument custom start dates and the given time span.
        /// </summary>
        /// <param name="timeSpan"></param>
        /// <returns></returns>
        private List<IONDateRange> GetCustomDateRanges(TimeSpan timeSpan)
        {
            List<IONDateRange> customRanges = new List<IONDateRange>();
            DateTime customStartDate1 = Argument.GetCustomStartDate1();
            customRanges.Add(GetDateRange(customStartDate1, timeSpan));

            DateTime customStartDate2 = Argument.GetCustomStartDate2();
            // When both custom dates are equal, only one range is returned, so the result holds
            // one or two ranges.
            if (!customStartDate1.Equals(customStartDate2))
            {
                customRanges.Add(GetDateRange(customStartDate2, timeSpan));
            }

            return customRanges;
        }

        /// <summary>
        /// Builds out a list of date ranges based on day comparisons requested.
        /// </summary>
        /// <returns></returns>
        private List<IONDateRange> BuildDailyDateRanges()
        {
            TimeSpan timeSpan = new TimeSpan(1, 0, 0, 0);
            DateTime todayStart = GetTodayInSelectedTimeZone();
            // Despite its name, this range covers today only, from local midnight to the next
            // midnight.
            IONDateRange thisWeek = new IONDateRange(todayStart, todayStart.Add(timeSpan));
            List<IONDateRange> dateRanges = new List<IONDateRange>();
            switch (Argument.ComparisonInterval)
            {
                case PeriodOverPeriodArgument.ComparisonIntervals.Custom:
                    dateRanges.AddRange(GetCustomDateRanges(timeSpan));
                    break;
                case PeriodOverPeriodArgument.ComparisonIntervals.PreviousDay:
                    // Comparison n starts n days before today.
                    dateRanges.Add(thisWeek);

                    for (int numComparisons = 1; numComparisons <= Argument.NumberOfComparisons; numComparisons++)
                    {
                        DateTime startDateTime = todayStart.Subtract(
                            new TimeSpan(numComparisons, 0, 0, 0));
                        DateTime endDateTime = startDateTime.Add(timeSpan);
                        dateRanges.Add(new IONDateRange(startDateTime, endDateTime));
                    }

                    break;
                case PeriodOverPeriodArgument.ComparisonIntervals.SameDayPreviousWeek:
                    dateRanges.Add(thisWeek);

                    for (int numComparisons = 1; numComparisons <= Argument.NumberOfComparisons; numComparisons++)
                    {
                        // Comparison n starts 7 × n days earlier, on the same weekday.
                        DateTime startDateTime = thisWeek.StartDate.Subtract(
                            new TimeSpan(DAYS_IN_A_WEEK * numComparisons, 0, 0, 0));
                        DateTime endDateTime = startDateTime.Add(timeSpan);
                        dateRanges.Add(new IONDateRange(startDateTime, endDateTime));
                    }

                    break;
                case PeriodOverPeriodArgument.ComparisonIntervals.SameDayPreviousMonth:
                    dateRanges.Add(thisWeek);

                    for (int numComparisons = 1; numComparisons <= Argument.NumberOfComparisons; numComparisons++)
                    {
                        // Each offset is taken from today, not chained month to month. AddMonths
                        // clamps to the last valid day, so the 31st minus one month gives the 28th
                        // or 29th of February.
                        DateTime startDateTime = thisWeek.StartDate.AddMonths(-numComparisons);
                        DateTime endDateTime = startDateTime.Add(timeSpan);
                        dateRanges.Add(new IONDateRange(startDateTime, endDateTime));
                    }

                    break;

                default:
                    // This is thrown for an interval that does not belong to the daily period,
                    // such as PreviousWeek.
                    throw new NotImplementedException(c_CompIntervalCompPeriodComboInvalidException);
            }

            return dateRanges;
        }

        /// <summary>
        /// Builds out a list of date ranges based on week comparisons requested.
        /// </summary>
        /// <returns></returns>
        private List<IONDateRange> BuildWeeklyDateRanges()
        {
            TimeSpan timeSpan = new TimeSpan(DAYS_IN_A_WEEK, 0, 0, 0);
            // Only StartDate is used from here. The end is set again as start plus seven days.
            IONDateRange todayStart = new IONDateRange(RelativeDateTime.ThisWeek, Argument.TimeZoneId);
            IONDateRange thisWeek = GetDateRange(todayStart.StartDate, timeSpan);
            List<IONDateRange> dateRanges = new List<IONDateRange>();
            switch (Argument.ComparisonInterval)
            {
                case PeriodOverPeriodArgument.ComparisonIntervals.Custom:
                    // This must run before GetCustomDateRanges, which reads the custom dates back
                    // from Argument. Both dates are moved onto the same weekday as thisWeek's
                    // start. Two dates in the same week then become equal and give a single range.
                    AdjustCustomDatesToWeekStartTimes(thisWeek.StartDate.DayOfWeek);
                    dateRanges.AddRange(GetCustomDateRanges(timeSpan));
                    break;
                case PeriodOverPeriodArgument.ComparisonIntervals.PreviousWeek:
                    dateRanges.Add(thisWeek);
                    for (int numComparisons = 1; numComparisons <= Argument.NumberOfComparisons; numComparisons++)
                    {
                        DateTime startDateTime = thisWeek.StartDate.Subtract(
                            new TimeSpan(DAYS_IN_A_WEEK * numComparisons, 0, 0, 0));
                        DateTime endDateTime = startDateTime.Add(timeSpan);
                        dateRanges.Add(new IONDateRange(startDateTime, endDateTime));
                    }

                    break;
                case PeriodOverPeriodArgument.ComparisonIntervals.FourWeeksPrior:
                    dateRanges.Add(thisWeek);
                    // Each pass starts from the previous pass's result rather than from thisWeek,
                    // so any extra week taken earlier carries into every later range. For example,
                    // a week starting 29 January goes back 28 days to 1 January, which is still
                    // January, so it moves one more week to 25 December. The next pass then goes
                    // back 28 days from 25 December to 27 November.
                    DateTime tempStartDate = thisWeek.StartDate;

                    for (int numComparisons = 1; numComparisons <= Argument.NumberOfComparisons; numComparisons++)
                    {
                        // This is okay because DateTime.Subtract returns a new DateTime and does not modify the
                        // instance the method is called on.
                        DateTime proposedStartDateTime = tempStartDate.Subtract(new TimeSpan(28, 0, 0, 0));

                        // If the proposed start date lands in the same month as the original start date then move
                        // proposed start date back another week. This will fix the problem when we are already 4 weeks
                        // into a month.
                        if (proposedStartDateTime.Month == tempStartDate.Month)
                        {
                            // timeSpan is seven days here, so this steps back exactly one week.
                            proposedStartDateTime = proposedStartDateTime.Subtract(timeSpan);
                        }

                        // set the temp start date to this iteration start date.
                        tempStartDate = proposedStartDateTime;
                        DateTime endDateTime = tempStartDate.Add(timeSpan);
                        dateRanges.Add(new IONDateRange(tempStartDate, endDateTime));
                    }
                    break;
                case PeriodOverPeriodArgument.ComparisonIntervals.SameWeekPreviousYear:
                    dateRanges.Add(thisWeek);

                    for (int numComparisons = 1; numComparisons <= Argument.NumberOfComparisons; numComparisons++)
                    {
                        // Week 1 is the week that contains 1 January, counted with weeks starting
                        // on this week's own weekday. This matches GetStartOfFirstWeekOfYear, so
                        // week N maps to N-1 whole weeks after that start. The value is the same
                        // on every pass.
                        int weekNumber = Calendar.GetWeekOfYear(thisWeek.StartDate, CalendarWeekRule.FirstDay, thisWeek.StartDate.DayOfWeek);
                        DateTime beginningOfPreviousYear = GetStartOfFirstWeekOfYear(thisWeek.StartDate.Year - numComparisons, thisWeek.StartDate.DayOfWeek);

                        DateTime proposedWeekStartDateTime = AddWeeks(beginningOfPreviousYear, weekNumber - 1);
                        DateTime proposedWeekEndDateTime = proposedWeekStartDateTime.Add(timeSpan);
                        dateRanges.Add(new IONDateRange(proposedWeekStartDateTime, proposedWeekEndDateTime));
                    }

                    break;
                default:
                    throw new NotImplementedException(c_CompIntervalCompPeriodComboInvalidException);
            }

            return dateRanges;
        }

        /// <summary>
        /// Builds out a list of date ranges based on month comparisons requested.
        /// </summary>
        /// <returns></returns>
        private List<IONDateRange> BuildMonthlyDateRanges()
        {
            DateTime thisMonthStart = GetTodayInSelectedTimeZone();
            int thisMonth = thisMonthStart.Month;
            int thisYear = thisMonthStart.Year;
            IONDateRange thisMonthDateRange = CreateMonthlyDateRange(thisYear, thisMonth);

            List<IONDateRange> dateRanges = new List<IONDateRange>();
            switch (Argument.ComparisonInterval)
            {
                case PeriodOverPeriodArgument.ComparisonIntervals.Custom:
                    DateTime customStartDate1 = Argument.GetCustomStartDate1();
                    // Each custom date is widened to the whole calendar month that contains it.
                    dateRanges.Add(CreateMonthlyDateRange(customStartDate1.Year, customStartDate1.Month));
                    DateTime customStartDate2 = Argument.GetCustomStartDate2();
                    if (!customStartDate1.Equals(customStartDate2))
                    {
                        dateRanges.Add(CreateMonthlyDateRange(customStartDate2.Year, customStartDate2.Month));
                    }

                    break;
                case PeriodOverPeriodArgument.ComparisonIntervals.PreviousMonth:

                    dateRanges.Add(thisMonthDateRange);

                    for (int numComparison = 1; numComparison <= Argument.NumberOfComparisons; numComparison++)
                    {
                        // This starts from the 1st of the month, so AddMonths never clamps and
                        // December rolls back into the previous year.
                        DateTime newDateTime = thisMonthDateRange.StartDate.AddMonths(-numComparison);
                        dateRanges.Add(CreateMonthlyDateRange(newDateTime.Year, newDateTime.Month));
                    }
                    break;
                case PeriodOverPeriodArgument.ComparisonIntervals.SameMonthPreviousYear:
                    dateRanges.Add(thisMonthDateRange);

                    for (int numComparison = 1; numComparison <= Argument.NumberOfComparisons; numComparison++)
                    {
                        DateTime newDateTime = thisMonthDateRange.StartDate.AddYears(-numComparison);
                        dateRanges.Add(CreateMonthlyDateRange(newDateTime.Year, newDateTime.Month));
                    }
                    break;
                default:
                    throw new NotImplementedException(c_CompIntervalCompPeriodComboInvalidException);
            }

            return dateRanges;
        }

        /// <summary>
        /// Builds out a list of date ranges based on year comparisons requested.
        /// </summary>
        /// <returns></returns>
        private List<IONDateRange> BuildYearlyDateRanges()
        {
            DateTime thisYearStart = GetTodayInSelectedTimeZone();
            IONDateRange thisYearStartDateRange = CreateYearlyDateRange(thisYearStart.Year);

            List<IONDateRange> dateRanges = new List<IONDateRange>();
            switch (Argument.ComparisonInterval)
            {
                case PeriodOverPeriodArgument.ComparisonIntervals.Custom:
                    DateTime customStartDate1 = Argument.GetCustomStartDate1();
                    dateRanges.Add(CreateYearlyDateRange(customStartDate1.Year));
                    DateTime customStartDate2 = Argument.GetCustomStartDate2();
                    if (!customStartDate1.Equals(customStartDate2))
                    {
                        dateRanges.Add(CreateYearlyDateRange(customStartDate2.Year));
                    }

                    break;
                case PeriodOverPeriodArgument.ComparisonIntervals.PreviousYear:
                    dateRanges.Add(thisYearStartDateRange);

                    for (int numComparison = 1; numComparison <= Argument.NumberOfComparisons; numComparison++)
                    {
                        // Each range runs from 1 January to 1 January of the following year.
                        dateRanges.Add(CreateYearlyDateRange(thisYearStartDateRange.StartDate.Year - numComparison));
                    }

                    break;
                default:
                    throw new NotImplementedException(c_CompIntervalCompPeriodComboInvalidException);
            }

            return dateRanges;
        }

        /// <summary>
        /// Creates a monthly IONDateRange to be used.
        /// </summary>
        /// <param name="thisYear">Year to create IONDateRange with</param>
        /// <param name="thisMonth">Month to create IONDateRange with</param>
        /// <returns>IONDateRange of a whole month</returns>
        private static IONDateRange CreateMonthlyDateRange(int thisYear, int thisMonth)
        {
            // Day 1 is valid in every month. The end is the first of the next month, so a December
            // range ends on 1 January of the next year.
            DateTime monthStartDateTime = new DateTime(thisYear, thisMonth, 1);
            DateTime monthEndDateTime = monthStartDateTime.AddMonths(1);
            IONDateRange dateRange = new IONDateRange(monthStartDateTime, monthEndDateTime);
            return dateRange;
        }

        /// <summary>
        /// Creates a yearly IONDateRange to be used.
        /// </summary>
        /// <param name="year">Year to create IONDateRange with</param>
        /// <returns>IONDateRange of a whole year</returns>
        private static IONDateRange CreateYearlyDateRange(int year)
        {
            int firstOfNextYear = year + 1;
            IONDateRange dateRange = new IONDateRange(new DateTime(year, 1, 1), new DateTime(firstOfNextYear, 1, 1));
            return dateRange;
        }

        /// <summary>
        /// Returns the DateTime of the first day-of-week before or on Jan 1 of the given year.
        /// </summary>
        /// <param name="year">Year to find what the first day of the week is</param>
        /// <param name="firstDayOfWeek">Day of the week to start on</param>
        /// <returns></returns>
        private static DateTime GetStartOfFirstWeekOfYear(int year, DayOfWeek firstDayOfWeek)
        {
            DateTime firstOfYear = new DateTime(year, 1, 1);
            // This gives the number of days from the week's first weekday back to 1 January, from
            // 0 to 6. For example, if 1 January is a Wednesday (3) and weeks start on Monday (1),
            // (3 - 1 + 7) % 7 = 2. If 1 January is a Sunday (0), (0 - 1 + 7) % 7 = 6.
            int daysBack = ((int)firstOfYear.DayOfWeek - (int)firstDayOfWeek + DAYS_IN_A_WEEK) % DAYS_IN_A_WEEK;
            DateTime ret = firstOfYear.Subtract(new TimeSpan(daysBack, 0, 0, 0));
            return ret;
        }

        /// <summary>
        /// Adds the given number of weeks to a date.
        /// </summary>
        /// <param name="startDate">Start date of Week</param>
        /// <param name="weeksToAdd">How many weeks to add to the start since we do not know when the start is</param>
        /// <returns></returns>
        private static DateTime AddWeeks(DateTime startDate, int weeksToAdd)
        {
            return startDate.Add(new TimeSpan(weeksToAdd * DAYS_IN_A_WEEK, 0, 0, 0));
        }

        /// <summary>
        /// Creates an IONDateRange starting at the given date and lasting the given time span.
        /// </summary>
        /// <param name="startDateTime">Start of the range</param>
        /// <param name="timeSpan">Length of the range</param>
        /// <returns></returns>
        private static IONDateRange GetDateRange(DateTime startDateTime, TimeSpan timeSpan)
        {
            return new IONDateRange(startDateTime, startDateTime.Add(timeSpan));
        }

        /// <summary>
        /// Takes custom dates in PeriodOverPeriodArgument and recalculates them to be
        /// based on the first day of the week.
        /// </summary>
        /// <param name="firstDayOfWeek"></param>
        private void AdjustCustomDatesToWeekStartTimes(DayOfWeek firstDayOfWeek)
        {
            DateTime customStartDate = Argument.GetCustomStartDate1();
            customStartDate = AdjustDateToStartOfWeek(customStartDate, firstDayOfWeek);
            // This writes back into the caller's argument object, so the caller sees the adjusted
            // ticks after GetDateRanges returns. Running it again changes nothing, because the
            // dates are already on the week's first day.
            Argument.CustomStartDate1Ticks = customStartDate.Ticks;

            customStartDate = Argument.GetCustomStartDate2();
            customStartDate = AdjustDateToStartOfWeek(customStartDate, firstDayOfWeek);
            Argument.CustomStartDate2Ticks = customStartDate.Ticks;
        }

        /// <summary>
        /// Based on the given DayOfWeek that is considered the first day of the week,
        /// walk back the given date before/on that first day of the week.
        /// </summary>
        /// <param name="custom"></param>
        /// <param name="firstDayOfWeek"></param>
        /// <returns></returns>
        private static DateTime AdjustDateToStartOfWeek(DateTime custom, DayOfWeek firstDayOfWeek)
        {
            // This walks back at most six days and keeps the time of day unchanged.
            while (custom.DayOfWeek != firstDayOfWeek)
            {
                custom = custom.AddDays(-1);
            }

            return custom;
        }

        /// <summary>
        /// Remember that the API should not be returning times in UTC. Everything is localized to the customer
        /// Gets the current day according to the selected time zone in the venus date range argument
        /// </summary>
        /// <returns>A new date range being only the day of today</returns>
        private DateTime GetTodayInSelectedTimeZone()
        {
            // first find out the beginning of today in the proper time zone. That should be the staring
            // point for all our comparisions.
            DateTime utcNow = DateTime.UtcNow;
            // The zone is chosen from the same SelectedTimeZone and TimeZoneId pair that
            // ConvertDateRanges attaches to each range.
            TimeZoneInfo timeZoneInfo = DateRangeArgument.GetTimeZoneInfo(Argument.SelectedTimeZone, Argument.TimeZoneId);

            // Grab the date according to the time zone of now day only. This means that the date will be midnight of the day we are asking fopr in the local time
            DateTime todayStart = TimeZoneInfo.ConvertTimeFromUtc(utcNow, timeZoneInfo).Date;
            // Date removes the time of day, giving midnight in the selected zone as a wall-clock
            // value, not a UTC instant.
            return todayStart;
        }
    }
}
