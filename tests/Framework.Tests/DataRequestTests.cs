/*
 * Each test logs readings into an in-memory data source bus, builds a DataRequest from Start to a
 * minute offset in a fixed one-hour zone, runs PerformRequest and compares the resulting DataTable
 * as one compact string. Log, Device and Request build the inputs, and Rows and Columns flatten
 * the outputs. xUnit creates a fresh instance per test, so the constructor's registrations and the
 * temporary inventory file belong to one test only; Dispose resets ObjectFactory.Resolver and
 * deletes the file. The Collection attribute keeps these tests from running in parallel with
 * others in the same collection.
 */
namespace Framework.Tests
{
    using System;
    using System.Collections.ObjectModel;
    using System.Data;
    using System.IO;
    using System.Linq;
    using Framework.Common.Calculation;
    using Framework.Common.Calculation.HyperCubePipeline;
    using Framework.Common.Calculation.Requests;
    using Framework.Common.Calculation.Validation;
    using Framework.Common.ClientServices;
    using Framework.Common.Exceptions;
    using Framework.Common.Factory;
    using Framework.Common.Factory.Test;
    using Framework.Common.ServiceModel;
    using Framework.Interfaces.CommonDataStructures;
    using Framework.Interfaces.DataSourceBus;
    using Framework.Interfaces.Hierarchy;
    using Framework.Interfaces.Inventory;
    using Framework.Interfaces.Metadata;
    using Framework.Interfaces.NodeStore;
    using Framework.Interfaces.Time;
    using Framework.Services;
    using Xunit;

    // The dynamic data request (Framework.Common) over the data source bus and hierarchy navigator stand-ins.
    // They are reached as the program reaches them: ServiceFactory finds no hosted service in the (empty) service
    // inventory and takes the in-process object from the object factory, where this test registers the stand-ins.
    [Collection("Object factory")]
    public sealed class DataRequestTests : IDisposable
    {
        /// <summary>
        /// The offset is fixed with no daylight rules, so every local time here maps to UTC by
        /// subtracting exactly one hour.
        /// </summary>
        private static readonly TimeZoneInfo Zone = TimeZoneInfo.CreateCustomTimeZone("UTC+01", TimeSpan.FromHours(1), "UTC+01", "UTC+01");
        private static readonly DateTime Start = new DateTime(2021, 3, 1); // a Monday, local time of Zone
        private readonly ObjectRegistrar _registrar = new ObjectRegistrar();
        private readonly DataSourceBusService _bus = new DataSourceBusService();
        /// <summary>
        /// GetTempFileName creates an empty file on disk; the constructor fills it before the
        /// inventory reads it, and Dispose deletes it.
        /// </summary>
        private readonly string _inventory = Path.GetTempFileName();

        public DataRequestTests()
        {
            // An empty Services element gives the inventory no entries, which is what lets lookups
            // fall through to the instances registered below.
            File.WriteAllText(_inventory, "<Services />");
            _registrar.RegisterInstance<IServiceInventory>(new FileServiceInventory(_inventory));
            _registrar.RegisterInstance<IServiceLocator>(new ServiceLocator());
            _registrar.RegisterInstance<IDataSourceBus>(_bus);
        }

        public void Dispose()
        {
            // Runs after every test, so the next test starts without the bus or services this one
            // registered.
            ObjectFactory.Resolver = null;
            File.Delete(_inventory);
        }

        /// <summary>
        /// Local time in Zone, so At(60) is 01:00 local, which is 00:00 UTC.
        /// </summary>
        private static DateTime At(int minutes) => Start.AddMinutes(minutes);

        // Logs values of a device's topic at local minutes after Start; the bus keeps UTC timestamps.
        private void Log(long device, long topic, params (int minutes, double value)[] rows)
        {
            foreach (var (minutes, value) in rows)
            {
                // At(15), 00:15 local, is stored as 23:15 UTC on the previous day; the result
                // table shows local times again.
                _bus.Data.AddRow(device, null, topic, new Timestamp(TimeZoneInfo.ConvertTimeToUtc(At(minutes), Zone).Ticks), value, DataQuality.Good);
            }
        }

        /// <summary>
        /// Topic 10 is the default because every test except the hierarchy one logs only topic 10.
        /// </summary>
        private static LogicalDeviceRequestColumn Device(string name, long device, long topic = 10) =>
            new LogicalDeviceRequestColumn(name) { LogicalDeviceId = device, TopicId = topic };

        /// <summary>
        /// Columns are added in argument order, and the first test shows them coming out in that
        /// order after Timestamp.
        /// </summary>
        private static DataRequest Request(int endMinutes, params RequestColumn[] columns)
        {
            var request = new DataRequest(Start, At(endMinutes), Zone);
            foreach (var column in columns)
            {
                request.AddRequestColumn(column);
            }

            return request;
        }

        // "HH:mm=value;value|..." for each row; nulls are empty
        private static string Rows(DataTable table) => string.Join("|", table.Rows.Cast<DataRow>().Select(row =>
            string.Join(";", row.ItemArray.Select(v => v is DateTime d ? d.ToString("HH:mm") + "=" : Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture)))
                .Replace("=;", "=")));

        /// <summary>
        /// Column names in table order. With Rows, which turns a DateTime cell into "HH:mm=" and
        /// drops the separator after it, so (00:15, 1, null) reads "00:15=1;", a whole result is
        /// checked in one assertion.
        /// </summary>
        private static string Columns(DataTable table) => string.Join(",", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));

        [Fact]
        public void PerformRequest_MergesDataSourceBusSeries_WithACalculatedColumn()
        {
            // Meter B has no reading at 00:45, and its 01:15 reading lies past the request end
            // At(60).
            Log(1, 10, (15, 1), (30, 2), (45, 3), (60, 4));
            Log(2, 10, (15, 10), (30, 20), (60, 40), (75, 50));
            // A calculated column refers to another column by its name lower-cased with
            // underscores for spaces and a leading underscore, so "Meter A" is "[_meter_a]".
            var request = Request(60, Device("Meter A", 1), Device("Meter B", 2), new CalculatedRequestColumn("Total", "[_meter_a] + [_meter_b]"));

            DataTable result = request.PerformRequest();

            Assert.Equal("Timestamp,Meter A,Meter B,Total", Columns(result));
            // At 00:45 B is empty and Total is empty with it; the 01:15 reading of B yields no
            // row.
            Assert.Equal("00:15=1;10;11|00:30=2;20;22|00:45=3;;|01:00=4;40;44", Rows(result));
            Assert.Equal(new[] { "Meter A", "Meter B", "Total" }, request.VisibleOutputDataColumnNames);

            // "[_total_2]" names the column "Total 2" (computed first), not "Total" itself
            var chained = Request(60, Device("Meter A", 1), new CalculatedRequestColumn("Total", "[_total_2] + 1"), new CalculatedRequestColumn("Total 2", "[_meter_a] * 2"));
            // At 00:15, Total 2 is 1 * 2 = 2 and Total is 2 + 1 = 3, though Total was added before
            // Total 2.
            Assert.Equal("00:15=1;2;3|00:30=2;4;5|00:45=3;6;7|01:00=4;8;9", Rows(chained.PerformRequest()));
        }

        [Fact]
        public void CumulativeColumn_GivesIntervalValues_FromReadingsAroundTheRequest_AveragingARollover()
        {
            // the reading at 23:50 lies before the request and is only fetched because a cumulative column asks for two
            // hours more; the meter rolls over at 00:45; the reading at 01:15 lies after the request
            Log(1, 10, (-10, 110), (15, 120), (30, 130), (45, 5), (60, 25), (75, 35));
            var energy = Device("Energy", 1);
            // Each interval value is the reading minus the one before it, so 00:15 gives 120 - 110
            // = 10, which needs the 23:50 reading.
            energy.IsCumulative = true;

            // a rollover takes the mean of the intervals around it: (130 - 120 + 25 - 5) / 2
            Assert.Equal("00:15=10|00:30=10|00:45=15|01:00=20", Rows(Request(60, energy).PerformRequest()));
        }

        [Fact]
        public void HierarchyNodeColumn_RollsUpTheWeightedDevicesOfTheNodeTree_BySumOrAverageAsTheTopicSays()
        {
            var navigator = new HierarchyNavigatorService();
            var metadata = new MetadataService();
            _registrar.RegisterInstance<IHierarchyNavigator>(navigator);
            _registrar.RegisterInstance<IMetadataService>(metadata);

            // topic 10 sums devices; topic 20 has no metadata and averages them
            metadata.Items.Add(new MetadataItemTarget { TargetId = 10, TargetIdType = "Topic", Values = new Collection<MetadataItemValue> { new MetadataItemValue { Name = "CDM.MdName.DEVICE_AGGREGATION", Value = "CDM.MdValue.SUM" } } });
            foreach (long topic in new[] { 10, 20 })
            {
                Log(1, topic, (15, 1), (30, 2), (45, 3), (60, 4));
                Log(2, topic, (15, 10), (30, 20), (60, 40));
                Log(3, topic, (15, 100), (30, 200), (45, 300), (60, 400));
            }

            // Site: building A (device 1, and device 2 at half weight) and building B (device 3, from 00:30 on)
            HierarchyViewNode Node(string name, string context) => new HierarchyViewNode { DisplayName = name, Context = context, Node = new Node(context) };
            var wholeHour = new TimeInterval(Start, At(60), Zone, true, true);
            navigator.AddChildren("site", Node("Building A", "a"), Node("Building B", "b"));
            // Weight 0.5 halves device 2's values before they are rolled up into building A.
            navigator.AddDevices("a", new NodeDevice { DeviceId = 1, EffectiveInterval = wholeHour }, new NodeDevice { DeviceId = 2, Weight = 0.5m, EffectiveInterval = wholeHour });
            // Device 3's interval starts at 00:30, so building B has no value at 00:15.
            navigator.AddDevices("b", new NodeDevice { DeviceId = 3, EffectiveInterval = new TimeInterval(At(30), At(60), Zone, true, true) });

            var request = Request(60,
                new HierarchyNodeRequestColumn("Sum") { ViewNode = Node("Site", "site"), TopicId = 10 },
                new HierarchyNodeRequestColumn("Average") { ViewNode = Node("Site", "site"), TopicId = 20 });

            // average: a node's value is the mean of its children that have one
            Assert.Equal("00:15=6;3|00:30=212;103|00:45=303;151.5|01:00=424;206", Rows(request.PerformRequest()));
        }

        [Fact]
        public void DimensionColumns_RollUpByTimeDimensionInstances_FilterThem_AndAggregateAcrossThem()
        {
            // two days of quarter-hour values 1..12 and 101..112 from 00:15 to 03:00; each is labelled by the interval it ends
            for (int day = 0; day < 2; day++)
            {
                // Day 0 logs values 1 to 12 at minutes 15 to 180, and day 1 logs 101 to 112 one
                // day later.
                Log(1, 10, Enumerable.Range(1, 12).Select(i => (day * 1440 + i * 15, (double)(day * 100 + i))).ToArray());
            }

            var sum = Device("Value", 1);
            sum.RollupMethod = AggregationType.Sum;
            var hourly = Request(1440 + 180, sum, new DimensionRequestColumn("Hour", "Hour of Day", true, true));
            Assert.Equal("Timestamp,Hour,Value", Columns(hourly.PerformRequest()));
            // Hour 0 holds the values at 00:15 to 01:00, so it sums to 1 + 2 + 3 + 4 + 101 + 102 +
            // 103 + 104 = 420; the label is the first timestamp of the group.
            Assert.Equal("00:15=0;420|01:15=1;452|02:15=2;484", Rows(hourly.ResultTable));

            // as software alarms ask: hour 1 of each day only, labelled with its last timestamp, then the mean of the days
            var mean = Device("Value", 1);
            mean.RollupMethod = AggregationType.Sum;
            mean.AggregationMethod = AggregationType.Average;
            var filtered = Request(1440 + 180, mean,
                new DimensionRequestColumn("Hour", "Hour of Day", true, true) { RollupLabelToLargestTimestamp = true },
                new DimensionRequestColumn("Day", "Day of Year", true, true) { RollupLabelToLargestTimestamp = true },
                new DimensionRequestColumn("Filter", "Hour of Day", true, false) { IsGlobalFilter = true, Filter = new DimensionFilter("Hour of Day", new[] { "1" }) });
            // Hour 1 of each day sums 5 to 8 = 26 and 105 to 108 = 426, and both are labelled
            // 02:00, the latest timestamp in the group.
            Assert.Equal("02:00=1;60;26|02:00=1;61;426", Rows(filtered.PerformRequest()));
            filtered.AggregationEnabled = true;
            // With aggregation on, the two daily sums collapse to their mean, (26 + 426) / 2 =
            // 226.
            Assert.Equal("226", Rows(filtered.PerformRequest()));

            // a series filter blanks its own column outside hour 1 only
            var hourOne = Device("Hour one", 1);
            hourOne.SetSeriesFilters(new[] { new DimensionRequestColumn("Filter", "Hour of Day", false, false) { Filter = new DimensionFilter("Hour of Day", new[] { "1" }) } });
            // 01:15 and 01:30 end intervals in hour 1, so only they keep a value in "Hour one".
            Assert.Equal("00:15=1;|00:30=2;|00:45=3;|01:00=4;|01:15=5;5|01:30=6;6", Rows(Request(90, Device("All", 1), hourOne).PerformRequest()));

            // aggregated by a dimension that is not rolled up: the standard deviation comes with a hidden average
            var spread = Device("Value", 1);
            spread.AggregationMethod = AggregationType.StandardDeviation;
            // The request covers two weekdays, so aggregation yields one row per weekday.
            var daily = Request(1440 + 180, spread, new DimensionRequestColumn("Weekday", "Day of Week", false, true));
            daily.AggregationEnabled = true;
            DataTable result = daily.PerformRequest();
            Assert.Equal("Weekday,Value,Value AVG", Columns(result));
            // The extended property set to false marks the added average column as hidden.
            Assert.False((bool)result.Columns["Value AVG"].ExtendedProperties[DataRequest.VisibleDisplayColumnExtendedPropertyName]);
            Assert.Equal(new[] { "Monday", "Tuesday" }, result.Rows.Cast<DataRow>().Select(r => r[0]));
            // Tuesday holds 101 to 112; the population variance of twelve consecutive numbers is
            // (12² - 1) / 12 = 143 / 12.
            Assert.Equal(Math.Sqrt(143.0 / 12), (double)result.Rows[1][1], 9);
            Assert.Equal(106.5, result.Rows[1][2]);
        }

        [Fact]
        public void DataSetHelper_AggregatesLikeSql_IgnoringNulls_AndRejectsUnknownColumnsAndFunctions()
        {
            var table = DataRequest.CreateDataTable();
            table.Columns.Add("Key", typeof(int));
            table.Columns.Add("Value", typeof(double));
            // Key 2's second value is DBNull, so the aggregates must skip it.
            foreach (var (key, value) in new[] { (2, (object)4.0), (1, 1.0), (2, DBNull.Value), (1, 5.0), (2, 8.0) })
            {
                table.Rows.Add(key, value);
            }

            var helper = new DataSetHelper();
            // Each field is a grouping column or "function(column) alias".
            const string Fields = "Key,count(Value) N,min(Value) Low,max(Value) High,midrange(Value) Mid,sum(Value) Total,first(Value) First";
            // Key 2 aggregates 4 and 8 with the null ignored: count 2, min 4, max 8, midrange 6,
            // sum 12, first 4. With the last argument false, groups come in the order their keys
            // first appear.
            Assert.Equal("2;2;4;8;6;12;4|1;2;1;5;3;6;1", Rows(helper.SelectGroupByInto("T", table, Fields, string.Empty, "Key", false)));
            // Both key 1 rows pass Value < 6, so its aggregates are the same as before the filter.
            Assert.Equal("1;2;1;5;3;6;1", Rows(helper.SelectGroupByInto("T", table, Fields, "Value < 6", "Key", true)).Split('|')[0]);

            // An unknown column and an unknown aggregate function are both rejected.
            Assert.Throws<ArgumentException>(() => helper.SelectGroupByInto("T", table, "max(Missing) M", string.Empty, "Key", true));
            Assert.Throws<ArgumentException>(() => helper.SelectGroupByInto("T", table, "median(Value) M", string.Empty, "Key", true));
        }

        [Fact]
        public void TimestampAlignment_AddsARowEveryInterval_FilledAsEachColumnAsks()
        {
            // Only 00:15 and 01:00 hold data, so alignment must add the 00:30 and 00:45 rows.
            Log(1, 10, (15, 1), (60, 4));
            var zero = Device("Zero", 1);
            zero.MissingValueFillMethod = MissingValueFillType.ZeroValues;
            var last = Device("Last", 1);
            last.MissingValueFillMethod = MissingValueFillType.LastKnownValue;
            var other = Device("Other", 1);
            // Only a fill number is set here, and the gap rows show -1.
            other.MissingValueFillNumber = -1;

            var request = Request(60, new TimestampAlignmentColumn(TimeSpan.FromMinutes(15)), Device("Null", 1), zero, last, other);

            // The Null column leaves gaps empty, Zero fills 0, and Last carries the 00:15 value 1
            // forward.
            Assert.Equal("00:15=1;1;1;1|00:30=;0;1;-1|00:45=;0;1;-1|01:00=4;4;4;4", Rows(request.PerformRequest()));
        }

        [Fact]
        public void DataIntegrityChecks_ReportGapsJitterDuplicatesAndMissingSeries_InTheRequestTimeZone()
        {
            // quarter-hour data: 01:00 twice, no value at 01:15, 01:45 logged a minute late, nothing from 02:15 to 03:00 or after 03:00
            Log(1, 10, (15, 1), (30, 2), (45, 3), (60, 4), (60, 4), (75, double.NaN), (90, 6), (106, 7), (120, 8), (180, 9));
            var request = Request(240, Device("A", 1), Device("B", 2));
            request.DataIntegrityChecksEnabled = true;

            DataTable result = request.PerformRequest();

            Assert.Equal("Timestamp,A,B", Columns(result)); // the UTC timestamps used by the checks are not shown
            // All ten logged readings stay as rows, including the duplicate and the NaN.
            Assert.Equal(10, result.Rows.Count);
            // Results are keyed by "device - topic". Each entry becomes its result type name
            // without the DataIntegrity and Result parts, plus its start time in local request
            // time and, for a gap, its end time.
            string Report(long device) => string.Join(" ", request.DataIntegrityResults.Single(r => r.Key.UniqueDisplayIdentifier == device + " - 10").Value
                .Select(r => r.GetType().Name.Replace("DataIntegrity", string.Empty).Replace("Result", string.Empty) + "@" + r.StartTimestamp.ToString("HH:mm")
                    + (r is DataIntegrityGapResult gap ? "-" + gap.EndTimestamp.ToString("HH:mm") : string.Empty)));
            Assert.Equal("Duplicate@01:00 Gap@01:15-01:30 Jitter@01:46 Gap@02:15-03:00 Gap@03:15-04:00", Report(1));
            // Device 2 logged nothing, so its only result is NoData at the request start.
            Assert.Equal("NoData@00:00", Report(2));
        }

        [Fact]
        public void PerformRequest_WrapsRetrievalFailures_StopsWhenToldTo_AndRejectsUnknownDimensions()
        {
            Log(1, 10, (15, 1));

            // no metadata service is registered (nor hosted) for the node column's topic
            var error = Assert.Throws<CalculationException>(() => Request(60, new HierarchyNodeRequestColumn("Site") { ViewNode = new HierarchyViewNode { Node = new Node("site") }, TopicId = 10 }).PerformRequest());
            Assert.IsType<ResolutionFailedException>(error.InnerException);
            Assert.Contains("Has the service inventory been loaded?", error.Message);
            // A node column without a ViewNode fails with a ModuleException inside the
            // CalculationException.
            Assert.IsType<ModuleException>(Assert.Throws<CalculationException>(() => Request(60, new HierarchyNodeRequestColumn("Site")).PerformRequest()).InnerException);

            // A callback that returns false makes PerformRequest return null instead of a table.
            Assert.Null(Request(60, Device("A", 1)).PerformRequest(() => false));

            var unknown = Assert.Throws<CalculationException>(() => Request(60, Device("A", 1), new DimensionRequestColumn("D", "Fortnight", true, true)).PerformRequest());
            Assert.Equal("Unknown time dimension 'Fortnight'.", unknown.Message);
        }
    }
}
