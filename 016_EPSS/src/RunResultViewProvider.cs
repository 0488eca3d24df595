/*
 * Builds the run-result report view for one run: one row per transfer switch and per generator,
 * with timing and test-criteria values where the run recorded them. The framework passes the
 * "RunId" argument through DeserializeViewArgument before calling GetData, which takes a table
 * from GetSampleDataTable and hands it to PopulateRunResultTable. That method loads the run
 * through GetSelectedRun and throws if the run is missing. It then calls five static helpers in a
 * fixed order, so rows appear as lead ATS, other active switches, inactive switches, active
 * generators and inactive generators. Only the lead ATS row and the active generator rows carry
 * result values; the other rows hold identity columns only.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using JaldeMex.Power.Solutions.EPSS.Configuration.Business;
using ValreNex.Data;
using ValreNex.Reporting.View;
using ValreNex.Reporting.View.Platform;
using JaldeMex.Power.Solutions.EPSS.Configuration.DataAccess;
using JaldeMex.Power.Solutions.EPSS.View.Definition;
using JaldeMex.Power.Solutions.EPSS.View.Provider.Resources;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    [Export(typeof(IViewProvider))]
    public class RunResultViewProvider : EPSSViewProviderBase
    {
        /// <summary>
        /// Defaults to 0 when no "RunId" argument is supplied, in which case run 0 is requested.
        /// </summary>
        private int m_RunId;

        public RunResultViewProvider()
        {
            // Sets the inherited no-data message code and its resource-based description for this
            // view.
            m_NoDataMessageCode = "NoData_RunResult";
            m_NoDataMessageDescription = EPSSViewProviderResources.NoData_RunResult;
        }

        #region IViewProvider Members

        public override string[] GetArgumentNames()
        {
            return RunResultViewDefinition.GetArgumentNames();
        }

        public override string Name
        {
            get
            {
                return "ReportView_EPSS_RunResult";
            }
        }

        #endregion IViewProvider Members

        #region EPSSViewProviderBase Members

        protected override ITableSchema TableSchema
        {
            get
            {
                return new RunResultViewSchema();
            }
        }

        protected override void DeserializeViewArgument(ArgumentEnvelope argument)
        {
            string argumentName = argument.ArgumentName;

            // Any other argument name is ignored.
            if (argumentName == "RunId")
            {
                m_RunId = Serializer.Deserialize<int>(argument.ArgumentData);
            }
        }

        protected override DataTable GetData()
        {
            // The table is filled in place; if PopulateRunResultTable throws, the exception
            // propagates and the partly filled table is never returned.
            DataTable runResultTable = GetSampleDataTable();

            PopulateRunResultTable(runResultTable);

            return runResultTable;
        }

        protected override PlatformDataAccess GetPlatformDataAccessInstance()
        {
            return PlatformDataAccessFactory.GetInstance();
        }

        #endregion EPSSViewProviderBase Members

        #region Private Methods

        private void PopulateRunResultTable(DataTable runResultTable)
        {
            // A null result means no run matched m_RunId, and that becomes an ApplicationException
            // naming the ID, so an unknown run never produces an empty table.
            Run selectedRun = GetSelectedRun(m_RunId);
            if (selectedRun == null)
            {
                throw new ApplicationException(string.Format("No run with ID={0} exists.", m_RunId));
            }

            // Add the ATS rows to the table
            AddLeadAtsToTable(selectedRun, runResultTable);
            // Rows appear in call order. The active-switch step skips the lead ATS by source ID,
            // so the lead is listed only once.
            AddActiveTransferSwitchesToTable(selectedRun, runResultTable);
            AddInactiveTransferSwitchesToTable(selectedRun, runResultTable);

            // Add the generator rows to the table
            AddActiveGeneratorsToTable(selectedRun, runResultTable);
            AddInactiveGeneratorsToTable(selectedRun, runResultTable);
        }

        /// <summary>
        /// Fills the one ATS row that carries timing results: actual and required transfer time,
        /// actual and required time to EPS available, and whether each set of criteria was met.
        /// </summary>
        private static void AddLeadAtsToTable(Run selectedRun, DataTable runResultTable)
        {
            // Add the lead ATS to the run results if run includes an ATS run result
            // LeadAtsRunResult will be null for non-transfer tests (like Short White Out Tests)
            ATSRunResult leadAtsRunResult = selectedRun.RunResult.LeadATSResult;
            if (leadAtsRunResult != null)
            {
                DataRow leadAtsRow = runResultTable.NewRow();

                leadAtsRow["Active"] = true;
                leadAtsRow["IsLeadAts"] = true;
                leadAtsRow["EpsAvailableUsed"] = leadAtsRunResult.EpsAvailableUsed;
                leadAtsRow["RunId"] = selectedRun.RunId;
                leadAtsRow["SourceId"] = leadAtsRunResult.ATS.LogicalSourceID;
                leadAtsRow["SourceName"] = leadAtsRunResult.ATS.LogicalSourceName;
                leadAtsRow["SourceType"] = "ATS";
                leadAtsRow["AtsActualTransferTime"] = leadAtsRunResult.TransferTimeResult.ActualDuration;
                leadAtsRow["AtsRequiredTransferTime"] = leadAtsRunResult.TransferTimeResult.RequiredDuration;
                leadAtsRow["AtsActualTimeToEpsAvailable"] = leadAtsRunResult.TimeToEpsAvailableResult.ActualDuration;
                leadAtsRow["AtsRequiredTimeToEpsAvailable"] = leadAtsRunResult.TimeToEpsAvailableResult.RequiredDuration;
                leadAtsRow["TestCriteriaMet"] = leadAtsRunResult.TestCriteriaMet;
                // The lead ATS row always gets the fixed text "Undefined" for TestCriteria, while
                // generator rows copy theirs from the run result.
                leadAtsRow["TestCriteria"] = "Undefined";
                leadAtsRow["TimeToEpsAvailableCriteriaMet"] = leadAtsRunResult.TimeToEpsAvailableCriteriaMet;
                // Priority is stored as the priority level's name, not as an ID.
                leadAtsRow["Priority"] = leadAtsRunResult.ATS.PriorityLevel.PriorityLevelName;

                runResultTable.Rows.Add(leadAtsRow);
            }
        }

        /// <summary>
        /// Adds identity-only rows (active flag, run, source ID, name and type) for each active
        /// switch except the lead, and leaves the result columns unset.
        /// </summary>
        private static void AddActiveTransferSwitchesToTable(Run selectedRun, DataTable runResultTable)
        {
            // Add the non-lead switches to the active lead ATS run results
            foreach (TransferSwitch ats in selectedRun.ActiveTransferSwitches)
            {
                // Skip over the Lead ATS since it was already added to the table above
                if ((selectedRun.RunResult.LeadATSResult != null) &&
                   (ats.LogicalSourceID == selectedRun.RunResult.LeadATSResult.ATS.LogicalSourceID))
                {
                    // Matching is by LogicalSourceID, so a switch that is both in the active list
                    // and the lead yields only the lead row.
                    continue;
                }

                DataRow atsRow = runResultTable.NewRow();

                atsRow["IsLeadAts"] = false;
                atsRow["Active"] = true;
                atsRow["RunId"] = selectedRun.RunId;
                atsRow["SourceId"] = ats.LogicalSourceID;
                atsRow["SourceName"] = ats.LogicalSourceName;
                atsRow["SourceType"] = "ATS";

                runResultTable.Rows.Add(atsRow);
            }
        }

        /// <summary>
        /// Inactive switches get the same identity-only rows with Active set to false, and no lead
        /// check is made here.
        /// </summary>
        private static void AddInactiveTransferSwitchesToTable(Run selectedRun, DataTable runResultTable)
        {
            // Add the inactive, non-lead switches to the run results
            foreach (TransferSwitch ats in selectedRun.InactiveTransferSwitches)
            {
                DataRow atsRow = runResultTable.NewRow();

                atsRow["Active"] = false;
                atsRow["IsLeadAts"] = false;
                atsRow["RunId"] = selectedRun.RunId;
                atsRow["SourceId"] = ats.LogicalSourceID;
                atsRow["SourceName"] = ats.LogicalSourceName;
                atsRow["SourceType"] = "ATS";

                runResultTable.Rows.Add(atsRow);
            }
        }

        /// <summary>
        /// Iterates the run result's generator results rather than a generator list. An active
        /// generator appears only if it has a result entry and at least one recognised test.
        /// </summary>
        private static void AddActiveGeneratorsToTable(Run selectedRun, DataTable runResultTable)
        {
            foreach (GeneratorRunResult generatorRunResult in selectedRun.RunResult.GeneratorRunResults)
            {
                DataRow generatorRow = runResultTable.NewRow();

                generatorRow["Active"] = true;
                generatorRow["IsLeadAts"] = false;
                generatorRow["RunId"] = selectedRun.RunId;
                generatorRow["SourceId"] = generatorRunResult.Generator.LogicalSourceID;
                generatorRow["SourceName"] = generatorRunResult.Generator.LogicalSourceName;
                generatorRow["SourceType"] = "Generator";

                // These flags record which kinds of test filled this row. They decide whether the
                // row is added and build its TestType text.
                bool loadTest = false, engineTemperatureTest = false, exhaustGasTempTest = false, loadBankTest = false;

                // Add data for all load and load bank test results for the generator.
                // Currently it is possible to specify both a load test and a load bank test withsinle test configuration.
                // However, based on engineering input, we will always have only one test in the test configuration and
                // the test type info can be identified from the test results. As such, we are in the below logic to add
                // the result for either of them based on what type of test was performed.
                foreach (TestResult loadResult in generatorRunResult.LoadResults)
                {
                    // Only type IDs 1 and 3 are handled. Any other TestTypeId is skipped without
                    // setting a flag, so a generator whose load results are all of other types is
                    // left out unless the engine or exhaust check sets a flag.
                    switch (loadResult.TestTypeId)
                    {
                        case 1:
                            loadTest = true;
                            generatorRow["GeneratorLoadTestActualDuration"] = loadResult.ActualDuration;
                            generatorRow["GeneratorLoadTestRequiredDuration"] = loadResult.RequiredDuration;
                            // Required load is the first load criterion's threshold taken as a
                            // percentage of the nameplate rating, e.g. threshold 30 and rating 500
                            // give 30 * 500 / 100 = 150, in the unit written on the next line.
                            generatorRow["GeneratorLoadTestRequiredLoad"] =
                                ((generatorRunResult.Generator.GeneratorEvaluationConfiguration.LoadCriteria[0].Threshold
                                    * generatorRunResult.Generator.NamePlateRating) / 100);
                            generatorRow["GeneratorNamePlateUnit"] = generatorRunResult.Generator.NamePlateUnit;
                            break;

                        case 3:
                            loadBankTest = true;
                            // Sequence numbers 1 to 3 map to LoadBankCriteria indexes 0 to 2 and
                            // to the Test1 to Test3 column groups. A later result with the same
                            // sequence number overwrites the earlier one's values.
                            switch (loadResult.SequenceNumber)
                            {
                                case 1:
                                    generatorRow["GeneratorLoadBankTest1ActualDuration"] = loadResult.ActualDuration;
                                    generatorRow["GeneratorLoadBankTest1RequiredDuration"] = loadResult.RequiredDuration;
                                    generatorRow["GeneratorLoadBankTest1RequiredLoad"] =
                                        ((generatorRunResult.Generator.GeneratorEvaluationConfiguration.LoadBankCriteria[0].Threshold
                                            * generatorRunResult.Generator.NamePlateRating) / 100);
                                    generatorRow["GeneratorNamePlateUnit"] = generatorRunResult.Generator.NamePlateUnit;
                                    break;

                                case 2:
                                    generatorRow["GeneratorLoadBankTest2ActualDuration"] = loadResult.ActualDuration;
                                    generatorRow["GeneratorLoadBankTest2RequiredDuration"] = loadResult.RequiredDuration;
                                    generatorRow["GeneratorLoadBankTest2RequiredLoad"] =
                                        ((generatorRunResult.Generator.GeneratorEvaluationConfiguration.LoadBankCriteria[1].Threshold
                                            * generatorRunResult.Generator.NamePlateRating) / 100);
                                    generatorRow["GeneratorNamePlateUnit"] = generatorRunResult.Generator.NamePlateUnit;
                                    break;

                                case 3:
                                    generatorRow["GeneratorLoadBankTest3ActualDuration"] = loadResult.ActualDuration;
                                    generatorRow["GeneratorLoadBankTest3RequiredDuration"] = loadResult.RequiredDuration;
                                    generatorRow["GeneratorLoadBankTest3RequiredLoad"] =
                                        ((generatorRunResult.Generator.GeneratorEvaluationConfiguration.LoadBankCriteria[2].Threshold
                                            * generatorRunResult.Generator.NamePlateRating) / 100);
                                    generatorRow["GeneratorNamePlateUnit"] = generatorRunResult.Generator.NamePlateUnit;
                                    break;

                                // A sequence number outside 1 to 3 aborts the whole view with an
                                // ApplicationException rather than skipping that result.
                                default:
                                    // We should never get here!
                                    throw new ApplicationException("Unexpected Sequence number for Run Result: " + loadResult.SequenceNumber);
                            }
                            break;
                    }
                }
                
                // Add the generator row for engine temperature test results, if any.
                if (generatorRunResult.EngineTemperatureResult != null)
                {
                    // A non-null engine temperature result alone is enough for the row to be
                    // added. The required temperature is the first engine-temperature criterion's
                    // threshold, used directly with no percentage scaling.
                    engineTemperatureTest = true;
                    generatorRow["GeneratorEngineTemperatureTestActualDuration"] =
                        generatorRunResult.EngineTemperatureResult.ActualDuration;
                    generatorRow["GeneratorEngineTemperatureTestRequiredDuration"] =
                        generatorRunResult.EngineTemperatureResult.RequiredDuration;
                    generatorRow["GeneratorEngineTemperatureTestRequiredTemperature"] =
                        generatorRunResult.Generator.GeneratorEvaluationConfiguration.EngineTemperatureCriteria[0].Threshold;
                    generatorRow["GeneratorEngineTemperatureTestTemperatureUnit"] = generatorRunResult.Generator.EngineTemperatureUnit;
                }
                
                // Add the generator row for exhaust gas test results, if any.
                if (generatorRunResult.ExhaustGasResult != null)
                {
                    // As with the engine check, the required exhaust temperature is the first
                    // criterion's threshold used directly, paired with the generator's exhaust gas
                    // unit.
                    exhaustGasTempTest = true;
                    generatorRow["GeneratorExhaustGasTestActualDuration"] = generatorRunResult.ExhaustGasResult.ActualDuration;
                    generatorRow["GeneratorExhaustGasTestRequiredDuration"] = generatorRunResult.ExhaustGasResult.RequiredDuration;
                    generatorRow["GeneratorExhaustGasTestRequiredTemperature"] =
                        generatorRunResult.Generator.GeneratorEvaluationConfiguration.ExhaustGasTemperatureCriteria[0].Threshold;
                    generatorRow["GeneratorExhaustGasTestTemperatureUnit"] = generatorRunResult.Generator.ExhaustGasUnit;
                }

                // Add generator result row to the table only if 
                // we find there are testresults of any type.
                if (loadTest || engineTemperatureTest || exhaustGasTempTest || loadBankTest)
                {
                    // Because this branch needs at least one flag set, GenerateTestTypeDescription
                    // never receives four false values from here. The four flag columns tell the
                    // report which column groups hold values.
                    generatorRow["TestType"] =
                        GenerateTestTypeDescription(loadTest, engineTemperatureTest, exhaustGasTempTest, loadBankTest);
                    generatorRow["LoadTestPerformed"] = loadTest;
                    generatorRow["EngineTemperatureTestPerformed"] = engineTemperatureTest;
                    generatorRow["ExhaustGasTestPerformed"] = exhaustGasTempTest;
                    generatorRow["LoadBankTestPerformed"] = loadBankTest;
                    generatorRow["TestCriteriaMet"] = generatorRunResult.TestCriteriaMet;
                    generatorRow["TestCriteria"] = generatorRunResult.TestCriteria;

                    runResultTable.Rows.Add(generatorRow);
                }
            }
        }

        /// <summary>
        /// Inactive generators come from the run's own list, not from the run result, and get
        /// identity-only rows with Active set to false.
        /// </summary>
        private static void AddInactiveGeneratorsToTable(Run selectedRun, DataTable runResultTable)
        {
            foreach (Generator generator in selectedRun.InactiveGenerators)
            {
                DataRow generatorRow = runResultTable.NewRow();

                generatorRow["Active"] = false;
                generatorRow["IsLeadAts"] = false;
                generatorRow["RunId"] = selectedRun.RunId;
                generatorRow["SourceId"] = generator.LogicalSourceID;
                generatorRow["SourceName"] = generator.LogicalSourceName;
                generatorRow["SourceType"] = "Generator";

                runResultTable.Rows.Add(generatorRow);
            }
        }

        /// <summary>
        /// Joins the names of the tests performed in the fixed order Load, Engine, Exhaust Gas,
        /// Load Bank. For example, load and exhaust flags give "Load and Exhaust Gas Test", and a
        /// lone engine flag gives "Engine Test".
        /// </summary>
        private static string GenerateTestTypeDescription(bool loadTest, bool engineTemperatureTest, bool exhaustGasTempTest, bool loadBankTest)
        {
            List<string> testTypes = new List<string>();

            if (loadTest)
            {
                testTypes.Add("Load");
            }

            if (engineTemperatureTest)
            {
                testTypes.Add("Engine");
            }

            if (exhaustGasTempTest)
            {
                testTypes.Add("Exhaust Gas");
            }

            if (loadBankTest)
            {
                testTypes.Add("Load Bank");
            }

            string testTypeDescription = string.Join(" and ", testTypes) + " Test";
            // With no flags the join yields an empty string and the text would be " Test", so it
            // is replaced by "Unknown Test Type".
            if (testTypes.Count == 0)
            {
                testTypeDescription = "Unknown Test Type";
            }

            return testTypeDescription;
        }

        /// <summary>
        /// Fetches the run through the list-based GetRunHistory overload with a one-element ID
        /// list, building a new data-access chain on each call. An empty result returns null, which
        /// the caller turns into an exception.
        /// </summary>
        private static Run GetSelectedRun(int runId)
        {
            // Now get the actual run(s) from the business logic and populate the DataTable
            ReportBusinessLogic businessLogic = new ReportBusinessLogic(new EPSSConfigurationDataAccess());

            List<int> selectedRunIdsList = new List<int> { runId };
            List<Run> selectedRuns = businessLogic.GetRunHistory(selectedRunIdsList, true);
            if (selectedRuns.Count != 0)
            {
                // Only the first element is used, and any further matches are ignored.
                return selectedRuns[0]; // there should be exactly one
            }
            return null;
        }

        #endregion Private Methods
    }
}
