using ValreNex.Data;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    /// <summary>
    /// Same columns as GeneratorDataViewSchema. Only the table name differs.
    /// </summary>
    public class GeneratorChartSummaryViewSchema : GeneratorDataViewSchema
    {
        #region --- Properties ---

        public override string TableName
        {
            get { return "ReportView_EPSS_GeneratorChartSummary"; }
        }

        /// <summary>
        /// Returns all column definitions for the table
        /// </summary>
        /// <returns></returns>
        protected override ColumnGenerator[] GetColumnList()
        {
            // Just use the columns from GeneratorData
            return base.GetColumnList();
        }

        #endregion
    }
}
