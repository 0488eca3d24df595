/*
 * Table schema for the electrical chart summary, reusing the inherited columns under this
 * provider's table name.
 */
using ValreNex.Data;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    public class GeneratorElectricalChartSummaryViewSchema : GeneratorChartSummaryViewSchema
    {
        #region TableSchemaBase Overrides

        public override string TableName
        {
            get { return "ReportView_EPSS_GeneratorElectricalChartSummary"; }
        }

        #endregion
    }
}
