/*
 * Defines the report table behind the logical group configuration summary: its table name and
 * twenty typed columns. Eight columns describe the generator or transfer switch that owns a
 * measurement, and twelve describe one configured measurement. The view provider reads and writes
 * rows through these column name constants, so renaming a constant renames the column wherever it
 * is used.
 */
using ValreNex.Data;
using System;
using System.Collections.Generic;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    /// <summary>
    /// EPSS View Schema
    /// </summary>
    public class LogicalGroupConfigurationSummaryViewSchema : TableSchemaBase
    {
        #region Property Attribute Constants

        // (RDLC name)

        public const string GroupNameColumn = "GroupNameColumn";
        /// <summary>
        /// Group-level columns hold the owning source's logical ID and name, a physical ID and
        /// name, its kind and a free-text description. The provider fills them from one shared
        /// eight-value array per source.
        /// </summary>
        public const string GroupLogicalSourceIDColumn = "GroupLogicalSourceIDColumn";
        public const string GroupLogicalSourceNameColumn = "GroupLogicalSourceNameColumn";
        public const string GroupPhysicalSourceIDColumn = "GroupPhysicalSourceIDColumn";
        public const string GroupPhysicalSourceNameColumn = "GroupPhysicalSourceNameColumn";
        public const string GroupSourceTypeColumn = "GroupSourceTypeColumn";
        public const string GroupSourceMetadaDescriptionColumn = "GroupSourceMetadaDescriptionColumn";
        /// <summary>
        /// Holds the measurement category of the row, such as Electrical or Status. It is the
        /// eighth and last value of the provider's shared array.
        /// </summary>
        public const string DataTypeColumn = "DataTypeColumn";

        /// <summary>
        /// Measurement-level columns are written one by one for each row. The physical name columns
        /// start empty and are filled only when the metadata lookup finds a match.
        /// </summary>
        public const string DataLogicalSourceIDColumn = "DataLogicalSourceIDColumn";
        public const string DataLogicalSourceNameColumn = "DataLogicalSourceNameColumn";
        public const string DataPhysicalSourceIDColumn = "DataPhysicalSourceIDColumn";
        public const string DataPhysicalSourceNameColumn = "DataPhysicalSourceNameColumn";
        public const string DataLogicalMeasurementIDColumn = "DataLogicalMeasurementIDColumn";
        public const string DataLogicalMeasurementNameColumn = "DataLogicalMeasurementNameColumn";
        public const string DataPhysicalMeasurementIDColumn = "DataPhysicalMeasurementIDColumn";
        public const string DataPhysicalMeasurementNameColumn = "DataPhysicalMeasurementNameColumn";
        /// <summary>
        /// Copied from the measurement's IsAggregatable, IsChartable and IsInterval flags, in that
        /// order.
        /// </summary>
        public const string UsedInAggregationColumn = "UsedInAggregationColumn";
        public const string UsedInChartsColumn = "UsedInChartsColumn";
        public const string UsedInDetailsColumn = "UsedInDetailsColumn";
        /// <summary>
        /// Starts at 0 and is replaced with the number of logged records found for the row's source
        /// and measurement pair in the report date range.
        /// </summary>
        public const string RecordCountColumn = "RecordCountColumn";

        /// <summary>
        /// Same identifier as the provider's Name, so the view and its table share one name.
        /// </summary>
        public override string TableName
        {
            get
            {
                return "ReportView_LogicalGroupConfigurationSummary";
            }
        }

        #endregion

        /// <summary>
        /// An array list of column names. Columns must be designated as
        /// either indexed columns or non-index columns within the GetColumnList
        /// </summary>
        protected override ColumnGenerator[] GetColumnList()
        {
            // Column order matters because the provider writes the first eight columns by position
            // through DataRow.ItemArray; the remaining columns are addressed by name. ID and count
            // columns are int, the three usage flags are bool, and all other columns are strings.
            var column_list = new List<ColumnGenerator>()
                                  {
                                      new StringColumnGenerator(GroupNameColumn),
                                      new ColumnGenerator(GroupLogicalSourceIDColumn, typeof(int)),
                                      new StringColumnGenerator(GroupLogicalSourceNameColumn),
                                      new ColumnGenerator(GroupPhysicalSourceIDColumn, typeof(int)),
                                      new StringColumnGenerator(GroupPhysicalSourceNameColumn),
                                      new StringColumnGenerator(GroupSourceTypeColumn),
                                      new StringColumnGenerator(GroupSourceMetadaDescriptionColumn),
                                      new StringColumnGenerator(DataTypeColumn),
                                      new ColumnGenerator(DataLogicalSourceIDColumn, typeof(int)),
                                      new StringColumnGenerator(DataLogicalSourceNameColumn),
                                      new ColumnGenerator(DataPhysicalSourceIDColumn, typeof(int)),
                                      new StringColumnGenerator(DataPhysicalSourceNameColumn),
                                      new ColumnGenerator(DataLogicalMeasurementIDColumn, typeof(int)),
                                      new StringColumnGenerator(DataLogicalMeasurementNameColumn),
                                      new ColumnGenerator(DataPhysicalMeasurementIDColumn, typeof(int)),
                                      new StringColumnGenerator(DataPhysicalMeasurementNameColumn),
                                      new ColumnGenerator(UsedInAggregationColumn, typeof(bool)),
                                      new ColumnGenerator(UsedInChartsColumn, typeof(bool)),
                                      new ColumnGenerator(UsedInDetailsColumn, typeof(bool)),
                                      new ColumnGenerator(RecordCountColumn, typeof(int))
                                  };
            return column_list.ToArray();
        }
    }
}
