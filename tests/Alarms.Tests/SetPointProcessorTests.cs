/*
 * Drives the set-point alarm processor in process, the way the data processor service does. The
 * constructor empties the in-memory data store, marks full backfill as complete and registers the
 * meter device (Eastern time zone) and its topic. It then resolves the processor through the
 * object factory and gives it an event writer that only queues entries. Activate turns a rule into
 * its single set-point configuration, activates it and returns the alarm state; Feed passes each
 * reading through that state and waits for the processor to go idle, so a status or event read
 * afterwards reflects the reading. Events flattens the queue into one string, and Dispose undoes
 * the process-wide settings, since the collection attribute keeps these tests from running
 * alongside others that share them.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using Framework.Common.ClientServices;
using Framework.Common.Factory;
using Framework.Common.ServiceModel;
using Framework.Interfaces.CommonDataStructures;
using Framework.Interfaces.DataSourceBus;
using Framework.Interfaces.Inventory;
using Framework.Interfaces.Metadata;
using Framework.Services;
using IonDataApi;
using IonDataApi.Core.Alarms.Data;
using SE.IONServices.DataProcessor;
using SE.IONServices.DataProcessor.EventLog;
using SE.IONServices.DataProcessor.Interfaces;
using SE.IONServices.DataProcessor.Platform;
using SoftwareAlarms.Core.Configuration;
using SoftwareAlarms.Core.Model;
using ValreNex.Classification;
using ValreNex.IONServices;
using Xunit;

namespace Alarms.Tests
{
    /// <summary>
    /// The set-point processor (021) as the data processor service drives it: resolved through the object factory,
    /// given an event log writer, the configurations of a rule and readings one after the other.
    /// </summary>
    [Collection(SoftwareAlarmsCollection.Name)]
    public sealed class SetPointProcessorTests : IDisposable
    {
        // 13:00 UTC is 08:00 in the meter's time zone (Eastern, a Windows id as the product keeps it)
        private static readonly DateTime Start = new DateTime(2026, 12, 1, 13, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// Every reading carries this measurement; its source and name match the device and topic
        /// registered in the constructor.
        /// </summary>
        private static readonly SourceMeasurement Input = new SourceMeasurement(new SourceName("IONEnterprise", "Site.Meter"), "Vln a");
        private readonly IDataProcessor _processor;
        /// <summary>
        /// A concurrent queue, because the processor enqueues events on its own thread while the
        /// test reads them.
        /// </summary>
        private readonly ConcurrentQueue<EventLogEntry> _events = new ConcurrentQueue<EventLogEntry>();

        /// <summary>
        /// Keeps each entry in the test's queue instead of writing it anywhere, and always reports
        /// that it is idle.
        /// </summary>
        private sealed class EventLogWriter : IEventLogWriter
        {
            private readonly ConcurrentQueue<EventLogEntry> _events;

            public EventLogWriter(ConcurrentQueue<EventLogEntry> events) => _events = events;

            public bool IsBusy => false;

            public void AddEventToWrite(EventLogEntry entry) => _events.Enqueue(entry);

            public void Stop()
            {
            }
        }

        public SetPointProcessorTests()
        {
            DataStore.Clear();
            // IsReadyForWork depends on this setting, as the first test shows by removing it and
            // setting it again.
            ConfigurationFactory.Instance.SetSettingValue(ConfigurationFactory.FullBackfillCompleteSetting, true);
            // The device id 1 and topic id 10 reappear in the datalog rows of the relative
            // set-point test.
            DeviceTopicCache.Instance.AddDevice("Site.Meter", new DsbDevice(1, 1, 1, "ION", "Site.Meter", true, "Eastern Standard Time"));
            DeviceTopicCache.Instance.AddTopic("Vln a", new TopicInformation(10, new MetadataItemValue[0]));
            _processor = ObjectFactory.Resolve<IDataProcessor>();
            _processor.SetEventLogWriter(new EventLogWriter(_events));
        }

        public void Dispose()
        {
            _processor.Dispose();
            // This keeps registrations made by one test, such as the data source bus in the
            // relative test, out of the next test's resolves.
            ObjectFactory.Resolver = null;
            // The schedule manager is a single shared instance, so the period added by the
            // schedule test is removed after every test.
            DataProcessorHostScheduleManager.Instance.RemoveSchedule("Working hours");
        }

        private AlarmDataState Activate(AlarmRule rule)
        {
            // Single asserts that the rule yields exactly one configuration, and the rule is
            // attached before activation so the processor sees it.
            var configuration = (SetPointConfiguration)_processor.Interpreter.CreateConfigurations(rule).Single();
            configuration.Rule = rule;
            _processor.ActivateConfiguration(configuration);
            return (AlarmDataState)configuration.GetDataState();
        }

        // hands the reading to the state and the processor as the host does, and waits for the processor to finish it
        private AlarmStatus Feed(AlarmDataState state, int minutes, object value, QualityCode quality = QualityCode.Good, StatusCode status = StatusCode.Good)
        {
            var time = Start.AddMinutes(minutes);
            var reading = new Reading { ID = Input, Value = value, Quality = quality, Status = status, ValueTimeUTC = time, StatusTimeUTC = time, QualityTimeUTC = time };
            // A reading the state does not take as new never reaches the processor, and the status
            // is returned unchanged.
            if (state.NewData(reading))
            {
                _processor.ProcessData(state, reading);
                // The short sleep gives the processor time to become busy; without it the spin
                // could find it idle before the work starts and return early.
                Thread.Sleep(50);
                Assert.True(SpinWait.SpinUntil(() => !_processor.IsBusy, 10000));
            }

            return state.CurrentStatus;
        }

        /// <summary>
        /// Each entry becomes "time type cause=value effect=value", for example "13:02
        /// SetpointPickup_ExceedsHighLimit Vln a=256.000 Over Voltage=ON", joined with "|".
        /// </summary>
        private string Events() => string.Join("|", _events.Select(e => $"{e.TimestampUTC:HH:mm} {e.EventType} {e.Cause}={e.CauseValue} {e.Effect}={e.EffectValue}"));

        [Fact]
        public void FixedSetPoint_PicksUpAndDropsOutAfterTheirDelays_WritesTheEvents_AndKeepsTheAlarmDefinition()
        {
            DataStore.Settings.Remove(ConfigurationFactory.FullBackfillCompleteSetting);
            Assert.False(_processor.IsReadyForWork());
            ConfigurationFactory.Instance.SetSettingValue(ConfigurationFactory.FullBackfillCompleteSetting, true);
            Assert.True(_processor.IsReadyForWork());

            var rule = AlarmRuleTests.Rule("Site.Meter", "Over Voltage", "Vln a");
            rule.SetPoint.PickUpDelaySeconds = 60;
            rule.SetPoint.DropOutDelaySeconds = 60;
            var state = Activate(rule);
            var definition = DataStore.AlarmDefinitions.Single();
            // The alarm definition is created when the configuration is activated, and its
            // priority is 128.
            Assert.Equal("Site.Meter Vln a Over Voltage 128", $"{definition.SourceSystemName} {definition.MeasurementName} {definition.Effect} {definition.Priority}");

            // Select is lazy: the readings are fed only when ToArray enumerates them, in order,
            // with the index as the minute.
            var states = new[] { 230.0, 255, 256, 258, 240, 244, 231 }.Select((value, minute) => Feed(state, minute, value));

            // Trace: 255 at 13:01 starts the pick-up delay, and 256 at 13:02 completes the 60 s so
            // the alarm goes active; 240 at 13:04 starts the dropout delay, which 244 at 13:05
            // completes. Each event carries the time and value of the reading that completed its
            // delay.
            Assert.Equal(
                new[] { AlarmStatus.Inactive, AlarmStatus.PickUpDelay, AlarmStatus.Active, AlarmStatus.Active, AlarmStatus.DropoutDelay, AlarmStatus.Inactive, AlarmStatus.Inactive },
                states.ToArray());
            Assert.Equal("13:02 SetpointPickup_ExceedsHighLimit Vln a=256.000 Over Voltage=ON|13:05 SetpointDropout_ExceedsHighLimit Vln a=244.000 Over Voltage=OFF", Events());

            // a reading back under the pick-up threshold during the delay ends it without an alarm
            Assert.Equal(AlarmStatus.PickUpDelay, Feed(state, 10, 260.0));
            Assert.Equal(AlarmStatus.Inactive, Feed(state, 11, 249.0));
            // The cancelled delay wrote nothing, so only the pickup and dropout from before
            // remain.
            Assert.Equal(2, _events.Count);

            // Closing a configuration because its rule was deleted also removes its alarm
            // definition.
            _processor.CloseConfiguration(state.Configuration, ConfigurationRemoveReason.RuleDeleted);
            Assert.Empty(DataStore.AlarmDefinitions);
        }

        [Fact]
        public void ClosingAnActiveAlarm_WritesItsDropoutWithTheReason()
        {
            var state = Activate(AlarmRuleTests.Rule("Site.Meter", "Over Voltage", "Vln a"));
            Feed(state, 0, 240.0);
            // The helper's rule has no delays set here, so 260 makes the alarm active at once.
            Assert.Equal(AlarmStatus.Active, Feed(state, 1, 260.0));

            _processor.CloseConfiguration(state.Configuration, ConfigurationRemoveReason.RuleChanged);
            // The dropout for the closed alarm is written asynchronously, so the test waits for
            // the second event.
            Assert.True(SpinWait.SpinUntil(() => _events.Count == 2, 10000));

            Assert.Equal(AlarmStatus.Inactive, state.CurrentStatus);
            // A forced dropout has no reading behind it, so its cause value is Not Available, and
            // the effect value names the reason: Changed Setup for RuleChanged.
            Assert.EndsWith("13:01 SetpointDropout_ExceedsHighLimit Vln a=Not Available Over Voltage=Changed Setup", Events());
            Assert.Empty(DataStore.AlarmDefinitions);
        }

        [Fact]
        public void Schedule_KeepsTheAlarmToItsActivePeriods_InTheMetersLocalTime()
        {
            // 08:00 to 08:03 local time; each reading is judged 30 s before its time
            DataProcessorHostScheduleManager.Instance.AddActivePeriod("Working hours", TimeSpan.FromHours(8), new TimeSpan(8, 3, 0));
            var rule = AlarmRuleTests.Rule("Site.Meter", "Over Voltage", "Vln a");
            rule.ScheduleId = "Working hours";
            var state = Activate(rule);

            // Trace: the reading at 13:00 is judged at 07:59:30 local, outside the period, so 260
            // does not pick up; the reading at 13:01 (08:00:30) does. At 13:04 (08:03:30) the
            // period is over, so the alarm drops out with the reason Schedule Inactive, and 262 at
            // 13:05 cannot raise it again.
            Feed(state, -1, 240.0);
            Assert.Equal(AlarmStatus.Inactive, Feed(state, 0, 260.0)); // 07:59:30
            Assert.Equal(AlarmStatus.Active, Feed(state, 1, 260.0));
            Assert.Equal(AlarmStatus.Inactive, Feed(state, 4, 261.0));
            Assert.Equal(AlarmStatus.Inactive, Feed(state, 5, 262.0));

            Assert.Equal("13:01 SetpointPickup_ExceedsHighLimit Vln a=260.000 Over Voltage=ON|13:04 SetpointDropout_ExceedsHighLimit Vln a=Not Available Over Voltage=Schedule Inactive", Events());
        }

        [Fact]
        public void RelativeSetPoint_TakesItsThresholdFromTheDatalog_AndLogsIt()
        {
            // the data request, made on the processor's thread, reaches the data source bus as the program does: no hosted
            // service in the (empty) service inventory, so the in-process one from the object factory
            var inventory = Path.GetTempFileName();
            // An inventory that lists no services makes the locator fall back to the bus
            // registered in the object factory.
            File.WriteAllText(inventory, "<Services />");
            var bus = new DataSourceBusService();
            ObjectFactory.Resolver.RegisterInstance<IServiceInventory>(new FileServiceInventory(inventory));
            ObjectFactory.Resolver.RegisterInstance<IServiceLocator>(new ServiceLocator());
            ObjectFactory.Resolver.RegisterInstance<IDataSourceBus>(bus);
            // The rows at 20, 10 and 2 hours before the start fall within the last day and average
            // 110; the row 30 hours back lies outside that range, and the average of 220 that the
            // test expects holds only if 900 is left out.
            foreach (var (hours, value) in new[] { (-20, 100.0), (-10, 110.0), (-2, 120.0), (-30, 900.0) })
            {
                bus.Data.AddRow(1, null, 10, new Timestamp(Start.AddHours(hours).Ticks), value, DataQuality.Good);
            }

            var rule = AlarmRuleTests.Rule("Site.Meter", "High Voltage", "Vln a");
            rule.SetPoint.Mode = SetPointMode.RelativeSetPoint;
            rule.SetPoint.RelativeComparisonMethod = Framework.Common.Calculation.AggregationType.Average;
            rule.SetPoint.RelativeComparisonMethodMultiplier = 2;
            rule.SetPoint.RelativeComparisonRangeInterval = RelativeComparisonInterval.Days;
            rule.SetPoint.RelativeComparisonRangeValue = 1;
            rule.SetPoint.DropOutDelaySeconds = 60;
            var state = Activate(rule);

            // twice the average of the last day: 220
            Feed(state, 0, 200.0);
            // 219 stays under 220, 221 goes over it, and every comparison of a relative threshold
            // is also logged as a StatusChange event carrying the threshold.
            Assert.Equal(AlarmStatus.Inactive, Feed(state, 1, 219.0));
            Assert.Equal(AlarmStatus.Active, Feed(state, 2, 221.0));
            // The 60 s dropout delay makes 219 at 13:03 start the delay, and 219 at 13:04
            // completes it.
            Assert.Equal(AlarmStatus.DropoutDelay, Feed(state, 3, 219.0));
            Assert.Equal(AlarmStatus.Inactive, Feed(state, 4, 219.0));

            // The inventory file can be deleted here because the processor has already finished
            // its data requests.
            File.Delete(inventory);
            Assert.Equal(
                "13:02 SetpointPickup_ExceedsHighLimit Vln a=221.000 High Voltage=ON|" +
                "13:02 StatusChange Vln a=220.000 High Voltage=Relative Setpoint Pickup Compare|" +
                "13:03 StatusChange Vln a=220.000 High Voltage=Relative Setpoint Dropout Compare|" +
                "13:04 SetpointDropout_ExceedsHighLimit Vln a=219.000 High Voltage=OFF", Events());
        }

        [Fact]
        public void DigitalAndCommunicationStatusEvaluators_JudgeQualityStatusAndValue()
        {
            var digital = AlarmRuleTests.Rule("Site.Meter", "Breaker Trip", "Vln a");
            digital.SetPoint.Mode = SetPointMode.DigitalSetPoint;
            digital.SetPoint.PickupEvaluationMode = SetPointEvaluationMode.NotEqual;
            digital.SetPoint.DropOutEvaluationMode = SetPointEvaluationMode.Equal;
            // Pick-up uses NotEqual and dropout uses Equal, so the alarm goes active on true after
            // false and drops out again on false.
            var state = Activate(digital);
            Feed(state, 0, false);
            Assert.Equal(AlarmStatus.Active, Feed(state, 1, true));
            // An error code with uncertain quality is not judged as a digital value, so the alarm
            // stays as it was and no event is written.
            Assert.Equal(AlarmStatus.Active, Feed(state, 2, ErrorCode.CommunicationFailure, QualityCode.Uncertain)); // not judged
            Assert.Equal(AlarmStatus.Inactive, Feed(state, 3, false));
            _processor.CloseConfiguration(state.Configuration, ConfigurationRemoveReason.RuleDeleted);

            var comm = AlarmRuleTests.Rule("Site.Meter", "Communication Loss", "Vln a");
            comm.SetPoint.Mode = SetPointMode.CommunicationStatus;
            // Quality and status drive this evaluator: a communication failure or a blocked status
            // picks up, bad quality leaves the state alone, and a good reading or a source being
            // disabled drops out. Its events name no input value.
            state = Activate(comm);
            Assert.Equal(AlarmStatus.Inactive, Feed(state, 10, 230.0));
            Assert.Equal(AlarmStatus.Active, Feed(state, 11, ErrorCode.CommunicationFailure, QualityCode.Uncertain));
            Assert.Equal(AlarmStatus.Active, Feed(state, 12, null, QualityCode.Bad)); // bad quality keeps the state
            Assert.Equal(AlarmStatus.Inactive, Feed(state, 13, 230.0));
            Assert.Equal(AlarmStatus.Active, Feed(state, 14, 230.0, QualityCode.Good, StatusCode.Blocked));
            Assert.Equal(AlarmStatus.Inactive, Feed(state, 15, ErrorCode.SourceBeingDisabled, QualityCode.Uncertain));

            Assert.Equal(
                "13:01 SetpointPickup_Digital Vln a=True Breaker Trip=ON|13:03 SetpointDropout_Digital Vln a=False Breaker Trip=OFF|" +
                "13:11 SetpointPickup_Status Not Available=Not Available Communication Loss=ON|13:13 SetpointDropout_Status Not Available=Not Available Communication Loss=OFF|" +
                "13:14 SetpointPickup_Status Not Available=Not Available Communication Loss=ON|13:15 SetpointDropout_Status Not Available=Not Available Communication Loss=OFF",
                Events());
        }
    }
}
