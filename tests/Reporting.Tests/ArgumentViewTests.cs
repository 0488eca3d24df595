/*
 * Tests reporting view providers through the statically imported View helpers: Run executes a
 * provider with named arguments, and Rows flattens the result table for comparison. The first test
 * checks that each description or echo view answers from its argument alone. The theories check
 * that an unreadable argument ends in an ArgumentDeserializationException naming that argument,
 * and which views warn NODATA when no data exists. The middle test pins the exact exception and
 * message each view gives for an argument it rejects or lacks. In the expected row strings, "|"
 * separates rows and "_" stands where a column has no value.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using IonDataApi;
using ValreNex.Reporting.View;
using ValreNex.Reporting.View.Provider;
using ValreNex.Reporting.View.ViewArguments;
using Xunit;
using static Reporting.Tests.View;

namespace Reporting.Tests
{
    /// <summary>The views that describe or echo their arguments, and what a view does with a wrong argument or no data.</summary>
    [Collection(ReportingCollection.Name)]
    public sealed class ArgumentViewTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each one starts from a store holding only
        /// source 1 "Main" and measurement 10; ids 9 and 11 are unknown.
        /// </summary>
        public ArgumentViewTests()
        {
            DataStore.Clear();
            Source(1, "Main");
            Measurement(10, "Active Power", "kW");
        }

        [Fact]
        public void ArgumentViews_EachAnswerFromItsArgument()
        {
            // The custom range is echoed back as its start and end dates with the Custom time
            // zone.
            var dateRange = Run(new DateRangeDescriptionViewProvider(), ("DateRange", Range(new DateTime(2026, 1, 12), new DateTime(2026, 1, 13))));
            Assert.Equal("2026-01-12 2026-01-13 Custom", dateRange.Rows("StartDate", "EndDate", "TimeZone"));

            var shifts = new ShiftListArgument();
            // The night shift runs from 22:00 to 06:00 across midnight.
            shifts.Shifts.Add(new Shift { Name = "Night", StartMinute = 22 * 60, EndMinute = 6 * 60 });
            // The expected times are formatted with the current culture's short time pattern, so
            // the test holds in any culture; the end time is written as 30 hours (6 + 24) from the
            // minimum date.
            string pattern = CultureInfo.CreateSpecificCulture(CultureInfo.CurrentCulture.Name).DateTimeFormat.ShortTimePattern;
            Assert.Equal($"Night {DateTime.MinValue.AddHours(22).ToString(pattern)} {DateTime.MinValue.AddHours(30).ToString(pattern)}",
                Run(new ShiftListDescriptionViewProvider(), ("ShiftList", shifts)).Rows("Name", "StartTime", "EndTime"));

            var rates = new EnergyCostArgument { UseTouRates = true, TouScheduleId = 7, AdditionalFeeName = "Meter fee", AdditionalFee = 12.5 };
            rates.EnergyMeasurementRates.Add(new EnergyCostMeasurementRateArgument { MeasurementName = "kWh", TouPeriodName = "On", RateValue = 0.2 });
            rates.DemandMeasurementRates.Add(new EnergyCostMeasurementRateArgument { MeasurementName = "kW", TouPeriodName = "On", RateValue = 5 });
            rates.WagesRates.Add(new EnergyCostWagesRateArgument { SourceId = 1, MeasurementId = 10, RateValue = 2, UserDefinedMeasurementName = "Power" });
            // Each rate becomes its own row with only its own columns filled, in the order energy,
            // demand, wages; the additional fee is a fourth row whose UseTouRates reads False.
            Assert.Equal("True kWh 0.2 _ 0 _ 0 _|True _ 0 kW 5 _ 0 _|True _ 0 _ 0 Power 2 _|False _ 0 _ 0 _ 0 Meter fee",
                Run(new EnergyCostDescriptionViewProvider(), ("EnergyCost", rates)).Rows("UseTouRates", "EnergyMeasurementName", "EnergyRateValue",
                    "DemandMeasurementName", "DemandRateValue", "WagesUserDefinedMeasurementName", "WagesRateValue", "AdditionalFeeName"));

            var period = new PeriodOverPeriodArgument { ComparisonPeriod = PeriodOverPeriodArgument.ComparisonPeriodTypes.Monthly, RollupPeriod = "Daily",
                ComparisonInterval = PeriodOverPeriodArgument.ComparisonIntervals.Custom, CustomStartDate1Ticks = new DateTime(2026, 1, 20).Ticks, CustomStartDate2Ticks = new DateTime(2025, 1, 20).Ticks };
            // With a monthly comparison, the custom start dates of 20 January show up as the first
            // day of their months; NumberOfComparisons was not set, so it reads 0, and the time
            // zone reads Local.
            Assert.Equal("Monthly Custom Daily 0 Local 2026/01/01;2025/01/01 ;", Run(new PeriodOverPeriodDescriptionViewProvider(), ("PeriodOverPeriod", period))
                .Rows("ComparisonPeriod", "ComparisonInterval", "RollupPeriod", "NumberOfComparisons", "TimeZone", "SelectedDates", "DateSeparator"));

            // a source or measurement the store does not know has no data store id
            Assert.Equal("1 Main|_ _", Run(new SourceListDescriptionViewProvider(), ("MultipleSources", Sources(1, 9))).Rows("DeviceID", "DeviceName"));
            // The unknown measurement 11 keeps its ID, while the unknown source 9 above loses its
            // DeviceID.
            Assert.Equal("10 Active Power|11 _", Run(new MeasurementListDescriptionViewProvider(), ("MultipleMeasurements", Measurements(10, 11))).Rows("ID", "Name"));
            Assert.Equal("Source Main 1 1|Source _ 9 _|Measurement Active Power 10 10",
                Run(new IdentityMappingViewProvider(), ("MultipleSources", Sources(1, 9)), ("MultipleMeasurements", Measurements(10))).Rows("MappingType", "Name", "ControlID", "ReportID"));

            var version = typeof(ReportVersionViewProvider).Assembly.GetName().Version;
            // Only Major.Minor.Build of the provider's assembly version is reported, with no
            // revision.
            Assert.Equal($"{version.Major}.{version.Minor}.{version.Build}", Run(new ReportVersionViewProvider()).Rows("Version"));

            var echo = Run(new EchoArgumentViewProvider(), ("ReportId", "R1"), ("DateRange", Range(new DateTime(2026, 1, 12), new DateTime(2026, 1, 13))));
            Assert.Equal("ReportId String|DateRange DateRangeArgument", echo.Rows("Argument", "Type"));
            Assert.Equal("R1", echo.Table.Rows[0]["Value"]);
            // A string argument is echoed as itself, while the date range comes back as XML.
            Assert.StartsWith("<DateRangeArgument>", (string)echo.Table.Rows[1]["Value"]);

            var list = Run(new ViewDrivenDropDownListViewProvider()).Table;
            Assert.Equal(3, list.Rows.Count);
            // Each of the three list rows has the same Text and Value.
            Assert.All(list.Rows.Cast<DataRow>(), r => Assert.Equal(r["Text"], r["Value"]));
        }

        /// <summary>
        /// Maps the theory's view names to providers, since InlineData carries only constants; an
        /// unknown name throws, so a mistyped name fails the test.
        /// </summary>
        private static IViewProvider ViewNamed(string name)
        {
            switch (name)
            {
                case "TabularData": return new TabularDataViewProvider();
                case "HundredMs": return new HundredMsViewProvider();
                case "AlarmHistory": return new AlarmHistoryViewProvider();
                case "WagesCost": return new WagesCostViewProvider();
                case "ShiftEnergy": return new ShiftEnergyViewProvider();
                case "MeasurementHierarchy": return new MeasurementHierarchyViewProvider();
                case "LoadProfile": return new LoadProfileViewProvider();
                case "PeriodOverPeriod": return new PeriodOverPeriodViewProvider();
                default: throw new ArgumentOutOfRangeException(nameof(name));
            }
        }

        [Theory]
        [InlineData("TabularData", "MultipleSources")]
        [InlineData("HundredMs", "DateRange")]
        [InlineData("AlarmHistory", "MultiplePriorityRanges")]
        [InlineData("WagesCost", "EnergyCost")]
        [InlineData("ShiftEnergy", "ShiftList")]
        [InlineData("MeasurementHierarchy", "Preferences")]
        public void AMalformedArgument_EndsInAnArgumentDeserializationException_NamingIt(string view, string argument)
        {
            // "<Unreadable />" is XML that the named argument's type cannot read.
            var error = Assert.Throws<ArgumentDeserializationException>(() => Run(ViewNamed(view), (argument, "<Unreadable />")));

            Assert.Equal(argument, error.ArgumentName);
        }

        [Fact]
        public void AnArgumentOutsideTheViewsRules_OrAMissingOne_EndsInTheViewsOwnException()
        {
            var sources = ("MultipleSources", (object)Sources(1));
            var day = ("DateRange", (object)Range(new DateTime(2026, 1, 12), new DateTime(2026, 1, 13)));

            Assert.Equal("The specified rollup period (Hourly)is not supported. Supported rollup periods are: Daily, Weekly, Monthly, Annual.",
                Assert.Throws<ApplicationException>(() => Run(new ShiftEnergyViewProvider(), sources, day, ("Rollup", "Hourly"))).Message);
            Assert.Equal("Unsupported measurement set 'Energy'. Supported sets: Demand,Power.",
                Assert.Throws<ApplicationException>(() => Run(new LoadProfileViewProvider(), sources, day, ("MeasurementSet", "Energy"))).Message);
            Assert.Equal("Measurement list must contain exactly one measurement.",
                Assert.Throws<ProcessingException>(() => Run(new PeriodOverPeriodViewProvider(), sources, ("SingleMeasurement", Measurements(10, 11)))).Message);
            // without its periods
            Assert.Equal("argument", Assert.Throws<ArgumentNullException>(() => Run(new PeriodOverPeriodViewProvider(), sources, ("SingleMeasurement", Measurements(10)))).ParamName);
            var rates = new EnergyCostArgument();
            rates.WagesRates.Add(new EnergyCostWagesRateArgument { SourceId = 1, MeasurementId = 10, RateValue = 2 });
            // The wages rate names source 1 and measurement 10, but with no date range the
            // interval fetch fails.
            Assert.Equal("Failed to retrieve interval data for one or more WAGES Source-Measurement pairs.", // without its date range
                Assert.Throws<ApplicationException>(() => Run(new WagesCostViewProvider(), ("EnergyCost", rates))).Message);
            Assert.Equal("StoredProcedureViewProvider requires a value for stored procedure name argument 'ProcedureName'.",
                Assert.Throws<InvalidOperationException>(() => Run(new StoredProcedureViewProvider(), ("ReportId", "R1"))).Message);
        }

        [Theory]
        [InlineData("TabularData", true)]
        [InlineData("LoadProfile", true)]
        [InlineData("AlarmHistory", true)]
        [InlineData("PeriodOverPeriod", true)]
        [InlineData("WagesCost", false)]
        public void AViewWithoutData_WarnsThatItFoundNone_ExceptWagesCostWithoutWagesRates(string view, bool warns)
        {
            // The fields are filled so the PeriodOverPeriod view can run: one previous-day
            // comparison rolled up hourly in UTC.
            var period = new PeriodOverPeriodArgument { ComparisonPeriod = PeriodOverPeriodArgument.ComparisonPeriodTypes.Daily,
                ComparisonInterval = PeriodOverPeriodArgument.ComparisonIntervals.PreviousDay, NumberOfComparisons = 1, RollupPeriod = "Hourly",
                SelectedTimeZone = DateRangeArgument.TimeZoneType.Custom, TimeZoneId = "UTC" };

            // Every view in the theory gets this same set of arguments.
            var result = Run(ViewNamed(view), ("MultipleSources", Sources(1)), ("MultipleMeasurements", Measurements(10)), ("SingleMeasurement", Measurements(10)),
                ("DateRange", Range(new DateTime(2026, 1, 12), new DateTime(2026, 1, 13))), ("MeasurementSet", "Demand"), ("PeriodOverPeriod", period),
                ("MultiplePriorityRanges", new PriorityRange[0]), ("EnergyCost", new EnergyCostArgument()));

            Assert.Equal(0, result.Table.Rows.Count);
            // The per-source NODATAFORSOURCEORMEASUREMENT ids are left out, so only the general
            // NODATA warning is compared; WagesCost with an empty EnergyCost must give none.
            Assert.Equal(warns ? new[] { "NODATA" } : new string[0], result.MessageIds.Where(id => id != "NODATAFORSOURCEORMEASUREMENT"));
            if (warns)
            {
                Assert.Equal("No data was found for the report's arguments.", result.Messages.First(m => m.MessageId == "NODATA").Description);
            }
        }
    }
}
