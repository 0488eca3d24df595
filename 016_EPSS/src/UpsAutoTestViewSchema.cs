using System.Collections.Generic;
using System.Linq;
using ValreNex.Data;
using ValreNex.Reporting.View;
using ValreNex.Reporting.View.Processor;
using ValreNex.Reporting.View.Provider;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    /// <summary>Defines the schema for the UPS Auto-Test View.</summary>
    public class UpsAutoTestViewSchema : AlarmHistorySchema
    {
        /// <summary>Defines the name of the test end timestamp UTC column.</summary>
        public const string TestEndTimestampUtcColumn = "TestEndTimestampUtc";
        /// <summary>Defines the name of the test end timestamp column.</summary>
        public const string TestEndTimestampColumn = "TestEndTimestamp";
        /// <summary>Defines the name of the test end fraction of a second column.</summary>
        public const string TestEndFractionOfASecondColumn = "TestEndFractionOfASecond";
        /// <summary>Defines the name of the auto test result column.</summary>
        public const string AutoTestResultColumn = "AutoTestResult";
        /// <summary>Defines the name of the UPS group ID column.</summary>
        public const string UpsGroupIdColumn = "UpsGroupId";
        /// <summary>Defines the name of the UPS group name column.</summary>
        public const string UpsGroupNameColumn = "UpsGroupName";

        /// <summary>Gets the list of column generators for this schema.</summary>
        /// <returns>The array of <see cref="ColumnGenerator"/> containing the columns for this schema.</returns>
        protected override ColumnGenerator[] GetColumnList()
        {
            // Base alarm history columns come first in the returned array, and the auto-test
            // columns are appended after them. ToList copies into a new list, so the array from
            // the base class is not modified.
            List<ColumnGenerator> columns = base.GetColumnList().ToList();
            // The test end time takes three columns: a UTC timestamp, an output timestamp built by
            // TimeProcessor, and the fraction of a second as a float.
            columns.Add(new TimestampUtcColumnGenerator(TestEndTimestampUtcColumn));
            columns.Add(TimeProcessor.GetTimestampOutputColumnGenerator(TestEndTimestampColumn));
            columns.Add(new FloatColumnGenerator(TestEndFractionOfASecondColumn));
            columns.Add(new StringColumnGenerator(AutoTestResultColumn));
            // The group ID is stored as a string column, not a numeric one.
            columns.Add(new StringColumnGenerator(UpsGroupIdColumn));
            columns.Add(new StringColumnGenerator(UpsGroupNameColumn));
            return columns.ToArray();
        }

        /// <summary>Gets the name of this data table schema.</summary>
        public override string TableName { get { return "ReportView_EPSS_UPS_AutoTest"; } }
    }
}
