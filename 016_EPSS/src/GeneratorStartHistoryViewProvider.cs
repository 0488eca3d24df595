namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    #region Using
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;

    using Framework.Common.Time;

    using ValreNex.Data;
    using ValreNex.Reporting.View;
    using ValreNex.Reporting.View.Platform;

    using JaldeMex.Power.Solutions.EPSS.Configuration.Business;
    using JaldeMex.Power.Solutions.EPSS.Configuration.DataAccess;
    using JaldeMex.Power.Solutions.EPSS.View.Argument;
    using JaldeMex.Power.Solutions.EPSS.View.Definition;
    #endregion

    /// <summary>
    /// Provider for Generator Start History
    /// </summary>
    [Export(typeof(IViewProvider))]
    public class GeneratorStartHistoryViewProvider : EPSSViewProviderBase
    {
        #region Protected Data Members
        /// <summary>
        /// The logical group argument
        /// </summary>
        private LogicalGroupArgument _LogicalGroupArgument = null;
        #endregion

        /// <summary>
        /// Gets the name of the view.
        /// This is the name of the report view and must match the report view name.
        /// </summary>
        public override string Name
        { 
            get
            {
                return ("ReportView_EPSS_GeneratorStartHistory");
            }
        }
        /// <summary>
        /// Gets the arguments names for this report view.
        /// </summary>
        /// <returns>This is an array of arguments.</returns>
		public override string[] GetArgumentNames()
        {
            // Argument names come from the view definition. DeserializeViewArgument acts only on
            // "LogicalGroupIdArgument".
            return(GeneratorStartHistoryViewDefinition.GetArgumentNames());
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
            // _LogicalGroupArgument is set only in DeserializeViewArgument, so that argument must
            // be deserialized before GetData runs.
            var myGroup = businessLogic.GetGroup(_LogicalGroupArgument.LogicalGroupId);

            // If no group is found, the empty sample table is returned.
            if (myGroup != null)
            {
                foreach (Generator myGen in myGroup.Generators)
                {
                    //Skip excluded generators and find the PeakSample measurement
                    if (!_LogicalGroupArgument.ExcludedGeneratorIds.Contains(myGen.LogicalSourceID) && myGen.SupportBatteryHealth)
                    {
                        // Entry 0 of the battery health map is taken as the peak sample
                        // measurement. A generator that reaches this line must have at least one
                        // entry.
                        LogicalMeasurement peakSampleMeasurement = myGen.BatteryHealthMeasurementMap[0];

                        //Get start times
                        var startWaveformInfo = dataAccess.GetAllStartWaveformInfo(peakSampleMeasurement.SourceID, (int)peakSampleMeasurement.MeasurementID);

                        // One row per start: the key is the start id and the value is its
                        // timestamp.
                        foreach (KeyValuePair<string, DateTime> myKVP in startWaveformInfo)
                        {
                            DataRow dataRow = dataTable.NewRow();
                            dataRow["GeneratorStartIds"] = myKVP.Key;
                            dataRow["LogicalSourceId"] = myGen.LogicalSourceID;
                            dataRow["LogicalSourceName"] = myGen.LogicalSourceName;
                            // The display text is converted to the group's time zone. The zone
                            // name is looked up for that converted moment, so it follows DST. The
                            // Timestamp column keeps the unconverted value.
                            DateTime dispTimestamp = TimeZoneInfo.ConvertTime(myKVP.Value, myGroup.TimeZone);
                            string tzName = myGroup.TimeZone.GetDstAwareTimeZoneName(dispTimestamp, EPSSViewProviderBase.GetPmeLanguageCode);
                            // For example: the long date, then the short time, then the zone name
                            // in parentheses.
                            dataRow["DisplayName"] = string.Format("{0} {1} ({2})", dispTimestamp.ToLongDateString(), dispTimestamp.ToShortTimeString(), tzName);
                            dataRow["Timestamp"] = myKVP.Value;
                            dataTable.Rows.Add(dataRow);
                        }
                    }
                    // This runs once per generator in the group, including skipped ones, and marks
                    // the rows added so far as Unchanged.
                    dataTable.AcceptChanges();
                }
            }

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
                case "LogicalGroupIdArgument":
                    // Any other argument name is ignored.
                    _LogicalGroupArgument = this.Serializer.Deserialize<LogicalGroupArgument> (argument.ArgumentData);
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
            // Each access returns a new schema instance.
            get { return (new GeneratorStartHistoryViewSchema()); }
        }
    }
}
