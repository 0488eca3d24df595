/*
 * Builds the electrical summary rollup for one generator. It first runs the generator test summary
 * over the report range and keeps the longest-continuous-load rows whose test type ID is 1 or 3,
 * sorted by evaluation stage. It then walks those rows in order. Each row that passes the checks
 * inserts one aggregate per aggregatable electrical measurement for that stage's time window. A
 * found stage uses its own window. A not-found stage reuses the last window seen.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using System.Linq;

using ValreNex.Data;
using ValreNex.Reporting.View;
using ValreNex.Reporting.View.Provider;
using ValreNex.Reporting.View.Processor;
using ValreNex.Reporting.View.Platform;
using ValreNex.Reporting.View.ViewArguments;

using JaldeMex.Power.Solutions.EPSS.Configuration.Business;
using LogicalMeasurement = JaldeMex.Power.Solutions.EPSS.Configuration.Business.LogicalMeasurement;
using JaldeMex.Power.Solutions.EPSS.Configuration.DataAccess;
using JaldeMex.Power.Solutions.EPSS.View.Definition;
using JaldeMex.Power.Solutions.EPSS.View.Processor;
using JaldeMex.Power.Solutions.EPSS.View.Provider.Common;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    [Export(typeof(IViewProvider))]
    public class GeneratorElectricalDataSummaryRollupViewProvider : GeneratorDataSummaryRollupViewProvider
    {
        #region ViewProviderBase Overrides

        public override String Name
        {
            get { return "ReportView_EPSS_GeneratorElectricalDataSummaryRollup"; }
        }

        protected override DataTable GetData()
        {
            DataTable dt = this.GetSampleDataTable();
            ReportBusinessLogic businessLogic = new ReportBusinessLogic(new EPSSConfigurationDataAccess());
            Generator generator = businessLogic.GetGenerator(this.m_GeneratorID);

            if (generator != null)
            {
                // Run the Longest Continuous tests.
                GeneratorTestSummaryViewProvider gtsvp = new GeneratorTestSummaryViewProvider();
                // The test summary runs over the same generator, range and time zone as this
                // report, so stage windows fall inside the report range.
                DataTable lclTable = gtsvp.GetData(this.m_GeneratorID, this.m_GeneratorStart, this.m_GeneratorStop, this._RunInformation.SelectedTimeZone);
                string filter = string.Format("{0}={1} OR {0}={2}", LongestContinuousLoadSummaryViewSchema.LCLTestTypeIDColumn, 1, 3);
                string sort = string.Format("{0} ASC", LongestContinuousLoadSummaryViewSchema.LCLEvaluationStageColumn);
                DataRow[] rows = lclTable.Select(filter,sort);
                List<LogicalMeasurement> lms = generator.ElectricalMeasurementMap.AggregatableMeasurements;

                if (lms.Count > 0)
                {
                    // With measurements configured but no matching test rows, nothing is inserted
                    // and no message is posted.
                    if (rows != null && rows.Length > 0)
                    {
                        // The test type is read once from the first sorted row, the lowest stage.
                        // It then decides, for every later row, whether not-found stages still
                        // produce data.
                        int testEvalType = int.Parse(rows[0][LongestContinuousLoadSummaryViewSchema.LCLTestTypeIDColumn].ToString());

                        // Establish initial defaults
                        DateTime stageStart = this.m_GeneratorStart;
                        // These defaults cover the case where the first rows are not found: they
                        // fall back to the full report range as stage 1.
                        DateTime stageStop = this.m_GeneratorStop;
                        int stage = 1;
                        bool found = false;

                        // Determine the evaluation row to start at (last of the leading "found" LCL rows, or the first row)
                        int foundRow = 0;
                        // Leaves foundRow at the last row of the leading run of found rows. Found
                        // flags [true, true, false] give 1, [false, true] give 0, and all true
                        // gives the last index.
                        for (int i = 0; i < rows.Length; i++)
                        {
                            // bool.Parse throws FormatException if the cell text is not "True" or
                            // "False".
                            if (!bool.Parse(rows[i][LongestContinuousLoadSummaryViewSchema.LCLFoundColumn].ToString()))
                                break;
                            foundRow = i;
                        }

                        // Loop over all lcl rows
                        for (int row = 0; row < rows.Length; row++)
                        {
                            found = bool.Parse(rows[row][LongestContinuousLoadSummaryViewSchema.LCLFoundColumn].ToString());
                            if (found)
                            {
                                stageStart = DateTime.Parse(rows[row][LongestContinuousLoadSummaryViewSchema.LCLTestStartDateUTCColumn].ToString());
                                stageStop = DateTime.Parse(rows[row][LongestContinuousLoadSummaryViewSchema.LCLTestStopDateUTCColumn].ToString());
                                stage = int.Parse(rows[row][LongestContinuousLoadSummaryViewSchema.LCLEvaluationStageColumn].ToString());
                            }
                            // A found row always inserts. A not-found row inserts only when the
                            // test type is 1, and it uses the previous found row's window and
                            // stage with found set to false.
                            if (found || (!found && testEvalType == 1))
                            {

                                // Only the row at foundRow aggregates with points excluded. Every
                                // other inserted row uses substitution.
                                ValreNex.Reporting.View.Platform.DataPointExclusionMethod exclusionMethod = ((row == foundRow) ? DataPointExclusionMethod.Exclude : DataPointExclusionMethod.Substitute);
                                foreach (LogicalMeasurement lm in lms)
                                {
                                    this.InsertData(dt, lm, generator, stageStart, stageStop, stage, found, exclusionMethod);
                                }
                            }
                        }
                    }
                }
                else
                {
                    string message = string.Format("The generator {0} has no aggregatable electrical logical measurements associated with it.",
                                                         generator.LogicalSourceName);
                    PostMessage(new ViewMessageHandlerArgs("GenElecLogicalMeasAggregatableConfig",
                                                           message,
                                                           "Warning"));
				}
            }
            return dt;
        }
        #endregion
    }
}
