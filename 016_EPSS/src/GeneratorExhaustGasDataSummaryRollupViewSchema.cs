/*
 * Table schema for the exhaust-gas summary rollup, carrying the same table name as that provider's
 * Name.
 */
using ValreNex.Data;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    public class GeneratorExhaustGasDataSummaryRollupViewSchema : GeneratorDataSummaryRollupViewSchema
    {
        #region ITableSchema Overrides

        public override string TableName
        {
            get { return "ReportView_EPSS_GeneratorExhaustDataSummaryRollup"; }
        }
        #endregion
    }
}
