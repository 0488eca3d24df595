/*
 * Checks the UPS auto-test view, which pairs the battery-test alarms of a UPS group's devices into
 * tests with a start, an end and a result. The constructor sets up two UPS groups and their
 * devices' sources, and Alarm adds UPS A status alarms as rows of the alarm procedure for the span
 * the view asks for. AutoTest runs the view for group 1 over the week from 2 March, and Tests
 * keeps only the rows that carry a result, ordered by start. The cases cover a test that starts
 * before the range, a start with no completion, a completion with no start, and how each
 * completion's cause value is judged.
 */
using System;
using System.Data;
using System.Linq;
using IonDataApi;
using JaldeMex.Power.Solutions.EPSS.View.Argument;
using JaldeMex.Power.Solutions.EPSS.View.Provider;
using Xunit;
using static Reporting.Tests.View;

namespace Reporting.Tests
{
    /// <summary>
    /// The UPS auto-test view: the battery test alarms of a UPS group's devices (020's alarm history over spDAL_GetAlarms) paired
    /// into tests with their results.
    /// </summary>
    [Collection(ReportingCollection.Name)]
    public sealed class EpssUpsAutoTestTests
    {
        /// <summary>
        /// The effect values of the alarms that start a test and complete one.
        /// </summary>
        private const string InProgress = "A battery test is in-progress.", Completed = "A battery test has been completed.";

        public EpssUpsAutoTestTests()
        {
            DataStore.Clear();
            // Group 1 holds UPS A and UPS B on sources 5 and 6. Group 2's UPS C is outside the
            // query, which is why the alarm rows are keyed to source ids "5,6".
            Row("spEPSS_GetUpsGroups", "UpsGroupID", 1, "UpsGroupName", "Data Hall", "DeviceID", 51, "DeviceName", "UPS A", "SourceID", 5);
            Row("spEPSS_GetUpsGroups", "UpsGroupID", 1, "UpsGroupName", "Data Hall", "DeviceID", 52, "DeviceName", "UPS B", "SourceID", 6);
            Row("spEPSS_GetUpsGroups", "UpsGroupID", 2, "UpsGroupName", "Plant", "DeviceID", 53, "DeviceName", "UPS C", "SourceID", 7);
            Source(5, "Site.UPS_A"); Source(6, "Site.UPS_B"); Source(7, "Site.UPS_C");
        }

        /// <summary>
        /// A battery status alarm of UPS A at the UTC time, as the alarm procedure answers for the week from 2 March 2026 (Eastern),
        /// asked from 3 days before it.
        /// </summary>
        private static void Alarm(string utc, string effectValue, string causeValue) => Row("spDAL_GetAlarms", "@SourceIDs", "5,6", "@StartDatesUtc", "2026-02-27 05:00:00",
            "@EndDatesUtc", "2026-03-09 04:00:00", "SourceId", 5, "TimestampUtc", DateTime.Parse(utc + "Z").ToUniversalTime(), "Priority", 128,
            "Cause", "Status", "CauseValue", causeValue, "Effect", "Battery Test", "EffectValue", effectValue);

        /// <summary>
        /// The week runs from 2 March 00:00 Eastern (05:00 UTC) to 9 March 00:00, after the
        /// daylight saving change (04:00 UTC). These are the end dates in Alarm's rows, whose start
        /// is 3 days earlier, 27 February 05:00.
        /// </summary>
        private static ViewResult AutoTest() => Run(new UpsAutoTestViewProvider(), ("UpsGroupList", new UpsGroupListArgument { UpsGroupIds = { 1 } }),
            ("DateRange", Range(new DateTime(2026, 3, 2), new DateTime(2026, 3, 9))));

        /// <summary>The view's test rows (its alarm rows have no result), by their start.</summary>
        private static string Tests(ViewResult result, params string[] columns)
        {
            // Clone copies only the table's columns, so the filtered rows can be imported into an
            // otherwise empty table.
            var tests = new ViewResult { Table = result.Table.Clone() };
            // The alarm rows have a null AutoTestResult, so the filter keeps only the test rows,
            // sorted by their start time.
            Array.ForEach(result.Table.Select("AutoTestResult IS NOT NULL", "TimestampUtc"), tests.Table.ImportRow);
            return tests.Rows(columns);
        }

        [Fact]
        public void UpsAutoTest_PairsEachTestStartWithItsCompletion_IncludingATestStartedBeforeTheRange_AndWarnsOfADeviceWithoutTests()
        {
            Alarm("2026-02-28 10:00", InProgress, "256"); Alarm("2026-02-28 10:05", Completed, "0"); // a test before the range: left out
            // This test starts at 20:00 UTC on 1 March, before the range opens at 05:00 UTC on 2
            // March. It is kept because its completion falls inside the range.
            Alarm("2026-03-01 20:00", InProgress, "256"); Alarm("2026-03-02 16:00", Completed, "0");
            // Cause value 4 on the completion makes this test a FAIL.
            Alarm("2026-03-03 14:00", InProgress, "1"); Alarm("2026-03-03 14:05", Completed, "4");
            // The start on 4 March gets no completion before the next start, so it stays
            // INCOMPLETE; the start on 5 March pairs with the completion at 14:10.
            Alarm("2026-03-04 14:00", InProgress, "256"); Alarm("2026-03-05 14:00", InProgress, "256"); Alarm("2026-03-05 14:10", Completed, "2");

            var result = AutoTest();

            Assert.Equal("UPS A 5 2026-03-01 20:00 2026-03-02 16:00 PASS 1 Data Hall|UPS A 5 2026-03-03 14:00 2026-03-03 14:05 FAIL 1 Data Hall|" +
                "UPS A 5 2026-03-04 14:00 _ INCOMPLETE 1 Data Hall|UPS A 5 2026-03-05 14:00 2026-03-05 14:10 UNKNOWN 1 Data Hall",
                Tests(result, "SourceName", "SourceId", "TimestampUtc", "TestEndTimestampUtc", "AutoTestResult", "UpsGroupId", "UpsGroupName"));
            // UPS B has no alarms, which gives the warning about a device without tests.
            Assert.Equal(new[] { "No UPS autotests found for the defined activity period." }, result.MessageIds);
        }

        [Theory]
        [InlineData("0", "PASS")]
        [InlineData("4", "FAIL")]
        [InlineData("1", "FAIL")]
        [InlineData("5", "FAIL")]
        [InlineData("2", "UNKNOWN")]
        [InlineData("256", "UNKNOWN")]
        public void UpsAutoTest_JudgesATestByTheCompletionsCauseValue_FailedOnBit4Or1_PassedOnNone(string causeValue, string judged)
        {
            // Only the completion's cause value changes between cases; the start always carries
            // 256.
            Alarm("2026-03-03 14:00", InProgress, "256"); Alarm("2026-03-03 14:05", Completed, causeValue);

            Assert.Equal(judged, Tests(AutoTest(), "AutoTestResult"));
        }

        [Fact]
        public void UpsAutoTest_ACompletionWithoutAStart_IsATestWithItsEndOnly()
        {
            // With no start, the test's start time is empty and its end is the completion's time.
            Alarm("2026-03-03 14:05", Completed, "0");

            var result = AutoTest();

            Assert.Equal("UPS A _ 2026-03-03 14:05 PASS", Tests(result, "SourceName", "TimestampUtc", "TestEndTimestampUtc", "AutoTestResult"));
            // the alarm itself is not a row of the view
            Assert.Equal("UPS A _ 2026-03-03 14:05 PASS", result.Rows("SourceName", "TimestampUtc", "TestEndTimestampUtc", "AutoTestResult"));
        }
    }
}
