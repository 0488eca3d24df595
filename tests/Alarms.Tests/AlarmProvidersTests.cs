/*
 * Tests the alarm providers in two ways: the alarm definition provider is called by GUID through
 * an in-process provider engine, and the EWS provider is called directly and also through that
 * engine, both against the process-wide data store. Each test clears DataStore first, and most
 * then load FillStore's sources, device rows, definitions, alarms and states. The engine tests
 * must call RegisterEngine before Request or a helper's GetData. Dispose resets
 * ObjectFactory.Resolver after each test, so the next test starts from its own registrations.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using AlarmFramework.Providers;
using Framework.Common.ClientServices;
using Framework.Common.Factory;
using Framework.Common.Factory.Test;
using Framework.Interfaces.Diagnostic;
using Framework.Interfaces.Inventory;
using Framework.Interfaces.ProviderEngine;
using Framework.Services;
using IonDataApi;
using IonDataApi.Core.Alarms.Data;
using IonDataApi.Core.Alarms.Data.Filters;
using IonDataApi.Core.Ews;
using IonDataApi.Core.IonSources;
using ValreNex.SystemLog;
using Xunit;

namespace Alarms.Tests
{
    /// <summary>
    /// The alarm framework's providers (006): the alarm definition provider reached by GUID through the provider engine,
    /// and the EWS provider's alarm definitions, alarm states and acknowledgements over the data API's store.
    /// </summary>
    [Collection(SoftwareAlarmsCollection.Name)]
    public sealed class AlarmProvidersTests : IDisposable
    {
        /// <summary>
        /// Type hints in the order the definition parameters are passed: source system name,
        /// measurement, effect, priority, pickup flag and known alarm type, as in the array built
        /// in the first test. Request sends these hints on every call, so it fits only the
        /// definition provider's six-argument requests.
        /// </summary>
        private static readonly Type[] DefinitionTypes = { typeof(string), typeof(string), typeof(string), typeof(int), typeof(bool), typeof(string) };
        /// <summary>
        /// Fixed UTC base time. Definitions take it as LastUpdatedUtc, and states are placed 0 to 3
        /// minutes after it, so a StartTimeUtc one hour later excludes every state.
        /// </summary>
        private static readonly DateTime Start = new DateTime(2026, 12, 1, 13, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// xUnit builds a new test class instance for each test, so each test gets its own
        /// provider.
        /// </summary>
        private readonly AlarmFrameworkEwsProvider _ews = new AlarmFrameworkEwsProvider();

        public void Dispose() => ObjectFactory.Resolver = null;

        // The provider engine as a program reaches it: in-process, from the object factory
        private static void RegisterEngine()
        {
            // The registrar object is not kept. The tests rely only on the IRequest,
            // IServiceLocator and ILogger registrations it leaves behind.
            var registrar = new ObjectRegistrar();
            registrar.RegisterInstance<IRequest>(new ProviderEngineService());
            registrar.RegisterType<IServiceLocator, ServiceLocator>();
            registrar.RegisterInstance<ILogger>(new SystemLogWriter());
        }

        /// <summary>
        /// Builds an engine helper for the provider's GUID and returns its bool answer. Because
        /// parameters is a params array, a call such as (guid, null, "Vln a", ...) still passes six
        /// values, with null as the first.
        /// </summary>
        private static bool Request(string providerGuid, params object[] parameters)
        {
            return new ProviderEngineHelper<bool>(new Guid(providerGuid)).GetData(parameters, DefinitionTypes, false, null);
        }

        // Two meters with devices, one source without a device; definitions of all three; alarms and states of the meters
        // and a system alarm of the source without a device
        private static void FillStore()
        {
            // Three sources. Only the two meters get rows in the device table, so Site.Server has
            // no device id.
            IonSource meter1 = new IonSource { SourceId = 1, SystemName = "Site.Meter1", DisplayName = "Main Meter" };
            IonSource meter2 = new IonSource { SourceId = 2, SystemName = "Site.Meter2", DisplayName = "Feeder Meter" };
            IonSource server = new IonSource { SourceId = 3, SystemName = "Site.Server", DisplayName = "Server" };
            DataStore.Sources.AddRange(new[] { meter1, meter2, server });
            DataStore.Rows(DeviceIdMap.DeviceTable).Add(new Dictionary<string, object> { { "SourceSystemName", "Site.Meter1" }, { "DeviceID", 101L } });
            // The second row is stored as "site.meter2" with an int id, yet the tests expect
            // DeviceId 102L for Site.Meter2. The device lookup therefore matches names regardless
            // of case and widens the id to long.
            DataStore.Rows(DeviceIdMap.DeviceTable).Add(new Dictionary<string, object> { { "SourceSystemName", "site.meter2" }, { "DeviceID", 102 } });

            // Only the meters get definitions here; the device-less server's definition is added
            // only by the key-not-found test.
            DataStore.AlarmDefinitions.Add(Definition(1, "Site.Meter1", "Vln a", "Over Voltage"));
            DataStore.AlarmDefinitions.Add(Definition(2, "Site.Meter2", "I a", "Over Current"));

            // Alarm 1 is the only alarm marked active; the system alarm sits on the source without
            // a device.
            DataStore.Alarms.Add(new Alarm("ALM_SETPOINT") { Id = 1, Source = meter1, Cause = "Vln a", Effect = "Over Voltage", IsActive = true });
            DataStore.Alarms.Add(new Alarm("ALM_SETPOINT") { Id = 2, Source = meter2, Cause = "I a", Effect = "Over Current" });
            DataStore.Alarms.Add(new Alarm("ALM_SYSTEM") { Id = 3, Source = server, Cause = "Service", Effect = "Stopped" });
            // State(id, alarmId, pickup, minute): 11 is alarm 1's pickup at minute 0, 21 and 22
            // are alarm 2's pickup and dropout at minutes 1 and 2, and 31 is the system alarm's
            // pickup at minute 3.
            DataStore.AlarmStates.Add(State(11, 1, true, 0));
            DataStore.AlarmStates.Add(State(21, 2, true, 1));
            DataStore.AlarmStates.Add(State(22, 2, false, 2));
            DataStore.AlarmStates.Add(State(31, 3, true, 3));
        }

        private static AlarmDefinition Definition(int id, string source, string measurement, string effect)
        {
            return new AlarmDefinition
            {
                Id = id, SourceSystemName = source, MeasurementName = measurement, Effect = effect, Priority = 128, IsPickup = true,
                KnownAlarmType = string.Empty, Type = "ALM_SETPOINT", RepresentationKey = "ALM_SETPOINT::" + effect + "::" + measurement,
                LastUpdatedUtc = Start,
            };
        }

        /// <summary>
        /// pickup becomes IsActive; the timestamp is Start plus the given minutes.
        /// </summary>
        private static AlarmState State(int id, int alarmId, bool pickup, int minute)
        {
            return new AlarmState { Id = id, AlarmID = alarmId, IsActive = pickup, TimestampUtc = Start.AddMinutes(minute), Priority = 128 };
        }

        [Fact]
        public void AlarmDefinitionProvider_ReachedByGuidThroughTheEngine_CreatesAndRemovesTheDefinition()
        {
            // The store is shared by the whole process, so it is emptied before the engine writes
            // to it.
            DataStore.Clear();
            RegisterEngine();
            // Priority 200 and known type "Sag" differ from the Definition helper's defaults, so
            // the stored copy shows that each argument reached its own field.
            object[] definition = { "Site.Meter1", "Vln a", "Over Voltage", 200, true, "Sag" };

            Assert.True(Request(AlarmDefinitionProvider.CreateAlarmDefinitionGuid, definition));
            AlarmDefinition stored = Assert.Single(DataStore.AlarmDefinitions);
            Assert.Equal(new object[] { "Site.Meter1", "Vln a", "Over Voltage", 200, true, "Sag" },
                new object[] { stored.SourceSystemName, stored.MeasurementName, stored.Effect, stored.Priority, stored.IsPickup, stored.KnownAlarmType });

            // Removal is asked with the same six values as creation and answers true once the
            // definition is gone.
            Assert.True(Request(AlarmDefinitionProvider.RemoveAlarmDefinitionGuid, definition));
            Assert.Empty(DataStore.AlarmDefinitions);
            Assert.False(Request(AlarmDefinitionProvider.RemoveAlarmDefinitionGuid, definition)); // there was none to remove
        }

        [Fact]
        public void AlarmDefinitionProvider_WithoutASource_FailsTheRequestWithTheProvidersError()
        {
            DataStore.Clear();
            RegisterEngine();

            // The provider's argument exception reaches the caller as a ProviderRequestException
            // in the ServerError state, with the parameter name kept in its message. Nothing is
            // stored.
            var failed = Assert.Throws<ProviderRequestException>(() =>
                Request(AlarmDefinitionProvider.CreateAlarmDefinitionGuid, null, "Vln a", "Over Voltage", 128, true, ""));
            Assert.Equal(RequestState.ServerError, failed.Status.CurrentState);
            Assert.Contains("sourceSystemName", failed.Message); // the provider's ArgumentNullException
            Assert.Empty(DataStore.AlarmDefinitions);
        }

        [Fact]
        public void GetEwsAlarmDefinitions_GivesTheDefinitionsWithDeviceIdAndDisplayName_ThroughTheEngineToo()
        {
            DataStore.Clear();
            FillStore();

            // An empty filter gives both definitions in id order. Each carries the device id from
            // the device table and the display name from its source.
            var all = _ews.GetEwsAlarmDefinitions(new AlarmDefinitionFilter());
            Assert.Equal(new[] { (1, 101L, "Main Meter", "Vln a"), (2, 102L, "Feeder Meter", "I a") },
                all.Select(d => (d.Id, d.DeviceId, d.SourceDisplayName, d.MeasurementName)));

            // Serialized by the engine with the method's type hints, read back by the caller
            RegisterEngine();
            // The upper-case name still selects Site.Meter2, so the source name filter ignores
            // case.
            var filter = new AlarmDefinitionFilter { SourceSystemNames = { "SITE.METER2" } };
            var helper = new ProviderEngineHelper<ReadOnlyCollection<EwsAlarmDefinition>>(new Guid(AlarmFrameworkEwsProvider.GetEwsAlarmDefinitionsGuid));
            // The filter goes through the engine with its type as the hint, and the result comes
            // back as a read-only collection of one definition with every field intact.
            EwsAlarmDefinition feeder = Assert.Single(helper.GetData(new object[] { filter }, new[] { typeof(AlarmDefinitionFilter) }, false, null));
            Assert.Equal((2, 102L, "Feeder Meter", "Site.Meter2", "Over Current", "ALM_SETPOINT::Over Current::I a"),
                (feeder.Id, feeder.DeviceId, feeder.SourceDisplayName, feeder.SourceSystemName, feeder.Effect, feeder.RepresentationKey));

            Assert.Throws<ArgumentNullException>(() => _ews.GetEwsAlarmDefinitions(null));
        }

        [Fact]
        public void GetEwsAlarmDefinitions_OfASourceWithoutDevice_FailsWithKeyNotFound()
        {
            DataStore.Clear();
            FillStore();
            // A definition on Site.Server, which has no device row.
            DataStore.AlarmDefinitions.Add(Definition(3, "Site.Server", "Service", "Stopped"));

            // One device-less definition fails the whole unfiltered call rather than being
            // skipped. Filtering to id 1 leaves it out and succeeds, so only the selected
            // definitions are looked up.
            Assert.Throws<KeyNotFoundException>(() => _ews.GetEwsAlarmDefinitions(new AlarmDefinitionFilter()));
            Assert.Single(_ews.GetEwsAlarmDefinitions(new AlarmDefinitionFilter { Ids = { 1 } }));
        }

        [Fact]
        public void GetEwsAlarmStates_GivesTheStatesWithTheirAlarmsDevice_AndTheSystemDeviceForSystemAlarms()
        {
            DataStore.Clear();
            FillStore();

            // States come in id order with their alarm's device and source. State 31 of the
            // ALM_SYSTEM alarm on the device-less server gets -99999 instead of failing.
            var states = _ews.GetEwsAlarmStates(new AlarmStateFilter());
            Assert.Equal(new[]
            {
                (11, 1, 101L, "Main Meter", "ALM_SETPOINT", true),
                (21, 2, 102L, "Feeder Meter", "ALM_SETPOINT", true),
                (22, 2, 102L, "Feeder Meter", "ALM_SETPOINT", false),
                (31, 3, -99999L, "Server", "ALM_SYSTEM", true),
            }, states.Select(s => (s.Id, s.AlarmId, s.DeviceId, s.SourceDisplayName, s.AlarmType, s.IsActive)));

            // OnlyActive drops state 22, alarm 2's dropout, and leaves its pickup 21.
            var feederPickups = _ews.GetEwsAlarmStates(new AlarmStateFilter { SourceSystemNames = { "Site.Meter2" }, OnlyActive = true });
            Assert.Equal(21, Assert.Single(feederPickups).Id);
            // All states fall within Start plus 3 minutes, so a start one hour later matches none.
            Assert.Empty(_ews.GetEwsAlarmStates(new AlarmStateFilter { StartTimeUtc = Start.AddHours(1) }));
        }

        [Fact]
        public void GetEwsAlarmStates_OfANonSystemAlarmWithoutDevice_FailsWithKeyNotFound()
        {
            DataStore.Clear();
            FillStore();
            // Once alarm 3 is no longer a system alarm, its missing device is an error again.
            // Restricting to alarm 2 avoids it and gives states 21 and 22.
            DataStore.Alarms.Single(a => a.Id == 3).Type = "ALM_SETPOINT";

            Assert.Throws<KeyNotFoundException>(() => _ews.GetEwsAlarmStates(new AlarmStateFilter()));
            Assert.Equal(2, _ews.GetEwsAlarmStates(new AlarmStateFilter { AlarmIds = { 2 } }).Count);
        }

        [Fact]
        public void AcknowledgeEvents_AcknowledgesTheStates_AndAnswersForEachId()
        {
            DataStore.Clear();
            FillStore();

            // Answers come one per requested id, in request order, each marked valid.
            var answers = _ews.AcknowledgeEvents(new EwsAcknowledgeRequest { StateIds = { 11, 21 }, UserName = "operator", Comment = "seen" });
            Assert.Equal(new[] { (11, true), (21, true) }, answers.Select(a => (a.Id, a.IsValid)));

            AlarmState acknowledged = DataStore.AlarmStates.Single(s => s.Id == 11);
            Assert.True(acknowledged.IsAcknowledged);
            Assert.Equal(("operator", "seen"), (acknowledged.AcknowledgedBy, acknowledged.AcknowledgeComment));
            Assert.NotNull(acknowledged.AcknowledgedTimeUtc);
            // Only 22 and 31 stay unacknowledged once 11 and 21 have been acknowledged.
            Assert.Equal(new[] { 22, 31 }, _ews.GetEwsAlarmStates(new AlarmStateFilter { OnlyUnacknowledged = true }).Select(s => s.Id));

            // Null state ids give an empty answer, whereas a null request throws.
            Assert.Empty(_ews.AcknowledgeEvents(new EwsAcknowledgeRequest { StateIds = null }));
            Assert.Throws<ArgumentNullException>(() => _ews.AcknowledgeEvents(null));
        }
    }
}
