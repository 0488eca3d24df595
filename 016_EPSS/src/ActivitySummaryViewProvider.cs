/*
 * Builds a report table with one row for each run that starts and ends inside a requested date
 * window. Argument envelopes set the two bounds. GetData then creates an empty table from the
 * schema and fills it from the cached run history. Before reading that history it may start a
 * background refresh of the cache. The refresh is throttled by a static timestamp that all
 * instances share, so a new one can start at most once every ten minutes. Run times are converted
 * from UTC into each run's group time zone before they are stored.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.ComponentModel.Composition;
using ValreNex.Reporting.View;
using ValreNex.Reporting.View.Platform;
using ValreNex.Data;
using ValreNex.Serialization;
using JaldeMex.Power.Solutions.EPSS.Configuration.Business;
using JaldeMex.Power.Solutions.EPSS.Configuration.DataAccess;
using JaldeMex.Power.Solutions.EPSS.View.Definition;
using JaldeMex.Power.Solutions.EPSS.View.Provider.Resources;
using ArgumentOutOfRangeException = System.ArgumentOutOfRangeException;
using ArgumentException = System.ArgumentException;
using Argument = ValreNex.Reporting.View.Argument;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    /// <summary>
    /// Provides the summary of the runs within a date range.
    /// </summary>
    [Export(typeof(IViewProvider))]
    public class ActivitySummaryViewProvider : EPSSViewProviderBase
    {
        #region Fields

        /// <summary>
        /// Lower bound of the run window, set from the RunStartDate argument. Without that argument
        /// it keeps default(DateTimeOffset), the minimum value, so every run start passes the test.
        /// </summary>
        private DateTimeOffset m_RunStartParameter;
        /// <summary>
        /// Upper bound, set from RunEndDate. Without that argument it stays at the minimum value,
        /// and no run end can be at or before it, so the table stays empty.
        /// </summary>
        private DateTimeOffset m_RunEndParameter;
        /// <summary>
        /// One worker per provider instance. Its IsBusy flag stops this instance from starting a
        /// second refresh while one is still running.
        /// </summary>
        private readonly BackgroundWorker m_RefreshRunHistoryBackgroundWorker = new BackgroundWorker();
        /// <summary>
        /// Static, so every instance in the process shares it. It holds the earliest time the next
        /// refresh may start. The initial MinValue makes the first call refresh.
        /// </summary>
        private static DateTimeOffset s_TimeToRefreshTheRunHistory = DateTimeOffset.MinValue;

        #endregion

        #region Constructor

        /// <summary>
        /// Create an instance of this class
        /// </summary>
        public ActivitySummaryViewProvider()
        {
            // Identifies the no-data message for this view. The matching description text comes
            // from the resource table.
            m_NoDataMessageCode = "NoData_ActivitySummary";
            m_NoDataMessageDescription = EPSSViewProviderResources.NoData_ActivitySummary;
        }

        /// <summary>
        /// Get a list of the names from all view arguments
        /// </summary>
        /// <returns>Returns the list of names</returns>
        public override string[] GetArgumentNames()
        {
            // DeserializeViewArgument only acts on the names "RunStartDate" and "RunEndDate", so
            // these names must match those strings exactly.
            return ActivitySummaryViewDefinition.GetArgumentNames();
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the name of the view that aggregates data
        /// </summary>
        public override string Name
        {
            // Same string as ActivitySummaryViewSchema.TableName.
            get { return "ReportView_EPSS_ActivitySummary"; }
        }
        #endregion

        #region Methods

        protected override ITableSchema TableSchema
        {
            get { return new ActivitySummaryViewSchema(); }
        }

        /// <summary>
        /// Called once per argument envelope. Any name other than the two cases is ignored, and the
        /// bound it would have set keeps its previous value.
        /// </summary>
        protected override void DeserializeViewArgument(ArgumentEnvelope argument)
        {
            string argumentName = argument.ArgumentName;
            switch (argumentName)
            {
                case "RunStartDate":
                    m_RunStartParameter = Serializer.Deserialize<DateTimeOffset>(argument.ArgumentData);
                    break;

                case "RunEndDate":
                    m_RunEndParameter = Serializer.Deserialize<DateTimeOffset>(argument.ArgumentData);
                    break;
            }
        }

        protected override DataTable GetData()
        {
            // Starts from an empty table shaped by ActivitySummaryViewSchema, so the column names
            // used below must exist there.
            DataTable activitySummaryTable = GetSampleDataTable();

            PopulateActivitySummaryTable(activitySummaryTable);

            return activitySummaryTable;
        }

        /// <summary>
        /// Refreshes the Run history data in the cache.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void DoWork(object sender, DoWorkEventArgs e)
        {
            // e.Argument is the ReportBusinessLogic passed to RunWorkerAsync, and the cast fails
            // if anything else is passed. The worker handed to RefreshRunHistory is newly created
            // here, not the sender.
            BackgroundWorker backgroundWorker = new BackgroundWorker();
            ((ReportBusinessLogic)e.Argument).RefreshRunHistory(backgroundWorker);
        }

        private void PopulateActivitySummaryTable(DataTable activitySummaryTable)
        {
            // Create the report business logic class for use in talking to the EPSS data access.
            ReportBusinessLogic rbl = new ReportBusinessLogic(new EPSSConfigurationDataAccess());

            // A refresh starts only when the shared deadline has passed and this instance's worker
            // is idle. In every other case the cached history is read as it stands.
            if (s_TimeToRefreshTheRunHistory < DateTimeOffset.Now && !m_RefreshRunHistoryBackgroundWorker.IsBusy)
            {
                //Refresh the Run history Cache only once in 10 minutes.
                m_RefreshRunHistoryBackgroundWorker.DoWork -= DoWork;
                // Paired with the removal just above, this keeps exactly one DoWork subscription
                // on the reused worker, so later calls don't stack handlers that would run the
                // refresh several times.
                m_RefreshRunHistoryBackgroundWorker.DoWork += DoWork;
                // The refresh runs on a background thread and nothing waits for it, so the read
                // below can see the cache as it was before this refresh finishes.
                m_RefreshRunHistoryBackgroundWorker.RunWorkerAsync(rbl);

                // The deadline is set right after the start. For example, a refresh started at
                // 09:00 blocks further starts, from any instance, until after 09:10.
                s_TimeToRefreshTheRunHistory = DateTimeOffset.Now.AddMinutes(10);
            }

            List<Run> runHistory = rbl.GetRunHistory(true);

            foreach (Run run in runHistory)
            {
                if (RunMatchesCriteria(run))
                {
                    DataRow row = activitySummaryTable.NewRow();
                    row[ActivitySummaryViewSchema.EpssGroupName] = run.Group.GroupName;
                    row[ActivitySummaryViewSchema.RunId] = run.RunId;
                    row[ActivitySummaryViewSchema.RunName] = run.Name;
                    // The schema column is a DateTime, so the UTC instant is shifted to wall-clock
                    // time in the group's zone and the offset is dropped. For example, 14:00 UTC
                    // in a UTC−5 zone is stored as 09:00.
                    row[ActivitySummaryViewSchema.RunStartDate] = TimeZoneInfo.ConvertTimeFromUtc(run.Start.UtcDateTime, run.Group.TimeZone);
                    row[ActivitySummaryViewSchema.RunEndDate] = TimeZoneInfo.ConvertTimeFromUtc(run.End.UtcDateTime, run.Group.TimeZone);
                    // The reason is stored as its enum name text, matching the string column in
                    // the schema.
                    row[ActivitySummaryViewSchema.RunReason] = run.RunReason.ToString();
                    row[ActivitySummaryViewSchema.RequiredTestFrequency] = run.Group.TestFrequency;
                    row[ActivitySummaryViewSchema.TestCriteriaMet] = run.RunResult.OverallTestCriteriaMet;

                    activitySummaryTable.Rows.Add(row);
                }
            }
        }

        private bool RunMatchesCriteria(Run run)
        {
            // Both bounds are inclusive, and the run must lie wholly inside the window. For a
            // window of 1–31 Jan, a run from 31 Jan 23:00 to 1 Feb 01:00 is excluded because its
            // end is past the upper bound. DateTimeOffset comparison compares UTC instants, so
            // offsets do not affect the result.
            return  run.Start >= m_RunStartParameter && run.End <= m_RunEndParameter;
        }

        protected override PlatformDataAccess GetPlatformDataAccessInstance()
        {
            return PlatformDataAccessFactory.GetInstance();
        }
        #endregion
    }
}
