/*
 * Builds the generator run time report for a logical group and date range. GetData resets the
 * table and data access, refreshes and reads the group's run history, and rebuilds start/stop
 * pairs for each non-excluded generator from its logical source events. Each pair is tagged with
 * the reason and name of a run that contains it, then written as a row with its times in UTC or
 * the range's zone and its duration in hours. A generator with no pairs gets one zero-duration row
 * and an info message.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using ValreNex.Data;
using ValreNex.Reporting.Common;
using ValreNex.Reporting.View;
using ValreNex.Reporting.View.Platform;
using JaldeMex.Power.Solutions.EPSS.Configuration.Business;
using JaldeMex.Power.Solutions.EPSS.Configuration.DataAccess;
using JaldeMex.Power.Solutions.EPSS.View.Argument;
using JaldeMex.Power.Solutions.EPSS.View.Definition;
using JaldeMex.Power.Solutions.EPSS.View.Provider.Resources;
using LogicalGroupArgument = JaldeMex.Power.Solutions.EPSS.View.Argument.LogicalGroupArgument;
using DateRangeArgument = ValreNex.Reporting.View.ViewArguments.DateRangeArgument;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    [Export(typeof(IViewProvider))]
    public class GeneratorRunTimeViewProvider
        : EPSSViewProviderBase, ILicensableFeature
    {
        /// <summary>
        /// Filled by DeserializeViewArgument; GetRunningHours dereferences it, so the argument must
        /// arrive before GetData.
        /// </summary>
        private LogicalGroupArgument _LogicalGroup;
        #region Variable(s)

        /// <summary>
        /// Also required by GetRunningHours; its IsUtc flag chooses both how the query bounds are
        /// built and how times are written.
        /// </summary>
        protected DateRangeArgument _dateRange;

        /// <summary>
        /// Created in GetData and shared by GetRunningHours and GetGeneratorStartAndStops.
        /// </summary>
        private EPSSConfigurationDataAccess _DataAccess;
        /// <summary>
        /// Rebuilt on every GetData call, then filled by GetRunningHours.
        /// </summary>
        private DataTable _RunTimeData;
        private Dictionary<string, double> _RunTimeDictionary = new Dictionary<string, double>();
        /// <summary>
        /// Set to the group's name once the group is found.
        /// </summary>
        private string _ReportGroup = string.Empty;
        #endregion Variable(s)
       #region Public Constructor(s)
        /// <summary>
        /// Supplies the code and resource text of this view's no-data message to the inherited
        /// fields.
        /// </summary>
        public GeneratorRunTimeViewProvider()
        {
            m_NoDataMessageCode = "NoData_RunResult";
            m_NoDataMessageDescription = EPSSViewProviderResources.NoData_RunResult;
        }

        #endregion Public Constructor(s)
        #region ILicensableFeature implementation
        /// <summary>
        /// The license feature ID under which this view is offered.
        /// </summary>
        public string FeatureId
        {
            get { return "IE7_Generator_Activity"; }
        }
        #endregion
        #region Public Properties

        public override string Name
        {
            get
            {
                return "ReportView_EPSS_GeneratorRunTime";
            }
        }
        #endregion Public Properties
        #region Public Override Method(s)

        public override string[] GetArgumentNames()
        {
            return GeneratorRunTimeViewDefinition.GetArgumentNames();
        }

        #endregion Public Override Method(s)       
        #region Protected Properties

        protected override ValreNex.Data.ITableSchema TableSchema
        {
            get
            {
                return new GeneratorRunTimeViewSchema(); 
            }
        }

        #endregion Protected Properties
        #region Protected Override Method(s)

        /// <summary>
        /// Each known argument is deserialized directly from its data, and unknown names are
        /// ignored.
        /// </summary>
        protected override void DeserializeViewArgument(ArgumentEnvelope argument)
        {
            switch (argument.ArgumentName)
            {
                case "LogicalGroupArgument":
                    _LogicalGroup = Serializer.Deserialize<LogicalGroupArgument>(
                        argument.ArgumentData);
                    break;
                case "DateRangeArgument":
                    _dateRange = Serializer.Deserialize<DateRangeArgument>(
                        argument.ArgumentData);
                    break;
            }
        }

        protected override DataTable GetData()
        {
            // A new table and data access on each call keep rows from an earlier call from
            // carrying over.
            _RunTimeData = GetSampleDataTable();
            _DataAccess = new EPSSConfigurationDataAccess();
            GetRunningHours();
            return _RunTimeData;
        }

        protected override PlatformDataAccess GetPlatformDataAccessInstance()
        {
            return PlatformDataAccessFactory.GetInstance();
        }

        private void GetRunningHours()
        {
            // refresh the run history
            ReportBusinessLogic reportLogic = new ReportBusinessLogic(_DataAccess);
            // RefreshRunHistory takes a list, so the single group ID is wrapped in one; null is
            // passed through as the second argument.
            List<int> LogicalGroupIds = new List<int>();
            LogicalGroupIds.Add(_LogicalGroup.LogicalGroupId);
            reportLogic.RefreshRunHistory(LogicalGroupIds, null);

            DateTime start = _dateRange.StartDate;
            DateTime end = _dateRange.EndDate;

            // Non-UTC bounds are converted with DateTime.ToUniversalTime, which treats Local or
            // Unspecified kinds as machine local time.
            if (!_dateRange.IsUtc)
            {
                start = start.ToUniversalTime();
                end = end.ToUniversalTime();
            }

            // Get the selected group for the report.
            Group selectedGroup = reportLogic.GetGroup(_LogicalGroup.LogicalGroupId);
            if (selectedGroup != null)
            {
                _ReportGroup = selectedGroup.GroupName;
                // Get the run history (periods when generators were purposefully running) for the selected group
                List<Run> runs = reportLogic.GetRunHistory(selectedGroup.GroupId, false, false);

                // For each non-excluded generator in the selected LogicalGroup get all of its start / stop times
                foreach (Generator gen in selectedGroup.Generators)
                {
                    if (!_LogicalGroup.IsGeneratorExcluded(gen.LogicalSourceID))
                    {
                        // Events are queried with the UTC bounds computed above.
                        List<StartStop> startStops = GetGeneratorStartAndStops(gen, start, end);
                        // this will happen for generators that haven't started and stopped for the year.
                        if (startStops.Count > 0)
                        {
                            // assign run reasons to generator starts & Stops
                            GetRunReasons(startStops, runs);

                            foreach (StartStop ss in startStops)
                            {
                                // A pair is written only if it stops at or before the range's
                                // EndDate as given.
                                if (ss.Stop <= _dateRange.EndDate)
                                {
                                    DataRow row = _RunTimeData.NewRow();
                                    row["ReportGroup"] = selectedGroup.GroupName;
                                    row["LogicalSourceId"] = gen.LogicalSourceID;
                                    row["LogicalSourceName"] = gen.LogicalSourceName;
                                    row["RunName"] = ss.RunName;
                                    row["RunReason"] = ss.RunReason;
                                    // The label and the non-emergency flag both come from the
                                    // reason, which stays Emergency unless a run matched.
                                    row["RunReasonLabel"] = Run.GetRunReasonName(ss.RunReason);
                                    row["NonEmergency"] = Run.IsNonEmergencyRunReason(ss.RunReason);

                                    // UTC ranges output UTC times; otherwise both times are moved
                                    // to the range's zone and written without their offset.
                                    if (_dateRange.IsUtc)
                                    {
                                        row["StartTime"] = ss.Start.UtcDateTime;
                                        row["StopTime"] = ss.Stop.UtcDateTime;
                                    }
                                    else
                                    {
                                        DateTimeOffset startLocal = TimeZoneInfo.ConvertTime(ss.Start, _dateRange.GetTimeZoneInfo());
                                        DateTimeOffset stopLocal = TimeZoneInfo.ConvertTime(ss.Stop, _dateRange.GetTimeZoneInfo());
                                        row["StartTime"] = startLocal.DateTime;
                                        row["StopTime"] = stopLocal.DateTime;
                                    }

                                    // Duration in hours, for example 08:15 to 10:45 UTC gives 2.5.
                                    row["Duration"] = (ss.Stop.UtcDateTime - ss.Start.UtcDateTime).TotalHours;

                                    _RunTimeData.Rows.Add(row);
                                }
                            }
                        }
                        else
                        {
                            // The placeholder row has no run or time values, a Duration of 0 and
                            // NonEmergency set to true.
                            DataRow row = _RunTimeData.NewRow();
                            row["ReportGroup"] = selectedGroup.GroupName;
                            row["LogicalSourceId"] = gen.LogicalSourceID;
                            row["LogicalSourceName"] = gen.LogicalSourceName;                            
                            row["NonEmergency"] = true;
                            row["Duration"] = 0;
                            _RunTimeData.Rows.Add(row);
                            // The same formatted text is passed as both arguments.
                            PostInfoMessage(
                                string.Format(EPSSViewProviderResources.NoDataForGen,
                                              gen.LogicalSourceName),
                                              string.Format(EPSSViewProviderResources.NoDataForGen,
                                              gen.LogicalSourceName)
                                );

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get the Run Reasons from the list of Runs and assign them to
        /// the start/stop times of the generators.
        /// </summary>
        /// <param name="startStops">List of generator start/stops.</param>
        /// <param name="runList">List of Logical Group Runs.</param>
        private void GetRunReasons(List<StartStop> startStops, List<Run> runList)
        {
            // A pair takes a run's reason and name only when it lies fully inside that run; when
            // several runs match, the last one in runList wins, and unmatched pairs keep their
            // defaults.
            foreach (Run run in runList)
            {
                foreach (StartStop ss in startStops)
                {
                    if ((ss.Start >= run.Start) && (ss.Stop <= run.End))
                    {
                        ss.RunReason = run.RunReason;
                        ss.RunName = run.Name;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the generator start and stop times
        /// </summary>
        /// <param name="generator">Generator in question.</param>
        /// <param name="yearStart">Start of the year.</param>
        /// <param name="yearEnd">end of year.</param>
        /// <returns>List of startstop objects</returns>
        private List<StartStop> GetGeneratorStartAndStops(Generator generator, DateTime yearStart, DateTime yearEnd)
        {
            // Pairs are built by a small state machine over the generator's events between the
            // given bounds.
            List<StartStop> startStops = new List<StartStop>();

            List<int> logicalSourceIds = new List<int>();
            logicalSourceIds.Add(generator.LogicalSourceID);

            DataView dv = new DataView(_DataAccess.GetLogicalSourceEvents(logicalSourceIds, yearStart, yearEnd));
            // Ascending time order is required, because pairing depends on seeing a start before
            // its stop.
            dv.Sort = string.Format("{0} ASC", "TimeStampUtc");

            // DateTime.Now is only a placeholder; a pair is created only after runStarted is set,
            // and startTime is overwritten at that point.
            DateTime startTime = DateTime.Now;
            bool runStarted = false;

            foreach (DataRowView row in dv)
            {
                DateTime currentEventTime = (DateTime)row["TimeStampUtc"];

                // GenRunningStart or GenRunningStop_2 opens a pair if none is open, and repeats
                // keep the first start. ContactNotRunning or GenRunningStop_1 closes an open pair,
                // and closes with nothing open are ignored. A pair still open after the last event
                // is not emitted.
                switch (EventStateHelpers.GetEventState((int)(row["EventStateId"])))
                {
                    case EventStates.GenRunningStart:
                    case EventStates.GenRunningStop_2:
                        if (!runStarted)
                        {
                            runStarted = true;
                            // The UTC timestamp is moved to machine local time here, and the
                            // matching offset is attached when the pair is built.
                            startTime = currentEventTime.ToLocalTime();
                        }
                        break;
                    case EventStates.ContactNotRunning:
                    case EventStates.GenRunningStop_1:
                        if (runStarted)
                        {
                            runStarted = false;
                            StartStop ss = new StartStop();
                            // Adding the local offset for that moment makes the DateTimeOffset
                            // point to the original UTC instant, so UtcDateTime returns the event
                            // time.
                            ss.Start = new DateTimeOffset(startTime, TimeZoneInfo.Local.GetUtcOffset(startTime));
                            DateTime stopTime = ((DateTime)row["TimeStampUtc"]).ToLocalTime();
                            ss.Stop = new DateTimeOffset(stopTime, TimeZoneInfo.Local.GetUtcOffset(stopTime));
                            // Each pair starts as Emergency until GetRunReasons finds a containing
                            // run.
                            ss.RunReason = RunReason.Emergency;
                            startStops.Add(ss);
                        }
                        break;
                }
            }

            return startStops;
        }
        #endregion
    }
    /// <summary>
    /// Defines the run time table's columns; the constant names match the keys written by
    /// GetRunningHours.
    /// </summary>
    public class GeneratorRunTimeViewSchema : TableSchemaBase
    {
        #region Consts Column Names
        public const string ReportGroupColumn = "ReportGroup";
        public const string LogicalSourceNameColumn = "LogicalSourceName";
        public const string LogicalSourceIdColumn = "LogicalSourceId";
        public const string RunNameColumn = "RunName";
        public const string StartTimeColumn = "StartTime";
        public const string StopTimeColumn = "StopTime";
        public const string DurationColumn = "Duration";
        public const string RunReasonColumn = "RunReason";
        public const string RunReasonLabelColumn = "RunReasonLabel";
        public const string SummaryRowColumn = "SummaryRow";
        public const string NonEmergencyColumn = "NonEmergency";
        #endregion

        /// <summary>
        ///     Gets the name of the table.
        /// </summary>
        /// <value>The name of the table.</value>
        public override string TableName
        {
            get
            {
                return "ReportView_EPSS_GeneratorRunTime";
            }
        }

        protected override ColumnGenerator[] GetColumnList()
        {
            // Ids and run reason are int columns, start and stop are DateTime, duration is double
            // and both flags are bool.
            var list = new List<ColumnGenerator>
            {
                new StringColumnGenerator(ReportGroupColumn),
                new StringColumnGenerator(LogicalSourceNameColumn),
                new ColumnGenerator(LogicalSourceIdColumn, typeof(int)),
                new StringColumnGenerator(RunNameColumn),
                new DateTimeColumnGenerator(StartTimeColumn),
                new DateTimeColumnGenerator(StopTimeColumn),
                new ColumnGenerator(RunReasonColumn, typeof(int)),
                new StringColumnGenerator(RunReasonLabelColumn),
                new DoubleColumnGenerator(DurationColumn),
                new ColumnGenerator(SummaryRowColumn, typeof(bool)),
                new ColumnGenerator(NonEmergencyColumn, typeof(bool)),
            };
            return list.ToArray();
        }
    }
}
