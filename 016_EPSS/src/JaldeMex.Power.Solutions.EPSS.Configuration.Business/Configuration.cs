// The EPSS (emergency power supply system) configuration: groups of generators, transfer switches and other load equipment,
// the logical measurements that map each of them onto a physical source and measurement, and the test criteria of the
// generators. ReportBusinessLogic reads them through an IDataAccess (EPSSConfigurationDataAccess).
using System;
using System.Collections.Generic;
using System.Linq;

namespace JaldeMex.Power.Solutions.EPSS.Configuration.Business
{
    /// <summary>What a logical measurement measures; the status types are two-state signals (active when the value is the ActiveValue).</summary>
    public enum LogicalMeasurementTypes
    {
        Electrical = 1,
        EngineData = 2,
        EngineTemperature = 3,
        ExhaustGasTemperature = 4,
        BatteryHealth = 5,
        Load = 6,
        LoadPercentage = 7,
        /// <summary>
        /// The numbers are compared with LogicalMeasurementTypeID, so they must equal the stored
        /// type IDs. Starting to EpsAvailable are generator signals; Test to Normal are transfer
        /// switch signals.
        /// </summary>
        Starting = 10,
        Running = 11,
        Stopped = 12,
        EpsAvailable = 13,
        Test = 20,
        UtilityPowerOutage = 21,
        Emergency = 22,
        Normal = 23
    }

    /// <summary>The tests a generator run is evaluated by (and the transfer switch results of a run).</summary>
    public enum TestTypes
    {
        /// <summary>
        /// The numbers identify the tests and are not in declaration order, so do not renumber
        /// them.
        /// </summary>
        Test_Minimum = 1,
        Test_EngineTemperature = 4,
        Test_Transient = 3,
        Test_ExhaustGas = 2,
        Test_TransferTime = 5,
        Test_TimeToEpsAvailable = 6
    }

    /// <summary>Which tests decide a generator's pass or fail ("AC": all tests must overlap; "NonA": the non-associative combinations).</summary>
    public enum GeneratorEvalutionMethod
    {
        LoadTestOnly = 1,
        EngineTestOnly = 2,
        ExhaustGasTestOnly = 3,
        LoadAndEngineTest = 4,
        EngineAndExhaustGasTest = 5,
        AllTests = 6,
        LoadBankTestOnly = 7,
        Snapshot = 8,
        LoadAndEngineAndACTest = 9,
        EngineAndExhaustGasAndACTest = 10,
        AllTestsPlusAC = 11,
        LoadAndExhaustGasTestNonA = 12,
        EngineAndExhaustGasTestNonA = 13
    }

    public class Group
    {
        public int GroupId { get; set; }

        public string GroupName { get; set; }

        public TimeZoneInfo TimeZone { get; set; }

        /// <summary>How often the group must be tested.</summary>
        public TimeSpan TestFrequency { get; set; }

        /// <summary>
        /// Get-only and initialized, so the list is never null and is filled by adding to it.
        /// </summary>
        public List<Generator> Generators { get; } = new List<Generator>();

        public List<TransferSwitch> TransferSwitches { get; } = new List<TransferSwitch>();

        /// <summary>Load equipment other than the transfer switches.</summary>
        public List<LoadLogicalSource> Equipment { get; } = new List<LoadLogicalSource>();

        /// <summary>The loads the group's generators supply, each with its priority.</summary>
        public IList<GroupLoadSource> GroupLoadSources { get; } = new List<GroupLoadSource>();
    }

    /// <summary>A generator, transfer switch or piece of equipment, with its logical measurements.</summary>
    public class LogicalSource
    {
        public int LogicalSourceID { get; set; }

        public string LogicalSourceName { get; set; }

        public string Description { get; set; }

        public List<LogicalMeasurement> Measurements { get; } = new List<LogicalMeasurement>();

        /// <summary>
        /// A new map is built on every read. Changes to it do not reach Measurements.
        /// </summary>
        public LogicalMeasurementMap ElectricalMeasurementMap => Map(LogicalMeasurementTypes.Electrical);

        protected LogicalMeasurementMap Map(LogicalMeasurementTypes type)
        {
            var map = new LogicalMeasurementMap();
            // The map is empty when no measurement has the type.
            map.AddRange(Measurements.Where(m => m.LogicalMeasurementTypeID == (int)type));
            return map;
        }
    }

    /// <summary>A logical source whose load is measured, against its rating.</summary>
    public class LoadLogicalSource : LogicalSource
    {
        public double? Rating { get; set; }

        /// <summary>
        /// Only the first Load measurement counts. It is null when there is none, and then
        /// SupportsLoadData is false.
        /// </summary>
        public LogicalMeasurement LoadMeasurement => Map(LogicalMeasurementTypes.Load).FirstOrDefault();

        public bool SupportsLoadData => LoadMeasurement != null;
    }

    public class TransferSwitch : LoadLogicalSource
    {
        public PriorityLevel PriorityLevel { get; set; }

        /// <summary>
        /// This is a new list on each read, selected by runtime type. A plain LogicalMeasurement
        /// carrying a status type ID is not included.
        /// </summary>
        public List<TransferSwitchStatusLogicalMeasurement> StatusMeasurementMap => Measurements.OfType<TransferSwitchStatusLogicalMeasurement>().ToList();
    }

    public class Generator : LogicalSource
    {
        public int NamePlateRating { get; set; }

        public string NamePlateUnit { get; set; }

        /// <summary>The electrical measurement whose value is compared with the nameplate rating (the generator's load).</summary>
        public LogicalMeasurement NamePlateRatingMeasurement { get; set; }

        /// <summary>The seconds from the first transfer switch test within which the generator must signal EPS available.</summary>
        public double? RequiredTimeToEpsAvailable { get; set; }

        /// <summary>
        /// Defaults to an empty configuration, so it is never null unless it is set to null.
        /// </summary>
        public GeneratorEvaluationConfiguration GeneratorEvaluationConfiguration { get; set; } = new GeneratorEvaluationConfiguration();

        public LogicalMeasurementMap EngineDataMeasurementMap => Map(LogicalMeasurementTypes.EngineData);

        public LogicalMeasurementMap EngineTemperatureMeasurementMap => Map(LogicalMeasurementTypes.EngineTemperature);

        public LogicalMeasurementMap ExhaustGasTemperatureMeasurementMap => Map(LogicalMeasurementTypes.ExhaustGasTemperature);

        public LogicalMeasurementMap BatteryHealthMeasurementMap => Map(LogicalMeasurementTypes.BatteryHealth);

        public List<GeneratorStatusLogicalMeasurement> StatusMeasurementMap => Measurements.OfType<GeneratorStatusLogicalMeasurement>().ToList();

        /// <summary>
        /// This is null when the generator has no engine temperature measurement, and likewise for
        /// ExhaustGasUnit.
        /// </summary>
        public string EngineTemperatureUnit => EngineTemperatureMeasurementMap.FirstOrDefault()?.LogicalMeasurementUnit;

        public string ExhaustGasUnit => ExhaustGasTemperatureMeasurementMap.FirstOrDefault()?.LogicalMeasurementUnit;

        /// <summary>Whether the generator's starts are recorded as battery waveforms.</summary>
        public bool SupportBatteryHealth => BatteryHealthMeasurementMap.Count > 0;

        /// <summary>Whether the generator signals EPS available (an enabled status measurement of that type; the configuration read by <paramref name="businessLogic"/> holds it).</summary>
        public bool SupportsEpsAvailable(ReportBusinessLogic businessLogic) =>
            StatusMeasurementMap.Any(m => m.Enabled && m.LogicalMeasurementTypeID == (int)LogicalMeasurementTypes.EpsAvailable);
    }

    public class GeneratorEvaluationConfiguration
    {
        public GeneratorEvalutionMethod GeneratorEvaluationMethod { get; set; }

        public List<Criteria> LoadCriteria { get; } = new List<Criteria>();

        public List<Criteria> EngineTemperatureCriteria { get; } = new List<Criteria>();

        public List<Criteria> LoadBankCriteria { get; } = new List<Criteria>();

        public List<Criteria> ExhaustGasTemperatureCriteria { get; } = new List<Criteria>();
    }

    /// <summary>One stage of a test: the value to reach (percent of the nameplate for load tests, else the measurement's unit) and for how long.</summary>
    public class Criteria
    {
        public int SequenceNumber { get; set; }

        public double Threshold { get; set; }

        public TimeSpan Duration { get; set; }
    }

    public class PriorityLevel
    {
        public int PriorityLevelID { get; set; }

        public string PriorityLevelName { get; set; }

        public TimeSpan RequiredTransferTime { get; set; }

        /// <summary>Whether a utility power outage is evaluated for the transfer switches of this priority.</summary>
        public bool PowerOutageEnabled { get; set; }

        /// <summary>The colour (ARGB) the priority is drawn in.</summary>
        public int PriorityColor { get; set; }
    }

    /// <summary>A load (physical source and measurement) that a group's generators supply.</summary>
    public class GroupLoadSource
    {
        public int SourceId { get; set; }

        public int MeasurementId { get; set; }

        public PriorityLevel PriorityLevel { get; set; }
    }

    /// <summary>A logical measurement of a logical source, mapped onto a physical source and measurement.</summary>
    public class LogicalMeasurement
    {
        public int LogicalMeasurementID { get; set; }

        public string LogicalMeasurementName { get; set; }

        public string LogicalMeasurementShortName { get; set; }

        public string LogicalMeasurementUnit { get; set; }

        public int LogicalMeasurementTypeID { get; set; }

        /// <summary>
        /// A type ID outside the enum gives its number as text, for example "99".
        /// </summary>
        public string LogicalMeasurementTypeName => ((LogicalMeasurementTypes)LogicalMeasurementTypeID).ToString();

        public int SourceID { get; set; }

        public int MeasurementID { get; set; }

        public bool IsAggregatable { get; set; }

        public bool IsChartable { get; set; }

        public bool IsInterval { get; set; }

        /// <summary>
        /// A measurement counts as enabled unless it is switched off.
        /// </summary>
        public bool Enabled { get; set; } = true;

        /// <summary>The value of a status measurement that means active (e.g. "1").</summary>
        public string ActiveValue { get; set; }
    }

    public class GeneratorStatusLogicalMeasurement : LogicalMeasurement
    {
    }

    public class TransferSwitchStatusLogicalMeasurement : LogicalMeasurement
    {
    }

    /// <summary>
    /// Each filter property returns a new list.
    /// </summary>
    public class LogicalMeasurementMap : List<LogicalMeasurement>
    {
        public List<LogicalMeasurement> IntervalMeasurements => FindAll(m => m.IsInterval);

        public List<LogicalMeasurement> ChartableMeasurements => FindAll(m => m.IsChartable);

        public List<LogicalMeasurement> AggregatableMeasurements => FindAll(m => m.IsAggregatable);
    }
}
