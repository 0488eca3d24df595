using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using System.Globalization;
using System.Linq;
using ValreNex.Data;
using ValreNex.Reporting.View;
using ValreNex.Reporting.View.Platform;
using ValreNex.Reporting.View.Provider;
using ValreNex.Reporting.View.ViewArguments;
using JaldeMex.Power.Solutions.EPSS.View.Argument;
using JaldeMex.Power.Solutions.EPSS.View.Definition;
using JaldeMex.Power.Solutions.EPSS.View.Provider.Resources;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    using JaldeMex.Power.Solutions.EPSS.Ups.Configuration.Business;
    using JaldeMex.Power.Solutions.EPSS.Ups.Configuration.Business.Data;
    using JaldeMex.Power.Solutions.EPSS.Ups.Configuration.DataAccess;

    /// <summary>Defines the UPS Auto-Test View.</summary>
    [Export(typeof(IViewProvider))]
    public class UpsAutoTestViewProvider : AlarmHistoryViewProvider
    {
        /// <summary>Stores the schema for the view.</summary>
        private readonly UpsAutoTestViewSchema m_TableSchema = new UpsAutoTestViewSchema();

        /// <summary>Stores the UPS Groups.</summary>
        private UpsGroup[] m_UpsGroups;

        /// <summary>Stores the network source ids.</summary>
        private SourceIdListArgument m_NetworkSourceIds;

        /// <summary>Stores the lookbehind timespan.</summary>
        private readonly TimeSpan m_LookBehindTimeSpan = new TimeSpan(days: 3, hours: 0, minutes: 0, seconds: 0);

        /// <summary>Stores the original date range.</summary>
        private DateRangeArgument m_OriginalDateRange;

        /// <summary>Gets the Feature ID of this view provider.</summary>
        public string FeatureId { get { return "IE7_UPS_Auto_Test"; } }

        /// <summary>Gets the name of this view provider.</summary>
        public override string Name { get { return "ReportView_EPSS_UPS_AutoTest"; } }

        /// <summary>Gets the table schema for this view.</summary>
        protected override ITableSchema TableSchema { get { return m_TableSchema; } }

        /// <summary>Gets the argument names required by this provider.</summary>
        /// <returns>The array of argument names required by this provider.</returns>
        public override string[] GetArgumentNames()
        {
            return
                new string[]
                {
                    "UpsGroupList",
                    "MultipleSources",
                    "MultiplePriorityRanges",
                    "DateRange"
                };
        }

        /// <summary>Gets the data from the given list of arguments.</summary>
        /// <param name="arguments">The original argument list.</param>
        /// <returns>A <see cref="System.Data.DataTable"/> containing the data for this view.</returns>
        public override DataTable GetData(ArgumentEnvelopeCollection arguments)
        {
            // The UPS devices' network source ids must be known before they can be passed on as
            // "MultipleSources", which limits the base alarm query to these devices.
            InitializeNetworkSourceIds(arguments);
            arguments.Add(new ArgumentEnvelope("MultipleSources", Serializer.Serialize(m_NetworkSourceIds)));
            InitializeOriginalDateRange(arguments);
            // A copy is widened, so m_OriginalDateRange stays unchanged for the final filter.
            // Starting 3 days earlier lets a test start before the range be paired with a
            // completion inside it, e.g. a range from the 10th is queried from the 7th.
            DateRangeArgument dateRange = new DateRangeArgument(m_OriginalDateRange);
            dateRange.StartDateTicks -= m_LookBehindTimeSpan.Ticks;
            arguments["DateRange"].ArgumentData = Serializer.Serialize(dateRange);
            // A priority range of 0 to 255 keeps the base query from dropping any event for its
            // priority.
            PriorityRange[] priorityRanges = new PriorityRange[] { new PriorityRange(0, 255) };
            arguments.Add(new ArgumentEnvelope("MultiplePriorityRanges", Serializer.Serialize(priorityRanges)));
            return base.GetData(arguments);
        }

        /// <summary>Initializes the network source ids.</summary>
        /// <param name="arguments">The full set of arguments provided to this data provider.</param>
        private void InitializeNetworkSourceIds(ArgumentEnvelopeCollection arguments)
        {
            InitializeUpsGroups(arguments);
            m_NetworkSourceIds = new SourceIdListArgument();
            m_NetworkSourceIds.AddSourceIdRange(m_UpsGroups.SelectMany(g => g.UpsDevices).Select(d => d.SourceId.ToString(CultureInfo.InvariantCulture)).ToArray());
        }

        /// <summary>Initializes the UPS groups from a list of arguments.</summary>
        /// <param name="arguments">The arguments from which to initialize the UPS groups.</param>
        private void InitializeUpsGroups(ArgumentEnvelopeCollection arguments)
        {
            UpsGroupListArgument upsGroupListArgument;
            if (!Serializer.TryDeserialize(arguments["UpsGroupList"].ArgumentData, out upsGroupListArgument))
            {
                throw new ArgumentDeserializationException("UpsGroupList", typeof(UpsGroupListArgument));
            }

            m_UpsGroups = DisplayBusinessLogic.GetUpsGroupData(upsGroupListArgument.UpsGroupIds, new UpsConfigurationDataAccess());
        }

        /// <summary>Initializes the original date range from a list of arguments.</summary>
        /// <param name="arguments">The arguments from which to initialize the original date range.</param>
        private void InitializeOriginalDateRange(ArgumentEnvelopeCollection arguments)
        {
            DateRangeArgument dateRangeArgument;
            if (!Serializer.TryDeserialize(arguments["DateRange"].ArgumentData, out dateRangeArgument))
            {
                throw new ArgumentDeserializationException("DateRange", typeof(DateRangeArgument));
            }

            m_OriginalDateRange = dateRangeArgument;
        }

        /// <summary>Gets the data to display in the view.</summary>
        /// <returns>A <see cref="DataTable"/> containing the data to display.</returns>
        protected override DataTable GetData()
        {
            // The order matters. Starts and completions are paired before the date filter, so
            // start events from the look-behind window can still be matched.
            DataTable data = base.GetData();
            AddTestResultsToDataTable(data);
            Dictionary<string, List<UpsGroupToSourceMapping>> sourceToUpsGroupMappings = MapSourcesToUpsGroups();
            DataRow[] resultRows = FilterByOriginalDateRange(data);
            DataTable table = AddUpsGroupInformation(resultRows, sourceToUpsGroupMappings);
            AddWarningsForNoTests(table, sourceToUpsGroupMappings);
            return table;
        }

        /// <summary>Adds the test results to the data table.</summary>
        /// <param name="dataTable">The data table to which to add the test result rows.</param>
        private void AddTestResultsToDataTable(DataTable dataTable)
        {
            // Result labels are upper-cased with the resources' culture, or with the UI culture
            // when none is set.
            CultureInfo culture = EPSSViewProviderResources.Culture ?? CultureInfo.CurrentUICulture;
            string pass = EPSSViewProviderResources.Pass.ToUpper(culture);
            string fail = EPSSViewProviderResources.Fail.ToUpper(culture);
            string incomplete = EPSSViewProviderResources.Incomplete.ToUpper(culture);
            string unknown = EPSSViewProviderResources.Unknown.ToUpper(culture);

            Dictionary<string, DataRow> lastStartRowPerSource = new Dictionary<string, DataRow>();
            // Only battery status events are used, oldest first, so a start is always seen before
            // its completion. The Cause text is compared against the localized resource string.
            foreach (DataRow row in dataTable.Select(string.Format("{0}='{1}'", "Cause", EPSSViewProviderResources.BatteryStatus), string.Format("{0} ASC", "TimestampUtc")))
            {
                string sourceId = row["SourceId"] as string;
                string effectValue = row["EffectValue"] as string;
                string causeValue = row["CauseValue"] as string;
                double causeValueValue = -1;

                if (!string.IsNullOrWhiteSpace(sourceId)
                    && !string.IsNullOrWhiteSpace(effectValue)
                    && !string.IsNullOrWhiteSpace(causeValue)
                    && double.TryParse(causeValue, out causeValueValue))
                {
                    // CauseValue is parsed with the current culture and truncated to an int, so
                    // that its bits can be tested.
                    int causeInteger = (int)causeValueValue;
                    // A start is an in-progress event with bit 256 or bit 1 set, e.g. 257 or 1,
                    // but not 2.
                    if ((effectValue == EPSSViewProviderResources.BatteryTestInProgress && (causeInteger & 256) == 256)
                        || (effectValue == EPSSViewProviderResources.BatteryTestInProgress && (causeInteger & 1) == 1))
                    {
                        // A second start before any completion closes the earlier one as
                        // incomplete, with no end data.
                        if (lastStartRowPerSource.ContainsKey(sourceId))
                        {
                            DataRow resultRow = dataTable.NewRow();
                            PopulateTestResultRow(resultRow, lastStartRowPerSource[sourceId], null, incomplete);
                            dataTable.Rows.Add(resultRow);
                        }

                        lastStartRowPerSource[sourceId] = row;
                    }
                    else if (effectValue == EPSSViewProviderResources.BatteryTestCompleted)
                    {
                        // A completion without a pending start still produces a row, but that row
                        // only has end data.
                        DataRow lastStartRow = lastStartRowPerSource.ContainsKey(sourceId) ? lastStartRowPerSource[sourceId] : null;
                        string result = unknown;
                        // Bit 4 or bit 1 means fail and exactly 0 means pass. Any other value,
                        // e.g. 2 or 8, is reported as unknown.
                        if ((causeInteger & 4) == 4 || (causeInteger & 1) == 1)
                        {
                            result = fail;
                        }
                        else if (causeInteger == 0)
                        {
                            result = pass;
                        }

                        DataRow resultRow = dataTable.NewRow();
                        PopulateTestResultRow(resultRow, lastStartRow, row, result);
                        dataTable.Rows.Add(resultRow);
                        // Starts still pending when the loop ends produce no row.
                        lastStartRowPerSource.Remove(sourceId);
                    }
                }
            }
        }

        /// <summary>Fills data into a new result row based on start and end event rows and their result.</summary>
        /// <param name="resultRow">The test result row to populate.</param>
        /// <param name="startRow">The start test event row.</param>
        /// <param name="endRow">The end test event row.</param>
        /// <param name="result">The result of the test.</param>
        private void PopulateTestResultRow(DataRow resultRow, DataRow startRow, DataRow endRow, string result)
        {
            // The start event fills the main timestamp columns and the end event fills the TestEnd
            // columns. Either one may be missing.
            if (endRow != null)
            {
                resultRow["SourceId"] = endRow["SourceId"];
                resultRow["SourceName"] = endRow["SourceName"];
                resultRow[UpsAutoTestViewSchema.TestEndTimestampColumn] = endRow["Timestamp"];
                resultRow[UpsAutoTestViewSchema.TestEndTimestampUtcColumn] = endRow["TimestampUtc"];
                resultRow[UpsAutoTestViewSchema.TestEndFractionOfASecondColumn] = endRow["FractionOfASecond"];
            }

            if (startRow != null)
            {
                resultRow["SourceId"] = startRow["SourceId"];
                resultRow["SourceName"] = startRow["SourceName"];
                resultRow["Timestamp"] = startRow["Timestamp"];
                resultRow["TimestampUtc"] = startRow["TimestampUtc"];
                resultRow["FractionOfASecond"] = startRow["FractionOfASecond"];
            }

            resultRow[UpsAutoTestViewSchema.AutoTestResultColumn] = result;
        }

        /// <summary>This class stores the mapping between network source ids and UPS Group and Device information.</summary>
        protected class UpsGroupToSourceMapping
        {
            /// <summary>Gets or sets the UPS Group ID.</summary>
            public int GroupId { get; set; }

            /// <summary>Gets or sets the UPS Group name.</summary>
            public string GroupName { get; set; }

            /// <summary>Gets or sets the UPS Device ID.</summary>
            public int DeviceId { get; set; }

            /// <summary>Gets or sets the UPS Device name.</summary>
            public string DeviceName { get; set; }

            /// <summary>Gets or sets the network source ID.</summary>
            public string NetworkSourceId { get; set; }

            /// <summary>Gets or sets the data store source ID.</summary>
            public string DataSourceId { get; set; }
        }

        /// <summary>Maps the source ids to each UPS device within each UPS group.</summary>
        /// <returns>The mapping between the source ids and the UPS Group and Device information, keyed by data store source ID.</returns>
        private Dictionary<string, List<UpsGroupToSourceMapping>> MapSourcesToUpsGroups()
        {
            // Keyed by data store id. A device that belongs to several groups gets one entry per
            // group under the same key.
            IdentityMappingCollection sourceIdMaps = DataAccess.GetSourceIdentityMappingCollection(m_NetworkSourceIds);
            Dictionary<string, List<UpsGroupToSourceMapping>> sourceToUpsGroupMappings = new Dictionary<string, List<UpsGroupToSourceMapping>>();

            foreach (var upsGroup in m_UpsGroups)
            {
                foreach (var upsDevice in upsGroup.UpsDevices)
                {
                    string networkSourceId = upsDevice.SourceId.ToString(CultureInfo.InvariantCulture);
                    IIdentityMapping idMap = sourceIdMaps.FindIdentityForControlId(networkSourceId);
                    if (idMap != null)
                    {
                        // A null data store id falls back to the invalid group id text, so such
                        // devices share one key.
                        string sourceId = idMap.DataStoreId ?? UpsGroupListArgument.InvalidGroupId.ToString(CultureInfo.InvariantCulture);
                        if (!sourceToUpsGroupMappings.ContainsKey(sourceId))
                        {
                            sourceToUpsGroupMappings[sourceId] = new List<UpsGroupToSourceMapping>();
                        }
                        sourceToUpsGroupMappings[sourceId].Add(new UpsGroupToSourceMapping { GroupId = upsGroup.UpsGroupId, GroupName = upsGroup.UpsGroupName, DeviceId = upsDevice.DeviceId, DeviceName = upsDevice.DeviceName, NetworkSourceId = networkSourceId, DataSourceId = sourceId });
                    }
                }
            }

            return sourceToUpsGroupMappings;
        }

        /// <summary>Adds warnings for UPS Groups for which the result table contains no data.</summary>
        /// <param name="results">The result table containing the result rows.</param>
        /// <param name="sourceToUpsGroupMappings">The collection of mapping between data source ids and UPS Group and Device information.</param>
        private void AddWarningsForNoTests(DataTable results, Dictionary<string, List<UpsGroupToSourceMapping>> sourceToUpsGroupMappings)
        {
            // Warns once per device, even when that device belongs to several groups.
            HashSet<int> idsForWarningsAdded = new HashSet<int>();
            // Devices whose data store id never appears in a result row are the ones without a
            // test in the range.
            IEnumerable<string> distinctSourceIds = results.AsEnumerable().Select(row => row.Field<string>("SourceId")).Distinct();
            foreach (string sourceId in sourceToUpsGroupMappings.Keys.Except(distinctSourceIds))
            {
                foreach (var upsGroupSourceMapping in sourceToUpsGroupMappings[sourceId])
                {
                    if (!idsForWarningsAdded.Contains(upsGroupSourceMapping.DeviceId))
                    {
                        string descriptionMessage = string.Format(EPSSViewProviderResources.NoUpsAutoTestsFound, upsGroupSourceMapping.DeviceName);
                        PostMessage(new ViewMessageHandlerArgs(descriptionMessage, "ReportView_EPSS_UPS_AutoTest", "Warning"));
                        idsForWarningsAdded.Add(upsGroupSourceMapping.DeviceId);
                    }
                }
            }
        }

        /// <summary>Filters the data table of results by the original date range.</summary>
        /// <param name="eventHistoryDataTable">The data table containing the test result rows.</param>
        /// <returns>An array of <see cref="DataRow"/> containing all the matching rows.</returns>
        private DataRow[] FilterByOriginalDateRange(DataTable eventHistoryDataTable)
        {
            string originalStartDateString;
            DateTime originalStartDate = m_OriginalDateRange.StartDate;
            // The format is invariant, so DataTable's #date# literal parses it the same on every
            // machine. Seconds are dropped, e.g. 10:15:42 becomes 10:15, so rows from earlier in
            // that minute also pass.
            originalStartDate = originalStartDate.ToUniversalTime();    //metadata only contains UTC so local dateranges must be shifted to UTC
            originalStartDateString = originalStartDate.ToString("MM/dd/yyyy HH:mm", CultureInfo.InvariantCulture);
            // A row is kept if either its start or its end falls at or after the original start.
            // Raw event rows have no result value and are dropped here. Only the start of the
            // range is checked.
            string filterClause = string.Format("({0} >= #{1}# OR {2} >= #{1}#) AND {3} IS NOT NULL", "TimestampUtc", originalStartDateString, UpsAutoTestViewSchema.TestEndTimestampUtcColumn, UpsAutoTestViewSchema.AutoTestResultColumn);
            return eventHistoryDataTable.Select(filterClause);
        }

        /// <summary>Adds UPS Group information to the result rows.</summary>
        /// <param name="resultRows">An array of <see cref="DataRow"/> containing the result rows.</param>
        /// <param name="sourceToUpsGroupMappings">The collection of mapping between data source ids and UPS Group and Device information.</param>
        /// <returns>A data table containing the test result data along with the UPS Group information.</returns>
        private DataTable AddUpsGroupInformation(DataRow[] resultRows, Dictionary<string, List<UpsGroupToSourceMapping>> sourceToUpsGroupMappings)
        {
            DataTable table = GetSampleDataTable();
            foreach (DataRow resultRow in resultRows)
            {
                string resultSourceId = resultRow["SourceId"] as string;
                // Every result SourceId must be a key of the mapping, otherwise the indexer
                // throws.
                foreach (var sourceToUpsGroupMapping in sourceToUpsGroupMappings[resultSourceId])
                {
                    DataRow newResultRow = table.NewRow();
                    // Copying ItemArray relies on both tables coming from the same schema and
                    // therefore having the same column order.
                    newResultRow.ItemArray = resultRow.ItemArray.Clone() as object[];
                    // Emits one row per group the device belongs to, with SourceName replaced by
                    // the UPS device name.
                    newResultRow[UpsAutoTestViewSchema.UpsGroupIdColumn] = sourceToUpsGroupMapping.GroupId.ToString(CultureInfo.InvariantCulture);
                    newResultRow[UpsAutoTestViewSchema.UpsGroupNameColumn] = sourceToUpsGroupMapping.GroupName;
                    newResultRow["SourceName"] = sourceToUpsGroupMapping.DeviceName;
                    table.Rows.Add(newResultRow);
                }
            }

            return table;
        }
    }
}
