// Stand-in for the reporting platform's view provider base class (ValreNex.Reporting.View): reads the arguments, gets the
// view's data, validates it (posting warnings through the Message event) and gives the helpers views share: logged data
// from the platform's data access, merging of tables, the report's time zone and the data checks.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using ValreNex.Data;
using ValreNex.Reporting.View.Platform;
using ValreNex.Reporting.View.Validation;
using ValreNex.Reporting.View.ViewArguments;
using ValreNex.Serialization;

namespace ValreNex.Reporting.View
{
    public abstract class ViewProviderBase : IViewProvider
    {
        /// <summary>Rows of a sheet of an Excel workbook, its header row included.</summary>
        private const int c_ExcelRowLimit = 1048576;
        private const string c_NoDataForSourceOrMeasurement = "NODATAFORSOURCEORMEASUREMENT";

        private PlatformDataAccess m_DataAccess;
        private IStringSerializer m_Serializer;
        private volatile bool m_AbortRequested;

        public abstract string Name { get; }

        public abstract string[] GetArgumentNames();

        public event ViewMessageHandler Message;

        protected abstract ITableSchema TableSchema { get; }

        /// <summary>Reads one argument of the view (called for each argument, before GetData()).</summary>
        protected abstract void DeserializeViewArgument(ArgumentEnvelope argument);

        /// <summary>The view's data for the arguments read.</summary>
        protected abstract DataTable GetData();

        protected abstract PlatformDataAccess GetPlatformDataAccessInstance();

        /// <summary>The arguments of the current request.</summary>
        protected ArgumentEnvelopeCollection Arguments { get; private set; }

        protected PlatformDataAccess DataAccess => m_DataAccess ?? (m_DataAccess = GetPlatformDataAccessInstance());

        protected IStringSerializer Serializer => m_Serializer ?? (m_Serializer = ViewSerializerFactory.GetStringSerializer());

        public virtual DataTable GetData(ArgumentEnvelopeCollection arguments)
        {
            m_AbortRequested = false;
            Arguments = arguments ?? new ArgumentEnvelopeCollection();
            foreach (var argument in Arguments)
            {
                DeserializeViewArgument(argument);
            }
            var data = GetData();
            if (!IsAbortRequested())
            {
                ValidateDataTable(data);
            }
            return data;
        }

        public virtual DataTable GetSampleDataTable() => TableGenerator.CreateNewTable(TableSchema);

        /// <summary>False (and a warning posted) when the table holds no data.</summary>
        protected virtual bool ValidateDataTable(DataTable dataTable) => CheckForNoData(dataTable);

        /// <summary>The view's sources, whose names the data checks use.</summary>
        protected virtual IEnumerable<IIdentityMapping> GetSourceIdentities() => null;

        /// <summary>The view's measurements, whose names the data checks use.</summary>
        protected virtual IEnumerable<IIdentityMapping> GetMeasurementIdentities() => null;

        public void AbortProcessing() => m_AbortRequested = true;

        protected bool IsAbortRequested() => m_AbortRequested;

        #region Messages

        protected void PostMessage(ViewMessageHandlerArgs args) => Message?.Invoke(this, args);

        protected void PostInfoMessage(string messageId, string description) => PostMessage(new ViewMessageHandlerArgs(messageId, description, "Information"));

        protected void PostError(string description, Exception exception) => PostMessage(new ViewMessageHandlerArgs("ERROR", description, "Error") { Exception = exception });

        private void PostWarning(string messageId, string description) => PostMessage(new ViewMessageHandlerArgs(messageId, description, "Warning"));

        #endregion

        #region Arguments and data

        /// <summary>Reads the argument as a <typeparamref name="T"/>; throws ArgumentDeserializationException when it holds none.</summary>
        protected void DeserializeArgument<T>(ArgumentEnvelope argument, ref T value)
        {
            if (!Serializer.TryDeserialize(argument.ArgumentData, out T result))
            {
                throw new ArgumentDeserializationException(argument.ArgumentName, typeof(T));
            }
            value = result;
        }

        /// <summary>Adds the rows of the source table to the destination, copying the columns of the same name (converted to the destination's types).</summary>
        protected void MergeData(DataTable destination, DataTable source)
        {
            if (destination == null || source == null) return;
            var columns = destination.Columns.Cast<DataColumn>().Where(c => source.Columns.Contains(c.ColumnName) && string.IsNullOrEmpty(c.Expression) && !c.ReadOnly).ToList();
            foreach (DataRow row in source.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted))
            {
                var target = destination.NewRow();
                columns.ForEach(c => target[c] = row[c.ColumnName]);
                destination.Rows.Add(target);
            }
        }

        /// <summary>The logged data of the sources and measurements in the date range, repeated records left out.</summary>
        protected DataTable GetLoggedData(PlatformDataAccess dataAccess, IdentityMappingCollection sources, IdentityMappingCollection measurements, DateRangeArgument dateRange)
        {
            return GetLoggedData(dataAccess, sources, measurements, dateRange, DataPointExclusionMethod.Duplicates);
        }

        protected DataTable GetLoggedData(PlatformDataAccess dataAccess, IdentityMappingCollection sources, IdentityMappingCollection measurements, DateRangeArgument dateRange, bool includeDuplicates)
        {
            return GetLoggedData(dataAccess, sources, measurements, dateRange, includeDuplicates ? DataPointExclusionMethod.None : DataPointExclusionMethod.Duplicates);
        }

        protected DataTable GetLoggedData(PlatformDataAccess dataAccess, IdentityMappingCollection sources, IdentityMappingCollection measurements, DateRangeArgument dateRange, DataPointExclusionMethod exclusion)
        {
            return dataAccess.GetLoggedData(sources, measurements, dateRange.StartDateUtc, dateRange.EndDateUtc, exclusion);
        }

        /// <summary>The time zone of the report's dates (the server's when there are none).</summary>
        protected TimeZoneInfo GetReportTimeZone(DateRangeArgument dateRange) => dateRange == null ? TimeZoneInfo.Local : dateRange.GetTimeZoneInfo();

        /// <summary>Whether the measurement (by control id) is cumulative, as its meta data says.</summary>
        protected bool IsCumulativeMeasurement(IIdentityMapping measurement)
        {
            return !string.IsNullOrEmpty(DataAccess.GetMeasurementMetaData(measurement?.ControlId)?.MeasurementCumulative);
        }

        public static Pair CreateSourceMeasurementPair(IIdentityMapping source, IIdentityMapping measurement)
        {
            return new Pair(source?.DataStoreId, source?.Name, measurement?.DataStoreId, measurement?.Name);
        }

        protected static CultureInfo CreateUiCulture() => CultureInfo.CurrentUICulture;

        #endregion

        #region Data checks

        /// <summary>False, and a warning posted, when the table holds no rows.</summary>
        protected virtual bool CheckForNoData(DataTable dataTable)
        {
            if (dataTable != null && dataTable.Rows.Count > 0) return true;
            PostWarning("NODATA", "No data was found for the report's arguments.");
            return false;
        }

        /// <summary>False, and a warning posted for each, when expected sources (and measurements) have no row.</summary>
        protected bool CheckForNoData(DataTable dataTable, IList<Pair> expectedPairs, int sourceIdColumn, int? measurementIdColumn = null)
        {
            bool byMeasurement = measurementIdColumn.HasValue && measurementIdColumn.Value >= 0;
            string Key(object source, object measurement) => source + "\u001f" + (byMeasurement ? measurement : null);
            var present = new HashSet<string>(dataTable.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted)
                .Select(r => Key(sourceIdColumn >= 0 ? r[sourceIdColumn] : null, byMeasurement ? r[measurementIdColumn.Value] : null)));
            bool allPresent = true;
            foreach (var pair in expectedPairs.Where(p => !present.Contains(Key(p.SourceId, p.MeasurementId))))
            {
                allPresent = false;
                string source = pair.SourceName ?? NameOf(GetSourceIdentities(), pair.SourceId);
                string text = byMeasurement
                    ? $"No data was found for source '{source}' and measurement '{pair.MeasurementName ?? NameOf(GetMeasurementIdentities(), pair.MeasurementId)}'."
                    : $"No data was found for source '{source}'.";
                PostWarning(c_NoDataForSourceOrMeasurement, text);
            }
            return allPresent;
        }

        private static string NameOf(IEnumerable<IIdentityMapping> identities, string dataStoreId)
        {
            return identities?.FirstOrDefault(i => i != null && i.DataStoreId == dataStoreId)?.Name ?? dataStoreId;
        }

        /// <summary>False, and a warning posted, when a source's (and measurement's) data in the range is not logged at one regular interval.</summary>
        protected bool CheckForIrregularIntervalData(DataTable dataTable, int timestampUtcColumn, int sourceIdColumn, int? measurementIdColumn, DateTime startUtc, DateTime endUtc)
        {
            if (dataTable == null || timestampUtcColumn < 0) return true;
            var series = dataTable.Rows.Cast<DataRow>()
                .Where(r => r.RowState != DataRowState.Deleted && !r.IsNull(timestampUtcColumn))
                .Where(r => (DateTime)r[timestampUtcColumn] >= startUtc && (DateTime)r[timestampUtcColumn] < endUtc)
                .GroupBy(r => new
                {
                    Source = sourceIdColumn >= 0 ? r[sourceIdColumn].ToString() : null,
                    Measurement = measurementIdColumn.HasValue && measurementIdColumn.Value >= 0 ? r[measurementIdColumn.Value].ToString() : null
                });
            foreach (var rows in series)
            {
                var times = rows.Select(r => (DateTime)r[timestampUtcColumn]).Distinct().OrderBy(t => t).ToList();
                if (times.Zip(times.Skip(1), (a, b) => b - a).Distinct().Count() > 1)
                {
                    string measurement = rows.Key.Measurement == null ? string.Empty : $" and measurement '{NameOf(GetMeasurementIdentities(), rows.Key.Measurement)}'";
                    PostWarning("IRREGULARINTERVALDATA", $"The data of source '{NameOf(GetSourceIdentities(), rows.Key.Source)}'{measurement} is not logged at a regular interval.");
                    return false;
                }
            }
            return true;
        }

        /// <summary>Posts a message when the report's time zone changes to or from daylight saving time within the date range.</summary>
        protected void CheckForDstTransition(DateRangeArgument dateRange)
        {
            if (dateRange == null) return;
            var zone = GetReportTimeZone(dateRange);
            DateTime start = dateRange.StartDateUtc, end = dateRange.EndDateUtc;
            var offset = zone.GetUtcOffset(start);
            for (var time = start; ; time = time.AddHours(1))
            {
                if (time > end) time = end;
                if (zone.GetUtcOffset(time) != offset)
                {
                    PostInfoMessage("DSTTRANSITION", $"The time zone '{zone.Id}' changes to or from daylight saving time between {dateRange.StartDate:g} and {dateRange.EndDate:g}.");
                    return;
                }
                if (time == end) return;
            }
        }

        /// <summary>False, and a warning posted, when the rows of one group of the columns' values do not fit an Excel sheet.</summary>
        protected bool CheckForExcelRowCountLimit(DataTable dataTable, DataColumn[] groupColumns)
        {
            var columns = groupColumns.Where(c => c != null).ToList();
            int largest = dataTable.Rows.Cast<DataRow>().GroupBy(r => string.Join("\u001f", columns.Select(c => r[c]))).Select(g => g.Count()).DefaultIfEmpty(0).Max();
            if (largest < c_ExcelRowLimit) return true;
            PostWarning("EXCELROWCOUNTLIMIT", $"{largest} rows of data exceed the {c_ExcelRowLimit - 1} data rows of an Excel sheet.");
            return false;
        }

        /// <summary>Posts a warning for each source the data store does not know.</summary>
        protected void CheckSourceDataStoreIds(IdentityMappingCollection sources)
        {
            foreach (var source in sources.Where(s => s != null && s.DataStoreId == null))
            {
                PostWarning(c_NoDataForSourceOrMeasurement, $"The source '{source.Name ?? source.ControlId}' is not in the data store.");
            }
        }

        /// <summary>Posts a warning for each measurement the data store does not know.</summary>
        protected void CheckMeasurementDataStoreIds(IdentityMappingCollection measurements)
        {
            foreach (var measurement in measurements.Where(m => m != null && m.DataStoreId == null))
            {
                PostWarning(c_NoDataForSourceOrMeasurement, $"The measurement '{measurement.Name ?? measurement.ControlId}' is not in the data store.");
            }
        }

        #endregion
    }
}
