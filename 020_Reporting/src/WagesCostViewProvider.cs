/*
 * Builds a wage-rate cost table with one row per configured wage rate whose source and measurement
 * resolve to data-store ids, filled with names, summed logged values, the rate and a cost. GetData
 * runs its steps in a fixed order. GetIdentities fills the two identity fields that the metadata
 * step and GetIntervalData read. The metadata step adds a temporary CumulativeMeasurement column,
 * which GetIntervalData reads to route cumulative data through CalculateIntervalData, and
 * RemoveTemporaryColumns drops it at the end. Arguments arrive through DeserializeViewArgument and
 * are kept in fields, and with no wage rates GetData and ValidateDataTable do no work.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using ValreNex.Data;
using ValreNex.Reporting.Common;
using ValreNex.Reporting.Processor;
using ValreNex.Reporting.View.Platform;
using ValreNex.Reporting.View.Processor;
using ValreNex.Reporting.View.Validation;
using ValreNex.Reporting.View.ViewArguments;
using ValreNex.Utilities;

namespace ValreNex.Reporting.View.Provider
{
    /// <summary>
    /// Value, Rate and Cost are double columns: Rate comes from each wage rate, Value from the
    /// summed interval data and Cost from CalculateCosts.
    /// </summary>
    public class WagesCostSchema : TableSchemaBase
    {
        public const string SourceIdColumn = "SourceId";
        public const string MeasurementIdColumn = "MeasurementId";
        public const string ValueColumn = "Value";
        public const string RateColumn = "Rate";
        public const string CostColumn = "Cost";
        public const string SourceNameColumn = "SourceName";
        public const string MeasurementNameColumn = "MeasurementName";
        public const string UserDefinedMeasurementNameColumn = "UserDefinedMeasurementName";
        public const string MeasurementUnitNameColumn = "MeasurementUnitName";

        /// <summary>
        /// UserDefinedMeasurementName is a plain string column filled straight from the wage rate,
        /// while the name and unit columns come from the metadata processors' generators so those
        /// processors can fill them.
        /// </summary>
        protected override ColumnGenerator[] GetColumnList()
        {
            List<ColumnGenerator> columns = new List<ColumnGenerator>();
            columns.Add(new SourceIdColumnGenerator());
            columns.Add(new MeasurementIdColumnGenerator());
            columns.Add(new DoubleColumnGenerator(ValueColumn));
            columns.Add(new DoubleColumnGenerator(RateColumn));
            columns.Add(new DoubleColumnGenerator(CostColumn));
            columns.Add(SourceMetaDataProcessor.GetSourceNameOutputColumnGenerator(SourceNameColumn));
            columns.Add(MeasurementMetaDataProcessor.GetMeasurementNameOutputColumnGenerator(MeasurementNameColumn));
            columns.Add(new StringColumnGenerator(UserDefinedMeasurementNameColumn));
            columns.Add(MeasurementMetaDataProcessor.GetMeasurementUnitShortNameOutputColumnGenerator(MeasurementUnitNameColumn));
            return columns.ToArray();
        }

        public override string TableName
        {
            get { return "ReportView_WagesCost"; }
        }
    }

    [Export(typeof(IViewProvider))]
    public class WagesCostViewProvider : EnergyCostViewProviderBase, ILicensableFeature
    {
        /// <summary>
        /// Contains the cumulative measurement column.
        /// </summary>
        private const string c_CumulativeMeasurementColumn = "CumulativeMeasurement";

        /// <summary>
        /// Contains the source measurement key format used in building identities.
        /// </summary>
        private const string c_SourceMeasurementKeyFormat = "{0};{1}";

        /// <summary>
        /// Contains the table schema object for this table.
        /// </summary>
        private readonly WagesCostSchema m_TableSchema = new WagesCostSchema();

        // From IViewProvider Interface
        public override string Name
        {
            // Same string as WagesCostSchema.TableName.
            get { return "ReportView_WagesCost"; }
        }

        protected override ITableSchema TableSchema
        {
            get { return m_TableSchema; }
        }

        #region Private Fields

        /// <summary>
        /// Set only from the "DateRange" argument; its UTC start and end bound both the logged-data
        /// reads and the irregular-interval check.
        /// </summary>
        private DateRangeArgument m_DateRange;
        private EnergyCostArgument m_EnergyCostConfig;
        /// <summary>
        /// Both identity collections stay null until GetIdentities runs, and GetSourceIdentities
        /// and GetMeasurementIdentities hand them out as they are.
        /// </summary>
        private IdentityMappingCollection m_SourceIdentities;
        private IdentityMappingCollection m_MeasurementIdentities;

        /// <summary>
        /// Indicates whether the irregular interval data message has already been posted.
        /// </summary>
        private bool m_IrregularIntervalDataMessagePosted;

        #endregion

        #region IViewProvider

        /// <summary>
        /// A null argument and any name other than the two listed in GetArgumentNames are ignored.
        /// A later argument of the same name replaces the stored value.
        /// </summary>
        protected override void DeserializeViewArgument(ArgumentEnvelope argument)
        {
            if (argument != null)
            {
                string argName = argument.ArgumentName;

                switch (argName)
                {
                    // Date Range Argument
                    case "DateRange":
                        m_DateRange = Common.DeserializeDateRangeArgument(argument);
                        break;

                    // Energy Cost Argument
                    case "EnergyCost":
                        // A fresh EnergyCostArgument is created before deserializing into it by
                        // ref, so wage rates from an earlier "EnergyCost" argument do not carry
                        // over.
                        m_EnergyCostConfig = new EnergyCostArgument();
                        DeserializeArgument<EnergyCostArgument>(argument, ref m_EnergyCostConfig);
                        break;
                }
            }
        }

        protected override DataTable GetData()
        {
            DataTable smpTable = GetSampleDataTable();

            // Without wage rates the sample table is returned with no rows added here.
            if (AreWagesRatesDefined())
            {
                // Set the identities
                GetIdentities();

                // Get the Source-
                // Measurement Meta Data
                GetWagesSourceMeasurementMetaData(smpTable);

                // Get the interval data
                DataTable intervalDataTable = GetIntervalData(smpTable);

                // Perform sums on cumulative data as necessary (specified by the measurement unit Tag)
                DataTable summedDataTable = CalculateSums(intervalDataTable);

                // Check for irregular interval checking
                if (!m_IrregularIntervalDataMessagePosted)
                {
                    // The flag becomes true when the check returns false, so after one irregular
                    // result later GetData calls on this instance skip the check. It runs on the
                    // raw interval rows, before summing, using the logged-data "TimestampUtc"
                    // column.
                    m_IrregularIntervalDataMessagePosted = !CheckForIrregularIntervalData(
                        intervalDataTable,
                        intervalDataTable.Columns.IndexOf("TimestampUtc"),
                        intervalDataTable.Columns.IndexOf(WagesCostSchema.SourceIdColumn),
                        intervalDataTable.Columns.IndexOf(WagesCostSchema.MeasurementIdColumn),
                        m_DateRange.StartDateUtc, m_DateRange.EndDateUtc);
                }

                // Merge the sumed data into the SMP meta data table
                MergeSummedAndDeleteUnneededData(summedDataTable, smpTable);

                // Calculate the costs
                CalculateCosts(smpTable, WagesCostSchema.CostColumn, WagesCostSchema.ValueColumn, WagesCostSchema.RateColumn);

                // Remove temporary columns
                RemoveTemporaryColumns(smpTable);
            }

            return smpTable;
        }

        protected override IEnumerable<IIdentityMapping> GetSourceIdentities()
        {
            return m_SourceIdentities;
        }

        protected override IEnumerable<IIdentityMapping> GetMeasurementIdentities()
        {
            return m_MeasurementIdentities;
        }

        /// <summary>
        /// With no wage rates the table is accepted as is. Otherwise the base checks run first, and
        /// only if they pass are the rows compared with the expected source-measurement pairs.
        /// </summary>
        protected override bool ValidateDataTable(DataTable dataTable)
        {
            bool result = true;

            if (AreWagesRatesDefined())
            {
                result = base.ValidateDataTable(dataTable);
                if (result)
                {
                    // GetExpectedPairs builds its own metadata table, so it needs the identity
                    // fields already set by an earlier GetData call.
                    var expectedData = GetExpectedPairs();

                    result = CheckForNoData(dataTable, expectedData, dataTable.Columns.IndexOf(WagesCostSchema.SourceIdColumn), dataTable.Columns.IndexOf(WagesCostSchema.MeasurementIdColumn));
                }
            }

            return result;
        }

        public override string[] GetArgumentNames()
        {
            // These names match the cases handled in DeserializeViewArgument.
            string[] argumentNames = new[]
            {
                "DateRange",
                "EnergyCost"
            };
            return argumentNames;
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Checks if there are _enough_ wage rates defined to produce any output.
        /// </summary>
        /// <returns>true if there are wage rates defined, false otherwise.</returns>
        private bool AreWagesRatesDefined()
        {
            // A null config, a null rate list or an empty one all count as no rates.
            bool result = m_EnergyCostConfig != null && m_EnergyCostConfig.WagesRates != null && m_EnergyCostConfig.WagesRates.Count > 0;

            return result;
        }

        /// <summary>
        /// Returns null and changes nothing if the table, its columns or the generator is null.
        /// DataColumnCollection.Add throws if the name already exists, so a table can get the
        /// cumulative column only once, which is why GetExpectedPairs works on a fresh table.
        /// </summary>
        private static DataColumn AddColumn(DataTable destinationTable, ColumnGenerator columnGenerator)
        {
            DataColumn newColumn = null;

            if (destinationTable != null && destinationTable.Columns != null && columnGenerator != null)
            {
                newColumn = columnGenerator.Generate();

                destinationTable.Columns.Add(newColumn);
            }

            return newColumn;
        }

        /// <summary>
        /// The column is built by the measurement processor's generator, so passing its name to
        /// ConfigureMeasurementMetaDataProcessor lets that processor fill it per row.
        /// </summary>
        private static DataColumn AddCumulativeMeasurementColumn(DataTable destinationTable)
        {
            ColumnGenerator cumulativeColumnGenerator = MeasurementMetaDataProcessor.GetMeasurementCumulativeOutputColumnGenerator(c_CumulativeMeasurementColumn);

            DataColumn cumulativeColumn = AddColumn(destinationTable, cumulativeColumnGenerator);

            return cumulativeColumn;
        }

        /// <summary>
        /// A no-op when the table is not defined, the name is null or empty, or the column is
        /// absent.
        /// </summary>
        private static void RemoveColumn(DataTable destinationTable, string columnName)
        {
            if (DatabaseTools.IsDataTableDefined(destinationTable))
            {
                if (!string.IsNullOrEmpty(columnName))
                {
                    if (destinationTable.Columns.Contains(columnName))
                    {
                        destinationTable.Columns.Remove(columnName);
                    }
                }
            }
        }
        private static void RemoveTemporaryColumns(DataTable destinationTable)
        {
            RemoveColumn(destinationTable, c_CumulativeMeasurementColumn);
        }

        /// <summary>
        /// One entry per wage rate in list order; duplicate source ids are kept.
        /// </summary>
        private string[] GetSourceIds()
        {
            List<string> result = new List<string>();

            foreach (EnergyCostWagesRateArgument wagesRate in m_EnergyCostConfig.WagesRates)
            {
                result.Add(wagesRate.SourceId.ToString());
            }

            return result.ToArray();
        }

        /// <summary>
        /// Same order as GetSourceIds, one measurement id per wage rate, duplicates kept.
        /// </summary>
        private int[] GetMeasurementIds()
        {
            List<int> result = new List<int>();

            foreach (EnergyCostWagesRateArgument wagesRate in m_EnergyCostConfig.WagesRates)
            {
                result.Add(wagesRate.MeasurementId);
            }

            return result.ToArray();
        }

        /// <summary>
        /// Must run before GetWagesSourceMeasurementMetaData and GetIntervalData, which look up ids
        /// in the two collections set here.
        /// </summary>
        private void GetIdentities()
        {
            SourceIdListArgument sources = new SourceIdListArgument();
            sources.AddSourceIdRange(GetSourceIds());

            MeasurementIdListArgument measurements = new MeasurementIdListArgument();
            measurements.AddMeasurementIdRange(GetMeasurementIds());

            m_SourceIdentities = DataAccess.GetSourceIdentityMappingCollection(sources);
            CheckSourceDataStoreIds(m_SourceIdentities);

            m_MeasurementIdentities = DataAccess.GetMeasurementIdentityMappingCollection(measurements);
            CheckMeasurementDataStoreIds(m_MeasurementIdentities);
        }

        private void GetWagesSourceMeasurementMetaData(DataTable destinationTable)
        {
            if (DatabaseTools.IsDataTableDefined(destinationTable))
            {
                // Rates whose source or measurement has no identity or an empty DataStoreId are
                // skipped without a row. Two rates with the same pair give two rows.
                foreach (EnergyCostWagesRateArgument wagesRate in m_EnergyCostConfig.WagesRates)
                {
                    // Wage rates hold control ids; the rows store the mapped DataStoreIds, which
                    // GetIntervalData and the later merge compare against.
                    IIdentityMapping sourceIdentity = m_SourceIdentities.FindIdentityForControlId(wagesRate.SourceId.ToString());
                    if (sourceIdentity != null && !string.IsNullOrEmpty(sourceIdentity.DataStoreId))
                    {
                        IIdentityMapping measurementIdentity = m_MeasurementIdentities.FindIdentityForControlId(wagesRate.MeasurementId.ToString());
                        if (measurementIdentity != null && !string.IsNullOrEmpty(measurementIdentity.DataStoreId))
                        {
                            DataRow row = destinationTable.NewRow();
                            row[WagesCostSchema.SourceIdColumn] = sourceIdentity.DataStoreId;
                            row[WagesCostSchema.MeasurementIdColumn] = measurementIdentity.DataStoreId;
                            row[WagesCostSchema.UserDefinedMeasurementNameColumn] = wagesRate.UserDefinedMeasurementName;
                            row[WagesCostSchema.RateColumn] = wagesRate.RateValue;

                            destinationTable.Rows.Add(row);
                        }
                    }
                }

                // The processors run over every row at once only after all rows are added, filling
                // source name, measurement name, unit and the cumulative flag.
                SourceMetaDataProcessor sourceProcessor = ConfigureSourceMetaDataProcessor(destinationTable, m_SourceIdentities, WagesCostSchema.SourceIdColumn, WagesCostSchema.SourceNameColumn);

                DataColumn measurementCumulativeColumn = AddCumulativeMeasurementColumn(destinationTable);
                // If AddColumn returned null, a null column name is passed on to the measurement
                // processor.
                string measurementCumulativeColumnName = (measurementCumulativeColumn == null) ? null : measurementCumulativeColumn.ColumnName;

                MeasurementMetaDataProcessor measurementProcessor = ConfigureMeasurementMetaDataProcessor(destinationTable, m_MeasurementIdentities, WagesCostSchema.MeasurementIdColumn, WagesCostSchema.MeasurementNameColumn, WagesCostSchema.MeasurementUnitNameColumn, measurementCumulativeColumnName);
                var processor = new ValreNex.Reporting.Processor.DataProcessor(IsAbortRequested);
                processor.ProcessRows(destinationTable, new IRowProcessor[] { sourceProcessor, measurementProcessor });
            }
        }

        /// <summary>
        /// Returns a new one-item collection holding the first identity whose DataStoreId equals
        /// the given string, or null when the input is null or empty or nothing matches.
        /// </summary>
        private static IdentityMappingCollection GetIdentityAsCollection(IdentityMappingCollection originalIdentities, string dataStoreId)
        {
            IdentityMappingCollection identity = null;

            if (originalIdentities != null && originalIdentities.Count > 0)
            {
                IIdentityMapping foundIdentity = originalIdentities.Find(i => i != null && i.DataStoreId == dataStoreId);

                if (foundIdentity != null)
                {
                    identity = new IdentityMappingCollection();
                    identity.Add(foundIdentity);
                }
            }

            return identity;
        }

        /// <summary>
        /// DBNull counts as null, so any non-empty string in the temporary column marks the row as
        /// cumulative. The row's table must still have that column, or the indexer throws.
        /// </summary>
        private static bool IsCumulativeMeasurement(DataRow row)
        {
            string cumulativeMeasurement = DatabaseTools.NullIfDBNull(row[c_CumulativeMeasurementColumn]) as string;
            bool result = !string.IsNullOrEmpty(cumulativeMeasurement);

            return result;
        }

        /// <summary>
        /// Gets all of the interval data for the SMP Meta Data Table.
        /// </summary>
        /// <param name="smpMetaDataTable">The SMP meta data table</param>
        /// <returns>A DataTable packed with all of the interval data.</returns>
        private DataTable GetIntervalData(DataTable smpMetaDataTable)
        {
            DataTable result;

            try
            {
                // The result starts as an empty logged-data table, which is what comes back when
                // the metadata table has no rows.
                result = DataAccess.GetLoggedDataSchema();
                if (DatabaseTools.DoesDataTableContainData(smpMetaDataTable))
                {
                    DataTable generalMeasurementData = DataAccess.GetLoggedDataSchema();
                    DataTable cumulativeMeasurementData = DataAccess.GetLoggedDataSchema();
                    List<string> usedMeasurements = new List<string>();

                    foreach (DataRow row in smpMetaDataTable.Rows)
                    {
                        // Rows missing either id are skipped.
                        if (row[WagesCostSchema.SourceIdColumn] != DBNull.Value && row[WagesCostSchema.MeasurementIdColumn] != DBNull.Value)
                        {
                            int sourceId = Convert.ToInt32(row[WagesCostSchema.SourceIdColumn]);
                            int measurementId = Convert.ToInt32(row[WagesCostSchema.MeasurementIdColumn]);
                            // For source 12 and measurement 7 the key is "12;7".
                            string processingKey = string.Format(
                                c_SourceMeasurementKeyFormat,
                                sourceId,
                                measurementId);

                            // Each pair is read only once even if several wage rates share it; the
                            // first such row's cumulative flag decides which table its data joins.
                            if (!usedMeasurements.Contains(processingKey))
                            {
                                // The row ids are DataStoreIds, so the lookups match on
                                // DataStoreId after the round trip through int.
                                IdentityMappingCollection sourceIds = GetIdentityAsCollection(m_SourceIdentities, sourceId.ToString());
                                IdentityMappingCollection measurementIds = GetIdentityAsCollection(m_MeasurementIdentities, measurementId.ToString());
                                DataTable currentMeasurementData = GetLoggedData(DataAccess, sourceIds, measurementIds, m_DateRange);

                                // Cumulative data is kept apart so CalculateIntervalData below is
                                // applied only to it, not to ordinary interval data.
                                if (IsCumulativeMeasurement(row))
                                {
                                    MergeData(cumulativeMeasurementData, currentMeasurementData);
                                }
                                else
                                {
                                    MergeData(generalMeasurementData, currentMeasurementData);
                                }

                                usedMeasurements.Add(processingKey);
                            }
                        }
                    }

                    CalculateIntervalData(cumulativeMeasurementData);

                    // General rows are merged first, then the converted cumulative rows.
                    MergeData(result, generalMeasurementData);
                    MergeData(result, cumulativeMeasurementData);
                }
            }
            catch (Exception e)
            {
                // Any failure in the reads, merges or conversion is rethrown as an
                // ApplicationException with the original as inner exception.
                throw new ApplicationException("Failed to retrieve interval data for one or more WAGES Source-Measurement pairs.", e);
            }

            return result;
        }

        /// <summary>
        /// Merges all rows found in summedDataTable into the destinationTable and then deletes any data in the destinationTable that did not have a match in the summedDataTable.
        /// </summary>
        /// <param name="summedDataTable">The data table that contains the summed data.</param>
        /// <param name="destinationTable">The destination table that will contains the summed data and only contain data that had a match in the summed data table.</param>
        private void MergeSummedAndDeleteUnneededData(DataTable summedDataTable, DataTable destinationTable)
        {
            // Nothing changes if the destination has no rows. If the summed table has none, every
            // destination row is cleared.
            if (DatabaseTools.DoesDataTableContainData(destinationTable))
            {
                if (DatabaseTools.DoesDataTableContainData(summedDataTable))
                {
                    List<string> sourceSortColumns = new List<string>();
                    sourceSortColumns.Add(WagesCostSchema.SourceIdColumn);
                    sourceSortColumns.Add(WagesCostSchema.MeasurementIdColumn);
                    // Both views are sorted on SourceId then MeasurementId, the same two columns
                    // in the same order, so Find can take a two-value key of the destination row's
                    // ids.
                    string destinationTableSortExpression = BuildSortExpression(sourceSortColumns);
                    DataView destinationView = new DataView(destinationTable, string.Empty, destinationTableSortExpression, DataViewRowState.CurrentRows);

                    sourceSortColumns.Clear();
                    sourceSortColumns.Add(WagesCostSchema.SourceIdColumn);
                    sourceSortColumns.Add(WagesCostSchema.MeasurementIdColumn);
                    string summedTableSortExpression = BuildSortExpression(sourceSortColumns);
                    DataView summedView = new DataView(summedDataTable, string.Empty, summedTableSortExpression, DataViewRowState.CurrentRows);
                    destinationView.AllowEdit = true;
                    foreach (DataRowView destinationRowView in destinationView)
                    {
                        object sourceId = destinationRowView[WagesCostSchema.SourceIdColumn];
                        object measurementId = destinationRowView[WagesCostSchema.MeasurementIdColumn];
                        object[] lookupKey = new object[]
                        {
                            sourceId,
                            measurementId
                        };
                        // Find returns -1 when no summed row has this pair, and such destination
                        // rows are deleted rather than left with no Value.
                        int summedViewSearchIndex = summedView.Find(lookupKey);
                        if (summedViewSearchIndex >= 0)
                        {
                            DataRowView summedRowView = summedView[summedViewSearchIndex];
                            // Several destination rows with the same pair each receive the same
                            // summed Value.
                            destinationRowView[WagesCostSchema.ValueColumn] = summedRowView[WagesCostSchema.ValueColumn];
                        }
                        else
                        {
                            destinationRowView.Delete();
                        }
                    }
                }
                else
                {
                    destinationTable.Rows.Clear();
                }
            }
        }
        #endregion

        /// <summary>
        /// Rebuilds the metadata rows on a fresh sample table and returns one Pair per row with
        /// both ids. Skipped and unresolved rates yield no pair, and duplicate rates yield
        /// duplicate pairs.
        /// </summary>
        protected IList<Pair> GetExpectedPairs()
        {
            DataTable smpTable = GetSampleDataTable();
            GetWagesSourceMeasurementMetaData(smpTable);

            List<Pair> result = new List<Pair>(smpTable.Rows.Count);

            foreach (DataRow row in smpTable.Rows)
            {
                if (row[WagesCostSchema.SourceIdColumn] != DBNull.Value && row[WagesCostSchema.MeasurementIdColumn] != DBNull.Value)
                {
                    int sourceId = Convert.ToInt32(row[WagesCostSchema.SourceIdColumn]);
                    int measurementId = Convert.ToInt32(row[WagesCostSchema.MeasurementIdColumn]);
                    // Only the source and measurement DataStoreIds are set; the second and fourth
                    // arguments stay null.
                    Pair pair = new Pair(sourceId.ToString(), null, measurementId.ToString(), null);

                    result.Add(pair);
                }
            }

            return result;
        }
        #region ILicensableFeature Members

        public string FeatureId
        {
            get { return "IE7_Energy_Cost"; }
        }

        #endregion
    }
}
