/*
 * Builds a cost report table that combines energy consumption and power demand. It reads three
 * arguments: the source list, the date range and the cost configuration. When at least one energy
 * or demand rate is configured, it resolves source and measurement identities, fetches logged
 * energy data and power-triangle demand data per source, and merges both into one table. Energy
 * rows are summed, and demand rows become individual plus either coincident or aggregated demand;
 * each set gets source names, categories and rates. The merged table then gets main-meter flags
 * and measurement metadata, and costs are computed from Value and Rate.
 */
using ValreNex.Data;
using ValreNex.Reporting.Processor;
using ValreNex.Reporting.View.Platform;
using ValreNex.Reporting.View.Processor;
using ValreNex.Reporting.View.Validation;
using ValreNex.Reporting.View.ViewArguments;
using ValreNex.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
namespace ValreNex.Reporting.View.Provider
{
    [Obsolete()]
    public class EnergyAndDemandCostViewProvider : EnergyCostViewProviderBase
    {

        #region "Constructors"

        /// <summary>
        /// Both measurement collections use the same configuration key prefix. The demand
        /// calculator receives the same demand collection instance that GetIdentities fills later,
        /// and it shares the base abort check so long calculations can stop early.
        /// </summary>
        public EnergyAndDemandCostViewProvider()
        {
            m_TableSchema = new EnergyAndDemandCostSchema();

            // Starts empty; GetIdentities registers kW, kVAR and kVA here depending on which
            // demand rates exist.
            m_DemandMeasurements = new EnergyCostLogicalMeasurementCollection(c_EnergyCostConfigurationItemKeyPrefix);
            // Starts empty; GetIdentities adds one logical measurement per configured energy rate
            // name.
            m_EnergyMeasurements = new EnergyCostLogicalMeasurementCollection(c_EnergyCostConfigurationItemKeyPrefix);
            m_DemandCalculator = new EnergyCostDemandCalculator(m_DemandMeasurements);
            m_DemandCalculator.HaltProcessingDelegate = base.IsAbortRequested;
        }

        #endregion

        #region "Fields"

        private readonly EnergyAndDemandCostSchema m_TableSchema;
        private SourceIdListArgument m_SourceIds;
        private DateRangeArgument m_DateRange;
        private EnergyCostArgument m_EnergyCostConfig;
        private IdentityMappingCollection m_SourceIdentityMappings;
        private EnergyCostDemandCalculator m_DemandCalculator;
        private Classification.Data.SqlMeasurementMap m_MeasurementMap;
        /// <summary>
        /// Reset at the start of each GetData run and set once the time-of-use info message is
        /// posted, so that message appears at most once per run.
        /// </summary>
        private bool m_UnaccountedTimeOfUseMessagePosted = false;
        /// <summary>
        /// Reset at the start of each GetData run; becomes true once the irregular interval check
        /// returns false, which stops further checks in that run.
        /// </summary>
        private bool m_IrregularIntervalDataMessagePosted = false;

        private const string c_EnergyCostConfigurationItemKeyPrefix = "EnergyCost";
        private const string c_EnergyMeasurementCategory = "Energy";
        private const string c_DemandMeasurementCategory = "Demand";
        private const string c_CoincidentDemandMeasurementCategory = "CoincidentDemand";
        private const string c_AggregatedDemandMeasurementCategory = "AggregatedDemand";
        /// <summary>
        /// Passed as the extra argument when the kVA logical measurement is registered in
        /// GetIdentities.
        /// </summary>
        private const string c_KvaDefaultMeasurementName = "Apparent Power Sliding Window Demand Delivered";
        private const string c_NotEqualToComparisonOperator = "<>";
        /// <summary>
        /// DataView filter template, where {0} is the column and {1} the operator. ISNULL turns a
        /// null into the marker text, so with "&lt;&gt;" the filter keeps only rows whose column
        /// holds a real value.
        /// </summary>
        private const string c_IsNullExpressionFormat = "(ISNULL({0}, 'DBNull.Value') {1} 'DBNull.Value')";
        private const string c_NullDemandReadingsWarning = "NULLDEMANDREADINGS";
        /// <summary>
        /// {0} receives the comma-joined list of sources reported by the demand calculator.
        /// </summary>
        private const string c_NullDemandReadingsWarningFormat = "Demand readings with NULL values were detected, some rows were excluded from report execution for the following sources: {0}";
        private const string c_NullMainMeterWarning = "Could not determine main meter identity mapping for coincident demand calculation";

        private readonly EnergyCostLogicalMeasurementCollection m_DemandMeasurements;
        private readonly EnergyCostLogicalMeasurementCollection m_EnergyMeasurements;

        #endregion

        #region "Properties"

        /// <summary>
        /// Created on first read and reused on every later read.
        /// </summary>
        protected Classification.Data.SqlMeasurementMap MeasurementMap
        {
            get


            {
                if ((m_MeasurementMap == null))
                {
                    m_MeasurementMap = new Classification.Data.SqlMeasurementMap("ION_Network");
                }
                return m_MeasurementMap;
            }
        }

        public override string Name
        {
            get
            {
                return "ReportView_EnergyAndDemandCost";
            }
        }

        protected override ITableSchema TableSchema
        {
            get
            {
                return m_TableSchema;
            }
        }

        #endregion

        #region "Methods"

        /// <summary>
        /// Dispatches on the argument name. A null envelope or an unknown name is ignored, and a
        /// repeated name overwrites the earlier value. The cost configuration is created fresh and
        /// then filled by the base deserializer.
        /// </summary>
        protected override void DeserializeViewArgument(ArgumentEnvelope argument)
        {
            if ((argument != null))
            {
                switch (argument.ArgumentName)
                {
                    case Common.c_MultipleSourcesArgumentName:
                        m_SourceIds = Common.DeserializeSourceIdsArgument(argument);
                        break;
                    case Common.c_DateRangeArgumentName:
                        m_DateRange = Common.DeserializeDateRangeArgument(argument);
                        break;
                    case c_EnergyCostConfigurationItemKeyPrefix:
                        m_EnergyCostConfig = new EnergyCostArgument();
                        DeserializeArgument<EnergyCostArgument>(argument, ref m_EnergyCostConfig);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Starts from an empty sample table and returns it unchanged when neither energy nor
        /// demand rates exist. GetIdentities must run before both fetches because they read the
        /// mappings and measurement collections it fills. Energy rows are merged before demand
        /// rows. The metadata steps and CalculateCosts then work on the whole merged table,
        /// multiplying Value by Rate into Cost.
        /// </summary>
        protected override DataTable GetData()
        {
            DataTable finalDataTable = this.GetSampleDataTable();

            if (this.AreEnergyOrDemandRatesDefined())
            {
                this.GetIdentities();

                // Cleared here so each run can post its info messages again.
                m_UnaccountedTimeOfUseMessagePosted = false;
                m_IrregularIntervalDataMessagePosted = false;

                DataTable energyData = this.GetEnergyData();
                DataTable demandData = this.GetDemandData();

                finalDataTable.Merge(energyData);
                finalDataTable.Merge(demandData);
                // Needs the merged table, because only the demand rows carry the main meter's
                // readings.
                this.AddMainMeterIndicator(finalDataTable);
                this.AddMeasurementMetaData(finalDataTable);
                this.AddLogicalMeasurementMetaData(finalDataTable);
                this.CalculateCosts(finalDataTable, "Cost", "Value", "Rate");
            }
            return finalDataTable;
        }

        /// <summary>
        /// Lists the arguments this view accepts; the third entry is the same key matched in
        /// DeserializeViewArgument.
        /// </summary>
        public override string[] GetArgumentNames()
        {
            string[] argumentNames = {
				"MultipleSources",
				"DateRange",
				c_EnergyCostConfigurationItemKeyPrefix
			};

            return argumentNames;
        }

        /// <summary>
        /// The no-data check runs only if base validation passes. The daylight-saving check runs
        /// either way, so its messages appear even for an invalid table.
        /// </summary>
        protected override bool ValidateDataTable(DataTable dataTable)
        {
            bool tableIsValid = base.ValidateDataTable(dataTable);
            if (tableIsValid)
            {
                IList<Pair> expectedPairs = this.GetExpectedPairs();
                tableIsValid = base.CheckForNoData(dataTable, expectedPairs, dataTable.Columns.IndexOf("SourceId"));
            }
            this.CheckForDstTransition(m_DateRange);
            return tableIsValid;
        }

        /// <summary>
        /// A null list and an empty list both count as no rates defined.
        /// </summary>
        private static bool AreRatesDefined(List<EnergyCostMeasurementRateArgument> rates)
        {
            return (((rates != null) && (rates.Count > 0)));
        }

        private bool AreEnergyRatesDefined()
        {
            bool energyRatesAreDefined = false;
            if ((m_EnergyCostConfig != null))
            {
                energyRatesAreDefined = EnergyAndDemandCostViewProvider.AreRatesDefined(m_EnergyCostConfig.EnergyMeasurementRates);
            }
            return energyRatesAreDefined;
        }

        /// <summary>
        /// Dereferences the configuration without a null check, so it must only run once the cost
        /// argument has been deserialized.
        /// </summary>
        private bool AreRatesDefinedForDemandMeasurement(string logicalMeasurementName)
        {
            var rate = m_EnergyCostConfig.GetDemandMeasurementRate(logicalMeasurementName);
            return (rate != null);
        }

        private bool AreDemandRatesDefined()
        {
            bool demandRatesAreDefined = false;
            if ((m_EnergyCostConfig != null))
            {
                demandRatesAreDefined = EnergyAndDemandCostViewProvider.AreRatesDefined(m_EnergyCostConfig.DemandMeasurementRates);
            }
            return demandRatesAreDefined;
        }

        /// <summary>
        /// Both checks always run, so neither short-circuits the other.
        /// </summary>
        private bool AreEnergyOrDemandRatesDefined()
        {
            bool energyRatesAreDefined = this.AreEnergyRatesDefined();
            bool demandRatesAreDefined = this.AreDemandRatesDefined();
            return energyRatesAreDefined || demandRatesAreDefined;
        }

        private static bool AreIdentitiesAvailable(IdentityMappingCollection identities)
        {
            return (((identities != null) && (identities.Count > 0)));
        }

        /// <summary>
        /// Adds the main meter so that its readings are fetched for the coincident demand
        /// calculation. This only happens with coincident demand, a positive main meter id and a
        /// non-empty source list.
        /// </summary>
        private void AddMainMeterIdToSourceIdList()
        {
            if ((m_EnergyCostConfig.IsCoincidentDemand && (m_EnergyCostConfig.MainMeterId > 0) && (m_SourceIds != null) && 
			     (m_SourceIds.SourceIdList != null) && (m_SourceIds.SourceIdList.Count > 0)))
            {
                m_SourceIds.AddSourceId(m_EnergyCostConfig.MainMeterId);
            }
        }

        /// <summary>
        /// The main meter id is added before the mappings are fetched, so the meter gets a mapping
        /// too. The kW and kVAR entries are also registered when only a kVA rate exists, because
        /// apparent demand is derived from active and reactive readings. For example, a kVA rate
        /// alone registers all three. The identities are initialized last, so every registered
        /// measurement is resolved against the source mappings.
        /// </summary>
        private void GetIdentities()
        {
            this.AddMainMeterIdToSourceIdList();
            m_SourceIdentityMappings = DataAccess.GetSourceIdentityMappingCollection(m_SourceIds);
            this.CheckSourceDataStoreIds(m_SourceIdentityMappings);

            // Skips names already present, so duplicate rate entries for one measurement register
            // it once.
            foreach (var rate in m_EnergyCostConfig.GetEnergyMeasurementRates())
            {
                if (!m_EnergyMeasurements.DoesContain(rate.MeasurementName))
                {
                    m_EnergyMeasurements.AddLogicalMeasurement(rate.MeasurementName);
                }
            }

            if (this.AreRatesDefinedForDemandMeasurement("kW") || this.AreRatesDefinedForDemandMeasurement("kVA"))
            {
                m_DemandMeasurements.AddEnergyCostLogicalMeasurement("kW", "Active", "ActiveMeasurementID");
            }

            if (this.AreRatesDefinedForDemandMeasurement("kVAR") || this.AreRatesDefinedForDemandMeasurement("kVA"))
            {
                m_DemandMeasurements.AddEnergyCostLogicalMeasurement("kVAR", "Reactive", "ReactiveMeasurementID");
            }

            if (this.AreRatesDefinedForDemandMeasurement("kVA"))
            {
                m_DemandMeasurements.AddEnergyCostLogicalMeasurement("kVA", "Apparent", "ApparentMeasurementID", c_KvaDefaultMeasurementName);
            }

            m_EnergyMeasurements.InitializeIdentities(m_SourceIdentityMappings);
            m_DemandMeasurements.InitializeIdentities(m_SourceIdentityMappings);
        }

        /// <summary>
        /// Finds the distinct measurement ids and maps each back to its logical name. Every row of
        /// an id whose name has no demand rate is removed. For example, with only a kVA rate, the
        /// kW and kVAR rows fetched to derive kVA are dropped. Rows with a null MeasurementId are
        /// kept. Rows are collected first and removed afterwards.
        /// </summary>
        private void RemoveDemandRowsWithoutRates(DataTable demandData)
        {
            if ((demandData == null)) throw new ArgumentNullException("demandData", "Null data table was passed to Demand rows removed, cannot continue execution");

            List<DataRow> rowsToRemove = new List<DataRow>();

            // The true argument makes the view return distinct MeasurementId values only.
            DataTable measurementDataTable = demandData.DefaultView.ToTable(true, "MeasurementId");
            foreach (DataRow row in measurementDataTable.Rows)
            {
                if (!row.IsNull("MeasurementId"))
                {
                    int measurementId = Convert.ToInt32(row["MeasurementId"]);
                    string measurementName = m_DemandMeasurements.GetLogicalNameForMeasurementId(measurementId);
                    var rate = m_EnergyCostConfig.GetDemandMeasurementRate(measurementName);
                    if ((rate == null))
                    {
                        DataRow[] demandRowsWithoutRates = demandData.Select(string.Format("{0}='{1}'", "MeasurementId", measurementId));
                        rowsToRemove.AddRange(demandRowsWithoutRates);
                    }
                }
            }

            foreach (DataRow row in rowsToRemove)
            {
                demandData.Rows.Remove(row);
            }
        }

        /// <summary>
        /// Returns a new table without the rows whose TouPeriod stayed null after time-of-use
        /// assignment. The info message is posted only the first time rows are lost in a run.
        /// </summary>
        private DataTable RemoveRowsWithoutTimeOfUseValues(DataTable inputTable)
        {
            string touPeriodName = FormatColumnName("TouPeriod");
            string filterExpression = string.Format(c_IsNullExpressionFormat, touPeriodName, c_NotEqualToComparisonOperator);

            DataView energyView = new DataView(inputTable, filterExpression, string.Empty, DataViewRowState.CurrentRows);
            DataTable outputTable = energyView.ToTable();

            if (outputTable.Rows.Count < inputTable.Rows.Count)
            {
                if (!m_UnaccountedTimeOfUseMessagePosted)
                {
                    this.PostInfoMessage("UNACCOUNTEDTIMEOFUSEFORDATA", "Failed to determine the associated time-of-use period for one or more data points.");
                    m_UnaccountedTimeOfUseMessagePosted = true;
                }
            }
            return outputTable;
        }

        /// <summary>
        /// Works on a copy, so the input table is never changed. Periods are assigned only when TOU
        /// rates are enabled and the copy has rows; otherwise the copy is returned as is. The
        /// calculator maps each UTC timestamp to a period in the report time zone, and any rows
        /// left without a period are then dropped.
        /// </summary>
        private DataTable CalculateTimeOfUseValues(DataTable inputTable, string timestampUtcColumnName, string touPeriodColumnName)
        {
            DataTable energyCostDataTable = inputTable.Copy();

            if ((m_EnergyCostConfig.UseTouRates && DatabaseTools.DoesDataTableContainData(energyCostDataTable)))
            {
                int timestampOrdinal = energyCostDataTable.Columns.IndexOf(timestampUtcColumnName);
                int touPeriodOrdinal = energyCostDataTable.Columns.IndexOf(touPeriodColumnName);
                TimeZoneInfo reportTimeZone = this.GetReportTimeZone(m_DateRange);
                var calculator = new TimeOfUseValueCalculator(m_EnergyCostConfig.TouScheduleId, timestampOrdinal, touPeriodOrdinal, reportTimeZone);
                ValreNex.Reporting.Processor.DataProcessor processor = new ValreNex.Reporting.Processor.DataProcessor(base.IsAbortRequested);
                processor.ProcessRows(energyCostDataTable, calculator);
                energyCostDataTable = this.RemoveRowsWithoutTimeOfUseValues(energyCostDataTable);
            }

            return energyCostDataTable;
        }

        private DataTable CalculateTimeOfUseValues(DataTable inputTable)
        {
            return this.CalculateTimeOfUseValues(inputTable, "TimestampUtc", "TouPeriod");
        }

        private StringDataWriter ConfigureMeasurementCategoryWriter(string measurementCategory, DataTable destinationTable)
        {
            int outputOrdinal = destinationTable.Columns.IndexOf("MeasurementCategory");
            StringDataWriter writer = new StringDataWriter(outputOrdinal, measurementCategory);
            return writer;
        }

        /// <summary>
        /// Looks up the column positions once so the processor can fill the time zone key, the time
        /// zone name and the local Timestamp for every row from SourceId and TimestampUtc.
        /// </summary>
        private TimeProcessor ConfigureTimeProcessor(DataTable destinationTable)
        {
            int sourceIdOrdinal = destinationTable.Columns.IndexOf("SourceId");
            int timestamUtcOrdinal = destinationTable.Columns.IndexOf("TimestampUtc");
            int timeZoneKeyOrdinal = destinationTable.Columns.IndexOf("TimeZoneKey");
            int timeZoneNameOrdinal = destinationTable.Columns.IndexOf("TimeZoneName");
            int timestampOrdinal = destinationTable.Columns.IndexOf("Timestamp");

            var timeZone = this.GetReportTimeZone(m_DateRange);
            TimeProcessor processor = new TimeProcessor(m_DateRange.SelectedTimeZone, sourceIdOrdinal, timestamUtcOrdinal, 
			                                            timeZoneKeyOrdinal, timeZoneNameOrdinal, timestampOrdinal, timeZone);
            return processor;
        }

        /// <summary>
        /// Builds a DataView filter on the formatted column names. For example, id 12 without TOU
        /// rates gives "(col = 12)". With TOU rates and the period On Peak, it gives "(col = 12)
        /// AND (col = 'On Peak')". The period name is inserted inside quotes exactly as given.
        /// </summary>
        private string BuildMeasurementRateFilterExpression(int measurementId, string touPeriodName)
        {
            var column = this.FormatColumnName("MeasurementId");
            string filterExpression = string.Format("({0} = {1})", column, measurementId);
            StringBuilder builder = new StringBuilder(filterExpression);
            if (m_EnergyCostConfig.UseTouRates)
            {
                builder.Append(" AND ");
                var touColumn = this.FormatColumnName("TouPeriod");
                string touFilter = string.Format("({0} = '{1}')", touColumn, touPeriodName);
                builder.Append(touFilter);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Takes each distinct MeasurementId, paired with TouPeriod when TOU rates are on, and
        /// finds its rate through the logical name. The rate value is written to every row that
        /// matches the same filter. Combinations without a rate leave those rows' Rate untouched,
        /// so their cost cannot be computed.
        /// </summary>
        private void AddMeasurementRates(DataTable destinationTable, List<EnergyCostMeasurementRateArgument> rates, LogicalMeasurementCollection logicalMeasurementCollection)
        {
            List<string> columnsToSelect = new List<string>();
            columnsToSelect.Add("MeasurementId");
            if (m_EnergyCostConfig.UseTouRates)
            {
                columnsToSelect.Add("TouPeriod");
            }
            DataTable measurements = destinationTable.DefaultView.ToTable(true, columnsToSelect.ToArray());
            foreach (DataRow row in measurements.Rows)
            {
                // select the matching rates for each measurement
                if (!row.IsNull("MeasurementId"))
                {
                    // The direct cast requires the column to hold Int32 values.
                    int measurementId = (int)row["MeasurementId"];
                    string measurementName = logicalMeasurementCollection.GetLogicalNameForMeasurementId(measurementId);
                    string touPeriod = string.Empty;
                    EnergyCostMeasurementRateArgument rate = null;
                    if ((m_EnergyCostConfig.UseTouRates))
                    {
                        // A null period becomes a null string here; in that case the filter still
                        // uses an empty string for the period.
                        touPeriod = row["TouPeriod"] as string;
                        rate = m_EnergyCostConfig.GetMeasurementRate(rates, measurementName, touPeriod);
                    }
                    else
                    {
                        rate = m_EnergyCostConfig.GetMeasurementRate(rates, measurementName);
                    }

                    if ((rate != null))
                    {
                        string filterExpression = BuildMeasurementRateFilterExpression(measurementId, touPeriod);
                        // Create a filtered view
                        DataView view = new DataView(destinationTable, filterExpression, string.Empty, DataViewRowState.CurrentRows);
                        if (view.Count > 0)
                        {
                            // Write the rate value to each matching row
                            view.AllowEdit = true;
                            foreach (DataRowView viewRow in view)
                            {
                                viewRow["Rate"] = rate.RateValue;
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns IsMainMeter into a computed column that is true where SourceId equals the main
        /// meter's data store id. This happens only with demand rates, coincident demand, a
        /// non-empty table and an existing column. GetMainMeterDataStoreId throws if the main meter
        /// has no mapping.
        /// </summary>
        private void AddMainMeterIndicator(DataTable destinationTable)
        {
            if (this.AreDemandRatesDefined() && m_EnergyCostConfig.IsCoincidentDemand && DatabaseTools.DoesDataTableContainData(destinationTable) && destinationTable.Columns.Contains("IsMainMeter"))
            {
                DataColumn mainMeterColumn = destinationTable.Columns["IsMainMeter"];
                if (m_EnergyCostConfig.IsCoincidentDemand)
                {
                    string sourceIdColumn = this.FormatColumnName("SourceId");
                    string mainMeterExpression = string.Format("IIF({0} = {1}, true, false)", sourceIdColumn, GetMainMeterDataStoreId());
                    mainMeterColumn.Expression = mainMeterExpression;
                }
                else
                {
                    ConstantValueProcessor falseProcessor = new ConstantValueProcessor(mainMeterColumn.Ordinal, false);
                    DataProcessor processor = new DataProcessor(base.IsAbortRequested);
                    processor.ProcessRows(destinationTable, falseProcessor);
                }
            }
        }

        /// <summary>
        /// Runs both mappings in a single pass over the rows, energy first and then demand, writing
        /// the logical measurement name into MeasurementName for ids each collection knows.
        /// </summary>
        private void AddLogicalMeasurementMetaData(DataTable destinationTable)
        {
            if (DatabaseTools.DoesDataTableContainData(destinationTable))
            {
                int measurementIdOrdinal = destinationTable.Columns.IndexOf("MeasurementId");
                int channelNameOrdinal = destinationTable.Columns.IndexOf("MeasurementName");
                var energyProcessor = new LogicalMeasurementMetaDataProcessor(m_EnergyMeasurements.MeasurementIdToLogicalNameMappings, measurementIdOrdinal, channelNameOrdinal);
                var demandProcessor = new LogicalMeasurementMetaDataProcessor(m_DemandMeasurements.MeasurementIdToLogicalNameMappings, measurementIdOrdinal, channelNameOrdinal);

                DataProcessor processor = new DataProcessor(base.IsAbortRequested);
                processor.ProcessRows(destinationTable, energyProcessor, demandProcessor);
            }
        }

        /// <summary>
        /// Combines the identities of both collections; the step is skipped when the table is empty
        /// or no identities exist.
        /// </summary>
        private void AddMeasurementMetaData(DataTable destinationTable)
        {
            if (DatabaseTools.DoesDataTableContainData(destinationTable))
            {
                IdentityMappingCollection measurementIdentities = this.GetAllMeasurementIdentities();
                if (EnergyAndDemandCostViewProvider.AreIdentitiesAvailable(measurementIdentities))
                {
                    MeasurementMetaDataProcessor processor = this.ConfigureMeasurementMetaDataProcessor(destinationTable, measurementIdentities, "MeasurementId", 
					                                                                               "MeasurementName", "MeasurementUnitName");
                    DataProcessor dataProcessor = new DataProcessor(this.IsAbortRequested);
                    dataProcessor.ProcessRows(destinationTable, processor);
                }
            }
        }

        /// <summary>
        /// Energy identities come first and demand identities follow; entries are appended, not
        /// merged.
        /// </summary>
        public IdentityMappingCollection GetAllMeasurementIdentities()
        {
            IdentityMappingCollection allMeasurementIdentities = new IdentityMappingCollection();
            allMeasurementIdentities.AddRange(m_EnergyMeasurements.GetAllMeasurementIdentities());
            allMeasurementIdentities.AddRange(m_DemandMeasurements.GetAllMeasurementIdentities());
            return allMeasurementIdentities;
        }

        /// <summary>
        /// Raw logged data goes through interval calculation and is merged into a fresh sample
        /// table. The irregular interval check runs at most until it first returns false. The rows
        /// then get time-of-use periods and are summed per source and measurement, and also per
        /// period when TOU rates are on. The summed rows then get source names, the Energy category
        /// and rates.
        /// </summary>
        private DataTable GetEnergyData()
        {
            DataTable finalTable = this.GetSampleDataTable();
            if (this.AreEnergyRatesDefined())
            {
                DataTable rawEnergyData = this.GetRawEnergyData();
                this.CalculateIntervalData(rawEnergyData);
                DataTable filteredEnergyData = this.GetSampleDataTable();
                this.MergeData(filteredEnergyData, rawEnergyData);
                if (!m_IrregularIntervalDataMessagePosted)
                {
                    m_IrregularIntervalDataMessagePosted = !CheckForIrregularIntervalData(
                        filteredEnergyData, 
						filteredEnergyData.Columns.IndexOf("TimestampUtc"), 
                        filteredEnergyData.Columns.IndexOf("SourceId"), 
                        filteredEnergyData.Columns.IndexOf("MeasurementId"),
                        m_DateRange.StartDateUtc, 
						m_DateRange.EndDateUtc);
                }
                DataTable calculatedEnergyData = this.CalculateTimeOfUseValues(filteredEnergyData);
                // Sums Value grouped by SourceId and MeasurementId, and also by TouPeriod when the
                // configuration enables TOU rates.
                DataTable summedTable = this.CalculateSums(calculatedEnergyData, "SourceId", "MeasurementId", "Value", m_EnergyCostConfig.UseTouRates, "TouPeriod");
                this.MergeData(finalTable, summedTable);

                if (DatabaseTools.DoesDataTableContainData(finalTable))
                {
                    int sourceIdOrdinal = finalTable.Columns.IndexOf("SourceId");
                    int sourceNameOrdinal = finalTable.Columns.IndexOf("SourceName");
                    int energyTypeOrdinal = finalTable.Columns.IndexOf("MeasurementCategory");
                    var sourceProcessor = this.ConfigureSourceMetaDataProcessor(finalTable, m_SourceIdentityMappings, "SourceId", "SourceName");
                    StringDataWriter writer = this.ConfigureMeasurementCategoryWriter(EnergyAndDemandCostViewProvider.c_EnergyMeasurementCategory, finalTable);
                    DataProcessor processor = new DataProcessor(IsAbortRequested);
                    // Both processors fill their columns in the same pass over the rows.
                    processor.ProcessRows(finalTable, sourceProcessor, writer);
                    this.AddMeasurementRates(finalTable, m_EnergyCostConfig.EnergyMeasurementRates, m_EnergyMeasurements);
                }
            }

            return finalTable;
        }

        /// <summary>
        /// Returns the mappings resolved by GetIdentities; before the first GetData run this is
        /// null.
        /// </summary>
        protected override IEnumerable<IIdentityMapping> GetSourceIdentities()
        {
            return m_SourceIdentityMappings;
        }

        /// <summary>
        /// Makes one logged-data call per source, passing only that source's mapping. Sources
        /// without a data store id, or without any energy measurement resolved for it, are skipped.
        /// </summary>
        private DataTable GetRawEnergyData()
        {
            DataTable finalTable = this.GetSampleDataTable();

            foreach (SourceIdentityMapping mapping in m_SourceIdentityMappings)
            {
                if ((mapping.DataStoreId != null))
                {
                    IdentityMappingCollection newCollection = new IdentityMappingCollection();
                    newCollection.Add(mapping);

                    string dataStoreId = mapping.DataStoreId;
                    IdentityMappingCollection measurementMappings = m_EnergyMeasurements.GetMeasurementIdentities(dataStoreId);
                    if ((measurementMappings != null) && (measurementMappings.Count > 0))
                    {
                        DataTable energyTable = this.GetLoggedData(DataAccess, newCollection, measurementMappings, m_DateRange);
                        this.MergeData(finalTable, energyTable);
                    }
                }
            }
            return finalTable;
        }

        /// <summary>
        /// Demand data flows through several steps. Raw power-triangle readings get time-of-use
        /// periods, and then individual demand is calculated and tagged Demand. Apparent demand is
        /// then derived from the same readings and summed into either coincident demand, anchored
        /// on the main meter, or aggregated demand, each tagged with its own category. Rows whose
        /// measurement has no demand rate are removed when kVA is requested. Finally, source and
        /// time zone metadata and rates are added.
        /// </summary>
        private DataTable GetDemandData()
        {
            DataTable finalTable = this.GetSampleDataTable();
            if (this.AreDemandRatesDefined())
            {
                // Get the logical names
                List<string> demandLogicalMeasurementNames = m_DemandMeasurements.LogicalNamesWhereRatesAreConfigured;
                if ((demandLogicalMeasurementNames != null) && (demandLogicalMeasurementNames.Count > 0))
                {
                    DataProcessor processor = new DataProcessor(base.IsAbortRequested);
                    // Get the raw demand data
                    DataTable rawPowerTriangleDataTable = GetRawDemandData();
                    // Determine the ToU for each reading
                    rawPowerTriangleDataTable = CalculateTimeOfUseValues(rawPowerTriangleDataTable, "TimestampUtc", "TouPeriod");
                    // Individual demand uses the TOU-tagged readings, so its periods match the
                    // energy rows.
                    DataTable calculatedDemand = m_DemandCalculator.CalculateIndividualDemand(rawPowerTriangleDataTable, m_EnergyCostConfig.UseTouRates);
                    StringDataWriter writer = this.ConfigureMeasurementCategoryWriter(EnergyAndDemandCostViewProvider.c_DemandMeasurementCategory, calculatedDemand);
                    processor.ProcessRows(calculatedDemand, writer);
                    this.MergeData(finalTable, calculatedDemand);

                    // Calculate the coincident demand or at least the apparent demand for all loads
                    if (m_EnergyCostConfig.IsCoincidentDemand)
                    {
                        // Calculate apparent demand, we need to sum a all points before calculating coincidence
                        DataTable apparentDemand = this.m_DemandCalculator.CalculateApparentDemand(rawPowerTriangleDataTable, true);
                        // Needs the main meter's mapping; throws when the main meter was not
                        // resolved.
                        DataTable coincidentDemand = this.m_DemandCalculator.CalculateCoincidentDemand(apparentDemand, m_EnergyCostConfig.UseTouRates, GetMainMeterDataStoreId());
                        StringDataWriter coincidentWriter = this.ConfigureMeasurementCategoryWriter(EnergyAndDemandCostViewProvider.c_CoincidentDemandMeasurementCategory, coincidentDemand);
                        processor.ProcessRows(coincidentDemand, coincidentWriter);
                        this.MergeData(finalTable, coincidentDemand);
                    }
                    else
                    {
                        DataTable apparentDemand = this.m_DemandCalculator.CalculateApparentDemand(rawPowerTriangleDataTable, true);
                        // Calculate the aggregate demand
                        DataTable aggregateDemand = this.m_DemandCalculator.CalculateAggregatedDemand(apparentDemand, m_EnergyCostConfig.UseTouRates);
                        StringDataWriter aggregateWriter = this.ConfigureMeasurementCategoryWriter(EnergyAndDemandCostViewProvider.c_AggregatedDemandMeasurementCategory, aggregateDemand);
                        processor.ProcessRows(aggregateDemand, aggregateWriter);
                        this.MergeData(finalTable, aggregateDemand);
                    }
                    // kW and kVAR may have been fetched only to derive kVA, so their rows are
                    // removed unless they have rates of their own.
                    if (demandLogicalMeasurementNames.Contains("kVA"))
                    {
                        // Remove demand rows for kw/kvar
                        this.RemoveDemandRowsWithoutRates(finalTable);
                    }

                    if (DatabaseTools.DoesDataTableContainData(finalTable))
                    {
                        // Add meta source meta data
                        SourceMetaDataProcessor sourceProcessor = this.ConfigureSourceMetaDataProcessor(finalTable, m_SourceIdentityMappings, "SourceId", "SourceName");

                        // Add timezone meta data
                        TimeProcessor timeProcessor = ConfigureTimeProcessor(finalTable);

                        // run the processors
                        processor.ProcessRows(finalTable, sourceProcessor, timeProcessor);

                        this.AddMeasurementRates(finalTable, m_EnergyCostConfig.DemandMeasurementRates, m_DemandMeasurements);
                    }

                    // The message joins the recorded sources with commas; it is posted whenever
                    // the calculator has recorded null readings and a source list exists.
                    if (m_DemandCalculator.NullReadingsRecorded && m_DemandCalculator.SourcesWithNullReadings != null)
                    {
                        string message = string.Format(c_NullDemandReadingsWarningFormat, string.Join(",", m_DemandCalculator.SourcesWithNullReadings));
                        this.PostInfoMessage(c_NullDemandReadingsWarning, message);
                    }
                }
            }
            return finalTable;
        }

        /// <summary>
        /// Converts the configured main meter id to text and finds the source mapping with that
        /// control id. For example, MainMeterId 7 matches ControlId "7". That mapping's data store
        /// id is returned as an integer. An ArgumentNullException is thrown when the configuration
        /// is null or no mapping matches.
        /// </summary>
        private int GetMainMeterDataStoreId()
        {
            if ((m_EnergyCostConfig == null)) throw new ArgumentNullException("m_EnergyCostConfig", string.Format("EnergyCost configuration was null. {0}", c_NullMainMeterWarning));

            string mainMeterControlId = m_EnergyCostConfig.MainMeterId.ToString();
            IIdentityMapping mainMeterIdentityMapping = m_SourceIdentityMappings.Find(i =>
                (i != null) &&
                i.ControlId.Equals(mainMeterControlId));

            if ((mainMeterIdentityMapping == null)) throw new ArgumentNullException("mainMeterIdentityMapping", c_NullMainMeterWarning);

            int mainMeterDataStoreId = Convert.ToInt32(mainMeterIdentityMapping.DataStoreId);
            return mainMeterDataStoreId;
        }

        /// <summary>
        /// Calls the power-triangle procedure once per source that has a data store id, then merges
        /// each result into a table shaped by the calculator. Measurement names a source lacks are
        /// sent as DBNull. Start and end dates are formatted to the second with the invariant
        /// culture, so the query text does not depend on the server locale.
        /// </summary>
        private DataTable GetRawDemandData()
        {
            DataTable demandData = m_DemandCalculator.CreateNewDemandDataTable();
            DateTime startDateUtc = m_DateRange.StartDateUtc;
            DateTime endDateUtc = m_DateRange.EndDateUtc;

            foreach (SourceIdentityMapping mapping in m_SourceIdentityMappings)
            {
                if ((mapping.DataStoreId != null))
                {
                    string dataStoreId = mapping.DataStoreId;
                    string activePowerName = m_DemandMeasurements.GetMeasurementNameForLogicalMeasurementAndSource("kW", dataStoreId);
                    string reactivePowerName = m_DemandMeasurements.GetMeasurementNameForLogicalMeasurementAndSource("kVAR", dataStoreId);
                    string apparentPowerName = m_DemandMeasurements.GetMeasurementNameForLogicalMeasurementAndSource("kVA", dataStoreId);

                    ParameterCollection parameters = new ParameterCollection();
                    parameters.AddInputParameter("@SourceIDs", DatabaseTools.DBNullIfNull(dataStoreId.ToString()));
                    parameters.AddInputParameter("@ActiveMeasurementName", DatabaseTools.DBNullIfNull(activePowerName));
                    parameters.AddInputParameter("@ReactiveMeasurementName", DatabaseTools.DBNullIfNull(reactivePowerName));
                    parameters.AddInputParameter("@ApparentMeasurementName", DatabaseTools.DBNullIfNull(apparentPowerName));
                    parameters.AddInputParameter("@StartDatesUtc", startDateUtc.ToString(DatabaseTools.SortableDatetimeComparisonFormatToTheSecond, CultureInfo.InvariantCulture));
                    parameters.AddInputParameter("@EndDatesUtc", endDateUtc.ToString(DatabaseTools.SortableDatetimeComparisonFormatToTheSecond, CultureInfo.InvariantCulture));
                    DataTable powerTable = DataAccess.ExecuteTableProcedure("ReportData", "dbo.spDAL_GetPowerTriangleData", parameters);

                    this.MergeData(demandData, powerTable);
                }
            }

            return demandData;
        }

        /// <summary>
        /// Creates one expected pair per source with a data store id and a null measurement, so the
        /// no-data check runs per source rather than per measurement.
        /// </summary>
        protected IList<Pair> GetExpectedPairs()
        {
            List<Pair> expectedPairs = new List<Pair>(m_SourceIdentityMappings.Count);
            foreach (IIdentityMapping mapping in m_SourceIdentityMappings)
            {
                if ((mapping.DataStoreId != null))
                {
                    Pair pair = ViewProviderBase.CreateSourceMeasurementPair(mapping, null);
                    expectedPairs.Add(pair);
                }
            }
            return expectedPairs;
        }
        #endregion
    }
}
