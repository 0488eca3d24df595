using System.Collections.Generic;
using ValreNex.Data;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    /// <summary>
    /// InterimEventStatesGeneratorViewSchema
    /// </summary>
    public class InterimEventStatesGeneratorViewSchema : InterimEventStatesViewSchema
    {
        public const string StartingColumn = "Starting";
        public const string RunningColumn = "Running";
        public const string StoppedColumn = "Stopped";

        /// <summary>
        /// Adds the generator two state columns.
        /// </summary>
        /// <param name="columnInfo">The column info.</param>
        protected override void AddLogicalTwoStateColumns(List<ColumnGenerator> columnInfo)
        {
            // These three generator state columns come after the shared base columns, in the order
            // Starting, Running, Stopped.
            columnInfo.Add(new StringColumnGenerator(StartingColumn));
            columnInfo.Add(new StringColumnGenerator(RunningColumn));
            columnInfo.Add(new StringColumnGenerator(StoppedColumn));
        }

        /// <summary>
        /// Name of Table in Report View DB
        /// </summary>
        /// <value></value>
        public override string TableName
        {
            get
            {
                // This is the same string as InterimEventStatesGeneratorViewProvider.Name.
                return "ReportView_EPSS_InterimEventStatesGenerator";
            }
        }
    }
}
