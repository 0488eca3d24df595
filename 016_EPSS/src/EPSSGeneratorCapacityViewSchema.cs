using System.Collections.Generic;
using ValreNex.Data;
using JaldeMex.Power.Solutions.EPSS.View.Definition;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    /// <summary>
    /// Epss Generator Capacity View Schema
    /// </summary>
    public class EPSSGeneratorCapacityViewSchema : TableSchemaBase
    {
        /// <summary>
        /// Name of reportGroup Column
        /// </summary>
        public const string ReportGroupColumn = "ReportGroup";

        /// <summary>
        /// Name of Aggregation Group Column.
        /// </summary>
        public const string AggregationGroup = "AggregationPeriod";

        /// <summary>
        /// Name of timestamp column.
        /// </summary>
        public const string TimestampColumn = "Timestamp";

        /// <summary>
        /// Name of Id column.
        /// </summary>
        public const string IdColumn = "Id";

        /// <summary>
        /// Name of Name column.
        /// </summary>
        public const string NameColumn = "Name";

        /// <summary>
        /// Name of Ordinal Column.
        /// </summary>
        public const string OrdinalColumn = "Ordinal";

        /// <summary>
        /// Name of Value column
        /// </summary>
        public const string ValueColumn = "Value";

        /// <summary>
        /// Name of Type column
        /// </summary>
        public const string TypeColumn = "Type";

        /// <summary>
        /// Name of Priority Color
        /// </summary>
        public const string PriorityColor = "PriorityColor";

        /// <summary>
        /// Load type.
        /// </summary>
        public const string LoadType = "Load";

        /// <summary>
        /// Capacity type.
        /// </summary>
        public const string CapacityType = "Capacity";

        /// <summary>
        /// Group Capacity type.
        /// </summary>
        public const string GroupCapacityType = "GroupCapacity";

        /// <summary>
        /// Gets the name of the table that this schema describes. This name will
        /// serve as the column source name by default. 
        /// </summary>
        public override string TableName
        {
            // The table name is the view definition's name, the same value the provider returns as
            // its Name. It also serves as the default column source name for every column this
            // schema defines.
            get { return EPSSGeneratorCapacityViewDefinition.Name; }
        }

        /// <summary>
        /// Defines the columns that should be present in the data table.
        /// </summary>
        /// <returns>An array of column generators which define the columns and their metadata.</returns>
        protected override ValreNex.Data.ColumnGenerator[] GetColumnList()
        {
            // define the columns to include in the result set definition.
            return (new List<ColumnGenerator>
                        {
                            new DateTimeColumnGenerator(AggregationGroup),
                            new DateTimeColumnGenerator(TimestampColumn),
                            new StringColumnGenerator(ReportGroupColumn),
                            new ColumnGenerator(IdColumn, typeof(int)),
                            new StringColumnGenerator(NameColumn),
                            new DoubleColumnGenerator(OrdinalColumn),
                            new DoubleColumnGenerator(ValueColumn),
                            new StringColumnGenerator(TypeColumn),
                            new StringColumnGenerator(PriorityColor)
                        }).ToArray();
        }
    }
}
