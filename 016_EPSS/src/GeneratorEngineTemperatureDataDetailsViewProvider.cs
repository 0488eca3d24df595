/*
 * Builds the engine temperature data details report view for one generator. GetData looks up the
 * generator from m_GeneratorID and lets GetGeneratorDataDetails fill the sample table from its
 * interval engine temperature measurements. A missing generator or an empty interval list each
 * post a separate warning, and the empty table is returned. The schema class gives the view name
 * as its table name.
 */
namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Data;

    using ValreNex.Reporting.View;
    using ValreNex.Reporting.View.Platform;
    using ValreNex.Reporting.View.ViewArguments;

    using JaldeMex.Power.Solutions.EPSS.Configuration.Business;
    using JaldeMex.Power.Solutions.EPSS.Configuration.DataAccess;
    using JaldeMex.Power.Solutions.EPSS.View.Argument;
    using JaldeMex.Power.Solutions.EPSS.View.Processor;
    using JaldeMex.Power.Solutions.EPSS.View.Provider.Common;
    using JaldeMex.Power.Solutions.EPSS.View.Provider.Resources;

    [Export(typeof(IViewProvider))]
    public class GeneratorEngineTemperatureDataDetailsViewProvider : GeneratorDataDetailsViewProvider
    { 
        public override string Name
        {
            get { return "ReportView_EPSS_GeneratorEngineTempDataDetails"; }
        }

        #region Protected Methods
        protected override DataTable GetData()
        {
            // GetGeneratorDataDetails fills this table in place, so the same instance is returned
            // on every path.
            DataTable data = GetSampleDataTable();
            ReportBusinessLogic rbl = new ReportBusinessLogic(new EPSSConfigurationDataAccess());
            Generator generator = rbl.GetGenerator(m_GeneratorID);
            if (generator != null)
            {
                // This view reads interval measurements, not the chartable or aggregatable lists
                // used by the sibling views.
                List<LogicalMeasurement> intervalMeasurements = generator.EngineTemperatureMeasurementMap.IntervalMeasurements;
                if (intervalMeasurements.Count > 0)
                {
                    // The generator is passed as well, so the helper can read generator-level
                    // settings while it adds rows for each measurement.
                    GetGeneratorDataDetails(generator, data, intervalMeasurements);
                }
                else
                {
                    // The message names the generator by LogicalSourceName, so the user can find
                    // which configuration lacks interval measurements.
                    string description = string.Format("The generator {0} has no interval engine temperature logical measurements associated with it.",
                        generator.LogicalSourceName);
                    PostMessage(new ViewMessageHandlerArgs("GenEngineTemperatureLogicalMeasIntervalConfig", description, "Warning"));
                }
            }
            else
            {
                // Unlike the chart summary provider, an unknown generator ID here produces a
                // warning that includes the ID itself.
                string description = string.Format("The generator with ID {0} could not be found.", m_GeneratorID);
                PostMessage(new ViewMessageHandlerArgs("GeneratorConfiguration", description, "Warning"));
            }

            return data;
        }
        #endregion Protected Methods
    }

    public class GeneratorEngineTemperatureDataDetailsViewSchema : GeneratorDataDetailsViewSchema
    {
        public override string TableName
        {
            get
            {
                return "ReportView_EPSS_GeneratorEngineTempDataDetails";
            }
        }        
    }
}
