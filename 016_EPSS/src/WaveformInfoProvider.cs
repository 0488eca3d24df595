using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using ValreNex.Data;
using ValreNex.Reporting.Processor;
using ValreNex.Reporting.View;
using ValreNex.Reporting.View.Platform;
using ValreNex.Reporting.View.Processor;
using ValreNex.Reporting.View.ViewArguments;
using JaldeMex.Power.Solutions.EPSS.View.Definition;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    /// <summary>
    /// Provides data for the Waveform Inforamtion Report.
    /// </summary>
    [Export(typeof(IViewProvider))]
    public class WaveformInfoProvider : ViewProviderBase
    {
        #region Class Fields
        private int _sourceId;
        private int _optionalNumberOfRecentWaveforms;
        private ValreNex.Reporting.View.ViewArguments.SourceIdListArgument _sourceArgumentId;
        private MeasurementIdListArgument _measurementArgumentId;

        /// <summary>
        /// These names must match the parameters the stored procedure declares. Each one carries a
        /// single value here.
        /// </summary>
        private const string StoredProcedureName = "dbo.spDAL_GetWaveforms";
        private const string SourceIdParameterName = "SourceIDs";
        private const string StartDateParameterName = "StartDatesUtc";
        private const string EndDateParameterName = "EndDatesUtc";
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="WaveformInfoProvider"/> class.
        /// </summary>
        public WaveformInfoProvider()
        {
            // Created up front so SourceIdentities and MeasurementIdentities have a non-null
            // argument to pass to DataAccess before any argument is deserialized.
            _sourceArgumentId = new ValreNex.Reporting.View.ViewArguments.SourceIdListArgument();
            _measurementArgumentId = new MeasurementIdListArgument();
        }
        #endregion

        #region Public Methods/Properties
        /// <summary>
        /// When implemented in a derived view, converts specific arguments for planner
        /// into view update arguments.
        /// </summary>
        /// <param name="argument">Serialized view argument.</param>
        protected override void DeserializeViewArgument(ValreNex.Reporting.View.ArgumentEnvelope argument)
        {
            // A null envelope is ignored, as are unrecognised argument names.
            if (argument == null)
            {
                return;
            }

            switch (argument.ArgumentName)
            {
                case WaveformInfoDefinition.SourceIdArgument:
                {
                    _sourceId = Serializer.Deserialize<int>(argument.ArgumentData);

                    // Set the source ID argument in case it has not yet been set.
                    _sourceArgumentId = new ValreNex.Reporting.View.ViewArguments.SourceIdListArgument();
                    // The list is rebuilt for each source argument, so it holds only the latest id
                    // rather than accumulating.
                    _sourceArgumentId.AddSourceId(_sourceId);
                    break;
                }
                case WaveformInfoDefinition.OptionalNumberOfRecentWaveformsArgument :
                    // Zero or a negative count means GetRawData applies no per-measurement limit.
                    _optionalNumberOfRecentWaveforms = Serializer.Deserialize<int>(argument.ArgumentData);
                    break;
            }
        }

        /// <summary>
        /// When implemented in a derived view, the data table to be rendered.
        /// </summary>
        /// <returns>Data to be rendered.</returns>
        protected override DataTable GetData()
        {
            DataTable dataTable = GetSampleDataTable();

            // GetRawData has to run before ProcessData, because it rebuilds the measurement id
            // list that MeasurementIdentities looks up during processing.
            DataTable rawData = GetRawData();
            MergeData(dataTable, rawData);
            ProcessData(dataTable);

            return dataTable;
        }

        /// <summary>
        /// When implemented in a derived view, returns a new instance of PlatformDataAccess.
        /// </summary>
        /// <returns>A new instance of PlatformDataAccess.</returns>
        protected override PlatformDataAccess GetPlatformDataAccessInstance()
        {
            return PlatformDataAccessFactory.GetInstance();
        }

        /// <summary>
        /// Gets the list of arguments accepted by this provider.
        /// </summary>
        /// <returns>An array of argument names that this provider checks for.</returns>
        public override string[] GetArgumentNames()
        {
            return WaveformInfoDefinition.GetArgumentNames();
        }

        /// <summary>
        /// When implemented in a derived class, the schema of the data table to be rendered. May be null.
        /// </summary>
        protected override ITableSchema TableSchema
        {
            get
            {
                return new WaveformInfoViewSchema();
            }
        }

        /// <summary>
        /// Gets the name of this provider. This is used when searching for a view
        /// provider instance. The view provider will return a value that matches
        /// the name that the view definition returns for its name.
        /// </summary>
        public override string Name
        {
            get
            {
                return WaveformInfoDefinition.Name;
            }
        }

        /// <summary>
        /// Gets or sets the source id.
        /// </summary>
        protected int SourceId
        {
            get
            {
                return this._sourceId;
            }

            set
            {
                this._sourceId = value;
            }
        }

        /// <summary>
        /// Gets or sets the max number of waveforms per measurement to retrieve.
        /// </summary>
        protected int OptionalNumberOfRecentWaveforms
        {
            get
            {
                return this._optionalNumberOfRecentWaveforms;
            }

            set
            {
                this._optionalNumberOfRecentWaveforms = value;
            }
        }

        /// <summary>
        /// Gets or sets the source argument id.
        /// </summary>
        protected ValreNex.Reporting.View.ViewArguments.SourceIdListArgument SourceArgumentId
        {
            get
            {
                return this._sourceArgumentId;
            }

            set
            {
                this._sourceArgumentId = value;
            }
        }

        /// <summary>
        /// Gets or sets the measurement argument id.
        /// </summary>
        protected MeasurementIdListArgument MeasurementArgumentId
        {
            get
            {
                return this._measurementArgumentId;
            }

            set
            {
                this._measurementArgumentId = value;
            }
        }

        /// <summary>
        /// Gets the collection of source identity mappings.
        /// </summary>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1002:DoNotExposeGenericLists")]
        [SuppressMessage(
            "Microsoft.Naming",
            "CA1721:PropertyNamesShouldNotMatchGetMethods")]
        protected IdentityMappingCollection SourceIdentities
        {
            // Each read runs a fresh lookup through DataAccess; GetRawData and ProcessData both
            // read it.
            get
            {
                // only get one sourceID
                return this.DataAccess.GetSourceIdentityMappingCollection(this._sourceArgumentId);
            }
        }

        /// <summary>
        /// Gets the collection of measurement identity mappings.
        /// </summary>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1002:DoNotExposeGenericLists")]
        [SuppressMessage(
            "Microsoft.Naming",
            "CA1721:PropertyNamesShouldNotMatchGetMethods")]
        protected IdentityMappingCollection MeasurementIdentities
        {
            get
            {
                return this.DataAccess.GetMeasurementIdentityMappingCollection(this._measurementArgumentId);
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Gets the raw data from EPSS.
        /// </summary>
        /// <returns>Raw data.</returns>
        private DataTable GetRawData()
        {
            DataTable dt = GetSampleDataTable();
            // Only the first mapping is used, and indexing it assumes the lookup returns at least
            // one. Without a data-store id the empty sample table is returned and the database is
            // not queried.
            if (this.SourceIdentities[0].DataStoreId == null)
            {
                return dt;
            }

            // Retrieve the waveforms
            int eSourceId = Convert.ToInt32(this.SourceIdentities[0].DataStoreId);
            // This is the widest range SQL datetime accepts, so no date filtering takes place.
            DateTime startDate = SqlDateTime.MinValue.Value;
            DateTime endDate = SqlDateTime.MaxValue.Value;

            ParameterCollection parameters = new ParameterCollection();
            parameters.AddInputParameter(WaveformInfoProvider.SourceIdParameterName, eSourceId);
            // Invariant culture fixes the date text format regardless of the server's regional
            // settings.
            parameters.AddInputParameter(WaveformInfoProvider.StartDateParameterName, startDate.ToString(CultureInfo.InvariantCulture));
            parameters.AddInputParameter(WaveformInfoProvider.EndDateParameterName, endDate.ToString(CultureInfo.InvariantCulture));

            DataSet ds = new DataSet("TimestampSourceWaveformDataset") { Locale = CultureInfo.InvariantCulture };
            using (SqlCommand cmd = NewDatabaseCommand())
            {
                cmd.CommandText = WaveformInfoProvider.StoredProcedureName;
                cmd.Parameters.AddRange(parameters);

                using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                {
                    // Fill opens the closed connection itself and closes it again when done.
                    adapter.Fill(ds);
                    // Waveform rows come from the third result set. With fewer sets, or no rows
                    // there, the empty sample table is returned and the measurement id list keeps
                    // its earlier contents.
                    if (ds.Tables.Count > 2 && ds.Tables[2].Rows.Count > 0)
                    {
                        DataTable waveformDataTable = ds.Tables[2];
                        if (this._optionalNumberOfRecentWaveforms > 0)
                        {
                            // These are the rows kept: for each QuantityID, the N newest by
                            // TimestampUTC. With N = 2 and rows at 1:00, 2:00 and 3:00 for one
                            // quantity, 3:00 and 2:00 remain. Output is grouped by quantity in
                            // first-seen order, newest first.
                            IEnumerable<DataRow> skipRows = ds.Tables[2].Select().GroupBy(row => row["QuantityID"])
                                .SelectMany(g => g.OrderByDescending(row => row["TimestampUTC"]).Take(this._optionalNumberOfRecentWaveforms));
                            // Clone copies the schema only. Rows are copied by ItemArray because a
                            // DataRow cannot be added to a second table.
                            dt = waveformDataTable.Clone();
                            foreach (DataRow dataRow in skipRows)
                            {
                                DataRow newRow = dt.NewRow();
                                newRow.ItemArray = dataRow.ItemArray;
                                dt.Rows.Add(newRow);
                            }

                            // Marks the copies Unchanged, matching the state Fill leaves its rows
                            // in.
                            dt.AcceptChanges();
                        }
                        else
                        {
                            // The filled table is used as is. In both branches the result
                            // therefore carries the stored procedure's schema, not the sample
                            // table's.
                            dt = waveformDataTable;
                        }

                        this._measurementArgumentId = new MeasurementIdListArgument();
                        // The Contains filter is evaluated lazily as each id is added. Duplicates
                        // are skipped and ids stay in first-seen order.
                        foreach (int measurementId in dt.Rows.Cast<DataRow>().Select(
                            dataRow => Convert.ToInt32(dataRow["QuantityID"])).Where(
                                measurementId => !this._measurementArgumentId.MeasurementIdList.Contains(measurementId)))
                        {
                            this._measurementArgumentId.AddMeasurementId(measurementId);
                        }
                    }
                }
            }

            return dt;
        }

        /// <summary>
        /// Processes the data for GMT vs local times for ease of processing.
        /// </summary>
        /// <param name="data">Retrieved data.</param>
        private void ProcessData(DataTable data)
        {
            if (data == null || data.Rows == null || data.Rows.Count == 0)
            {
                // Cannot process with no data.
                return;
            }

            // Process source metadata
            int inputColumnSourceId = data.Columns.IndexOf("SourceID");
            int inputColumnSourceName = data.Columns.IndexOf("SourceName");
            // IndexOf returns -1 for any of these columns missing from the merged table.
            SourceMetaDataProcessor sourceMetaDataProcessor = new SourceMetaDataProcessor(this.SourceIdentities, inputColumnSourceId, inputColumnSourceName, -1, -1, -1, -1);

            // Process measurement metadata
            int inputColumnMeasurementId = data.Columns.IndexOf("QuantityID");
            int inputColumnMeasurementName = data.Columns.IndexOf("MeasurementName");
            MeasurementMetaDataProcessor measurementMetaDataProcessor = new MeasurementMetaDataProcessor(this.MeasurementIdentities, -1, -1, -1, inputColumnMeasurementId, inputColumnMeasurementName, -1, -1, -1, -1, -1, -1, false);

            // Process time data
            int inputColumnTimeGmt = data.Columns.IndexOf("TimestampUTC");
            int inputColumnTimeLocal = data.Columns.IndexOf("Timestamp");

            TimeProcessor timeProcessor = new TimeProcessor(DateRangeArgument.TimeZoneType.ServerLocalTime, inputColumnSourceId, inputColumnTimeGmt, -1, -1, inputColumnTimeLocal, null);
            DataProcessor dataProcessor = new DataProcessor(this.IsAbortRequested);

            // The processors are handed over in this order: source, measurement, then time.
            dataProcessor.ProcessRows(data, new IRowProcessor[] { sourceMetaDataProcessor, measurementMetaDataProcessor, timeProcessor });
        }

        private SqlCommand NewDatabaseCommand()
        {
            SqlCommand command = new SqlCommand();
            // Each command gets its own connection, built from the "ReportData" connection string.
            command.Connection = new SqlConnection(this.DataAccess.GetConnectionString("ReportData"));
            command.CommandType = CommandType.StoredProcedure;
            command.CommandTimeout = this.DataAccess.CommandTimeout;
            return command;
        }

        #endregion
    }
}
