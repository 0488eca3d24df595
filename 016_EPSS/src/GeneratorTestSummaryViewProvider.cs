/*
 * Builds the generator test summary report table for one generator over a start and stop window.
 * It runs the configured load, engine temperature, exhaust gas temperature or load bank checks,
 * and each check adds one row per criterion describing the longest continuous run above a
 * threshold. It then decides an overall pass or fail and stamps it on the rows that took part.
 * Arguments arrive either through DeserializeViewArgument, where the RunInformation argument also
 * looks up the group and adjusts the run for its time zone, or through the public GetData
 * overload. GetGeneratorTestSummaryData drives the flow: method tests first, then the overall
 * evaluation, then the remaining tests added for information, then local time conversion for the
 * selected group.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using ValreNex.Data;
using ValreNex.Reporting.View;
using ValreNex.Reporting.View.Platform;
using ValreNex.Reporting.View.ViewArguments;
using JaldeMex.Power.Solutions.EPSS.Configuration.Business;
using JaldeMex.Power.Solutions.EPSS.Configuration.DataAccess;
using JaldeMex.Power.Solutions.EPSS.View.Argument;
using JaldeMex.Power.Solutions.EPSS.View.Definition;
using JaldeMex.Power.Solutions.EPSS.View.Processor;
using JaldeMex.Power.Solutions.EPSS.View.Provider.Common;
using TimeUtility;


namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    /// <summary>
    /// Exported through MEF under the IViewProvider contract, so the reporting host can discover
    /// this provider without a direct reference; the Name property is the key it exposes.
    /// </summary>
    [Export(typeof(IViewProvider))]
    public class GeneratorTestSummaryViewProvider : ViewProviderBase
    {
        /// <summary>
        /// Backing field for ReportBusinessLogicAccess; it stays null until that property is first
        /// read.
        /// </summary>
        ReportBusinessLogic m_ReportBusinessLogic;

        /// <summary>
        /// Creates the business logic object on first use and reuses it afterwards. The second null
        /// check inside the lock stops two callers that both saw null from each building an
        /// instance.
        /// </summary>
        ReportBusinessLogic ReportBusinessLogicAccess
        {
            get
            {
                if (m_ReportBusinessLogic == null)
                {
                    lock (this)
                    {
                        if (m_ReportBusinessLogic == null)
                            m_ReportBusinessLogic = new ReportBusinessLogic(new EPSSConfigurationDataAccess());
                    }
                }

                return m_ReportBusinessLogic;
            }
        }

        /// <summary>
        /// Starts at -1 until an argument or GetData supplies a real id;
        /// GetGeneratorTestSummaryData looks up the generator by whatever value is here.
        /// </summary>
        private int m_GeneratorID = -1;
        /// <summary>
        /// Start and stop of the evaluation window handed to every longest-continuous-load search
        /// and to the historical data query for the load bank test.
        /// </summary>
        DateTime m_GeneratorStart;
        DateTime m_GeneratorStop;
        /// <summary>
        /// Holds the selected time zone used by the processors; it is replaced wholesale when the
        /// RunInformation argument is deserialized.
        /// </summary>
        RunInformationArgument _RunInformation;
        /// <summary>
        /// Set only while deserializing the RunInformation argument; when it stays null, no group
        /// time zone adjustment and no local time rewrite of the result columns happen.
        /// </summary>
        Group m_selectedGroup;

        public GeneratorTestSummaryViewProvider()
        {
            _RunInformation = new RunInformationArgument();
        }

        /// <summary>
        /// Entry point for callers outside the argument pipeline: it overwrites the id, window and
        /// time zone, then builds the table. It does not touch m_selectedGroup, so local times are
        /// only rewritten if a RunInformation argument was deserialized earlier on this instance.
        /// </summary>
        public DataTable GetData(int generatorID, DateTime generatorStart, DateTime generatorStop, DateRangeArgument.TimeZoneType SelectedTimeZoneForTimeProcessing)
        {
            this.m_GeneratorID = generatorID;
            this.m_GeneratorStart = generatorStart;
            this.m_GeneratorStop = generatorStop;

            this._RunInformation.SelectedTimeZone = SelectedTimeZoneForTimeProcessing;

            return this.GetGeneratorTestSummaryData();
        }

        public override string Name
        {
            get { return "ReportView_EPSS_GeneratorTestSummary"; }

        }

        /// <summary>
        /// A new schema object is returned on each read; the base class builds the sample table
        /// from it.
        /// </summary>
        protected override ITableSchema TableSchema
        {
            get
            {
                return new GeneratorTestSummaryViewSchema();
            }
        }

        /// <summary>
        /// Called once per incoming argument; names that match no case are ignored and leave the
        /// fields at their previous values.
        /// </summary>
        protected override void DeserializeViewArgument(ArgumentEnvelope argument)
        {
            switch (argument.ArgumentName)
            {
                case GeneratorTestSummaryViewDefinition.Arguments.GeneratorID:
                    this.m_GeneratorID = Serializer.Deserialize<int>(argument.ArgumentData);
                    break;
                case GeneratorTestSummaryViewDefinition.Arguments.GeneratorStart:
                    this.m_GeneratorStart = Serializer.Deserialize<DateTime>(argument.ArgumentData);
                    break;
                case GeneratorTestSummaryViewDefinition.Arguments.GeneratorStop:
                    this.m_GeneratorStop = Serializer.Deserialize<DateTime>(argument.ArgumentData);
                    break;
                case Common.Resources.ArgumentNames.RunInformation:
                    // The run information must be deserialized before the group lookup, because
                    // the group id comes from its GroupArgument and the time zone adjustment works
                    // on this object.
                    DeserializeArgument(argument, ref _RunInformation);
                    // This is being set here since the decision to adjust for group time zone
                    // relies on having the length of the run set first.
                    ReportBusinessLogic rbusin = new ReportBusinessLogic(new EPSSConfigurationDataAccess());
                    // A null group skips the adjustment here and later leaves the UTC-to-local
                    // column update in GetGeneratorTestSummaryData undone.
                    m_selectedGroup = rbusin.GetGroup(_RunInformation.GroupArgument.LogicalGroupId);
                    if (m_selectedGroup != null)
                    {
                        Common.Utilities.AdjustRunInformationForGroupTimeZone(m_selectedGroup.TimeZone, _RunInformation);
                    }
                    break;
            }
        }
    
        /// <summary>
        /// Base class hook; it uses the fields filled by DeserializeViewArgument.
        /// </summary>
        protected override DataTable GetData()
        {
            return GetGeneratorTestSummaryData();
        }

        public override string[] GetArgumentNames()
        {
            return GeneratorTestSummaryViewDefinition.GetArgumentNames();
        }

        protected override PlatformDataAccess GetPlatformDataAccessInstance()
        {
            return PlatformDataAccessFactory.GetInstance();
        }

        /// <summary>
        /// Extends the base schema table so that any row never stamped by the evaluation loop reads
        /// LCLUsedInEvaluation as false. That is how the informational rows added after evaluation
        /// are told apart in the report.
        /// </summary>
        public override DataTable GetSampleDataTable()
        {
            DataTable sampleTable = base.GetSampleDataTable();

            sampleTable.Columns["LCLUsedInEvaluation"].DefaultValue = false;

            return sampleTable;
        }

        /// <summary>
        /// Order matters here: the evaluation-method tests must be the only rows in the table when
        /// EvaluateOverallResult runs and when the stamping loop sets LCLUsedInEvaluation, so the
        /// second switch adds its rows only after both. If no generator is found, no rows are added
        /// and the table is returned as built by GetSampleDataTable.
        /// </summary>
        private DataTable GetGeneratorTestSummaryData()
        {
            DataTable resultsTable = GetSampleDataTable();

            Generator generator;

            generator = ReportBusinessLogicAccess.GetGenerator(m_GeneratorID);

            if (generator != null)
            {
                bool lclEvaluationStatus = false;
                // The display name of the configured method is written into every row produced by
                // the first switch.
                string evaluationName = ReportBusinessLogicAccess.GetEvaluationMethodName((int)generator.GeneratorEvaluationConfiguration.GeneratorEvaluationMethod);

                // Picks which tests count for the evaluation. For example, EngineAndExhaustGasTest
                // adds one row per engine temperature criterion, then one row per exhaust gas
                // criterion. AllTests, AllTestsPlusAC and both NonA methods run load, engine and
                // exhaust tests together.
                switch (generator.GeneratorEvaluationConfiguration.GeneratorEvaluationMethod)
                {
                    case GeneratorEvalutionMethod.LoadTestOnly:
                        RunLoadTest(generator, evaluationName, resultsTable);
                        break;
                    case GeneratorEvalutionMethod.EngineTestOnly:
                        RunEngineTest(generator, evaluationName, resultsTable);
                        break;
                    case GeneratorEvalutionMethod.ExhaustGasTestOnly:
                        RunExhaustGasTest(generator, evaluationName, resultsTable);
                        break;
                    case GeneratorEvalutionMethod.EngineAndExhaustGasTest:
                    case GeneratorEvalutionMethod.EngineAndExhaustGasAndACTest:
                        RunEngineTest(generator, evaluationName, resultsTable);
                        RunExhaustGasTest(generator, evaluationName, resultsTable);
                        break;
                    case GeneratorEvalutionMethod.LoadAndEngineTest:
                    case GeneratorEvalutionMethod.LoadAndEngineAndACTest:
                        RunLoadTest(generator, evaluationName, resultsTable);
                        RunEngineTest(generator, evaluationName, resultsTable);
                        break;
                    case GeneratorEvalutionMethod.AllTests:
                    case GeneratorEvalutionMethod.AllTestsPlusAC:
                    case GeneratorEvalutionMethod.LoadAndExhaustGasTestNonA:
                    case GeneratorEvalutionMethod.EngineAndExhaustGasTestNonA:
                        RunLoadTest(generator, evaluationName, resultsTable);
                        RunEngineTest(generator, evaluationName, resultsTable);
                        RunExhaustGasTest(generator, evaluationName, resultsTable);
                        break;
                    case GeneratorEvalutionMethod.LoadBankTestOnly:
                        RunLoadBankTest(generator, evaluationName, resultsTable);
                        break;
                }

                // Evaluated over exactly the rows produced by the switch above; rows added later
                // never influence the overall status.
                lclEvaluationStatus = EvaluateOverallResult(resultsTable, generator);

                // set the "used in Evaluation" flag for the report 
                foreach (DataRow dr in resultsTable.Rows)
                {
                    dr["LCLUsedInEvaluation"] = true;
                    dr["LCLEvaluationStatus"] = lclEvaluationStatus;
                    dr["LCLEvaluationStatusDescription"] = lclEvaluationStatus ? LongestContinuousLoadProcessor.GetPassDescription : LongestContinuousLoadProcessor.GetFailDescription;

                }
            }

            if (generator != null)
            {
                // Adds the tests that the configured method left out, for information only. Each
                // gets the display name of the matching single-test method, and the load test is
                // labelled with the LoadBankTestOnly name. Methods that already ran all three
                // tests, such as AllTests, have no case here and add nothing.
                switch (generator.GeneratorEvaluationConfiguration.GeneratorEvaluationMethod)
                {
                    case GeneratorEvalutionMethod.LoadTestOnly:
                    case GeneratorEvalutionMethod.LoadBankTestOnly: // note Load bank should not be run in combination with other tests.
                        // A load bank configuration gets the engine and exhaust rows too, but no
                        // standard load test rows.
                        RunEngineTest(generator, ReportBusinessLogicAccess.GetEvaluationMethodName((int)GeneratorEvalutionMethod.EngineTestOnly), resultsTable);
                        // the exhaust gas method could reside at any container
                        RunExhaustGasTest(generator, ReportBusinessLogicAccess.GetEvaluationMethodName((int)GeneratorEvalutionMethod.ExhaustGasTestOnly), resultsTable);
                        break;
                    case GeneratorEvalutionMethod.EngineTestOnly:
                        RunLoadTest(generator, ReportBusinessLogicAccess.GetEvaluationMethodName((int)GeneratorEvalutionMethod.LoadBankTestOnly), resultsTable);
                        RunExhaustGasTest(generator, ReportBusinessLogicAccess.GetEvaluationMethodName((int)GeneratorEvalutionMethod.ExhaustGasTestOnly), resultsTable);
                        break;
                    case GeneratorEvalutionMethod.ExhaustGasTestOnly:
                        RunLoadTest(generator, ReportBusinessLogicAccess.GetEvaluationMethodName((int)GeneratorEvalutionMethod.LoadBankTestOnly), resultsTable);
                        RunEngineTest(generator, ReportBusinessLogicAccess.GetEvaluationMethodName((int)GeneratorEvalutionMethod.EngineTestOnly), resultsTable);
                        break;
                    case GeneratorEvalutionMethod.LoadAndEngineTest:
                    case GeneratorEvalutionMethod.LoadAndEngineAndACTest:
                        RunExhaustGasTest(generator, ReportBusinessLogicAccess.GetEvaluationMethodName((int)GeneratorEvalutionMethod.ExhaustGasTestOnly), resultsTable);
                        break;
                    case GeneratorEvalutionMethod.EngineAndExhaustGasTest:
                    case GeneratorEvalutionMethod.EngineAndExhaustGasAndACTest:
                        RunLoadTest(generator, ReportBusinessLogicAccess.GetEvaluationMethodName((int)GeneratorEvalutionMethod.LoadBankTestOnly), resultsTable);
                        break;

                }
            }


            // Converts the UTC start and stop columns into the group's local time. Rows with no
            // longest continuous load found have no UTC values to convert.
            if (m_selectedGroup != null)
            {
                Common.Utilities.UpdateLocalTimesForTimeZone(m_selectedGroup.TimeZone, "LCLTestStartDateUTC", "LCLTestStartDateLocal", resultsTable);
                Common.Utilities.UpdateLocalTimesForTimeZone(m_selectedGroup.TimeZone, "LCLTestStopDateUTC", "LCLTestStopDateLocal", resultsTable);
            }

            // Marks all added rows as unchanged so consumers of the table see no pending row
            // state.
            resultsTable.AcceptChanges();

            return resultsTable;
        }

        /// <summary>
        /// Routes the two NonA methods to the pairing rules in
        /// EvaluateResultForNonAssociativeMethod; every other method is judged row by row.
        /// </summary>
        private bool EvaluateOverallResult(DataTable resultsTable, Generator generator)
        {
            if ( generator.GeneratorEvaluationConfiguration.GeneratorEvaluationMethod == GeneratorEvalutionMethod.LoadAndExhaustGasTestNonA || generator.GeneratorEvaluationConfiguration.GeneratorEvaluationMethod == GeneratorEvalutionMethod.EngineAndExhaustGasTestNonA )
            {
                return EvaluateResultForNonAssociativeMethod(resultsTable, generator);
            }
            else
            {
                return EvaluateResultForAssociativeMethod(resultsTable, generator.GeneratorEvaluationConfiguration.GeneratorEvaluationMethod);
            }
            
        }

        /// <summary>
        /// Derives the overall result from the LCLTestStatus of the rows. By default it is an OR,
        /// where one passing row gives true. LoadBankTestOnly switches to an AND, where all rows
        /// must pass. The AC methods use an AND and also require the found intervals to overlap for
        /// at least the smallest required duration. An empty table returns false.
        /// </summary>
        private static bool EvaluateResultForAssociativeMethod(DataTable resultsTable, GeneratorEvalutionMethod EvaluationMethod)
        {
            bool lclTestStatus = false;
            bool lclFound = false;
            bool bOR = true;
            bool overlapRequired = false;

            // Methods without a case keep the OR rule and need no overlap.
            switch (EvaluationMethod)
            {
                case GeneratorEvalutionMethod.LoadBankTestOnly:
                    bOR = false;
                    break;
                case GeneratorEvalutionMethod.EngineAndExhaustGasAndACTest:
                case GeneratorEvalutionMethod.LoadAndEngineAndACTest:
                case GeneratorEvalutionMethod.AllTestsPlusAC:
                    bOR = false;
                    overlapRequired = true;
                    break;
            }

            // first check individual tests.  Upon failure verify we required to have more than one passing in an OR operation.
            // or break on failure if we are going to evaluate tests with AND
            // determine initial result
            foreach (DataRow drLCLStageResult in resultsTable.Rows)
            {
                lclTestStatus = (bool)drLCLStageResult["LCLTestStatus"];
                lclFound = (bool)drLCLStageResult["LCLFound"];

                if (lclTestStatus)
                {
                    if (!bOR)
                    {
                        continue; // with an AND every remaining test must be verified as well
                    }

                    // with an OR one passing test is enough
                    break;
                }
                else
                {
                    if (!bOR) // no need to continue if we are evaluating individual tests with an AND and one fails
                    {
                        break;
                    }
                    // for OR case continue until we verify on pass among the tests in each generator configuration

                    // the failed test did not have a pass longest continuous load interval, evaluate test result
                    if ((overlapRequired) && (!lclFound))
                    {
                        // failed to find an individual LCL so no need to go further
                        lclTestStatus = false;
                        break; 
                    }
                }
            }

            // next there are some cases where we need consider the system result
            if ((overlapRequired) && (lclTestStatus))
            {
                lclTestStatus = EvaluateLCLOverlap(resultsTable.Select());
            }

            return lclTestStatus;
        }

        /// <summary>
        /// Intersects the found intervals: it takes the latest local start and the earliest local
        /// stop over all rows, and compares the length of that window with the smallest required
        /// duration. Example: rows requiring 30 and 60 minutes, running 10:00–11:30 and
        /// 10:20–11:00, share 10:20–11:00, which is 40 minutes, and 30 ≤ 40 gives true.
        /// </summary>
        private static bool EvaluateLCLOverlap(DataRow[] resultsRows)
        {
            double minRequiredDuration;
            DateTime latestStartTime;
            DateTime earliestStopTime;

            // Seeds the minimum with the largest TimeSpan, so the first row's requirement always
            // replaces it.
            TimeSpan minSpan = TimeSpan.MaxValue;

            minRequiredDuration = minSpan.TotalMinutes;
            // The start and stop seeds are the opposite extremes, so the first row sets both
            // bounds.
            latestStartTime = DateTime.MinValue;
            earliestStopTime = DateTime.MaxValue;

            // evaluate overlap case.  pick the smallest required duration so we guarantee we meet all testing levels.
            foreach (DataRow drMinReqDuration in resultsRows)
            {
                if ((double)drMinReqDuration["LCLTestRequiredRunDuration"] < minRequiredDuration)
                {
                    minRequiredDuration = (double)drMinReqDuration["LCLTestRequiredRunDuration"];
                }

                if (latestStartTime < (DateTime)drMinReqDuration["LCLTestStartDateLocal"])
                {
                    latestStartTime = (DateTime)drMinReqDuration["LCLTestStartDateLocal"];
                }

                if ((DateTime)drMinReqDuration["LCLTestStopDateLocal"] < earliestStopTime)
                {
                    earliestStopTime = (DateTime)drMinReqDuration["LCLTestStopDateLocal"];
                }
            }

            // overlap case the end - start must equal or excede the required duration
            return (minRequiredDuration <= TimeCalculations.GetTimeSpan(latestStartTime, earliestStopTime).TotalMinutes);
        }

        /// <summary>
        /// Handles the two NonA methods by looking up the three test type names and finding one
        /// result row for each. It posts a warning and returns false when a name is blank or a row
        /// is missing, then applies a method-specific pairing rule.
        /// </summary>
        private bool EvaluateResultForNonAssociativeMethod(DataTable resultsTable, Generator generator)
        {
            string testTypeName = null;
            string testLoadTypeName = null;
            string testExhaustGasTypeName = null;

            DataRow dataRowWithTestLoadType = null;
            DataRow dataRowWithTestTypeEngine = null;
            DataRow dataRowWithTestExhaustGas = null;

            bool lclTestTypeStatus = false;
            bool lclTestTypeEngineStatus = false;
            bool lclTestTypeExhaustGasStatus = false;

            // this tests do not specify a unique test Type, an int return type is required
            int unusedTypeID = -1;

            ReportBusinessLogicAccess.GetLoadTestInfo(ref testTypeName, ref unusedTypeID);
            // Despite its name, testLoadTypeName receives the engine test name; the matching below
            // uses it for the engine row.
            ReportBusinessLogicAccess.GetEngineTestInfo(ref testLoadTypeName, ref unusedTypeID);
            ReportBusinessLogicAccess.GetExhaustGasTestInfo(ref testExhaustGasTypeName, ref unusedTypeID);

            // validate test types
            if (string.IsNullOrWhiteSpace(testTypeName) || string.IsNullOrWhiteSpace(testLoadTypeName) || string.IsNullOrWhiteSpace(testExhaustGasTypeName))
            {
                string errorMessage = string.Format(View.Provider.Resources.EPSSViewProviderResources.GenTestSummaryTestInfoNotFoundWithName, generator.LogicalSourceName);

                PostMessage(new ViewMessageHandlerArgs(View.Provider.Resources.EPSSViewProviderResources.MessageId_GenTestSummaryTestInfoNotFound, errorMessage, ValreNex.Reporting.View.Resources.MessageTypes.Warning));

                return false;
            }

            // find datarows that match
            foreach (DataRow drRow in resultsTable.Rows)
            {
                string testTypeRow = (string)drRow["LCLTestTypeName"];

                if (testTypeRow == testTypeName)
                {
                    dataRowWithTestLoadType = drRow;
                    lclTestTypeStatus = (bool)drRow["LCLTestStatus"];
                }
                else if (testTypeRow == testLoadTypeName)
                {
                    dataRowWithTestTypeEngine = drRow;
                    lclTestTypeEngineStatus = (bool)drRow["LCLTestStatus"];

                }
                else if (testTypeRow == testExhaustGasTypeName)
                {
                    dataRowWithTestExhaustGas = drRow;
                    lclTestTypeExhaustGasStatus = (bool)drRow["LCLTestStatus"];
                }
            }

            // validate found datarows matched
            if ((dataRowWithTestLoadType == null) || (dataRowWithTestTypeEngine == null) || (dataRowWithTestExhaustGas == null))
            {
                string errorMessage = string.Format(View.Provider.Resources.EPSSViewProviderResources.GenTestSummaryTestResultsNotFoundWithName, generator.LogicalSourceName);
                PostMessage(new ViewMessageHandlerArgs(View.Provider.Resources.EPSSViewProviderResources.MessageId_GenTestSummaryTestResultsNotFound, errorMessage, ValreNex.Reporting.View.Resources.MessageTypes.Warning));

                return false;
            }

            // evaluate based on LoadAndExhaustGas with overlap or EngineAndExhaustGas with or

            switch (generator.GeneratorEvaluationConfiguration.GeneratorEvaluationMethod)
            {
                case GeneratorEvalutionMethod.LoadAndExhaustGasTestNonA:
                    if ((lclTestTypeStatus || lclTestTypeEngineStatus) && (lclTestTypeExhaustGasStatus))
                    {
                        return (lclTestTypeStatus && EvaluateLCLOverlap(new DataRow[] { dataRowWithTestLoadType, dataRowWithTestExhaustGas })) || (lclTestTypeEngineStatus && EvaluateLCLOverlap(new DataRow[] { dataRowWithTestTypeEngine, dataRowWithTestExhaustGas }));
                    }
                    break;
                case GeneratorEvalutionMethod.EngineAndExhaustGasTestNonA:
                    if ((lclTestTypeStatus && lclTestTypeEngineStatus) || lclTestTypeExhaustGasStatus)
                    {
                        return lclTestTypeExhaustGasStatus || EvaluateLCLOverlap(new DataRow[] { dataRowWithTestLoadType, dataRowWithTestTypeEngine });
                    }
                    break;
            }

            // Reached when the status precondition of the chosen case is not met, or the method
            // matches neither case.
            return false;
        }

        /// <summary>
        /// One row per load criterion. The criterion threshold is treated as a percentage of the
        /// nameplate rating, measured on the nameplate rating measurement alone.
        /// </summary>
        private void RunLoadTest(Generator generator, string methodName, DataTable resultsTable)
        {
            int unusedTestID = -1;
            string testName = string.Empty;

            // Only the test name is used downstream; the id passed on stays -1.
            ReportBusinessLogicAccess.GetLoadTestInfo(ref testName, ref unusedTestID);

            foreach (Criteria criteria in generator.GeneratorEvaluationConfiguration.LoadCriteria)
            {
                //this will be the list of measurements that need to be checked against a certain threshold
                List<LogicalMeasurement> lmList  = new List<LogicalMeasurement>();

                //Add the NamePlate measurement.  This measurement will be used to calculated the threshold in Percent requested.
                lmList.Add(generator.NamePlateRatingMeasurement);

                // Uses the percentage overload: criteria.Threshold becomes thresholdPercentage and
                // NamePlateRating becomes thresholdNominal.
                ProcessLongestContinuousLoad((int)generator.GeneratorEvaluationConfiguration.GeneratorEvaluationMethod, methodName, unusedTestID,
                                             testName, (double)criteria.Threshold, (double)generator.NamePlateRating,
                                             criteria.Duration, criteria.SequenceNumber, lmList, resultsTable);
            }
        }

        /// <summary>
        /// One row per engine temperature criterion; the threshold is an absolute value checked
        /// against the generator's engine temperature measurements.
        /// </summary>
        private void RunEngineTest(Generator generator, string methodName, DataTable resultsTable)
        {
            int unusedTestID = -1;
            string testName = string.Empty;

            ReportBusinessLogicAccess.GetEngineTestInfo(ref testName, ref unusedTestID);

            foreach (Criteria criteria in generator.GeneratorEvaluationConfiguration.EngineTemperatureCriteria)
            {
                ProcessLongestContinuousLoad((int)generator.GeneratorEvaluationConfiguration.GeneratorEvaluationMethod, methodName, unusedTestID,
                                             testName, criteria.Threshold, criteria.Duration, criteria.SequenceNumber,
                                             generator.EngineTemperatureMeasurementMap, resultsTable);
            }
        }

        /// <summary>
        /// Same pattern as RunEngineTest, using the exhaust gas criteria and measurement map.
        /// </summary>
        private void RunExhaustGasTest(Generator generator, string methodName, DataTable resultsTable)
        {
            int unusedTestID = -1;
            string testName = string.Empty;

            ReportBusinessLogicAccess.GetExhaustGasTestInfo(ref testName, ref unusedTestID);

            foreach (Criteria criteria in generator.GeneratorEvaluationConfiguration.ExhaustGasTemperatureCriteria)
            {
                ProcessLongestContinuousLoad((int)generator.GeneratorEvaluationConfiguration.GeneratorEvaluationMethod, methodName, unusedTestID,
                                             testName, criteria.Threshold, criteria.Duration, criteria.SequenceNumber,
                                             generator.ExhaustGasTemperatureMeasurementMap, resultsTable);
            }
        }

        /// <summary>
        /// Absolute-threshold overload: it passes 100 percent, so the effective rating equals
        /// thresholdNominal.
        /// </summary>
        private void ProcessLongestContinuousLoad(int evaluationMethodID, string evaluationName, int testID, string testName, 
                                                  double thresholdNominal, TimeSpan duration, int sequenceNumber, 
                                                  List<LogicalMeasurement> lmList, DataTable resultsTable)
        {
            ProcessLongestContinuousLoad(evaluationMethodID, evaluationName, testID, testName,
                                         100, thresholdNominal, duration, sequenceNumber, lmList, resultsTable);
        }

        /// <summary>
        /// Finds the longest continuous interval in the window where the measurements stay at or
        /// above the rating, then appends one row describing it. The test passes when that interval
        /// is at least as long as duration. Example: nominal 500 at 80 percent gives a rating of
        /// 400; a 30-minute requirement met by an interval from 10:00 to 10:45 records 45 actual
        /// minutes and a pass.
        /// </summary>
        private void ProcessLongestContinuousLoad(int evaluationMethodID, string evaluationName, int testID, string testName, 
                                                  double thresholdPercentage, double thresholdNominal, TimeSpan duration, int sequenceNumber,  
                                                  List<LogicalMeasurement> lmList, DataTable resultsTable)
        {
            double thresholdRating = thresholdNominal * (thresholdPercentage / 100);
                                         
            LongestContinuousLoadProcessor lclp =
                Common.LongestContinuousLoadHelper.GetLCLProcessorInfo(lmList, 
                                                                       m_GeneratorStart, 
                                                                       m_GeneratorStop, 
                                                                       thresholdRating, 
                                                                       duration, 
                                                                       _RunInformation.SelectedTimeZone);

            // Stays zero when no interval was found, so the row then passes only if the required
            // duration is zero.
            TimeSpan actualRunDuration = TimeSpan.Zero;
            
            if (lclp.LCLFound)
            {
                actualRunDuration = TimeCalculations.GetTimeSpan(lclp.LCLStartDateUTC, lclp.LCLStopDateUTC);
            }

            DataRow newDataRow = resultsTable.NewRow();

            // Date columns are filled only for a found interval; otherwise they keep the schema
            // defaults.
            if (lclp.LCLFound)
            {
                newDataRow["LCLTestStartDateLocal"] = lclp.LCLStartDateLocal;
                newDataRow["LCLTestStopDateLocal"] = lclp.LCLStopDateLocal;
                newDataRow["LCLTestStartDateUTC"] = lclp.LCLStartDateUTC;
                newDataRow["LCLTestStopDateUTC"] = lclp.LCLStopDateUTC;
            }

            newDataRow["LCLTestRequiredThresholdPercentage"] = thresholdPercentage;        // just the passed in value 
            newDataRow["LCLTestRequiredThresholdRating"] = thresholdRating;     //  percentage of thresholdNominal passed in 

            newDataRow["LCLTestRequiredRunDuration"] = duration.TotalMinutes;
            newDataRow["LCLEvaluationStage"] = sequenceNumber;
            newDataRow["LCLTestTypeID"] = testID;
            newDataRow["LCLTestTypeName"] = testName;
            newDataRow["LCLEvaluationMethodID"] = evaluationMethodID;
            newDataRow["LCLEvaluationMethodName"] = evaluationName;
            newDataRow["LCLTestActualRunDuration"] = actualRunDuration.TotalMinutes;
            newDataRow["LCLTestStatus"] = (actualRunDuration >= duration);
            newDataRow["LCLTestStatusDescription"] = (actualRunDuration >= duration) ? LongestContinuousLoadProcessor.GetPassDescription : LongestContinuousLoadProcessor.GetFailDescription;
            newDataRow["LCLFound"] = lclp.LCLFound;
            // Load tests always pass one measurement, so this can be false only for empty engine
            // or exhaust measurement maps.
            newDataRow["LCLTestMeasurementsConfigured"] = lmList.Count > 0;

            resultsTable.Rows.Add(newDataRow);
        }
        
        /// <summary>
        /// Scores the load bank stages against the raw nameplate measurement history. Candidate
        /// sequences are built by scanning the data, each beginning where a first-stage run was
        /// found. The sequence with the most consecutive found stages from the start is chosen, and
        /// ties go to the larger span. One row per stage of the chosen sequence is written.
        /// </summary>
        private void RunLoadBankTest(Generator generator, string evaluationName, DataTable resultsTable)
        {
            int testID = -1;
            string testName = string.Empty;
            ReportBusinessLogicAccess.GetLoadBankTestInfo(ref testName, ref testID);

            GeneratorHistoricalDataViewProvider genHistDataViewProvider = new GeneratorHistoricalDataViewProvider();
            // Forwards warnings from the historical data provider through this provider's own
            // message channel.
            genHistDataViewProvider.Message += genHistDataViewProvider_Message;

            var loggedDataTable = genHistDataViewProvider.GetData(generator.NamePlateRatingMeasurement.SourceID, (int)generator.NamePlateRatingMeasurement.MeasurementID, m_GeneratorStart, m_GeneratorStop, _RunInformation.SelectedTimeZone);

            List<List<StageResult>> SecondStageEvaluationsAndFirstSequance = new List<List<StageResult>>();

            // first: Check the Longest Contiguous Load on the raw data for stage one
            List<StageResult> firstSequence = CreateDefaultResultSet(generator);
            // This untouched default set, with no stage found, sits at index 0. It is the result
            // chosen when no scan finds a first stage, which yields rows with LCLFound false.
            SecondStageEvaluationsAndFirstSequance.Add(firstSequence);

            // Second: Check all Longest Contiguous Loads for stage two on all durations in stage one
            List<StageResult> secondStageAndSequenceResults = CreateDefaultResultSet(generator);

            // EvaluateStage advances currRowIndex by reference past the rows it consumed, and the
            // for loop then steps one more row. Each scan therefore resumes after the point where
            // the previous candidate stopped.
            for (int currRowIndex = 0; currRowIndex < loggedDataTable.Rows.Count; currRowIndex++)
            {
                // A new set is needed only after the previous one was kept; sets whose first stage
                // was not found are reused for the next scan.
                if (secondStageAndSequenceResults == null)
                {
                    secondStageAndSequenceResults = CreateDefaultResultSet(generator);
                }

                EvaluateStage(secondStageAndSequenceResults, 0, ref currRowIndex, loggedDataTable);

                if (secondStageAndSequenceResults[0].LCLFound)
                {
                    SecondStageEvaluationsAndFirstSequance.Add(secondStageAndSequenceResults);
                    secondStageAndSequenceResults = null;
                }
            }

            // calculate all results to get the best sequence of loads for the number of stages determined in the default definition
            int longestSequenceIndex = 0;
            int itemsLongetsSequence = 0;
            TimeSpan timeSpanLongestStage1 = TimeSpan.Zero;

            // Counts the leading stages with LCLFound in each candidate. Example: candidates with
            // found flags [false, false], [true, false] and [true, true] count 0, 1 and 2, so
            // index 2 is chosen.
            for (int currentStage = 0; currentStage < SecondStageEvaluationsAndFirstSequance.Count; currentStage++)
            {
                int itemsCurrentSet = 0;
                TimeSpan timeSpanSet = TimeSpan.Zero;
                List<StageResult> currentSequence = SecondStageEvaluationsAndFirstSequance[currentStage];

                foreach (var stage in currentSequence)
                {
                    // if we find a stage with no LCLFound we must stop on this sequence
                    if (!stage.LCLFound)
                    {
                        break;
                    }

                    itemsCurrentSet++;
                    // Overwritten on each found stage, so after the loop it holds the span of the
                    // last stage in the leading found run.
                    timeSpanSet = stage.StopTimeUTC - stage.StartTimeUTC;
                }

                // A strict comparison keeps the earliest candidate when the count and span are
                // both equal.
                if (itemsLongetsSequence < itemsCurrentSet)
                {
                    itemsLongetsSequence = itemsCurrentSet;
                    timeSpanLongestStage1 = timeSpanSet;
                    longestSequenceIndex = currentStage;
                }
                else if (itemsLongetsSequence == itemsCurrentSet)
                {
                    if (timeSpanLongestStage1 < timeSpanSet)
                    {
                        timeSpanLongestStage1 = timeSpanSet;
                        longestSequenceIndex = currentStage;
                    }
                }
            }

            // Every stage of the chosen sequence is written, including stages after the first
            // not-found one, so the report lists all configured stages.
            foreach (var stage in SecondStageEvaluationsAndFirstSequance[longestSequenceIndex])
            {
                DataRow newDataRow = resultsTable.NewRow();

                newDataRow["LCLEvaluationStage"] = stage.SequenceNumber;
                newDataRow["LCLFound"] = stage.LCLFound;
                newDataRow["LCLTestMeasurementsConfigured"] = true;

                if (stage.LCLFound)
                {
                    newDataRow["LCLTestStartDateLocal"] = stage.StartTimeLocal;
                    newDataRow["LCLTestStopDateLocal"] = stage.StopTimeLocal;
                    newDataRow["LCLTestStartDateUTC"] = stage.StartTimeUTC;
                    newDataRow["LCLTestStopDateUTC"] = stage.StopTimeUTC;
                }

                // Measured on the local times, while the UTC times decide selection above.
                TimeSpan actualRunDuration = TimeCalculations.GetTimeSpan(stage.StartTimeLocal, stage.StopTimeLocal);
                newDataRow["LCLTestActualRunDuration"] = actualRunDuration.TotalMinutes;
                newDataRow["LCLTestRequiredRunDuration"] = stage.RequiredRunDuration.TotalMinutes;
                newDataRow["LCLTestRequiredThresholdPercentage"] = stage.ThresholdPercentage;
                newDataRow["LCLTestRequiredThresholdRating"] = stage.ThresholdRating;
                newDataRow["LCLTestStatus"] = (actualRunDuration >= stage.RequiredRunDuration);
                newDataRow["LCLTestStatusDescription"] = (actualRunDuration >= stage.RequiredRunDuration) ? LongestContinuousLoadProcessor.GetPassDescription : LongestContinuousLoadProcessor.GetFailDescription;
                newDataRow["LCLTestTypeID"] = testID;
                newDataRow["LCLTestTypeName"] = testName;
                newDataRow["LCLEvaluationMethodID"] = (int)generator.GeneratorEvaluationConfiguration.GeneratorEvaluationMethod;
                newDataRow["LCLEvaluationMethodName"] = evaluationName;

                resultsTable.Rows.Add(newDataRow);
            }
        }

        private void genHistDataViewProvider_Message(object sender, ViewMessageHandlerArgs args)
        {
            this.PostMessage(args);
        }

        /// <summary>
        /// One StageResult per load bank criterion in configuration order. Start and stop are
        /// seeded with MaxValue and MinValue so an untouched stage has no valid span, and Pass
        /// starts false.
        /// </summary>
        private List<StageResult> CreateDefaultResultSet(Generator generator)
        {
            List<StageResult> retVal = new List<StageResult>();

            foreach (Criteria criteria in generator.GeneratorEvaluationConfiguration.LoadBankCriteria)
            {
                StageResult result = new StageResult();
                result.RequiredRunDuration = criteria.Duration;
                result.ThresholdNominal = generator.NamePlateRating;
                result.ThresholdPercentage = criteria.Threshold;
                result.SequenceNumber = criteria.SequenceNumber;

                result.StartTimeUTC = result.StartTimeLocal = DateTime.MaxValue;
                result.StopTimeUTC = result.StopTimeLocal = DateTime.MinValue;

                result.Pass = false;

                retVal.Add(result);
            }

            return retVal;
        }

        /// <summary>
        /// Scans rows from currentRowIndex for a continuous run where Value is at or above the
        /// stage's ThresholdRating, recording start and stop from the first and last rows of the
        /// run. Once the run reaches the required duration, it marks the stage found and passed and
        /// recursively looks for the next stage from the same row. The first row below the
        /// threshold ends the scan, and Pass is returned.
        /// </summary>
        private bool EvaluateStage(List<StageResult> results, int currentStageIndex, ref int currentRowIndex, DataTable loggedDataTable)
        {
            // Column positions are resolved once by name; the historical data table must provide
            // Timestamp, TimestampUtc and Value.
            var timeStamp = loggedDataTable.Columns.IndexOf("Timestamp");
            var timeStampUtc = loggedDataTable.Columns.IndexOf("TimestampUtc");
            var value = loggedDataTable.Columns.IndexOf("Value");

            bool found = false;
            DateTime tempStartDateLocal = DateTime.MaxValue, tempStopDateLocal = DateTime.MinValue;
            DateTime tempStartDateUtc = DateTime.MaxValue, tempStopDateUtc = DateTime.MinValue;

            while (currentRowIndex < loggedDataTable.Rows.Count)
            {
                double tempValue = (double)loggedDataTable.Rows[currentRowIndex][value];

                // A row at or above the threshold extends the current run; only the first such row
                // sets the start.
                if (results[currentStageIndex].ThresholdRating <= tempValue)
                {
                    // Set start and stop dates
                    if (!found)
                    {
                        found = true;
                        tempStartDateLocal = (DateTime)loggedDataTable.Rows[currentRowIndex][timeStamp];
                        tempStartDateUtc = (DateTime)loggedDataTable.Rows[currentRowIndex][timeStampUtc];
                    }

                    tempStopDateLocal = (DateTime)loggedDataTable.Rows[currentRowIndex][timeStamp];
                    tempStopDateUtc = (DateTime)loggedDataTable.Rows[currentRowIndex][timeStampUtc];
                }
                else
                {
                    // A drop below the threshold ends this stage's run. The stage is found if the
                    // recorded start and stop form a valid span, and Pass remains true if the
                    // requirement was met earlier in the run.
                    results[currentStageIndex].StartTimeLocal = tempStartDateLocal;
                    results[currentStageIndex].StopTimeLocal = tempStopDateLocal;
                    results[currentStageIndex].StartTimeUTC = tempStartDateUtc;
                    results[currentStageIndex].StopTimeUTC = tempStopDateUtc;
                    results[currentStageIndex].LCLFound = TimeCalculations.IsValidTimeSpan(tempStartDateUtc, tempStopDateUtc);

                    return results[currentStageIndex].Pass;
                }

                TimeSpan runDuration = TimeCalculations.GetTimeSpan(tempStartDateUtc, tempStopDateUtc);

                // Checked on every qualifying row, so once the requirement is met the stored
                // interval keeps growing with the run until it ends.
                if (results[currentStageIndex].RequiredRunDuration <= runDuration)
                {
                    results[currentStageIndex].StartTimeLocal = tempStartDateLocal;
                    results[currentStageIndex].StopTimeLocal = tempStopDateLocal;
                    results[currentStageIndex].StartTimeUTC = tempStartDateUtc;
                    results[currentStageIndex].StopTimeUTC = tempStopDateUtc;
                    results[currentStageIndex].LCLFound = true;
                    results[currentStageIndex].Pass = true;

                    // The next stage starts searching at the current row, so consecutive stages
                    // can share the boundary row.
                    if ((currentStageIndex + 1) < results.Count)
                    {
                        // We essentially push this sequence and let the next stage run recursively in this loop
                        int tempCurrentRowIndex = currentRowIndex;
                        // A passing next stage ends the whole chain with true, and currentRowIndex
                        // is left wherever that deeper scan stopped.
                        if (EvaluateStage(results, currentStageIndex + 1, ref currentRowIndex, loggedDataTable))
                        {
                            return true;
                        }
                        else if (!results[currentStageIndex + 1].LCLFound)
                        {
                            // so we can resume looking at the previous data from the next row
                            currentRowIndex = tempCurrentRowIndex;
                        }
                    }
                }

                currentRowIndex = currentRowIndex + 1;
            }

            // Reached when the data runs out while the run is still open; the partial interval is
            // stored and judged the same way as when the run ends.
            results[currentStageIndex].StartTimeLocal = tempStartDateLocal;
            results[currentStageIndex].StopTimeLocal = tempStopDateLocal;
            results[currentStageIndex].StartTimeUTC = tempStartDateUtc;
            results[currentStageIndex].StopTimeUTC = tempStopDateUtc;
            results[currentStageIndex].LCLFound = TimeCalculations.IsValidTimeSpan(tempStartDateUtc, tempStopDateUtc);
            return results[currentStageIndex].Pass;

        }

        #region Unused code
        private void InitializeSampleArguments()
        {
            m_GeneratorID = 1;

            m_GeneratorStart = new DateTime(2007, 10, 2, 0, 0, 0);
            m_GeneratorStop = new DateTime(2007, 10, 3, 10, 0, 0);
        }
        #endregion


    }
}
