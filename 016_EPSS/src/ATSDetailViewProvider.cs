/*
 * Builds the ATS detail report table for one group by turning each included transfer switch's
 * event stream into a row with its required transfer time, actual transfer time and time in
 * emergency, and then optionally appending generator rows for time to EPS Available.
 * DeserializeViewArgument must run first, because GetData reads _RunInformation and
 * _ATSSummaryArgument throughout. Events come either from a stored run (detected-run mode) or from
 * EventStatesTransferSwitchViewProvider (new-run mode). Both sources yield the same column layout.
 * While the switch loop runs, it keeps local state for the earliest test timestamp and the
 * power-outage candidate switches; this state then decides which rows are marked as main ATS. The
 * earliest test timestamp also becomes the zero point for the generator rows' actual times.
 */
using ValreNex.Data;
using ValreNex.Reporting.Common;
using ValreNex.Reporting.View;
using ValreNex.Reporting.View.Platform;
using JaldeMex.Power.Solutions.EPSS.Configuration.Business;
using JaldeMex.Power.Solutions.EPSS.View.Argument;
using JaldeMex.Power.Solutions.EPSS.View.Definition;
using JaldeMex.Power.Solutions.EPSS.View.Provider.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using System.Linq;
using TimeUtility;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    /// <summary>
    /// MEF exports this class under IViewProvider, so composition can find it without a direct
    /// reference.
    /// </summary>
    [Export(typeof(IViewProvider))]
    public class ATSDetailViewProvider : EPSSViewProviderBase, ILicensableFeature
    {
        #region Private Instance Variables
        /// <summary>
        ///  represents the run and report group selected by the user
        /// </summary>
        private RunInformationArgument _RunInformation;

        /// <summary>
        /// ATS Detail View specifice arguments
        /// </summary>
        private ATSSummaryArgument _ATSSummaryArgument;

        #endregion

        /// <summary>
        /// Sets the inherited no-data message code and its localized text for this view.
        /// </summary>
        public ATSDetailViewProvider()
        {
            m_NoDataMessageCode = "NoData_ATSDetail";
            m_NoDataMessageDescription = EPSSViewProviderResources.NoData_ATSDetail;
        }

        /// <summary>
        /// Delegates to ATSDetailViewDefinition, so the accepted argument names are kept in one
        /// place.
        /// </summary>
        public override string[] GetArgumentNames()
        {
            return ATSDetailViewDefinition.GetArgumentNames();
        }

        /// <summary>
        /// Matches ATSDetailViewSchema.TableName, so the view name and the produced table name
        /// agree.
        /// </summary>
        public override string Name
        {
            get { return "ReportView_EPSS_ATSDetail"; }
        }

        protected override ITableSchema TableSchema
        {
            // Returns a fresh schema instance on every access.
            get { return new ATSDetailViewSchema(); }
        }
        
        /// <summary>
        /// Envelopes with any other argument name are ignored. GetData null-checks _RunInformation
        /// but reads _ATSSummaryArgument directly, so both are expected to arrive before GetData
        /// runs.
        /// </summary>
        protected override void DeserializeViewArgument(ArgumentEnvelope argument)
        {
            //base deserialization on argument name
            switch (argument.ArgumentName)
            {
                case RunInformationArgument.ArgumentName:
                    DeserializeArgument(argument, ref _RunInformation);
                    break;
                case ATSSummaryArgument.ArgumentName:
                    _ATSSummaryArgument = Serializer.Deserialize<ATSSummaryArgument>(argument.ArgumentData);
                    break;
            }
        }

        /// <summary>
        /// Reads events, builds one row per non-excluded transfer switch and marks the main ATS. In
        /// power-outage mode that is every selected candidate; otherwise it is the lead switch.
        /// Generator rows follow when any included generator supports EPS Available.
        /// </summary>
        protected override DataTable GetData()
        {
            //get the table first
            DataTable data = GetSampleDataTable();

            // used for processing which TS is the lead ATS
            List<TransferSwitch> selectedPowerOutageATS = new List<TransferSwitch>();
            // Starts at MinValue, so the first power-outage-enabled switch with a measured time
            // always replaces it. timeSet starts at MaxValue and only breaks ties between equal
            // actual times.
            TimeSpan mostTimeDelayed = TimeSpan.MinValue;
            TimeSpan timeSet = TimeSpan.MaxValue;

            // used for processing which transfer switch was tested first
            DateTime firstTestTimeStamp = DateTime.MaxValue;
            // -1 means no switch reported a test. With auto-select on, the later filter then
            // matches no row and no main ATS is marked.
            int firstTestTransferSwitchId = -1;

            // setup up Generator related variables
            IEnumerable<Generator> allGenerators = null; 
            // The included EPS-capable generators feed FindTimeToEpsAvailable. epsAvailableUsed
            // fills a column on every switch row and decides whether generator rows are appended
            // at all.
            IEnumerable<Generator> includedGeneratorsWithEpsAvailableSupport = null;
            bool epsAvailableUsed = false;

            // This single business-logic instance serves every lookup below, including the
            // generator queries in FindTimeToEpsAvailable.
            ReportBusinessLogic rbl = new ReportBusinessLogic(new JaldeMex.Power.Solutions.EPSS.Configuration.DataAccess.EPSSConfigurationDataAccess());
            if (_RunInformation != null)
            {
                Group group = rbl.GetGroup(_RunInformation.GroupArgument.LogicalGroupId);
                if (group != null)
                {
                    DataTable eventsDataTable = new DataTable();
                    // Detected-run mode reads events recorded for a stored run; the other branch
                    // gathers them through the transfer-switch event provider using the run
                    // arguments.
                    if (_RunInformation.UseDetectedRun)
                    {
                        // detected run mode
                        if (_RunInformation.RunId == 0)
                        {
                            // "Latest" run mode (currently supported)
                            Run latestRun = GetLatestRun(group.GroupId, rbl);
                            //initialize the run info argument, this will update the hyperlink and properties collection
                            _RunInformation.RunId = latestRun.RunId;
                            _RunInformation.Start = latestRun.Start;
                            _RunInformation.End = latestRun.End;
                            _RunInformation.RunReason = latestRun.RunReason;
                            // The latest run's inactive devices replace the exclusion lists, so
                            // the generator and switch filters below skip anything inactive in
                            // that run.
                            _RunInformation.GroupArgument.ExcludedGeneratorIds = latestRun.InactiveGeneratorIds.ToList();
                            _RunInformation.GroupArgument.ExcludedTransferSwitchIds = latestRun.InactiveTransferSwitchIds.ToList();
                        }

                        // Looks up the run by the RunId now held in _RunInformation, which was
                        // possibly just set from the latest run.
                        eventsDataTable = GetTransferSwitchEventsFromRun(rbl);
                    }
                    else
                    {
                        // new run mode
                        eventsDataTable = GetTransferSwitchEvents();
                    }

                    // allGenerators is a deferred LINQ query, so SupportsEpsAvailable is evaluated
                    // again on each enumeration: by Any here, in FindTimeToEpsAvailable, and in
                    // the Any check after the switch loop.
                    allGenerators = group.Generators.Where(g => g.SupportsEpsAvailable(rbl));
                    includedGeneratorsWithEpsAvailableSupport = allGenerators.Where(g => !_RunInformation.GroupArgument.IsGeneratorExcluded(g.LogicalSourceID));
                    epsAvailableUsed = includedGeneratorsWithEpsAvailableSupport.Any();

                    foreach (TransferSwitch transferSwitch in group.TransferSwitches)
                    {
                        if (!_RunInformation.GroupArgument.IsTransferSwitchExcluded(transferSwitch.LogicalSourceID))
                        {
                            // Each view shares the single events table but shows only this
                            // switch's rows. They are ordered by UTC timestamp and then by
                            // fraction of a second, because both time scans depend on
                            // chronological order.
                            DataView transferSwitchEvents = new DataView(eventsDataTable);
                            transferSwitchEvents.RowFilter = string.Format("{0} = '{1}'", EventStatesTransferSwitchViewSchema.LogicalSourceID,
                                transferSwitch.LogicalSourceID);
                            transferSwitchEvents.Sort = string.Format("{0}, {1} ASC", EventStatesTransferSwitchViewSchema.TimestampUtcColumn,
                                EventStatesTransferSwitchViewSchema.FractionOfASecondColumn);

                            // handle the transfer switch
                            DataRow dataRow = data.NewRow();
                            dataRow[ATSDetailViewSchema.ATSID] = transferSwitch.LogicalSourceID;
                            dataRow[ATSDetailViewSchema.ATSName] = transferSwitch.LogicalSourceName;
                            dataRow[ATSDetailViewSchema.PriorityLevel] = transferSwitch.PriorityLevel.PriorityLevelName;
                            dataRow[ATSDetailViewSchema.ShowPassFail] = _ATSSummaryArgument.ShowPassFail;
                            dataRow[ATSDetailViewSchema.RequiredTransferTime] = transferSwitch.PriorityLevel.RequiredTransferTime.TotalSeconds;
                            // True outside power-outage mode, where one lead ATS is shown instead
                            // of the set of power-outage candidates.
                            dataRow[ATSDetailViewSchema.LeadATSUsed] = !_RunInformation.IsPowerOutageMode;
                            // Every row starts as not main; one of the two marking passes after
                            // the loop sets the flag.
                            dataRow[ATSDetailViewSchema.IsMainATS] = false;
                            dataRow[ATSDetailViewSchema.IsGenerator] = false;
                            dataRow[ATSDetailViewSchema.EpsAvailableUsed] = epsAvailableUsed;

                            // find "first test event" and actual transfer time start time
                            DateTime testTimeStamp = DateTime.MinValue;
                            TimeSpan actualTransferTime = TimeSpan.MinValue;

                            // Example: a PreferredSourceDroppedOut at 10:00:00.200 followed by
                            // AlternateSourceConnected at 10:00:02.700 gives 2.5 seconds, and
                            // testTimeStamp becomes 10:00:00.200.
                            if (GetActualTransferTime(transferSwitchEvents, out actualTransferTime, out testTimeStamp))
                            {
                                // Keeps the earliest test instant across all switches together
                                // with its switch id, for auto-select lead mode and as the EPS
                                // Available reference time.
                                if (testTimeStamp > DateTime.MinValue
                                    && testTimeStamp < firstTestTimeStamp)
                                {
                                    firstTestTimeStamp = testTimeStamp;
                                    firstTestTransferSwitchId = transferSwitch.LogicalSourceID;
                                }

                                // Written only when a result was found; otherwise the row leaves
                                // this column unset.
                                dataRow[ATSDetailViewSchema.ActualTransferTime] = actualTransferTime.TotalSeconds;

                                // see if it has the the "most timeDelayed" required transfer time required to go into power outage mode
                                if (transferSwitch.PriorityLevel.PowerOutageEnabled)
                                {
                                    // Candidates are the switches with the largest actual time.
                                    // Among equal times, the smaller required time wins, and a
                                    // full tie keeps all of them. Example: A at 3 s with 10 s
                                    // required, B at 3 s with 5 s required and C at 2 s leaves
                                    // only B.
                                    if (actualTransferTime > mostTimeDelayed)
                                    {
                                        mostTimeDelayed = actualTransferTime;
                                        timeSet = transferSwitch.PriorityLevel.RequiredTransferTime;

                                        // reset the collection
                                        selectedPowerOutageATS = new List<TransferSwitch>();
                                        selectedPowerOutageATS.Add(transferSwitch);
                                    }
                                    else if (actualTransferTime == mostTimeDelayed)
                                    {
                                        if (transferSwitch.PriorityLevel.RequiredTransferTime < timeSet)
                                        {
                                            timeSet = transferSwitch.PriorityLevel.RequiredTransferTime;

                                            // reset the collection
                                            selectedPowerOutageATS = new List<TransferSwitch>();
                                            selectedPowerOutageATS.Add(transferSwitch);
                                        }
                                        else if (transferSwitch.PriorityLevel.RequiredTransferTime == timeSet)
                                        {
                                            // add this transfer switch too
                                            selectedPowerOutageATS.Add(transferSwitch);
                                        }
                                    }
                                }
                            }

                            TimeSpan inEmergencyTime = TimeSpan.MinValue;
                            // Stored as a TimeSpan, matching the InEmergency column type in
                            // ATSDetailViewSchema; it is left unset when no start/end pair exists.
                            if (GetInEmergencyTime(transferSwitchEvents, out inEmergencyTime))
                                dataRow[ATSDetailViewSchema.InEmergency] = inEmergencyTime;

                            data.Rows.Add(dataRow);
                        }
                    }
                }
            }

            // In power-outage mode, every candidate switch left in the list is marked, so more
            // than one row can be the main ATS.
            if (_RunInformation != null && _RunInformation.IsPowerOutageMode)
            {
                // determine the main ATS
                foreach (TransferSwitch transferSwitch in selectedPowerOutageATS)
                {
                    foreach (DataRow dataRow in data.Rows)
                    {
                        // ATSID is stored as an int, so it round-trips through its string form for
                        // the comparison.
                        if (transferSwitch.LogicalSourceID == int.Parse(dataRow[ATSDetailViewSchema.ATSID].ToString()))
                        {
                            dataRow[ATSDetailViewSchema.IsMainATS] = true;
                            break;
                        }
                    }
                }
            }
            else
            {

                // handle the if AutoSelectLeadAtsMode is TRUE
                if (_ATSSummaryArgument.AutoSelectLeadAtsMode)
                {
                    // use the default firstTestTransferSwitchId that get initialized when we iterated over the transfer switches
                    // marked at the first one as being tested
                    // use it
                }
                else
                {
                    // otherwise use the value set as the default.
                    firstTestTransferSwitchId = _ATSSummaryArgument.LeadATSID;
                }


                // Builds a DataTable filter on the integer ATSID; an id of -1 or an id not present
                // in the table matches nothing.
                string expression = string.Format("{0} = {1}", ATSDetailViewSchema.ATSID, firstTestTransferSwitchId);

                DataRow[] dataRows = data.Select(expression);

                // Only the first matching row is marked.
                if (dataRows.Length >= 1)
                {
                    dataRows[0][ATSDetailViewSchema.IsMainATS] = true;
                }
            }

            // Generator rows are appended only after the main ATS is chosen, so they never take
            // part in that choice.
            if (epsAvailableUsed)
            {
                // firstTestTimeStamp, the earliest test instant among switches, is the zero point
                // for each generator's actual time.
                FindTimeToEpsAvailable(rbl, data, firstTestTimeStamp, includedGeneratorsWithEpsAvailableSupport);
            }
            else if (allGenerators != null && allGenerators.Any())
            {
                // No EPSAvailable results displayed because all Generators with EPSAvailable are excluded.
                PostMessage(new ViewMessageHandlerArgs(
                    "NoTimeToEpsAvailableBecauseGeneratorsExcluded_ATSDetail", 
                    EPSSViewProviderResources.NoTimeToEpsAvailableBecauseGeneratorsExcluded,
                    "Warning"));
            }

            // Marks all added rows as unchanged before the table is returned.
            data.AcceptChanges();
            return data;
        }

        /// <summary>
        /// Sets the time to EPS <c>Available</c> column for the Generators in the <c>ATSDetailsTable</c>.
        /// </summary>
        /// <param name="reportBusinessLogic">Business logic to communicate with data source.</param>
        /// <param name="ATSDetailsTable">Data for the report.</param>
        /// <param name="firstTestEvent">First test event timestamp.</param>
        /// <param name="includedGeneratorsWithEpsAvailableSupport">Generators with EPS <c>Available</c> support selected by the user for display.</param>
        private void FindTimeToEpsAvailable(ReportBusinessLogic reportBusinessLogic, DataTable ATSDetailsTable, DateTime firstTestEvent, IEnumerable<Generator> includedGeneratorsWithEpsAvailableSupport)
        {
            // get the data
            DataTable generatorEvents = _RunInformation.UseDetectedRun ? 
                GetGeneratorEventsFromRun(reportBusinessLogic, _RunInformation) : 
                GetGeneratorEvents(_RunInformation, reportBusinessLogic);

            // Keeps only EpsAvailable transitions, newest first. Each transition becomes its own
            // row, so a generator with several transitions appears several times.
            DataRow[] epsAvailableTransitions =
                generatorEvents.Select(string.Format("{0}={1}", EventStatesTransferSwitchViewSchema.EventStateIDColumn, (int)EventStates.EpsAvailable),
                string.Format("{0} DESC, {1} DESC", EventStatesTransferSwitchViewSchema.TimestampUtcColumn, EventStatesTransferSwitchViewSchema.FractionOfASecondColumn));
            
            if (epsAvailableTransitions.Length > 0)
            {
                foreach (DataRow row in epsAvailableTransitions)
                {
                    // Resolves each event's logical source id to its generator, which supplies the
                    // name and the required time for that row.
                    Generator generator = reportBusinessLogic.GetGenerator((int)row[EventStatesTransferSwitchViewSchema.LogicalSourceID]);
                    DataRow dataRow = ATSDetailsTable.NewRow();
                    dataRow[ATSDetailViewSchema.ATSID] = generator.LogicalSourceID;
                    dataRow[ATSDetailViewSchema.ATSName] = generator.LogicalSourceName;
                    // Generators have no priority level, which is how IsGenerator rows are
                    // described in the schema.
                    dataRow[ATSDetailViewSchema.PriorityLevel] = null;
                    dataRow[ATSDetailViewSchema.ShowPassFail] = _ATSSummaryArgument.ShowPassFail;
                    dataRow[ATSDetailViewSchema.LeadATSUsed] = !_RunInformation.IsPowerOutageMode;
                    dataRow[ATSDetailViewSchema.IsMainATS] = false;
                    dataRow[ATSDetailViewSchema.IsGenerator] = true;
                    dataRow[ATSDetailViewSchema.EpsAvailableUsed] = true;

                    // A missing required time is stored as DBNull rather than zero, so an empty
                    // required value stays distinct from a zero requirement.
                    if (generator.RequiredTimeToEpsAvailable.HasValue)
                    {
                        dataRow[ATSDetailViewSchema.RequiredTransferTime] = generator.RequiredTimeToEpsAvailable;
                    }
                    else
                    {
                        dataRow[ATSDetailViewSchema.RequiredTransferTime] = DBNull.Value;
                    }

                    // set the Actual Transfer Time
                    DateTime epsAvailableTimestamp = (DateTime)row[EventStatesViewSchemaBase.TimeStampUtc];
                    Double epsAvailableFractionOfASecond = (Double)row[EventStatesViewSchemaBase.FractionOfASecond];
                    // Rebuilds the full instant from the split timestamp. Example: 12:00:05 with
                    // fraction 0.25 gives 12:00:05.250, and a first test at 12:00:01.000 yields
                    // 4.25 seconds.
                    epsAvailableTimestamp = epsAvailableTimestamp.AddMilliseconds(epsAvailableFractionOfASecond * 1000);
                    dataRow[ATSDetailViewSchema.ActualTransferTime] = (epsAvailableTimestamp - firstTestEvent).TotalSeconds;

                    // Add the row.
                    ATSDetailsTable.Rows.Add(dataRow);
                }

                // verify if there are any generators not represented here in the data, then set the flag so a message can be displayed in the view
                foreach (Generator includedGenerator in includedGeneratorsWithEpsAvailableSupport)
                {
                    // Checks each included generator against the transitions. The first generator
                    // with no transition posts a single warning and stops the scan, so several
                    // missing generators still produce one message.
                    if (!epsAvailableTransitions.Any(row => row.Field<int>(EventStatesTransferSwitchViewSchema.LogicalSourceID) == includedGenerator.LogicalSourceID))
                    {
                        // included Generator not represented in data. Post an message to let the user know this Generator has no data. 
                        PostMessage(new ViewMessageHandlerArgs(
                            "GeneratorNotIncludedInTimeToEpsAvailable_AtsDetail",
                            EPSSViewProviderResources.GeneratorNotIncludedInTimeToEpsAvailable,
                            "Warning"));
                        break;
                    }
                }
            }
            else
            {
                // No EPSAvailable results displayed because there are no transitions associated with the selected Generator(s).
                PostMessage(new ViewMessageHandlerArgs(
                    "NoTimeToEpsAvailableBecauseNoEvents_ATSDetail",
                    EPSSViewProviderResources.NoTimeToEpsAvailableBecauseNoEvents,
                    "Warning"));
            }
        }

        /// <summary>
        /// Produces a table in the EventStatesTransferSwitchViewProvider layout from a stored run,
        /// so the DataView filter and sort in GetData work the same in both modes.
        /// </summary>
        private DataTable GetTransferSwitchEventsFromRun(ReportBusinessLogic rbl)
        {
            DataTable table = new EventStatesTransferSwitchViewProvider().GetSampleDataTable();

            List<int> l = new List<int>();
            l.Add(_RunInformation.RunId);

            // History is requested for exactly one run id. Any result other than a single run
            // leaves the returned table empty.
            List<Run> runs = rbl.GetRunHistory(l, false);
            if (runs.Count == 1)
            {
                Run run = runs[0];
                DataTable transitionData = rbl.GetLogicalSourceEvents(run);
                foreach (DataRow row in transitionData.Rows)
                {
                    int logicalSourceId = (int)row[EventStatesTransferSwitchViewSchema.LogicalSourceID];
                    // Events from sources that were not active transfer switches in the run are
                    // dropped, which includes generator events.
                    TransferSwitch ts = run.ActiveTransferSwitches.FirstOrDefault(s => s.LogicalSourceID == logicalSourceId);

                    if (ts != null)
                    {
                        // ok to add
                        DataRow dataRow = table.NewRow();
                        dataRow[EventStatesTransferSwitchViewSchema.LogicalSourceID] = logicalSourceId;
                        dataRow[EventStatesTransferSwitchViewSchema.LogicalSourceName] = ts.LogicalSourceName;
                        int eventStateId = (int)row[EventStatesTransferSwitchViewSchema.EventStateIDColumn];
                        dataRow[EventStatesTransferSwitchViewSchema.EventStateIDColumn] = eventStateId;
                        dataRow[EventStatesTransferSwitchViewSchema.EventStateColumn] =
                            EventStateHelpers.GetEventStateLabel(eventStateId, !(bool)row["PowerOutage"]);
                        DateTime timeStampUtc = (DateTime)row[EventStatesTransferSwitchViewSchema.TimestampUtcColumn];
                        double fractionOfASecond = 0;
                        // Splits the timestamp into a whole part and a fraction of a second.
                        // Readers in this class rebuild the instant by adding fraction × 1000
                        // milliseconds.
                        TimeCalculations.SplitDateTimeIntoFractionOfASecond(ref timeStampUtc, out fractionOfASecond);
                        dataRow[EventStatesTransferSwitchViewSchema.TimestampUtcColumn] = timeStampUtc;
                        dataRow[EventStatesTransferSwitchViewSchema.FractionOfASecondColumn] = fractionOfASecond;
                        // Only the display column is converted to local time; the sort and filter
                        // work on the UTC columns.
                        dataRow[EventStatesTransferSwitchViewSchema.TimestampColumn] = timeStampUtc.ToLocalTime();
                        table.Rows.Add(dataRow);
                    }
                }
            }

            table.AcceptChanges();
            return table;
        }

        /// <summary>
        /// New-run mode delegates event gathering to the transfer-switch event provider, using both
        /// view arguments.
        /// </summary>
        private DataTable GetTransferSwitchEvents()
        {

            EventStatesTransferSwitchViewProvider provider = new EventStatesTransferSwitchViewProvider();

            return provider.GetData(_RunInformation, _ATSSummaryArgument);
        }
        /// <summary>
        /// The platform data access comes from the shared factory.
        /// </summary>
        protected override PlatformDataAccess GetPlatformDataAccessInstance()
        {
            return PlatformDataAccessFactory.GetInstance();
        }

        /// <summary>
        /// Gets the total transit time seen between all TS's that went through transition and had a TestResult event
        /// </summary>
        private bool GetActualTransferTime(DataView dv, out TimeSpan actualTransferTime, out DateTime testTimeStamp)
        {
            // Walks the sorted events as a small state machine. The first dropout of either source
            // starts the timer, and the next AlternateSourceConnected ends it. A
            // TestingAlternateSource event ends the scan at once with a zero transfer time.
            DateTime transitionTimeStamp = DateTime.MinValue;
            bool found = false;
            double fractionOfASecond = 0;
            actualTransferTime = new TimeSpan();
            testTimeStamp = DateTime.MinValue;

            foreach (DataRowView row in dv)
            {
                //go until you have the first one that indicates an alarm condition
                switch ((EventStates)row[EventStatesViewSchemaBase.EventStateId])
                {
                    //register the transition
                    case EventStates.PreferredSourceDroppedOut:
                    // Only the first dropout counts. It sets both the test instant and the
                    // transfer start, with each fraction of a second added.
                    case EventStates.AlternateSourceDroppedOut:
                        if (transitionTimeStamp == DateTime.MinValue)
                        {
                            testTimeStamp = (DateTime)row[EventStatesViewSchemaBase.TimeStampUtc];
                            fractionOfASecond = (Double)row[EventStatesViewSchemaBase.FractionOfASecond];
                            testTimeStamp = testTimeStamp.AddMilliseconds(fractionOfASecond * 1000);
                            transitionTimeStamp = (DateTime)row[EventStatesViewSchemaBase.TimeStampUtc];
                            fractionOfASecond = (Double)row[EventStatesViewSchemaBase.FractionOfASecond];
                            transitionTimeStamp = transitionTimeStamp.AddMilliseconds(fractionOfASecond * 1000);
                        }
                        break;

                    //register /have the first load applied
                    case EventStates.AlternateSourceConnected:
                        // An AlternateSourceConnected seen before any dropout is ignored, so it
                        // cannot produce a time.
                        if (transitionTimeStamp != DateTime.MinValue)
                        {
                            DateTime tsTimeZ = (DateTime)row[EventStatesViewSchemaBase.TimeStampUtc];
                            fractionOfASecond = (Double)row[EventStatesViewSchemaBase.FractionOfASecond];
                            tsTimeZ = tsTimeZ.AddMilliseconds(fractionOfASecond * 1000);
                            actualTransferTime = tsTimeZ - transitionTimeStamp;
                            found = true;
                        }
                        break;
                   
                    // A test event keeps an earlier dropout instant as the test time, or uses its
                    // own instant if none was seen. The transfer time is forced to zero either
                    // way.
                    case EventStates.TestingAlternateSource:
                        if (testTimeStamp == DateTime.MinValue)
                        {
                            testTimeStamp = (DateTime)row[EventStatesViewSchemaBase.TimeStampUtc];
                            fractionOfASecond = (Double)row[EventStatesViewSchemaBase.FractionOfASecond];
                            testTimeStamp = testTimeStamp.AddMilliseconds(fractionOfASecond * 1000);
                        }
                        actualTransferTime = new TimeSpan();
                        found = true;
                        break;
                }
                // Stops at the first completed measurement, so later transfers in the same stream
                // are not counted.
                if (found)
                    break;
            }

            // False when no dropout/connect pair or test event is found; the outputs then stay a
            // zero TimeSpan and DateTime.MinValue.
            return found;
        }

        private bool GetInEmergencyTime(DataView dv, out  TimeSpan inEmergencyTime)
        {
            // The emergency period starts at the first AlternateSourceConnected or
            // TestingAlternateSource event. It ends at the first later PreferredSourceConnected or
            // AlternateSourceDroppedOut. Example: 10:00:02.500 to 10:05:02.500 gives five minutes.
            DateTime transitionTimeStamp = DateTime.MinValue;
            double fractionOfASecond = 0;
            bool found = false;
            inEmergencyTime = new TimeSpan();

            foreach (DataRowView row in dv)
            {
                //go until you have the first one that indicates an alarm condition
                switch ((EventStates)row[EventStatesViewSchemaBase.EventStateId])
                {
                    //register the transition
                    case EventStates.AlternateSourceConnected:
                    case EventStates.TestingAlternateSource:
                        if (transitionTimeStamp == DateTime.MinValue)
                        {
                            transitionTimeStamp = (DateTime)row[EventStatesViewSchemaBase.TimeStampUtc];
                            fractionOfASecond = (Double)row[EventStatesViewSchemaBase.FractionOfASecond];
                            transitionTimeStamp = transitionTimeStamp.AddMilliseconds(fractionOfASecond * 1000);
                        }
                        break;
                    //register /have the first load applied
                    case EventStates.PreferredSourceConnected:
                    case EventStates.AlternateSourceDroppedOut:
                        // End events that arrive before any start event are ignored.
                        if (transitionTimeStamp != DateTime.MinValue)
                        {
                            DateTime dt = (DateTime)row[EventStatesViewSchemaBase.TimeStampUtc];
                            fractionOfASecond = (Double)row[EventStatesViewSchemaBase.FractionOfASecond];
                            dt = dt.AddMilliseconds(fractionOfASecond * 1000);
                            inEmergencyTime = dt - transitionTimeStamp;
                            found = true;
                        }
                        break;
                }

                if (found)
                    break;
            }

            // False leaves inEmergencyTime at zero, and GetData then does not write the column.
            return found;
        }

        /// <summary>
        /// The fixed feature identifier this view reports through ILicensableFeature.
        /// </summary>
        public string FeatureId
        {
            get { return "IE7_EPSS"; }
        }
    }
}
