using System.Collections.Generic;


using ValreNex.Data;

using System.Linq;
using ValreNex.Reporting.View.Processor;
using ValreNex.Reporting.View;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
	/// <summary>
	/// Defines constants and column definitions of the GeneratorEngineDataDetailsViewProvider class.
	/// </summary>
	public class GeneratorEngineDataDetailsViewSchema : TableSchemaBase
	{

		#region Constant Members

		/// <summary>
		/// From [ReportViewAccess].[ReportView_EPSS_GeneratorEngineDataDetailsArguments_ToString].
		/// </summary>
		/// <remarks>
		/// These constants correlate to the return value of the schema-bound function <see
		/// cref="ReportView_EPSS_GeneratorEngineDataDetailsArguments_ToString"/>. Each constant defines the
		/// same value as that constant's database construct and describes the argument and its usage.
		/// </remarks>
		public const string
          TimestampUTCColumn = "TimestampUtc",
          TimestampColumn = "Timestamp",
            QuantityIdColumn = "QuantityID",
            QuantityNameColumn = "QuantityName",
			LoggedDataValueColumn = "Value",
            EngineDataMeasurementsConfiguredColumn = "EngineDataMeasurementsConfigured";     

		#endregion

		/// <summary>
		/// Gets the name of the table.
		/// </summary>
		/// <returns>The table name.</returns>
		public override string TableName
		{
			get
			{
				// The table name differs from the historical data schema even though both share
				// the TimestampUtc, Timestamp and Value column names.
				return "ReportView_EPSS_GeneratorEngineDataDetails";
			}
		}
		/// <summary>
		/// Gets the column list.
		/// </summary>
		/// <returns>The list of columns.</returns>
		protected override ColumnGenerator[] GetColumnList()
		{
			// QuantityID is generated as a double column, not an int, so consumers read IDs as
			// doubles. TimestampUTCColumn is not passed to the UTC generator, so code that looks
			// that column up by the constant depends on the generator naming it the same way.
			return new List<ColumnGenerator>()
			{
                new TimestampUtcColumnGenerator(),
                TimeProcessor.GetTimestampOutputColumnGenerator(TimestampColumn),
				new DoubleColumnGenerator(QuantityIdColumn),
				new StringColumnGenerator(QuantityNameColumn),
				new DoubleColumnGenerator(LoggedDataValueColumn),
                new ColumnGenerator( EngineDataMeasurementsConfiguredColumn, typeof(bool))
			}.ToArray();
		}
	}
}
