/*
 * Tests the time layer: XML dimension definitions compiled into date evaluators, values binned
 * into calendar and custom time groupings, and the DST-aware extensions on TimeZoneInfo and its
 * adjustment rules. Small helpers build UTC-kind and unspecified-kind times, dimension XML and an
 * "identifier=sum" summary of filled bins, so each check compares one string or array. Most cases
 * use US Eastern time on the days the clocks change, when an hour is skipped or repeated, to show
 * that local hours, days and weeks follow the zone rather than UTC. Dimensions compile into the
 * shared DimensionEngine.Default and are found again by name, so each test uses its own
 * "TimeTests" name.
 */
namespace Framework.Tests
{
    using System;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using Framework.Common.Factory;
    using Framework.Common.Time;
    using Framework.Common.Time.GroupingClasses;
    using Framework.Common.Time.Serialization;
    using Framework.Interfaces.CommonDataStructures;
    using Framework.Interfaces.Time;
    using TimeZoneConverter;
    using Xunit;

    // Time dimensions, time grouping and time-zone helpers of Framework.Common. The grouping classes resolve their
    // calculator and date-range parser through the object factory, so these tests run in its collection.
    [Collection("Object factory")]
    public class TimeTests
    {
        /// <summary>
        /// en-US sets the week rule and the first day of the week (Sunday) that the week and
        /// day-of-week bins are checked against, and the M/d/yyyy and h:mm tt formats the
        /// display-text assertions expect.
        /// </summary>
        private static readonly CultureInfo Us = CultureInfo.GetCultureInfo("en-US");
        /// <summary>
        /// TZConvert resolves the Windows zone id on any OS, so the same rules apply everywhere:
        /// UTC-5 in standard time and UTC-4 in daylight time.
        /// </summary>
        private static readonly TimeZoneInfo Eastern = TZConvert.GetTimeZoneInfo("Eastern Standard Time");
        /// <summary>
        /// Offsets for building expected DateTimeOffsets on either side of a change.
        /// </summary>
        private static readonly TimeSpan Edt = TimeSpan.FromHours(-4), Est = TimeSpan.FromHours(-5);

        /// <summary>
        /// Utc gives an offset of zero and U a DateTime of Kind Utc; the zone helpers treat U
        /// values as instants.
        /// </summary>
        private static DateTimeOffset Utc(int y, int mo, int d, int h, int mi = 0) { return new DateTimeOffset(y, mo, d, h, mi, 0, TimeSpan.Zero); }
        private static DateTime U(int y, int mo, int d, int h, int mi = 0) { return new DateTime(y, mo, d, h, mi, 0, DateTimeKind.Utc); }
        /// <summary>
        /// L gives Kind Unspecified, which the zone helpers read as Eastern wall-clock time; for
        /// example L(...3, 14, 3) converts to 07:00 UTC.
        /// </summary>
        private static DateTime L(int y, int mo, int d, int h, int mi = 0) { return new DateTime(y, mo, d, h, mi, 0, DateTimeKind.Unspecified); }

        /// <summary>
        /// Each instance string is "Name|Definition|InstanceID" and becomes one Instance element of
        /// the Dimension element.
        /// </summary>
        private static string Xml(string name, params string[] instances)
        {
            // Only < and > in the definition are turned into entities, which keeps comparisons
            // such as "HourofDay < 20" inside a valid attribute.
            return "<Dimension DimensionName=\"" + name + "\">" + string.Concat(instances.Select(i => i.Split('|')).Select(p =>
                "<Instance Name=\"" + p[0] + "\" Definition=\"" + p[1].Replace("<", "&lt;").Replace(">", "&gt;") + "\" InstanceID=\"" + p[2] + "\"/>")) + "</Dimension>";
        }

        /// <summary>
        /// Lists only the bins holding at least one value, in the bins' own order, as
        /// "Identifier=sum"; two values of 1 in hour 0 give "0=2".
        /// </summary>
        private static string Filled(GroupingBinsBase bins)
        {
            return string.Join(",", bins.Bins.Where(b => b.Count > 0).Select(b => b.Identifier + "=" + b.CalculateSum()));
        }

        // ---- Time dimensions

        [Fact]
        public void DimensionEngine_CompilesXmlDefinition_AndEvaluatesDates()
        {
            // Saturday 10:00 comes out as Weekend even though its hour also meets Peak's
            // condition, so among overlapping instances the first one listed does not simply win.
            var tariff = DimensionEngine.Default.Compile(Xml("TimeTests Tariff", "Peak|HourofDay >= 8 AND HourofDay < 20|1",
                "Weekend|DayofWeek = Saturday OR DayofWeek = Sunday|2", "Off Peak|[Default Instance]|0"), true);
            // Checks both edges of the half-open range: 07:59 and 20:00 are Off Peak, and 08:00
            // and 19:59 are Peak.
            Assert.Equal(new[] { "Off Peak", "Peak", "Peak", "Off Peak", "Weekend" }, new[] { new DateTime(2021, 6, 11, 7, 59, 0), new DateTime(2021, 6, 11, 8, 0, 0),
                new DateTime(2021, 6, 11, 19, 59, 0), new DateTime(2021, 6, 11, 20, 0, 0), new DateTime(2021, 6, 12, 10, 0, 0) }.Select(t => tariff.Evaluate(t).Name));
            // an interval-ending reading at 08:00 belongs to the quarter hour before
            Assert.Equal("Off Peak", tariff.Evaluate(new DateTime(2021, 6, 11, 8, 0, 0), DimensionIntervalType.IntervalEnding, TimeSpan.FromMinutes(15)).Name);
            // bracketed clauses joined by a lower-case "and" must both hold
            var day = DimensionEngine.Default.Compile(Xml("TimeTests Lower Case", "Day|(HourofDay >= 8) and (HourofDay < 20)|1", "Night|[Default Instance]|0"), true);
            // Hours 7 and 21 each fail one bracketed clause and fall to the default; hour 12 meets
            // both.
            Assert.Equal(new[] { "Night", "Day", "Night" }, new[] { 7, 12, 21 }.Select(h => day.Evaluate(new DateTime(2021, 6, 11, h, 0, 0)).Name));
        }

        /// <summary>
        /// Built-in dimensions are found by their spaced names, while definitions refer to them
        /// without spaces (HourofDay, DayofWeek); a compiled custom dimension can be used by name
        /// in later definitions.
        /// </summary>
        [Fact]
        public void Definitions_UsePrimitives_MonthAndDayNames_AndOtherCompiledDimensions()
        {
            var engine = DimensionEngine.Default;
            var saturday = new DateTime(2021, 6, 12, 10, 30, 0);
            // Day of Week is compared by instance name and the others by value: 10:30 gives hour
            // 10 and minute 30, and 12 June 2021 is day 31+28+31+30+31+12 = 163.
            Assert.Equal(new object[] { 10, "Saturday", "June", 12, 163, 2021, 30 },
                new[] { "Hour of Day", "Day of Week", "Month", "Day of Month", "Day of Year", "Year", "Minute" }
                    .Select(n => n == "Day of Week" ? engine.GetDimension(n).Evaluate(saturday).Name : engine.GetDimension(n).Evaluate(saturday).Value));
            // DateTimeFormatInfo.MonthNames holds 13 entries to allow for 13-month calendars,
            // hence Take(12).
            Assert.Equal(DateTimeFormatInfo.InvariantInfo.MonthNames.Take(12), engine.GetDimension("Month").Instances.Select(i => i.Name)); // one instance a month
            // Must be compiled before Summer Peak, which names it; a definition that names an
            // unknown dimension raises MissingDependentDimension, as the theory below shows.
            engine.Compile(Xml("TimeTests Season", "Summer|Month = June OR Month = July OR Month = August|1", "Winter|[Default Instance]|0"), true);
            // All three clauses must hold, and each of the last three sample times breaks exactly
            // one: the season, the weekday, or the exclusive 18:00 bound.
            var summerPeak = engine.Compile(Xml("TimeTests Summer Peak",
                "Summer Peak|TimeTests Season = Summer AND (HourofDay >= 12 AND HourofDay < 18) AND DayofWeek != Sunday|1", "Other|[Default Instance]|0"), true);
            // a July Wednesday afternoon; January; a Sunday; 18:00
            Assert.Equal(new[] { "Summer Peak", "Other", "Other", "Other" }, new[] { new DateTime(2021, 7, 14, 13, 0, 0), new DateTime(2021, 1, 14, 13, 0, 0),
                new DateTime(2021, 7, 18, 13, 0, 0), new DateTime(2021, 7, 14, 18, 0, 0) }.Select(t => summerPeak.Evaluate(t).Name));
        }

        [Fact]
        public void Compile_ReturnsTheCachedDimensionByName_UnlessOverwriteIsAsked()
        {
            var engine = DimensionEngine.Default;
            // Compiling with overwrite stores the dimension under its name and returns it.
            var night = engine.Compile(Xml("TimeTests Cached", "Night|HourofDay < 6|1", "Day|[Default Instance]|0"), true);
            // names compare without their spaces; without overwrite the new definition is ignored
            Assert.Same(night, engine.Compile(Xml("TimeTestsCached", "Morning|HourofDay < 12|1", "Rest|[Default Instance]|0"), false));
            // With overwrite the spaced name replaces the cached entry, and the spaceless lookup
            // on the next line returns the replacement.
            var morning = engine.Compile(Xml("TimeTests Cached", "Morning|HourofDay < 12|1", "Rest|[Default Instance]|0"), true);
            Assert.Same(morning, engine.GetDimension("TimeTestsCached"));
            // 10:00 meets "HourofDay < 12", so the replacing definition is the one that gets
            // evaluated.
            Assert.Equal("Morning", morning.Evaluate(new DateTime(2021, 6, 1, 10, 0, 0)).Name);
        }

        /// <summary>
        /// Each row lists ";"-separated instances. An unknown weekday name and a non-numeric
        /// instance ID both give the General code, and two instances sharing ID 1 give
        /// DuplicateInstanceId.
        /// </summary>
        [Theory]
        [InlineData("A|(HourofDay > 3|1;B|[Default Instance]|0", SyntaxErrorCode.MissingClosingBracket)]
        [InlineData("A|TimeTestsNoSuchDimension = 1|1;B|[Default Instance]|0", SyntaxErrorCode.MissingDependentDimension)]
        [InlineData("A|HourofDay > 3|1", SyntaxErrorCode.MissingDefaultInstance)]
        [InlineData("A|HourofDay > 3|1;B|[Default Instance]|1", SyntaxErrorCode.DuplicateInstanceId)]
        [InlineData("A|DayofWeek = Funday|1;B|[Default Instance]|0", SyntaxErrorCode.General)]
        [InlineData("A|HourofDay > 3|x;B|[Default Instance]|0", SyntaxErrorCode.General)]
        public void Compile_OfAFaultyDefinition_RaisesSyntaxException(string instances, SyntaxErrorCode code)
        {
            var error = Assert.Throws<SyntaxException>(() => DimensionEngine.Default.Compile(Xml("TimeTests Faulty", instances.Split(';')), true));
            Assert.Equal(code, error.ErrorCode);
            // A failed compile leaves nothing cached under the name, so the lookup returns null
            // rather than a half-built dimension.
            Assert.Null(DimensionEngine.Default.GetDimension("TimeTests Faulty"));
        }

        [Fact]
        public void DimensionSerializer_RoundTripsADefinitionThroughAFile_ThatThenCompiles()
        {
            var definition = new DimensionDefinition { DimensionName = "TimeTests Serialized", DimensionId = "7", DimensionType = "Custom" };
            definition.Instances.Add(new DimensionInstanceDefinition { InstanceId = 1, Name = "Night", Definition = "HourofDay < 6 OR HourofDay >= 22" });
            definition.Instances.Add(new DimensionInstanceDefinition { InstanceId = 0, Name = "Day", Definition = "[Default Instance]" });
            // GetTempFileName creates the file; it is deleted right after loading, before any
            // assertion, so a failing assertion leaves no file behind.
            string path = Path.GetTempFileName();
            DimensionSerializer.SaveDimension(definition, path);
            var loaded = DimensionSerializer.LoadDimension(path);
            File.Delete(path);
            Assert.Equal(new[] { "TimeTests Serialized", "7", "Custom" }, new[] { loaded.DimensionName, loaded.DimensionId, loaded.DimensionType });
            // Instances are compared as concatenated id, name and definition strings in sequence,
            // so their order and every field must survive the round trip.
            Assert.Equal(definition.Instances.Select(i => i.InstanceId + i.Name + i.Definition), loaded.Instances.Select(i => i.InstanceId + i.Name + i.Definition));
            // The loaded definition compiles through the single-argument overload, and 23:00 meets
            // "HourofDay >= 22".
            Assert.Equal("Night", DimensionEngine.Default.Compile(loaded).Evaluate(new DateTime(2021, 1, 1, 23, 0, 0)).Name);
        }

        // ---- Time grouping

        [Fact]
        public void HourOfDayBins_BinByLocalHour_AcrossBothDstChanges()
        {
            // Eight readings 30 minutes apart cover four UTC hours from local midnight: 05:00 UTC
            // is 00:00 EST on the spring day, and 04:00 UTC is 00:00 EDT on the autumn day.
            var spring = new HourOfDayGroupingBins(Us, IntervalType.IntervalBeginning);
            var autumn = new HourOfDayGroupingBins(Us, IntervalType.IntervalBeginning);
            for (int minutes = 0; minutes < 240; minutes += 30)
            {
                spring.AddValue(Utc(2021, 3, 14, 5).AddMinutes(minutes), 1, Eastern);
                autumn.AddValue(Utc(2021, 11, 7, 4).AddMinutes(minutes), 1, Eastern);
            }
            // Spring: 06:00 UTC is 01:00 EST and 07:00 UTC is 03:00 EDT, so bin 2 stays empty.
            // Autumn: 05:00 UTC is 01:00 EDT and 06:00 UTC is 01:00 EST, so bin 1 gets four
            // values.
            Assert.Equal("0=2,1=2,3=2,4=2", Filled(spring)); // 02:00 is skipped
            Assert.Equal("0=2,1=4,2=2", Filled(autumn));     // 01:00 comes twice
            // All 24 bins exist even when empty; Filled only hides the empty ones.
            Assert.Equal(24, spring.Bins.Count());
            var ending = new HourOfDayGroupingBins(Us, IntervalType.IntervalEnding);
            // With IntervalEnding, 14:00 UTC (10:00 EDT) ends hour 9, while 14:30 UTC (10:30) lies
            // inside hour 10.
            ending.AddValue(Utc(2021, 6, 12, 14), 1, Eastern);
            ending.AddValue(Utc(2021, 6, 12, 14, 30), 2, Eastern);
            Assert.Equal("9=1,10=2", Filled(ending));
            // IntervalType.None is accepted by the constructor and refused only when a value is
            // added.
            Assert.Throws<NotImplementedException>(() => new HourOfDayGroupingBins(Us, IntervalType.None).AddValue(Utc(2021, 6, 12, 14), 1, Eastern));
        }

        [Fact]
        public void CalendarBins_UseTheZonesLocalDate_AndIntervalEndingMovesMidnightBack()
        {
            // The same three readings go into each set; with IntervalEnding, a reading at exactly
            // local midnight counts toward the day it ends.
            var bins = new GroupingBinsBase[] { new DayOfWeekBins(Us, IntervalType.IntervalEnding), new DayOfMonthBins(Us, IntervalType.IntervalEnding), new MonthOfYearBins(Us, IntervalType.IntervalEnding) };
            foreach (var set in bins)
            {
                set.AddValue(Utc(2021, 7, 1, 3), 1, Eastern);     // 23:00 on Wednesday 30 June
                set.AddValue(Utc(2021, 7, 1, 4), 2, Eastern);     // midnight, ending the 30th
                set.AddValue(Utc(2021, 7, 1, 4, 1), 4, Eastern);  // Thursday 1 July
            }
            // 1+2=3 goes to Wednesday, the 30th and June, and 4 goes to Thursday, the 1st and
            // July; day-of-month bins are ordered by number, so "1" precedes "30".
            Assert.Equal(new[] { "Wednesday=3,Thursday=4", "1=4,30=3", "June=3,July=4" }, bins.Select(Filled));
            // The first bin follows the culture's first day of the week and uses its day names:
            // Sunday for en-US and lundi for fr-FR.
            Assert.Equal("Sunday", new DayOfWeekBins(Us, IntervalType.IntervalBeginning).Bins.First().Identifier);
            Assert.Equal("lundi", new DayOfWeekBins(CultureInfo.GetCultureInfo("fr-FR"), IntervalType.IntervalBeginning).Bins.First().Identifier);
        }

        [Fact]
        public void WeekBins_NumberWeeksByTheCulturesRule()
        {
            // Under the en-US rule, weeks start on Sunday and week 1 is the week holding 1
            // January, so Saturday 2 January is week 1 and Sunday 3 January opens week 2.
            var weeks = new WeekOfYearBins(Us, IntervalType.IntervalBeginning);
            weeks.AddValue(Utc(2021, 1, 3, 4), 1, Eastern);    // Saturday 2 January, 23:00
            weeks.AddValue(Utc(2021, 1, 3, 6), 2, Eastern);    // Sunday 3 January
            // 12:00 UTC is 07:00 EST on Sunday 31 December 2000; since week 2 began on Sunday 2
            // January, that is 364 days (52 weeks) later, which makes week 54.
            weeks.AddValue(Utc(2000, 12, 31, 12), 4, Eastern); // the leftover days of a year
            Assert.Equal("1=1,2=2,54=4", Filled(weeks));
            // Under this culture's rule the year never reaches a 54th week, so it gets 53 bins.
            Assert.Equal(53, new WeekOfYearBins(CultureInfo.GetCultureInfo("de-DE"), IntervalType.IntervalBeginning).Bins.Count());
            var monthWeeks = new WeekOfMonthBins(Us, IntervalType.IntervalBeginning);
            // 12:00 UTC is 08:00 EDT on Wednesday 12 May; May opens on a Saturday, so Sundays 2
            // and 9 May start weeks 2 and 3.
            monthWeeks.AddValue(Utc(2021, 5, 12, 12), 1, Eastern);
            Assert.Equal("3=1", Filled(monthWeeks));
            var lateWeeks = new WeekOfMonthBins(Us, IntervalType.IntervalBeginning);
            lateWeeks.AddValue(Utc(2021, 5, 2, 3), 1, Eastern); // Saturday 1 May, 23:00, whatever the server's zone
            // Converted to Eastern, the reading is still 1 May, so it lands in week 1 and not week
            // 2.
            Assert.Equal("1=1", Filled(lateWeeks));
            // The number of week-of-month bins depends on the culture's rule: 6 for en-US and 5
            // for de-DE.
            Assert.Equal(new[] { 6, 5 }, new[] { monthWeeks.Bins.Count(), new WeekOfMonthBins(CultureInfo.GetCultureInfo("de-DE"), IntervalType.IntervalBeginning).Bins.Count() });
            // With the culture's Sunday start, Saturday 1 May is week 1 and Sunday 2 May begins
            // week 2.
            Assert.Equal(new[] { 1, 2 }, new[] { WeekOfMonthBins.GetWeekNumber(L(2021, 5, 1, 0), Us), WeekOfMonthBins.GetWeekNumber(L(2021, 5, 2, 0), Us) });
            // with weeks starting on Monday, Saturday 1 May 2021 still belongs to April's last week; Monday 3 May starts week 1
            Assert.Equal(new[] { 5, 4, 1 }, new[] { WeekOfMonthBins.GetWeekNumber(L(2021, 5, 1, 0), CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday),
                WeekOfMonthBins.GetWeekNumber(L(2021, 5, 1, 0), CalendarWeekRule.FirstFullWeek, DayOfWeek.Monday), WeekOfMonthBins.GetWeekNumber(L(2021, 5, 3, 0), CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday) });
        }

        [Fact]
        public void YearAndAllDataBins_CollectValues_AndRollThemUp()
        {
            // The range has a UTC start and an unspecified end. 05:00 UTC on 1 January 2021 is
            // local midnight, which with IntervalEnding ends 2020, so the bins run from 2020 to
            // 2022.
            var years = new YearBins(Us, IntervalType.IntervalEnding, Eastern, U(2021, 1, 1, 5), L(2022, 6, 1, 0));
            Assert.Equal(new[] { "2020", "2021", "2022" }, years.Bins.Select(b => b.Identifier)); // midnight of 2021 ends 2020
            // A value after the range adds a new year bin at the end instead of being refused.
            years.AddValue(Utc(2023, 3, 1, 12), 1, Eastern);
            Assert.Equal("2023", years.Bins.Last().Identifier);
            var all = new AllDataBin(Us, IntervalType.IntervalBeginning);
            all.AddValue(Utc(2021, 1, 1, 5), 3, Eastern);
            all.AddValue(Utc(1999, 1, 1, 5), 4, Eastern);
            // A NaN value is not counted: three values are added and Count is 2.
            all.AddValue(Utc(2022, 1, 1, 5), double.NaN, Eastern);
            var bin = all.Bins.Single();
            Assert.Equal(AllDataBin.AllDataBinName, bin.Identifier);
            Assert.Equal(2, bin.Count);
            // Earliest and Latest go by timestamp, not by order of adding: the 1999 value 4 is
            // earliest and 3 latest; the average is (3+4)/2 = 3.5 and the sum is 7.
            Assert.Equal(new[] { 3.5, 4, 3, 7 }, new[] { AggregationMethod.Average, AggregationMethod.Earliest, AggregationMethod.Latest, AggregationMethod.Sum }.Select(bin.RollupByAggregationMethod));
            // None is not an aggregation method and throws.
            Assert.Throws<ArgumentException>(() => bin.RollupByAggregationMethod(AggregationMethod.None));
        }

        [Fact]
        public void GroupingCalculator_GivesLocalBoundariesAcrossSpringForward_AndFindsTheGroupOfATime()
        {
            var calculator = ObjectFactory.Resolve<IGroupingCalculator>();
            // Day boundaries run from midnight EST to midnight EDT: four local midnights, the
            // first two at UTC-5 and the last two at UTC-4.
            var days = calculator.GetGroupingByDimension(new DateTimeOffset(2021, 3, 13, 0, 0, 0, Est), new DateTimeOffset(2021, 3, 16, 0, 0, 0, Edt), GroupingDimension.Days, Us, Eastern);
            Assert.Equal(new[] { Est, Est, Edt, Edt }, days.Select(d => d.Offset));
            Assert.All(days, d => Assert.Equal(TimeSpan.Zero, d.TimeOfDay));
            var hours = calculator.GetGroupingByDimension(new DateTimeOffset(2021, 3, 14, 0, 30, 0, Est), new DateTimeOffset(2021, 3, 14, 4, 0, 0, Edt), GroupingDimension.Hours, Us, Eastern);
            // From 00:30 EST the boundaries are 05:30 UTC, then 06:00 (01:00 EST), 07:00 (03:00
            // EDT) and 08:00 (04:00 EDT); the skipped 02:00 gives no boundary, and the unaligned
            // start is kept.
            Assert.Equal(new[] { Utc(2021, 3, 14, 5, 30), Utc(2021, 3, 14, 6), Utc(2021, 3, 14, 7), Utc(2021, 3, 14, 8) }, hours);
            // A time falls in the span after a boundary, exclusive of the start and inclusive of
            // the end: one tick after boundary 0 is group 0, boundary 2 itself closes group 1, and
            // one tick later opens group 2.
            Assert.Equal(new[] { 0, 1, 2 }, new[] { days[0].AddTicks(1), days[2], days[2].AddTicks(1) }.Select(t => calculator.FindGroupingIndex(days, t)));
            Assert.Throws<InvalidOperationException>(() => calculator.FindGroupingIndex(days, days[0]));          // the start is excluded
            Assert.Throws<InvalidOperationException>(() => calculator.FindGroupingIndex(days, days[3].AddTicks(1)));
            // A boundary list with a repeated value is refused.
            Assert.Throws<InvalidOperationException>(() => calculator.FindGroupingIndex(new ReadOnlyCollection<DateTimeOffset>(new[] { days[0], days[0], days[1] }), days[1]));
            // Equal start and end give no grouping and throw.
            Assert.Throws<InvalidOperationException>(() => calculator.GetGroupingByDimension(days[1], days[1], GroupingDimension.Days, Us, Eastern));
        }

        [Fact]
        public void GenericGrouping_NamesBinsByBoundary_AndPlacesValuesInclusiveOfTheirEnd()
        {
            // Day bins between the boundaries, labelled by DateTimeFormat.GetDayOfWeekLabel;
            // identifiers are zero-based indexes.
            var grouping = new GenericGrouping(Us, Eastern, GroupingDimension.Days, new DateTimeOffset(2021, 3, 13, 0, 0, 0, Est),
                new DateTimeOffset(2021, 3, 16, 0, 0, 0, Edt), DateTimeFormat.GetDayOfWeekLabel, IntervalType.IntervalBeginning);
            grouping.AddValue(new DateTimeOffset(2021, 3, 14, 12, 0, 0, Edt), 1, Eastern);
            grouping.AddValue(new DateTimeOffset(2021, 3, 15, 0, 0, 0, Edt), 2, Eastern);
            grouping.AddValue(new DateTimeOffset(2021, 3, 15, 1, 0, 0, Edt), 4, Eastern);
            // Midnight EDT on the 15th closes Sunday's bin because ends are inclusive, so Sun
            // counts two values and Mon one; Sat is listed with Count 0.
            Assert.Equal("0/Sat=0,1/Sun=2,2/Mon=1", string.Join(",", grouping.Bins.Select(b => b.Identifier + "/" + b.DisplayName + "=" + b.Count)));
            // 01:00 EDT on the 16th lies after the last boundary and throws.
            Assert.Throws<InvalidOperationException>(() => grouping.AddValue(new DateTimeOffset(2021, 3, 16, 1, 0, 0, Edt), 1, Eastern));
        }

        [Fact]
        public void HourOfDayGrouping_PutsAReadingOnTheHourInTheHourItEnds()
        {
            // Three hourly bins between 04:00 and 07:00 UTC with IntervalEnding, each identified
            // by the date and hour it ends.
            var grouping = new HourOfDayGrouping(Us, Eastern, GroupingDimension.Hours, U(2021, 6, 1, 4), U(2021, 6, 1, 7), IntervalType.IntervalEnding, Utc(2021, 6, 1, 0));
            Assert.Equal(new[] { "20210601-05", "20210601-06", "20210601-07" }, grouping.Bins.Select(b => b.Identifier));
            Assert.Equal("5:00 AM", grouping.Bins.First().DisplayName);
            grouping.AddValue(Utc(2021, 6, 1, 4, 30), 1, Eastern);
            grouping.AddValue(Utc(2021, 6, 1, 5), 2, Eastern);
            grouping.AddValue(Utc(2021, 6, 1, 6, 59), 4, Eastern);
            // 04:30 falls in the hour ending 05:00, and 05:00 exactly also ends that hour, giving
            // 1+2=3; 06:59 goes to the 07 bin and the 06 bin stays empty.
            Assert.Equal("20210601-05=3,20210601-07=4", Filled(grouping));
            // 07:30 lies after the last bin ends and throws.
            Assert.Throws<InvalidOperationException>(() => grouping.AddValue(Utc(2021, 6, 1, 7, 30), 1, Eastern));
        }

        [Fact]
        public void GetDstAdjustedTimeInterval_GivesEachEndTheOffsetInForceThere()
        {
            var calculator = ObjectFactory.Resolve<IGroupingCalculator>();
            // Resolved around noon on the spring-change day: the start carries UTC-5 and the end
            // UTC-4, with the start excluded and the end included.
            var day = calculator.GetDstAdjustedTimeInterval("from startof (this day) to startof (next day)", Eastern, Us, Utc(2021, 3, 14, 12));
            Assert.Equal(new DateTimeOffset(2021, 3, 14, 0, 0, 0, Est), day.Start);
            Assert.Equal(new DateTimeOffset(2021, 3, 15, 0, 0, 0, Edt), day.End);
            Assert.False(day.StartPointIsInclusive);
            Assert.True(day.EndPointIsInclusive);
            // the skipped hour shrinks to the change; the repeated hour starts in daylight time and lasts two hours
            var skipped = calculator.GetDstAdjustedTimeInterval("from startof (this hour) to startof (next hour)", Eastern, Us, Utc(2021, 3, 14, 2, 30));
            // Both ends fall on 07:00 UTC, the moment clocks jump from 02:00 EST to 03:00 EDT, so
            // the interval is empty.
            Assert.Equal(new[] { Utc(2021, 3, 14, 7), Utc(2021, 3, 14, 7) }, new[] { skipped.Start, skipped.End });
            var repeated = calculator.GetDstAdjustedTimeInterval("from startof (this hour) to startof (next hour)", Eastern, Us, Utc(2021, 11, 7, 1, 30));
            Assert.Equal(new[] { Edt, Est }, new[] { repeated.Start.Offset, repeated.End.Offset });
            // 01:00 EDT is 05:00 UTC and 02:00 EST is 07:00 UTC, two hours apart.
            Assert.Equal(TimeSpan.FromHours(2), repeated.End - repeated.Start);
            // A blank expression raises ArgumentNullException, not a plain ArgumentException.
            Assert.Throws<ArgumentNullException>(() => calculator.GetDstAdjustedTimeInterval(" ", Eastern, Us, Utc(2021, 3, 14, 12)));
        }

        [Fact]
        public void TimeServices_DisplayText_OfADateRangeExpression_AndByRangeLength()
        {
            // The whole-day expression shows one date for both ends; ParseExact throws unless the
            // text matches the culture's short date pattern "d".
            var today = TimeServices.Instance.GetDisplayText("from startof (this day) to startof (next day)", Us);
            Assert.Equal(today.StartDateText, today.EndDateText);
            DateTime.ParseExact(today.StartDateText, "d", Us);
            // Joins the start and end text of one range with " - ".
            Func<DateTime, DateTime, string> text = (s, e) => { var d = TimeServices.GetDisplayText(s, e, Us); return d.StartDateText + " - " + d.EndDateText; };
            // A range within one day shows the date once, with times at both ends.
            Assert.Equal("6/1/2021 9:00 AM - 5:00 PM", text(L(2021, 6, 1, 9), L(2021, 6, 1, 17)));
            // Crossing midnight puts a date on both ends.
            Assert.Equal("6/1/2021 11:00 PM - 6/2/2021 1:00 AM", text(L(2021, 6, 1, 23), L(2021, 6, 2, 1)));
            // Midnight to midnight over whole days shows dates only, and the end at 1 July 00:00
            // displays as 30 June, the last day included.
            Assert.Equal("6/1/2021 - 6/30/2021", text(L(2021, 6, 1, 0), L(2021, 7, 1, 0)));
            Assert.Throws<ArgumentNullException>(() => TimeServices.GetDisplayText((TimeInterval)null, Us));
        }

        // ---- Time-zone helpers

        [Fact]
        public void DstBoundaryChecks_FindTheClockChanges_AndConversionsFollowThem()
        {
            // 01:00 to 04:00 local on the spring day contains the 02:00 jump.
            Assert.True(Eastern.DoesLocalDateRangeCrossDstBoundary(L(2021, 3, 14, 1), L(2021, 3, 14, 4)));
            // June stays in daylight time and December to January in standard time, so neither
            // range crosses.
            Assert.False(Eastern.DoesLocalDateRangeCrossDstBoundary(L(2021, 6, 1, 0), L(2021, 6, 30, 0)));
            Assert.False(Eastern.DoesLocalDateRangeCrossDstBoundary(L(2021, 12, 1, 0), L(2022, 1, 31, 0)));
            Assert.True(Eastern.DoesUtcDateRangeCrossDstBoundary(U(2021, 3, 14, 5), U(2021, 3, 14, 8)));
            // the local clock runs back over the autumn change; the order of the ends does not matter
            Assert.True(Eastern.DoesUtcDateRangeCrossDstBoundary(U(2021, 11, 7, 6, 10), U(2021, 11, 7, 5, 30)));
            // End before start in June, with no change between them.
            Assert.False(Eastern.DoesUtcDateRangeCrossDstBoundary(U(2021, 6, 7, 7), U(2021, 6, 7, 4)));
            // A zone without daylight time never crosses.
            Assert.False(TimeZoneInfo.Utc.DoesUtcDateRangeCrossDstBoundary(U(2021, 1, 1, 0), U(2021, 12, 31, 0)));
            // 07:00 UTC is 03:00 EDT, just after the spring change, and converts back the same
            // way.
            Assert.Equal(L(2021, 3, 14, 3), Eastern.ConvertFromUtc(U(2021, 3, 14, 7)));
            Assert.Equal(U(2021, 3, 14, 7), Eastern.ConvertToUtc(L(2021, 3, 14, 3)));
            Assert.Equal(U(2021, 3, 14, 3), Eastern.ConvertToUtc(U(2021, 3, 14, 3)));  // already UTC: left alone
            Assert.Equal(U(2021, 11, 7, 6, 30), Eastern.ConvertToUtc(L(2021, 11, 7, 1, 30))); // a repeated time is read as standard time
        }

        [Fact]
        public void LocalRangeCheck_CountsSkippedOrRepeatedEnds_AndReadsUtcEndsAsInstants()
        {
            // An end inside the skipped hour (02:30) counts as a crossing.
            Assert.True(Eastern.DoesLocalDateRangeCrossDstBoundary(L(2021, 3, 14, 0), L(2021, 3, 14, 2, 30)));
            // Both ends lie in the repeated hour and are ambiguous, which counts as crossing even
            // over fifteen minutes.
            Assert.True(Eastern.DoesLocalDateRangeCrossDstBoundary(L(2021, 11, 7, 1, 30), L(2021, 11, 7, 1, 45)));
            // UTC-kind ends are converted as instants: 05:00 to 08:00 UTC is 00:00 EST to 04:00
            // EDT.
            Assert.True(Eastern.DoesLocalDateRangeCrossDstBoundary(U(2021, 3, 14, 5), U(2021, 3, 14, 8)));
            // The two ends may be of different kinds.
            Assert.True(Eastern.DoesLocalDateRangeCrossDstBoundary(U(2021, 3, 14, 5), L(2021, 3, 14, 4)));
            // With both extra flags false, 03:00 to 05:00 EDT lies wholly after the change and
            // does not cross.
            Assert.False(Eastern.DoesLocalDateRangeCrossDstBoundary(L(2021, 3, 14, 3), L(2021, 3, 14, 5), false, false));
            // The UTC variant refuses non-UTC ends and names the parameter at fault.
            Assert.Equal("startDateUtc", Assert.Throws<ArgumentException>(() => Eastern.DoesUtcDateRangeCrossDstBoundary(L(2021, 3, 14, 5), U(2021, 3, 14, 8))).ParamName);
            Assert.Equal("endDateUtc", Assert.Throws<ArgumentException>(() => Eastern.DoesUtcDateRangeCrossDstBoundary(U(2021, 3, 14, 5), L(2021, 3, 14, 8))).ParamName);
            // A null zone throws.
            Assert.Throws<ArgumentNullException>(() => ((TimeZoneInfo)null).DoesLocalDateRangeCrossDstBoundary(L(2021, 3, 14, 0), L(2021, 3, 14, 4)));
        }

        [Fact]
        public void AdjustmentRules_AndTransitionDates_FollowFixedAndFloatingRules()
        {
            var twoAm = new DateTime(1, 1, 1, 2, 0, 0);
            Func<int, int, DayOfWeek, TimeZoneInfo.TransitionTime> floating = (month, week, day) => TimeZoneInfo.TransitionTime.CreateFloatingDateRule(twoAm, month, week, day);
            // Floating rules: first Sunday in April to the fifth Sunday in October, at 02:00, for
            // 1987 to 2006.
            var before2007 = TimeZoneInfo.AdjustmentRule.CreateAdjustmentRule(new DateTime(1987, 1, 1), new DateTime(2006, 12, 31), TimeSpan.FromHours(1), floating(4, 1, DayOfWeek.Sunday), floating(10, 5, DayOfWeek.Sunday));
            // From 2007 on: second Sunday in March to first Sunday in November.
            var since2007 = TimeZoneInfo.AdjustmentRule.CreateAdjustmentRule(new DateTime(2007, 1, 1), DateTime.MaxValue.Date, TimeSpan.FromHours(1), floating(3, 2, DayOfWeek.Sunday), floating(11, 1, DayOfWeek.Sunday));
            var zone = TimeZoneInfo.CreateCustomTimeZone("TimeTests Zone", TimeSpan.FromHours(-5), "TimeTests Zone", "TTS", "TTD", new[] { before2007, since2007 });
            // GetAdjustmentRuleForYear picks the rule whose date range covers the year.
            Assert.Equal(new[] { 1987, 2007 }, new[] { zone.GetAdjustmentRuleForYear(2006).DateStart.Year, zone.GetAdjustmentRuleForYear(2007).DateStart.Year });
            // 1980 comes before both rules; a zone with no rules also gives null.
            Assert.Null(zone.GetAdjustmentRuleForYear(1980));
            Assert.Null(TimeZoneInfo.Utc.GetAdjustmentRuleForYear(2021));
            // The second Sunday of March 2021 is the 14th and the first Sunday of November is the
            // 7th.
            Assert.Equal(L(2021, 3, 14, 2), since2007.GetDaylightTransitionStartForYear(2021));
            Assert.Equal(L(2021, 11, 7, 2), since2007.GetDaylightTransitionEndForYear(2021));
            // October 2006 has only four Sundays, so week 5 falls back to the last one, the 29th.
            Assert.Equal(L(2006, 10, 29, 2), before2007.GetDaylightTransitionEndForYear(2006)); // week 5: the last Sunday
            // March 2021 has Sundays on the 7th, 14th, 21st and 28th, so week 5 gives the 28th.
            Assert.Equal(L(2021, 3, 28, 2), floating(3, 5, DayOfWeek.Sunday).GetDateForYear(2021)); // no fifth Sunday: steps back a week
            Assert.Equal(L(2021, 8, 1, 2), floating(8, 1, DayOfWeek.Sunday).GetDateForYear(2021));  // the month starts on that day
            // A fixed-date rule keeps its day of month and its time of day.
            Assert.Equal(L(2021, 10, 27, 3, 30), TimeZoneInfo.TransitionTime.CreateFixedDateRule(new DateTime(1, 1, 1, 3, 30, 0), 10, 27).GetDateForYear(2021));
            // A null rule throws.
            Assert.Throws<ArgumentNullException>(() => ((TimeZoneInfo.AdjustmentRule)null).GetDaylightTransitionStartForYear(2021));
        }
    }
}
