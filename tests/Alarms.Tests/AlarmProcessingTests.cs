/*
 * Tests the alarm processor end to end: the object factory resolves it as the log pipeline's
 * ILogDataProcessor, the tests feed it event and recorder records, and then they read the alarms,
 * incidents and states it wrote to the in-memory DataStore. The constructor resets the shared
 * static state and registers a file-backed service inventory. Dispose undoes that setup, and
 * StartHost must run before Feed or WaitForHost because both use _host. The alarms and incidents
 * are compared as compact strings built by Alarms() and Incidents(). The class belongs to an xUnit
 * collection, so its tests do not run in parallel with the other tests of that collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using AlarmFramework.Processing;
using Framework.Common.Factory;
using Framework.Common.ServiceModel;
using Framework.Interfaces.Inventory;
using IonDataApi;
using IonDataApi.Core.Alarms.Data;
using IonDataApi.Core.IonSources;
using IonDataApi.Core.PQEvents;
using PowerMonitoring.LogSubsystem.Pipeline;
using SE.IONServices.DataProcessor;
using SoftwareAlarms.Core;
using Xunit;

namespace Alarms.Tests
{
    /// <summary>
    /// The alarm processor (005) as the log pipeline drives it: resolved through the object factory as its
    /// ILogDataProcessor, over the data API's in-memory store.
    /// </summary>
    [Collection(SoftwareAlarmsCollection.Name)]
    public sealed class AlarmProcessingTests : IDisposable
    {
        /// <summary>
        /// Events fall a number of minutes after 08:00 UTC. Only HH:mm is compared, so Event(60,
        /// ...) shows as 09:00.
        /// </summary>
        private static readonly DateTime Start = new DateTime(2026, 12, 1, 8, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// Source 1's system name matches the records built by Event and the dbo.Source row added
        /// in the constructor.
        /// </summary>
        private static readonly IonSource Meter = new IonSource { SourceId = 1, SystemName = "Site.Meter", DisplayName = "Site Meter" };
        /// <summary>
        /// GetTempFileName already creates an empty file. The constructor overwrites it and Dispose
        /// deletes it.
        /// </summary>
        private readonly string _inventory = Path.GetTempFileName();
        private ProcessorHost _host;
        /// <summary>
        /// xUnit builds a new instance for each test, so DataIds start again at 1 in every test.
        /// </summary>
        private int _eventId;

        public AlarmProcessingTests()
        {
            DataStore.Clear();
            var store = new DataProcessingRuleStore();
            // Removes every stored rule before the test runs, so rules saved by an earlier test
            // are not carried over into this one.
            foreach (var rule in store.GetRules())
            {
                store.RemoveRule(rule.RuleId);
            }

            DataStore.Sources.Add(Meter);
            DataStore.Rows("dbo.Source").Add(new Dictionary<string, object> { { "ID", 1 }, { "Name", "Site.Meter" } });
            File.WriteAllText(_inventory, "<Services />");
            // This must be registered before StartHost resolves the processor.
            ObjectFactory.Resolver.RegisterInstance<IServiceInventory>(new FileServiceInventory(_inventory));
        }

        /// <summary>
        /// Disposes the host only if the test started one, then drops the resolver and removes the
        /// inventory file.
        /// </summary>
        public void Dispose()
        {
            _host?.Dispose();
            ObjectFactory.Resolver = null;
            File.Delete(_inventory);
        }

        private void StartHost()
        {
            // The cast gives access to ProcessEventData, ProcessRecorderData and IsBusy. SpinUntil
            // returns false after 30 seconds, which fails the assert if backlog processing never
            // completes.
            _host = (ProcessorHost)ObjectFactory.Resolve<ILogDataProcessor>();
            Assert.True(SpinWait.SpinUntil(() => ConfigurationFactory.Instance.IsFullPQBacklogProcessingComplete(), 30000));
        }

        /// <summary>
        /// Type 1 builds a pick-up ("256", "ON") and any other type builds a drop-out ("238",
        /// "OFF"). For example, the test's third event, Event(3, 2, "Vln a", "Over Voltage"), is a
        /// drop-out at 08:03 with DataId "3".
        /// </summary>
        private EventLogData Event(int minutes, int type, string cause, string effect) =>
            new EventLogData("Site.Meter", Start.AddMinutes(minutes), new EventValue(128, type, cause, type == 1 ? "256" : "238", effect, type == 1 ? "ON" : "OFF"))
            {
                DataId = (++_eventId).ToString()
            };

        /// <summary>
        /// Passes the events in the order given, then waits once for the whole batch.
        /// </summary>
        private void Feed(params EventLogData[] events)
        {
            foreach (var eventData in events)
            {
                _host.ProcessEventData(eventData);
            }

            WaitForHost();
        }

        private void WaitForHost()
        {
            // A fixed 2.5-second pause comes before polling. The spin then allows up to 30 seconds
            // for IsBusy to clear.
            Thread.Sleep(2500);
            Assert.True(SpinWait.SpinUntil(() => !_host.IsBusy, 30000));
        }

        /// <summary>
        /// Lists the alarms in Id order, joined with "|". For example, "2 ALM_SETPOINT Over Current
        /// 08:01-active incident 1" is shown until the alarm ends.
        /// </summary>
        private static string Alarms() => string.Join("|", DataStore.Alarms.OrderBy(a => a.Id).Select(a =>
            $"{a.Id} {a.Type} {a.Effect} {a.StartTimeUtc:HH:mm}-{(a.IsActive ? "active" : a.EndTimeUtc.ToString("HH:mm"))} incident {a.AssociatedIncidentId}"));

        private static string Incidents() => string.Join("|", DataStore.Incidents.OrderBy(i => i.Id).Select(i =>
            $"{i.Id} {i.Type} {i.StartTimeUtc:HH:mm}-{(i.IsActive ? "active" : i.EndTimeUtc.ToString("HH:mm"))}"));

        [Fact]
        public void ProcessorHost_TurnsEventsIntoAlarms_AndAlarmsCloseInTimeIntoOneIncident()
        {
            // The backlog flag reads false until the host has started.
            Assert.False(ConfigurationFactory.Instance.IsFullPQBacklogProcessingComplete());
            StartHost();

            Feed(Event(0, 1, "Vln a", "Over Voltage"), Event(1, 1, "I a", "Over Current"), Event(3, 2, "Vln a", "Over Voltage"));
            Assert.Equal("1 ALM_SETPOINT Over Voltage 08:00-08:03 incident 1|2 ALM_SETPOINT Over Current 08:01-active incident 1", Alarms());
            Assert.Equal("1 INC_GENERIC 08:00-active", Incidents());

            // the drop-out ends the alarm and its incident; a pick-up an hour later makes another alarm and incident
            Feed(Event(4, 2, "I a", "Over Current"), Event(60, 1, "Vln a", "Over Voltage"));
            Assert.Equal("1 ALM_SETPOINT Over Voltage 08:00-08:03 incident 1|2 ALM_SETPOINT Over Current 08:01-08:04 incident 1|" +
                         "3 ALM_SETPOINT Over Voltage 09:00-active incident 2", Alarms());
            Assert.Equal("1 INC_GENERIC 08:00-08:04|2 INC_GENERIC 09:00-active", Incidents());
            // In Id order, alarm 1's states are its pick-up (active) followed by its drop-out
            // (inactive).
            Assert.Equal(new[] { true, false }, DataStore.AlarmStates.Where(s => s.AlarmID == 1).OrderBy(s => s.Id).Select(s => s.IsActive));

            // a drop-out no alarm is waiting for is kept as a loose drop-out alarm, in the incident still active
            Feed(Event(90, 2, "Vln b", "Under Voltage"));
            // Only the newest entry is checked. It starts and ends at 09:30 and joins incident 2,
            // which has been open since 09:00.
            Assert.EndsWith("4 ALM_LOOSE_DROPOUT Under Voltage 09:30-09:30 incident 2", Alarms());
        }

        [Fact]
        public void ProcessorHost_OnItsStart_BackFillsTheEventsOfTheDatabase_AndSyncsSoftwareAlarmDefinitions()
        {
            // events logged while the processor was not running
            var logged = new[] { (1, 1, 0), (2, 2, 5), (3, 1, 20) }.Select(e => new IonDataApi.Core.RawEvents.RawEvent
            {
                Id = e.Item1, Source = Meter, TimestampUtc = Start.AddMinutes(e.Item3), Priority = 100, Cause = "Vln a", Effect = "Over Voltage",
                EventType = (IonDataApi.Core.RawEvents.RawEventType)e.Item2,
            }).ToList();
            // The (id, type, minute) tuples describe a pick-up at 0, a drop-out at 5 and a pick-up
            // at 20. These become the two alarms, each in its own incident, that are asserted
            // below.
            DataStore.RawEvents.AddRange(logged);
            var enabled = AlarmRuleTests.Rule("Site.Meter", "Over Voltage", "Vln a", "Vln b");
            var disabled = AlarmRuleTests.Rule("Site.Meter", "Under Voltage", "Vln a");
            // A disabled rule must produce no definition.
            disabled.IsEnabled = false;
            new AlarmRuleStore().SaveAlarmRule(enabled);
            new AlarmRuleStore().SaveAlarmRule(disabled);

            StartHost();
            // A further wait after start-up allows the back-fill of stored events to finish.
            WaitForHost();

            Assert.Equal("1 ALM_SETPOINT Over Voltage 08:00-08:05 incident 1|2 ALM_SETPOINT Over Voltage 08:20-active incident 2", Alarms());
            // Each raw event must now carry the Id of the alarm it produced.
            Assert.All(logged, e => Assert.True(e.AlarmId > 0));
            // each source and measurement of the enabled rule has its definition; the disabled rule has none
            Assert.Equal(new[] { "Site.Meter Vln a Over Voltage", "Site.Meter Vln b Over Voltage" },
                DataStore.AlarmDefinitions.Where(d => d.KnownAlarmType == string.Empty).Select(d => $"{d.SourceSystemName} {d.MeasurementName} {d.Effect}").OrderBy(d => d));
        }

        [Fact]
        public void PowerQualityEvent_DueFromRecorderData_ReclassifiesItsAlarm_IntoAPowerQualityIncident()
        {
            StartHost();
            // A pick-up and a drop-out at the same minute give a sag alarm that starts and ends at
            // 08:00.
            Feed(Event(0, 1, "Vln a", "Voltage Sag"), Event(0, 2, "Vln a", "Voltage Sag"));
            Assert.Equal("1 ALM_SAG Voltage Sag 08:00-08:00 incident 1", Alarms());

            // the meter detected a swell; its recorder data says a disturbance is due
            DataStore.PQEvents.Add(new PQEvent { Id = 5, EventType = PQEventType.Swell, Source = Meter, TimestampUtc = Start });
            // Two recorder records at the sag's time: the disturbance duration, then a Vln a
            // reading.
            _host.ProcessRecorderData(new RecorderLogData("Site.Meter", Start, new[] { new RecorderValue("Voltage Disturbance Duration", 0.02) }));
            _host.ProcessRecorderData(new RecorderLogData("Site.Meter", Start, new[] { new RecorderValue("Vln a", 230) }));
            WaitForHost();

            // Single() also asserts that the alarm was changed in place rather than joined by a
            // new one.
            var alarm = DataStore.Alarms.Single();
            Assert.Equal("ALM_SWELL", alarm.Type);
            Assert.Equal(5, alarm.PQEventID);
            Assert.Equal("INC_POWER_QUALITY", DataStore.Incidents.Single(i => i.Id == alarm.AssociatedIncidentId).Type);
        }

        [Fact]
        public void DefaultQuantityLabelMap_MapsTheLabelsOfTheDefaultLabelTable_ToTheirQuantityIds()
        {
            // QuantityID is stored as a long. The map returns it as an int, as the assert at 899
            // shows.
            DataStore.Rows("dbo.DefaultLabelQuantity").Add(new Dictionary<string, object> { { "Label", "Vln a" }, { "QuantityID", 12L } });
            DataStore.Rows("dbo.DefaultLabelQuantity").Add(new Dictionary<string, object> { { "Label", "I a" }, { "QuantityID", 20L } });

            DefaultQuantityLabelMap.Instance.Load();

            // The lookup ignores case: "vln a" finds the row labelled "Vln a".
            Assert.True(DefaultQuantityLabelMap.Instance.TryGetId("vln a", out int id));
            Assert.Equal(12, id);
            Assert.Equal(20, DefaultQuantityLabelMap.Instance.GetId("I a"));
            // A label that is not in the table gives false.
            Assert.False(DefaultQuantityLabelMap.Instance.TryGetId("Vln b", out _));
        }
    }
}
