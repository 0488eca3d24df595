/*
 * Table schema for the exhaust-gas detail data. It is internal, and it reuses the inherited detail
 * columns.
 */
using ValreNex.Data;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    internal class GeneratorExhaustGasDataDetailsViewSchema : GeneratorDataDetailsViewSchema
    {
        #region ITableSchema Overrides

        public override string TableName
        {
            get { return "ReportView_EPSS_GeneratorExhaustGasDataDetails"; }
        }
        #endregion
    }
}
