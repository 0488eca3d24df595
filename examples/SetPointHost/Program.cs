// The software alarms' set-point processor (021, SetPointProcessor) is a plug-in of the product's data processor
// service, and that service is not in this tree; this program does the service's part. It resolves the IDataProcessor
// the way the service does (ObjectFactory finds the class marked [FactoryProductionTarget(typeof(IDataProcessor))]),
// hands it an event log writer that prints each event, saves an over-voltage alarm rule in the rule store, activates
// the configurations the processor's interpreter makes of it and feeds it a series of readings.
//
// The service's start also reads the alarms still active from the product database (BeginInitialization, a SQL
// Server stored procedure); there is no such database here, so the program starts with none active and skips it.

using System;
using System.Linq;
using System.Threading;
using Framework.Common.Factory;
using IonDataApi;
using IonDataApi.Core.Alarms.Data;
using SE.IONServices.DataProcessor;
using SE.IONServices.DataProcessor.Data;
using SE.IONServices.DataProcessor.EventLog;
using SE.IONServices.DataProcessor.Interfaces;
using SoftwareAlarms.Core;
using SoftwareAlarms.Core.Configuration;
using SoftwareAlarms.Core.Model;
using ValreNex.Classification;
using ValreNex.IONServices;

namespace SetPointHost
{
    internal static class Program
    {
        private sealed class ConsoleEventLogWriter : IEventLogWriter
        {
            public bool IsBusy => false;

            public void AddEventToWrite(EventLogEntry entry) => Console.WriteLine("  event: " + entry);

            public void Stop() => Console.WriteLine("Event log writer stopped.");
        }

        private static void Main()
        {
            var processor = ObjectFactory.Resolve<IDataProcessor>();
            Console.WriteLine($"ObjectFactory resolved IDataProcessor: {processor.GetType().FullName} ({processor.Identifier})");
            processor.SetEventLogWriter(new ConsoleEventLogWriter());

            Console.WriteLine($"Ready for work before the alarm back-fill: {processor.IsReadyForWork()}");
            ConfigurationFactory.Instance.SetSettingValue(ConfigurationFactory.FullBackfillCompleteSetting, true);
            Console.WriteLine($"Ready for work after the alarm back-fill: {processor.IsReadyForWork()}");

            var rule = new AlarmRule
            {
                DisplayName = "Over Voltage",
                Version = AlarmRuleInterpreter.CurrentVersion,
                CreateOutputMeasurements = true,
                Sources = { SourceFilter = "Site.Meter" },
                Measurements = { MeasurementPairs = { new AlarmRuleMeasurementPair { InputMeasurement = "Vln a", OutputMeasurement = "PC Over Voltage Vln a Status" } } },
                SetPoint =
                {
                    Mode = SetPointMode.FixedSetPoint,
                    PickupEvaluationMode = SetPointEvaluationMode.GreaterThan,
                    DropOutEvaluationMode = SetPointEvaluationMode.LesserThan,
                    AlarmEffectLabel = "Over Voltage",
                    AlarmActiveConditionLabel = "ON",
                    AlarmInactiveConditionLabel = "OFF",
                    Priority = 128,
                    PickUpThreshhold = 250,
                    PickUpDelaySeconds = 60,
                    DropOutThreshhold = 245,
                    DropOutDelaySeconds = 60,
                },
            };
            var store = new AlarmRuleStore();
            Console.WriteLine($"Rule saved: {store.SaveAlarmRule(rule).ResultCode}; rules in the store: {store.GetAlarmRules().Count}");
            rule = store.GetAlarmRules().Single();

            var configuration = (SetPointConfiguration)processor.Interpreter.CreateConfigurations(rule).Single();
            configuration.Rule = rule;
            processor.ActivateConfiguration(configuration);
            Console.WriteLine($"Configuration {configuration.Key} active; alarm definitions: " +
                string.Join(", ", DataStore.AlarmDefinitions.Select(d => $"{d.SourceSystemName} {d.MeasurementName} -> {d.Effect}")));

            var state = (AlarmDataState)configuration.GetDataState();
            var input = new SourceMeasurement(new SourceName(AlarmRuleSources.RealtimeSourceNamespacePrefix, "Site.Meter"), "Vln a");
            var start = new DateTime(2026, 12, 1, 8, 0, 0, DateTimeKind.Utc);
            double[] values = { 230, 255, 256, 258, 240, 238, 231 };
            for (int i = 0; i < values.Length; i++)
            {
                var time = start.AddMinutes(i);
                var reading = new Reading { ID = input, Value = values[i], Quality = QualityCode.Good, ValueTimeUTC = time, StatusTimeUTC = time, QualityTimeUTC = time };
                Console.WriteLine($"{time:HH:mm} Vln a = {values[i]}");
                if (state.NewData(reading))
                {
                    processor.ProcessData(state, reading);
                }

                // the processor works on a thread of its own: let it finish this reading before the next
                Thread.Sleep(200);
                SpinWait.SpinUntil(() => !processor.IsBusy);
                Console.WriteLine($"  state: {state.CurrentStatus}");
            }

            processor.CloseConfiguration(configuration, ConfigurationRemoveReason.RuleDeleted);
            Console.WriteLine($"Configuration closed (rule deleted); alarm definitions left: {DataStore.AlarmDefinitions.Count}");
            processor.Dispose();
        }
    }
}
