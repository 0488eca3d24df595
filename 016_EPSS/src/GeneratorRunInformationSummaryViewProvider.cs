/*
 * Produces one row per generator run (a start/stop pair) for every generator in the selected group
 * that is not excluded. Argument deserialization must happen first. It loads the run information,
 * looks up the group through the report business logic, shifts the run information to the group's
 * time zone, and stores the summary display flags. GetData then fetches events once, splits them
 * per generator by filter and sort, pairs them into runs, and writes rows that carry generator
 * details, times and flags. Afterwards, local time columns are updated for the group's time zone.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.ComponentModel.Composition;
using ValreNex.Reporting.View;
using ValreNex.Data;
using ValreNex.Reporting.Common;
using JaldeMex.Power.Solutions.EPSS.View.Definition;
using JaldeMex.Power.Solutions.EPSS.View.Argument;
using JaldeMex.Power.Solutions.EPSS.Configuration.Business;
using ValreNex.Reporting.View.Platform;
using JaldeMex.Power.Solutions.EPSS.Configuration.DataAccess;
using JaldeMex.Power.Solutions.EPSS.View.Provider.Common;
using JaldeMex.Power.Solutions.EPSS.View.Provider.Resources;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    /// <summary>
    /// This view provider provides the main data set for the GeneratorRunInformationSummary reports.
    /// It contains records for each generator's start/stop times with Generator and GeneratorRunInformation arguments.
    /// </summary>
    [Export(typeof(IViewProvider))]
    public class GeneratorRunInformationSummaryViewProvider : EPSSViewProviderBase, ILicensableFeature
    {
        /// <summary>
        /// Contains maximum, minimum, and average voltage and current statistics.  Also contains stop/stop
        /// run times and selected generators.
        /// </summary>
        private RunInformationArgument _RunInformation;

        /// <summary>
        /// Settings for the run information summary report
        /// </summary>
        private GeneratorSummaryArgument m_GeneratorSummary;
        
        /// <summary>
        /// Group found for the run information's logical group id. It stays null if the lookup
        /// fails, and then GetData returns an empty table.
        /// </summary>
        Group m_selectedGroup = null;

        /// <summary>
        /// Created during run-information deserialization and reused by GetData to fetch generator
        /// events.
        /// </summary>
        ReportBusinessLogic m_rbl = null;

        /// <summary>
        /// Sets the code and localized text that the base class uses for the no-data message.
        /// </summary>
        public GeneratorRunInformationSummaryViewProvider()
            : base()
        {
            m_NoDataMessageCode = "NoData_GeneratorRunInformationSummary";
            m_NoDataMessageDescription = EPSSViewProviderResources.NoData_GeneratorRunInformationSummary;
        }

        #region IViewProvider Members
        
        public override string Name
        {
            get { return "ReportView_EPSS_GeneratorRunInformationSummary"; }
        }

        protected override ITableSchema TableSchema
        {
            get { return new JaldeMex.Power.Solutions.EPSS.View.Provider.GeneratorRunInformationSummaryViewSchema(); }
        }

        protected override void DeserializeViewArgument(ArgumentEnvelope argument)
        {
            switch (argument.ArgumentName)
            {
                case RunInformationArgument.ArgumentName:
                    // The business logic and group lookup below need the deserialized run
                    // information, so they come after it in the same case.
                    DeserializeArgument<RunInformationArgument>(argument, ref _RunInformation);

                    IDataAccess dataAccess = new EPSSConfigurationDataAccess();
                    m_rbl = new ReportBusinessLogic(dataAccess);
                    m_selectedGroup = m_rbl.GetGroup(_RunInformation.GroupArgument.LogicalGroupId);

                    // The time zone adjustment is applied only when the group exists, because it
                    // needs the group's TimeZone.
                    if (m_selectedGroup != null)
                        Common.Utilities.AdjustRunInformationForGroupTimeZone(m_selectedGroup.TimeZone, _RunInformation);

                    break;

                case GeneratorSummaryArgument.ArgumentName:
                    // A failed deserialization of this argument throws rather than leaving the
                    // flags unset.
                    DeserializeGeneratorSummaryArgument(argument);
                    break;

                // Argument names not handled here are ignored.
                default:
                    break;
            }
        }

        protected override System.Data.DataTable GetData()
        {
            return GetGeneratorRunInformationSummary();
        }

        public override string[] GetArgumentNames()
        {
            return GeneratorRunInformationSummaryViewDefinition.GetArgumentNames();
        }

        protected override PlatformDataAccess GetPlatformDataAccessInstance()
        {
            return PlatformDataAccessFactory.GetInstance();
        }
        #endregion
        

        private void DeserializeGeneratorSummaryArgument(ArgumentEnvelope argument)
        {
            if (!Serializer.TryDeserialize(argument.ArgumentData, out m_GeneratorSummary))
            {
                throw new ArgumentDeserializationException(Name, typeof(GeneratorSummaryArgument));
            }
        }

        private DataTable GetGeneratorRunInformationSummary()
        {
            // Starts from the sample table, so the result has the schema's columns even when no
            // rows are added.
            DataTable dataTable = GetSampleDataTable();

            // Rows are produced only when both the run information and the group are available.
            if (_RunInformation != null && m_selectedGroup != null)
            {
                // Events for all generators are fetched in one call and then split per generator
                // by the views below.
                DataTable generatorEvents = GetGeneratorEvents(_RunInformation, m_rbl);

                foreach (Generator generator in m_selectedGroup.Generators)
                {
                    // Generators excluded in the group argument get no rows.
                    if (!_RunInformation.GroupArgument.IsGeneratorExcluded(generator.LogicalSourceID))
                    {
                        DataView generatorEventsView = new DataView(generatorEvents);
                        // The id is quoted as a string literal in the filter expression; for
                        // example, generator 42 gives "LogicalSourceId = '42'".
                        generatorEventsView.RowFilter = string.Format("{0} = '{1}'",
                            "LogicalSourceId", generator.LogicalSourceID);
                        // Sorts events chronologically, with FractionOfASecond as the tie-breaker
                        // within the same TimeStampUtc, so runs are paired in time order.
                        generatorEventsView.Sort = string.Format("{0}, {1} ASC",
                            "TimeStampUtc", "FractionOfASecond");
                        // Each StartStop produced here becomes exactly one output row.
                        List<StartStop> generatorRuns = GetStartAndStops(generatorEventsView);

                        foreach (StartStop run in generatorRuns)
                        {
                            DataRow row = dataTable.NewRow();
                            row["GeneratorID"] = generator.LogicalSourceID;
                            row["GeneratorName"] = generator.LogicalSourceName;
                            row["NameplateRating"] = generator.NamePlateRating;
                            row["NameplateUnit"] = generator.NamePlateUnit;
                            row["GeneratorStart"] = run.Start.UtcDateTime;
                            row["GeneratorStop"] = run.Stop.UtcDateTime;
                            row["GeneratorStartLocal"] = run.Start.LocalDateTime;
                            row["GeneratorStopLocal"] = run.Stop.LocalDateTime;

                            // Serialized UTC copies of the start and stop times are stored
                            // alongside the DateTime columns.
                            row["SerializedGeneratorStart"] = Serializer.Serialize(run.Start.UtcDateTime);
                            row["SerializedGeneratorStop"] = Serializer.Serialize(run.Stop.UtcDateTime);

                            // Every row copies the same summary flags, so this argument must be
                            // deserialized before any run row is built.
                            row["ShowPassFail"] = m_GeneratorSummary.ShowPassFail;
                            row["ShowLoadGraph"] = m_GeneratorSummary.ShowLoadGraph;
                            row["ShowElectricalDetails"] = m_GeneratorSummary.ShowElectricalDetails;
                            row["ShowElectricalRollup"] = m_GeneratorSummary.ShowElectricalRollup;
                            row["ShowEngineTempGraph"] = m_GeneratorSummary.ShowEngineTempGraph;
                            row["ShowEngineTempDetails"] = m_GeneratorSummary.ShowEngineTempDetails;
                            row["ShowEngineTempRollup"] = m_GeneratorSummary.ShowEngineTempRollup;
                            row["ShowExhaustGasTempGraph"] = m_GeneratorSummary.ShowExhaustGasTempGraph;
                            row["ShowExhaustGasTempDetails"] = m_GeneratorSummary.ShowExhaustGasTempDetails;
                            row["ShowExhaustGasTempRollup"] = m_GeneratorSummary.ShowExhaustGasTempRollup;
                            row["ShowEngineDetails"] = m_GeneratorSummary.ShowEngineDetails;

                            dataTable.Rows.Add(row);
                        }
                    }
                }

                // Runs once over the whole table after all rows exist, pairing each UTC column
                // with its local column under the group's time zone.
                Utilities.UpdateLocalTimesForTimeZone(m_selectedGroup.TimeZone,
                    "GeneratorStart", "GeneratorStartLocal", dataTable);

                Utilities.UpdateLocalTimesForTimeZone(m_selectedGroup.TimeZone,
                    "GeneratorStop", "GeneratorStopLocal", dataTable);
            }

            // Marks all added rows as unchanged. This also runs when the table is empty.
            dataTable.AcceptChanges();

            return dataTable;
        }

        /// <summary>
        /// Identifier reported through ILicensableFeature for this report.
        /// </summary>
        public string FeatureId
        {
            get { return "IE7_EPSS"; }
        }
    }
}
