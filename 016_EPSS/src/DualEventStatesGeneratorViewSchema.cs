namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    /// <summary>
    /// EPSS Dual Event State Generator View Schema
    /// </summary>
    public class DualEventStatesGeneratorViewSchema : DualEventStatesViewSchema
    {        
        /// <summary>
        /// Only the table name is overridden; the columns come from DualEventStatesViewSchema.
        /// </summary>
        public override string TableName
        {
            get
            {
                return "ReportView_EPSS_DualEventStatesGenerator";
            }
        }
    }
}
