using System.Collections.Generic;
using ValreNex.Data;

namespace ValreNex.Reporting.View.Provider
{ 

    /// <summary>
    /// Name, StartTime and EndTime layout for the ShiftList argument description.
    /// ShiftListDescriptionViewProvider fills rows by position in this order.
    /// </summary>
    public class ShiftListDescriptionSchema : TableSchemaBase
    {
        #region constants

        //the naming is currently required to match what the legacy reports did
        //the base of the name should probably change, but I don't know what
        //would break
        public const string NameColumn = "Name";
        public const string StartTimeColumn = "StartTime";
        public const string EndTimeColumn = "EndTime";
        #endregion

        /// <summary>
        /// This TableName differs from the provider Name, ReportView_ShiftListArgumentDescription.
        /// </summary>
        public override string TableName
        {
            get
            {
                return "MultipleSources";
            }
        }

        protected override ColumnGenerator[] GetColumnList()
        {
            var columns = new List<ColumnGenerator>();
            columns.Add(new StringColumnGenerator(NameColumn));
            columns.Add(new StringColumnGenerator(StartTimeColumn));
            columns.Add(new StringColumnGenerator(EndTimeColumn));
      
            return columns.ToArray();
        }
    }
}
