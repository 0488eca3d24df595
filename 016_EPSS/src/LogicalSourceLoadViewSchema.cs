/*
 * Defines the columns of the load table that LogicalSourceLoadViewProvider fills through these
 * constants. The table name matches the AtsLoad provider's view name.
 */
using ValreNex.Data;
using System.Collections.Generic;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    /// <summary>
    /// Schema for the load of logical sources
    /// </summary>
    public class LogicalSourceLoadViewSchema : TableSchemaBase
    {
        #region Column Constants

        public const string ReportGroupColumn = "ReportGroup";

        public const string LogicalSourceNameColumn = "LogicalSourceName";

        public const string LogicalSourceIdColumn = "LogicalSourceId";

        public const string RatingColumn = "Rating";

        /// <summary>
        /// Holds the peak's time in summary rows and the day in detail rows. It is unset in no-data
        /// rows.
        /// </summary>
        public const string TimestampColumn = "Timestamp";

        /// <summary>
        /// The maximum logged value in summary rows, or the day's maximum in detail rows.
        /// </summary>
        public const string PeakLoadColumn = "PeakLoad";

        /// <summary>
        /// Stored as a fraction, not a percent. For example, 0.8 means 80 % of the rating. It is
        /// unset when the rating is zero or negative.
        /// </summary>
        public const string PeakLoadPercentageColumn = "PeakLoadPercentage";

        /// <summary>
        /// Rating minus peak, which is negative when the peak exceeds the rating.
        /// </summary>
        public const string AvailableCapacityColumn = "AvailableCapacity";

        /// <summary>
        /// (rating − peak) / rating. For example, a rating of 200 and a peak of 150 give 0.25.
        /// </summary>
        public const string AvailableCapacityPercentageColumn = "AvailableCapacityPercentage";

        public const string UnitColumn = "Unit";

        /// <summary>
        /// True only on rows built by CreateNoDataRow. Summary and detail rows set it to false.
        /// </summary>
        public const string NoDataForAtsColumn = "NoDataForAts";

        /// <summary>
        /// Set only on daily detail rows, from the IsFiller flag of each daily maximum.
        /// </summary>
        public const string FillerRowColumn = "FillerRowColumn";

        #endregion
        #region Overrides

        /// <summary>
        /// Gets the name of the table.
        /// </summary>
        public override string TableName
        {
            // Same string as AtsLoadViewProvider.Name.
            get { return "ReportView_EPSS_AtsLoad"; }
        }

        /// <summary>
        /// Get the list of column generators to create the Table
        /// </summary>
        protected override ColumnGenerator[] GetColumnList()
        {
            // Create a static list of named columns and types
            return new List<ColumnGenerator>()
            {
                new DateTimeColumnGenerator(TimestampColumn),
                new StringColumnGenerator(ReportGroupColumn),
                new StringColumnGenerator(LogicalSourceNameColumn),
                new ColumnGenerator(LogicalSourceIdColumn, typeof(int)),
                new DoubleColumnGenerator(RatingColumn),
                new DoubleColumnGenerator(PeakLoadColumn),
                new DoubleColumnGenerator(PeakLoadPercentageColumn),
                new DoubleColumnGenerator(AvailableCapacityColumn),
                new DoubleColumnGenerator(AvailableCapacityPercentageColumn),
                new StringColumnGenerator(UnitColumn),
                new ColumnGenerator(NoDataForAtsColumn, typeof(bool)),
                new ColumnGenerator(FillerRowColumn, typeof(bool))
            }.ToArray();
        }
    }
    #endregion
}
