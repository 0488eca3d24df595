/*
 * Checks the EPSS generator views against rows seeded in the shared in-memory DataStore. Each test
 * seeds data through Fill, Criteria and Series, runs a view provider, and compares chosen columns
 * of its rows with an expected text that joins rows with '|'. The test-summary cases cover how
 * each evaluation method judges the minimum load, engine temperature, exhaust gas and load bank
 * tests. The last case walks the data, detail, chart and rollup views over one set of series.
 */
using IonDataApi;
using JaldeMex.Power.Solutions.EPSS.View.Provider;
using ValreNex.Reporting.View;
using Xunit;
using static Reporting.Tests.EpssData;
using static Reporting.Tests.View;

namespace Reporting.Tests
{
    /// <summary>The EPSS generator views over logged data: its test evaluation, its data, details, charts and rollups.</summary>
    [Collection(ReportingCollection.Name)]
    public sealed class EpssViewTests
    {
        /// <summary>
        /// Column names of the summary rows, in the order the expected texts list them; split on
        /// spaces where used.
        /// </summary>
        private const string Lcl = "LCLTestTypeName LCLEvaluationStage LCLTestRequiredThresholdRating LCLTestRequiredRunDuration LCLTestStartDateLocal LCLTestActualRunDuration LCLTestStatus LCLEvaluationStatus";

        /// <summary>
        /// xUnit creates a new instance for every test, so the store is cleared before each one.
        /// The Collection attribute keeps these tests from running in parallel with others that
        /// share the store.
        /// </summary>
        public EpssViewTests()
        {
            DataStore.Clear();
        }

        /// <summary>
        /// Runs a view with the generator id, its run's start and stop, and the run information
        /// from EpssData; all but one assertion here go through it.
        /// </summary>
        private static ViewResult Summary(IViewProvider view) =>
            Run(view, ("GeneratorID", Generator), ("GeneratorStart", Start), ("GeneratorStop", End), ("RunInformation", RunInfo()));

        [Fact]
        public void TestSummary_ByLongestContinuousLoad_PassesTheLoadTest_AndShowsTheFailedEngineTestBeside()
        {
            Fill(evaluationMethod: 1); // load test only: 50 % of 500 kW for 2 minutes; engine at 150 °F for 3 minutes is shown, not judged
            Criteria(1, 1, 50, 2); Criteria(4, 1, 150, 3);
            // Samples are one minute apart from 09:00 group time: 300 kW from 09:01 to 09:03
            // clears the 250 kW threshold (50 % of 500) for 2 minutes, meeting the 2 required.
            Series(GenMeter, Kw, 100, 300, 300, 300, 100);
            // Coolant is over 150 °F from 09:01 to 09:03, also 2 minutes, short of the 3 required,
            // so the engine row shows a False test status.
            Series(GenMeter, Coolant, 120, 160, 170, 180, 140);

            Assert.Equal("Minimum Load 1 250 2 2026-03-02 09:01 2 True True|Engine Temperature 1 150 3 2026-03-02 09:01 2 False _",
                Summary(new GeneratorTestSummaryViewProvider()).Rows(Lcl.Split(' ')));
        }

        [Fact]
        public void TestSummary_ByEngineAndExhaustGas_JudgesThoseTests_AndShowsThePassedLoadTestBesideUnjudged()
        {
            Fill(evaluationMethod: 5); // engine or exhaust test: neither passes, the passed load test is shown, not judged
            Criteria(1, 1, 50, 2); Criteria(4, 1, 150, 3); Criteria(2, 1, 650, 1);
            Series(GenMeter, Kw, 100, 300, 300, 300, 100);
            Series(GenMeter, Coolant, 120, 160, 170, 180, 140);

            // The exhaust test has criteria but no exhaust series, so it has no start and 0
            // minutes; the last column marks the load test as the one not used in this method's
            // evaluation.
            Assert.Equal("Engine Temperature 1 150 3 2026-03-02 09:01 2 False False True|Exhaust Gas 1 650 1 _ 0 False False True|Minimum Load 1 250 2 2026-03-02 09:01 2 True _ False",
                Summary(new GeneratorTestSummaryViewProvider()).Rows((Lcl + " LCLUsedInEvaluation").Split(' ')));
        }

        [Theory]
        [InlineData(12, 160, "Minimum Load False True|Engine Temperature True True|Exhaust Gas True True")] // load or engine test, overlapping the exhaust test
        [InlineData(13, 120, "Minimum Load False True|Engine Temperature False True|Exhaust Gas True True")] // load and engine test, or the exhaust test
        public void TestSummary_ByNonAssociativeMethods_JudgesOnlyThePassedTestsIntervals(int method, double coolant, string rows)
        {
            Fill(evaluationMethod: method); // the load test never passes, so it has no interval
            Criteria(1, 1, 50, 2); Criteria(4, 1, 150, 2); Criteria(2, 1, 650, 1);
            // 100 kW stays under the 250 kW threshold at every sample.
            Series(GenMeter, Kw, 100, 100, 100, 100, 100);
            // With coolant at 160 the engine test holds 2 minutes over 150 °F and passes; at 120
            // it never crosses.
            Series(GenMeter, Coolant, 120, coolant, coolant, coolant, 140);
            // 700 from 09:01 to 09:03 is over 650 for 2 minutes, past the 1 required, so the
            // exhaust test passes in both cases.
            Series(GenMeter, Exhaust, 500, 700, 700, 700, 600);

            // Evaluation status is True on every row in both cases, though the load test fails
            // and, for method 13, the engine test fails too.
            Assert.Equal(rows, Summary(new GeneratorTestSummaryViewProvider()).Rows("LCLTestTypeName", "LCLTestStatus", "LCLEvaluationStatus"));
        }

        [Fact]
        public void TestSummary_ByLoadBankStages_FindsEachStageAfterThePrevious_AndFailsAStageNeverReached()
        {
            Fill(evaluationMethod: 7);
            // Stage thresholds are 200, 300 and 450 kW, that is 40, 60 and 90 % of 500 kW.
            Criteria(3, 1, 40, 1); Criteria(3, 2, 60, 1); Criteria(3, 3, 90, 1);
            Series(GenMeter, Kw, 100, 250, 250, 350, 350, 100);

            // Stage 1 is found at 09:01 and reported with 2 minutes. Stage 2 is sought after it
            // and found at 09:03, where 350 kW begins, with 1 minute. Nothing reaches 450, so
            // stage 3 has no start and fails, and the evaluation is False on every row.
            Assert.Equal("Load Bank 1 200 1 2026-03-02 09:01 2 True False|Load Bank 2 300 1 2026-03-02 09:03 1 True False|Load Bank 3 450 1 _ 0 False False",
                Summary(new GeneratorTestSummaryViewProvider()).Rows(Lcl.Split(' ')));
        }

        [Fact]
        public void GeneratorDataViews_GiveEachKindsMeasurements_InGroupTime_WithThresholdsAndStageRollups()
        {
            Fill();
            Criteria(1, 1, 50, 2); Criteria(4, 1, 150, 1); Criteria(2, 1, 650, 1);
            Series(GenMeter, Kw, 100, 300, 300, 300, 100);
            Series(GenMeter, Coolant, 120, 160, 170, 180, 140);
            Series(GenMeter, Exhaust, 500, 600, 700, 800, 600);
            string[] data = { "Timestamp", "LogicalMeasurementName", "Value" }, rollup = { "Stage", "Quantity", "Min", "Avg", "Max", "Units" };

            // Asked for 09:01 to 09:02 only, the data view returns the single 14:01 sample, so the
            // sample at the stop is left out. Its timestamps read 14:xx for the same instants that
            // the group-time views below show as 09:xx.
            Assert.Equal("2026-03-02 14:01 kW Total 300", Run(new GeneratorDataViewProvider(), ("GeneratorID", Generator), ("GeneratorStart", Start.AddMinutes(1)),
                ("GeneratorStop", Start.AddMinutes(2)), ("ReportDateRange", Range(Start, End))).Rows(data));
            // Load % is kW over the 500 kW nameplate: 100 gives 20 and 300 gives 60.
            Assert.Equal("2026-03-02 09:00 kW Total 100|2026-03-02 09:01 kW Total 300|2026-03-02 09:02 kW Total 300|2026-03-02 09:03 kW Total 300|2026-03-02 09:04 kW Total 100|2026-03-02 09:00 Load % 20|2026-03-02 09:01 Load % 60|2026-03-02 09:02 Load % 60|2026-03-02 09:03 Load % 60|2026-03-02 09:04 Load % 20", Summary(new GeneratorElectricalDataDetailsViewProvider()).Rows(data));
            // The chart adds the 250 kW threshold as a two-point line at the first and last sample
            // times.
            Assert.Equal("2026-03-02 09:00 kW Total 100|2026-03-02 09:01 kW Total 300|2026-03-02 09:02 kW Total 300|2026-03-02 09:03 kW Total 300|2026-03-02 09:04 kW Total 100|2026-03-02 09:00 Min. Nameplate Load: 250|2026-03-02 09:04 Min. Nameplate Load: 250", Summary(new GeneratorElectricalChartSummaryViewProvider()).Rows(data));
            // Stage 1's rollup holds only 300 kW samples, so the 100 kW ends fall outside it.
            Assert.Equal("1 kW Total 300 300 300 kW", Summary(new GeneratorElectricalDataSummaryRollupViewProvider()).Rows(rollup));
            // defect: the engine temperature details alone stay in UTC, not group time
            Assert.Equal("2026-03-02 14:00 Coolant Temperature 120|2026-03-02 14:01 Coolant Temperature 160|2026-03-02 14:02 Coolant Temperature 170|2026-03-02 14:03 Coolant Temperature 180|2026-03-02 14:04 Coolant Temperature 140", Summary(new GeneratorEngineTemperatureDataDetailsViewProvider()).Rows(data));
            // The engine chart adds its 150 °F threshold the same way, labelled 'Min. ET: 150'.
            Assert.Equal("2026-03-02 09:00 Coolant Temperature 120|2026-03-02 09:01 Coolant Temperature 160|2026-03-02 09:02 Coolant Temperature 170|2026-03-02 09:03 Coolant Temperature 180|2026-03-02 09:04 Coolant Temperature 140|2026-03-02 09:00 Min. ET: 150|2026-03-02 09:04 Min. ET: 150", Summary(new GeneratorEngineTemperatureChartSummaryViewProvider()).Rows(data));
            // A minimum of 160, a maximum of 170 and an average of 165 mean only the 160 and 170
            // samples are rolled up, not the 180 at 09:03.
            Assert.Equal("1 Coolant Temperature 160 165 170 °F", Summary(new GeneratorEngineTemperatureDataSummaryRollupViewProvider()).Rows(rollup));
            Assert.Equal("2026-03-02 09:00 Exhaust Temperature 500|2026-03-02 09:01 Exhaust Temperature 600|2026-03-02 09:02 Exhaust Temperature 700|2026-03-02 09:03 Exhaust Temperature 800|2026-03-02 09:04 Exhaust Temperature 600", Summary(new GeneratorExhaustGasDataDetailsViewProvider()).Rows(data));
            Assert.Equal("2026-03-02 09:00 Exhaust Temperature 500|2026-03-02 09:01 Exhaust Temperature 600|2026-03-02 09:02 Exhaust Temperature 700|2026-03-02 09:03 Exhaust Temperature 800|2026-03-02 09:04 Exhaust Temperature 600|2026-03-02 09:00 Min. EGT: 650|2026-03-02 09:04 Min. EGT: 650", Summary(new GeneratorExhaustGasChartSummaryViewProvider()).Rows(data));
            // Minimum, average and maximum are all 700, so only the 700 sample at 09:02 is rolled
            // up, neither the 600s nor the 800.
            Assert.Equal("1 Exhaust Temperature 700 700 700 °F", Summary(new GeneratorExhaustGasDataSummaryRollupViewProvider()).Rows(rollup));
        }
    }
}
