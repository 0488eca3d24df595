/*
 * Defines the layout of the device status report table. The public constants name its columns, and
 * other code, such as the view provider's status rewrite, looks columns up by these names.
 * GetColumnList supplies the column generators in the order the columns take. Only the identifier
 * column is typed as an integer; every other column is built by a string column generator.
 */
using System.Collections.Generic;
using ValreNex.Data;

namespace ValreNex.Reporting.View.Provider
{
    public class DeviceStatusSchema : TableSchemaBase
    {
        #region Columns
        public const string DeviceIdColumn = "DeviceId";
        public const string DeviceNameColumn = "DeviceName";
        public const string DeviceDescriptionColumn = "DeviceDescription";
        public const string DeviceTypeColumn = "DeviceType";
        public const string DeviceAddressColumn = "DeviceAddress";
        public const string DeviceSiteColumn = "DeviceSite";
        public const string DeviceSiteStatusColumn = "DeviceSiteStatus";
        public const string DeviceEnabledColumn = "DeviceEnabled";
        public const string DeviceProtocolColumn = "DeviceProtocol";
        #endregion

        public override string TableName
        {
            get
            {
                // The same text as DeviceStatusViewProvider's Name.
                return "ReportView_DeviceStatus";
            }
        }

        protected override ColumnGenerator[] GetColumnList()
        {
            // The order of these Add calls sets each column's position in the generated table.
            List<ColumnGenerator> columns = new List<ColumnGenerator>();
            columns.Add(new ColumnGenerator(DeviceIdColumn, typeof(int)));
            columns.Add(new StringColumnGenerator(DeviceNameColumn));
            columns.Add(new StringColumnGenerator(DeviceDescriptionColumn));
            columns.Add(new StringColumnGenerator(DeviceTypeColumn));
            columns.Add(new StringColumnGenerator(DeviceAddressColumn));
            columns.Add(new StringColumnGenerator(DeviceSiteColumn));
            columns.Add(new StringColumnGenerator(DeviceSiteStatusColumn));
            columns.Add(new StringColumnGenerator(DeviceEnabledColumn));
            columns.Add(new StringColumnGenerator(DeviceProtocolColumn));

            return columns.ToArray();
        }
    }
}
