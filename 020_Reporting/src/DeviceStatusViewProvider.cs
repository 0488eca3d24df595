/*
 * Produces the device status report view. GetData fetches rows from a stored procedure into a
 * table shaped by DeviceStatusSchema. It then rewrites the site status text in place before
 * returning the table. The view takes no arguments, so GetArgumentNames returns an empty array and
 * deserialization does nothing. The provider is exported for composition as a view provider and
 * also exposes a feature identifier.
 */
using System.ComponentModel.Composition;
using System.Data;
using ValreNex.Data;
using ValreNex.Reporting.Common;
using ValreNex.Reporting.Processor;
using ValreNex.Reporting.View.Platform;

namespace ValreNex.Reporting.View.Provider
{
    [Export(typeof(IViewProvider))]
    public class DeviceStatusViewProvider : ViewProviderBase, ILicensableFeature
    {
        private readonly DeviceStatusSchema m_TableSchema = new DeviceStatusSchema();

        public DeviceStatusViewProvider()
        {
        }

        protected override ITableSchema TableSchema
        {
            get { return m_TableSchema; }
        }

        protected override void DeserializeViewArgument(ArgumentEnvelope argument)
        {
        }

        protected override DataTable GetData()
        {
            // The fetch comes before the rewrite, and ProcessData changes this same table object,
            // so the returned table holds the rewritten values.
            DataTable data = GetRawData();
            ProcessData(data);
            return data;
        }

        public override string[] GetArgumentNames()
        {
            return new string[0];
        }

        protected override PlatformDataAccess GetPlatformDataAccessInstance()
        {
            return PlatformDataAccessFactory.GetInstance();
        }

        public override string Name
        {
            get { return "ReportView_DeviceStatus"; }
        }

        #region private methods


        private DataTable GetRawData()
        {
            // Sends a database null as the only procedure parameter, @DeviceIDs.
            ParameterCollection parameters = new ParameterCollection(new System.Data.SqlClient.SqlParameter("@DeviceIDs", System.DBNull.Value));
            DataTable result = GetSampleDataTable();

            // The empty schema-shaped table is passed with the "Configuration" target and the
            // procedure name, and the table that comes back is what the view uses.
            DataTable data = DataAccess.ExecuteTableProcedure("Configuration", "dbo.spDAL_GetDeviceStatus", parameters, result);
            return data;
        }

        private void ProcessData(DataTable data)
        {
            // A null or empty result is returned untouched, and no processor runs.
            if (data != null && data.Rows != null && data.Rows.Count > 0)
            {

                // Finds the status column by name rather than by position.
                int statusIndex = data.Columns.IndexOf(DeviceStatusSchema.DeviceSiteStatusColumn);

                Processor.SearchReplaceProcessor srProcessor = new Processor.SearchReplaceProcessor();
                srProcessor.SearchReplaceColumnIndex = statusIndex;
                srProcessor.AddSearchReplacePair("Port Blocked", "Site Blocked");
                srProcessor.AddSearchReplacePair("Port Available", "Site Available");

                // IsAbortRequested is passed as the halt check used while rows are processed.
                DataProcessor processor = new DataProcessor(new HaltDataProcessingDelegate(this.IsAbortRequested));
                processor.ProcessRows(data, srProcessor);
            }


        }

        #endregion


        public string FeatureId
        {
            get { return "IE7_System_Configuration"; }
        }
    }
}
