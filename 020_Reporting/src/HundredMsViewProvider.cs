/*
 * Produces the hundred-millisecond report view: logged values for chosen sources and measurements
 * over a date range. Argument envelopes are routed by name to fill the source list, measurement
 * list and date range fields, which loading, processing and validation all read. GetData loads
 * logged rows through the data-access layer, merges them into an empty schema table, then runs
 * source, measurement and time processors over the rows to fill names and local times. Identity
 * mappings for sources and measurements are resolved lazily once and shared by all of these steps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;

using ValreNex.Data;
using ValreNex.Reporting.Processor;
using ValreNex.Reporting.View.Platform;
using ValreNex.Reporting.View.Processor;
using ValreNex.Reporting.View.ViewArguments;
using ValreNex.Reporting.View.Validation;
using ValreNex.Reporting.Common;

namespace ValreNex.Reporting.View.Provider
{
    [Export(typeof(IViewProvider))]
    public class HundredMsViewProvider : ViewProviderBase, ILicensableFeature
    {
        /// <summary>
        /// Built on first read of TableSchema unless a derived class sets it first.
        /// </summary>
        protected ITableSchema m_TableSchema;

        protected SourceIdListArgument m_SourceIds;
        protected MeasurementIdListArgument m_MeasurementIds;
        protected DateRangeArgument m_DateRange;

        /// <summary>
        /// Cached results of resolving the argument id lists; null until the matching property is
        /// first read.
        /// </summary>
        private IdentityMappingCollection m_SourceIdentities;
        private IdentityMappingCollection m_MeasurementIdentities;

        /// <summary>
        /// Guards the lazy creation of both identity caches.
        /// </summary>
        protected object m_Lock = new object();

        protected override ITableSchema TableSchema
        {
            get
            {
                if (m_TableSchema == null)
                {
                    m_TableSchema = new HundredMsSchema();
                }

                return m_TableSchema;
            }
        }

        protected override DataTable GetData()
        {
            DataTable data = GetRawData();
            // Processing runs after merging so the row processors find the schema's name and time
            // columns in the table.
            ProcessData(data);

            return data;
        }

        protected override PlatformDataAccess GetPlatformDataAccessInstance()
        {
            return PlatformDataAccessFactory.GetInstance();
        }

        protected override void DeserializeViewArgument(ArgumentEnvelope argument)
        {
            if (argument == null)
            {
                return;
            }

            // Names not listed here are ignored; the listed names match those returned by
            // GetArgumentNames.
            switch (argument.ArgumentName)
            {
                case "MultipleSources":
                    DeserializeSourceIdsArgument(argument);
                    break;
                case "MultipleMeasurements":
                    DeserializeMeasurementIdsArgument(argument);
                    break;
                case "DateRange":
                    DeserializeDateRangeArgument(argument);
                    break;
            }
        }

        public override string[] GetArgumentNames()
        {
            string[] argumentNames = new string[3]
                {
                    "MultipleSources",
                    "MultipleMeasurements",
                    "DateRange"
                };

            return argumentNames;
        }

        protected override Boolean ValidateDataTable(DataTable dataTable)
        {
            // The per-pair and row-limit checks run only when this first check returns true; the
            // DST check runs either way, and only this first result is returned.
            Boolean result = CheckForNoData(dataTable);

            if (result)
            {
                // Expected pairs are the source/measurement combinations with resolved ids,
                // compared against the table by the source and measurement column positions.
                IList<Pair> expectedPairs = GetExpectedPairs();
                CheckForNoData(dataTable,
                                         expectedPairs,
                                         dataTable.Columns.IndexOf(HundredMsSchema.SourceIdColumn),
                                         dataTable.Columns.IndexOf(HundredMsSchema.MeasurementIdColumn));
                CheckForExcelRowCountLimit(dataTable, new DataColumn[] { dataTable.Columns[HundredMsSchema.SourceIdColumn], dataTable.Columns[HundredMsSchema.MeasurementIdColumn] });
            }

            CheckForDstTransition(m_DateRange);
            return result;
        }

        #region ILicensableFeature Members

        public string FeatureId
        {
            get { return "IE7_100MS_Report"; }
        }

        #endregion

        public override string Name
        {
            get { return "ReportView_HundredMs"; }
        }

        protected IdentityMappingCollection SourceIdentities
        {
            get
            {
                // Resolution happens at most once under the lock, and the result is never rebuilt,
                // so MultipleSources must be deserialized before the first access or later changes
                // to m_SourceIds are not seen.
                lock (m_Lock)
                {
                    if (m_SourceIdentities == null)
                    {
                        m_SourceIdentities = DataAccess.GetSourceIdentityMappingCollection(m_SourceIds);
                    }
                }

                return m_SourceIdentities;
            }
        }

        protected IdentityMappingCollection MeasurementIdentities
        {
            get
            {
                // Same one-time caching for measurements: once built, later changes to
                // m_MeasurementIds are not seen.
                lock (m_Lock)
                {
                    if (m_MeasurementIdentities == null)
                    {
                        m_MeasurementIdentities = DataAccess.GetMeasurementIdentityMappingCollection(m_MeasurementIds);
                    }
                }

                return m_MeasurementIdentities;
            }
        }

        protected void DeserializeSourceIdsArgument(ArgumentEnvelope argument)
        {
            // A payload that cannot be decoded stops the view with
            // ArgumentDeserializationException naming the argument and its expected type.
            if (!Serializer.TryDeserialize<SourceIdListArgument>(argument.ArgumentData, out m_SourceIds))
            {
                throw new ArgumentDeserializationException("MultipleSources", typeof(SourceIdListArgument));
            }
        }

        protected void DeserializeMeasurementIdsArgument(ArgumentEnvelope argument)
        {
            // Same failure rule as the source list.
            if (!Serializer.TryDeserialize<MeasurementIdListArgument>(argument.ArgumentData, out m_MeasurementIds))
            {
                throw new ArgumentDeserializationException("MultipleMeasurements", typeof(MeasurementIdListArgument));
            }
        }

        protected void DeserializeDateRangeArgument(ArgumentEnvelope argument)
        {
            if (!Serializer.TryDeserialize<DateRangeArgument>(argument.ArgumentData, out m_DateRange))
            {
                throw new ArgumentDeserializationException("DateRange", typeof(DateRangeArgument));
            }
        }

        protected IList<Pair> GetExpectedPairs()
        {
            // Capacity is the full cross product, e.g. 3 sources times 4 measurements reserves 12;
            // pairs where either side has no data-store id are skipped, so the list may hold
            // fewer.
            List<Pair> expectedPairs = new List<Pair>(SourceIdentities.Count * MeasurementIdentities.Count);

            foreach (IIdentityMapping sourceIdentity in SourceIdentities)
            {
                foreach (IIdentityMapping measurementIdentity in MeasurementIdentities)
                {
                    if (sourceIdentity.DataStoreId != null && measurementIdentity.DataStoreId != null)
                    {
                        Pair pair = CreateSourceMeasurementPair(sourceIdentity, measurementIdentity);
                        expectedPairs.Add(pair);
                    }
                }
            }

            return expectedPairs;
        }

        private DataTable GetRawData()
        {
            // Logged rows for all resolved identities in the range are fetched with no data points
            // excluded, then merged into a fresh table with the schema's columns.
            DataTable loggedData = GetLoggedData(DataAccess, SourceIdentities, MeasurementIdentities, m_DateRange, DataPointExclusionMethod.None);
            DataTable data = GetSampleDataTable();

            MergeData(data, loggedData);

            return data;
        }

        private void ProcessData(DataTable data)
        {
            // A null or empty table skips processing entirely, so no processors or time zone
            // lookups are created.
            if (data != null && data.Rows != null && data.Rows.Count > 0)
            {
                Int32 sourceIdColumn = data.Columns.IndexOf(HundredMsSchema.SourceIdColumn);
                Int32 sourceNameColumn = data.Columns.IndexOf(HundredMsSchema.SourceNameColumn);
                // Only the source id and name positions are given; the other four slots get -1,
                // the same value IndexOf returns for an absent column.
                SourceMetaDataProcessor sourceProcessor = new SourceMetaDataProcessor(SourceIdentities, sourceIdColumn, sourceNameColumn, -1, -1, -1, -1);

                Int32 measurementType = data.Columns.IndexOf(HundredMsSchema.MeasurementIdColumn);
                Int32 measurementNameColumn = data.Columns.IndexOf(HundredMsSchema.MeasurementNameColumn);
                Int32 measurementUnitName = data.Columns.IndexOf(HundredMsSchema.MeasurementUnitNameColumn);
                // Measurement id, name and unit-name are the only positions passed, and the
                // measurement argument's UseEngineeringNames flag is handed on too.
                MeasurementMetaDataProcessor measurementProcessor = new MeasurementMetaDataProcessor(MeasurementIdentities, -1, -1, -1, measurementType,
                                                                                                     measurementNameColumn, -1, -1, -1, -1, -1, measurementUnitName, m_MeasurementIds.UseEngineeringNames);

                Int32 timestampUtcColumn = data.Columns.IndexOf(HundredMsSchema.TimestampUtcColumn);
                Int32 timeZoneKeyNameColumn = data.Columns.IndexOf(HundredMsSchema.TimeZoneKeyNameColumn);
                Int32 timeZoneNameColumn = data.Columns.IndexOf(HundredMsSchema.TimeZoneNameColumn);
                Int32 timestampOutputColumn = data.Columns.IndexOf(HundredMsSchema.TimestampColumn);
                // Both the zone info and the selected zone name come from the DateRange argument,
                // so local times follow the zone stored there.
                TimeZoneInfo tzi = m_DateRange.GetTimeZoneInfo();
                TimeProcessor timeProcessor = new TimeProcessor(m_DateRange.SelectedTimeZone, -1,
                                                                timestampUtcColumn, timeZoneKeyNameColumn, timeZoneNameColumn, timestampOutputColumn, tzi);

                // IsAbortRequested is handed to the DataProcessor, which then runs the three row
                // processors over the table.
                DataProcessor processor = new DataProcessor(IsAbortRequested);
                processor.ProcessRows(data, new IRowProcessor[] { sourceProcessor, measurementProcessor, timeProcessor });
            }
        }
    }
}
