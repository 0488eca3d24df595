/*
 * Builds the engine temperature data summary rollup for one generator. GetData reads the engine
 * temperature threshold and duration from the generator's evaluation criteria and hands them to
 * the longest continuous load helper. That helper picks a time window. Each aggregatable
 * measurement is then inserted over that window, or over the full generator range when no window
 * was found. With no aggregatable measurements, a not-configured row and a warning are added
 * instead.
 */
namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Data;

    using ValreNex.Reporting.View;
    using ValreNex.Reporting.View.Platform;
    using ValreNex.Reporting.View.ViewArguments;

    using JaldeMex.Power.Solutions.EPSS.Configuration.Business;
    using JaldeMex.Power.Solutions.EPSS.Configuration.DataAccess;
    using JaldeMex.Power.Solutions.EPSS.View.Processor;
    using JaldeMex.Power.Solutions.EPSS.View.Provider.Common;
    using JaldeMex.Power.Solutions.EPSS.View.Provider.Resources;

    [Export(typeof(IViewProvider))]
    public class GeneratorEngineTemperatureDataSummaryRollupViewProvider : GeneratorDataSummaryRollupViewProvider
    {
        public override string Name
        {
            get { return "ReportView_EPSS_GeneratorEngineTempDataSummaryRollup"; }
        }

        #region Override Methods
        protected override DataTable GetData()
        {
            DataTable data = GetSampleDataTable();
            ReportBusinessLogic rbl = new ReportBusinessLogic(new EPSSConfigurationDataAccess());
            Generator generator = rbl.GetGenerator(m_GeneratorID);
            if (generator != null)
            {
                // These defaults reach the processor unchanged when the generator has no engine
                // temperature criteria.
                double threshold = 0;
                TimeSpan timeThreshold = TimeSpan.Zero;

                // Each pass overwrites both values, so with several criteria only the last one's
                // threshold and duration are used.
                foreach (Criteria criteria in generator.GeneratorEvaluationConfiguration.EngineTemperatureCriteria)
                {
                    threshold = criteria.Threshold;
                    timeThreshold = criteria.Duration;
                }

                // The processor searches the generator's start/stop range using the threshold, the
                // minimum duration and the run's selected time zone, and reports whether a
                // qualifying window exists.
                LongestContinuousLoadProcessor lclProcessor = LongestContinuousLoadHelper.GetLCLProcessorInfo(
                    generator.EngineTemperatureMeasurementMap, this.m_GeneratorStart, this.m_GeneratorStop, threshold, timeThreshold, this._RunInformation.SelectedTimeZone);

                // Fallback example: if no window is found, the rollup covers the whole
                // m_GeneratorStart to m_GeneratorStop range instead of a sub-window.
                DateTime lclStart = (lclProcessor.LCLFound ? lclProcessor.LCLStartDateUTC : this.m_GeneratorStart);
                DateTime lclStop = (lclProcessor.LCLFound ? lclProcessor.LCLStopDateUTC : this.m_GeneratorStop);

                List<LogicalMeasurement> aggregatables = generator.EngineTemperatureMeasurementMap.AggregatableMeasurements;

                if (aggregatables.Count > 0)
                {
                    foreach (LogicalMeasurement lm in aggregatables)
                    {
                        // Every measurement is aggregated over the same window, and LCLFound is
                        // forwarded so InsertData knows whether that window came from the
                        // processor or the fallback.
                        InsertData(data, lm, generator, lclStart, lclStop, 1, lclProcessor.LCLFound, default(DataPointExclusionMethod));
                    }
                }
                else
                {
                    // This view adds a not-configured row before warning, unlike the chart and
                    // details views, which leave the table empty.
                    InsertNotConfiguredRow(data);
                    string description = string.Format("The generator {0} has no aggregatable engine temperature logical measurements associated with it.",
                        generator.LogicalSourceName);
                    PostMessage(new ViewMessageHandlerArgs("GenEngineTemperatureLogicalMeasAggregatableConfig", description, "Warning"));
                }
            }

            return data;
        }
        #endregion Override Methods
    }
    
    public class GeneratorEngineTemperatureDataSummaryRollupViewSchema : GeneratorDataSummaryRollupViewSchema
    {
        public override string TableName
        {
            get
            {
                return "ReportView_EPSS_GeneratorEngineTempDataSummaryRollup";
            }
        }
    }
}
