/*
 * Tests the topic metadata helpers of Framework.Common against in-memory metadata, configuration,
 * data source bus, hierarchy and provider engine services registered in the object factory. The
 * constructor sets up a shared scenario: topic 100 is a master with configured equivalents, topic
 * 12 is cumulative, and device 1 logs topics 12 and 13 while device 2 logs neither. Each test then
 * checks one helper in that setting: reading metadata, choosing aggregation methods, looking up
 * equivalent topics, substituting master topics in hierarchy requests, looking up devices,
 * localizing topics and grouping them. Dispose resets the factory's resolver and deletes the
 * temporary inventory file.
 */
namespace Framework.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using Framework.Common.Calculation.Requests;
    using Framework.Common.ClientServices;
    using Framework.Common.Factory;
    using Framework.Common.Factory.Test;
    using Framework.Common.ServiceModel;
    using Framework.Interfaces.CommonDataStructures;
    using Framework.Interfaces.Configuration;
    using Framework.Interfaces.DataSourceBus;
    using Framework.Interfaces.Diagnostic;
    using Framework.Interfaces.Hierarchy;
    using Framework.Interfaces.Inventory;
    using Framework.Interfaces.Metadata;
    using Framework.Interfaces.NodeStore;
    using Framework.Interfaces.ProviderEngine;
    using Framework.Interfaces.Time;
    using Framework.Services;
    using Xunit;

    // Topic metadata (Framework.Common) over the metadata, configuration and data source bus stand-ins, which
    // ServiceFactory takes from the object factory because the service inventory it loads is empty.
    [Collection("Object factory")]
    public sealed class TopicMetadataTests : IDisposable
    {
        /// <summary>
        /// Values puts these before each name and value, so "QUANTITY=ENERGY" is stored as
        /// "CDM.MdName.QUANTITY" and "CDM.MdValue.ENERGY".
        /// </summary>
        private const string Name = "CDM.MdName.", Value = "CDM.MdValue.";
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with a fresh registrar
        /// and fresh services.
        /// </summary>
        private readonly ObjectRegistrar _registrar = new ObjectRegistrar();
        private readonly MetadataService _metadata = new MetadataService();
        private readonly ConfigurationService _configuration = new ConfigurationService();
        private readonly DataSourceBusService _bus = new DataSourceBusService();
        /// <summary>
        /// Receives every entry logged through the registered ILogger; the hierarchy test expects
        /// exactly one.
        /// </summary>
        private readonly List<LogEntry> _log = new List<LogEntry>();
        /// <summary>
        /// Temporary file that holds the empty "&lt;Services /&gt;" inventory.
        /// </summary>
        private readonly string _inventory = Path.GetTempFileName();

        /// <summary>
        /// An ILogger that appends each entry to the test's list, so logging can be asserted.
        /// </summary>
        private sealed class RecordingLogger : ILogger
        {
            private readonly List<LogEntry> _entries;

            public RecordingLogger(List<LogEntry> entries) => _entries = entries;

            public void Log(LogEntry entry) => _entries.Add(entry);
        }

        public TopicMetadataTests()
        {
            // Written before FileServiceInventory is built over the path.
            File.WriteAllText(_inventory, "<Services />");
            _registrar.RegisterInstance<IServiceInventory>(new FileServiceInventory(_inventory));
            _registrar.RegisterInstance<IServiceLocator>(new ServiceLocator());
            _registrar.RegisterInstance<IMetadataService>(_metadata);
            _registrar.RegisterInstance<IConfigurationService>(_configuration);
            _registrar.RegisterInstance<IDataSourceBus>(_bus);
            _registrar.RegisterInstance<ILogger>(new RecordingLogger(_log));
            // Registered by type rather than as an instance, so the factory creates the lookup
            // when a test resolves it.
            _registrar.RegisterType<ITopicEquivalencyLookup, TopicEquivalencyLookup>();

            // topic 100 is a master topic whose equivalents are, by priority, 11, 12 and 13 (the "x" is not a topic)
            _configuration.Items.Add(new ConfigurationItem("Default", "TopicEquivalency", "100", string.Empty, null, "11, 12,x,13"));
            // 100 is marked master and 12 cumulative; the hierarchy test sees that flag on device
            // 1's column.
            Topic(100, "MASTERTOPIC=MASTERTOPIC");
            Topic(12, "ACCUMULATION_TYPE=CUMULATIVE");
            // device 1 logs topics 12 and 13, device 2 none of them
            _bus.SampleAvailability.Add(new DsbSampleAvailability(1, 12, 0, 0));
            _bus.SampleAvailability.Add(new DsbSampleAvailability(1, 13, 0, 0));
            // Both devices are known to the bus by ID, but only device 1 has sample availability
            // for any equivalent.
            _bus.LogicalDevices.Add(new DsbLogicalDevice(1, "Meter 1", string.Empty, "UTC", null));
            _bus.LogicalDevices.Add(new DsbLogicalDevice(2, "Meter 2", string.Empty, "UTC", null));
        }

        public void Dispose()
        {
            // Resets the factory's resolver before the next test in the collection runs.
            ObjectFactory.Resolver = null;
            File.Delete(_inventory);
        }

        // "NAME=VALUE" pairs, both without their CDM prefixes
        private static IEnumerable<MetadataItemValue> Values(params string[] pairs) =>
            pairs.Select(p => p.Split('=')).Select(p => new MetadataItemValue { Name = Name + p[0], Value = Value + p[1] });

        /// <summary>
        /// Adds a metadata target of type "Topic" for the ID, holding the given pairs with their
        /// prefixes.
        /// </summary>
        private void Topic(long topicId, params string[] pairs) =>
            _metadata.Items.Add(new MetadataItemTarget { TargetId = topicId, TargetIdType = "Topic", Values = new Collection<MetadataItemValue>(Values(pairs).ToList()) });

        [Fact]
        public void TopicInformationFactory_ReadsTheTopicsMetadataFromTheMetadataService()
        {
            // The prefixed values are read back through the metadata service by topic ID.
            Topic(10, "ACCUMULATION_TYPE=CUMULATIVE", "MASTERTOPIC=MASTERTOPIC", "DEVICE_AGGREGATION=MAXIMUM", "TIME_AGGREGATION=SUM");

            TopicInformation topic = TopicInformationFactory.GetTopicInformation(10);
            Assert.Equal(10, topic.TopicId);
            Assert.True(topic.IsCumulative());
            Assert.True(topic.IsMasterTopic());
            Assert.Equal(AggregationMethod.Maximum, topic.GetDeviceAggregationMethod());
            Assert.Equal(AggregationMethod.Sum, topic.GetTimeAggregationMethod());

            // a topic without metadata is an instantaneous, averaged one
            TopicInformation unknown = TopicInformationFactory.GetTopicInformation(99);
            // Topic 99 has no metadata target at all.
            Assert.False(unknown.IsCumulative() || unknown.IsMasterTopic());
            Assert.Equal(AggregationMethod.Average, unknown.GetDeviceAggregationMethod());
            Assert.Equal(AggregationMethod.Average, unknown.GetTimeAggregationMethod());
        }

        [Fact]
        public void TopicInformation_DerivesAggregationFromQuantityPropertyAndApplication()
        {
            // These build TopicInformation directly from values, without going through the
            // metadata service.
            AggregationMethod Device(params string[] pairs) => new TopicInformation(1, Values(pairs)).GetDeviceAggregationMethod();
            AggregationMethod Time(params string[] pairs) => new TopicInformation(1, Values(pairs)).GetTimeAggregationMethod();

            // amounts and flow rates of energy, power, volume, mass, current and counts add up across devices...
            Assert.Equal(AggregationMethod.Sum, Device("QUANTITY=ENERGY", "MEASURED_PROPERTY=AMOUNT"));
            Assert.Equal(AggregationMethod.Sum, Device("QUANTITY=POWER", "MEASURED_PROPERTY=FLOW_RATE"));
            // ...unless they cannot be aggregated in time; other quantities and unknown methods are averaged
            Assert.Equal(AggregationMethod.Average, Device("QUANTITY=ENERGY", "MEASURED_PROPERTY=AMOUNT", "TIME_AGGREGATION=N/A"));
            Assert.Equal(AggregationMethod.Average, Device("QUANTITY=VOLTAGE", "MEASURED_PROPERTY=AMOUNT"));
            // MEDIAN is not among the recognised methods, so the result is Average even for an
            // energy amount.
            Assert.Equal(AggregationMethod.Average, Device("DEVICE_AGGREGATION=MEDIAN", "QUANTITY=ENERGY", "MEASURED_PROPERTY=AMOUNT"));
            // A recognised explicit method holds without any quantity data.
            Assert.Equal(AggregationMethod.Minimum, Device("DEVICE_AGGREGATION=MINIMUM"));

            // A consumption application sums over time by default; an explicit TIME_AGGREGATION
            // replaces that, and N/A gives Average.
            Assert.Equal(AggregationMethod.Sum, Time("APPLICATION=CONSUMPTION"));
            Assert.Equal(AggregationMethod.Maximum, Time("TIME_AGGREGATION=MAXIMUM", "APPLICATION=CONSUMPTION"));
            Assert.Equal(AggregationMethod.Average, Time("TIME_AGGREGATION=N/A", "APPLICATION=DEMAND"));
        }

        [Fact]
        public void TopicEquivalencyLookup_GivesTheConfiguredEquivalentsInPriorityOrder_AndThoseADeviceLogs()
        {
            // The lookup reads equivalents from the TopicEquivalency configuration item keyed
            // "100".
            var lookup = ObjectFactory.Resolve<ITopicEquivalencyLookup>();

            // Spaces are trimmed and "x" is dropped, keeping the configured order.
            Assert.Equal(new long[] { 11, 12, 13 }, lookup.GetEquivalentTopics(100));
            // Filtered to the topics device 1 has sample availability for, still in priority
            // order.
            Assert.Equal(new long[] { 12, 13 }, lookup.GetAvailableTopics(1, 100));
            // 11 is not logged by device 1, so 12 is the highest-priority topic available.
            Assert.Equal(12, lookup.GetHighestPriorityAvailableTopic(1, 100));
            Assert.Null(lookup.GetHighestPriorityAvailableTopic(2, 100));

            // a topic that is not configured has no equivalents
            Assert.Empty(lookup.GetEquivalentTopics(10));
            // With no equivalents, no topic is available either.
            Assert.Null(lookup.GetHighestPriorityAvailableTopic(1, 10));
        }

        [Fact]
        public void HierarchyRequest_ForAMasterTopic_TakesEachDevicesHighestPriorityTopic_AndAuditsTheSubstitution()
        {
            var navigator = new HierarchyNavigatorService();
            _registrar.RegisterInstance<IHierarchyNavigator>(navigator);
            var start = new DateTime(2021, 3, 1);
            var day = new TimeInterval(start, start.AddDays(1), TimeZoneInfo.Utc, true, false);
            // Both devices sit under the "site" node for one UTC day.
            navigator.AddDevices("site", new NodeDevice { DeviceId = 1, EffectiveInterval = day }, new NodeDevice { DeviceId = 2, EffectiveInterval = day });

            var builder = new HierarchyRollupRequestBuilder();
            // Asks for master topic 100 over that day.
            builder.CreateRequest(new HierarchyViewNode { DisplayName = "Site", Context = "site", Node = new Node("site") }, 100, start, start.AddDays(1), TimeZoneInfo.Utc);

            // device 1 is read with topic 12 and that topic's metadata (cumulative); device 2 logs no equivalent and keeps the master topic
            var columns = builder.Request.AllRequestColumns.OfType<LogicalDeviceRequestColumn>().OrderBy(c => c.LogicalDeviceId).ToList();
            Assert.Equal(new[] { "1:12:True", "2:100:False" }, columns.Select(c => c.LogicalDeviceId + ":" + c.TopicId + ":" + c.IsCumulative));
            // Exactly one entry is logged for the two devices.
            var audit = Assert.Single(_log);
            Assert.Equal("MeasurementEquivalency", audit.Location);
            Assert.Equal(LogPriority.Information, audit.Priority);
        }

        [Fact]
        public void LogicalDeviceLookup_KeysTheBussDevicesById()
        {
            // Duplicates are merged and the unknown ID 9 is left out; keys come in the order first
            // requested.
            var devices = LogicalDeviceLookup.GetLogicalDevices(new long[] { 2, 1, 2, 9 }, "TopicMetadataTests");

            Assert.Equal(new long[] { 2, 1 }, devices.Keys);
            Assert.Equal("Meter 1", devices[1].Name);
            // A null ID list gives an empty result rather than an exception.
            Assert.Empty(LogicalDeviceLookup.GetLogicalDevices(null, "TopicMetadataTests"));
        }

        [Fact]
        public void TopicLocalizer_AsksTheTranslateTopicsProvider_AndTranslatesNothingWhenTheRequestFails()
        {
            // no provider engine to take the request
            Assert.Empty(TopicLocalizer.GetLocalizedTopics(new long[] { 12 }, "fr-FR"));

            // Registered only after the first call, which therefore had no engine to ask.
            var engine = new ProviderEngineService();
            _registrar.RegisterInstance<IRequest>(engine);
            // The provider writes the language into each display name, so the test can see the
            // value came through it.
            engine.RegisterProvider(ProviderDefinition.TranslateTopicsProvider, new Func<long[], string, Dictionary<long, DsbTopic>>((ids, language) =>
                ids.ToDictionary(id => id, id => new DsbTopic(id, "T" + id, language + ": topic " + id, 0, null, null))), typeof(long[]), typeof(string));

            Dictionary<long, DsbTopic> topics = TopicLocalizer.GetLocalizedTopics(new long[] { 12, 13 }, "fr-FR");
            // Keys are sorted before comparing, since the dictionary's order is not part of the
            // assertion.
            Assert.Equal(new long[] { 12, 13 }, topics.Keys.OrderBy(k => k));
            Assert.Equal("fr-FR: topic 13", topics[13].DisplayName);
        }

        [Fact]
        public void DataSeriesControlTopicResponse_GroupsTopicsByGroupKey_NamedAsTheFirstTopicNamesIt()
        {
            var response = new DataSeriesControlTopicResponse();
            // Both topics share the group key "energy".
            response.AddTopics(new[]
            {
                new DsbTopicInformation(12, "kWh", "kwh", 5, "kilowatt hour", "kWh", null, "energy", "Energy"),
                new DsbTopicInformation(13, "kVARh", "kvarh", 6, "kilovar hour", "kVARh", null, "energy", "Energy (reactive)"),
            });

            var group = Assert.Single(response.TopicGroups).Value;
            // The group takes its name from the first topic added; the second topic's "Energy
            // (reactive)" is not used.
            Assert.Equal("Energy", group.TopicGroupName);
            Assert.Equal(new long[] { 12, 13 }, group.Topics.Select(t => t.TopicId));
        }
    }
}
