/*
 * Checks the load profile and energy cost views against canned database answers. Each test
 * registers sources, measurements, configuration rows and procedure answer rows, then runs a
 * provider and compares its table and messages with expected text. The constructor clears the
 * store and adds the two sources before each test. PowerTriangles and Demand add the shared power
 * data, while the cost tests add their own rates and time-of-use schedule. The traced cases cover
 * register differences and rollover, summed power triangles, time-of-use pricing, and per-source,
 * site and coincident peak demand.
 */
using System;
using System.Linq;
using IonDataApi;
using ValreNex.Reporting.View.Provider;
using ValreNex.Reporting.View.ViewArguments;
using Xunit;
using static Reporting.Tests.View;

namespace Reporting.Tests
{
    /// <summary>The load profile views (kW, kVAR, kVA from the power triangle procedure) and the energy cost views.</summary>
    [Collection(ReportingCollection.Name)]
    public sealed class PowerAndCostViewTests
    {
        // 2026-01-12 00:00 in New York (EST, UTC-5)
        private static readonly DateTime Midnight = new DateTime(2026, 1, 12, 5, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Runs before each test, so the measurements and rows of one test never reach another.
        /// </summary>
        public PowerAndCostViewTests()
        {
            DataStore.Clear();
            Source(1, "Main");
            Source(2, "Feeder");
        }

        /// <summary>
        /// One local day, midnight to midnight, in the zone the range gets when none is named.
        /// </summary>
        private static DateRangeArgument Day12 => Range(new DateTime(2026, 1, 12), new DateTime(2026, 1, 13));

        /// <summary>
        /// The power triangle of the main meter (whose active power is configured as its "kW total") and the feeder (the
        /// default measurements), as the procedure answers for each source and the measurement names asked.
        /// </summary>
        private static void PowerTriangles()
        {
            // Ids 80 to 83 are the measurement ids that the answer rows below refer to.
            Measurement(80, "Active Power", "kW");
            Measurement(81, "kW total", "kW");
            Measurement(82, "Reactive Power", "kVAR");
            Measurement(83, "Apparent Power", "kVA");
            // Maps Main's configured active power to measurement 81. The view then asks the
            // procedure for "kW total" for Main, and for the default "Active Power" for Feeder,
            // which has no such row.
            Row("LogicalMeasurements", "ConfigurationItemKey", "LoadProfilePower_Active", "SourceID", 1, "MeasurementID", 81);
            // Adds one procedure answer: the @-prefixed pairs are the call it answers and the rest
            // are its columns, as the decoy row for Main shows.
            void Triangle(int source, string active, int minutes, double kw, double kvar, object kva) => Row("spDAL_GetPowerTriangleData",
                "@SourceIDs", source.ToString(), "@ActiveMeasurementName", active, "@ReactiveMeasurementName", "Reactive Power",
                "SourceId", source, "TimestampUtc", Midnight.AddMinutes(minutes), "Active", kw, "Reactive", kvar, "Apparent", kva,
                "ActiveMeasurementID", source == 1 ? 81 : 80, "ReactiveMeasurementID", 82, "ApparentMeasurementID", 83);
            // Null apparent power: Main has no kVA, shown as _ in the expected rows.
            Triangle(1, "kW total", 0, 100, 30, null);
            Triangle(1, "kW total", 15, 110, 35, null);
            Triangle(1, "Active Power", 0, 999, 999, null); // not the main meter's configured active power
            // Feeder's answer carries its own kVA of 50, the 40-30-50 triangle.
            Triangle(2, "Active Power", 0, 40, 30, 50.0);
        }

        [Fact]
        public void LoadProfile_GivesEachSourcesKwKvarKva_OfItsConfiguredOrDefaultMeasurements()
        {
            PowerTriangles();

            var result = Run(new LoadProfileViewProvider(), ("MultipleSources", Sources(1, 2)), ("DateRange", Day12), ("MeasurementSet", "Power"));

            // Main's two times come before Feeder's, and the 999 values of the decoy answer never
            // appear.
            Assert.Equal("Main 2026-01-12 100 Active kW 30 Reactive kVAR _ Apparent|Main 2026-01-12 00:15 110 Active kW 35 Reactive kVAR _ Apparent|" +
                         "Feeder 2026-01-12 40 Active kW 30 Reactive kVAR 50 Apparent",
                result.Rows("SourceName", "Timestamp", "KwValue", "KwMeasurementName", "KwMeasurementUnitShortName", "KvarValue", "KvarMeasurementName",
                    "KvarMeasurementUnitShortName", "KvaValue", "KvaMeasurementName"));
            // Main's missing kVA raises no message.
            Assert.Empty(result.Messages);
        }

        /// <summary>
        /// Traced: at midnight kW is 100+40 = 140 and kVAR is 30+30 = 60, so kVA = sqrt(140^2+60^2)
        /// = sqrt(23200) ≈ 152.315. At 00:15 only Main logged, so kVA = sqrt(110^2+35^2) =
        /// sqrt(13325) ≈ 115.434. Feeder's own 50 kVA is not summed in.
        /// </summary>
        [Fact]
        public void LoadProfileSummary_SumsTheSourcesKwAndKvarPerTime_AndDerivesTheKva()
        {
            PowerTriangles();

            var result = Run(new LoadProfileSummaryViewProvider(), ("MultipleSources", Sources(1, 2)), ("DateRange", Day12), ("MeasurementSet", "Power"));

            // The kVA rows carry measurement id 83 even though their values are derived.
            Assert.Equal("2026-01-12 140 Active 60 Reactive 152.315 83 Apparent|2026-01-12 00:15 110 Active 35 Reactive 115.434 83 Apparent",
                result.Rows("Timestamp", "KwValue", "KwMeasurementName", "KvarValue", "KvarMeasurementName", "KvaValue", "KvaMeasurementId", "KvaMeasurementName"));
        }

        /// <summary>
        /// Traced: Main's register gives 1100-1000 = 100 and 1250-1100 = 150, and the drop to 20 is
        /// taken as 20 kWh after a rollover. That is 270 kWh at 0.1 = 27. Feeder's runtime of 1 + 1
        /// = 2 h at a rate of 2 gives 4. The third pair has no data and gives only a message.
        /// </summary>
        [Fact]
        public void WagesCost_IsTheLoggedAmountOfEachRatedPairTimesItsRate_RegistersCountedByInterval()
        {
            Measurement(50, "kWh del", "kWh", cumulative: true);
            Measurement(51, "Hours Run", "h");
            // the main meter's register rolls over after 07:00
            foreach (var (hours, reading) in new[] { (0, 1000.0), (1, 1100.0), (2, 1250.0), (3, 20.0) })
            {
                Logged(1, 50, Midnight.AddHours(hours), reading);
            }
            // Not cumulative, so the two hours are summed as they are.
            Logged(2, 51, Midnight, 1);
            Logged(2, 51, Midnight.AddHours(1), 1);
            var rates = new EnergyCostArgument();
            rates.WagesRates.Add(new EnergyCostWagesRateArgument { SourceId = 1, MeasurementId = 50, RateValue = 0.1, UserDefinedMeasurementName = "Energy" });
            rates.WagesRates.Add(new EnergyCostWagesRateArgument { SourceId = 2, MeasurementId = 51, RateValue = 2, UserDefinedMeasurementName = "Runtime" });
            // Feeder has no kWh del data, so this pair yields the no-data message.
            rates.WagesRates.Add(new EnergyCostWagesRateArgument { SourceId = 2, MeasurementId = 50, RateValue = 0.1, UserDefinedMeasurementName = "Energy" });

            // No sources argument is given; the sources in the result are those of the rate pairs.
            var result = Run(new WagesCostViewProvider(), ("DateRange", Day12), ("EnergyCost", rates));

            // 100 + 150 + 20 (the reading after the rollover) kWh; 2 hours
            Assert.Equal("Main kWh del Energy kWh 270 0.1 27|Feeder Hours Run Runtime h 2 2 4",
                result.Rows("SourceName", "MeasurementName", "UserDefinedMeasurementName", "MeasurementUnitName", "Value", "Rate", "Cost"));
            // Exactly these two messages, the rollover first.
            Assert.Equal(new[] { "INTERVALDATAROLLOVERDETECTED", "NODATAFORSOURCEORMEASUREMENT" }, result.MessageIds);
            Assert.Equal("No data was found for source 'Feeder' and measurement 'kWh del'.", result.Messages[1].Description);
        }

        /// <summary>Demand (kW of measurement 70) of the sources at the hours (UTC) given, and the energy rates and schedule if asked.</summary>
        private static void Demand(params (int Source, int Hour, double Kw)[] readings)
        {
            // Registers measurement 70 before the configuration rows that point at it.
            Measurement(70, "kW demand", "kW");
            // Distinct, so a source with several readings gets only one configuration row.
            foreach (int source in readings.Select(r => r.Source).Distinct())
            {
                Row("LogicalMeasurements", "ConfigurationItemKey", "EnergyCost_kW", "SourceID", source, "MeasurementID", 70);
            }
            foreach (var reading in readings)
            {
                // One procedure answer per reading, keyed on the source and the demand
                // measurement's name, with only the active value filled.
                Row("spDAL_GetPowerTriangleData", "@SourceIDs", reading.Source.ToString(), "@ActiveMeasurementName", "kW demand",
                    "SourceId", reading.Source, "TimestampUtc", new DateTime(2026, 1, 12, reading.Hour, 0, 0, DateTimeKind.Utc), "Active", reading.Kw, "ActiveMeasurementID", 70);
            }
        }

        /// <summary>
        /// Traced energy: Main's 1010-1000 = 10 kWh, stamped 09:00, is on-peak at 0.2, costing 2.
        /// Main's 1015-1010 = 5 kWh at 21:00 is off-peak at 0.1, costing 0.5. Feeder's 2 kWh at
        /// 09:00 costs 0.4, and Feeder has no off-peak interval. Demand: each source's peak in each
        /// period is priced. The site sums to 120 at 09:00 and 140 at 10:00 on-peak, so the
        /// aggregated rows price Main's 80 and Feeder's 60 at 10:00. Off-peak, they price both
        /// sources at 21:00.
        /// </summary>
        [Fact]
        public void EnergyAndDemandCost_PricesEnergyPerTimeOfUse_AndEachSourcesAndTheSitesPeakDemand()
        {
            // time of use in UTC: on-peak 08:00-20:00, off-peak the rest
            Row("TouSchedulePeriods", "TouScheduleID", 7, "TouPeriod", "On", "StartMinute", 8 * 60, "EndMinute", 20 * 60);
            // The end comes before the start, so off-peak wraps from 20:00 past midnight to 08:00.
            Row("TouSchedulePeriods", "TouScheduleID", 7, "TouPeriod", "Off", "StartMinute", 20 * 60, "EndMinute", 8 * 60);
            Measurement(60, "kWh del", "kWh", cumulative: true);
            foreach (int source in new[] { 1, 2 })
            {
                // Points the energy cost of each source at measurement 60.
                Row("LogicalMeasurements", "ConfigurationItemKey", "EnergyCost_kWh", "SourceID", source, "MeasurementID", 60);
            }
            foreach (var (source, hour, reading) in new[] { (1, 7, 1000.0), (1, 9, 1010.0), (1, 21, 1015.0), (2, 7, 200.0), (2, 9, 202.0) })
            {
                Logged(source, 60, new DateTime(2026, 1, 12, hour, 0, 0), reading);
            }
            // the site's (summed) on-peak demand peaks at 10:00, when neither source has its own peak
            Demand((1, 9, 100), (1, 10, 80), (1, 21, 40), (2, 9, 20), (2, 10, 60), (2, 21, 30));
            // Time-of-use rates from schedule 7, whose two periods are the rows above.
            var rates = new EnergyCostArgument { UseTouRates = true, TouScheduleId = 7 };
            rates.EnergyMeasurementRates.Add(new EnergyCostMeasurementRateArgument { MeasurementName = "kWh", TouPeriodName = "On", RateValue = 0.2 });
            rates.EnergyMeasurementRates.Add(new EnergyCostMeasurementRateArgument { MeasurementName = "kWh", TouPeriodName = "Off", RateValue = 0.1 });
            rates.DemandMeasurementRates.Add(new EnergyCostMeasurementRateArgument { MeasurementName = "kW", TouPeriodName = "On", RateValue = 5 });
            rates.DemandMeasurementRates.Add(new EnergyCostMeasurementRateArgument { MeasurementName = "kW", TouPeriodName = "Off", RateValue = 1 });

            // the provider is obsolete and not exported: it is made here, and its demand calculator runs as it calls it
            var result = Run(new EnergyAndDemandCostViewProvider(), ("MultipleSources", Sources(1, 2)),
                ("DateRange", Range(new DateTime(2026, 1, 12), new DateTime(2026, 1, 13), "UTC")), ("EnergyCost", rates));

            // Only the demand rows carry a timestamp, their peak time; the energy rows end with
            // the cost.
            Assert.Equal(string.Join("|",
                    "Energy Main On kWh 10 0.2 2", "Energy Main Off kWh 5 0.1 0.5", "Energy Feeder On kWh 2 0.2 0.4",
                    "Demand Main On kW 100 5 500 09:00", "Demand Main Off kW 40 1 40 21:00", "Demand Feeder On kW 60 5 300 10:00", "Demand Feeder Off kW 30 1 30 21:00",
                    "AggregatedDemand Main On kW 80 5 400 10:00", "AggregatedDemand Feeder On kW 60 5 300 10:00",
                    "AggregatedDemand Main Off kW 40 1 40 21:00", "AggregatedDemand Feeder Off kW 30 1 30 21:00"),
                string.Join("|", result.Table.Rows.Cast<System.Data.DataRow>().Select(r => string.Join(" ",
                    new[] { "MeasurementCategory", "SourceName", "TouPeriod", "MeasurementName", "Value", "Rate", "Cost" }.Select(c => Text(r[c]))) +
                    (r.IsNull("Timestamp") ? "" : $" {(DateTime)r["Timestamp"]:HH:mm}"))));
        }

        /// <summary>
        /// Traced: Feeder's own peak is 50 at 09:00, 50 x 5 = 250. Main's peak is 120 at 10:00,
        /// costing 600; it appears though only Feeder is asked for, flagged as the main meter.
        /// Feeder's coincident demand is its 20 at 10:00, costing 100.
        /// </summary>
        [Fact]
        public void EnergyAndDemandCost_CoincidentDemand_IsEachSubMetersDemandAtTheMainMetersPeak()
        {
            Demand((1, 9, 100), (1, 10, 120), (2, 9, 50), (2, 10, 20));
            var rates = new EnergyCostArgument { IsCoincidentDemand = true, MainMeterId = 1 };
            // No period name is given, as this test sets no time-of-use schedule.
            rates.DemandMeasurementRates.Add(new EnergyCostMeasurementRateArgument { MeasurementName = "kW", RateValue = 5 });

            var result = Run(new EnergyAndDemandCostViewProvider(), ("MultipleSources", Sources(2)),
                ("DateRange", Range(new DateTime(2026, 1, 12), new DateTime(2026, 1, 13), "UTC")), ("EnergyCost", rates));

            Assert.Equal("Demand Feeder False 50 250 09:00|Demand Main True 120 600 10:00|CoincidentDemand Feeder False 20 100 10:00",
                string.Join("|", result.Table.Rows.Cast<System.Data.DataRow>().Select(r =>
                    $"{r["MeasurementCategory"]} {r["SourceName"]} {r["IsMainMeter"]} {Text(r["Value"])} {Text(r["Cost"])} {(DateTime)r["Timestamp"]:HH:mm}")));
        }
    }
}
