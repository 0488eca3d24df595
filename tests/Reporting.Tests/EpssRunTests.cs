/*
 * Covers the EPSS run views over a stored run: results against criteria, run history and activity
 * summary, generator run summaries, group descriptions, ATS detail, generator capacity, ATS load,
 * and the messages given when arguments or data are missing. Most tests start from RunWithResults,
 * which adds to Fill the evaluation criteria, stored run 7, its per-test results and its stored
 * events; some also log series on a meter. The columns ending in Utc show 14:MM, while the local
 * columns show Eastern group time, five hours earlier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IonDataApi;
using JaldeMex.Power.Solutions.EPSS.View.Argument;
using JaldeMex.Power.Solutions.EPSS.View.Provider;
using Xunit;
using static Reporting.Tests.EpssData;
using static Reporting.Tests.View;

namespace Reporting.Tests
{
    /// <summary>The EPSS run views: the stored runs and their results, the generator's runs from its events, its test evaluation.</summary>
    [Collection(ReportingCollection.Name)]
    public sealed class EpssRunTests
    {
        /// <summary>
        /// Each test seeds its own data, since some call Fill with another evaluation method.
        /// </summary>
        public EpssRunTests()
        {
            DataStore.Clear();
        }

        /// <summary>
        /// Seeds run 7 with results for both devices and the events that bound the run: generator
        /// Start at 14:01, EPS Available at 14:01:12, Stopped at 14:40, and ATS events 12 at 14:01
        /// and 14 at 14:41.
        /// </summary>
        private static void RunWithResults()
        {
            Fill();
            // Minimum Load (type 1) at threshold 50 for 20 minutes, and Engine Temperature (type
            // 4) at 150 for 10 minutes.
            Criteria(1, 1, 50, 20); Criteria(4, 1, 150, 10);
            StoredRun();
            // Every result belongs to run 7 and stage 1.
            void Result(int source, int type, double actual, double required, bool met) => Row("spEPSS_GetRunResults", "@RunID", 7, "LogicalSourceID", source,
                "TestTypeID", type, "SequenceNumber", 1, "ActualSeconds", actual, "RequiredSeconds", required, "CriteriaMet", met);
            // The generator passes type 1 (1500 s against 1200 s) and fails type 4 (300 s against
            // 600 s). The ATS passes type 5 (6 s against 10 s) and fails type 6 (12 s against 10
            // s).
            Result(Generator, 1, 1500, 1200, true); Result(Generator, 4, 300, 600, false); Result(Ats, 5, 6, 10, true); Result(Ats, 6, 12, 10, false);
            // Minute 1.2 puts EPS Available at 14:01:12.
            StoredEvent(Generator, 1, 1); StoredEvent(Ats, 12, 1); StoredEvent(Generator, 5, 1.2); StoredEvent(Generator, 2, 40); StoredEvent(Ats, 14, 41);
        }

        [Fact]
        public void RunResult_GivesTheLeadAtsTimes_AndTheGeneratorsTests_AgainstTheirCriteria()
        {
            RunWithResults();
            // The ATS row shows type 5 as the transfer time and type 6 as the time to EPS
            // available. The generator shows 250 kW, which is 50 % of its 500 kW nameplate. Its
            // durations are 1500 s as 00:25:00 and 300 s as 00:05:00, and it fails overall because
            // type 4 failed.
            var result = Run(new RunResultViewProvider(), ("RunId", 7));
            Assert.Equal("ATS 1 True Life Safety 00:00:06 00:00:10 00:00:12 True False _ _ _ _|Gen A False _ _ _ _ False _ Load and Engine Test 250 00:25:00 00:05:00",
                result.Rows("SourceName", "IsLeadAts", "Priority", "AtsActualTransferTime", "AtsRequiredTransferTime", "AtsActualTimeToEpsAvailable", "TestCriteriaMet",
                    "TimeToEpsAvailableCriteriaMet", "TestType", "GeneratorLoadTestRequiredLoad", "GeneratorLoadTestActualDuration", "GeneratorEngineTemperatureTestActualDuration"));
        }

        [Fact]
        public void RunResult_OfALoadBankRun_GivesEachStagesRequiredLoad_FromItsOwnCriterion()
        {
            // Evaluation method 7 makes the generator's test a load bank test.
            Fill(evaluationMethod: 7);
            // Three stages of test type 3 at thresholds 40, 60 and 90. Taken against the 500 kW
            // nameplate, they give the 200, 300 and 450 kW checked below.
            Criteria(3, 1, 40, 1); Criteria(3, 2, 60, 1); Criteria(3, 3, 90, 1);
            StoredRun();
            for (int stage = 1; stage <= 3; stage++)
            {
                // Each stage needs its own result row, keyed by SequenceNumber.
                Row("spEPSS_GetRunResults", "@RunID", 7, "LogicalSourceID", Generator, "TestTypeID", 3, "SequenceNumber", stage, "ActualSeconds", 60.0, "RequiredSeconds", 60.0, "CriteriaMet", true);
            }

            // The generator's row is the last one of the view.
            Assert.Equal("Gen A 200 300 450", Run(new RunResultViewProvider(), ("RunId", 7)).Rows("SourceName", "GeneratorLoadBankTest1RequiredLoad",
                "GeneratorLoadBankTest2RequiredLoad", "GeneratorLoadBankTest3RequiredLoad").Split('|').Last());
        }

        [Fact]
        public void RunHistory_AndActivitySummary_GiveTheGroupsRuns_TheSummaryThoseInItsDates()
        {
            RunWithResults();
            // ActiveGenerators lists the generator's id 10, InactiveGenerators is empty ("_"), and
            // the reason id is the stored 2.
            Assert.Equal("7 Monthly test 2026-03-02 14:00 10 _ 2", Run(new RunHistoryViewProvider(), ("LogicalGroupIdArgument", Group), ("RefreshRunHistory", false))
                .Rows("RunId", "RunName", "StartDate", "ActiveGenerators", "InactiveGenerators", "RunReasonIdColumn"));
            // DateTimeOffset arguments do not survive the XML serializer (it writes them empty), so they are given as JSON
            var activity = Run(new ActivitySummaryViewProvider(), ("RunStartDate", "\"2026-03-01T00:00:00+00:00\""), ("RunEndDate", "\"2026-03-03T00:00:00+00:00\""));
            // The range from 1 to 3 March contains the run, whose 14:00 UTC start reads 09:00 in
            // Eastern time.
            Assert.Equal("North Campus Monthly test 2026-03-02 09:00 Test False", activity.Rows("EpssGroupName", "RunName", "RunStartDate", "RunReason", "TestCriteriaMet"));
        }

        [Fact]
        public void GeneratorRunViews_PairTheStoredStartAndStop_OfTheRun()
        {
            RunWithResults();
            // Start and stop are paired from the stored events 1 and 2, at 14:01 and 14:40 UTC and
            // 09:01 local.
            Assert.Equal("Gen A 500 2026-03-02 14:01 2026-03-02 14:40 2026-03-02 09:01", Run(new GeneratorRunSummaryViewProvider(), ("RunInformation", RunInfo(detected: true, runId: 7)))
                .Rows("GeneratorName", "NameplateRating", "StartUtc", "StopUtc", "StartLocal"));
            Assert.Equal("Gen A 2026-03-02 14:01 2026-03-02 14:40 True", Run(new GeneratorRunInformationSummaryViewProvider(), ("RunInformation", RunInfo(detected: true, runId: 7)),
                ("GeneratorSummary", new GeneratorSummaryArgument { ShowGeneratorSummary = true, ShowPassFail = true })).Rows("GeneratorName", "GeneratorStart", "GeneratorStop", "ShowPassFail"));
            // Duration is in hours: 14:01 to 14:40 is 39 minutes, or 0.65. A run with the Test
            // reason counts as non-emergency.
            Assert.Equal("Gen A Monthly test 2026-03-02 09:01 2026-03-02 09:40 Test 0.65 True", Run(new GeneratorRunTimeViewProvider(), ("LogicalGroupArgument", new LogicalGroupArgument { LogicalGroupId = Group }),
                ("DateRangeArgument", Range(Start.AddDays(-1), End.AddDays(1)))).Rows("LogicalSourceName", "RunName", "StartTime", "StopTime", "RunReasonLabel", "Duration", "NonEmergency"));
        }

        [Fact]
        public void GroupViews_DescribeTheGroup_ItsDevicesAndTheirMeasurements()
        {
            RunWithResults();
            // Two kW values on the generator's meter make the configuration's record count 2 for
            // kW Total.
            Series(GenMeter, Kw, 100, 300);
            // ReportStart is the run's start in UTC.
            Assert.Equal("North Campus 2026-03-02 14:00 True", Run(new ReportInfoViewProvider(), ("RunInformation", RunInfo(detected: true, runId: 7)), ("EventSummary", new EventSummaryArgument { ShowEvents = true }),
                ("ATSSummaryArgument", new ATSSummaryArgument()), ("GeneratorSummary", new GeneratorSummaryArgument())).Rows("ReportGroupName", "ReportStart", "ShowEventsSummary"));
            // The Eastern time zone constant resolves to the IANA id America/New_York.
            Assert.Equal("North Campus America/New_York", Run(new LogicalGroupViewProvider(), ("GroupID", Group), ("HasExcludedDevices", false), ("ExcludedGeneratorIDs", new List<int>()),
                ("ExcludedTransferSwitchIDs", new List<int>())).Rows("LogicalGroupName", "LogicalGroupTimezoneId"));
            // Neither device is excluded, and only the generator is flagged as one.
            Assert.Equal("ATS 1 False False|Gen A True False", Run(new LogicalGroupSummaryViewProvider(), ("RunInformation", RunInfo(detected: true, runId: 7)))
                .Rows("LogicalDeviceName", "IsGenerator", "IsExcludedFromGroup"));
            // The range spans a day on either side of the run, so both series points fall inside
            // it.
            var configuration = Run(new LogicalGroupConfigurationSummaryViewProvider(), ("LogicalGroupArgument", new LogicalGroupArgument { LogicalGroupId = Group }), ("DateRange", Range(Start.AddDays(-1), End.AddDays(1))));
            // Row 0 is the generator's kW Total, described by its nameplate and counting the 2
            // logged values.
            Assert.Equal("Gen A Nameplate: 500kW Electrical kW Total 2", configuration.Rows("GroupLogicalSourceNameColumn", "GroupSourceMetadaDescriptionColumn", "DataTypeColumn", "DataLogicalMeasurementNameColumn", "RecordCountColumn").Split('|')[0]);
            // Row 11 is the transfer switch's ATS kW; no values were logged on its meter, so its
            // count is 0.
            Assert.Equal("ATS 1 Priority: Life Safety - Req. Transfer Time 10s. Electrical Load ATS kW 0", configuration.Rows("GroupLogicalSourceNameColumn", "GroupSourceMetadaDescriptionColumn", "DataTypeColumn", "DataLogicalMeasurementNameColumn", "RecordCountColumn").Split('|')[11]);
        }

        [Fact]
        public void GroupConfiguration_CountsTheTransferSwitchsLoggedLoadRecords()
        {
            RunWithResults();
            // Two values on the transfer switch's meter give its ATS kW row a record count of 2.
            Series(AtsMeter, AtsKw, 100, 280);
            var configuration = Run(new LogicalGroupConfigurationSummaryViewProvider(), ("LogicalGroupArgument", new LogicalGroupArgument { LogicalGroupId = Group }), ("DateRange", Range(Start.AddDays(-1), End.AddDays(1))));
            Assert.Equal("ATS 1 Electrical Load ATS kW ATS 1 Meter ATS kW 2", configuration.Rows("GroupLogicalSourceNameColumn", "DataTypeColumn", "DataLogicalMeasurementNameColumn", "DataPhysicalSourceNameColumn", "DataPhysicalMeasurementNameColumn", "RecordCountColumn").Split('|')[11]);
        }

        [Fact]
        public void AtsDetail_GivesTheTransferTimeFromTheEvents_AndTheGeneratorsTimeToEpsAvailable()
        {
            RunWithResults();
            // The transfer switch is in emergency for 40 minutes, from event 12 at 14:01 to event
            // 14 at 14:41. Its required 10 comes from priority level 1, and the generator's
            // required 10 comes from its RequiredTimeToEpsAvailable.
            Assert.Equal("ATS 1 10 0 00:40:00 True|Gen A 10 12 _ False", Run(new ATSDetailViewProvider(), ("RunInformation", RunInfo(detected: true, runId: 7)),
                ("ATSSummaryArgument", new ATSSummaryArgument { ShowATSSummary = true, ShowPassFail = true, LeadATSID = Ats })).Rows("ATSName", "RequiredTransferTime", "ActualTransferTime", "InEmergency", "IsMainATS"));
        }

        [Fact]
        public void GeneratorCapacity_GivesThePriorityLoadsPeak_AgainstTheCapacityLessTheLargestGenerator()
        {
            Fill();
            // A second generator of 300 kW brings the group's total to 800 kW.
            Row("spEPSS_GetLogicalSources", "LogicalSourceID", 11, "GroupID", Group, "LogicalSourceName", "Gen B", "LogicalSourceType", "Generator", "NamePlateRating", 300);
            // Three values at 14:00, 14:01 and 14:02; the peak of 280 falls at 14:01, shown as
            // 09:01 local.
            Series(AtsMeter, AtsKw, 100, 280, 200);
            // 800 kW in all, 300 kW less the largest generator (its label reads "N-", its "1" lost)
            Assert.Equal("2026-03-02 09:01 Life Safety 280 Load|2026-03-02 Total Capacity:  800 GroupCapacity|2026-03-03 Total Capacity:  800 GroupCapacity|2026-03-02 N- 300 Capacity|2026-03-03 N- 300 Capacity", Run(new EPSSGeneratorCapacityViewProvider(), ("LogicalGroupArgument", new LogicalGroupArgument { LogicalGroupId = Group }),
                ("DateRangeArgument", Range(Start.Date, Start.Date.AddDays(1)))).Rows("Timestamp", "Name", "Value", "Type"));
        }

        [Fact]
        public void AtsLoad_RefusedByItsOwnLicenceCheck_GivesNoTransferSwitchLoad_AndItsNoDataMessage()
        {
            // The ATS load is logged in this test, so an empty result comes from the view's own
            // check and not from missing data.
            Fill();
            Series(AtsMeter, AtsKw, 100, 280);
            var result = Run(new AtsLoadViewProvider(), ("LogicalGroupArgument", new LogicalGroupArgument { LogicalGroupId = Group }), ("DateRangeArgument", Range(Start.AddDays(-1), End.AddDays(1))));
            Assert.Equal(0, result.Table.Rows.Count);
            Assert.Equal(new[] { "No ATS was configured for the source." }, result.MessageIds);
        }

        [Fact]
        public void MissingArgumentsAndNoData_EndInTheViewsMessages()
        {
            Fill();
            // With no RunId argument, the run id is 0 and the view throws instead of returning a
            // message.
            Assert.Equal("No run with ID=0 exists.", Assert.Throws<ApplicationException>(() => Run(new RunResultViewProvider())).Message);
            Assert.Equal("NODATA", string.Join(",", Run(new GeneratorTestSummaryViewProvider()).MessageIds));
            // The three NODATA messages come before the view's own no-data message.
            Assert.Equal("NODATA,NODATA,NODATA,NoData_SequenceOfEvents", string.Join(",", Run(new SequenceOfEventsViewProvider(), ("RunInformation", RunInfo()), ("EventSummary", new EventSummaryArgument { ShowGeneratorEvents = true })).MessageIds));
            Assert.Equal("GeneratorConfiguration,NODATA", string.Join(",", Run(new GeneratorEngineTemperatureDataDetailsViewProvider(), ("GeneratorID", 99)).MessageIds));
            Assert.Equal("NoData_ATSDetail", string.Join(",", Run(new ATSDetailViewProvider(), ("ATSSummaryArgument", new ATSSummaryArgument())).MessageIds));

            // a run of a group that does not exist
            var unknownGroup = RunInfo();
            // Group 99 has no rows in the store.
            unknownGroup.GroupArgument.LogicalGroupId = 99;
            Assert.Equal("EPSSGroupConfig,NoData_ReportInfo", string.Join(",", Run(new ReportInfoViewProvider(), ("RunInformation", unknownGroup), ("EventSummary", new EventSummaryArgument()),
                ("ATSSummaryArgument", new ATSSummaryArgument()), ("GeneratorSummary", new GeneratorSummaryArgument())).MessageIds));
            // The generator run summary reports the unknown group as a message; it does not throw.
            Assert.Equal("No group exists with Name or ID '99' in the database.", Run(new GeneratorRunSummaryViewProvider(), ("RunInformation", unknownGroup)).MessageIds[0]);
        }
    }
}
