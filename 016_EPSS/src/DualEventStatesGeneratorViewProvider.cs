/*
 * Builds the generator variant of the dual event states report view. After the RunInformation
 * argument is deserialized into the shared _RunInformation field, GetData looks up the configured
 * group and walks every generator the group argument does not exclude. For each one it hands the
 * run's date window and the output table to the business logic to load raw events. GetSourceIds
 * and GetMeasurementIds repeat the same walk over enabled status measurements, so that AddMetaData
 * can resolve names for any rows found. Errors are posted as a view message instead of being
 * thrown.
 */
using System;
using System.Data;
using System.ComponentModel.Composition;
using ValreNex.Data;
using ValreNex.Reporting.View;
using ValreNex.Reporting.View.ViewArguments;
using ValreNex.Reporting.View.Platform;
using ValreNex.Reporting.View.Processor;
using ValreNex.Reporting.Processor;
using JaldeMex.Power.Solutions.EPSS.Configuration.Business;
using JaldeMex.Power.Solutions.EPSS.View.Argument;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    [Export(typeof(IViewProvider))]
    public class DualEventStatesGeneratorViewProvider : DualEventStatesViewProvider
    {
        #region Overriden properties

        /// <summary>
        /// Differs from the transfer switch provider's name, so each variant is exported as a
        /// separate view.
        /// </summary>
        public override string Name
        {
            get { return "ReportView_EPSS_DualEventStatesGenerator"; }
        }

        #endregion

        #region Overriden methods

        /// <summary>
        /// Gets the names of all the View Arguments supported by table provider in a string array.
        /// </summary>
        /// <returns>Returns a list of supported argument names.</returns>
        public override string[] GetArgumentNames()
        {
            // Only RunInformation is accepted; it carries the group, the date range and the time
            // zone that every other method reads.
            return new string[] { "RunInformation" };
        }

        protected override void DeserializeViewArgument(ArgumentEnvelope argument)
        {
            // Names other than RunInformation are ignored and leave _RunInformation unset, and
            // every later method dereferences it, so this argument must arrive before data is
            // requested.
            switch (argument.ArgumentName)
            {
                case "RunInformation":
                    this._RunInformation = this.Serializer.Deserialize<RunInformationArgument>(argument.ArgumentData);
                    break;
            }
        }

        /// <summary>
        /// Collects the platform source ID of each enabled status measurement on every generator in
        /// the group that is not excluded. A missing group argument or an unknown group yields an
        /// empty list.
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
                    foreach (Generator generator in group.Generators)
                    {
                        if (!logicalGroupArgument.IsGeneratorExcluded(generator.LogicalSourceID))
                        {
                            foreach (GeneratorStatusLogicalMeasurement lm in generator.StatusMeasurementMap)
                            {
                                if (lm.Enabled)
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
        /// Uses the same traversal and filter as GetSourceIds, but gathers measurement IDs,
        /// narrowed to int because the list argument takes int.
        /// </summary>
        protected override MeasurementIdListArgument GetMeasurementIds()
        {
            MeasurementIdListArgument measurementIdArgument = new MeasurementIdListArgument();
            LogicalGroupArgument logicalGroupArgument = this._RunInformation.GroupArgument;

            if (logicalGroupArgument != null)
            {
                Group group = this.ReportBusinessLogicAccess.GetGroup(logicalGroupArgument.LogicalGroupId);

                foreach (Generator generator in group.Generators)
                {
                    if (!logicalGroupArgument.IsGeneratorExcluded(generator.LogicalSourceID))
                    {
                        foreach (GeneratorStatusLogicalMeasurement lm in generator.StatusMeasurementMap)
                        {
                            if (lm.Enabled)
                            {
                                measurementIdArgument.AddMeasurementId((int)lm.MeasurementID);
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
                return new DualEventStatesGeneratorViewSchema();
            }
        }

        /// <summary>
        /// Starts from the schema's empty sample table and fills it one generator at a time. If any
        /// step throws, the exception is posted and the caller still receives the rows added before
        /// the failure.
        /// </summary>
        protected override DataTable GetData()
        {
            DataTable table = this.GetSampleDataTable();

            try
            {
                DateRangeArgument[] dateRangeArgument = new DateRangeArgument[] { this._RunInformation.CreateDateRangeArgument() };
                PlatformDataAccess platformDataAccess = this.GetPlatformDataAccessInstance();
                LogicalGroupArgument logicalGroupArgument = this._RunInformation.GroupArgument;


                Group group = this.ReportBusinessLogicAccess.GetGroup(logicalGroupArgument.LogicalGroupId);

                if (group != null)
                {
                    foreach (Generator generator in group.Generators)
                    {
                        if (!logicalGroupArgument.IsGeneratorExcluded(generator.LogicalSourceID))
                        {
                            // The window is rebuilt for each generator from the same run
                            // information, so every generator is queried over the same period.
                            DateRangeArgument range = this._RunInformation.CreateDateRangeArgument();

                            // Need to convert the start and end time from local to UTC if they are server local
                            DateTime start = range.StartDate;
                            DateTime end = range.EndDate;

                            // Example: on a server at UTC-5, a local start of 08:00 becomes 13:00
                            // UTC, and the end is shifted the same way.
                            if (range.IsServerLocal)
                            {
                                start = TimeZoneInfo.ConvertTimeToUtc(range.StartDate, TimeZoneInfo.Local);
                                end = TimeZoneInfo.ConvertTimeToUtc(range.EndDate, TimeZoneInfo.Local);
                            }

                            // The shared table is passed in, so the events of all included
                            // generators gather in one result.
                            this.ReportBusinessLogicAccess.GetRawGeneratorEvents(generator, start, end, table);
                        }
                    }

                    // Identity lookups run only when there are rows. GetSourceIds and
                    // GetMeasurementIds each fetch the group again to build their lists.
                    if (table != null && table.Rows != null && table.Rows.Count > 0)
                    {
                        this.AddMetaData(table, platformDataAccess.GetSourceIdentityMappingCollection(this.GetSourceIds()), platformDataAccess.GetMeasurementIdentityMappingCollection(this.GetMeasurementIds()));
                    }
                }
            }
            catch (Exception e)
            {
                // The exception text reaches the report as an error message rather than
                // propagating to the caller.
                ViewMessageHandlerArgs viewMessage = new ViewMessageHandlerArgs("EXCEPTION", e.Message, "Error");
                this.PostMessage(viewMessage);
            }

            return table;
        }

        #endregion
    }
}
