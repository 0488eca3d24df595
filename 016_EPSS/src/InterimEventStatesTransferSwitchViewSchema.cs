using System.Collections.Generic;
using ValreNex.Data;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    /// <summary>
    /// This is the transfer switch variant of the interim event states schema. It adds the Test,
    /// Emergency and Normal state columns after the shared columns.
    /// </summary>
    public class InterimEventStatesTransferSwitchViewSchema : InterimEventStatesViewSchema
    {
        public const string TestColumn = "Test";
        public const string EmergencyColumn = "Emergency";
        public const string NormalColumn = "Normal";
        
        /// <summary>
        /// Adds the transfer switch two state columns.
        /// </summary>
        /// <param name="columnInfo">The column info.</param>
        protected override void AddLogicalTwoStateColumns(List<ColumnGenerator> columnInfo)
        {
            // These columns are appended last, in the order Test, Emergency, Normal.
            columnInfo.Add(new StringColumnGenerator(TestColumn));
            columnInfo.Add(new StringColumnGenerator(EmergencyColumn));
            columnInfo.Add(new StringColumnGenerator(NormalColumn));
        }

        /// <summary>
        /// Name of Table in Report View DB
        /// </summary>
        /// <value></value>
        public override string TableName
        {
            get
            {
                // This table is separate from the generator interim events table.
                return "ReportView_EPSS_InterimEventStatesTransferSwitch";
            }
        }
    }
}
