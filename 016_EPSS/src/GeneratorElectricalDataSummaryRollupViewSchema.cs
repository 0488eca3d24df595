/*
 * Table schema for the electrical summary rollup, reusing the inherited rollup columns under this
 * provider's table name.
 */
using ValreNex.Data;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    public class GeneratorElectricalDataSummaryRollupViewSchema : GeneratorDataSummaryRollupViewSchema
    {
        #region ITableSchema Overrides

        public override string TableName
        {
            get { return "ReportView_EPSS_GeneratorElectricalDataSummaryRollup"; }
        }
        #endregion
    }
}
