/*
 * Builds the exhaust-gas-temperature summary rollup for one generator, over one stage only. It
 * runs a longest-continuous-load search on that map using the generator's exhaust-gas criteria. It
 * then aggregates every aggregatable measurement over the window that was found, or over the full
 * report range when none was found. If no measurement is aggregatable, it inserts a not-configured
 * row and posts a warning.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;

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
    public class GeneratorExhaustGasDataSummaryRollupViewProvider : GeneratorDataSummaryRollupViewProvider
    {
        #region ViewProviderBase Overrides

        public override String Name
        {
            get { return "ReportView_EPSS_GeneratorExhaustDataSummaryRollup"; }
        }

        protected override DataTable GetData()
        {
            DataTable dt = this.GetSampleDataTable();
            ReportBusinessLogic businessLogic = new ReportBusinessLogic(new EPSSConfigurationDataAccess());
            Generator generator = businessLogic.GetGenerator(this.m_GeneratorID);

            if (generator != null)
            {
                double threshold = 0;
                TimeSpan duration = TimeSpan.Zero;
                // Each pass overwrites the threshold and duration, so only the last criterion
                // counts. An empty criteria list leaves threshold 0 and duration TimeSpan.Zero.
                foreach (JaldeMex.Power.Solutions.EPSS.Configuration.Business.Criteria c in generator.GeneratorEvaluationConfiguration.ExhaustGasTemperatureCriteria)
                {
                    threshold = c.Threshold;
                    duration = c.Duration;
                }

                // Use the last threshold and duration to find the LCL
                LongestContinuousLoadProcessor lclInfo = LongestContinuousLoadHelper.GetLCLProcessorInfo(generator.ExhaustGasTemperatureMeasurementMap, m_GeneratorStart, m_GeneratorStop, threshold, duration, this._RunInformation.SelectedTimeZone);

                // Calculate start and stop times
                DateTime stageStart = (lclInfo.LCLFound) ? lclInfo.LCLStartDateUTC : this.m_GeneratorStart;
                // When no continuous-load window is found, the stage spans the report's start and
                // stop.
                DateTime stageStop = (lclInfo.LCLFound) ? lclInfo.LCLStopDateUTC : this.m_GeneratorStop;

                List<LogicalMeasurement> lms = generator.ExhaustGasTemperatureMeasurementMap.AggregatableMeasurements;
                if (lms.Count > 0)
                {
                    foreach (LogicalMeasurement lm in lms)
                    {
                        // Every insert uses stage 1 and excludes points, and it records whether
                        // the window came from a found continuous load.
                        this.InsertData(dt, lm, generator, stageStart, stageStop, 1, lclInfo.LCLFound, DataPointExclusionMethod.Exclude);
                    }
                }
                else
                {
                    // This placeholder row means the table is not left empty when nothing is
                    // configured.
                    this.InsertNotConfiguredRow(dt);

                    string message = string.Format("The generator {0} has no aggregatable exhaust gas temperature logical measurements associated with it.",
                                              generator.LogicalSourceName);
                    PostMessage(new ViewMessageHandlerArgs("GenExhaustGasLogicalMeasAggregatableConfig",
                                                           message,
                                                           "Warning"));
                }
            }
            return dt;
        }
        #endregion
    }
}
