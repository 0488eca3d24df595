/*
 * Builds a one-row header table for an EPSS run report. The reporting framework hands each named
 * argument to DeserializeViewArgument, which stores it in a field. The run information argument
 * also loads the group and shifts the run times into the group's time zone. GetData then calls
 * GetReportInfoData, which reloads the group, fills in the latest detected run when none was
 * chosen, and converts the start and end times. It writes these, the group name, the summary flags
 * and a serialized date range into one row shaped by ReportInfoViewSchema. If the group is
 * missing, the result is an empty table plus an error message.
 */
using System;
using System.ComponentModel.Composition;
using System.Data;
using ValreNex.Reporting.View;
using ValreNex.Data;
using JaldeMex.Power.Solutions.EPSS.View.Argument;
using JaldeMex.Power.Solutions.EPSS.View.Definition;
using JaldeMex.Power.Solutions.EPSS.View.Provider.Common;
using JaldeMex.Power.Solutions.EPSS.Configuration.Business;
using JaldeMex.Power.Solutions.EPSS.Configuration.DataAccess;
using ValreNex.Reporting.View.Platform;
using ValreNex.Reporting.View.ViewArguments;
using System.Linq;
using ValreNex.Reporting.Common;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    [Export(typeof(IViewProvider))]
    public class ReportInfoViewProvider : EPSSViewProviderBase, ILicensableFeature
    {
        
        #region Member Variables
        /// <summary>
        /// Only DeserializeViewArgument sets these fields, and GetReportInfoData reads them and may
        /// overwrite the run fields. All four argument fields must therefore be deserialized before
        /// GetData runs.
        /// </summary>
        private RunInformationArgument _RunInformation;
        private EventSummaryArgument _EventsSummary;
        private ATSSummaryArgument _ATSSummary;
        private GeneratorSummaryArgument _GeneratorSummary;
        /// <summary>
        /// Loaded when the run information argument arrives. Its time zone is used later for the
        /// date range, apart from the group that GetReportInfoData loads again into a local
        /// variable.
        /// </summary>
        private Group m_selectedGroup;
        
        #endregion

        #region Constructors
        public ReportInfoViewProvider(): base()
        {
            // Message code handed to the base class for the case where the view has no data.
            m_NoDataMessageCode = "NoData_ReportInfo";
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Get the Schema of the table created by this provider
        /// </summary>
        protected override ITableSchema TableSchema
        {
            // Returns a new schema instance on each access. Its table name equals the string
            // returned by Name below.
            get { return new ReportInfoViewSchema(); }
        }

        public override string Name
        {
            get
            {
                return "ReportView_EPSS_ReportInfo";
            }
        }

        #endregion

        #region Public and protected methods
        /// <summary>
        /// Arguments are matched by name. A name not listed here falls through the switch and is
        /// ignored, and a repeated name replaces the earlier stored value.
        /// </summary>
        protected override void DeserializeViewArgument(ArgumentEnvelope argument)
        {
            switch (argument.ArgumentName)
            {
                case RunInformationArgument.ArgumentName:
                    {
                        _RunInformation = new RunInformationArgument();
                        DeserializeArgument(argument, ref _RunInformation);
                        // The time zone adjustment runs only when the group exists. Otherwise the
                        // run information stays as deserialized, and GetReportInfoData later posts
                        // the missing-group error.
                        var busLogic = new ReportBusinessLogic(new EPSSConfigurationDataAccess());
                        m_selectedGroup = busLogic.GetGroup(_RunInformation.GroupArgument.LogicalGroupId);
                        if (m_selectedGroup != null)
                            Common.Utilities.AdjustRunInformationForGroupTimeZone(m_selectedGroup.TimeZone, _RunInformation);
                        break;
                    }
                case EventSummaryArgument.ArgumentName:
                    {
                        _EventsSummary = new EventSummaryArgument();
                        DeserializeArgument(argument, ref _EventsSummary);
                        break;
                    }
                case ATSSummaryArgument.ArgumentName:
                    {
                        _ATSSummary = new ATSSummaryArgument();
                        DeserializeArgument(argument, ref _ATSSummary);
                        break;
                    }
                case GeneratorSummaryArgument.ArgumentName:
                    {
                        _GeneratorSummary = new GeneratorSummaryArgument();
                        DeserializeArgument(argument, ref _GeneratorSummary);
                        break;
                    }
            }

        }

        protected override DataTable GetData()
        {
            return GetReportInfoData();
        }

        /// <summary>
        /// Gets the name of the arguments of this view provider.
        /// </summary>
        /// <returns>Argument Name</returns>
        public override string[] GetArgumentNames()
        {
            return ReportInfoViewDefinition.GetArgumentNames();
        }

        protected override PlatformDataAccess GetPlatformDataAccessInstance()
        {
            return PlatformDataAccessFactory.GetInstance();
        }
        #endregion

        #region Private Methods
        private DataTable GetReportInfoData()
        {
            DataTable view = GetSampleDataTable();

            ReportBusinessLogic busLogic =
                new ReportBusinessLogic(new EPSSConfigurationDataAccess());

            Group selectedGroup = busLogic.GetGroup(_RunInformation.GroupArgument.LogicalGroupId);

            if (selectedGroup != null)
            {
                // This warns when exclusions were chosen but the run is to be detected
                // automatically, because the block below replaces the exclusion lists with the
                // detected run's inactive IDs.
                if ((_RunInformation.GroupArgument.HasExcludedGenerators || _RunInformation.GroupArgument.HasExcludedTransferSwitches)
                    && _RunInformation.UseDetectedRun && _RunInformation.RunId == 0)
                {
                    this.PostMessage(new ViewMessageHandlerArgs(Resources.EPSSViewProviderResources.MostRecentRunInvalidWithExclusionsWarning, Resources.EPSSViewProviderResources.SelectedMostRecentRunWithExclusionsWarning, "Warning"));
                }

                // RunId 0 together with UseDetectedRun means no run was picked. The latest run for
                // the group then supplies the ID, start, end, reason and exclusion lists, so every
                // later step works on a concrete run.
                if (_RunInformation.UseDetectedRun && _RunInformation.RunId == 0)
                {
                    var r = GetLatestRun(selectedGroup.GroupId, busLogic);

                    _RunInformation.RunId = r.RunId;
                    _RunInformation.Start = r.Start;
                    _RunInformation.End = r.End;
                    _RunInformation.RunReason = r.RunReason;
                    _RunInformation.GroupArgument.ExcludedGeneratorIds = r.InactiveGeneratorIds.ToList();
                    _RunInformation.GroupArgument.ExcludedTransferSwitchIds = r.InactiveTransferSwitchIds.ToList();
                }

                var row = view.NewRow();
                
                // The date range is marked Custom and named after the group's standard time zone
                // name. The branch below sets its ticks, and it is then stored serialized in the
                // row.
                var dateRange = new DateRangeArgument
                {
                    SelectedTimeZone = DateRangeArgument.TimeZoneType.Custom,
                    CustomTimeZoneName = m_selectedGroup.TimeZone.StandardName //Named custom so the views can use this date for GMT
                };

                // For UserLocal, the UTC start and end are converted into the group's time zone.
                // For example, 14:00 UTC in a zone five hours behind UTC, with no daylight offset,
                // becomes 09:00, and those ticks and times go into both the date range and the
                // row. Any other choice keeps the UTC values.
                if (_RunInformation.SelectedTimeZone == DateRangeArgument.TimeZoneType.UserLocal)
                {
                    // formatting is done a little differently to properly format local 
                    DateTime startTime = TimeZoneInfo.ConvertTime(_RunInformation.Start.UtcDateTime, m_selectedGroup.TimeZone);
                    DateTime endTime = TimeZoneInfo.ConvertTime(_RunInformation.End.UtcDateTime, m_selectedGroup.TimeZone);

                    dateRange.StartDateTicks = startTime.Ticks;
                    dateRange.EndDateTicks = endTime.Ticks;
                    row[ReportInfoViewSchema.ReportStartColumn] = startTime;
                    row[ReportInfoViewSchema.ReportEndColumn] = endTime;
                }
                else
                {
                    dateRange.StartDateTicks = _RunInformation.Start.UtcDateTime.Ticks;
                    dateRange.EndDateTicks = _RunInformation.End.UtcDateTime.Ticks;
                    row[ReportInfoViewSchema.ReportStartColumn] = _RunInformation.Start.UtcDateTime;
                    row[ReportInfoViewSchema.ReportEndColumn] = _RunInformation.End.UtcDateTime;
                }

                // The three summary flags are copied from the other arguments, so each of them
                // must have been received beforehand.
                row[ReportInfoViewSchema.ReportGroupNameColumn] = selectedGroup.GroupName;                
                row[ReportInfoViewSchema.ShowEventsSummaryColumn] = _EventsSummary.ShowEvents;
                row[ReportInfoViewSchema.ShowATSSummaryColumn] = _ATSSummary.ShowATSSummary;
                row[ReportInfoViewSchema.ShowGeneratorSummaryColumn] = _GeneratorSummary.ShowGeneratorSummary;
                row[ReportInfoViewSchema.SerializedDateRangeColumn] = this.Serializer.Serialize(dateRange);
                view.Rows.Add(row);
            }
            else
            {
                // No row is added here, so the caller gets the empty sample table together with
                // this error message.
                string errorMessage = string.Format("The EPSS Group with ID: {0} does not exist or is not configured correctly.",
                                                    _RunInformation.GroupArgument.LogicalGroupId);
                PostMessage(new ViewMessageHandlerArgs("EPSSGroupConfig", errorMessage, "Error"));
            }

            return view;
        }                
        #endregion

        /// <summary>
        /// Gets the ID of the licensable feature associated with this report.
        /// </summary>
        /// <returns>A feature ID</returns>
        public string FeatureId
        {
            // Feature ID reported through ILicensableFeature.
            get { return "IE7_EPSS"; }
        }
    }
}
