using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

using DraveDex.Cloud.Agent.Pme;
using DraveDex.Cloud.Core.ExtractionProfile;
using DraveDex.Cloud.Core.Models;

using Framework.Common.Factory;

using Newtonsoft.Json.Linq;

using PowerMonitoring.LogSubsystem.Pipeline;

using Xunit;

namespace CloudAgent.Tests
{
    /// <summary>
    /// CloudAgentDataProcessor, the log pipeline's plug-in, turns log data into cloud messages for the tags that
    /// tags.json (the registry's ExtractFilePath) requests. Its own sender (CloudDataValueSender) sends only while cloud
    /// services are active, which the licence keeps them from being; so the data is followed past that check through
    /// the processor's sender seam (past it, CloudDataMessenger writes to the cloudagent transmit queue).
    /// </summary>
    [Collection(CloudStaticCollection.Name)]
    public class DataProcessorTests
    {
        /// <summary>
        /// A fixed UTC instant, so timestamps formatted by the processor and by the test compare
        /// equal.
        /// </summary>
        private static readonly DateTime T0 = new DateTime(2024, 5, 1, 10, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// ValueSender's part past its licence check (CanSend: cloud services active, then the extraction profile):
        /// what the profile requests is kept, where CloudDataValueSender hands it to CloudDataMessenger.
        /// </summary>
        private sealed class ProfileSender : IValueSender
        {
            private readonly IExtractionProfile _profile;

            public ProfileSender(IExtractionProfile profile) => _profile = profile;

            /// <summary>
            /// A blocking collection, so Next can wait for messages that arrive after a Process
            /// call returns.
            /// </summary>
            public BlockingCollection<CloudAgentMessage> Sent { get; } = new BlockingCollection<CloudAgentMessage>();

            /// <summary>
            /// Always active, and ActiveStateChanged never fires, so the processor never sees the
            /// sender go inactive.
            /// </summary>
            public bool Active => true;

            public event EventHandler ActiveStateChanged { add { } remove { } }

            public void Send(string sourceName, DateTime timestampUtc, IList<RecorderValue> values)
            {
                var message = new CloudDataMessage();
                // Only measurements the profile requests are kept; a batch with none of them sends
                // nothing.
                foreach (var value in values.Where(v => _profile.IsRequested(new PmeExtractTag(sourceName, v.Measurement))))
                    message.Payload.Add(new TimeSeriesPayload { Tag = PmeExtractTag.GetKey(sourceName, value.Measurement), Readings = { new TimeSeriesReading(timestampUtc, value.Value) } });
                if (message.Payload.Count > 0)
                    Sent.Add(message);
            }

            public void Send(IExtractTag tag, DateTime timestampUtc, CloudAgentMessage dataMessage)
            {
                if (_profile.IsRequested(tag))
                    Sent.Add(dataMessage);
            }

            /// <summary>
            /// These overloads throw, so a test fails at once if the processor takes one of these
            /// paths.
            /// </summary>
            public void Send(string sourceName, DateTime timestampUtc, string measurement, double value) => throw new NotSupportedException();
            public void Send(string sourceName, DateTime timestampUtc, IList<string> measurements, IList<double> values) => throw new NotSupportedException();

            public T Next<T>() where T : CloudAgentMessage
            {
                // Waits at most 10 seconds; the failure names the message type that was expected.
                Assert.True(Sent.TryTake(out var message, TimeSpan.FromSeconds(10)), $"No {typeof(T).Name} was sent.");
                // A message of another type fails here, so the order of Next calls checks the
                // order of sends.
                return Assert.IsType<T>(message);
            }
        }

        private static void WriteTags(string path, params string[] keys)
        {
            // Each key is turned into a PmeExtractTag and serialized; the file is rewritten whole
            // each time.
            File.WriteAllText(path, new JArray(keys.Select(k => JObject.FromObject(new PmeExtractTag(k)))).ToString());
        }

        private static BurstData Burst(DateTime trigger) => new BurstData("Site.Meter", trigger, new[]
        {
            new BurstValue("Vln a", trigger, 231), new BurstValue("Vln a", trigger.AddMilliseconds(10), 232), new BurstValue("I a", trigger, 12)
        });

        private static RecorderLogData Recorder(DateTime time) => new RecorderLogData("Site.Meter", time, new[] { new RecorderValue("Vln a", 230.5), new RecorderValue("I a", 12) });

        [Fact]
        public void Log_data_of_the_requested_tags_is_sent_on_and_a_changed_tags_json_is_followed()
        {
            using (AgentRegistry.Cleared())
            using (var folder = new TempFolder())
            try
            {
                // No name/value pairs: an empty settings provider, with the recording log in
                // place.
                CloudTestHost.UseSettings();
                var tagsFile = Path.Combine(folder.Path, "tags.json");
                WriteTags(tagsFile, "Vln a@Site.Meter", "V1 Waveform@Site.Meter", "Device Event Log@Site.Meter");
                new AgentConfiguration().SetExtractItemFilePath(tagsFile);
                var profile = new PmeExtractionProfile();
                // Initialize loads tags.json once; that load counts as the first update, which is
                // why the reload wait below needs more than 1.
                profile.Initialize(true, false);
                var sender = new ProfileSender(profile);

                using (var processor = new CloudAgentDataProcessor(sender))
                {
                    // The processor is initialized before any data is given to it.
                    processor.Initialize(CancellationToken.None);
                    processor.ProcessRecorderData(Recorder(T0));
                    processor.ProcessBurstData(Burst(T0));
                    processor.ProcessWaveformData(new WaveformLogData("Site.Meter", T0, new WaveformValue("V1 Waveform", T0, T0, 3840, new[] { 0f, 1.5f })));
                    processor.ProcessEventData(new EventLogData("Site.Meter", T0, new EventValue(128, 1, "Setpoint 1", "ON", "Relay 1", "CLOSED")));

                    var reading = Assert.Single(sender.Next<CloudDataMessage>().Payload);
                    // The value is boxed so both tuples have the same element types.
                    Assert.Equal(("Vln a@Site.Meter", (object)230.5), (reading.Tag, reading.Readings.Single().Value));
                    // The burst's tag is not requested: the waveform comes next.
                    var waveform = Assert.Single(sender.Next<CloudWaveformMessage>().Payload);
                    Assert.Equal(("V1 Waveform@Site.Meter", T0.FormatTimestamp(), 3840d), (waveform.Tag, waveform.TriggerTime, waveform.SamplingFrequency));
                    Assert.Equal(new[] { 0f, 1.5f }, waveform.Samples);
                    var logged = Assert.Single(sender.Next<CloudEventMessage>().Payload);
                    Assert.Equal(("Device Event Log@Site.Meter", PmeEventFactory.EventSchema), (logged.Tag, logged.Schema));
                    // Properties are read in this key order; numbers arrive as text: priority 128
                    // becomes "128" and type 1 becomes "1".
                    Assert.Equal(new object[] { "128", "Setpoint 1", "ON", "Relay 1", "CLOSED", "1" },
                        new[] { "priority", "cause", "cause-value", "effect", "effect-value", "type" }.Select(k => logged.Properties[k]));

                    // tags.json changes: the profile reloads it, and now only the burst is requested.
                    WriteTags(tagsFile, "Burst RMS Data@Site.Meter");
                    // Waits for the profile to load the changed file, seen as UpdateCount rising
                    // past the initial load's 1.
                    Assert.True(SpinWait.SpinUntil(() => profile.UpdateCount > 1, TimeSpan.FromSeconds(10)), "tags.json was not reloaded.");
                    // The recorder tags are no longer requested, so this data must produce no
                    // message.
                    processor.ProcessRecorderData(Recorder(T0.AddMinutes(1)));
                    processor.ProcessBurstData(Burst(T0.AddMinutes(1)));

                    var bursts = sender.Next<CloudBurstRmsMessage>().Payload;
                    // The whole burst is requested by its one tag: both measurements are sent, in
                    // the order they first occur.
                    Assert.Equal(new[] { "Vln a@Site.Meter", "I a@Site.Meter" }, bursts.Select(b => b.Tag));
                    Assert.Equal(new object[] { 231d, 232d }, bursts[0].Readings.Select(r => r.Value));
                    Assert.Equal(T0.AddMinutes(1).FormatTimestamp(), bursts[1].TriggerTime);
                    // Nothing else is queued: the recorder data of the second minute was dropped.
                    Assert.Empty(sender.Sent);
                }
            }
            finally
            {
                // The processor connected the agent's log and registry settings (PmeBridge, once per domain): back to the tests' own.
                CloudTestHost.UseSettings();
            }
        }

        /// <summary>
        /// The pipeline host's part, in a domain of its own (PmeBridge connects the log and settings once per domain):
        /// the processor the factory resolves for ILogDataProcessor reads tags.json but sends nothing, since cloud
        /// services are not active without a licence.
        /// </summary>
        public sealed class HostProbe : MarshalByRefObject
        {
            public string Run()
            {
                // The system log is captured for the whole run; WaitFor holds the probe until the
                // refusal line is written, so the returned text contains it.
                using (var systemLog = new SystemLogFile())
                {
                    var processor = ObjectFactory.Resolve<ILogDataProcessor>();
                    var managed = (IManagedDataProcessor)processor;
                    managed.Initialize(CancellationToken.None);
                    processor.ProcessRecorderData(Recorder(T0));
                    systemLog.WaitFor("Cloud Services are not enabled: agent will not send data.");
                    ((IDisposable)processor).Dispose();
                    // The type name, then a newline, then the log text; the test relies on this
                    // layout.
                    return processor.GetType().FullName + "\n" + systemLog.Text;
                }
            }
        }

        [Fact]
        public void Processor_the_factory_resolves_sends_nothing_while_cloud_services_are_not_active()
        {
            using (AgentRegistry.Cleared())
            using (var folder = new TempFolder())
            {
                var tagsFile = Path.Combine(folder.Path, "tags.json");
                WriteTags(tagsFile, "Vln a@Site.Meter");
                new AgentConfiguration().SetExtractItemFilePath(tagsFile);
                // Done before the probe domain starts, since that domain reads the extraction path
                // set above.
                AgentRegistry.Flush("Cloud Agent");
                using (var domain = new ProbeDomain(("LocalQueueHost", "localhost")))
                {
                    var log = domain.Create<HostProbe>().Run();

                    // The newline confirms the whole type name matched, not just a prefix of it.
                    Assert.StartsWith(typeof(CloudAgentDataProcessor).FullName + "\n", log);
                    Assert.Contains($"Refreshing extraction profile from '{tagsFile}'", log);
                    // The processor read the profile but did not send.
                    Assert.DoesNotContain("Sending data message", log);
                }
            }
        }
    }
}
