/*
 * Builds one EPSS group's configuration as rows of the EPSS stored procedures, with helpers that
 * add evaluation criteria, raw generator values, logged series, a stored run and stored events
 * around a fixed one-hour run. Fill writes the configuration and the other helpers add what each
 * test needs on top of it. Every time stamp is a minute offset from Start, so tests read 14:MM in
 * UTC columns and 09:MM in the group's Eastern time. The integer constants link the rows: logical
 * sources point at the meters GenMeter and AtsMeter, and each logical measurement maps to a
 * physical measurement id such as Kw. Each test class clears the data store before calling these
 * helpers.
 */
using System;
using JaldeMex.Power.Solutions.EPSS.View.Argument;
using ValreNex.Reporting.View.ViewArguments;
using static Reporting.Tests.View;

namespace Reporting.Tests
{
    /// <summary>
    /// An EPSS group as the configuration store holds it: group 1 (Eastern time) with generator 10 (500 kW, its meter source 1)
    /// and transfer switch 20 (its meter source 2, priority 1 of 10 s transfer time), their logical measurements and a run
    /// (run 7) of 14:00 to 15:00 UTC on 2 March 2026.
    /// </summary>
    internal static class EpssData
    {
        /// <summary>
        /// Generator and Ats are the logical sources; GenMeter and AtsMeter are the physical meters
        /// their measurements read from.
        /// </summary>
        public const int Group = 1, Generator = 10, Ats = 20, GenMeter = 1, AtsMeter = 2;
        /// <summary>
        /// Physical measurement ids on the generator's meter: analog values first, then the status
        /// signals Starting to EpsAvailable.
        /// </summary>
        public const int Kw = 1001, Coolant = 1002, Exhaust = 1003, Battery = 1005, Starting = 1010, Running = 1011, Stopped = 1012, EpsAvailable = 1013;
        /// <summary>
        /// Physical measurement ids on the transfer switch's meter: its four status signals and its
        /// kW load.
        /// </summary>
        public const int Test = 1020, Outage = 1021, Emergency = 1022, Normal = 1023, AtsKw = 1024;
        /// <summary>
        /// Start is UTC kind; in the group's Eastern time it reads 09:00 on 2 March, five hours
        /// behind. End is one hour later.
        /// </summary>
        public static readonly DateTime Start = new DateTime(2026, 3, 2, 14, 0, 0, DateTimeKind.Utc), End = Start.AddHours(1);

        /// <summary>
        /// evaluationMethod becomes the generator's EvaluationMethodID; the load bank test passes 7
        /// and every other caller keeps 1.
        /// </summary>
        public static void Fill(int evaluationMethod = 1)
        {
            // TestFrequencyDays is given as a double, 30.0.
            Row("spEPSS_GetGroups", "GroupID", Group, "GroupName", "North Campus", "TimeZoneID", Eastern, "TestFrequencyDays", 30.0);
            // The generator names logical measurement 101 (kW Total) as its nameplate measurement,
            // with a 500 kW rating and 10.0 as its required time to EPS available.
            Row("spEPSS_GetLogicalSources", "LogicalSourceID", Generator, "GroupID", Group, "LogicalSourceName", "Gen A", "LogicalSourceType", "Generator",
                "NamePlateRating", 500, "NamePlateUnit", "kW", "NamePlateLogicalMeasurementID", 101, "EvaluationMethodID", evaluationMethod, "RequiredTimeToEpsAvailable", 10.0);
            // The transfer switch carries no nameplate; its PriorityLevelID 1 refers to the level
            // on the next row.
            Row("spEPSS_GetLogicalSources", "LogicalSourceID", Ats, "GroupID", Group, "LogicalSourceName", "ATS 1", "LogicalSourceType", "TransferSwitch", "PriorityLevelID", 1, "Rating", 400.0);
            // Priority level 1 requires a 10 s transfer and allows power outage mode.
            Row("spEPSS_GetPriorityLevels", "PriorityLevelID", 1, "PriorityLevelName", "Life Safety", "RequiredTransferTimeSeconds", 10.0, "PowerOutageEnabled", true);
            // The transfer switch meter's AtsKw is the group's load at priority 1; the capacity
            // and configuration views read the ATS load through this row.
            Row("spEPSS_GetGroupLoadSources", "GroupID", Group, "SourceID", AtsMeter, "MeasurementID", AtsKw, "PriorityLevelID", 1);
            // Test types 1 to 4, which the criteria and run results refer to by TestTypeID.
            foreach (var (id, name) in new[] { (1, "Minimum Load"), (2, "Exhaust Gas"), (3, "Load Bank"), (4, "Engine Temperature") }) Row("spEPSS_GetTestTypes", "TestTypeID", id, "TestTypeName", name);
            // Physical source names that the SourceName columns of the views show.
            Source(GenMeter, "Gen A Meter");
            Source(AtsMeter, "ATS 1 Meter");
            // The Lm arguments are: logical source, logical measurement id, logical measurement
            // type, name, unit, meter, physical measurement.
            Lm(Generator, 101, 1, "kW Total", "kW", GenMeter, Kw);
            Lm(Generator, 102, 3, "Coolant Temperature", "°F", GenMeter, Coolant);
            Lm(Generator, 103, 4, "Exhaust Temperature", "°F", GenMeter, Exhaust);
            Lm(Generator, 105, 5, "Battery Voltage", "V", GenMeter, Battery);
            Lm(Generator, 110, 10, "Starting", "", GenMeter, Starting);
            Lm(Generator, 111, 11, "Running", "", GenMeter, Running);
            Lm(Generator, 112, 12, "Stopped", "", GenMeter, Stopped);
            Lm(Generator, 113, 13, "EPS Available", "", GenMeter, EpsAvailable);
            Lm(Ats, 120, 20, "Test", "", AtsMeter, Test);
            Lm(Ats, 121, 21, "Utility Power Outage", "", AtsMeter, Outage);
            Lm(Ats, 122, 22, "Emergency", "", AtsMeter, Emergency);
            Lm(Ats, 123, 23, "Normal", "", AtsMeter, Normal);
            Lm(Ats, 124, 6, "ATS kW", "kW", AtsMeter, AtsKw);
            // A logical measurement with no source and no meter; its measurement id 0 makes Lm
            // skip Measurement.
            Lm(0, 107, 7, "Load %", "%", 0, 0);
        }

        /// <summary>
        /// Registers one logical measurement row and, when it has a physical measurement, that
        /// measurement too.
        /// </summary>
        private static void Lm(int source, int id, int type, string name, string unit, int meter, int measurement)
        {
            // Types below 10 count as analog: aggregatable, chartable and interval, with a null
            // ActiveValue. Types 10 and up are status signals whose active value is "1". For
            // example, Kw (type 1) gets three true flags, while Running (type 11) gets three false
            // flags and "1".
            Row("spEPSS_GetLogicalMeasurements", "LogicalSourceID", source, "LogicalMeasurementID", id, "LogicalMeasurementTypeID", type, "LogicalMeasurementName", name,
                "LogicalMeasurementShortName", name, "LogicalMeasurementUnit", unit, "SourceID", meter, "MeasurementID", measurement,
                "IsAggregatable", type < 10, "IsChartable", type < 10, "IsInterval", type < 10, "ActiveValue", type >= 10 ? "1" : null);
            // Measurement 0 means the row is not tied to a meter, so no physical measurement is
            // added.
            if (measurement != 0) Measurement(measurement, name, unit);
        }

        /// <summary>
        /// Criteria always belong to the generator; Criteria(1, 1, 50, 20), for example, sets test
        /// type 1, stage 1, threshold 50 and 20 minutes.
        /// </summary>
        public static void Criteria(int testType, int sequence, double threshold, double minutes) =>
            Row("spEPSS_GetEvaluationCriteria", "LogicalSourceID", Generator, "TestTypeID", testType, "SequenceNumber", sequence, "Threshold", threshold, "DurationMinutes", minutes);

        /// <summary>A generator status value as the store records it, at minutes after the run's start.</summary>
        public static void RawGen(int logicalMeasurement, double minutes, double value) =>
            Row("spEPSS_GetRawGeneratorEvents", "@LogicalSourceID", Generator, "LogicalMeasurementID", logicalMeasurement, "TimeStampUtc", Start.AddMinutes(minutes), "Value", value);

        /// <summary>Values logged every minute from the run's start.</summary>
        public static void Series(int source, int measurement, params double[] values)
        {
            // Value i lands at Start plus i minutes, so Series(m, k, 100, 300) logs 100 at 14:00
            // and 300 at 14:01.
            for (int i = 0; i < values.Length; i++) Logged(source, measurement, Start.AddMinutes(i), values[i]);
        }

        /// <summary>
        /// The default is run 7 with reason 2, which the activity summary shows as "Test". It has
        /// no inactive generators and the transfer switch as its lead ATS.
        /// </summary>
        public static void StoredRun(int runId = 7, int reason = 2, string inactiveGenerators = null) =>
            Row("spEPSS_GetRunHistory", "RunID", runId, "GroupID", Group, "RunName", "Monthly test", "StartUtc", Start, "EndUtc", End, "RunReasonID", reason,
                "InactiveGeneratorIDs", inactiveGenerators, "LeadATSID", Ats);

        /// <summary>
        /// state is an event state id as the event views name them: 1 Start, 2 Stopped and 5 EPS
        /// Available for the generator, 12 to 14 for the transfer switch.
        /// </summary>
        public static void StoredEvent(int source, int state, double minutes, bool outage = false) =>
            Row("spEPSS_GetLogicalSourceEvents", "@LogicalSourceID", source, "LogicalSourceId", source, "EventStateId", state, "TimeStampUtc", Start.AddMinutes(minutes), "PowerOutage", outage);

        /// <summary>
        /// detected and runId select a stored run instead of the Start–End span. The time zone is
        /// set to UTC so the UTC columns compare directly with Start.
        /// </summary>
        public static RunInformationArgument RunInfo(bool outage = false, bool detected = false, int runId = 0) => new RunInformationArgument
        {
            GroupArgument = new LogicalGroupArgument { LogicalGroupId = Group },
            Start = Start, End = End, UseDetectedRun = detected, RunId = runId, IsPowerOutageMode = outage,
            SelectedTimeZone = DateRangeArgument.TimeZoneType.UTC
        };
    }
}
