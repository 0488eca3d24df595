/*
 * Produces the electrical chart summary for the generator chosen by the base class's
 * m_GeneratorID. It loads the generator, takes the chartable measurements from its electrical map,
 * and hands them to the inherited GetData overload with an evaluation value chosen from the
 * generator's configuration. If the generator exists but has no chartable measurements, it posts a
 * warning and returns the empty sample table.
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

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    [Export(typeof(IViewProvider))]
    public class GeneratorElectricalChartSummaryViewProvider : GeneratorChartSummaryViewProvider
    {
        #region ViewProviderBase Overrides

        public override String Name
        {
            get { return "ReportView_EPSS_GeneratorElectricalChartSummary"; }
        }

        protected override DataTable GetData()
        {
            // Starts as the sample table, so a missing generator or an empty measurement list
            // returns it unchanged.
            DataTable dt = this.GetSampleDataTable();
            ReportBusinessLogic businessLogic = new ReportBusinessLogic(new EPSSConfigurationDataAccess());
            Generator generator = businessLogic.GetGenerator(this.m_GeneratorID);
            if (generator != null)
            {
                List<LogicalMeasurement> chartableLogicalMeasurements = generator.ElectricalMeasurementMap.ChartableMeasurements;

                if (chartableLogicalMeasurements.Count > 0)
                {
                    // Passes 3 when the configured evaluation method is Snapshot and 1 for any
                    // other method.
                    int evalMethod = (generator.GeneratorEvaluationConfiguration.GeneratorEvaluationMethod == GeneratorEvalutionMethod.Snapshot) ? 3 : 1;
                    dt = GetData(chartableLogicalMeasurements, evalMethod, false);
                }
                else
                {
                    string message = string.Format("The generator {0} has no chartable electrical logical measurements associated with it.",
                                                            generator.LogicalSourceName);
                    // The first argument is a message key that tells this configuration warning
                    // apart from the others.
                    PostMessage(new ViewMessageHandlerArgs("GenElecLogicalMeasChartConfig",
                                                           message,
                                                           "Warning"));
                }
            }
            return dt;
        }
        #endregion
    }
}
