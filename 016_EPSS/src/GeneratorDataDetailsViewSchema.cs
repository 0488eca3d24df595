using ValreNex.Data;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
	/// <summary>
	/// Defines constants and column definitions of the GeneratorDataDetailsViewSchema class.
	/// </summary>
	public class GeneratorDataDetailsViewSchema : GeneratorDataViewSchema
	{
		/// <summary>
		/// Gets the name of the table.
		/// </summary>
		/// <returns>The table name.</returns>
		public override string TableName
		{
			get
			{
				return "ReportView_EPSS_GeneratorDataDetails";
			}
		}
		/// <summary>
		/// Gets the column list.
		/// </summary>
		/// <returns>The list of columns.</returns>
		protected override ColumnGenerator[] GetColumnList()
		{
            // The columns come unchanged from GeneratorDataViewSchema; this schema only supplies
            // its own table name.
            return base.GetColumnList();
            
		}
	}
}
