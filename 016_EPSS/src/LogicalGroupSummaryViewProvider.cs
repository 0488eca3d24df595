/*
 * Builds a table of the devices in one EPSS group, with one row per transfer switch and one per
 * generator; each row is marked with its device type and whether it is excluded from the group.
 * The run information argument supplies the group ID and the exclusion lists. If it asks for a
 * detected run and has no run ID, the latest run for the group is looked up first, and its ID,
 * times, reason and inactive device lists overwrite the argument. Configuration problems are
 * posted as coded error messages, not thrown, and the table is returned even when no rows were
 * added.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using ValreNex.Reporting.Common;
using ValreNex.Reporting.View;
using ValreNex.Reporting.View.Platform;
using ValreNex.Data;
using JaldeMex.Power.Solutions.EPSS.Configuration.Business;
using JaldeMex.Power.Solutions.EPSS.Configuration.DataAccess;
using JaldeMex.Power.Solutions.EPSS.View.Argument;
using JaldeMex.Power.Solutions.EPSS.View.Definition;
using System.Data;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    /// <summary>
    /// Provides logical group data.
    /// </summary>
    [Export(typeof(IViewProvider))]
    public class LogicalGroupSummaryViewProvider : EPSSViewProviderBase, ILicensableFeature
    {
        /// <summary>
        /// The _ run information argument
        /// </summary>
        RunInformationArgument _RunInformationArgument;
        /// <summary>
        /// Initializes a new instance of the <see cref="LogicalGroupSummaryViewProvider"/> class.
        /// </summary>
        public LogicalGroupSummaryViewProvider()
        {
            //We need to handle Post Message differently for this provider.
            m_PostNoDataMessage = false;
            // Both fields are inherited. This provider also posts its own coded errors when the
            // group is missing or has no devices.
            m_NoDataMessageCode = "NoData_LogicalGroupSummary";
        }

        #region IViewProvider Members

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value></value>
        public override string Name
        {
            /// <summary>
            /// The name of the view definition.
            /// </summary>
            get
            {
                return "ReportView_LogicalGroupSummary";
            }
        }


        protected override ITableSchema TableSchema
        {
            get
            {
                // A new schema is created on each access. Its column names are the ones
                // GetEPSSGroupSummaryData writes into rows.
                return new LogicalGroupSummaryViewSchema();
            }
        }

        /// <summary>
        /// Deserializes the view argument.
        /// </summary>
        /// <param name="argument">The argument.</param>
        protected override void DeserializeViewArgument(ArgumentEnvelope argument)
        {
            switch (argument.ArgumentName)
            {
                // A fresh argument object is created before DeserializeArgument fills it by
                // reference, so values from an earlier argument are not carried over. Any other
                // argument name is ignored.
                case RunInformationArgument.ArgumentName:
                    _RunInformationArgument = new RunInformationArgument();
                    DeserializeArgument(argument, ref _RunInformationArgument);
                    break;
            }
        }

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <returns></returns>
        protected override DataTable GetData()
        {
            DataTable groupTable = GetEPSSGroupSummaryData();

            return groupTable;
        }

        /// <summary>
        /// Gets the argument names.
        /// </summary>
        /// <returns></returns>
        public override string[] GetArgumentNames()
        {
            // The accepted argument names come from LogicalGroupSummaryViewDefinition, so they are
            // kept in that one place.
            return LogicalGroupSummaryViewDefinition.GetArgumentNames();
        }

        /// <summary>
        /// Gets the platform data access instance.
        /// </summary>
        /// <returns></returns>
        protected override PlatformDataAccess GetPlatformDataAccessInstance()
        {
            return PlatformDataAccessFactory.GetInstance();
        }

        /// <summary>
        /// Determines whether [is ATS excluded] [the specified a TS id].
        /// </summary>
        /// <param name="atsID">The a TS id.</param>
        /// <returns>
        ///   <c>true</c> if [is ATS excluded] [the specified a TS id]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsATSExcluded(int atsID)
        {
            // A null exclusion list means nothing is excluded, so the result is false rather than
            // an exception. For example, with excluded IDs [1, 3, 4], ID 3 gives true and ID 2
            // gives false. GroupArgument itself must not be null.
            return _RunInformationArgument.GroupArgument.ExcludedTransferSwitchIds != null &&
                   _RunInformationArgument.GroupArgument.ExcludedTransferSwitchIds.Contains(atsID);
        }

        /// <summary>
        /// Determines whether [is generator excluded] [the specified a TS id].
        /// </summary>
        /// <param name="atsID">The a TS id.</param>
        /// <returns>
        ///   <c>true</c> if [is generator excluded] [the specified a TS id]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsGeneratorExcluded(int atsID)
        {
            // The same rule applies to generators. Despite its name, the parameter holds a
            // generator's logical source ID, and a null list means no generator is excluded.
            return _RunInformationArgument.GroupArgument.ExcludedGeneratorIds!=null && _RunInformationArgument.GroupArgument.ExcludedGeneratorIds.Contains(atsID);
        }

        /// <summary>
        /// Gets the EPSS group summary data.
        /// </summary>
        /// <returns></returns>
        private DataTable GetEPSSGroupSummaryData()
        {
            ReportBusinessLogic reportBusinessLogic = new ReportBusinessLogic(new EPSSConfigurationDataAccess());
            // A detected run is resolved only when no run ID was given, that is, when RunId is 0.
            // A non-zero RunId leaves the caller's run fields untouched.
            if (_RunInformationArgument.UseDetectedRun && (_RunInformationArgument.RunId==0))
            {
                Run currentRun = GetLatestRun(_RunInformationArgument.GroupArgument.LogicalGroupId, reportBusinessLogic);
                // The latest run replaces the argument's run fields. Its inactive generator and
                // transfer switch IDs, copied into new lists by ToList, replace any exclusion
                // lists the caller supplied.
                _RunInformationArgument.RunId = currentRun.RunId;
                _RunInformationArgument.Start = currentRun.Start;
                _RunInformationArgument.End = currentRun.End;
                _RunInformationArgument.RunReason = currentRun.RunReason;                
                _RunInformationArgument.GroupArgument.ExcludedGeneratorIds = currentRun.InactiveGeneratorIds.ToList();
                _RunInformationArgument.GroupArgument.ExcludedTransferSwitchIds = currentRun.InactiveTransferSwitchIds.ToList();
            }
            
            // Get sample table.
            DataTable groupTable = GetSampleDataTable();
            // The group is looked up by the ID in GroupArgument, which the detected-run branch
            // does not change. A null result takes the configuration-error branch below.
            var group = reportBusinessLogic.GetGroup(_RunInformationArgument.GroupArgument.LogicalGroupId);
            string errorMessage = string.Empty;
            // Check if a null object was returned.
            if (group!=null)
            {
                // ATS                
                foreach (var ats in group.TransferSwitches)
                {
                    // Transfer switches are added before generators, so every switch row comes
                    // before every generator row in the returned table. Each row writes seven
                    // columns using the names defined in LogicalGroupSummaryViewSchema.
                    DataRow newRow = groupTable.NewRow();
                    newRow[LogicalGroupSummaryViewSchema.LogicalDeviceIDColumn] = ats.LogicalSourceID;
                    newRow[LogicalGroupSummaryViewSchema.LogicalDeviceNameColumn] = ats.LogicalSourceName;
                    newRow[LogicalGroupSummaryViewSchema.LogicalDeviceDescription] = ats.Description;
                    newRow[LogicalGroupSummaryViewSchema.IsGenerator] = false;
                    // Exclusion is checked against the logical source ID, the same value written
                    // to the device ID column.
                    newRow[LogicalGroupSummaryViewSchema.IsExcludedFromGroup] = IsATSExcluded(ats.LogicalSourceID);
                    newRow[LogicalGroupSummaryViewSchema.LogicalGroupIDColumn] = group.GroupId;
                    newRow[LogicalGroupSummaryViewSchema.LogicalGroupNameColumn] = group.GroupName;
                    groupTable.Rows.Add(newRow);
                }

                //GENERATOR
                foreach (var generator in group.Generators )
                {
                    DataRow newRow = groupTable.NewRow();
                    newRow[LogicalGroupSummaryViewSchema.LogicalDeviceIDColumn] = generator.LogicalSourceID;
                    newRow[LogicalGroupSummaryViewSchema.LogicalDeviceNameColumn] = generator.LogicalSourceName;
                    newRow[LogicalGroupSummaryViewSchema.LogicalDeviceDescription] = generator.Description;
                    // IsGenerator is the only column that tells generator rows apart from transfer
                    // switch rows.
                    newRow[LogicalGroupSummaryViewSchema.IsGenerator] = true;
                    newRow[LogicalGroupSummaryViewSchema.IsExcludedFromGroup] = IsGeneratorExcluded(generator.LogicalSourceID);
                    newRow[LogicalGroupSummaryViewSchema.LogicalGroupIDColumn] = group.GroupId;
                    newRow[LogicalGroupSummaryViewSchema.LogicalGroupNameColumn] = group.GroupName;
                    groupTable.Rows.Add(newRow);
                }
                // AcceptChanges marks the added rows as unchanged, so the table is returned with
                // no pending row changes.
                groupTable.AcceptChanges();

                // A group that exists but has no switches or generators yields no rows and an
                // EPSSGroupNoDevicesConfig error, and the table is still returned. For example, a
                // group with 2 switches and 1 generator gives 3 rows and no message.
                if (groupTable.Rows.Count < 1)
                {
                    errorMessage = string.Format("The EPSS Group with ID: {0} has no generators and/or transfer switches associated with it.", _RunInformationArgument.GroupArgument.LogicalGroupId);
                    ViewMessageHandlerArgs args = new ViewMessageHandlerArgs("EPSSGroupNoDevicesConfig", errorMessage, "Error" );
                    PostMessage(args);
                }
            }
            else
            {
                // Configuration error.  
                errorMessage = string.Format("The EPSS Group with ID: {0} does not exist or is not configured correctly.", _RunInformationArgument.GroupArgument.LogicalGroupId);
                // A missing group posts EPSSGroupConfig and returns the table from
                // GetSampleDataTable with no rows added.
                ViewMessageHandlerArgs args = new ViewMessageHandlerArgs("EPSSGroupConfig", errorMessage, "Error" );
                PostMessage(args);
            }

            return groupTable;
        }

        /// <summary>
        /// Initializes the sample arguments.
        /// </summary>
        private void InitializeSampleArguments()
        {
            // Replaces GroupArgument with fixed sample values: group 1, generator 1 excluded, and
            // transfer switches 1, 3 and 4 excluded. _RunInformationArgument must already exist.
            _RunInformationArgument.GroupArgument = new LogicalGroupArgument();
            _RunInformationArgument.GroupArgument.LogicalGroupId = 1;
            List<int> excludedGenerators = new List<int>();
            excludedGenerators.Add(1);
            _RunInformationArgument.GroupArgument.ExcludedGeneratorIds = excludedGenerators;

            List<int> excludedATS = new List<int>();
            excludedATS.Add(1);
            excludedATS.Add(3);
            excludedATS.Add(4);
            _RunInformationArgument.GroupArgument.ExcludedTransferSwitchIds = excludedATS;
        }
        #endregion

        #region ILicensableFeature Members

        public string FeatureId
        {
            // A fixed feature identifier returned for ILicensableFeature.
            get { return "IE7_EPSS"; }
        }

        #endregion

       
    }
}
