using System.Collections.Generic;
using ValreNex.Data;

namespace ValreNex.Reporting.View.Provider
{ 

    /// <summary>
    /// DeviceID and DeviceName layout for the MultipleSources argument description.
    /// SourceListDescriptionViewProvider fills rows by position in this order.
    /// </summary>
    public class SourceListDescriptionSchema : TableSchemaBase
    {
        #region constants

        //the naming is currently required to match what the legacy reports did
        //the base of the name should probably change, but I don't know what
        //would break
        public const string SourceIdColumn = "DeviceID";
        public const string SourceNameColumn = "DeviceName";
        #endregion

        public override string TableName
        {
            get
            {
                return "ReportView_SourceListArgumentDescription";
            }
        }

        protected override ColumnGenerator[] GetColumnList()
        {
            var columns = new List<ColumnGenerator>();
            // The ID and name columns use the source-specific generators, not
            // StringColumnGenerator.
            columns.Add(new SourceIdColumnGenerator(SourceIdColumn));
            columns.Add(new SourceNameColumnGenerator(SourceNameColumn));
      
            return columns.ToArray();
        }
    }
}
