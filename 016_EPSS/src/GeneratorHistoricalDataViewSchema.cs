using System.Collections.Generic;


using ValreNex.Data;

using System.Linq;
using ValreNex.Reporting.View.Processor;
using ValreNex.Reporting.View;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
	/// <summary>
	/// Defines constants and column definitions of the GeneratorHistoricalDataViewProvider class.
	/// </summary>
	public class GeneratorHistoricalDataViewSchema : TableSchemaBase
	{

		#region Constant Members

		/// <summary>
		/// From [ReportViewAccess].[ReportView_EPSS_GeneratorHistoricalDataArguments_ToString].
		/// </summary>
		/// <remarks>
		/// These constants correlate to the return value of the schema-bound function <see
		/// cref="ReportView_EPSS_GeneratorHistoricalDataArguments_ToString"/>. Each constant defines the
		/// same value as that constant's database construct and describes the argument and its usage.
		/// </remarks>
		public const string SourceIDColumn = "SourceId",
			MeasurementIDColumn = "MeasurementId",
			TimestampUTCColumn = "TimestampUtc",
            TimestampColumn = "Timestamp",
            LoggedDataValueColumn = "Value";

		#endregion

		/// <summary>
		/// Gets the name of the table.
		/// </summary>
		/// <returns>The table name.</returns>
		public override string TableName
		{
			get
			{
				// This table is produced by GeneratorHistoricalDataViewProvider and consumed by
				// the summary rollup provider.
				return "ReportView_EPSS_GeneratorHistoricalData";
			}
		}
		/// <summary>
		/// Gets the column list.
		/// </summary>
		/// <returns>The list of columns.</returns>
		protected override ColumnGenerator[] GetColumnList()
		{
			// The rollup provider finds SourceId and MeasurementId by the constants above and
			// passes their indexes to the aggregators. The aggregators themselves read Value and
			// TimestampUtc by name, so renaming any of these constants breaks the min, average and
			// max calculation.
			return new List<ColumnGenerator>()
			{
				new SourceIdColumnGenerator(),
				new MeasurementIdColumnGenerator(),
				new TimestampUtcColumnGenerator(),
				TimeProcessor.GetTimestampOutputColumnGenerator(TimestampColumn),
				new DoubleColumnGenerator(LoggedDataValueColumn)
			}.ToArray();
		}
	}
}
