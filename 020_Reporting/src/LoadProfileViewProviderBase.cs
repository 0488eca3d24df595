/*
 * Serves as the base for load profile report views. It collects three view arguments (source ids,
 * date range and measurement set name), resolves the active, reactive and apparent measurements to
 * read for each source, and fetches their data one source at a time through a stored procedure. It
 * also offers helpers that build row processors wired to the column indexes of a given table.
 * DeserializeViewArgument must have received all three arguments before GetIdentities runs.
 * GetIdentities must run before GetRawData, GetDefaultMeasurementId and the Configured helpers,
 * because those read the source mappings and load profile measurements it fills. The measurement
 * set selects a "LoadProfileDemand" or "LoadProfilePower" configuration, and any other value
 * throws.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;

using ValreNex.Classification.Data;
using ValreNex.Data;
using ValreNex.Reporting.View.Platform;
using ValreNex.Reporting.View.Processor;
using ValreNex.Reporting.View.ViewArguments;
using ValreNex.Utilities;

namespace ValreNex.Reporting.View.Provider
{
    public abstract class LoadProfileViewProviderBase : ViewProviderBase, ValreNex.Reporting.Common.ILicensableFeature
    {
        /// <summary>
        /// True only when the measurement set equals "Demand" ignoring case; Equals is called on
        /// the field itself, so a null set throws NullReferenceException here.
        /// </summary>
        public bool IsDemand
        {
            get
            {
                bool isDemand = false;

                if (m_MeasurementSet.Equals(c_DemandMeasurementSet, StringComparison.InvariantCultureIgnoreCase))
                {
                    isDemand = true;
                }

                return isDemand;
            }
        }

        /// <summary>
        /// True only when the measurement set equals "Power" ignoring case; like IsDemand, it
        /// throws on a null set.
        /// </summary>
        public bool IsPower
        {
            get
            {
                bool isPower = false;

                if (m_MeasurementSet.Equals(c_ValreNexSet, StringComparison.InvariantCultureIgnoreCase))
                {
                    isPower = true;
                }

                return isPower;
            }
        }

        /// <summary>
        /// These names are the ones DeserializeViewArgument recognises, one per case.
        /// </summary>
        public override string[] GetArgumentNames()
        {
            string[] argumentNames = new string[] { "MultipleSources", "DateRange", "MeasurementSet" };
            return argumentNames;
        }
        protected const string c_MeasurementNotResolvedWarningCode = "NODATAFORSOURCEORMEASUREMENT";
        protected const string c_MeasurementNotResolvedWarningFormat = "A power triangle system measurement was not resolved for source: {0}";
        /// <summary>
        /// Filled in with the received set name followed by the two supported names, giving for
        /// example "Unsupported measurement set 'Energy'. Supported sets: Demand,Power."
        /// </summary>
        private const string c_MeasurementSetNotRecognizedWarningFormat = "Unsupported measurement set '{0}'. Supported sets: {1},{2}.";

        /// <summary>
        /// Default measurement names for each logical measurement, one pair per measurement set;
        /// GetIdentities registers the three of the chosen set.
        /// </summary>
        private const string c_ApparentDefaultDemandMeasurementName  = "Apparent Power Sliding Window Demand Delivered";
        private const string c_ApparentDefaultValreNexName = "Apparent Power";

        private const string c_ActiveDefaultDemandMeasurementName = "Active Power Sliding Window Demand Delivered";
        private const string c_ActiveDefaultValreNexName  = "Active Power";

        private const string c_ReactiveDefaultDemandMeasurementName = "Reactive Power Sliding Window Demand Delivered";
        private const string c_ReactiveDefaultValreNexName = "Reactive Power";

        /// <summary>
        /// The prefix and one of the two suffixes are joined to form the configuration name,
        /// "LoadProfileDemand" or "LoadProfilePower".
        /// </summary>
        private const string c_LoadProfileConfigurationItemKeyPrefix = "LoadProfile"; 
        private const string c_DemandConfigurationItemKeySuffix = "Demand";
        private const string c_PowerConfigurationItemKeySuffix = "Power";
        /// <summary>
        /// The logical measurement names also serve as the source column names in the table mapping
        /// of GetRawData, where Active becomes KwValue, Reactive KvarValue and Apparent KvaValue.
        /// </summary>
        private const string c_ActiveMeasurementName = "Active";

        private const string c_RectiveMeasurementName = "Reactive";
        private const string c_ApparentMeasurementName = "Apparent";
        private string      m_MeasurementSet;

        private const string c_DemandMeasurementSet = "Demand";
        private const string c_ValreNexSet = "Power";
        protected SourceIdListArgument m_SourceIds;
        protected DateRangeArgument    m_DateRange;

        protected IdentityMappingCollection    m_SourceIdentityMappings;
        protected IdentityMappingCollection    m_MeasurementIdentityMappings;
        protected LogicalMeasurementCollection m_LoadProfileMeasurements;

        /// <summary>
        /// Null arguments and unknown names are ignored, and a repeated name overwrites the earlier
        /// value.
        /// </summary>
        protected override void DeserializeViewArgument(ArgumentEnvelope argument)
        {
            if (argument != null)
            {
                switch (argument.ArgumentName)
                {
                    case "MultipleSources":
                        m_SourceIds = Common.DeserializeSourceIdsArgument(argument);
                        break;

                    case "DateRange":
                        m_DateRange = Common.DeserializeDateRangeArgument(argument);
                        break;

                    case "MeasurementSet":
                        // The set is stored as raw text and is only validated later, in
                        // LoadProfileConfigurationKey.
                        m_MeasurementSet = argument.ArgumentData;
                        break;
                }
            }
        }

        /// <summary>
        /// Fills the source mappings and the load profile measurements that the rest of the class
        /// reads; the measurement set must be deserialized first.
        /// </summary>
        protected void GetIdentities()
        {
            m_SourceIdentityMappings = DataAccess.GetSourceIdentityMappingCollection(m_SourceIds);
            CheckSourceDataStoreIds(m_SourceIdentityMappings);

            // Throws for an unsupported set before any defaults are added, so the branches below
            // never see an unknown set.
            m_LoadProfileMeasurements = LoadProfileConfigurationKey(m_MeasurementSet);

            // Because the switch above accepts only the exact strings "Demand" and "Power",
            // exactly one of these two branches runs once it has returned.
            if (IsDemand)
            {
                m_LoadProfileMeasurements.AddLogicalMeasurement(c_ApparentMeasurementName, c_ApparentDefaultDemandMeasurementName);
                m_LoadProfileMeasurements.AddLogicalMeasurement(c_ActiveMeasurementName, c_ActiveDefaultDemandMeasurementName);
                m_LoadProfileMeasurements.AddLogicalMeasurement(c_RectiveMeasurementName, c_ReactiveDefaultDemandMeasurementName);
            }
            else if (IsPower)
            {
                m_LoadProfileMeasurements.AddLogicalMeasurement(c_ApparentMeasurementName, c_ApparentDefaultValreNexName);
                m_LoadProfileMeasurements.AddLogicalMeasurement(c_ActiveMeasurementName, c_ActiveDefaultValreNexName);
                m_LoadProfileMeasurements.AddLogicalMeasurement(c_RectiveMeasurementName, c_ReactiveDefaultValreNexName);
            }

            // Identities are initialised only after the defaults are registered, using the source
            // mappings fetched above.
            m_LoadProfileMeasurements.InitializeIdentities(m_SourceIdentityMappings);
        }

        protected override IEnumerable<IIdentityMapping> GetSourceIdentities()
        {
            return m_SourceIdentityMappings;
        }

        protected override IEnumerable<IIdentityMapping> GetMeasurementIdentities()
        {
            return m_MeasurementIdentityMappings;
        }

        /// <summary>
        /// Makes one stored procedure call per source that has a DataStoreId and merges each result
        /// into one table; with three sources where one has no DataStoreId, two calls are made. An
        /// empty source list returns the empty sample table.
        /// </summary>
        protected DataTable GetRawData()
        {
            DataTable resultTable = GetSampleDataTable();
            DateTime  startDateUtc           = m_DateRange.StartDateUtc;
            DateTime  endDateUtc             = m_DateRange.EndDateUtc;

            foreach (SourceIdentityMapping source in m_SourceIdentityMappings)
            {
                if (source.DataStoreId != null)
                {
                    DataTable   sourceData;
                    string      sourceId            = source.DataStoreId;

                    // A name can differ per source because the collection resolves each logical
                    // measurement against the given source id.
                    string      activeMeasurement   = m_LoadProfileMeasurements.GetMeasurementNameForLogicalMeasurementAndSource(c_ActiveMeasurementName, sourceId);
                    string      reactiveMeasurement = m_LoadProfileMeasurements.GetMeasurementNameForLogicalMeasurementAndSource(c_RectiveMeasurementName, sourceId);
                    string      apparentMeasurement = m_LoadProfileMeasurements.GetMeasurementNameForLogicalMeasurementAndSource(c_ApparentMeasurementName, sourceId);

                    ParameterCollection parameters          = new ParameterCollection();
                    parameters.AddInputParameter("@SourceIDs",              DatabaseTools.DBNullIfNull(sourceId.ToString()));
                    // Both dates are formatted with the invariant culture in a sortable format to
                    // the second, so the strings sent do not vary with the server's culture.
                    parameters.AddInputParameter("@StartDatesUtc",          startDateUtc.ToString(DatabaseTools.SortableDatetimeComparisonFormatToTheSecond, CultureInfo.InvariantCulture));
                    parameters.AddInputParameter("@EndDatesUtc",            endDateUtc.ToString(DatabaseTools.SortableDatetimeComparisonFormatToTheSecond, CultureInfo.InvariantCulture));
                    parameters.AddInputParameter("@ActiveMeasurementName",  DatabaseTools.DBNullIfNull(activeMeasurement));
                    parameters.AddInputParameter("@ReactiveMeasurementName", DatabaseTools.DBNullIfNull(reactiveMeasurement));
                    parameters.AddInputParameter("@ApparentMeasurementName", DatabaseTools.DBNullIfNull(apparentMeasurement));

                    // Renames the procedure's default "Table" result to the schema's table name
                    // and its columns to the Kw, Kvar and Kva names that the Configured helpers
                    // look up by IndexOf.
                    DataTableMapping mapping            = new DataTableMapping("Table", TableSchema.TableName);
                    mapping.ColumnMappings.Add("SourceId",                    "SourceId");            
                    mapping.ColumnMappings.Add(c_ActiveMeasurementName,    "KwValue");
                    mapping.ColumnMappings.Add(c_RectiveMeasurementName, "KvarValue");
                    mapping.ColumnMappings.Add(c_ApparentMeasurementName,      "KvaValue");
                    mapping.ColumnMappings.Add("ActiveMeasurementID",         "KwMeasurementId");
                    mapping.ColumnMappings.Add("ReactiveMeasurementID",     "KvarMeasurementId");
                    mapping.ColumnMappings.Add("ApparentMeasurementID",       "KvaMeasurementId");     
                    // A fresh sample table per source receives each result before merging.
                    DataTable   dest                    = GetSampleDataTable();
                    sourceData = DataAccess.ExecuteTableProcedure("ReportData", "spDAL_GetPowerTriangleData", parameters, dest, mapping); 
                        
                    MergeData(resultTable, sourceData);
                }
            }

            return resultTable;
        }

        protected int GetDefaultReactiveMeasurementId()
        {
            return GetDefaultMeasurementId(c_RectiveMeasurementName);
        }

        protected int GetDefaultActiveMeasurementId()
        {
            return GetDefaultMeasurementId(c_ActiveMeasurementName);
        }

        protected int GetDefaultApparentMeasurementId()
        {
            return GetDefaultMeasurementId(c_ApparentMeasurementName);
        }

        /// <summary>
        /// Looks up the logical measurement by name and turns its default measurement name into an
        /// id from the SQL measurement map, with errorIfNoMap set to false. It needs GetIdentities
        /// to have filled the load profile measurements first.
        /// </summary>
        protected int GetDefaultMeasurementId(string defaultMeasurementName)
        {
            LogicalMeasurement measurement = m_LoadProfileMeasurements.GetLogicalMeasurement(defaultMeasurementName);

            // get the measurement map object
            SqlMeasurementMap measurementMap = GetMeasurementMap();

            int measurementId = measurementMap.GetSqlMapIDFromStandardName(measurement.DefaultMeasurementName, false /*errorIfNoMap*/);

            return measurementId;
        }

        /// <summary>
        /// A new map object is built on each call; none is cached.
        /// </summary>
        private SqlMeasurementMap GetMeasurementMap()
        {
            return new SqlMeasurementMap("ION_Network");
        }

        /// <summary>
        /// DataColumnCollection.IndexOf gives -1 for a column the table lacks, which is also the
        /// value passed literally for the last four positions.
        /// </summary>
        protected SourceMetaDataProcessor ConfiguredSourceMetaDataProcessor(DataTable dt)
        {
            int sourceIdColumnIndex   = dt.Columns.IndexOf("SourceId");
            int sourceNameColumnIndex = dt.Columns.IndexOf("SourceName");

            SourceMetaDataProcessor processor = new SourceMetaDataProcessor(m_SourceIdentityMappings,
                sourceIdColumnIndex,
                sourceNameColumnIndex,
                -1,
                -1,
                -1,
                -1);

            return processor;
        }

        /// <summary>
        /// Reads the indexes of the three value columns that the table mapping in GetRawData
        /// produces.
        /// </summary>
        protected KvaReadingCalculator ConfiguredKvaReadingCalculator(DataTable dt)
        {
            int khwColumnIndex       = dt.Columns.IndexOf("KwValue");
            int kvarColumnIndex     = dt.Columns.IndexOf("KvarValue");
            int kvaColumnIndex       = dt.Columns.IndexOf("KvaValue");

            KvaReadingCalculator processor = new KvaReadingCalculator(khwColumnIndex, kvarColumnIndex, kvaColumnIndex);

            return processor;
        }

        /// <summary>
        /// The processor gets both the selected time zone type and the zone info resolved from the
        /// same date range, so the date range argument must be set before this is called.
        /// </summary>
        protected TimeProcessor ConfiguredTimeProcessor(DataTable dt)
        {
            int timeZoneKeyColumnIndex  = dt.Columns.IndexOf("TimeZoneKey");
            int timeZoneNameColumnIndex = dt.Columns.IndexOf("TimeZoneName");
            int timestampUtcColumnIndex = dt.Columns.IndexOf("TimestampUtc");
            int timestampColumnIndex    = dt.Columns.IndexOf("Timestamp");

            DateRangeArgument.TimeZoneType selectedTimeZone = m_DateRange.SelectedTimeZone;
            TimeZoneInfo localTimeZoneInfo = GetReportTimeZone(m_DateRange);

            TimeProcessor processor = new TimeProcessor(selectedTimeZone,
                -1,
                timestampUtcColumnIndex,
                timeZoneKeyColumnIndex,
                timeZoneNameColumnIndex,
                timestampColumnIndex,
                localTimeZoneInfo);

            return processor;
        }

        /// <summary>
        /// The three measurement helpers differ only in their column name prefix, and each passes
        /// every measurement identity the load profile collection holds.
        /// </summary>
        protected MeasurementMetaDataProcessor ConfiguredKwMeasurementMetaDataProcessor(DataTable dt)
        {
            IdentityMappingCollection ids = m_LoadProfileMeasurements.GetAllMeasurementIdentities();
            MeasurementMetaDataProcessor processor = ConfigureMeasurementMetaDataProcessor(dt, ids, "KwMeasurementId", "KwMeasurementName", "KwMeasurementUnitName", "KwMeasurementUnitShortName");
            return processor;
        }

        protected MeasurementMetaDataProcessor ConfiguredKvarMeasurementMetaDataProcessor(DataTable dt)
        {
            IdentityMappingCollection ids = m_LoadProfileMeasurements.GetAllMeasurementIdentities();
            MeasurementMetaDataProcessor processor = ConfigureMeasurementMetaDataProcessor(dt, ids, "KvarMeasurementId", "KvarMeasurementName", "KvarMeasurementUnitName", "KvarMeasurementUnitShortName");
            return processor;
        }

        protected MeasurementMetaDataProcessor ConfiguredKvaMeasurementMetaDataProcessor(DataTable dt)
        {
            IdentityMappingCollection ids = m_LoadProfileMeasurements.GetAllMeasurementIdentities();
            MeasurementMetaDataProcessor processor = ConfigureMeasurementMetaDataProcessor(dt, ids, "KvaMeasurementId", "KvaMeasurementName", "KvaMeasurementUnitName", "KvaMeasurementUnitShortName");
            return processor;
        }

        /// <summary>
        /// The logical processors read an id column and write to a name column, using the
        /// collection's map from measurement id to logical name.
        /// </summary>
        protected LogicalMeasurementMetaDataProcessor ConfiguredKwLogicalMeasurementMetaDataProcessor(DataTable dt)
        {
            LogicalMeasurementMetaDataProcessor processor = new LogicalMeasurementMetaDataProcessor(m_LoadProfileMeasurements.MeasurementIdToLogicalNameMappings, dt.Columns.IndexOf("KwMeasurementId"), dt.Columns.IndexOf("KwMeasurementName"));
            return processor;
        }

        protected LogicalMeasurementMetaDataProcessor ConfiguredKvarLogicalMeasurementMetaDataProcessor(DataTable dt)
        {
            LogicalMeasurementMetaDataProcessor processor = new LogicalMeasurementMetaDataProcessor(m_LoadProfileMeasurements.MeasurementIdToLogicalNameMappings, dt.Columns.IndexOf("KvarMeasurementId"), dt.Columns.IndexOf("KvarMeasurementName"));
            return processor;
        }

        protected LogicalMeasurementMetaDataProcessor ConfiguredKvaLogicalMeasurementMetaDataProcessor(DataTable dt)
        {
            LogicalMeasurementMetaDataProcessor processor = new LogicalMeasurementMetaDataProcessor(m_LoadProfileMeasurements.MeasurementIdToLogicalNameMappings, dt.Columns.IndexOf("KvaMeasurementId"), dt.Columns.IndexOf("KvaMeasurementName"));
            return processor;
        }

        /// <summary>
        /// Maps the set to a configuration name; for example "Power" gives "LoadProfilePower". The
        /// switch compares case-sensitively, so "power" or null reaches the default branch and
        /// throws ApplicationException.
        /// </summary>
        private LogicalMeasurementCollection LoadProfileConfigurationKey(string measurementSet)
        {
            string configurationSetName = null;

            switch (measurementSet)
            {
                case c_DemandMeasurementSet:
                    configurationSetName = String.Format("{0}{1}", c_LoadProfileConfigurationItemKeyPrefix, c_DemandConfigurationItemKeySuffix);
                    break;
                case c_ValreNexSet:
                    configurationSetName = String.Format("{0}{1}", c_LoadProfileConfigurationItemKeyPrefix, c_PowerConfigurationItemKeySuffix);
                    break;
                default:
                    String message = String.Format(c_MeasurementSetNotRecognizedWarningFormat, m_MeasurementSet, c_DemandMeasurementSet, c_ValreNexSet);
                    throw new ApplicationException(message);
            }

            return new LogicalMeasurementCollection(configurationSetName);
        }


        // Returns a reasonable set of defaults for retrieving 
        // measurement id and name from a destination table.
        private MeasurementMetaDataProcessor ConfigureMeasurementMetaDataProcessor(DataTable destinationTable, IdentityMappingCollection measurementIdentities, string measurementIdColumnName, string measurementNameColumnName, string measurementUnitNameColumnName, string measurementUnitShortNameColumnName)
        {
            MeasurementMetaDataProcessor processor = new MeasurementMetaDataProcessor();
            // When the table holds no data, the processor is returned with its default property
            // values and no indexes set.
            if (DatabaseTools.DoesDataTableContainData(destinationTable))
            {
                int measurementIdColumnIndex        = destinationTable.Columns.IndexOf(measurementIdColumnName);
                int measurementNameColumnIndex      = destinationTable.Columns.IndexOf(measurementNameColumnName);
                int measurementUnitNameColumnIndex  = destinationTable.Columns.IndexOf(measurementUnitNameColumnName);
                int measurementUnitShortNameColumnIndex  = destinationTable.Columns.IndexOf(measurementUnitShortNameColumnName);

                processor.MeasurementIdentityMappings = measurementIdentities;
                processor.IdColumnIndex               = measurementIdColumnIndex;
                processor.NameOutputColumnIndex       = measurementNameColumnIndex;
                processor.UnitNameOutputColumnIndex   = measurementUnitNameColumnIndex;
                processor.UnitShortNameOutputColumnIndex = measurementUnitShortNameColumnIndex;
            }

            return processor;                
        }

        /// <summary>
        /// Returns a fixed feature id for the licensable feature interface.
        /// </summary>
        public String FeatureId
        {
            get
            {
                return "IE7_Load_Profile";
            }
        }
    }
}
