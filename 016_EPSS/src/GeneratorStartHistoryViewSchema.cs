/*
 * Defines the five-column layout of the generator start history view, one row per start, which
 * GeneratorStartHistoryViewProvider fills. GenericStartHistoryViewSchema derives from this class
 * and overrides only TableName, so both start history views share these columns.
 */
namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    #region Using
    using System.Collections.Generic;
    using System.Linq;

    using ValreNex.Data;
    #endregion

    /// <summary>
    /// Generator Start History View Provider Schema
    /// </summary>
    public class GeneratorStartHistoryViewSchema : TableSchemaBase
    {
        #region Data Members
        /// <summary>
        /// Both start history providers set cells with literal strings equal to these values, so
        /// changing a value here needs the same change there.
        /// </summary>
        public const string GeneratorStartIdsColumn = "GeneratorStartIds";
        public const string LogicalSourceIdColumn = "LogicalSourceId";
        public const string LogicalSourceNameColumn = "LogicalSourceName";
        public const string DisplayNameColumn = "DisplayName";
        public const string TimestampColumn = "Timestamp";
        #endregion

        /// <summary>
        /// Gets the column list.
        /// </summary>
        /// <returns>This is an array of column generator.</returns>
        protected override ColumnGenerator[] GetColumnList()
        {
            List<ColumnGenerator> columns = new List<ColumnGenerator> 
            {
                new StringColumnGenerator(GeneratorStartIdsColumn), 
                new ColumnGenerator(LogicalSourceIdColumn, typeof(int)), 
                new StringColumnGenerator(LogicalSourceNameColumn),
                new StringColumnGenerator(DisplayNameColumn),
                new DateTimeColumnGenerator(TimestampColumn),
            };

            return columns.ToArray();
        }

        /// <summary>
        /// Gets the name of the table.
        /// </summary>
        public override string TableName
        {
            // Equals the Name that GeneratorStartHistoryViewProvider returns for its view.
            get { return ("ReportView_EPSS_GeneratorStartHistory"); }
        }
    }
}
