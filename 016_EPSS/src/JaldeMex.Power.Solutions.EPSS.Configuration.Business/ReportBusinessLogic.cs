/*
 * Builds the EPSS configuration model from the IDataAccess tables and reads runs and their test
 * results against it. The model is built once, the first time Groups or AllMeasurements is read;
 * LoadGroups fills m_AllMeasurements as a side effect, so both are cached together. ReadRuns
 * resolves each run-history row to a configured group, splits that group's generators and transfer
 * switches into active and inactive, applies the caller's filter, optionally attaches results, and
 * returns the runs newest first. GetRawGeneratorEvents turns a generator's recorded status values
 * into DualEventStates rows through the With extension.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using TimeUtility;
using ValreNex.Business.Time;

namespace JaldeMex.Power.Solutions.EPSS.Configuration.Business
{
    /// <summary>The EPSS configuration and run store as the reports read it (the columns each table holds: EPSSConfigurationDataAccess).</summary>
    public interface IDataAccess
    {
        DataTable GetGroups();

        /// <summary>
        /// LoadGroups reads this table twice: first to build the sources, then to link each
        /// generator's nameplate measurement, so both reads must return the same rows.
        /// </summary>
        DataTable GetLogicalSources();

        DataTable GetLogicalMeasurements();

        DataTable GetPriorityLevels();

        DataTable GetEvaluationCriteria();

        DataTable GetGroupLoadSources();

        /// <summary>
        /// Read again on every GetTestInfo call; nothing caches it.
        /// </summary>
        DataTable GetTestTypes();

        /// <summary>
        /// One row per run: RunID, RunName, GroupID, StartUtc, EndUtc, RunReasonID, LeadATSID, and
        /// comma-separated InactiveGeneratorIDs and InactiveTransferSwitchIDs.
        /// </summary>
        DataTable GetRunHistory();

        /// <summary>
        /// One row per test result: LogicalSourceID, TestTypeID, SequenceNumber, ActualSeconds,
        /// RequiredSeconds, CriteriaMet.
        /// </summary>
        DataTable GetRunResults(int runId);

        /// <summary>The stored events (EventStates) of the logical sources from startUtc up to endUtc.</summary>
        DataTable GetLogicalSourceEvents(List<int> logicalSourceIds, DateTime startUtc, DateTime endUtc);

        /// <summary>The recorded status values of a generator's status logical measurements from startUtc up to endUtc.</summary>
        DataTable GetRawGeneratorEvents(int logicalSourceId, DateTime startUtc, DateTime endUtc);

        /// <summary>Has the store find the group's new runs in its events.</summary>
        void RefreshRunHistory(int groupId);

        /// <summary>The recorded starts of a source's battery measurement, latest first: the start's waveform ids ("12,13") and time (UTC).</summary>
        List<KeyValuePair<string, DateTime>> GetAllStartWaveformInfo(int sourceId, int measurementId);
    }

    /// <summary>The EPSS configuration (groups, their generators, transfer switches and equipment) and runs, read through an IDataAccess.</summary>
    public class ReportBusinessLogic
    {
        private readonly IDataAccess m_DataAccess;
        /// <summary>
        /// Null until first loaded. After that it is never reloaded, so configuration changes in
        /// the store are not seen by this instance.
        /// </summary>
        private List<Group> m_Groups;
        /// <summary>
        /// Holds every measurement row read, including rows whose source id matched no logical
        /// source.
        /// </summary>
        private readonly List<LogicalMeasurement> m_AllMeasurements = new List<LogicalMeasurement>();

        public ReportBusinessLogic(IDataAccess dataAccess)
        {
            m_DataAccess = dataAccess;
        }

        public IList<Group> Groups => m_Groups ?? (m_Groups = LoadGroups());

        public Group GetGroup(int groupId) => Groups.FirstOrDefault(g => g.GroupId == groupId);

        public List<Generator> GetAllGenerators() => Groups.SelectMany(g => g.Generators).ToList();

        /// <summary>
        /// Builds a new list of all generators on each call and returns the first whose id matches,
        /// or null when none does.
        /// </summary>
        public Generator GetGenerator(int logicalSourceId) => GetAllGenerators().FirstOrDefault(g => g.LogicalSourceID == logicalSourceId);

        /// <summary>
        /// An id with no enum member gives the number as text; for example, 99 gives "99".
        /// </summary>
        public string GetEvaluationMethodName(int evaluationMethodId) => ((GeneratorEvalutionMethod)evaluationMethodId).ToString();

        public void GetLoadTestInfo(ref string testName, ref int testId) => GetTestInfo(TestTypes.Test_Minimum, ref testName, ref testId);

        public void GetEngineTestInfo(ref string testName, ref int testId) => GetTestInfo(TestTypes.Test_EngineTemperature, ref testName, ref testId);

        public void GetExhaustGasTestInfo(ref string testName, ref int testId) => GetTestInfo(TestTypes.Test_ExhaustGas, ref testName, ref testId);

        /// <summary>
        /// The load bank test is the Test_Transient type.
        /// </summary>
        public void GetLoadBankTestInfo(ref string testName, ref int testId) => GetTestInfo(TestTypes.Test_Transient, ref testName, ref testId);

        /// <summary>The name and id of the transfer switches' test status logical measurement (-1 when none is configured).</summary>
        public void GetTestLogicalMeasurementInfo(ref string name, out int logicalMeasurementId) => GetMeasurementInfo(LogicalMeasurementTypes.Test, ref name, out logicalMeasurementId);

        /// <summary>
        /// Works like GetTestLogicalMeasurementInfo: -1 when no measurement of that type exists,
        /// and name is then left as passed in.
        /// </summary>
        public void GetUtilityPowerOutageLogicalMeasurementInfo(ref string name, out int logicalMeasurementId) =>
            GetMeasurementInfo(LogicalMeasurementTypes.UtilityPowerOutage, ref name, out logicalMeasurementId);

        /// <summary>The logical measurement a generator's load is shown by as percent of its nameplate (null when none is configured).</summary>
        public LogicalMeasurement GetLoadLogicalMeasurement() => AllMeasurements.FirstOrDefault(m => m.LogicalMeasurementTypeID == (int)LogicalMeasurementTypes.LoadPercentage);

        #region Runs and events

        /// <summary>
        /// Returns every run whose group is configured; runs of unknown groups are skipped by
        /// ReadRuns.
        /// </summary>
        public List<Run> GetRunHistory(bool includeRunResults) => ReadRuns(run => true, includeRunResults);

        public List<Run> GetRunHistory(List<int> runIds) => GetRunHistory(runIds, false);

        public List<Run> GetRunHistory(List<int> runIds, bool includeRunResults) => ReadRuns(run => runIds.Contains(run.RunId), includeRunResults);

        public List<Run> GetRunHistory(int groupId, bool includeRunResults, bool refreshRunHistory)
        {
            // Refreshing first means runs the store finds now are included in what is read.
            if (refreshRunHistory) RefreshRunHistory(new List<int> { groupId }, null);
            return ReadRuns(run => run.Group.GroupId == groupId, includeRunResults);
        }

        /// <summary>The group's latest run; null when it has none.</summary>
        public Run GetLatestRun(int groupId, bool includeRunResults, bool refreshRunHistory, BackgroundWorker worker)
        {
            if (refreshRunHistory) RefreshRunHistory(new List<int> { groupId }, worker);
            // The refresh has already happened above, with the worker, so false is passed here.
            // Runs come back newest first, so FirstOrDefault is the latest.
            return GetRunHistory(groupId, includeRunResults, false).FirstOrDefault();
        }

        public void RefreshRunHistory(BackgroundWorker worker) => RefreshRunHistory(Groups.Select(g => g.GroupId).ToList(), worker);

        /// <summary>Has the store find the groups' new runs (stopping when the worker is asked to cancel).</summary>
        public void RefreshRunHistory(List<int> groupIds, BackgroundWorker worker)
        {
            // Cancellation is checked before each group, so the group in progress always finishes.
            // A null worker never stops the loop.
            foreach (int groupId in groupIds.TakeWhile(id => worker == null || !worker.CancellationPending))
            {
                m_DataAccess.RefreshRunHistory(groupId);
            }
        }

        /// <summary>The stored events of the run's active generators and transfer switches during the run.</summary>
        public DataTable GetLogicalSourceEvents(Run run) =>
            m_DataAccess.GetLogicalSourceEvents(run.ActiveGeneratorIds.Concat(run.ActiveTransferSwitchIds).ToList(), run.Start.UtcDateTime, run.End.UtcDateTime);

        /// <summary>Adds the generator's recorded status values (of its enabled status measurements) to a DualEventStates table.</summary>
        public void GetRawGeneratorEvents(Generator generator, DateTime startUtc, DateTime endUtc, DataTable table)
        {
            // Only enabled status measurements count; values of any other logical measurement are
            // dropped at the next check.
            var statusMeasurements = generator.StatusMeasurementMap.Where(m => m.Enabled).ToList();
            foreach (DataRow value in m_DataAccess.GetRawGeneratorEvents(generator.LogicalSourceID, startUtc, endUtc).Rows)
            {
                var measurement = statusMeasurements.FirstOrDefault(m => m.LogicalMeasurementID == value.Field<int>("LogicalMeasurementID"));
                if (measurement == null) continue;
                DateTime timestampUtc = value.Field<DateTime>("TimeStampUtc");
                // The sub-second part is stored in its own FractionOfASecond column;
                // EventsProcessorBase.Time adds it back onto TimeStampUtc.
                TimeCalculations.SplitDateTimeIntoFractionOfASecond(ref timestampUtc, out double fractionOfASecond);
                // Every named column must exist in the table. SourceId is written as text, and
                // null values such as a missing ActiveValue become DBNull.
                table.Rows.Add(table.NewRow().With(
                    "SourceId", measurement.SourceID.ToString(), "MeasurementId", measurement.MeasurementID, "TimeStampUtc", timestampUtc,
                    "FractionOfASecond", fractionOfASecond, "Value", value["Value"], "LogicalSourceId", generator.LogicalSourceID,
                    "LogicalSourceName", generator.LogicalSourceName, "LogicalMeasurementId", measurement.LogicalMeasurementID,
                    "LogicalMeasurementName", measurement.LogicalMeasurementName, "LogicalMeasurementTypeId", measurement.LogicalMeasurementTypeID,
                    "LogicalMeasurementTypeName", measurement.LogicalMeasurementTypeName, "LogicalMeasurementUnit", measurement.LogicalMeasurementUnit,
                    "ActiveValue", measurement.ActiveValue));
            }
        }

        private List<Run> ReadRuns(Func<Run, bool> select, bool includeRunResults)
        {
            var runs = new List<Run>();
            foreach (DataRow row in m_DataAccess.GetRunHistory().Rows)
            {
                // A run whose group is not in the configuration is skipped entirely.
                var group = GetGroup(row.Field<int>("GroupID"));
                if (group == null) continue;
                var inactiveGenerators = Ids(row.Field<string>("InactiveGeneratorIDs"));
                var inactiveTransferSwitches = Ids(row.Field<string>("InactiveTransferSwitchIDs"));
                // The stored times are marked as UTC, so each DateTimeOffset has a zero offset.
                var run = new Run
                {
                    RunId = row.Field<int>("RunID"),
                    Name = row.Field<string>("RunName"),
                    Start = new DateTimeOffset(DateTime.SpecifyKind(row.Field<DateTime>("StartUtc"), DateTimeKind.Utc)),
                    End = new DateTimeOffset(DateTime.SpecifyKind(row.Field<DateTime>("EndUtc"), DateTimeKind.Utc)),
                    RunReason = (RunReason)(row.Field<int?>("RunReasonID") ?? 0),
                    Group = group
                };
                // Each generator of the group lands in exactly one list. Ids listed as inactive
                // that are not in the group are ignored.
                group.Generators.ForEach(g => (inactiveGenerators.Contains(g.LogicalSourceID) ? run.InactiveGenerators : run.ActiveGenerators).Add(g));
                group.TransferSwitches.ForEach(t => (inactiveTransferSwitches.Contains(t.LogicalSourceID) ? run.InactiveTransferSwitches : run.ActiveTransferSwitches).Add(t));
                // The filter runs after the run is built, so it can test Group or the active
                // lists. Results are then read only for runs that are kept, with one GetRunResults
                // call per run.
                if (!select(run)) continue;
                if (includeRunResults) run.RunResult = ReadRunResult(run, row.Field<int?>("LeadATSID"));
                runs.Add(run);
            }
            // Sorted newest first; GetLatestRun depends on this order.
            return runs.OrderByDescending(r => r.Start).ToList();
        }

        private RunResult ReadRunResult(Run run, int? leadAtsId)
        {
            // Missing values default to sequence 1, zero durations and criteria not met.
            var results = m_DataAccess.GetRunResults(run.RunId).AsEnumerable().Select(r => new
            {
                LogicalSourceId = r.Field<int>("LogicalSourceID"),
                Result = new TestResult
                {
                    TestTypeId = r.Field<int>("TestTypeID"),
                    SequenceNumber = r.Field<int?>("SequenceNumber") ?? 1,
                    ActualDuration = TimeSpan.FromSeconds(r.Field<double?>("ActualSeconds") ?? 0),
                    RequiredDuration = TimeSpan.FromSeconds(r.Field<double?>("RequiredSeconds") ?? 0),
                    CriteriaMet = r.Field<bool?>("CriteriaMet") ?? false
                }
            }).ToList();
            // Counts every result row of the run, whatever its source. A run with no rows is not
            // met; for example, zero rows gives false, not a vacuous true.
            var runResult = new RunResult { OverallTestCriteriaMet = results.Count > 0 && results.All(r => r.Result.CriteriaMet) };
            foreach (var generator in run.ActiveGenerators)
            {
                var own = results.Where(r => r.LogicalSourceId == generator.LogicalSourceID).Select(r => r.Result).ToList();
                // A generator with no result rows gets no GeneratorRunResult.
                if (own.Count == 0) continue;
                var generatorResult = new GeneratorRunResult
                {
                    Generator = generator,
                    EngineTemperatureResult = own.FirstOrDefault(r => r.TestTypeId == (int)TestTypes.Test_EngineTemperature),
                    ExhaustGasResult = own.FirstOrDefault(r => r.TestTypeId == (int)TestTypes.Test_ExhaustGas),
                    TestCriteriaMet = own.All(r => r.CriteriaMet),
                    TestCriteria = GetEvaluationMethodName((int)generator.GeneratorEvaluationConfiguration.GeneratorEvaluationMethod)
                };
                // Minimum load and load bank (Transient) results share one list, ordered by
                // sequence number.
                generatorResult.LoadResults.AddRange(own.Where(r => r.TestTypeId == (int)TestTypes.Test_Minimum || r.TestTypeId == (int)TestTypes.Test_Transient).OrderBy(r => r.SequenceNumber));
                runResult.GeneratorRunResults.Add(generatorResult);
            }
            // The lead transfer switch must be active in the run. A null LeadATSID matches no
            // switch, so no LeadATSResult is set.
            var leadAts = run.ActiveTransferSwitches.FirstOrDefault(t => t.LogicalSourceID == leadAtsId);
            if (leadAts != null)
            {
                var own = results.Where(r => r.LogicalSourceId == leadAts.LogicalSourceID).Select(r => r.Result).ToList();
                // A missing transfer-time or time-to-EPS result becomes an empty TestResult.
                // EpsAvailableUsed records whether a time-to-EPS row existed.
                var timeToEpsAvailable = own.FirstOrDefault(r => r.TestTypeId == (int)TestTypes.Test_TimeToEpsAvailable);
                runResult.LeadATSResult = new ATSRunResult
                {
                    ATS = leadAts,
                    TransferTimeResult = own.FirstOrDefault(r => r.TestTypeId == (int)TestTypes.Test_TransferTime) ?? new TestResult(),
                    TimeToEpsAvailableResult = timeToEpsAvailable ?? new TestResult(),
                    EpsAvailableUsed = timeToEpsAvailable != null
                };
            }
            return runResult;
        }

        /// <summary>
        /// Parses a comma list, trimming spaces and dropping empty entries; for example, "3, 5,,7"
        /// gives {3, 5, 7}, and null gives an empty set.
        /// </summary>
        private static HashSet<int> Ids(string list) =>
            new HashSet<int>((list ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(id => int.Parse(id.Trim())));

        #endregion

        #region Configuration

        private List<LogicalMeasurement> AllMeasurements
        {
            get
            {
                // Reading AllMeasurements before Groups must still load the configuration, because
                // only LoadGroups fills m_AllMeasurements.
                if (m_Groups == null) m_Groups = LoadGroups();
                return m_AllMeasurements;
            }
        }

        private void GetTestInfo(TestTypes testType, ref string testName, ref int testId)
        {
            // testId is always the enum value. testName is null when the store has no row of that
            // type.
            testId = (int)testType;
            testName = m_DataAccess.GetTestTypes().AsEnumerable().Where(r => r.Field<int>("TestTypeID") == (int)testType).Select(r => r.Field<string>("TestTypeName")).FirstOrDefault();
        }

        private void GetMeasurementInfo(LogicalMeasurementTypes type, ref string name, out int logicalMeasurementId)
        {
            // Takes the first measurement of the type across all sources. When there is none, the
            // id is -1 and name keeps its incoming value.
            var measurement = AllMeasurements.FirstOrDefault(m => m.LogicalMeasurementTypeID == (int)type);
            logicalMeasurementId = measurement?.LogicalMeasurementID ?? -1;
            name = measurement?.LogicalMeasurementName ?? name;
        }

        private List<Group> LoadGroups()
        {
            // A missing transfer time gives zero, missing outage enabled gives false, and a
            // missing colour gives 0.
            var levels = m_DataAccess.GetPriorityLevels().AsEnumerable().Select(r => new PriorityLevel
            {
                PriorityLevelID = r.Field<int>("PriorityLevelID"),
                PriorityLevelName = r.Field<string>("PriorityLevelName"),
                RequiredTransferTime = TimeSpan.FromSeconds(r.Field<double?>("RequiredTransferTimeSeconds") ?? 0),
                PowerOutageEnabled = r.Field<bool?>("PowerOutageEnabled") ?? false,
                PriorityColor = r.Field<int?>("PriorityColor") ?? 0
            }).ToList();
            // Priority levels are read first so that transfer switches and group load sources
            // below can refer to them.
            var groups = m_DataAccess.GetGroups().AsEnumerable().Select(r => new Group
            {
                GroupId = r.Field<int>("GroupID"),
                GroupName = r.Field<string>("GroupName"),
                TimeZone = new DateRange { TimeZoneId = r.Field<string>("TimeZoneID") }.GetTimeZoneInfo(),
                TestFrequency = TimeSpan.FromDays(r.Field<double?>("TestFrequencyDays") ?? 0)
            }).ToList();
            var sources = new Dictionary<int, LogicalSource>();
            foreach (DataRow row in m_DataAccess.GetLogicalSources().Rows)
            {
                // A source whose group is unknown is still registered in sources but belongs to no
                // group.
                var group = groups.FirstOrDefault(g => g.GroupId == row.Field<int>("GroupID"));
                LogicalSource source;
                switch (row.Field<string>("LogicalSourceType"))
                {
                    case "Generator":
                        var generator = new Generator
                        {
                            NamePlateRating = row.Field<int?>("NamePlateRating") ?? 0,
                            NamePlateUnit = row.Field<string>("NamePlateUnit"),
                            RequiredTimeToEpsAvailable = row.Field<double?>("RequiredTimeToEpsAvailable")
                        };
                        generator.GeneratorEvaluationConfiguration.GeneratorEvaluationMethod = (GeneratorEvalutionMethod)(row.Field<int?>("EvaluationMethodID") ?? 0);
                        group?.Generators.Add(generator);
                        source = generator;
                        break;
                    case "TransferSwitch":
                        // An unknown or missing priority id gives an empty PriorityLevel, with id
                        // 0 and zero required transfer time.
                        var transferSwitch = new TransferSwitch { PriorityLevel = levels.FirstOrDefault(l => l.PriorityLevelID == row.Field<int?>("PriorityLevelID")) ?? new PriorityLevel() };
                        group?.TransferSwitches.Add(transferSwitch);
                        source = transferSwitch;
                        break;
                    // Any source type other than "Generator" or "TransferSwitch" becomes
                    // equipment.
                    default:
                        source = new LoadLogicalSource();
                        group?.Equipment.Add((LoadLogicalSource)source);
                        break;
                }
                source.LogicalSourceID = row.Field<int>("LogicalSourceID");
                source.LogicalSourceName = row.Field<string>("LogicalSourceName");
                source.Description = row.Field<string>("Description");
                if (source is LoadLogicalSource load) load.Rating = row.Field<double?>("Rating");
                // A later row with the same id replaces the earlier one in this lookup only; the
                // earlier object stays in its group's list.
                sources[source.LogicalSourceID] = source;
            }
            foreach (DataRow row in m_DataAccess.GetLogicalMeasurements().Rows)
            {
                // A missing source id looks up 0. When no source matches, the measurement is kept
                // only in m_AllMeasurements.
                sources.TryGetValue(row.Field<int?>("LogicalSourceID") ?? 0, out var source);
                int type = row.Field<int>("LogicalMeasurementTypeID");
                // Types below Starting (10) are plain measurements. Status types become transfer
                // switch status measurements on a transfer switch and generator status
                // measurements otherwise; for example, type 11 with no source gives a
                // GeneratorStatusLogicalMeasurement.
                var measurement = type < (int)LogicalMeasurementTypes.Starting ? new LogicalMeasurement()
                    : source is TransferSwitch ? new TransferSwitchStatusLogicalMeasurement() : (LogicalMeasurement)new GeneratorStatusLogicalMeasurement();
                measurement.LogicalMeasurementID = row.Field<int>("LogicalMeasurementID");
                measurement.LogicalMeasurementTypeID = type;
                measurement.LogicalMeasurementName = row.Field<string>("LogicalMeasurementName");
                measurement.LogicalMeasurementShortName = row.Field<string>("LogicalMeasurementShortName");
                measurement.LogicalMeasurementUnit = row.Field<string>("LogicalMeasurementUnit");
                measurement.SourceID = row.Field<int?>("SourceID") ?? 0;
                measurement.MeasurementID = row.Field<int?>("MeasurementID") ?? 0;
                measurement.IsAggregatable = row.Field<bool?>("IsAggregatable") ?? false;
                measurement.IsChartable = row.Field<bool?>("IsChartable") ?? false;
                measurement.IsInterval = row.Field<bool?>("IsInterval") ?? false;
                // A missing Enabled value counts as enabled.
                measurement.Enabled = row.Field<bool?>("Enabled") ?? true;
                measurement.ActiveValue = row.Field<string>("ActiveValue");
                source?.Measurements.Add(measurement);
                m_AllMeasurements.Add(measurement);
            }
            // This second pass is needed because a generator's electrical measurements exist only
            // after the loop above has attached them.
            foreach (DataRow row in m_DataAccess.GetLogicalSources().Rows)
            {
                if (sources[row.Field<int>("LogicalSourceID")] is Generator generator)
                {
                    // Only one of the generator's own electrical measurements can be its nameplate
                    // measurement. Any other id, or none, leaves it null.
                    generator.NamePlateRatingMeasurement = generator.ElectricalMeasurementMap.FirstOrDefault(m => m.LogicalMeasurementID == row.Field<int?>("NamePlateLogicalMeasurementID"));
                }
            }
            // Sorting by sequence puts each criteria list in stage order. A null SequenceNumber
            // sorts first and is then stored as 1.
            foreach (DataRow row in m_DataAccess.GetEvaluationCriteria().AsEnumerable().OrderBy(r => r.Field<int?>("SequenceNumber")))
            {
                // Criteria of a non-generator or unknown source have no configuration and are
                // dropped.
                var configuration = (sources.TryGetValue(row.Field<int>("LogicalSourceID"), out var source) ? source as Generator : null)?.GeneratorEvaluationConfiguration;
                var criteria = new Criteria
                {
                    SequenceNumber = row.Field<int?>("SequenceNumber") ?? 1,
                    Threshold = row.Field<double?>("Threshold") ?? 0,
                    Duration = TimeSpan.FromMinutes(row.Field<double?>("DurationMinutes") ?? 0)
                };
                // Only the four criteria test types are kept; transfer time and time-to-EPS rows
                // are ignored.
                switch ((TestTypes)row.Field<int>("TestTypeID"))
                {
                    case TestTypes.Test_Minimum: configuration?.LoadCriteria.Add(criteria); break;
                    case TestTypes.Test_EngineTemperature: configuration?.EngineTemperatureCriteria.Add(criteria); break;
                    case TestTypes.Test_Transient: configuration?.LoadBankCriteria.Add(criteria); break;
                    case TestTypes.Test_ExhaustGas: configuration?.ExhaustGasTemperatureCriteria.Add(criteria); break;
                }
            }
            foreach (DataRow row in m_DataAccess.GetGroupLoadSources().Rows)
            {
                // Rows of an unknown group are dropped; an unknown priority gives an empty
                // PriorityLevel.
                groups.FirstOrDefault(g => g.GroupId == row.Field<int>("GroupID"))?.GroupLoadSources.Add(new GroupLoadSource
                {
                    SourceId = row.Field<int>("SourceID"),
                    MeasurementId = row.Field<int>("MeasurementID"),
                    PriorityLevel = levels.FirstOrDefault(l => l.PriorityLevelID == row.Field<int?>("PriorityLevelID")) ?? new PriorityLevel()
                });
            }
            return groups;
        }

        #endregion
    }

    internal static class DataRowExtensions
    {
        /// <summary>Sets the row's columns from name, value pairs (null as no value); returns the row.</summary>
        public static DataRow With(this DataRow row, params object[] namesAndValues)
        {
            // Arguments alternate name, value. A null value becomes DBNull.Value, which is how a
            // DataRow column holds no value.
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                row[(string)namesAndValues[i]] = namesAndValues[i + 1] ?? DBNull.Value;
            }
            return row;
        }
    }
}
