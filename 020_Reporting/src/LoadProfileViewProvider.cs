/*
 * Builds the ReportView_LoadProfile view and is exported through MEF as an IViewProvider. GetData
 * resolves identities, fetches raw rows into a table, and then fills derived columns in one
 * ProcessRows pass driven by source, time and per-quantity measurement processors. Validation
 * works per source only, passing null for the measurement column, and the view is valid only when
 * the base checks, the no-data check and the interval-regularity check all pass.
 */
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.Data;

using ValreNex.Data;
using ValreNex.Reporting.View.Platform;
using ValreNex.Reporting.View.Processor;
using ValreNex.Reporting.View.Validation;
using ValreNex.Reporting.Processor;

namespace ValreNex.Reporting.View.Provider
{
    /// <summary>
    /// The MEF Export attribute lets composition discover this class as an IViewProvider.
    /// </summary>
    [Export(typeof(IViewProvider))]
    public class LoadProfileViewProvider : LoadProfileViewProviderBase
    {
        #region Fields

        /// <summary>
        /// Each provider instance owns its own schema, which is returned through TableSchema.
        /// </summary>
        private readonly LoadProfileSchema m_TableSchema = new LoadProfileSchema();

        #endregion

        #region Overridden Properties

        public override string Name
        {
            get { return "ReportView_LoadProfile"; }
        }

        protected override ITableSchema TableSchema
        {
            get { return this.m_TableSchema; }
        }

        #endregion

        #region Overridden Protected Methods

        /// <summary>
        /// Steps run in a fixed order: identities first, then raw data, then ProcessData, which
        /// changes rtn in place; rtn is returned as is, even when empty.
        /// </summary>
        protected override DataTable GetData()
        {
            GetIdentities();

            DataTable rtn = GetRawData();

            ProcessData(rtn);

            return rtn;
        }

        /// <summary>
        /// Unlike a check that only reads the base result, this one also folds the no-data and
        /// irregularity results into the return value.
        /// </summary>
        protected override bool ValidateDataTable(System.Data.DataTable dataTable)
        {
            bool rtn = base.ValidateDataTable(dataTable);

            IList<Pair> expectedPairs = GetExpectedPairs();

            if (rtn)
            {
                // Passing null for the measurement column makes the check work per source,
                // matching the pairs built with a null measurement.
                bool noDataValidation = CheckForNoData(dataTable, expectedPairs, dataTable.Columns.IndexOf(LoadProfileSchema.SourceIdColumn), null);
                bool irregularityValidation = CheckForIrregularIntervalData(dataTable, dataTable.Columns.IndexOf(LoadProfileSchema.TimestampUtcColumn), dataTable.Columns.IndexOf(LoadProfileSchema.SourceIdColumn), null, m_DateRange.StartDateUtc, m_DateRange.EndDateUtc);
                // Both checks have already run, so each reports its findings before their results
                // are combined.
                rtn = noDataValidation && irregularityValidation;
            }
            
            // The DST check runs whatever the validation result was, and needs m_DateRange to be
            // set.
            base.CheckForDstTransition(m_DateRange);

            return rtn;
        }

        protected override PlatformDataAccess GetPlatformDataAccessInstance()
        {
            return PlatformDataAccessFactory.GetInstance();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Skips tables that are null or have no rows.
        /// </summary>
        private void ProcessData(DataTable dt)
        {
            if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
            {
                DataProcessor dataProcessor = new DataProcessor(IsAbortRequested);

                var sourceMetaDataProcessor = ConfiguredSourceMetaDataProcessor(dt);
                var timeProcessor = ConfiguredTimeProcessor(dt);
                var kwMeasurementMetaDataProcessor = ConfiguredKwMeasurementMetaDataProcessor(dt);
                var kvarMeasurementMetaDataProcessor = ConfiguredKvarMeasurementMetaDataProcessor(dt);
                var kvaMeasurementMetaDataProcessor = ConfiguredKvaMeasurementMetaDataProcessor(dt);
                var kwLogicalMeasurementMetaDataProcessor = ConfiguredKwLogicalMeasurementMetaDataProcessor(dt);
                var kvarLogicalMeasurementMetaDataProcessor = ConfiguredKvarLogicalMeasurementMetaDataProcessor(dt);
                var kvaLogicalMeasurementMetaDataProcessor = ConfiguredKvaLogicalMeasurementMetaDataProcessor(dt);

                // All eight processors are applied in a single ProcessRows call over the rows,
                // with the abort callback given to DataProcessor.
                dataProcessor.ProcessRows(dt, sourceMetaDataProcessor, timeProcessor, kwMeasurementMetaDataProcessor, kvarMeasurementMetaDataProcessor, kvaMeasurementMetaDataProcessor, kwLogicalMeasurementMetaDataProcessor, kvarLogicalMeasurementMetaDataProcessor, kvaLogicalMeasurementMetaDataProcessor);
            }
        }

        /// <summary>
        /// Builds one pair per source, with a null measurement; 3 sources, one with an empty
        /// DataStoreId, give 2 pairs.
        /// </summary>
        private IList<Pair> GetExpectedPairs()
        {
            List<Pair> rtn = new List<Pair>(this.m_SourceIdentityMappings.Count);

            foreach (var sourceIdentityMapping in this.m_SourceIdentityMappings)
            {
                // Empty ids are skipped as well as null ones.
                if (!string.IsNullOrEmpty(sourceIdentityMapping.DataStoreId))
                {
                    Pair pair = CreateSourceMeasurementPair(sourceIdentityMapping, null);
                    rtn.Add(pair);
                }
            }

            return rtn;
        }

        #endregion
    }
}
