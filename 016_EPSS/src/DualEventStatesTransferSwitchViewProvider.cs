/*
 * Builds the transfer switch variant of the dual event states view and accepts RunInformation plus
 * an ATS summary argument. GetData first picks the logical measurement to treat as inactive for
 * the current mode. Then, for each enabled status measurement on the group's included transfer
 * switches, it resolves that single source and measurement, reads its logged data over the run
 * window, and copies each sample into the output table with the switch's logical details.
 * GetSourceIds and GetMeasurementIds apply the same filter and feed the identity collections that
 * AddMetaData uses to name the rows.
 */
using System;
using System.Data;
using System.ComponentModel.Composition;
using ValreNex.Data;
using ValreNex.Reporting.View;
using ValreNex.Reporting.View.ViewArguments;
using ValreNex.Reporting.View.Platform;
using ValreNex.Reporting.Processor;
using ValreNex.Reporting.View.Processor;
using JaldeMex.Power.Solutions.EPSS.Configuration.Business;
using JaldeMex.Power.Solutions.EPSS.View.Argument;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
	[Export(typeof(IViewProvider))]
	public class DualEventStatesTransferSwitchViewProvider : DualEventStatesViewProvider
	{
        #region Private Data

        /// <summary>
        /// Filled from the ATSSummaryArgument envelope by DeserializeViewArgument.
        /// </summary>
        private ATSSummaryArgument m_ATSSummaryArgument;

        /// <summary>
        /// The logical measurement ID left out of every query. It stays -1 until GetData sets it.
        /// GetSourceIds and GetMeasurementIds also read it, so if they are called before GetData
        /// they compare against -1 and exclude only a measurement whose ID happens to be -1.
        /// </summary>
        int m_InactiveMeasurementID = -1;

        #endregion


        #region Overriden properties

        public override string Name
		{
            get { return "ReportView_EPSS_DualEventStatesTransferSwitch"; }
        }

		#endregion


        #region Overriden methods
        
        /// <summary>
        /// Gets the names of all the View Arguments supported by table provider in a string array.
        /// </summary>
        /// <returns>Returns a list of supported argument names.</returns>
        public override string[] GetArgumentNames()
        {
            // Both names must match the cases in DeserializeViewArgument; otherwise the argument
            // is skipped without notice.
            return new string[] { 
                "RunInformation",
                "ATSSummaryArgument"
            };
        }

        protected override void DeserializeViewArgument(ArgumentEnvelope argument)
        {
            // An unrecognised argument name falls through the switch without error.
            switch (argument.ArgumentName)
            {
                case "RunInformation":
                    this._RunInformation = this.Serializer.Deserialize<RunInformationArgument>(argument.ArgumentData);
                    break;
                case "ATSSummaryArgument":
                    this.m_ATSSummaryArgument = this.Serializer.Deserialize<ATSSummaryArgument>(argument.ArgumentData);
                    break;
            }
        }

        /// <summary>
        /// Returns the source ID of each enabled, non-inactive status measurement on the included
        /// transfer switches. Without a group argument or a matching group, the list is empty.
        /// </summary>
        protected override SourceIdListArgument GetSourceIds()
        {
            SourceIdListArgument sourceIdArgument = new SourceIdListArgument();
            LogicalGroupArgument logicalGroupArgument = this._RunInformation.GroupArgument;

            if (logicalGroupArgument != null)
            {
                Group group = this.ReportBusinessLogicAccess.GetGroup(logicalGroupArgument.LogicalGroupId);

                if (group != null)
                {

                    foreach (TransferSwitch ts in group.TransferSwitches)
                    {
                        if (!logicalGroupArgument.IsTransferSwitchExcluded(ts.LogicalSourceID))
                        {
                            foreach (TransferSwitchStatusLogicalMeasurement lm in ts.StatusMeasurementMap)
                            {
                                // This filter matches the one in GetData, so metadata is requested
                                // for the same measurements whose rows were written.
                                if (lm.Enabled && lm.LogicalMeasurementID != this.m_InactiveMeasurementID)
                                {
                                    sourceIdArgument.AddSourceId(lm.SourceID);
                                }
                            }
                        }
                    }
                }
            }

            return sourceIdArgument;
        }

        /// <summary>
        /// Uses the same traversal and filter as GetSourceIds, collecting measurement IDs cast to
        /// int.
        /// </summary>
        protected override MeasurementIdListArgument GetMeasurementIds()
        {

            MeasurementIdListArgument measurementIdArgument = new MeasurementIdListArgument();
            LogicalGroupArgument logicalGroupArgument = this._RunInformation.GroupArgument;

            if (logicalGroupArgument != null)
            {
                Group group = this.ReportBusinessLogicAccess.GetGroup(logicalGroupArgument.LogicalGroupId);

                if (group != null)
                {
                    foreach (TransferSwitch ts in group.TransferSwitches)
                    {
                        if (!logicalGroupArgument.IsTransferSwitchExcluded(ts.LogicalSourceID))
                        {
                            foreach (TransferSwitchStatusLogicalMeasurement lm in ts.StatusMeasurementMap)
                            {
                                if (lm.Enabled && lm.LogicalMeasurementID != this.m_InactiveMeasurementID)
                                {
                                    measurementIdArgument.AddMeasurementId((int)lm.MeasurementID);
                                }
                            }
                        }
                    }
                }
            }

            return measurementIdArgument;
        }

        #endregion

        #region Overriden properties

        protected override ITableSchema TableSchema
        {
            get
            {
                return new DualEventStatesTransferSwitchViewSchema();
            }
        }

        /// <summary>
        /// Logged data is read once per logical measurement rather than in one query. That way each
        /// sample row can be tagged directly with the transfer switch and logical measurement it
        /// belongs to, instead of mapping platform IDs back afterwards.
        /// </summary>
        protected override DataTable GetData()
        {
            DataTable table = this.GetSampleDataTable();

            try
            {
                // One date window from the run information serves every query in the loop.
                DateRangeArgument range = this._RunInformation.CreateDateRangeArgument();
                PlatformDataAccess platformDataAccess = this.GetPlatformDataAccessInstance();
                LogicalGroupArgument logicalGroupArgument = this._RunInformation.GroupArgument;

                Group group = this.ReportBusinessLogicAccess.GetGroup(logicalGroupArgument.LogicalGroupId);

                if (group != null)
                {
                    // This is set before the loop and before GetSourceIds and GetMeasurementIds
                    // run at the end, so the row loop and the metadata lookup exclude the same
                    // measurement.
                    this.m_InactiveMeasurementID = this.GetInactiveStatusMeasurementID();

                    foreach (TransferSwitch ts in group.TransferSwitches)
                    {
                        if (!logicalGroupArgument.IsTransferSwitchExcluded(ts.LogicalSourceID))
                        {
                            foreach (TransferSwitchStatusLogicalMeasurement lm in ts.StatusMeasurementMap)
                            {
                                if (lm.Enabled && lm.LogicalMeasurementID != this.m_InactiveMeasurementID)
                                {
                                    // The single-entry lists narrow the identity lookup, and
                                    // therefore the logged data read, to this one source and
                                    // measurement.
                                    SourceIdListArgument sourceIdArgument = new SourceIdListArgument();
                                    sourceIdArgument.AddSourceId(lm.SourceID);

                                    IdentityMappingCollection sourceIdentities = platformDataAccess.GetSourceIdentityMappingCollection(sourceIdArgument);

                                    MeasurementIdListArgument measurementIdArgument = new MeasurementIdListArgument();
                                    measurementIdArgument.AddMeasurementId((int)lm.MeasurementID);

                                    IdentityMappingCollection measurementIdentities = platformDataAccess.GetMeasurementIdentityMappingCollection(measurementIdArgument);

                                    // Each returned row is one logged sample for this source and
                                    // measurement within the range.
                                    DataTable loggedDataValues = this.GetLoggedData(platformDataAccess, sourceIdentities, measurementIdentities, range);

                                    foreach (DataRow row in loggedDataValues.Rows)
                                    {
                                        DataRow newRow = table.NewRow();
                                        // The logical columns come from the configuration objects,
                                        // while the platform columns further down are copied from
                                        // the logged sample row.
                                        newRow[DualEventStatesTransferSwitchViewSchema.LogicalSourceID] = ts.LogicalSourceID;
                                        newRow[DualEventStatesTransferSwitchViewSchema.LogicalSourceName] = ts.LogicalSourceName;
                                        newRow[DualEventStatesTransferSwitchViewSchema.LogicalMeasurementID] = lm.LogicalMeasurementID;
                                        newRow[DualEventStatesTransferSwitchViewSchema.LogicalMeasurementName] = lm.LogicalMeasurementName;
                                        newRow[DualEventStatesTransferSwitchViewSchema.LogicalMeasurementTypeID] = lm.LogicalMeasurementTypeID;
                                        newRow[DualEventStatesTransferSwitchViewSchema.LogicalMeasurementTypeName] = lm.LogicalMeasurementTypeName;
                                        newRow[DualEventStatesTransferSwitchViewSchema.ActiveValue] = lm.ActiveValue;
                                        newRow[DualEventStatesTransferSwitchViewSchema.LoggedDataValueColumn] = row["Value"];
                                        newRow[DualEventStatesTransferSwitchViewSchema.MeasurementIdColumn] = row["MeasurementId"];
                                        newRow[DualEventStatesTransferSwitchViewSchema.SourceIdColumn] = row["SourceId"];
                                        newRow[DualEventStatesTransferSwitchViewSchema.TimestampUtcColumn] = row["TimestampUtc"];
                                        newRow[DualEventStatesTransferSwitchViewSchema.FractionOfASecondColumn] = row["FractionOfASecond"];
                                        table.Rows.Add(newRow);
                                    }
                                }
                            }
                        }
                    }

                    // Source names, measurement names and time zone columns are filled only when
                    // at least one row was added.
                    if (table != null && table.Rows != null && table.Rows.Count > 0)
                    {
                        this.AddMetaData(table, platformDataAccess.GetSourceIdentityMappingCollection(this.GetSourceIds()), platformDataAccess.GetMeasurementIdentityMappingCollection(this.GetMeasurementIds()));
                    }
                }
            }
            catch (Exception e)
            {
                // On failure the message is posted and the table returned below may be partly
                // filled.
                ViewMessageHandlerArgs viewMessage = new ViewMessageHandlerArgs("EXCEPTION", e.Message, "Error");
                this.PostMessage(viewMessage);
            }

            return table;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Chooses the logical measurement of the mode that is not being reported. In power outage
        /// mode the test measurement is returned; otherwise the utility power outage measurement is
        /// returned. Each report therefore drops the other mode's status. The measurementIdString
        /// value is only needed for the ref parameter and is discarded.
        /// </summary>
        private int GetInactiveStatusMeasurementID()
        {
            int logicalMeasurementId = -1;
            string measurementIdString = string.Empty;

            if (this._RunInformation.IsPowerOutageMode)
            {
                this.ReportBusinessLogicAccess.GetTestLogicalMeasurementInfo(ref measurementIdString, out logicalMeasurementId);
            }
            else
            {
                this.ReportBusinessLogicAccess.GetUtilityPowerOutageLogicalMeasurementInfo(ref measurementIdString, out logicalMeasurementId);
            }

            return logicalMeasurementId;
        }

        #endregion
    }
}
