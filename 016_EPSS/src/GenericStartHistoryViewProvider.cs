namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    #region Using
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Data;
    using System.Data.SqlClient;

    using ValreNex.Data;
    using ValreNex.Reporting.View;
    using ValreNex.Reporting.View.Platform;

    using JaldeMex.Power.Solutions.EPSS.Configuration.Business;
    using JaldeMex.Power.Solutions.EPSS.Configuration.DataAccess;
    using JaldeMex.Power.Solutions.EPSS.View.Argument;
    using JaldeMex.Power.Solutions.EPSS.View.Definition;
    #endregion

    /// <summary>
    /// Provider for Generic Start History
    /// </summary>
    [Export(typeof(IViewProvider))]
    public class GenericStartHistoryViewProvider : EPSSViewProviderBase
    {
        #region Protected Data Members
        /// <summary>
        /// String representing view name.
        /// </summary>
        private const string ViewName = "ReportView_EPSS_GenericStartHistory";
		/// <summary>
		/// Source ID argument value
		/// </summary>
		private int SourceID;

		/// <summary>
		/// Measurement ID argument value
		/// </summary>
        private int MeasurementID;
        #endregion

        /// <summary>
        /// Gets the name of the view.
        /// This is the name of the report view and must match the report view name.
        /// </summary>
        public override string Name
        { 
            get
            {
                return ViewName;
            }
        }
        /// <summary>
        /// Gets the arguments names for this report view.
        /// </summary>
        /// <returns>This is an array of arguments.</returns>
		public override string[] GetArgumentNames()
        {
            // These match the cases in DeserializeViewArgument. An argument that never arrives
            // leaves its field at 0.
            return new string[] { "SourceID", "MeasurementID" };
        }
        /// <summary>
        /// Gets the data for the data set.
        /// </summary>
        /// <returns>This is a data table.</returns>
        protected override DataTable GetData()
        {
            //Initialize Data
            DataTable dataTable = this.GetSampleDataTable();

            //Initialize data access and business layers
            IDataAccess dataAccess = new EPSSConfigurationDataAccess();
            ReportBusinessLogic businessLogic = new ReportBusinessLogic(dataAccess);

            //Get start times
            var startWaveformInfo = dataAccess.GetAllStartWaveformInfo(SourceID, MeasurementID);

            // There is no group lookup or exclusion here: every start for the source and
            // measurement becomes a row.
            foreach (KeyValuePair<string, DateTime> myKVP in startWaveformInfo)
            {
                DataRow dataRow = dataTable.NewRow();
                dataRow["GeneratorStartIds"] = myKVP.Key;
                // The source id fills LogicalSourceId, and no name is available, so
                // LogicalSourceName is empty.
                dataRow["LogicalSourceId"] = SourceID;
                dataRow["LogicalSourceName"] = string.Empty;
                // This uses the machine's local zone instead of a group zone, with no zone suffix.
                // ToLocalTime treats an Unspecified value as UTC. The Timestamp column keeps the
                // raw value.
                DateTime localTimestamp = myKVP.Value.ToLocalTime();
                dataRow["DisplayName"] = string.Format("{0} {1}", localTimestamp.ToLongDateString(), localTimestamp.ToShortTimeString());
                dataRow["Timestamp"] = myKVP.Value;
                dataTable.Rows.Add(dataRow);
            }

            // This runs once, after all rows are added, and marks them Unchanged.
            dataTable.AcceptChanges();

            return dataTable;
        }
        /// <summary>
        ///  This method gets an instance of the platform data access
        /// </summary>
        /// <returns>This is an instance of a platform data access class.</returns>
        protected override PlatformDataAccess GetPlatformDataAccessInstance()
        {
            return (PlatformDataAccessFactory.GetInstance());
        }
        /// <summary>
        /// Deserializes the view argument.
        /// </summary>
        /// <param name="argument">The argument.</param>
        protected override void DeserializeViewArgument(ArgumentEnvelope argument)
        {
            switch (argument.ArgumentName)
            {
                case "SourceID":
                    this.SourceID = this.Serializer.Deserialize<int>(argument.ArgumentData);
                    break;
                case "MeasurementID":
                    this.MeasurementID = this.Serializer.Deserialize<int>(argument.ArgumentData);
                    break;
            }
        }
        /// <summary>
        /// Gets the table schema.
        /// </summary>
        /// <value>
        /// The table schema.
        /// </value>
        protected override ITableSchema TableSchema
        {
            // This reuses the generator start-history columns under this view's own table name.
            get { return (new GenericStartHistoryViewSchema()); }
        }
    }
}
