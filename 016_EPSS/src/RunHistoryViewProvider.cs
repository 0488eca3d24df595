/*
 * Exposes a run-history report view that turns the runs of one logical group into a flat
 * DataTable, one row per run. The reporting framework finds the provider through its MEF export
 * and passes arguments one at a time through DeserializeViewArgument. It then calls GetData, so
 * both fields must be set before GetData reads them. GetData fills a table from
 * GetSampleDataTable, writing to the column names that RunHistoryViewSchema declares, and
 * TableSchema returns a new schema instance on every read.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System;
using System.Data;
using System.Linq;
using ValreNex.Data;
using ValreNex.Reporting.View;
using ValreNex.Reporting.View.Platform;
using JaldeMex.Power.Solutions.EPSS.Configuration.Business;
using JaldeMex.Power.Solutions.EPSS.Configuration.DataAccess;
using JaldeMex.Power.Solutions.EPSS.View.Definition;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    /// <summary>
    /// This class implementes the Run History view for all EPSS systems
    /// </summary>
    [Export(typeof(IViewProvider))]
    public class RunHistoryViewProvider : EPSSViewProviderBase
    {
	    /// <summary>
	    /// Stays -1 when no "LogicalGroupIdArgument" arrives, and that -1 is then passed unchanged
	    /// to GetRunHistory.
	    /// </summary>
	    private int _groupId = -1;
        /// <summary>
        /// False unless a "RefreshRunHistory" argument sets it; it is passed as the third argument
        /// to GetRunHistory.
        /// </summary>
        private bool _refreshRunHistory;

        public override string Name
        {
            get
            {
                return "ReportView_EPSS_RunHistory";
            }
        }

        protected override ITableSchema TableSchema
        {
            get
            {
                return new RunHistoryViewSchema();
            }
        }

        protected override void DeserializeViewArgument(ArgumentEnvelope argument)
        {
            string argumentName = argument.ArgumentName;

            // Argument names other than these two fall through the switch and are ignored, so the
            // fields keep their previous values.
            switch (argumentName) {
                case "LogicalGroupIdArgument":
                    _groupId = Serializer.Deserialize<int>(argument.ArgumentData);
                    break;

                 case "RefreshRunHistory":
                    _refreshRunHistory = Serializer.Deserialize<bool>(argument.ArgumentData);
                    break;
            }
        }

        protected override DataTable GetData()
        {
            // A new business-logic and data-access pair is built on every GetData call, so nothing
            // is reused between calls.
            ReportBusinessLogic businessLogic = new ReportBusinessLogic(new EPSSConfigurationDataAccess());
            DataTable runHistoryTable = GetSampleDataTable();

            List<Run> runHistory = businessLogic.GetRunHistory(_groupId, false, _refreshRunHistory);
            foreach (Run run in runHistory)
            {
                DataRow runHistoryRow = runHistoryTable.NewRow();

                // These string literals must equal the RunHistoryViewSchema constants, because
                // DataRow's indexer throws ArgumentException for a column name the table lacks.
                // Renaming a constant without changing the matching literal would fail on the
                // first row.
                runHistoryRow["RunId"] = run.RunId;
                runHistoryRow["RunName"] = run.Name;
                // LocalDateTime converts the stored offset-based time to the local clock of the
                // process building the view.
                runHistoryRow["StartDate"] = run.Start.LocalDateTime;
                runHistoryRow["EndDate"] = run.End.LocalDateTime;
                // Each ID collection becomes comma-separated text with no spaces, e.g. IDs 3, 7
                // and 12 become "3,7,12"; an empty collection yields an empty string.
                runHistoryRow["ActiveGenerators"] = string.Join(",", run.ActiveGeneratorIds.ToArray());
                runHistoryRow["InactiveGenerators"] = string.Join(",", run.InactiveGeneratorIds.ToArray());
                runHistoryRow["ActiveTransferSwitches"] = string.Join(",", run.ActiveTransferSwitchIds.ToArray());
                runHistoryRow["InactiveTransferSwitches"] = string.Join(",", run.InactiveTransferSwitchIds.ToArray());
                // The run reason is stored as its integer value to fit the Int32 column declared
                // in the schema.
                runHistoryRow["RunReasonIdColumn"] = (int)run.RunReason;

                runHistoryTable.Rows.Add(runHistoryRow);
            }

            // AcceptChanges marks every added row as Unchanged, so the returned table reports no
            // pending edits.
            runHistoryTable.AcceptChanges();

            return runHistoryTable;
        }

        public override string[] GetArgumentNames()
        {
            return RunHistoryViewDefinition.GetArgumentNames();
        }

        protected override PlatformDataAccess GetPlatformDataAccessInstance()
        {
            return PlatformDataAccessFactory.GetInstance();
        }
    }

    /// <summary>
    /// This is the data table schema for the Run History view.
    /// </summary>
    public class RunHistoryViewSchema : TableSchemaBase
    {
        public const string RunIdColumn = "RunId";
        public const string RunNameColumn = "RunName";
        public const string StartDateColumn = "StartDate";
        public const string EndDateColumn = "EndDate";
        public const string ActiveGeneratorsColumn = "ActiveGenerators";
        public const string ActiveTransferSwitchesColumn = "ActiveTransferSwitches";
        public const string InactiveGeneratorsColumn = "InactiveGenerators";
        public const string InactiveTransferSwitchColumn = "InactiveTransferSwitches";
        public const string RunReasonIdColumn = "RunReasonIdColumn";

        /// <summary>
        /// Columns are returned in list order. RunId and RunReasonIdColumn are declared Int32, and
        /// the four ID-list columns are strings because GetData stores them as comma-joined text.
        /// </summary>
        protected override ColumnGenerator[] GetColumnList()
        {
            List<ColumnGenerator> columns = new List<ColumnGenerator>()
            {
                new ColumnGenerator(RunIdColumn, typeof(Int32)),
                new StringColumnGenerator(RunNameColumn),
                new DateTimeColumnGenerator(StartDateColumn),
                new DateTimeColumnGenerator(EndDateColumn),
                new StringColumnGenerator(ActiveGeneratorsColumn),
                new StringColumnGenerator(ActiveTransferSwitchesColumn),
                new StringColumnGenerator(InactiveGeneratorsColumn),
                new StringColumnGenerator(InactiveTransferSwitchColumn),
                new ColumnGenerator(RunReasonIdColumn, typeof(Int32)),
            };

            return columns.ToArray();
        }

        public override string TableName
        {
            get
            {
                return "ReportView_LogicalGroupSummary";
            }
        }
    }
}
