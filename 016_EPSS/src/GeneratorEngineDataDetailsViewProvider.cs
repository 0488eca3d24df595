/*
 * Builds a time-series table of one generator's engine measurements over a requested window.
 * Arguments arrive one at a time through DeserializeViewArgument, and the RunInformation case also
 * looks up the run's group and passes the run information to the group time-zone adjustment.
 * GetData then loads the generator and asks a separate historical-data provider for each engine
 * measurement's values, appending one row per logged value. Finally it rewrites local timestamps
 * for the group's time zone. Warnings raised by the inner provider are relayed through this
 * provider's PostMessage.
 */
using System.Data;
using System.ComponentModel.Composition;

using ValreNex.Reporting.View;
using ValreNex.Data;
using ValreNex.Reporting.View.Platform;
using ValreNex.Reporting.View.Processor;

using System;
using JaldeMex.Power.Solutions.EPSS.Configuration.Business;
using JaldeMex.Power.Solutions.EPSS.View.Provider.Common;
using JaldeMex.Power.Solutions.EPSS.View.Argument;
using JaldeMex.Power.Solutions.EPSS.View.Definition;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    [Export(typeof(IViewProvider))]
    public class GeneratorEngineDataDetailsViewProvider : ViewProviderBase
    {
        /// <summary>
        /// Stays -1 until the GeneratorID argument is deserialized, so GetData depends on the
        /// arguments having been applied first.
        /// </summary>
        private int m_GeneratorID = -1;
        private DateTime m_GeneratorStart;
        private DateTime m_GeneratorStop;
        /// <summary>
        /// Must be set before GetData reaches InsertEngineData, because its SelectedTimeZone is
        /// read there for every measurement.
        /// </summary>
        private RunInformationArgument _RunInformation;
        /// <summary>
        /// Stays null when the group lookup finds nothing, in which case both time-zone steps are
        /// skipped: the run information adjustment and the local timestamp update in GetData.
        /// </summary>
        private  Group m_selectedGroup;

        public override string Name
        {
            get
            {
                return "ReportView_EPSS_GeneratorEngineDataDetails";
            }
        }

        protected override ITableSchema TableSchema
        {
            get
            {
                return new GeneratorEngineDataDetailsViewSchema();
            }
        }

        protected override void DeserializeViewArgument(ArgumentEnvelope argument)
        {
            switch (argument.ArgumentName)
            {
                case "GeneratorID":
                    m_GeneratorID = Serializer.Deserialize<int>(argument.ArgumentData);
                    break;

                case "GeneratorStart":
                    m_GeneratorStart = Serializer.Deserialize<DateTime>(argument.ArgumentData);
                    break;

                case "GeneratorStop":
                    m_GeneratorStop = Serializer.Deserialize<DateTime>(argument.ArgumentData);
                    break;
                // This case does more than deserialize. It resolves the group from the run's
                // logical group id and keeps it for GetData.
                case "RunInformation":
                    _RunInformation = Serializer.Deserialize<RunInformationArgument>(argument.ArgumentData);

                    ReportBusinessLogic epssDataAccessManager = new ReportBusinessLogic(new JaldeMex.Power.Solutions.EPSS.Configuration.DataAccess.EPSSConfigurationDataAccess());
                    m_selectedGroup = epssDataAccessManager.GetGroup(_RunInformation.GroupArgument.LogicalGroupId);
                    if (m_selectedGroup != null)
                        Utilities.AdjustRunInformationForGroupTimeZone(m_selectedGroup.TimeZone, _RunInformation);
                    break;
            }
        }

        protected override DataTable GetData()
        {
            DataTable resultsTable = GetGeneratorEngineDataDetails();
            // Local timestamps are rewritten only when a group was resolved. Otherwise the table
            // keeps the Timestamp values copied from the historical provider.
            if (m_selectedGroup != null)
            {
                Utilities.UpdateLocalTimestampForTimeZone(m_selectedGroup.TimeZone, resultsTable);
            }
            return resultsTable;
        }

        public override string[] GetArgumentNames()
        {
            return GeneratorEngineDataDetailsViewDefinition.GetArgumentNames();
        }

        protected override PlatformDataAccess GetPlatformDataAccessInstance()
        {
            return PlatformDataAccessFactory.GetInstance();
        }

        private DataTable GetGeneratorEngineDataDetails()
        {
            DataTable resultsTable = GetSampleDataTable();

            ReportBusinessLogic epssDataAccessManager = new ReportBusinessLogic(new JaldeMex.Power.Solutions.EPSS.Configuration.DataAccess.EPSSConfigurationDataAccess());
            // An unknown generator ID falls through to return the empty table without posting any
            // message.
            Generator generator = epssDataAccessManager.GetGenerator(m_GeneratorID);
            if (generator != null)
            {
                if (CheckEngineMeasurementConfiguration(generator))
                {
                    // Each engine measurement gets its own query, and all rows go into the same
                    // results table in the order of the measurement map.
                    foreach (LogicalMeasurement lm in generator.EngineDataMeasurementMap)
                    {
                        InsertEngineData(resultsTable, generator, lm, m_GeneratorStart, m_GeneratorStop);
                    }
                }
                else
                {
                    // With no engine measurements configured, exactly one placeholder row is
                    // added. It has DateTime.MinValue timestamps, QuantityID -1 and
                    // EngineDataMeasurementsConfigured false, which sets this case apart from a
                    // table that is empty because no data was found.
                    DataRow row = resultsTable.NewRow();
                    row[GeneratorEngineDataDetailsViewSchema.TimestampUTCColumn] = DateTime.MinValue;
                    row[GeneratorEngineDataDetailsViewSchema.TimestampColumn] = DateTime.MinValue;
                    row[GeneratorEngineDataDetailsViewSchema.QuantityIdColumn] = -1;
                    row[GeneratorEngineDataDetailsViewSchema.QuantityNameColumn] = "";
                    row[GeneratorEngineDataDetailsViewSchema.LoggedDataValueColumn] = 0;
                    row[GeneratorEngineDataDetailsViewSchema.EngineDataMeasurementsConfiguredColumn] = false;
                    resultsTable.Rows.Add(row);
                    resultsTable.AcceptChanges();

                    string messageText = string.Format("The generator {0} has no engine logical measurements associated with it.", generator.LogicalSourceName);
                    PostMessage(new ViewMessageHandlerArgs("GenEngineLogicalMeasConfig", messageText, "Warning"));
                }
            }
            return resultsTable;
        }

        private void InsertEngineData(DataTable table, Generator gen, LogicalMeasurement lm, DateTime StartDateUTC, DateTime StopDateUTC)
        {
            // A new historical provider is created per measurement. Subscribing to its Message
            // event before calling GetData routes its warnings through this provider.
            GeneratorHistoricalDataViewProvider genHistDataViewProvider = new GeneratorHistoricalDataViewProvider();
            //this is the way to provide messages back if the object is not owned by the Main view provider.
            genHistDataViewProvider.Message += new ViewMessageHandler(genHistDataViewProvider_Message);
            DataTable historicalData = genHistDataViewProvider.GetData(lm.SourceID, (int)lm.MeasurementID, StartDateUTC, StopDateUTC, _RunInformation.SelectedTimeZone);

            // For example, name "Oil Pressure" with unit "kPa" gives "Oil Pressure (kPa)", while
            // an empty unit leaves just "Oil Pressure".
            string quantityName = lm.LogicalMeasurementUnit == string.Empty ? lm.LogicalMeasurementName : string.Format("{0} ({1})", lm.LogicalMeasurementName, lm.LogicalMeasurementUnit);
            if (historicalData != null && historicalData.Rows.Count > 0)
            {
                foreach (DataRow lr in historicalData.Rows)
                {
                    DataRow row = table.NewRow();
                    // Source columns are read by the literal names "TimestampUtc", "Timestamp" and
                    // "Value", which match the GeneratorHistoricalDataViewSchema column constants.
                    row[GeneratorEngineDataDetailsViewSchema.TimestampUTCColumn] = lr["TimestampUtc"];
                    row[GeneratorEngineDataDetailsViewSchema.TimestampColumn] = lr["Timestamp"];
                    row[GeneratorEngineDataDetailsViewSchema.QuantityIdColumn] = lm.MeasurementID;
                    row[GeneratorEngineDataDetailsViewSchema.QuantityNameColumn] = quantityName;
                    row[GeneratorEngineDataDetailsViewSchema.LoggedDataValueColumn] = lr["Value"];
                    row[GeneratorEngineDataDetailsViewSchema.EngineDataMeasurementsConfiguredColumn] = true;
                    table.Rows.Add(row);

                }
                // Called once after the whole batch, so every row added for this measurement is
                // marked unchanged together.
                table.AcceptChanges();
            }
            else
            {
                // A measurement without data adds no rows. Instead a warning naming the generator,
                // measurement, both IDs and the window is posted, and the remaining measurements
                // are still processed.
                string messageText = string.Format(
                    "No data found for generator {0} and logical measurement {1} (SourceID {2} and MeasurementID {3}) between {4} and {5} UTC Time",
                    gen.LogicalSourceName, lm.LogicalMeasurementName, lm.SourceID, lm.MeasurementID,
                    StartDateUTC, StopDateUTC);

                PostMessage(new ViewMessageHandlerArgs("NODATAFORSOURCEORMEASUREMENT", messageText, "Warning"));
            }
        }

        /// <summary>
        /// Handles the Message event of the genHistDataViewProvider control.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="args">The <see cref="ValreNex.Reporting.View.ViewMessageHandlerArgs"/> instance containing the event data.</param>
        private void genHistDataViewProvider_Message(object sender, ViewMessageHandlerArgs args)
        {
            PostMessage(args);
        }

        /// <summary>
        /// Configured means the engine map is non-null and has at least one entry. The result is
        /// true even if none of those measurements later returns data.
        /// </summary>
        private bool CheckEngineMeasurementConfiguration(Generator gen)
        {
            bool engineMeasConfigured = false;
            if (gen.EngineDataMeasurementMap != null && gen.EngineDataMeasurementMap.Count > 0)
            {
                engineMeasConfigured = true;
            }
            return engineMeasConfigured;
        }

        /// <summary>
        /// Sets a fixed one-day window, from November 19 to November 20 of 2009, for generator ID
        /// 1.
        /// </summary>
        private void InitializeSampleArguments()
        {
            m_GeneratorID = 1;
            m_GeneratorStart = new DateTime(2009, 11, 19, 0, 0, 0);
            m_GeneratorStop = new DateTime(2009, 11, 20, 0, 0, 0);
        }
    }

}
