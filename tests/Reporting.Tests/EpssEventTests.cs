/*
 * Checks the EPSS event chain in three stages for each device kind. The dual views list each
 * signal change, the interim views combine three signals' current states into an interim state
 * code, and the event views turn those into named events. The constructor seeds one group through
 * Fill, then generator status values through RawGen and transfer switch values through Logged, as
 * minute offsets from 14:00 UTC. The sequence-of-events tests check the merge of both devices'
 * events in Eastern group time, and a detected run that reads stored events instead.
 */
using IonDataApi;
using JaldeMex.Power.Solutions.EPSS.View.Argument;
using JaldeMex.Power.Solutions.EPSS.View.Provider;
using Xunit;
using static Reporting.Tests.EpssData;
using static Reporting.Tests.View;

namespace Reporting.Tests
{
    /// <summary>The EPSS event chain: recorded status values, their changes per signal, the events they make, the sequence of events.</summary>
    [Collection(ReportingCollection.Name)]
    public sealed class EpssEventTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts from this same seeded
        /// store.
        /// </summary>
        public EpssEventTests()
        {
            // Clear comes before Fill so that rows from earlier tests do not remain alongside this
            // group's rows.
            DataStore.Clear();
            Fill();
            // the generator starts (Starting then Running), signals EPS available, drops Starting while running, and stops
            RawGen(110, 1, 1); RawGen(111, 2, 1); RawGen(113, 2.5, 1); RawGen(110, 3, 0); RawGen(112, 40, 1); RawGen(111, 40, 0);
            // the transfer switch: test and emergency at once, then back to normal; the outage signal (not judged in a test) is left out
            Logged(AtsMeter, Test, Start.AddMinutes(1), 1); Logged(AtsMeter, Emergency, Start.AddMinutes(1), 1); Logged(AtsMeter, Outage, Start.AddMinutes(1), 1);
            // Normal drops to 0 in the same minute that Test and Emergency rise, so the interim
            // row at 14:01 shows Normal as Inactive.
            Logged(AtsMeter, Normal, Start.AddMinutes(1), 0);
            // Emergency clears and Normal returns at minute 41, and Test clears only at minute 42.
            Logged(AtsMeter, Emergency, Start.AddMinutes(41), 0); Logged(AtsMeter, Normal, Start.AddMinutes(41), 1); Logged(AtsMeter, Test, Start.AddMinutes(42), 0);
        }

        [Fact]
        public void GeneratorChain_RawStatusValues_BecomeSignalChanges_AndStartEpsAvailableStop()
        {
            // One dual row for each raw value in the order it occurred, named by the logical
            // measurement and sourced from the generator's meter.
            var dual = Run(new DualEventStatesGeneratorViewProvider(), ("RunInformation", RunInfo()));
            Assert.Equal("2026-03-02 14:01 Starting 1 Gen A Meter|2026-03-02 14:02 Running 1 Gen A Meter|2026-03-02 14:02 EPS Available 1 Gen A Meter|2026-03-02 14:03 Starting 0 Gen A Meter|2026-03-02 14:40 Stopped 1 Gen A Meter|2026-03-02 14:40 Running 0 Gen A Meter", dual.Rows("TimeStampUtc", "LogicalMeasurementName", "Value", "SourceName"));

            // "_" marks a signal with no value yet; the last column is the view's interim state
            // code for each combination.
            var interim = Run(new InterimEventStatesGeneratorViewProvider(), ("RunInformation", RunInfo()));
            Assert.Equal("2026-03-02 14:01 Active _ _ 1|2026-03-02 14:02 Active Active _ 3|2026-03-02 14:03 Inactive Active _ 2|2026-03-02 14:40 Inactive Active Active 6|2026-03-02 14:40 Inactive Inactive Active 4", interim.Rows("TimeStampUtc", "Starting", "Running", "Stopped", "InterimEventState"));

            // Only Start (14:01), Stopped (14:40) and EPS Available (14:02) become events, and EPS
            // Available is listed after the start and stop pair.
            var events = Run(new EventStatesGeneratorViewProvider(), ("RunInformation", RunInfo()));
            Assert.Equal("2026-03-02 14:01 Gen A 1 Start|2026-03-02 14:40 Gen A 2 Stopped|2026-03-02 14:02 Gen A 5 EPS Available", events.Rows("TimeStampUtc", "LogicalSourceName", "EventStateId", "EventState"));
        }

        [Fact]
        public void TransferSwitchChain_LoggedStatus_BecomesTestingAlternateSource_ThenDropOutAndNormal()
        {
            // The dual rows come grouped by signal, each signal's changes in time order.
            var dual = Run(new DualEventStatesTransferSwitchViewProvider(), ("RunInformation", RunInfo()), ("ATSSummaryArgument", new ATSSummaryArgument()));
            Assert.Equal("2026-03-02 14:01 Test 1|2026-03-02 14:42 Test 0|2026-03-02 14:01 Emergency 1|2026-03-02 14:41 Emergency 0|2026-03-02 14:01 Normal 0|2026-03-02 14:41 Normal 1", dual.Rows("TimeStampUtc", "LogicalMeasurementName", "Value"));

            // The three changes at 14:01 each give an interim row, so the same minute appears
            // three times.
            var interim = Run(new InterimEventStatesTransferSwitchViewProvider(), ("RunInformation", RunInfo()), ("ATSSummaryArgument", new ATSSummaryArgument()));
            Assert.Equal("2026-03-02 14:01 Active _ _ 1|2026-03-02 14:01 Active Active _ 3|2026-03-02 14:01 Active Active Inactive 3|2026-03-02 14:41 Active Inactive Inactive 1|2026-03-02 14:41 Active Inactive Active 5|2026-03-02 14:42 Inactive Inactive Active 4", interim.Rows("TimeStampUtc", "Test", "Emergency", "Normal", "InterimEventState"));

            // Event 12 combines Test and Emergency at 14:01, and the two changes at 14:41 give
            // events 13 and 14.
            var events = Run(new EventStatesTransferSwitchViewProvider(), ("RunInformation", RunInfo()), ("ATSSummaryArgument", new ATSSummaryArgument()));
            Assert.Equal("2026-03-02 14:01 12 Test and Emergency|2026-03-02 14:41 13 Test and Normal|2026-03-02 14:41 14 Normal", events.Rows("TimeStampUtc", "EventStateId", "EventState"));
        }

        [Fact]
        public void TransferSwitchEvents_InAnOutage_TakeTheOutageSignalForTest_AndNameItSo()
        {
            // The Outage signal was logged at the same minute as Test, so the event times and ids
            // match the test-mode run; only the names change.
            var events = Run(new EventStatesTransferSwitchViewProvider(), ("RunInformation", RunInfo(outage: true)), ("ATSSummaryArgument", new ATSSummaryArgument()));
            Assert.Equal("2026-03-02 14:01 12 Utility Power Outage and Emergency|2026-03-02 14:41 13 Utility Power Outage and Normal|2026-03-02 14:41 14 Normal", events.Rows("TimeStampUtc", "EventStateId", "EventState"));
        }

        [Fact]
        public void SequenceOfEvents_MergesTheGeneratorAndTransferSwitchEvents_InTimeOrder_InGroupTime()
        {
            // 14:01 UTC reads 09:01 in Eastern time; the transfer switch's event sorts before the
            // generator's event in the same minute.
            var result = Run(new SequenceOfEventsViewProvider(), ("RunInformation", RunInfo()),
                ("EventSummary", new EventSummaryArgument { ShowEvents = true, ShowATSEvents = true, ShowGeneratorEvents = true }), ("ATSSummaryArgument", new ATSSummaryArgument()));
            Assert.Equal("2026-03-02 09:01 ATS 1 Test and Emergency|2026-03-02 09:01 Gen A Start|2026-03-02 09:02 Gen A EPS Available|2026-03-02 09:40 Gen A Stopped|2026-03-02 09:41 ATS 1 Test and Normal|2026-03-02 09:41 ATS 1 Normal", result.Rows("Timestamp", "LogicalSourceName", "EventState"));
        }

        [Fact]
        public void SequenceOfEvents_OfADetectedRun_GivesItsStoredEvents_OfTheShownKind()
        {
            // The stored events are the generator's Start at 14:01 and Stopped at 14:40, and the
            // transfer switch's event 12, which is dropped because only generator events are asked
            // for.
            StoredRun();
            StoredEvent(Generator, 1, 1); StoredEvent(Ats, 12, 1); StoredEvent(Generator, 2, 40);
            var result = Run(new SequenceOfEventsViewProvider(), ("RunInformation", RunInfo(detected: true)),
                ("EventSummary", new EventSummaryArgument { ShowGeneratorEvents = true }), ("ATSSummaryArgument", new ATSSummaryArgument()));
            Assert.Equal("2026-03-02 09:01 Gen A Start|2026-03-02 09:40 Gen A Stopped", result.Rows("Timestamp", "LogicalSourceName", "EventState"));
        }
    }
}
