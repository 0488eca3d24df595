// The alarm processor (005, ProcessorHost) is a plug-in of the product's log pipeline, and that pipeline is not in
// this tree; this program does the pipeline host's part. It resolves the ILogDataProcessor the way the host does
// (ObjectFactory finds the class marked [FactoryProductionTarget(typeof(ILogDataProcessor))]), which starts it, and
// feeds it the event log of a meter. It prints the alarms and incidents the processor made of the events.
//
// The product database the processor reads and writes is the IonDataApi stand-in's in-memory store: the program
// puts the meter in it, and an over-voltage software alarm rule in the rule store, whose alarm definitions the
// processor makes on its start. The service inventory comes from an (empty) inventory file, as a host without
// hosted services has it.

using System;
using System.IO;
using System.Linq;
using System.Threading;
using Framework.Common.Factory;
using Framework.Common.ServiceModel;
using Framework.Interfaces.Inventory;
using IonDataApi;
using IonDataApi.Core.Alarms.Data;
using IonDataApi.Core.IonSources;
using PowerMonitoring.LogSubsystem.Pipeline;
using SoftwareAlarms.Core;
using SoftwareAlarms.Core.Model;
using ValreNex.SystemLog;

namespace AlarmProcessorHost
{
    internal static class Program
    {
        private static void Main()
        {
            Logger.Initialize("Alarm Processor Host", null, Logger.LoggingMode.Console);
            Logger.SetThreshold(LogPriority.Status);

            DataStore.Sources.Add(new IonSource { SourceId = 1, SystemName = "Site.Meter", DisplayName = "Site Meter" });
            DataStore.Rows("dbo.Source").Add(new System.Collections.Generic.Dictionary<string, object> { { "ID", 1 }, { "Name", "Site.Meter" } });
            var rule = new AlarmRule
            {
                DisplayName = "Over Voltage",
                Version = AlarmRuleInterpreter.CurrentVersion,
                Sources = { SourceFilter = "Site.Meter" },
                Measurements = { MeasurementPairs = { new AlarmRuleMeasurementPair { InputMeasurement = "Vln a", OutputMeasurement = "PC Over Voltage Vln a Status" } } },
                SetPoint = { AlarmEffectLabel = "Over Voltage", Priority = 128 },
            };
            new AlarmRuleStore().SaveAlarmRule(rule);

            string inventory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServiceInventory.xml");
            File.WriteAllText(inventory, "<Services />");
            ObjectFactory.Resolver.RegisterInstance<IServiceInventory>(new FileServiceInventory(inventory));

            var processor = ObjectFactory.Resolve<ILogDataProcessor>();
            Console.WriteLine($"ObjectFactory resolved ILogDataProcessor: {processor.GetType().FullName}");
            SpinWait.SpinUntil(() => ConfigurationFactory.Instance.IsFullPQBacklogProcessingComplete(), TimeSpan.FromSeconds(30));
            Console.WriteLine("Alarm definitions after the start: " +
                string.Join(", ", DataStore.AlarmDefinitions.Select(d => $"{d.SourceSystemName} {d.MeasurementName} -> {d.Effect}")));

            // pick-ups (type 1) and drop-outs (type 2) of two conditions close together, and one an hour later
            var start = new DateTime(2026, 12, 1, 8, 0, 0, DateTimeKind.Utc);
            var events = new[]
            {
                (0, 1, "Vln a", "256.0", "Over Voltage", "ON"),
                (1, 1, "I a", "612.0", "Over Current", "ON"),
                (3, 2, "Vln a", "238.0", "Over Voltage", "OFF"),
                (4, 2, "I a", "410.0", "Over Current", "OFF"),
                (60, 1, "Vln a", "255.0", "Over Voltage", "ON"),
                (62, 2, "Vln a", "240.0", "Over Voltage", "OFF"),
            };
            int id = 0;
            foreach (var (minutes, type, cause, causeValue, effect, effectValue) in events)
            {
                Console.WriteLine($"Event {++id}: {start.AddMinutes(minutes):HH:mm} {(type == 1 ? "pick-up" : "drop-out")} {effect} ({cause} = {causeValue})");
                processor.ProcessEventData(new EventLogData("Site.Meter", start.AddMinutes(minutes), new EventValue(128, type, cause, causeValue, effect, effectValue)) { DataId = id.ToString() });
            }

            // the processor works through its queue in batches on a thread of its own
            Thread.Sleep(3000);
            var host = (AlarmFramework.Processing.ProcessorHost)processor;
            SpinWait.SpinUntil(() => !host.IsBusy, TimeSpan.FromSeconds(30));

            foreach (var alarm in DataStore.Alarms)
            {
                Console.WriteLine($"Alarm {alarm.Id}: {alarm.Type} {alarm.Source.SystemName} {alarm.Effect} ({alarm.Cause}) {alarm.StartTimeUtc:HH:mm}-{alarm.EndTimeUtc:HH:mm}, {alarm.Events.Count} events, incident {alarm.AssociatedIncidentId}");
            }
            foreach (var incident in DataStore.Incidents)
            {
                Console.WriteLine($"Incident {incident.Id}: {incident.Type} {incident.Source.SystemName} {incident.StartTimeUtc:HH:mm}-{incident.EndTimeUtc:HH:mm}, alarms " +
                    string.Join(", ", DataStore.Alarms.Where(a => a.AssociatedIncidentId == incident.Id).Select(a => a.Id)));
            }

            host.Dispose();
        }
    }
}
