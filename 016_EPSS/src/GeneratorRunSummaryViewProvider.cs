/*
 * Builds the generator run summary for one group. Deserializing the RunInformation argument loads
 * the group and shifts the run information to the group's time zone, so it must happen before
 * GetData. GetData fetches the run's events once, filters them per generator and pairs them into
 * start/stop runs. It writes one row per run with the run window and run times in group local time
 * and UTC, plus serialized copies. A non-excluded generator with no detected run gets a warning
 * and a placeholder row, and excluded generators add nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using ValreNex.Data;
using ValreNex.Reporting.Common;
using ValreNex.Reporting.View;
using ValreNex.Reporting.View.Platform;
using ValreNex.Reporting.View.ViewArguments;
using ValreNex.Serialization;
using JaldeMex.Power.Solutions.EPSS.Configuration.Business;
using JaldeMex.Power.Solutions.EPSS.Configuration.DataAccess;
using JaldeMex.Power.Solutions.EPSS.View.Argument;
using JaldeMex.Power.Solutions.EPSS.View.Definition;
using JaldeMex.Power.Solutions.EPSS.View.Provider.Common;
using JaldeMex.Power.Solutions.EPSS.View.Provider.Resources;
using DateRangeArgument = ValreNex.Reporting.View.ViewArguments.DateRangeArgument;
using IDataAccess = JaldeMex.Power.Solutions.EPSS.Configuration.Business.IDataAccess;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    /// <summary>
    /// Exported for MEF discovery, and licensed through FeatureId.
    /// </summary>
    [Export(typeof(IViewProvider))]
    public class GeneratorRunSummaryViewProvider
         : EPSSViewProviderBase, ILicensableFeature
    {
        #region Variable(s)

        /// <summary>
        /// Set while deserializing; its TimeZone drives every local-time conversion in
        /// GetGeneratorRunSummaries.
        /// </summary>
        protected Group m_selectedGroup;
      
        #endregion Variable(s)
        #region Private Variable(s)
        /// <summary>
        /// Stays null until a RunInformation argument arrives, and while it is null
        /// GetGeneratorRunSummaries returns the empty sample table.
        /// </summary>
        private RunInformationArgument _runInformation;
        #endregion

        #region ILicensableFeature implementation
        public string FeatureId
        {
            get { return "IE7_Generator_Load_Summary"; }
        }
        #endregion

        #region Public Properties
        public override string Name
        {
            get
            {
                return "ReportView_EPSS_GeneratorRunSummary";
            }
        }
        #endregion Public Properties
        #region Protected Method(s)
        /// <summary>
        /// Deserializes the argument.
        /// </summary>
        /// <param name="argument">The bound argument.</param>
        protected override void DeserializeViewArgument(ArgumentEnvelope argument)
        {
            // Argument names other than RunInformation are ignored.
            switch (argument.ArgumentName)
            {
                case "RunInformation":
                    DeserializeArgument(argument, ref _runInformation);
                    // The group is resolved here so its time zone can adjust the run information
                    // before any data is read.
                    ReportBusinessLogic dataAccess = new ReportBusinessLogic(new EPSSConfigurationDataAccess());
                    m_selectedGroup = dataAccess.GetGroup(_runInformation.GroupArgument.LogicalGroupId);
                    // When the group is not found, m_selectedGroup stays null and the run
                    // information is left unadjusted.
                    if (m_selectedGroup != null)
                        Utilities.AdjustRunInformationForGroupTimeZone(m_selectedGroup.TimeZone, _runInformation);
                    break;
            }
        }
        #endregion Protected Method(s)
        #region Public Override Method(s)
        public override string[] GetArgumentNames()
        {
            // The argument list comes from the view definition, so the names accepted in
            // DeserializeViewArgument must match it.
            return GeneratorRunSummaryViewDefinition.GetArgumentNames();
        }

        protected override DataTable GetData()
        {
            return GetGeneratorRunSummaries();
        }

        protected override PlatformDataAccess GetPlatformDataAccessInstance()
        {
            return PlatformDataAccessFactory.GetInstance();
        }
        #endregion Public Override Method(s)
        #region Protected Property
        /// <summary>
        /// Each access returns a new schema instance.
        /// </summary>
        protected override ITableSchema TableSchema
        {
            get
            {
                return new GeneratorRunSummaryViewSchema();
            }
        }
        #endregion Protected Property
        #region Public Method(s)
        private DataTable GetGeneratorRunSummaries()
        {
            // This empty table is what is returned when there is no run information or the group
            // lookup fails.
            DataTable generatorSummaries = GetSampleDataTable();

            if (_runInformation != null)
            {
                ReportBusinessLogic reportLogic = new ReportBusinessLogic(new EPSSConfigurationDataAccess());
                // The group is looked up again; group name and generator list come from this
                // lookup, while time zones come from m_selectedGroup.
                Group selectedGroup = reportLogic.GetGroup(_runInformation.GroupArgument.LogicalGroupId);

                if (selectedGroup != null)
                {
                    // A detected run with RunId 0 combined with excluded generators only triggers
                    // a warning; the summary is still built.
                    if (_runInformation.GroupArgument.HasExcludedGenerators && _runInformation.UseDetectedRun && _runInformation.RunId == 0)
                    {
                        // LCL derived run will not have a run id, a warning must be issued
                        PostMessage(new ViewMessageHandlerArgs(
                                        EPSSViewProviderResources.MostRecentRunInvalidWithExclusionsWarning, 
                                        EPSSViewProviderResources.SelectedMostRecentRunWithExclusionsWarning, 
                                        "Warning"));
                    }
                    
                    // Events for the whole run are fetched once, and each generator then reads its
                    // own filtered view of them.
                    DataTable generatorEvents = GetGeneratorEvents(_runInformation, reportLogic);

                    foreach (Generator gen in selectedGroup.Generators)
                    {
                        // A separate DataView per generator keeps filters and sort orders
                        // independent over the shared table.
                        var genEvents = new DataView(generatorEvents);
                        // For generator ID 12 the filter reads LogicalSourceId = '12', with the ID
                        // quoted as a literal.
                        genEvents.RowFilter = string.Format("{0} = '{1}'",
                                                            "LogicalSourceId",
                                                            gen.LogicalSourceID);
                        // Events are ordered by timestamp, with FractionOfASecond breaking ties,
                        // before they are paired into runs.
                        genEvents.Sort = string.Format("{0}, {1} ASC",
                                                       "TimeStampUtc",
                                                       "FractionOfASecond");

                        // Excluded generators get no row and no message.
                        if (!_runInformation.GroupArgument.IsGeneratorExcluded(gen.LogicalSourceID))
                        {
                            List<StartStop> startStops = GetStartAndStops(genEvents);
                            if (startStops.Count > 0)
                            {
                                // If generator is non-excluded and has been detected as running at least once
                                foreach (StartStop generatorRun in startStops)
                                {
                                    // One row per detected run; the run window columns repeat on
                                    // each row.
                                    DataRow row = generatorSummaries.NewRow();

                                    // The range is tagged as a custom zone named after the group's
                                    // time zone, so the serialized range carries its zone with it.
                                    DateRangeArgument localDateArgument = new DateRangeArgument()
                                    {
                                        SelectedTimeZone = DateRangeArgument.TimeZoneType.Custom,
                                        CustomTimeZoneName = m_selectedGroup.TimeZone.StandardName
                                    };
                                    row["EPSSGroup"] = selectedGroup.GroupName;
                                    row["GeneratorId"] = gen.LogicalSourceID;
                                    row["GeneratorName"] = gen.LogicalSourceName;
                                    row["NameplateRating"] = gen.NamePlateRating;
                                    row["NameplateUnit"] = gen.NamePlateUnit;

                                    // Example: with the group zone at UTC-5, a run starting 14:00
                                    // UTC is stored as 09:00 in RunStart.
                                    DateTime groupLocalRunStart = TimeZoneInfo.ConvertTime(_runInformation.Start.UtcDateTime, m_selectedGroup.TimeZone);
                                    DateTime groupLocalRunStop = TimeZoneInfo.ConvertTime(_runInformation.End.UtcDateTime, m_selectedGroup.TimeZone);
                                    row["RunStart"] = groupLocalRunStart;                                    
                                    row["RunStop"] = groupLocalRunStop;
                                    // The serialized range stores ticks of the group-local times,
                                    // not UTC.
                                    localDateArgument.StartDateTicks = groupLocalRunStart.Ticks;
                                    localDateArgument.EndDateTicks = groupLocalRunStop.Ticks;

                                    // The whole range is kept as a serialized string next to the
                                    // readable RunStart and RunStop columns.
                                    row["SerializedRunDateRange"] = Serializer.Serialize(localDateArgument);
                                                                                                                                                
                                    // Generator start and stop go through the same group-zone
                                    // conversion as the run window, so both sets of local columns
                                    // share one zone.
                                    DateTime startTimeLocal = TimeZoneInfo.ConvertTime(generatorRun.Start.UtcDateTime, m_selectedGroup.TimeZone);
                                    DateTime stopTimeLocal = TimeZoneInfo.ConvertTime(generatorRun.Stop.UtcDateTime, m_selectedGroup.TimeZone);

                                    row["StartLocal"] = startTimeLocal;
                                    row["StopLocal"] = stopTimeLocal;
                                    // The UTC values are kept alongside the local ones, and are
                                    // also serialized in the next columns.
                                    row["StartUtc"] = generatorRun.Start.UtcDateTime;
                                    row["StopUtc"] = generatorRun.Stop.UtcDateTime;
                                    row["SerializedStartUtc"] = Serializer.Serialize(generatorRun.Start.UtcDateTime);
                                    row["SerializedStopUtc"] = Serializer.Serialize(generatorRun.Stop.UtcDateTime);
                                    
                                    generatorSummaries.Rows.Add(row);
                                }
                            }
                            else
                            {
                                // Generator was not detected as running
                                DateTime generatorGroupDateTimeStart = TimeZoneInfo.ConvertTime(_runInformation.Start.UtcDateTime, m_selectedGroup.TimeZone);
                                DateTime generatorGroupDateTimeEnd = TimeZoneInfo.ConvertTime(_runInformation.End.UtcDateTime, m_selectedGroup.TimeZone);
                                // The warning shows the run window in group local time, matching
                                // the placeholder row added below.
                                PostMessage(new ViewMessageHandlerArgs(String.Format(EPSSViewProviderResources.NoGeneratorActivity,
                                                                                        gen.LogicalSourceName,
                                                                                        generatorGroupDateTimeStart,
                                                                                        generatorGroupDateTimeEnd),
                                                                       string.Empty,
                                                                       "Warning"));

                                // The placeholder row sets only the group name and the serialized
                                // range; generator and time columns stay unset.
                                DataRow row = generatorSummaries.NewRow();

                                DateRangeArgument localDateArgument = new DateRangeArgument()
                                {
                                    SelectedTimeZone = DateRangeArgument.TimeZoneType.Custom,
                                    CustomTimeZoneName = m_selectedGroup.TimeZone.StandardName,
                                    StartDateTicks = generatorGroupDateTimeStart.Ticks,                                    
                                    EndDateTicks = generatorGroupDateTimeEnd.Ticks,
                                };

                                row["EPSSGroup"] = selectedGroup.GroupName;                                
                                row["SerializedRunDateRange"] = Serializer.Serialize(localDateArgument);

                                generatorSummaries.Rows.Add(row);
                            }
                        }
                    }
                }
                else
                {
                    // An unknown group posts a warning and leaves the table empty.
                    PostMessage(new ViewMessageHandlerArgs(string.Format(EPSSViewProviderResources.GroupDoesNotExist,
                                                                         _runInformation.GroupArgument.LogicalGroupId),
                                                           EPSSViewProviderResources.WaveformWarning,
                                                           "Warning"));
                }
            }
            return generatorSummaries;
        }
        #endregion Public Method(s)
    }
}
