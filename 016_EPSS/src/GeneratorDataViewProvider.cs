/*
 * Builds a flat table of logged values for a set of logical measurements. It copies each
 * historical row into one output row that carries that measurement's ID, names and unit. The host
 * framework calls DeserializeViewArgument for each argument to fill the fields, then calls the
 * protected GetData, which looks up the generator and uses its electrical measurement map. Other
 * code can call the public GetData overload with its own measurement list and time range instead.
 * Both paths meet in GetGeneratorData. Messages from the inner historical providers are relayed to
 * this provider's own listeners.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using System.Linq;

using ValreNex.Data;
using ValreNex.Reporting.View;
using ValreNex.Reporting.View.Provider;
using ValreNex.Reporting.View.ViewArguments;

using JaldeMex.Power.Solutions.EPSS.Configuration.Business;
using LogicalMeasurement = JaldeMex.Power.Solutions.EPSS.Configuration.Business.LogicalMeasurement;
using JaldeMex.Power.Solutions.EPSS.Configuration.DataAccess;
using JaldeMex.Power.Solutions.EPSS.View.Definition;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    /// <summary>
    /// The MEF Export attribute publishes this class as an IViewProvider, so composition can find
    /// it without a direct reference.
    /// </summary>
    [Export(typeof(IViewProvider))]
    public class GeneratorDataViewProvider : ViewProviderBase
    {
        #region Members

        /// <summary>
        /// Stays -1 unless a "GeneratorID" argument arrives, so the protected GetData looks up -1
        /// when no generator was chosen.
        /// </summary>
        private int m_GeneratorID = -1;
        /// <summary>
        /// The start and stop bound the historical query for every measurement, and the public
        /// GetData overwrites both.
        /// </summary>
        private DateTime m_GeneratorStart;
        private DateTime m_GeneratorStop;
        /// <summary>
        /// Created in the constructor so the public GetData can set SelectedTimeZone on it without
        /// a null check. A "ReportDateRange" argument replaces the whole object.
        /// </summary>
        private DateRangeArgument m_ReportDateRange;

        #endregion

        #region Constructor

        public GeneratorDataViewProvider()
            : base()
        {
            // Must run before any GetData call, because both paths read
            // m_ReportDateRange.SelectedTimeZone.
            this.m_ReportDateRange = new DateRangeArgument();
        }

        #endregion
        #region public methods

        /// <summary>
        /// Returns the generator data for the supplied parameters
        /// </summary>
        /// <param name="LogicalMeasurements">List of logical measurements</param>
        /// <param name="StartDateUTC">Start datetime range</param>
        /// <param name="StopDateUTC">Stop datetime range</param>
        /// <param name="SelectedTimeZoneForTimeProcessing">Related timezone</param>
        /// <returns></returns>
        public DataTable GetData(List<LogicalMeasurement> LogicalMeasurements, DateTime StartDateUTC, DateTime StopDateUTC, DateRangeArgument.TimeZoneType SelectedTimeZoneForTimeProcessing)
        {
            // This path overwrites the range fields and time zone but not m_GeneratorID, so the
            // caller's measurement list alone decides which rows appear.
            this.m_GeneratorStart = StartDateUTC;
            this.m_GeneratorStop = StopDateUTC;            
            this.m_ReportDateRange.SelectedTimeZone = SelectedTimeZoneForTimeProcessing;
            return GetGeneratorData(LogicalMeasurements);
        }
        #endregion

        #region ViewProviderBase Overrides

        public override String Name
        {
            get { return "ReportView_EPSS_GeneratorData"; }
        }

        protected override ITableSchema TableSchema
        {
            get { return new GeneratorDataViewSchema(); }
        }

        protected override void DeserializeViewArgument(ArgumentEnvelope argument)
        {
            // Argument names not listed here fall to default and are ignored, leaving the matching
            // field at its earlier value.
            switch (argument.ArgumentName)
            {
                case "GeneratorID":
                    this.m_GeneratorID = this.Serializer.Deserialize<int>(argument.ArgumentData);
                    break;
                case "GeneratorStart":
                    this.m_GeneratorStart = this.Serializer.Deserialize<DateTime>(argument.ArgumentData);
                    break;

                case "GeneratorStop":
                    this.m_GeneratorStop = this.Serializer.Deserialize<DateTime>(argument.ArgumentData);
                    break;
                case "ReportDateRange":
                    this.m_ReportDateRange = ValreNex.Reporting.View.Provider.Common.DeserializeDateRangeArgument(argument);
                    break;

                default:
                    break;
            }
        }

        protected override DataTable GetData()
        {
            ReportBusinessLogic businessLogic = new ReportBusinessLogic(new EPSSConfigurationDataAccess());
            Generator generator = businessLogic.GetGenerator(this.m_GeneratorID);
            // If the lookup returns null, an empty list makes GetGeneratorData return the sample
            // table with no rows added.
            List<LogicalMeasurement> lms = (generator != null) ? generator.ElectricalMeasurementMap : new List<LogicalMeasurement>();
            return GetGeneratorData(lms);
        }

        public override string[] GetArgumentNames()
        {
            return GeneratorDataViewDefinition.GetArgumentNames();
        }

        protected override ValreNex.Reporting.View.Platform.PlatformDataAccess GetPlatformDataAccessInstance()
        {
            return ValreNex.Reporting.View.Platform.PlatformDataAccessFactory.GetInstance();
        }
        #endregion
        #region private method


        /// <summary>
        /// Ges generator data from schema table
        /// </summary>
        /// <param name="LogicalMeasurements"></param>
        /// <returns></returns>
        private DataTable GetGeneratorData(List<LogicalMeasurement> LogicalMeasurements)
        {
            DataTable table = GetSampleDataTable();
            // Output order follows the list order: all rows of the first measurement, then all
            // rows of the next, and so on. A measurement whose query returns null or no rows adds
            // nothing.
            foreach (LogicalMeasurement lm in LogicalMeasurements)
            {
                GeneratorHistoricalDataViewProvider hdVP = new GeneratorHistoricalDataViewProvider();
                // Each measurement gets a fresh historical provider, and subscribing here forwards
                // its messages through PostMessage so callers see them.
                hdVP.Message += genHistDataViewProvider_Message;
                DataTable dataTable = hdVP.GetData(lm.SourceID, (int)lm.MeasurementID, this.m_GeneratorStart, this.m_GeneratorStop, this.m_ReportDateRange.SelectedTimeZone);
                if (dataTable != null && dataTable.Rows.Count > 0)
                {

                    foreach (DataRow r in dataTable.Rows)
                    {
                        DataRow generatorRow = table.NewRow();
                        // The source columns "TimestampUtc", "Timestamp" and "Value" are read by
                        // literal name. They match the schema constants' values, so both tables
                        // must keep these names in step.
                        generatorRow[GeneratorDataViewSchema.TimestampUTCColumn] = r["TimestampUtc"];
                        generatorRow[GeneratorDataViewSchema.TimestampLocalColumn] = r["Timestamp"];
                        generatorRow[GeneratorDataViewSchema.LogicalMeasurementIdColumn] = lm.LogicalMeasurementID;
                        generatorRow[GeneratorDataViewSchema.LogicalMeasurementNameColumn] = lm.LogicalMeasurementName;
                        generatorRow[GeneratorDataViewSchema.LogicalMeasurementShortNameColumn] = lm.LogicalMeasurementShortName;
                        generatorRow[GeneratorDataViewSchema.LogicalMeasurementUnitColumn] = lm.LogicalMeasurementUnit;
                        generatorRow[GeneratorDataViewSchema.LoggedDataValueColumn] = r["Value"];
                        table.Rows.Add(generatorRow);
                    }
                }
            }
            return table;
        }
        void genHistDataViewProvider_Message(object sender, ViewMessageHandlerArgs args)
        {
            PostMessage(args);
        }
        private void InitializeSampleArguments()
        {
            this.m_GeneratorID = 1;
            this.m_GeneratorStart = new DateTime(2009, 11, 19, 0, 0, 0);
            this.m_GeneratorStop = new DateTime(2009, 11, 20, 0, 0, 0);
        }

        #endregion
    }
}
