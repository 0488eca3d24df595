/*
 * Builds the engine temperature chart summary report view. The exported provider looks up the
 * configured generator and, when it has chartable engine temperature measurements, lets the
 * inherited GetData overload build the table. Otherwise it posts a configuration warning and
 * returns the empty sample table. The schema class gives the same view name as its table name.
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
    using JaldeMex.Power.Solutions.EPSS.View.Processor;
    using JaldeMex.Power.Solutions.EPSS.View.Provider.Common;
    using JaldeMex.Power.Solutions.EPSS.View.Provider.Resources;

    /// <summary>
    /// The Export attribute lets MEF composition discover this provider as an IViewProvider.
    /// </summary>
    [Export(typeof(IViewProvider))]
    public class GeneratorEngineTemperatureChartSummaryViewProvider : GeneratorChartSummaryViewProvider
    {
        /// <summary>
        /// Matches the TableName returned by the schema class below.
        /// </summary>
        public override string Name
        {
            get { return "ReportView_EPSS_GeneratorEngineTempChartSummary"; }
        }

        #region Override Methods
        protected override DataTable GetData()
        {
            // Starting from the sample table means a table is returned even when the generator is
            // missing or nothing is chartable.
            DataTable data = base.GetSampleDataTable();
            ReportBusinessLogic rbl = new ReportBusinessLogic(new EPSSConfigurationDataAccess());
            // When no generator is found, no message is posted and the sample table is returned
            // unchanged.
            Generator generator = rbl.GetGenerator(m_GeneratorID);
            if (generator != null)
            {
                List<LogicalMeasurement> chartable = generator.EngineTemperatureMeasurementMap.ChartableMeasurements;
                if (chartable.Count > 0)
                {
                    // The table built by the base overload replaces the sample table; the
                    // arguments 4 and true are passed through as they are.
                    data = GetData(chartable, 4, true);
                }
                else
                {
                    string description = string.Format("The generator {0} has no chartable engine temperature logical measurements associated with it.",
                        generator.LogicalSourceName);
                    // The warning is posted, but the method still returns the empty sample table.
                    PostMessage(new ViewMessageHandlerArgs("GenEngineTemperatureLogicalMeasChartConfig", description, "Warning"));
                }
            }
            return data;
        }
        #endregion Override Methods
    }

    public class GeneratorEngineTemperatureChartSummaryViewSchema : GeneratorChartSummaryViewSchema
    {
        public override string TableName
        {
            get
            {
                return "ReportView_EPSS_GeneratorEngineTempChartSummary";
            }
        }
    }    
}
