// The cloud agent's data processor (010, CloudAgentDataProcessor) is a plug-in of the product's log pipeline, and that
// pipeline is not in this tree; this program does the pipeline host's part. It resolves the ILogDataProcessor the way
// the host does (ObjectFactory finds the class marked [FactoryProductionTarget(typeof(ILogDataProcessor))]),
// initialises it, and feeds it recorder, waveform, event and burst data for tags that a tags.json it writes requests.
// It prints the agent's log: what the processor reads, and each message it sends on towards the cloud agent service.
//
// The agent finds tags.json through the registry (HKLM\SOFTWARE\ValreNex\Cloud Agent, value ExtractFilePath). Under
// Mono this program keeps a registry of its own beside it (MONO_REGISTRY_PATH, read when the registry is first used),
// so the machine's agent settings are left alone. No licence is found there (the licence manager refuses), so cloud
// services are not active and the agent's sender sends nothing on: the log says so.

using System;
using System.IO;
using System.Linq;
using System.Threading;
using DraveDex.Cloud.Agent.Pme;
using Framework.Common.Factory;
using PowerMonitoring.LogSubsystem.Pipeline;
using ValreNex.SystemLog;

namespace PipelineHost
{
    internal static class Program
    {
        private static void Main()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            string registry = Path.Combine(folder, "PipelineHost-registry");
            if (Directory.Exists(registry))
                Directory.Delete(registry, true);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);

            // The host's log: the agent writes to the system log, shown here on the console from Debug up.
            Logger.Initialize("Pipeline Host", null, Logger.LoggingMode.Console | Logger.LoggingMode.ApplicationLogfile);
            Logger.SetThreshold(LogPriority.Debug);
            string logFile = Path.Combine(Logger.LogFolder, "Pipeline Host.log");
            File.Delete(logFile);

            string tagsFile = Path.Combine(folder, "CloudAgent", "tags.json");
            Directory.CreateDirectory(Path.GetDirectoryName(tagsFile));
            string[] tags = { "Vln a@Site.Meter", "V1 Waveform@Site.Meter", "Device Event Log@Site.Meter" };
            File.WriteAllText(tagsFile, "[" + string.Join(",", tags.Select(t => $"{{\"Key\":\"{t}\",\"Measurement\":\"{t.Split('@')[0]}\",\"Source\":\"{t.Split('@')[1]}\"}}")) + "]");
            new AgentConfiguration().SetExtractItemFilePath(tagsFile);
            Console.WriteLine($"tags.json ({tagsFile}) requests: {string.Join(", ", tags)}");

            var processor = ObjectFactory.Resolve<ILogDataProcessor>();
            var managed = (IManagedDataProcessor)processor;
            Console.WriteLine($"ObjectFactory resolved ILogDataProcessor: {processor.GetType().FullName} (enabled: {managed.IsEnabled})");
            managed.Initialize(CancellationToken.None);

            var now = DateTime.UtcNow;
            Console.WriteLine("Feeding: recorder Vln a, I a; waveform V1 Waveform; event Setpoint 1 -> Relay 1; burst Vln a (all Site.Meter)");
            processor.ProcessRecorderData(new RecorderLogData("Site.Meter", now, new[] { new RecorderValue("Vln a", 230.5), new RecorderValue("I a", 12) }));
            processor.ProcessWaveformData(new WaveformLogData("Site.Meter", now, new WaveformValue("V1 Waveform", now, now, 3840, new[] { 0f, 1.5f, 0f, -1.5f })));
            processor.ProcessEventData(new EventLogData("Site.Meter", now, new EventValue(128, 1, "Setpoint 1", "ON", "Relay 1", "CLOSED")));
            processor.ProcessBurstData(new BurstData("Site.Meter", now, new[] { new BurstValue("Vln a", now, 231) }));

            // The processor works through its queue on a thread of its own; give it time, then stop it as the host does.
            Thread.Sleep(TimeSpan.FromSeconds(3));
            managed.Halt();
            ((IDisposable)processor).Dispose();

            int sent = File.ReadLines(logFile).Count(l => l.Contains("Sending data message:"));
            Console.WriteLine($"Messages the agent sent on to the cloud agent's queue: {sent}");
            Environment.Exit(0);
        }
    }
}
