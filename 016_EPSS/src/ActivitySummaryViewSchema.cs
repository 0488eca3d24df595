using System;
using ValreNex.Data;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    /// <summary>
    /// Schema of the Activity Summary
    /// </summary>
    public class ActivitySummaryViewSchema : TableSchemaBase
    {
        #region Constants

        /// <summary>
        /// Constants are column names, so changing a value renames the column that consumers look
        /// up by the same string.
        /// </summary>
        public const string RunId = "RunId";

        public const string EpssGroupName = "EpssGroupName";

        public const string RunName = "RunName";

        public const string RunStartDate = "RunStartDate";

        public const string RunEndDate = "RunEndDate";

        public const string RunReason = "RunReason";

        /// <summary>
        /// Holds a bool; RequiredTestFrequency holds a TimeSpan rather than a count.
        /// </summary>
        public const string TestCriteriaMet = "TestCriteriaMet";

        public const string RequiredTestFrequency = "RequiredTestFrequency";

        #endregion

        #region Overrides
        /// <summary>
        /// Gets the name of the table.
        /// </summary>
        public override string TableName
        {
            // Table name for this schema; the columns below are added in the order of
            // GetColumnList, not the order of these constants.
            get { return "ReportView_EPSS_ActivitySummary"; }
        }

        /// <summary>
        /// Get the list of column generators to create the Table
        /// </summary>
        protected override ColumnGenerator[] GetColumnList()
        {
            // Create a static list of named columns and types
            return new ColumnGenerator[]
            {
               
                new StringColumnGenerator(EpssGroupName),
                new ColumnGenerator(RunId, typeof(int)),
                new StringColumnGenerator(RunName),
                new ColumnGenerator(RunStartDate, typeof(DateTime)),
                new ColumnGenerator(RunEndDate, typeof(DateTime)),
                new StringColumnGenerator(RunReason),
                new ColumnGenerator(TestCriteriaMet, typeof(bool)),
                new ColumnGenerator(RequiredTestFrequency, typeof(TimeSpan))                
            };
        }
        #endregion
    }
}
