/*
 * Describes the seven-column table filled by the group summary provider: device ID, name and
 * description, group ID and name, and two Boolean flags for exclusion and device type. TableName
 * returns the same string as the provider's Name.
 */
using System.Collections.Generic;
using ValreNex.Reporting.View;
using ValreNex.Data;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    /// <summary>
    /// Provides the view schema associated with the EPSS group summary report.
    /// </summary>
    public class LogicalGroupSummaryViewSchema : TableSchemaBase
    {
        /// <summary>
        /// The provider writes rows using these constants, so renaming one here changes both the
        /// column and the row writes.
        /// </summary>
        public const string LogicalDeviceIDColumn = "LogicalDeviceID";
        public const string LogicalDeviceNameColumn = "LogicalDeviceName";
        public const string LogicalDeviceDescription = "LogicalDeviceDescription"; 
        public const string LogicalGroupIDColumn ="LogicalGroupID";
        public const string LogicalGroupNameColumn ="LogicalGroupName";
        public const string IsExcludedFromGroup ="IsExcludedFromGroup";
        public const string IsGenerator = "IsGenerator";

        /// <summary>
        /// The name of the table.
        /// </summary>
        override public string TableName
        {
            get
            {
                return "ReportView_LogicalGroupSummary";
            }
        }

        protected override ColumnGenerator[] GetColumnList()
        {
            // IDs are Int32, names and the description are strings, and the two flags are Boolean.
            // The order of this list sets the column order.
            return new List<ColumnGenerator>
            {
                new ColumnGenerator( LogicalDeviceIDColumn, typeof(System.Int32) ),
                new StringColumnGenerator( LogicalDeviceNameColumn ),
                new StringColumnGenerator( LogicalDeviceDescription ),
                new ColumnGenerator( LogicalGroupIDColumn, typeof(System.Int32) ),
                new StringColumnGenerator( LogicalGroupNameColumn ),
                new ColumnGenerator( IsExcludedFromGroup, typeof(System.Boolean) ),
                new ColumnGenerator( IsGenerator, typeof(System.Boolean) )


            }.ToArray();
        }

    }
}
