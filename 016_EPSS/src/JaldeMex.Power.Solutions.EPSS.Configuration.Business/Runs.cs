// EPSS runs and events: a run is one operation of a group's generators (from start to stop, for a reason), with the
// generators and transfer switches that took part and the results of their evaluation; events are the state changes of the
// generators and transfer switches (EventStates), as the event processors find them and as the run store keeps them.
using System;
using System.Collections.Generic;
using System.Linq;
using Resources = JaldeMex.Power.Solutions.EPSS.View.Provider.Resources.EPSSViewProviderResources;

namespace JaldeMex.Power.Solutions.EPSS.Configuration.Business
{
    /// <summary>
    /// Stored as the run's RunReasonID; a missing id reads as Unknown.
    /// </summary>
    public enum RunReason
    {
        Unknown = 0,
        Emergency = 1,
        Test = 2,
        /// <summary>A run ended by the generators stopping, its reason not recorded.</summary>
        GeneratorStop = 3
    }

    /// <summary>
    /// The state changes of generators and transfer switches. Generators: Start and Stop (GenRunningStart and ContactNotRunning
    /// are the same states as the run store names them), GenRunningStop_1 (a stop after the generator ran), GenRunningStop_2 (a
    /// stop signal while the generator keeps running), EpsAvailable (the generator can supply the emergency power system).
    /// Transfer switches: the preferred (normal) source dropped out (a test or utility power outage began), the switch
    /// connected to the alternate (emergency) source, both at once (TestingAlternateSource), the alternate source dropped out,
    /// the preferred source connected again. BackwardsTimeDetected: the logged times of a source went backwards.
    /// </summary>
    public enum EventStates
    {
        Unknown = 0,
        Start = 1,
        /// <summary>
        /// An alias with the value of Start, so a switch case on Start also matches it and both
        /// cannot have separate cases.
        /// </summary>
        GenRunningStart = Start,
        Stop = 2,
        ContactNotRunning = Stop,
        GenRunningStop_1 = 3,
        GenRunningStop_2 = 4,
        EpsAvailable = 5,
        BackwardsTimeDetected = 6,
        PreferredSourceDroppedOut = 10,
        AlternateSourceConnected = 11,
        TestingAlternateSource = 12,
        AlternateSourceDroppedOut = 13,
        PreferredSourceConnected = 14
    }

    public static class EventStateHelpers
    {
        /// <summary>
        /// Ids with no named value map to Unknown, which gets the Unknown label.
        /// </summary>
        public static EventStates GetEventState(int eventStateId) =>
            Enum.IsDefined(typeof(EventStates), eventStateId) ? (EventStates)eventStateId : EventStates.Unknown;

        /// <summary>
        /// Without a flag, a dropped-out preferred source reads as a test.
        /// </summary>
        public static string GetEventStateLabel(int eventStateId) => GetEventStateLabel(eventStateId, true);

        /// <summary>The event's text; a transfer switch's dropped-out preferred source is a test or else a utility power outage.</summary>
        public static string GetEventStateLabel(int eventStateId, bool isTest)
        {
            switch (GetEventState(eventStateId))
            {
                case EventStates.Start: return Resources.Start;
                case EventStates.Stop: return Resources.Stopped;
                case EventStates.GenRunningStop_1: return Resources.StartAndStopped;
                case EventStates.GenRunningStop_2: return Resources.StartAndRunning;
                case EventStates.EpsAvailable: return "EPS Available";
                case EventStates.BackwardsTimeDetected: return "Backwards Time Detected";
                // The same event is a test or a utility power outage, as the caller knows.
                case EventStates.PreferredSourceDroppedOut: return isTest ? Resources.Test : Resources.UtilityPowerOutage;
                case EventStates.AlternateSourceConnected: return Resources.Emergency;
                case EventStates.TestingAlternateSource: return isTest ? Resources.TestAndEmergency : Resources.UtilityPowerOutageAndEmergency;
                case EventStates.AlternateSourceDroppedOut: return isTest ? Resources.TestAndNormal : Resources.UtilityPowerOutageAndNormal;
                case EventStates.PreferredSourceConnected: return Resources.Normal;
                default: return Resources.Unknown;
            }
        }
    }

    public class Run
    {
        public int RunId { get; set; }

        public string Name { get; set; }

        public DateTimeOffset Start { get; set; }

        public DateTimeOffset End { get; set; }

        public RunReason RunReason { get; set; }

        public Group Group { get; set; }

        public List<Generator> ActiveGenerators { get; } = new List<Generator>();

        public List<Generator> InactiveGenerators { get; } = new List<Generator>();

        public List<TransferSwitch> ActiveTransferSwitches { get; } = new List<TransferSwitch>();

        public List<TransferSwitch> InactiveTransferSwitches { get; } = new List<TransferSwitch>();

        /// <summary>
        /// Computed on each enumeration, so it follows later changes to the list.
        /// </summary>
        public IEnumerable<int> ActiveGeneratorIds => ActiveGenerators.Select(g => g.LogicalSourceID);

        public IEnumerable<int> InactiveGeneratorIds => InactiveGenerators.Select(g => g.LogicalSourceID);

        public IEnumerable<int> ActiveTransferSwitchIds => ActiveTransferSwitches.Select(t => t.LogicalSourceID);

        public IEnumerable<int> InactiveTransferSwitchIds => InactiveTransferSwitches.Select(t => t.LogicalSourceID);

        /// <summary>The evaluation of the run (null when the run was read without it).</summary>
        public RunResult RunResult { get; set; }

        /// <summary>
        /// Other reasons show the enum name.
        /// </summary>
        public static string GetRunReasonName(RunReason runReason) =>
            runReason == RunReason.Emergency ? Resources.Emergency : runReason == RunReason.Test ? Resources.Test : runReason.ToString();

        /// <summary>
        /// Unknown and GeneratorStop count as non-emergency too.
        /// </summary>
        public static bool IsNonEmergencyRunReason(RunReason runReason) => runReason != RunReason.Emergency;
    }

    public class RunResult
    {
        /// <summary>
        /// True only when the run has at least one result and all were met.
        /// </summary>
        public bool OverallTestCriteriaMet { get; set; }

        /// <summary>The result of the transfer switch that led the run (null when none did).</summary>
        public ATSRunResult LeadATSResult { get; set; }

        public List<GeneratorRunResult> GeneratorRunResults { get; } = new List<GeneratorRunResult>();
    }

    /// <summary>One test of a run: how long the criteria held against how long they had to.</summary>
    public class TestResult
    {
        public int TestTypeId { get; set; }

        public int SequenceNumber { get; set; }

        public TimeSpan ActualDuration { get; set; }

        public TimeSpan RequiredDuration { get; set; }

        public bool CriteriaMet { get; set; }
    }

    public class ATSRunResult
    {
        public TransferSwitch ATS { get; set; }

        /// <summary>
        /// Starts as an empty result so TestCriteriaMet reads false instead of failing on null.
        /// </summary>
        public TestResult TransferTimeResult { get; set; } = new TestResult();

        public TestResult TimeToEpsAvailableResult { get; set; } = new TestResult();

        /// <summary>
        /// False when TimeToEpsAvailableResult is only the empty substitute.
        /// </summary>
        public bool EpsAvailableUsed { get; set; }

        public bool TestCriteriaMet => TransferTimeResult.CriteriaMet;

        public bool TimeToEpsAvailableCriteriaMet => TimeToEpsAvailableResult.CriteriaMet;
    }

    public class GeneratorRunResult
    {
        public Generator Generator { get; set; }

        /// <summary>The load and load bank tests (by stage).</summary>
        public List<TestResult> LoadResults { get; } = new List<TestResult>();

        /// <summary>
        /// Null when the run has no engine temperature result for the generator.
        /// </summary>
        public TestResult EngineTemperatureResult { get; set; }

        public TestResult ExhaustGasResult { get; set; }

        public bool TestCriteriaMet { get; set; }

        /// <summary>The evaluation method the results were judged by.</summary>
        public string TestCriteria { get; set; }
    }
}
