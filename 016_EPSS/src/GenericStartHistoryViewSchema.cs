namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    /// <summary>
    /// Generic Start History View Provider Schema
    /// </summary>
    public class GenericStartHistoryViewSchema : GeneratorStartHistoryViewSchema
    {
		/// <summary>
		/// Gets the name of the table.
		/// </summary>
        public override string TableName
        {
            // Only the table name differs; the columns are inherited unchanged.
            get { return "ReportView_EPSS_GenericStartHistory"; }
        }
    }
}
