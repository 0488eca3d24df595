/*
 * Describes the logical group view table: TableName supplies the table's name, and GetColumnList
 * returns one column generator for each column-name constant below.
 */
using System.Collections.Generic;
using ValreNex.Data;
using System.Linq;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    public class LogicalGroupViewSchema : TableSchemaBase
    {
        public override string TableName
        {
            get { return "ReportView_LogicalGroup"; }
        }

        /// <summary>
        /// These public constants are also the column names. Code that reads or fills rows can
        /// index columns by the constant instead of repeating the string.
        /// </summary>
        public const string LogicalGroupIDColumn = "LogicalGroupID";
        public const string LogicalGroupNameColumn = "LogicalGroupName";
        public const string LogicalGroupTimezoneIdColumn = "LogicalGroupTimezoneId";
        public const string LogicalGroupTimezoneStandardNameColumn = "LogicalGroupTimezoneStandardName";
        public const string LogicalGroupTimezoneDisplayNameColumn = "LogicalGroupTimezoneDisplayName";

        /// <summary>
        /// The group ID column is typed int. The name column and the three time zone columns are
        /// built as string columns.
        /// </summary>
        protected override ColumnGenerator[] GetColumnList()
        {
            return new List<ColumnGenerator>
                {
                    new ColumnGenerator(LogicalGroupIDColumn, typeof(int)),
                    new StringColumnGenerator(LogicalGroupNameColumn),
                    new StringColumnGenerator(LogicalGroupTimezoneIdColumn),
                    new StringColumnGenerator(LogicalGroupTimezoneStandardNameColumn),
                    new StringColumnGenerator(LogicalGroupTimezoneDisplayNameColumn)
                }.ToArray();
        }
    }
}
