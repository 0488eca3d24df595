/*
 * Holds the logic shared by the generator and transfer switch dual event states providers.
 * Subclasses deserialize RunInformation into _RunInformation, supply source and measurement ID
 * lists, and fill a table. AddMetaData then runs the platform source, time and measurement
 * processors over that table, using the run's selected time zone. The business logic object is
 * created on first use and reused afterwards. StartStop is a small holder for one run interval.
 */
using System;
using System.Data;
using System.ComponentModel.Composition;
using ValreNex.Data;
using ValreNex.Reporting.View;
using ValreNex.Reporting.View.Platform;
using ValreNex.Reporting.View.ViewArguments;
using ValreNex.Reporting.View.Processor;
using JaldeMex.Power.Solutions.EPSS.Configuration.Business;
using JaldeMex.Power.Solutions.EPSS.Configuration.DataAccess;
using ValreNex.Reporting.Processor;
using JaldeMex.Power.Solutions.EPSS.View.Argument;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    [Export(typeof(IViewProvider))]
    public abstract class DualEventStatesViewProvider : ViewProviderBase
    {
        #region Private Data

        /// <summary>
        /// Null until ReportBusinessLogicAccess first creates it.
        /// </summary>
        private ReportBusinessLogic m_ReportBusinessLogic;

        /// <summary>
        /// Set by subclasses while deserializing arguments; AddMetaData reads its selected time
        /// zone.
        /// </summary>
        protected JaldeMex.Power.Solutions.EPSS.View.Argument.RunInformationArgument _RunInformation;

        

        #endregion

        #region Private methods

        /// <summary>
        /// Subclasses build these lists from their own traversal, and the results become the
        /// identity collections passed to AddMetaData.
        /// </summary>
        protected abstract SourceIdListArgument GetSourceIds();

        protected abstract MeasurementIdListArgument GetMeasurementIds();

        protected ReportBusinessLogic ReportBusinessLogicAccess
        {
            get
            {
                // Double-checked creation: the inner re-check stops a thread that waited on the
                // lock from replacing an instance that another thread already built.
                if (this.m_ReportBusinessLogic == null)
                {
                    lock (this)
                    {
                        if (this.m_ReportBusinessLogic == null)
                        {
                            this.m_ReportBusinessLogic = new ReportBusinessLogic( new EPSSConfigurationDataAccess() );
                        }
                    }
                }
                return this.m_ReportBusinessLogic;
            }
        }

        protected override PlatformDataAccess GetPlatformDataAccessInstance()
        {
            return PlatformDataAccessFactory.GetInstance();
        }

        protected override bool ValidateDataTable(System.Data.DataTable Table)
        {
            return base.ValidateDataTable(Table);
        }

        protected void AddMetaData(DataTable Table, IdentityMappingCollection sourceIdentities, IdentityMappingCollection measurementIdentities)
        {
            // Column positions are looked up by name, and IndexOf returns -1 when the table has no
            // such column. The literal "TimeStampUtc" matches the schema's TimestampUtcColumn
            // constant.
            int sourceIdIndex = Table.Columns.IndexOf("SourceId");
            int timestampIndex = Table.Columns.IndexOf("TimeStampUtc");
            int timeZoneKeyIndex = Table.Columns.IndexOf("TimeZoneKey");
            int timeZoneNameIndex = Table.Columns.IndexOf("TimeZoneName");
            int timestampLocalIndex = Table.Columns.IndexOf("TimeStamp");
            // The schema has no measurement type, unit type ID, unit type key or unit full name
            // column, so these positions are fixed at -1.
            int measurementTypeIdIndex = -1;
            int measurementTypeKeyNameIndex = -1;
            int unitTypeIdIndex = -1;
            int unitTypeKeyNameIndex = -1;
            int measurementIdIndex = Table.Columns.IndexOf("MeasurementId");
            int measurementIdNameIndex = Table.Columns.IndexOf("MeasurementName");
            int unitTypeNameIndex = Table.Columns.IndexOf("MeasurementUnitName");
            int unitTypeFullNameIndex = -1;

            SourceMetaDataProcessor sourceProcessor = new SourceMetaDataProcessor( sourceIdentities, sourceIdIndex, Table.Columns.IndexOf( "SourceName" ), -1, -1, -1, -1 );

            // Receives the run's selected time zone together with the positions of the source ID,
            // UTC timestamp, local timestamp, zone key and zone name columns.
            TimeProcessor timeProcessor = new TimeProcessor( this._RunInformation.SelectedTimeZone, sourceIdIndex, timestampIndex, timeZoneKeyIndex, timeZoneNameIndex, timestampLocalIndex, null );

            MeasurementMetaDataProcessor measurementProcessor = new MeasurementMetaDataProcessor( measurementIdentities, -1, -1, -1, measurementIdIndex, measurementIdNameIndex, measurementTypeIdIndex, measurementTypeKeyNameIndex, unitTypeIdIndex, unitTypeKeyNameIndex, unitTypeNameIndex, unitTypeFullNameIndex );

            DataProcessor processor = new DataProcessor( this.IsAbortRequested );

            // Applies the source, time and measurement processors to Table in a single call.
            processor.ProcessRows( Table, sourceProcessor, timeProcessor, measurementProcessor );
        }

        #endregion
    }

    /// <summary>
    /// Plain holder for a run's start and stop times, together with its reason and name.
    /// </summary>
    public class StartStop
    {
        public DateTimeOffset Start { get; set; }
        public DateTimeOffset Stop { get; set; }
        public RunReason RunReason { get; set; }
        public string RunName { get; set; }
    }
}
