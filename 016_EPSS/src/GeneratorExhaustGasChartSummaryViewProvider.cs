/*
 * Produces the exhaust-gas-temperature chart summary for the generator in m_GeneratorID. It passes
 * the chartable measurements of that map to the inherited GetData overload with fixed arguments 2
 * and true. It posts a warning when the map has none. A missing generator returns the sample table
 * with no message.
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
    public class GeneratorExhaustGasChartSummaryViewProvider : GeneratorChartSummaryViewProvider
    {
        #region ViewProviderBase Overrides

        public override String Name
        {
            get { return "ReportView_EPSS_GeneratorExhaustGasChartSummary"; }
        }

        protected override DataTable GetData()
        {
            DataTable dt = this.GetSampleDataTable();
            ReportBusinessLogic businessLogic = new ReportBusinessLogic(new EPSSConfigurationDataAccess());
            Generator generator = businessLogic.GetGenerator(this.m_GeneratorID);

            if (generator != null)
            {
                List<LogicalMeasurement> chartableLogicalMeasurements = generator.ExhaustGasTemperatureMeasurementMap.ChartableMeasurements;

                if (chartableLogicalMeasurements.Count > 0)
                {
                    // Unlike the electrical chart, the arguments here do not depend on the
                    // generator's evaluation configuration.
                    dt = GetData(chartableLogicalMeasurements, 2, true);
                }
                else
                {
                    string message = string.Format("The generator {0} has no chartable exhaust gas temperature logical measurements associated with it.",
                                                            generator.LogicalSourceName);
                    // The message key separates this exhaust-gas chart warning from the electrical
                    // one.
                    PostMessage(new ViewMessageHandlerArgs("GenExhaustGasLogicalMeasChartConfig",
                                                           message,
                                                           "Warning"));
                }
            }
            return dt;
        }
        #endregion
    }
}
