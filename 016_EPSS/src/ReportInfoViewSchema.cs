/*
 * Defines the single-row report info table that ReportInfoViewProvider fills. It gives the table
 * name, the column-name constants, and typed columns for the run start and end, the group name,
 * three summary show flags and the serialized date range.
 */
using System.Collections.Generic;
using ValreNex.Data;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    public class ReportInfoViewSchema : TableSchemaBase
    {       
        public override string TableName
        {
            get { return "ReportView_EPSS_ReportInfo"; }
        }

        /// <summary>
        /// The provider writes row values by these names, so changing a constant's value changes
        /// the column name for every writer.
        /// </summary>
        public const string ReportStartColumn = "ReportStart";
        public const string ReportEndColumn = "ReportEnd";
        public const string ReportGroupNameColumn = "ReportGroupName";
        public const string ShowEventsSummaryColumn = "ShowEventsSummary";
        public const string ShowATSSummaryColumn = "ShowATSSummary";
        public const string ShowGeneratorSummaryColumn = "ShowGeneratorSummary";
        public const string SerializedDateRangeColumn = "SerializedDateRange";


        /// <summary>
        /// Written values must fit these types: DateTime for start and end, bool for the three show
        /// flags, and string for the group name and the serialized date range.
        /// </summary>
        protected override ColumnGenerator[] GetColumnList()
        {
            return new List<ColumnGenerator>
                       {
                           new DateTimeColumnGenerator(ReportStartColumn),
                           new DateTimeColumnGenerator(ReportEndColumn),
                           new StringColumnGenerator(ReportGroupNameColumn),
                           new ColumnGenerator(ShowEventsSummaryColumn, typeof(bool)),
                           new ColumnGenerator(ShowATSSummaryColumn, typeof(bool)),
                           new ColumnGenerator(ShowGeneratorSummaryColumn, typeof(bool)),
                           new StringColumnGenerator(SerializedDateRangeColumn)
                       }.ToArray();
        }

    }
}
