/*
 * Builds a time-ordered table of events for a group's generators and transfer switches. Run
 * information, event-summary flags and the ATS summary reach it through DeserializeViewArgument or
 * the public GetData overload and are kept in fields that the parameterless GetData then reads. So
 * one of those must run before it. Rows come either from a detected run's recorded logical-source
 * events or from merging the tables of the transfer-switch and generator event-state providers.
 * The result is sorted by UTC time and fraction, its local timestamps are updated for the group's
 * time zone, and any exception is posted as a view message instead of being thrown.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using TimeUtility;
using JaldeMex.Power.Solutions.EPSS.Configuration.Business;
using JaldeMex.Power.Solutions.EPSS.Configuration.DataAccess;
using ValreNex.Data;
using ValreNex.Framework.Common.ExtensionMethods;
using ValreNex.Reporting.View;
using ValreNex.Reporting.View.Platform;
using ValreNex.Reporting.View.Platform.Factory;
using ValreNex.Reporting.View.Provider;
using JaldeMex.Power.Solutions.EPSS.View.Argument;
using JaldeMex.Power.Solutions.EPSS.View.Provider.Common;
using JaldeMex.Power.Solutions.EPSS.View.Definition;
using ValreNex.Reporting.Common;
using JaldeMex.Power.Solutions.EPSS.View.Provider.Resources;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    [Export(typeof(IViewProvider))]
    public class SequenceOfEventsViewProvider : EPSSViewProviderBase, ILicensableFeature
    {
        RunInformationArgument _RunInformation;
        EventSummaryArgument m_EventSummaryArgument;
        ATSSummaryArgument m_ATSSummaryArgument;
        private Group m_selectedGroup;

        public SequenceOfEventsViewProvider()
            : base()
        {
            m_NoDataMessageCode = "NoData_SequenceOfEvents";
            m_NoDataMessageDescription = EPSSViewProviderResources.NoData_SequenceOfEvents;
        }

        /// <summary>
        /// Stores the run information and loads its group, then builds the table with the
        /// parameterless GetData. Unlike the "RunInformation" argument path, it uses the run
        /// information as given and does not adjust it for the group's time zone.
        /// </summary>
        public DataTable GetData(RunInformationArgument runInformation)
        {
            _RunInformation = runInformation;
            var reportBusinessLogic = new ReportBusinessLogic(new EPSSConfigurationDataAccess());
            m_selectedGroup = reportBusinessLogic.GetGroup(_RunInformation.GroupArgument.LogicalGroupId);
            DataTable dataTable = GetData();
            return dataTable;
        }

        public override string Name
        {
            get { return "ReportView_EPSS_SequenceOfEvents"; }
        }

        /// <summary>
        /// Argument names that match no case are ignored. Each recognised argument overwrites the
        /// field it feeds, so a repeated argument keeps only its last value.
        /// </summary>
        protected override void DeserializeViewArgument(ArgumentEnvelope argument)
        {
            switch (argument.ArgumentName)
            {
                case "RunInformation":
                    _RunInformation = new RunInformationArgument();
                    base.DeserializeArgument(argument, ref _RunInformation);
                    var reportBusinessLogic = new ReportBusinessLogic(new EPSSConfigurationDataAccess());
                    m_selectedGroup = reportBusinessLogic.GetGroup(_RunInformation.GroupArgument.LogicalGroupId);
                    // The group must be loaded first, because its TimeZone drives this adjustment
                    // of the deserialized run information.
                    Utilities.AdjustRunInformationForGroupTimeZone(m_selectedGroup.TimeZone, _RunInformation);
                    break;
                case "EventSummary":
                    m_EventSummaryArgument = base.Serializer.Deserialize<EventSummaryArgument>(argument.ArgumentData);
                    break;
                case "ATSSummaryArgument":
                    m_ATSSummaryArgument = base.Serializer.Deserialize<ATSSummaryArgument>(argument.ArgumentData);
                    break;
                default:
                    break;
            }
        }

        public override string[] GetArgumentNames()
        {
            return SequenceOfEventsViewDefinition.GetArgumentNames();
        }

        /// <summary>
        /// The table starts from the schema's sample table, so it has every expected column even
        /// when no rows are added.
        /// </summary>
        protected override DataTable GetData()
        {
            DataTable sequenceOfEventsDataTable = GetSampleDataTable();

            try
            {
                if (_RunInformation.UseDetectedRun)
                {
                    var reportBusinessLogic = new ReportBusinessLogic(new EPSSConfigurationDataAccess());

                    // A RunId of zero means the latest run of the group. Its id, start, end,
                    // reason and inactive generator and transfer switch ids are copied into the
                    // run information, so later filtering excludes sources that were inactive in
                    // that run.
                    if (_RunInformation.RunId == 0)
                    {
                        var latestRun = GetLatestRun(_RunInformation.GroupArgument.LogicalGroupId, reportBusinessLogic);
                        _RunInformation.RunId = latestRun.RunId;
                        _RunInformation.Start = latestRun.Start;
                        _RunInformation.End = latestRun.End;
                        _RunInformation.RunReason = latestRun.RunReason;
                        _RunInformation.GroupArgument.ExcludedGeneratorIds = latestRun.InactiveGeneratorIds.ToList();
                        _RunInformation.GroupArgument.ExcludedTransferSwitchIds = latestRun.InactiveTransferSwitchIds.ToList();
                    }

                    GetSequenceOfEventsFromRun(sequenceOfEventsDataTable, reportBusinessLogic);
                }
                else
                {
                    GetSequenceOfEvents(sequenceOfEventsDataTable);
                }

                // Setting the sort only orders the view. ToTable copies the rows in that order
                // into a new table, which is what gets returned. Sorting on FractionOfASecond
                // breaks ties between events with the same TimestampUtc.
                sequenceOfEventsDataTable.DefaultView.Sort = "TimestampUtc, FractionOfASecond ASC";
                sequenceOfEventsDataTable = sequenceOfEventsDataTable.DefaultView.ToTable();

                Utilities.UpdateLocalTimestampForTimeZone(m_selectedGroup.TimeZone, sequenceOfEventsDataTable);
                sequenceOfEventsDataTable.AcceptChanges();
            }
            catch (Exception exception)
            {
                ViewMessageHandlerArgs viewMessageHandlerArgs = null;
                viewMessageHandlerArgs = new ViewMessageHandlerArgs("EXCEPTION", exception.Message, "Error");
                PostMessage(viewMessageHandlerArgs);
            }
            return sequenceOfEventsDataTable;
        }

        /// <summary>
        /// Returns true only for a transfer switch when ATS events are shown, or a generator when
        /// generator events are shown, and then only if that source id is not in the excluded list.
        /// Any other LogicalSource type gives false.
        /// </summary>
        private bool IncludeLogicalSource(LogicalSource ls)
        {
            bool include = false;
            if (ls is TransferSwitch && m_EventSummaryArgument.ShowATSEvents)
            {
                include = !_RunInformation.GroupArgument.IsTransferSwitchExcluded(ls.LogicalSourceID);
            }
            else if (ls is Generator && m_EventSummaryArgument.ShowGeneratorEvents)
            {
                include = !_RunInformation.GroupArgument.IsGeneratorExcluded(ls.LogicalSourceID);
            }
            return include;
        }

        /// <summary>
        /// Only the first run returned for the single requested RunId is used. If none is found,
        /// the table stays empty.
        /// </summary>
        private void GetSequenceOfEventsFromRun(DataTable sequenceOfEventsDataTable, ReportBusinessLogic rbl)
        {
            var list = new List<int> { _RunInformation.RunId };
            var runs = rbl.GetRunHistory(list, false);
            if (runs.Count > 0)
            {
                var run = runs[0];
                var dtx = rbl.GetLogicalSourceEvents(run);

                foreach (DataRow dr in dtx.Rows)
                {
                    int logicalSourceId = (int)dr["LogicalSourceId"];
                    // Generators are searched first and transfer switches second. An id matching
                    // neither throws, which aborts the whole build and is posted as an error
                    // message by GetData.
                    LogicalSource logicalSource = run.ActiveGenerators.FirstOrDefault(s => s.LogicalSourceID == logicalSourceId);
                    if (logicalSource == null) //It's an ATS
                    {
                        logicalSource = run.ActiveTransferSwitches.FirstOrDefault(s => s.LogicalSourceID == logicalSourceId);
                        if (logicalSource == null) { throw new Exception("Can not find logical source with logical source  id " + logicalSourceId); }
                    }

                    if (IncludeLogicalSource(logicalSource))
                    {
                        DataRow row = sequenceOfEventsDataTable.NewRow();
                        DateTime timestamp = (DateTime)dr["TimeStampUtc"];
                        double fraction = 0;
                        // The timestamp is passed by ref, so the value written to the row is
                        // whatever the split leaves in it. The fraction goes into its own column,
                        // which the final sort also uses.
                        TimeCalculations.SplitDateTimeIntoFractionOfASecond(ref timestamp, out fraction);

                        row["TimestampUtc"] = timestamp;
                        // This first uses the machine's local time. GetData later runs
                        // UpdateLocalTimestampForTimeZone with the group's time zone on the sorted
                        // table.
                        row["Timestamp"] = timestamp.ToLocalTime();
                        row["FractionOfASecond"] = fraction;

                        var eventStateID = (int)dr["EventStateId"];
                        row["EventStateID"] = eventStateID;
                        // The label is chosen from the state id together with the inverse of the
                        // row's PowerOutage flag.
                        row["EventState"] = EventStateHelpers.GetEventStateLabel(eventStateID, !(bool)dr["PowerOutage"]);
                        row["LogicalSourceID"] = logicalSourceId;
                        row["LogicalSourceName"] = logicalSource.LogicalSourceName;

                        sequenceOfEventsDataTable.Rows.Add(row);
                    }
                }
            }
        }

        /// <summary>
        /// The ATS table is merged before the generator table. Order does not matter here, because
        /// GetData sorts the combined rows afterwards.
        /// </summary>
        private void GetSequenceOfEvents(DataTable sequenceOfEventsDataTable)
        {
            if (m_EventSummaryArgument.ShowATSEvents)
            {
                DataTable dataTable = GetTransferSwitchEvents();
                sequenceOfEventsDataTable.Merge(dataTable);
            }
            if (m_EventSummaryArgument.ShowGeneratorEvents)
            {
                DataTable dataTable = GetGeneratorEvents();
                sequenceOfEventsDataTable.Merge(dataTable);
            }
        }

        protected override PlatformDataAccess GetPlatformDataAccessInstance()
        {
            return PlatformDataAccessFactory.GetInstance();
        }

        protected override bool ValidateDataTable(DataTable dataTable)
        {
            return base.ValidateDataTable(dataTable);
        }

        protected override ITableSchema TableSchema
        {
            get { return new SequenceOfEventsViewSchema(); }
        }

        /// <summary>
        /// A new transfer-switch provider is created on every call, with the ATS summary argument
        /// passed through. Its messages are forwarded, so its warnings and errors reach this view's
        /// listeners.
        /// </summary>
        protected DataTable GetTransferSwitchEvents()
        {
            var eventStatesTransferSwitchViewProvider = new EventStatesTransferSwitchViewProvider();
            eventStatesTransferSwitchViewProvider.Message += new ViewMessageHandler(eventStatesTransferSwitchViewProvider_Message);

            DataTable dataTable = eventStatesTransferSwitchViewProvider.GetData(_RunInformation, m_ATSSummaryArgument);
            return dataTable;
        }

        /// <summary>
        /// A generator provider is created per call in the same way. It receives only the run
        /// information.
        /// </summary>
        protected DataTable GetGeneratorEvents()
        {
            var eventStatesGeneratorViewProvider = new EventStatesGeneratorViewProvider();
            eventStatesGeneratorViewProvider.Message += new ViewMessageHandler(eventStatesGeneratorViewProvider_Message);

            DataTable dataTable = eventStatesGeneratorViewProvider.GetData(_RunInformation);
            return dataTable;
        }

        /// <summary>
        /// Re-posts a child provider's message unchanged as this provider's own message.
        /// </summary>
        private void eventStatesTransferSwitchViewProvider_Message(object sender, ViewMessageHandlerArgs args)
        {
            PostMessage(args);
        }

        private void eventStatesGeneratorViewProvider_Message(object sender, ViewMessageHandlerArgs args)
        {
            PostMessage(args);
        }

        /// <summary>
        /// This id is the licensable feature that gates the view.
        /// </summary>
        public string FeatureId
        {
            get { return "IE7_EPSS"; }
        }

    }
}
