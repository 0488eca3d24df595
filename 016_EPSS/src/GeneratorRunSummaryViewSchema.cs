/*
 * Defines the table layout of the generator run summary report view: the class derives from
 * TableSchemaBase, gives the fixed table name "ReportView_EPSS_GeneratorRunSummary" and builds
 * fourteen columns from the public name constants. Exposing the names as constants lets other code
 * refer to these columns without repeating string literals.
 */
namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    #region Using
    using System.Collections.Generic;
    using System.Linq;

    using Framework.Common.Time;

    using ValreNex.Data;
    #endregion

    /// <summary>
    /// Generator Run Summary View Provider Schema
    /// </summary>
    internal class GeneratorRunSummaryViewSchema : TableSchemaBase
    {
        #region Data Members
        /// <summary>
        /// Each constant's value is the column name that GetColumnList passes to its generator, so
        /// changing a value renames that column in the built table.
        /// </summary>
        public const string EPSSGroupColumn = "EPSSGroup";
        public const string GeneratorIdColumn = "GeneratorId";
        public const string GeneratorNameColumn = "GeneratorName";
        public const string NameplateRatingColumn = "NameplateRating";
        public const string NameplateUnitColumn = "NameplateUnit";
        public const string RunStartColumn = "RunStart";
        public const string RunStopColumn = "RunStop";
        /// <summary>
        /// The serialized date range and the serialized start and stop values below are kept as
        /// plain string columns, next to the typed DateTime columns.
        /// </summary>
        public const string SerializedRunDateRangeColumn = "SerializedRunDateRange";
        public const string StartUtcColumn = "StartUtc";
        public const string StopUtcColumn = "StopUtc";
        public const string StartLocalColumn = "StartLocal";
        public const string StopLocalColumn = "StopLocal";
        public const string SerializedStartUtcColumn = "SerializedStartUtc";
        public const string SerializedStopUtcColumn = "SerializedStopUtc";
        #endregion

        /// <summary>
        /// Gets the name of the table.
        /// </summary>
        public override string TableName
        {
            get { return ("ReportView_EPSS_GeneratorRunSummary"); }
        }
        /// <summary>
        /// Gets the column list.
        /// </summary>
        /// <returns>This is an array of column generator.</returns>
        protected override ColumnGenerator[] GetColumnList()
        {
            // The list order sets the column order in the returned array; the GeneratorId and
            // NameplateRating columns are typed int, and the serialized values use ColumnGenerator
            // with typeof(string) instead of StringColumnGenerator.
            List<ColumnGenerator> columns = new List<ColumnGenerator> 
            {
                new StringColumnGenerator(EPSSGroupColumn),
                new ColumnGenerator(GeneratorIdColumn, typeof(int)),
                new StringColumnGenerator(GeneratorNameColumn), 
                new ColumnGenerator(NameplateRatingColumn, typeof(int)),
                new StringColumnGenerator(NameplateUnitColumn),
                new DateTimeColumnGenerator(RunStartColumn),
                new DateTimeColumnGenerator(RunStopColumn),
                new ColumnGenerator (SerializedRunDateRangeColumn, typeof(string)),
                new DateTimeColumnGenerator(StartUtcColumn),
                new DateTimeColumnGenerator(StopUtcColumn),
                new DateTimeColumnGenerator(StartLocalColumn),
                new DateTimeColumnGenerator(StopLocalColumn),
                new ColumnGenerator (SerializedStartUtcColumn, typeof(string)),
                new ColumnGenerator (SerializedStopUtcColumn, typeof(string)),
            };

            // Each call builds a new list and a new array.
            return columns.ToArray();
        }
    }
}
