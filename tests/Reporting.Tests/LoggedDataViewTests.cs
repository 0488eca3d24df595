/*
 * Checks the logged-data views end to end. Each test stores logged points through the static View
 * helpers, runs one provider with named arguments, and compares the returned table and messages
 * with expected text. The constructor clears the store and registers the two sources and the power
 * and voltage measurements before every test, so each test adds only its own points. Points are
 * logged in UTC and read back in the report's zone, New York unless a range names another, so the
 * expected timestamps are local. The period-over-period range test builds its expected dates from
 * today's UTC date at run time.
 */
using System;
using System.Globalization;
using System.Linq;
using IonDataApi;
using ValreNex.Reporting.View.Provider;
using ValreNex.Reporting.View.ViewArguments;
using Xunit;
using static Reporting.Tests.View;

namespace Reporting.Tests
{
    /// <summary>The views of logged data: tabular and 100 ms data, period over period and energy by shift.</summary>
    [Collection(ReportingCollection.Name)]
    public sealed class LoggedDataViewTests
    {
        // 2026-01-12 00:00 in New York (EST, UTC-5)
        private static readonly DateTime Midnight = new DateTime(2026, 1, 12, 5, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// xUnit builds a new instance for every test, so this runs before each one. The collection
        /// attribute runs the tests of the collection one at a time, so one test's Clear cannot run
        /// during another test.
        /// </summary>
        public LoggedDataViewTests()
        {
            DataStore.Clear();
            Source(1, "Main");
            Source(2, "Feeder");
            Measurement(10, "Active Power", "kW");
            Measurement(11, "Voltage", "V");
        }

        /// <summary>
        /// One local day, midnight to midnight. With no zone named, the tests below expect New
        /// York, so the range covers 05:00 UTC on the 12th to 05:00 UTC on the 13th.
        /// </summary>
        private static DateRangeArgument Day12 => Range(new DateTime(2026, 1, 12), new DateTime(2026, 1, 13));

        [Fact]
        public void TabularData_GivesEachLoggedPointOfTheSourcesAndMeasurementsInTheRange_NamedAndInReportTime()
        {
            // 05:00 UTC is shown as local midnight, so the expected timestamp is the date alone.
            Logged(1, 10, Midnight, 100);
            Logged(1, 10, Midnight.AddMinutes(15), 110);
            Logged(1, 11, Midnight, 230);
            Logged(2, 10, Midnight, 50);
            Logged(2, 10, Midnight.AddMinutes(-15), 40); // the day before, in New York

            // Each tuple names a view argument and its value. The two sources and two measurements
            // give four pairs, and only three of them have data.
            var result = Run(new TabularDataViewProvider(), ("MultipleSources", Sources(1, 2)), ("MultipleMeasurements", Measurements(10, 11)), ("DateRange", Day12));

            // Rows come grouped by source, then measurement, then time. The Feeder point at 23:45
            // on the day before falls outside the range and does not appear.
            Assert.Equal("Main Active Power kW 2026-01-12 100|Main Active Power kW 2026-01-12 00:15 110|Main Voltage V 2026-01-12 230|Feeder Active Power kW 2026-01-12 50",
                result.Rows("SourceName", "MeasurementName", "MeasurementUnitName", "Timestamp", "Value"));
            // The report zone comes back on the rows as an IANA key.
            Assert.Equal("America/New_York", result.Table.Rows[0]["TimeZoneKey"]);
            // the feeder logged no voltage
            Assert.Equal("No data was found for source 'Feeder' and measurement 'Voltage'.", Assert.Single(result.Messages).Description);
        }

        /// <summary>
        /// Two records share the first timestamp. Without duplicates the view keeps the first (100)
        /// and drops 101. With duplicates all three come back in logged order.
        /// </summary>
        [Theory]
        [InlineData(false, "100 110")]
        [InlineData(true, "100 101 110")]
        public void TabularData_KeepsARepeatedRecord_OnlyWhenDuplicatesAreIncluded(bool includeDuplicates, string values)
        {
            Logged(1, 10, Midnight, 100);
            Logged(1, 10, Midnight, 101);
            Logged(1, 10, Midnight.AddMinutes(15), 110);

            var result = Run(new TabularDataViewProvider(), ("MultipleSources", Sources(1)), ("MultipleMeasurements", Measurements(10)), ("DateRange", Day12),
                ("IncludeDuplicates", includeDuplicates));

            // Joins the Value of each row with spaces, so the order of the rows is part of the
            // check.
            Assert.Equal(values, string.Join(" ", result.Table.Rows.Cast<System.Data.DataRow>().Select(r => Text(r["Value"]))));
        }

        /// <summary>
        /// The spring-forward day has 23 local hours. Points at 00:00, 00:15 and 00:45 local leave
        /// gaps of 15 and 30 minutes, which the view flags as irregular, and the offset change
        /// within the day adds a second message.
        /// </summary>
        [Fact]
        public void TabularData_Warns_OfIrregularIntervals_AndTellsOfADaylightSavingChangeInTheRange()
        {
            // New York springs forward on 2026-03-08
            var start = new DateTime(2026, 3, 8, 5, 0, 0, DateTimeKind.Utc);
            // No point is logged at 00:30, which breaks the 15-minute spacing.
            foreach (int minutes in new[] { 0, 15, 45 })
            {
                Logged(1, 10, start.AddMinutes(minutes), minutes);
            }

            var result = Run(new TabularDataViewProvider(), ("MultipleSources", Sources(1)), ("MultipleMeasurements", Measurements(10)),
                ("DateRange", Range(new DateTime(2026, 3, 8), new DateTime(2026, 3, 9))));

            // The ids must come in this order and be the only two.
            Assert.Equal(new[] { "IRREGULARINTERVALDATA", "DSTTRANSITION" }, result.MessageIds);
            Assert.Equal("The data of source 'Main' and measurement 'Active Power' is not logged at a regular interval.", result.Messages[0].Description);
        }

        /// <summary>
        /// Unlike tabular data, this view keeps both identical 200 ms records. The fraction of a
        /// second has its own column, and the timestamp shows only the date because its whole
        /// seconds are local midnight.
        /// </summary>
        [Fact]
        public void HundredMs_KeepsEveryRecord_WithItsFractionOfASecond()
        {
            Logged(1, 11, Midnight.AddMilliseconds(100), 230.1);
            Logged(1, 11, Midnight.AddMilliseconds(200), 230.2);
            Logged(1, 11, Midnight.AddMilliseconds(200), 230.2);

            var result = Run(new HundredMsViewProvider(), ("MultipleSources", Sources(1)), ("MultipleMeasurements", Measurements(11)), ("DateRange", Day12));

            Assert.Equal("Main Voltage 2026-01-12 0.1 230.1|Main Voltage 2026-01-12 0.2 230.2|Main Voltage 2026-01-12 0.2 230.2",
                result.Rows("SourceName", "MeasurementName", "Timestamp", "FractionOfASecond", "Value"));
        }

        /// <summary>
        /// Register readings become intervals, each the difference from the reading before and
        /// stamped at its end. On the 12th: 1010-1000 = 10 at 01:00 and 1030-1010 = 20 at 02:00. On
        /// the 5th: 505-500 = 5 at 01:00. The first reading of each day gives no row of its own.
        /// </summary>
        [Fact]
        public void PeriodOverPeriod_GivesTheMeasurementOverEachComparisonRange_AsIntervalsOfItsRegister()
        {
            // Marked cumulative, so its values are read as a register and differenced rather than
            // taken as they are.
            Measurement(30, "kWh del", "kWh", cumulative: true);
            // register readings on the 12th and the 5th (an hour's energy each), and on the 8th, which is not compared
            Logged(1, 30, Midnight, 1000);
            Logged(1, 30, Midnight.AddHours(1), 1010);
            Logged(1, 30, Midnight.AddHours(2), 1030);
            Logged(1, 30, Midnight.AddDays(-7), 500);
            Logged(1, 30, Midnight.AddDays(-7).AddHours(1), 505);
            // Falls on the 8th, outside both compared days, so no row comes from it.
            Logged(1, 30, Midnight.AddDays(-4).AddHours(1), 700);
            // With the Custom interval, the two custom start ticks choose the compared days, each
            // one Daily period long, and values are rolled up hourly in the given zone.
            var period = new PeriodOverPeriodArgument
            {
                ComparisonPeriod = PeriodOverPeriodArgument.ComparisonPeriodTypes.Daily,
                ComparisonInterval = PeriodOverPeriodArgument.ComparisonIntervals.Custom,
                CustomStartDate1Ticks = new DateTime(2026, 1, 12).Ticks,
                CustomStartDate2Ticks = new DateTime(2026, 1, 5).Ticks,
                RollupPeriod = "Hourly",
                SelectedTimeZone = DateRangeArgument.TimeZoneType.Custom,
                TimeZoneId = Eastern
            };

            // This view takes a single measurement, under the SingleMeasurement name.
            var result = Run(new PeriodOverPeriodViewProvider(), ("MultipleSources", Sources(1)), ("SingleMeasurement", Measurements(30)), ("PeriodOverPeriod", period));

            // The rows of the first custom date come before those of the second; PeriodType and
            // IntervalType echo the period and the rollup.
            Assert.Equal("Main kWh del 2026-01-12 01:00 10 Daily Hourly|Main kWh del 2026-01-12 02:00 20 Daily Hourly|Main kWh del 2026-01-05 01:00 5 Daily Hourly",
                result.Rows("SourceName", "MeasurementName", "Timestamp", "Value", "PeriodType", "IntervalType"));
        }

        /// <summary>
        /// Each token stands for an expected range start (see StartDate). For relative intervals:
        /// the start of the current period, then one earlier start per comparison. For Custom: the
        /// start of the period holding each of the two custom dates, with NumberOfComparisons left
        /// at 0.
        /// </summary>
        [Theory]
        [InlineData(PeriodOverPeriodArgument.ComparisonPeriodTypes.Daily, PeriodOverPeriodArgument.ComparisonIntervals.PreviousDay, 2, "d0 d-1 d-2")]
        [InlineData(PeriodOverPeriodArgument.ComparisonPeriodTypes.Daily, PeriodOverPeriodArgument.ComparisonIntervals.SameDayPreviousWeek, 1, "d0 d-7")]
        [InlineData(PeriodOverPeriodArgument.ComparisonPeriodTypes.Daily, PeriodOverPeriodArgument.ComparisonIntervals.SameDayPreviousMonth, 1, "d0 m-1")]
        [InlineData(PeriodOverPeriodArgument.ComparisonPeriodTypes.Weekly, PeriodOverPeriodArgument.ComparisonIntervals.PreviousWeek, 2, "w0 w-7 w-14")]
        [InlineData(PeriodOverPeriodArgument.ComparisonPeriodTypes.Monthly, PeriodOverPeriodArgument.ComparisonIntervals.PreviousMonth, 1, "M0 M-1")]
        [InlineData(PeriodOverPeriodArgument.ComparisonPeriodTypes.Monthly, PeriodOverPeriodArgument.ComparisonIntervals.SameMonthPreviousYear, 1, "M0 M-12")]
        [InlineData(PeriodOverPeriodArgument.ComparisonPeriodTypes.Yearly, PeriodOverPeriodArgument.ComparisonIntervals.PreviousYear, 1, "Y0 Y-1")]
        [InlineData(PeriodOverPeriodArgument.ComparisonPeriodTypes.Daily, PeriodOverPeriodArgument.ComparisonIntervals.Custom, 0, "2026/01/14 2025/06/03")]
        [InlineData(PeriodOverPeriodArgument.ComparisonPeriodTypes.Weekly, PeriodOverPeriodArgument.ComparisonIntervals.Custom, 0, "W2026/01/14 W2025/06/03")]
        [InlineData(PeriodOverPeriodArgument.ComparisonPeriodTypes.Monthly, PeriodOverPeriodArgument.ComparisonIntervals.Custom, 0, "2026/01/01 2025/06/01")]
        [InlineData(PeriodOverPeriodArgument.ComparisonPeriodTypes.Yearly, PeriodOverPeriodArgument.ComparisonIntervals.Custom, 0, "2026/01/01 2025/01/01")]
        public void PeriodOverPeriodRanges_StartAtTheCurrentPeriodAndGoBack_OrAtTheCustomDatesPeriods(
            PeriodOverPeriodArgument.ComparisonPeriodTypes period, PeriodOverPeriodArgument.ComparisonIntervals interval, int comparisons, string starts)
        {
            // The custom dates are set in every case, so the non-custom cases also show they are
            // ignored there. The UTC zone matches the UTC today that StartDate uses.
            var argument = new PeriodOverPeriodArgument
            {
                ComparisonPeriod = period,
                ComparisonInterval = interval,
                NumberOfComparisons = comparisons,
                CustomStartDate1Ticks = new DateTime(2026, 1, 14).Ticks,
                CustomStartDate2Ticks = new DateTime(2025, 6, 3).Ticks,
                RollupPeriod = "Daily",
                SelectedTimeZone = DateRangeArgument.TimeZoneType.Custom,
                TimeZoneId = "UTC"
            };

            // the description view lists the start dates of the ranges the period-over-period view reads
            var result = Run(new PeriodOverPeriodDescriptionViewProvider(), ("PeriodOverPeriod", argument));

            // The first row holds the starts as one ';'-joined string, in the same order as the
            // tokens.
            Assert.Equal(string.Join(";", starts.Split(' ').Select(StartDate)), result.Table.Rows[0]["SelectedDates"]);
        }

        /// <summary>"d-1": a day before today (UTC); "w", "M", "Y": the same from the start of this week, month, year; "W": the start of the date's week.</summary>
        private static string StartDate(string token)
        {
            // Today as a UTC date, so the relative tokens move with the day the test runs.
            var today = DateTime.UtcNow.Date;
            // Steps back to the culture's first day of the week. Example: a Thursday (4) with
            // Monday (1) first goes back (4-1+7)%7 = 3 days. The +7 stops a Sunday (0) in that
            // culture from going negative and sends it back 6 days.
            DateTime WeekStart(DateTime day) => day.AddDays(-(((int)day.DayOfWeek - (int)CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek + 7) % 7));
            DateTime date;
            // The first character picks the base date and the rest is a signed offset, so "d-7" is
            // 7 days before today.
            switch (token[0])
            {
                case 'd': date = today.AddDays(int.Parse(token.Substring(1))); break;
                // AddMonths clamps to the last day of a shorter month, so on the 31st one month
                // back can land on the 30th or earlier.
                case 'm': date = today.AddMonths(int.Parse(token.Substring(1))); break;
                // The offset counts days from the start of the week, so w-14 is the start of the
                // week two weeks earlier.
                case 'w': date = WeekStart(today).AddDays(int.Parse(token.Substring(1))); break;
                // Counts months from the first of this month, so M-12 is the same month a year
                // ago.
                case 'M': date = new DateTime(today.Year, today.Month, 1).AddMonths(int.Parse(token.Substring(1))); break;
                // The offset counts years, so Y-1 gives 1 January of last year.
                case 'Y': date = new DateTime(today.Year + int.Parse(token.Substring(1)), 1, 1); break;
                // Parses the date after the W and returns the start of its week, where a Weekly
                // custom period begins.
                case 'W': date = WeekStart(DateTime.ParseExact(token.Substring(1), "yyyy/MM/dd", CultureInfo.InvariantCulture)); break;
                // Tokens that are already dates pass through unchanged.
                default: return token;
            }
            // The invariant culture keeps '/' as the separator, matching the tokens that pass
            // through unchanged.
            return date.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Traced: the Night shift from 22:00 on the 11th takes 23:00 (5) and 03:00 (7), giving 12.
        /// The Day shift takes 07:00 (10) and 08:00 (12), giving 22. The Night shift of the 12th
        /// takes 23:00 (6). The 15:00 reading lies in no shift and is the one unaccounted record.
        /// The 23:00 reading on the 13th appears in no row.
        /// </summary>
        [Fact]
        public void ShiftEnergy_SumsTheEnergyOfEachShiftPerDay_TheNightShiftCountingForTheDayItStarts()
        {
            // Not cumulative, so each value is summed as it is.
            Measurement(40, "kWh interval", "kWh");
            var shifts = new ShiftListArgument();
            // Minutes from local midnight: 360 to 840 is 06:00 to 14:00.
            shifts.Shifts.Add(new Shift { Name = "Day", StartMinute = 6 * 60, EndMinute = 14 * 60 });
            // The end comes before the start, so the shift wraps past midnight, 22:00 to 06:00.
            shifts.Shifts.Add(new Shift { Name = "Night", StartMinute = 22 * 60, EndMinute = 6 * 60 });
            // local hours (New York) from midnight of the 12th, and the energy of each
            foreach (var (hour, value) in new[] { (-1, 5.0), (3, 7.0), (7, 10.0), (8, 12.0), (15, 3.0), (23, 6.0), (47, 9.0) })
            {
                // Hour -1 is 23:00 on the 11th, and hour 47 is 23:00 on the 13th.
                Logged(1, 40, Midnight.AddHours(hour), value);
            }

            // With the Daily rollup, each row is labelled with the date its shift starts on.
            var result = Run(new ShiftEnergyViewProvider(), ("MultipleSources", Sources(1)), ("SingleMeasurement", Measurements(40)),
                ("DateRange", Range(new DateTime(2026, 1, 12), new DateTime(2026, 1, 14))), ("Rollup", "Daily"), ("ShiftList", shifts));

            // a report of whole days starts and ends with the night shift that crosses midnight (22:00 of the day before)
            Assert.Equal("Main kWh interval Night 22:00 2026-01-11 12|Main kWh interval Day 06:00 2026-01-12 22|Main kWh interval Night 22:00 2026-01-12 6",
                string.Join("|", result.Table.Rows.Cast<System.Data.DataRow>().Select(r =>
                    $"{r["SourceName"]} {r["MeasurementName"]} {r["ShiftName"]} {(DateTime)r["ShiftStartTime"]:HH:mm} {Text(r["RollupValue"])} {Text(r["Value"])}")));
            // Uses Contains rather than an exact list, so other messages may come too.
            Assert.Contains(result.Messages, m => m.MessageId == "UNACCOUNTEDSHIFTFORDATA" && m.Description == "There were 1 records with a timestamp that did not belong to a shift.");
        }

        /// <summary>
        /// The two readings, 4 + 6 = 10, roll up into one row labelled with the start of their
        /// week, month or year.
        /// </summary>
        [Theory]
        [InlineData("Weekly")]
        [InlineData("Monthly")]
        [InlineData("Annual")]
        public void ShiftEnergy_RollsUpToTheStartOfTheWeekMonthOrYear(string rollup)
        {
            Measurement(40, "kWh interval", "kWh");
            var shifts = new ShiftListArgument();
            // Minute 0 to 1439 runs up to the last minute of the day, so both noon readings fall
            // in this shift.
            shifts.Shifts.Add(new Shift { Name = "Day", StartMinute = 0, EndMinute = 24 * 60 - 1 });
            Logged(1, 40, new DateTime(2026, 3, 12, 12, 0, 0), 4); // a Thursday
            Logged(1, 40, new DateTime(2026, 3, 13, 12, 0, 0), 6);

            // A UTC range from the 9th to the 14th that holds both readings.
            var result = Run(new ShiftEnergyViewProvider(), ("MultipleSources", Sources(1)), ("SingleMeasurement", Measurements(40)),
                ("DateRange", Range(new DateTime(2026, 3, 9), new DateTime(2026, 3, 14), "UTC")), ("Rollup", rollup), ("ShiftList", shifts));

            var day = new DateTime(2026, 3, 12);
            // The week start follows the current culture. Thursday the 12th goes back 4 days to
            // the 8th when Sunday is first, or 3 days to the 9th when Monday is first. Annual
            // gives 1 January.
            var start = rollup == "Weekly" ? day.AddDays(-(((int)day.DayOfWeek - (int)CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek + 7) % 7))
                : rollup == "Monthly" ? new DateTime(2026, 3, 1) : new DateTime(2026, 1, 1);
            // A single row is expected, so both readings must land in the same rollup period.
            Assert.Equal($"{Text(start)} 10", result.Rows("RollupValue", "Value"));
        }
    }
}
