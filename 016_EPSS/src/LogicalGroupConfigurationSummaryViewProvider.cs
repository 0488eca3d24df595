/*
 * Builds the logical group configuration summary: one report row per configured measurement of
 * each generator and transfer switch in the selected EPSS group, enriched with physical source and
 * measurement names and a count of logged records. GetData loads the group through
 * ReportBusinessLogic, then the generator and transfer switch methods add rows through
 * AddMeasurementDataToTable. AddMetaDataToTable runs last because it updates rows that are already
 * in the table. It collects the configured IDs, maps them to data store identities, fetches logged
 * data for the date range plus a names lookup, and matches both back to rows by physical source
 * and measurement ID.
 */
using ValreNex.Reporting.View;
using ValreNex.Reporting.View.Argument;
using ValreNex.Reporting.View.Platform;
using ValreNex.Reporting.View.Provider;
using ValreNex.Reporting.View.ViewArguments;
using JaldeMex.Power.Solutions.EPSS.Configuration.Business;
using LogicalMeasurement = JaldeMex.Power.Solutions.EPSS.Configuration.Business.LogicalMeasurement;
using JaldeMex.Power.Solutions.EPSS.Configuration.DataAccess;
using JaldeMex.Power.Solutions.EPSS.View.Argument;
using JaldeMex.Power.Solutions.EPSS.View.Definition;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using ValreNex.Reporting.View.Processor;
using ValreNex.Reporting.Processor;
using ValreNex.Data;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    /// <summary>
    /// Provides the Logical Group Configuration Summary report data
    /// </summary>
    [Export(typeof(IViewProvider))]
    public class LogicalGroupConfigurationSummaryViewProvider : EPSSViewProviderBase
    {
        #region Constructor

        /// <summary>
        /// Sets the inherited m_PostNoDataMessage flag to false. The only message this class posts
        /// itself is the missing-group error.
        /// </summary>
        public LogicalGroupConfigurationSummaryViewProvider()
        {
            this.m_PostNoDataMessage = false;
        }

        #endregion

        #region Properties

        public override string Name
        {
            get
            {
                return "ReportView_LogicalGroupConfigurationSummary";
            }
        }

        protected override ITableSchema TableSchema
        {
            // A new schema instance is returned on every access.
            get { return new LogicalGroupConfigurationSummaryViewSchema(); }
        }
        #endregion

        #region Protected/Private Instance Attributes

        // Private members to hold the arguments required to render this view.
        private LogicalGroupArgument m_LogicalGroupArgument;
        /// <summary>
        /// Both fields stay null until matching envelopes arrive. The group argument is read
        /// unconditionally when data is built, and the date range is passed on to the logged-data
        /// query, so both must be deserialized before GetData runs.
        /// </summary>
        private DateRangeArgument m_ReportDateRange;

        #endregion

        #region Private and Protected Methods

        protected override void DeserializeViewArgument( ArgumentEnvelope argument )
        {
            // Dispatches on the envelope's name. Any name other than LogicalGroupArgument or
            // DateRange is ignored without error.
            switch (argument.ArgumentName)
            {
                case "LogicalGroupArgument":
                    this.m_LogicalGroupArgument = this.Serializer.Deserialize<LogicalGroupArgument>(argument.ArgumentData);
                    break;
                case "DateRange":
                    // The date range goes through the shared platform helper, unlike the group
                    // argument, which uses this provider's serializer.
                    this.m_ReportDateRange = ValreNex.Reporting.View.Provider.Common.DeserializeDateRangeArgument(argument);
                    break;
                default:
                    break;
            }
        }

        protected override DataTable GetData()
        {
            return this.GetEPSSGroupConfigurationSummaryData();
        }
        #endregion  // Private and Protected Methods - Main flow methods

        #region Protected/Public Instance Methods/Attributes

        public override string[] GetArgumentNames()
        {
            return LogicalGroupConfigurationSummaryViewDefinition.GetArgumentNames();
        }

        /// <summary>
        /// Overriden version of GetPlatformDataAccessInstance
        /// to substitute non-standard DataAccess.
        /// </summary>
        protected override PlatformDataAccess GetPlatformDataAccessInstance()
        {
            // Each call asks PlatformDataAccessFactory for the instance instead of using the base
            // implementation.
            return PlatformDataAccessFactory.GetInstance();
        }
        #endregion

        #region Private/Protected constructors and methods

        /// <summary>
        /// A null group yields an empty table plus an error message. Otherwise generator rows are
        /// added before transfer switch rows, and metadata is looked up only when at least one row
        /// exists, so a group whose sources are all excluded makes no data store queries.
        /// </summary>
        private DataTable GetEPSSGroupConfigurationSummaryData()
        {
            var report_table = this.GetSampleDataTable();
            // Each call constructs a new business logic object and configuration data access
            // object, then looks the group up by the ID in the group argument.
            var configuration_for_group = new ReportBusinessLogic(new EPSSConfigurationDataAccess()).GetGroup(m_LogicalGroupArgument.LogicalGroupId);
            var error_message = string.Empty;
            if (configuration_for_group != null)
            {
                this.AddGeneratorDataToTable(configuration_for_group, report_table);
                this.AddTransferSwitchDataToTable(configuration_for_group, report_table);

                if (report_table.Rows.Count > 0)
                {
                    AddMetaDataToTable(configuration_for_group, report_table);
                }
            }
            else
            {
                error_message = string.Format("The EPSS Group with ID: {0} does not exist or is not configured correctly.",
                                              m_LogicalGroupArgument.LogicalGroupId);
                // Posted under the key EPSSGroupConfig with severity Error; the empty table is
                // still returned to the caller.
                this.PostMessage(new ViewMessageHandlerArgs("EPSSGroupConfig", error_message, "Error"));
            }
            return report_table;
        }

        private void AddGeneratorDataToTable(Group EPSSGroup, DataTable Table)
        {
            foreach (var generator_source in EPSSGroup.Generators)
            {
                // Skip this Generator since it has been excluded
                if (m_LogicalGroupArgument.IsGeneratorExcluded(generator_source.LogicalSourceID))
                    continue;

                // Holds shared values for the first eight columns in schema order. At group level
                // the physical source ID is -1 and its name is empty, and index 7, the data type,
                // is overwritten before each row. For example, rating 500 and unit kW give the
                // description "Nameplate: 500kW", with no space.
                var common_columns = new object[] {EPSSGroup.GroupName, 
                    generator_source.LogicalSourceID, generator_source.LogicalSourceName,
                    -1, string.Empty, "Generator",
                    string.Format("Nameplate: {0}{1}", generator_source.NamePlateRating, generator_source.NamePlateUnit),
                    null};

                // Reusing one array across categories works because assigning ItemArray copies its
                // values into the row. Categories are added in a fixed order: Electrical, Engine
                // Temperature, Exhaust Gas Temperature, Engine, Status.
                foreach (var electrical_measurement in generator_source.ElectricalMeasurementMap)
                {
                    common_columns[7] = "Electrical";   // Data Type
                    AddMeasurementDataToTable(electrical_measurement, common_columns, Table);
                }

                foreach (var engine_temperature_measurement in generator_source.EngineTemperatureMeasurementMap)
                {
                    common_columns[7] = "Engine Temperature";
                    AddMeasurementDataToTable(engine_temperature_measurement, common_columns, Table);
                }

                foreach (var exhaust_gas_temperature_measurement in generator_source.ExhaustGasTemperatureMeasurementMap)
                {
                    common_columns[7] = "Exhaust Gas Temperature";
                    AddMeasurementDataToTable(exhaust_gas_temperature_measurement, common_columns, Table);
                }

                foreach (var engine_data_measurement in generator_source.EngineDataMeasurementMap)
                {
                    common_columns[7] = "Engine";
                    AddMeasurementDataToTable(engine_data_measurement, common_columns, Table);
                }

                // Disabled status measurements still get a row here, but GetConfiguredIDs leaves
                // their IDs out. Such a row keeps empty physical names and a count of 0 unless an
                // enabled measurement shares its source and measurement IDs.
                foreach (var status_measurement in generator_source.StatusMeasurementMap)
                {
                    common_columns[7] = "Status";
                    AddMeasurementDataToTable(status_measurement, common_columns, Table);
                }
            }
        }

        private void AddTransferSwitchDataToTable(Group EPSSGroup, DataTable Table)
        {
            foreach (var transfer_switch in EPSSGroup.TransferSwitches)
            {
                // Skip this Transfer Switch since it has been excluded
                if (m_LogicalGroupArgument.IsTransferSwitchExcluded(transfer_switch.LogicalSourceID))
                    continue;

                // For example, a priority level named P1 with a required transfer time of 10
                // seconds gives "Priority: P1 - Req. Transfer Time 10s.". TotalSeconds is a
                // double, so 2.5 seconds prints as 2.5.
                var common_columns = new object[] {EPSSGroup.GroupName, 
                    transfer_switch.LogicalSourceID, transfer_switch.LogicalSourceName,
                    -1, string.Empty, "Transfer Switch",
                    string.Format("Priority: {0} - Req. Transfer Time {1}s.", 
                        transfer_switch.PriorityLevel.PriorityLevelName, transfer_switch.PriorityLevel.RequiredTransferTime.TotalSeconds),
                    null};

                foreach (var status_measurement in transfer_switch.StatusMeasurementMap)
                {
                    common_columns[7] = "Status";
                    AddMeasurementDataToTable(status_measurement, common_columns, Table);
                }

                // Load rows are added only when the switch supports load data. The single load
                // measurement comes first if it is present, followed by every electrical
                // measurement.
                if (transfer_switch.SupportsLoadData)
                {
                    if (transfer_switch.LoadMeasurement != null)
                    {
                        common_columns[7] = "Electrical Load";
                        AddMeasurementDataToTable(transfer_switch.LoadMeasurement, common_columns, Table);                        
                    }

                    // The data type is set once, before the loop, because every electrical row
                    // shares it.
                    common_columns[7] = "Electrical";
                    foreach (var electrical_measurement in transfer_switch.ElectricalMeasurementMap)
                    {
                        AddMeasurementDataToTable(electrical_measurement, common_columns, Table);    
                    }
                }
            }
        }

        /// <summary>
        /// The first eight columns come from CommonData. The data-level logical source is always -1
        /// with an empty name, and the physical IDs are the measurement's configured SourceID and
        /// MeasurementID. Physical names stay empty and RecordCount stays 0 until
        /// AddMetaDataToTable finds matching data.
        /// </summary>
        private void AddMeasurementDataToTable(LogicalMeasurement LogicalMeasurementData, object[] CommonData, DataTable Table)
        {
            var row = Table.NewRow();
            row.ItemArray = CommonData;
            row[LogicalGroupConfigurationSummaryViewSchema.DataLogicalSourceIDColumn] = -1;
            row[LogicalGroupConfigurationSummaryViewSchema.DataLogicalSourceNameColumn] = string.Empty;
            row[LogicalGroupConfigurationSummaryViewSchema.DataPhysicalSourceIDColumn] = LogicalMeasurementData.SourceID;
            row[LogicalGroupConfigurationSummaryViewSchema.DataPhysicalSourceNameColumn] = string.Empty;
            row[LogicalGroupConfigurationSummaryViewSchema.DataLogicalMeasurementIDColumn] = LogicalMeasurementData.LogicalMeasurementID;
            row[LogicalGroupConfigurationSummaryViewSchema.DataLogicalMeasurementNameColumn] = LogicalMeasurementData.LogicalMeasurementName;
            row[LogicalGroupConfigurationSummaryViewSchema.DataPhysicalMeasurementIDColumn] = LogicalMeasurementData.MeasurementID;
            row[LogicalGroupConfigurationSummaryViewSchema.DataPhysicalMeasurementNameColumn] = string.Empty;
            row[LogicalGroupConfigurationSummaryViewSchema.UsedInAggregationColumn] = LogicalMeasurementData.IsAggregatable;
            row[LogicalGroupConfigurationSummaryViewSchema.UsedInChartsColumn] = LogicalMeasurementData.IsChartable;
            // The details flag is taken from IsInterval.
            row[LogicalGroupConfigurationSummaryViewSchema.UsedInDetailsColumn] = LogicalMeasurementData.IsInterval;
            row[LogicalGroupConfigurationSummaryViewSchema.RecordCountColumn] = 0;
            Table.Rows.Add(row);
            // AcceptChanges runs after every add, so each row is marked Unchanged before the
            // metadata step edits it.
            Table.AcceptChanges();
        }

        /// <summary>
        /// Fills names and record counts into existing rows. Every pair of source and measurement
        /// identities is tried, so the work grows with the product of the two counts, and each pair
        /// builds two filtered views and runs one Select.
        /// </summary>
        private void AddMetaDataToTable(Group EPSSGroup, DataTable Table)
        {
            #region Collect configured IDs

            var source_ids = new List<int>();
            var measurement_ids = new List<int>();
            // The lists are replaced inside GetConfiguredIDs, which is why they are passed by ref.
            GetConfiguredIDs(EPSSGroup, ref source_ids, ref measurement_ids);

            #endregion
            #region Gets PointId for all SourceIDs

            var source_identities = GetSourceIdentities(source_ids);

            #endregion
            #region Gets PointId for all MeasurementIDs

            var measurement_identities = GetMeasurementIdentities(measurement_ids);
            // GetDataStoreIds is called only on the measurement mappings, before any of their
            // DataStoreId values are read below.
            this.DataAccess.GetDataStoreIds(measurement_identities);

            #endregion

            var datalog_report_data = GetDatalogTable(source_identities, measurement_identities);
            var source_measurement_lu = GetNamesTable(source_identities, measurement_identities);
            if (datalog_report_data != null && source_measurement_lu != null)
            {
                // This one filter template is used for all three lookups. For example, source
                // DataStoreId 12 and measurement DataStoreId 5 give "SourceId = 12 AND
                // MeasurementId = 5". The report's physical ID columns hold the configured integer
                // IDs, so a report row is updated only when the data store IDs equal those values.
                var lu_filter_expression = "{0} = {1} AND {2} = {3}";
                foreach (var source_ik in source_identities)
                {
                    foreach (var measurement_ik in measurement_identities)
                    {
                        // Pairs whose mappings lack a data store ID are skipped, and their rows
                        // keep the defaults.
                        if (source_ik.DataStoreId != null && measurement_ik.DataStoreId != null)
                        {
                            var datalog_view = new DataView(datalog_report_data);
                            datalog_view.RowFilter = string.Format(lu_filter_expression, "SourceId", source_ik.DataStoreId,
                                "MeasurementId", measurement_ik.DataStoreId);
                            var source_measurement_lu_view = new DataView(source_measurement_lu);
                            source_measurement_lu_view.RowFilter = string.Format(lu_filter_expression, "SourceId", source_ik.DataStoreId,
                                "MeasurementId", measurement_ik.DataStoreId);

                            var report_rows_to_update = Table.Select(string.Format(lu_filter_expression,
                                LogicalGroupConfigurationSummaryViewSchema.DataPhysicalSourceIDColumn, source_ik.DataStoreId,
                                LogicalGroupConfigurationSummaryViewSchema.DataPhysicalMeasurementIDColumn, measurement_ik.DataStoreId));
                            if (report_rows_to_update != null)
                            {
                                // Add the data we found to the ReportTable to display to the user
                                foreach (var row in report_rows_to_update)
                                {
                                    // Names come from the first matching lookup row. When none
                                    // matches, the names stay empty but the count is still
                                    // written.
                                    if (source_measurement_lu_view.Count > 0)
                                    {
                                        row[LogicalGroupConfigurationSummaryViewSchema.DataPhysicalSourceNameColumn] = source_measurement_lu_view[0]["SourceName"];
                                        row[LogicalGroupConfigurationSummaryViewSchema.DataPhysicalMeasurementNameColumn] = source_measurement_lu_view[0]["MeasurementName"];
                                    }
                                    // Number of logged records for this source and measurement in
                                    // the date range, or 0 when there are none.
                                    row[LogicalGroupConfigurationSummaryViewSchema.RecordCountColumn] = datalog_view.Count;
                                    row.AcceptChanges();
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Starts from the empty tabular data layout so the result has the expected columns even
        /// with no logged data. Logged rows for the identities within m_ReportDateRange are merged
        /// in only when there are some.
        /// </summary>
        private DataTable GetDatalogTable(IdentityMappingCollection SourceIdentities, IdentityMappingCollection MeasurementIdentities)
        {
            // Use TabularDataViewProvider to GetSampleDataTable
            var data_processor = new TabularDataViewProvider();
            #region Get Aggregated Datalogging Data

            var aggregated_datalog_data = data_processor.GetSampleDataTable();
            var tabular_data = GetLoggedData(this.DataAccess, SourceIdentities, MeasurementIdentities, m_ReportDateRange);
            if (tabular_data.Rows.Count > 0)
            {
                MergeData(aggregated_datalog_data, tabular_data);
            }

            #endregion

            return aggregated_datalog_data;
        }

        /// <summary>
        /// Builds one row for every pair of source and measurement identities whose DataStoreIds
        /// are both non-empty, then lets the metadata processors fill SourceName and
        /// MeasurementName from the identity mappings. For example, 3 sources and 4 measurements,
        /// all with IDs, give 12 rows.
        /// </summary>
        private DataTable GetNamesTable(IdentityMappingCollection sourceIdentities, IdentityMappingCollection measurementIdentities)
        {
            var table = new TabularDataViewProvider().GetSampleDataTable();
            foreach (var source_identity in sourceIdentities)
            {
                foreach (var measurement_identity in measurementIdentities)
                {
                    if (!string.IsNullOrEmpty(source_identity.DataStoreId) && !string.IsNullOrEmpty(measurement_identity.DataStoreId))
                    {
                        var row = table.NewRow();
                        row["SourceId"] = source_identity.DataStoreId;
                        row["MeasurementId"] = measurement_identity.DataStoreId;
                        table.Rows.Add(row);
                    }
                }
            }
            table.AcceptChanges();
            if (table.Rows.Count > 0)
            {
                // The processors receive the column positions of SourceId, SourceName,
                // MeasurementId and MeasurementName; every other position argument is passed as
                // -1.
                var source_processor = new SourceMetaDataProcessor(sourceIdentities, table.Columns.IndexOf("SourceId"), table.Columns.IndexOf("SourceName"), -1, -1, -1, -1);
                var measurement_processor = new MeasurementMetaDataProcessor(measurementIdentities, -1, -1, -1, table.Columns.IndexOf("MeasurementId"), table.Columns.IndexOf("MeasurementName"), -1, -1, -1, -1, -1, -1);
                // The processor is given the IsAbortRequested callback.
                var DataProcessorLogger = new DataProcessor(this.IsAbortRequested);
                DataProcessorLogger.ProcessRows(table, new IRowProcessor[] { source_processor, measurement_processor });
            }
            return table;
        }

        /// <summary>
        /// Collects distinct configured source and measurement IDs from every generator and
        /// transfer switch, including those the group argument excludes. Disabled status
        /// measurements are skipped. Duplicates are removed with List.Contains, which is a linear
        /// scan per check, and MeasurementID is cast to int for both the check and the add.
        /// </summary>
        private void GetConfiguredIDs(Group EPSSGroup, ref List<int> SourceIDs, ref List<int> MeasurementIDs)
        {
            SourceIDs = new List<int>();
            MeasurementIDs = new List<int>();
            foreach (var generator_source in EPSSGroup.Generators)
            {
                foreach (var electrical_measurement in generator_source.ElectricalMeasurementMap)
                {
                    if (!SourceIDs.Contains(electrical_measurement.SourceID))
                        SourceIDs.Add(electrical_measurement.SourceID);
                    if (!MeasurementIDs.Contains((int)electrical_measurement.MeasurementID))
                        MeasurementIDs.Add((int)electrical_measurement.MeasurementID);
                }

                foreach (var engine_temperature_measurement in generator_source.EngineTemperatureMeasurementMap)
                {
                    if (!SourceIDs.Contains(engine_temperature_measurement.SourceID))
                        SourceIDs.Add(engine_temperature_measurement.SourceID);
                    if (!MeasurementIDs.Contains((int)engine_temperature_measurement.MeasurementID))
                        MeasurementIDs.Add((int)engine_temperature_measurement.MeasurementID);
                }

                foreach (var exhaust_gas_temperature_measurement in generator_source.ExhaustGasTemperatureMeasurementMap)
                {
                    if (!SourceIDs.Contains(exhaust_gas_temperature_measurement.SourceID))
                        SourceIDs.Add(exhaust_gas_temperature_measurement.SourceID);
                    if (!MeasurementIDs.Contains((int)exhaust_gas_temperature_measurement.MeasurementID))
                        MeasurementIDs.Add((int)exhaust_gas_temperature_measurement.MeasurementID);
                }

                foreach (var engine_data_measurement in generator_source.EngineDataMeasurementMap)
                {
                    if (!SourceIDs.Contains(engine_data_measurement.SourceID))
                        SourceIDs.Add(engine_data_measurement.SourceID);
                    if (!MeasurementIDs.Contains((int)engine_data_measurement.MeasurementID))
                        MeasurementIDs.Add((int)engine_data_measurement.MeasurementID);
                }

                foreach (var status_measurement in generator_source.StatusMeasurementMap)
                {
                    if (!status_measurement.Enabled) 
                        continue;
                    
                    if (!SourceIDs.Contains(status_measurement.SourceID))
                        SourceIDs.Add(status_measurement.SourceID);
                    if (!MeasurementIDs.Contains((int)status_measurement.MeasurementID))
                        MeasurementIDs.Add((int)status_measurement.MeasurementID);
                }
            }

            foreach (var transfer_switch in EPSSGroup.TransferSwitches)
            {
                foreach (var status_measurement in transfer_switch.StatusMeasurementMap)
                {
                    if (!status_measurement.Enabled)
                        continue;

                    if (!SourceIDs.Contains(status_measurement.SourceID))
                        SourceIDs.Add(status_measurement.SourceID);
                    if (!MeasurementIDs.Contains((int)status_measurement.MeasurementID))
                        MeasurementIDs.Add((int)status_measurement.MeasurementID);
                }

                // Follows the same order as AddTransferSwitchDataToTable: the load measurement
                // first if it is present, then the electrical measurements, and only when load
                // data is supported.
                if (transfer_switch.SupportsLoadData)
                {
                    var load_measurements = new List<LogicalMeasurement>();
                    if (transfer_switch.LoadMeasurement != null)
                        load_measurements.Add(transfer_switch.LoadMeasurement);
                    foreach (var electrical_measurement in transfer_switch.ElectricalMeasurementMap)
                        load_measurements.Add(electrical_measurement);

                    foreach (var load_measurement in load_measurements)
                    {
                        if (!SourceIDs.Contains(load_measurement.SourceID))
                            SourceIDs.Add(load_measurement.SourceID);
                        if (!MeasurementIDs.Contains((int)load_measurement.MeasurementID))
                            MeasurementIDs.Add((int)load_measurement.MeasurementID);
                    }
                }
            }
        }

        /// <summary>
        /// Sources are added one at a time, while measurements below are added as a single range;
        /// both input lists already hold distinct IDs.
        /// </summary>
        private IdentityMappingCollection GetSourceIdentities(List<int> SourceIDs)
        {
            var source_id_list = new SourceIdListArgument();
            foreach (var source_id in SourceIDs)
            {
                source_id_list.AddSourceId(source_id);
            }

            return this.DataAccess.GetSourceIdentityMappingCollection(source_id_list);
        }

        private IdentityMappingCollection GetMeasurementIdentities(List<int> MeasurementIDs)
        {
            var measurement_id_list = new MeasurementIdListArgument();
            measurement_id_list.AddMeasurementIdRange(MeasurementIDs.ToArray());

            return this.DataAccess.GetMeasurementIdentityMappingCollection(measurement_id_list);
        }
        #endregion

        /// <summary>
        /// Fills both argument fields with fixed sample values: group 7 and a one-hour window in
        /// device time.
        /// </summary>
        private void InitializeSampleArguments()
        {
            // GroupID is still configured to some value that has
            // data at the moment.
            this.m_LogicalGroupArgument = new LogicalGroupArgument();
            this.m_LogicalGroupArgument.LogicalGroupId = 7;

            this.m_ReportDateRange = new DateRangeArgument();
            this.m_ReportDateRange.SelectedTimeZone = DateRangeArgument.TimeZoneType.Device;
            this.m_ReportDateRange.StartDateTicks = new DateTime(2010, 5, 3, 8, 0, 0).Ticks;
            // The end is computed from StartDate plus one hour, so this assignment must come after
            // the start ticks are set.
            this.m_ReportDateRange.EndDateTicks = this.m_ReportDateRange.StartDate.AddHours(1).Ticks;
        }
    }
}
