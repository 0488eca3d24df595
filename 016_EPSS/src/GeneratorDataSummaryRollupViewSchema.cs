using System.Collections.Generic;


using ValreNex.Data;

using System.Linq;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
	/// <summary>
	/// Defines constants and column definitions of the GeneratorDataSummaryRollupViewSchema class.
	/// </summary>
	public class GeneratorDataSummaryRollupViewSchema : TableSchemaBase
	{

		#region Constant Members

		/// <summary>
		/// From [ReportViewAccess].[ReportView_EPSS_GeneratorDataSummaryRollupArguments_ToString].
		/// </summary>
		/// <remarks>
		/// These constants correlate to the return value of the schema-bound function <see
		/// cref="ReportView_EPSS_GeneratorDataSummaryRollupArguments_ToString"/>. Each constant defines the
		/// same value as that constant's database construct and describes the argument and its usage.
		/// </remarks>
		public const string StageColumn = "Stage",
			QuantityColumn = "Quantity",
			MinColumn = "Min",
			AvgColumn = "Avg",
			MaxColumn = "Max",
			UnitsColumn = "Units",
			LCLFoundColumn = "LCLFound",
			LCLTestMeasurementsConfiguredColumn = "LCLTestMeasurementsConfigured";

		#endregion

		/// <summary>
		/// Gets the name of the table.
		/// </summary>
		/// <returns>The table name.</returns>
		public override string TableName
		{
			get
			{
				// This matches the Name of GeneratorDataSummaryRollupViewProvider, which links the
				// provider to this schema.
				return "ReportView_EPSS_GeneratorDataSummaryRollup";
			}
		}
		/// <summary>
		/// Gets the column list.
		/// </summary>
		/// <returns>The list of columns.</returns>
		protected override ColumnGenerator[] GetColumnList()
		{
			// The types here must accept the values the provider writes. Stage takes an int, the
			// two LCL flags take bools, and Min, Avg and Max take doubles: 0d from
			// InsertNotConfiguredRow, or the aggregated value or DBNull from InsertData.
			return new List<ColumnGenerator>()
			{
				new ColumnGenerator(StageColumn, typeof (int)),
				new StringColumnGenerator(QuantityColumn),
				new DoubleColumnGenerator(MinColumn),
				new DoubleColumnGenerator(AvgColumn),
				new DoubleColumnGenerator(MaxColumn),
				new StringColumnGenerator(UnitsColumn),
				new ColumnGenerator(LCLFoundColumn, typeof (bool)),
                new ColumnGenerator(LCLTestMeasurementsConfiguredColumn, typeof (bool))
			}.ToArray();
		}
	}
}
