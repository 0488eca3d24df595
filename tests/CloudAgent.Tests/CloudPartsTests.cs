/*
 * Runs xUnit checks against the pieces the cloud jobs build on: proxy address parsing, secret
 * holding, the shared cloud log with its entry cache and repeat-summarising logger, trace output,
 * settings change events, extraction profile parsing and tag building, the local file sender and
 * the asynchronous dispatcher. Most tests build the object under test, feed it fixed input and
 * assert on its output. The logging tests read the shared recording log from
 * CloudTestHost.EnsureLog, so each one either clears it or filters its entries by a target unique
 * to the test. Belonging to CloudStaticCollection makes xUnit run these tests one at a time with
 * the other classes of that collection, which share that static state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using DraveDex.Cloud.Core;
using DraveDex.Cloud.Core.Configuration;
using DraveDex.Cloud.Core.ExtractionProfile;
using DraveDex.Cloud.Core.Models;
using DraveDex.Cloud.Core.Transport;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Xunit;

namespace CloudAgent.Tests
{
    /// <summary>
    /// The parts the cloud jobs rest on.
    /// </summary>
    [Collection(CloudStaticCollection.Name)]
    public class CloudPartsTests
    {
        /// <summary>
        /// Four device types, one name listed twice (first with two mappings, last with one), a
        /// Default with one mapping and a Spare with none. The tests expect the repeated name to
        /// merge into one entry whose mappings keep their order, and the entry keys to follow first
        /// appearance.
        /// </summary>
        private const string PalProfile = @"<?xml version=""1.0"" encoding=""utf-8""?>
<ExtractionProfile xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
  <DeviceTypes>
    <DeviceType>
      <Name>ION7650</Name>
      <Quantities>
        <QuantityMapping><StartName>Vln a</StartName><EndName>VoltageAN</EndName><ScalingFactor>1</ScalingFactor></QuantityMapping>
        <QuantityMapping><StartName>kW tot</StartName><EndName>ActivePower</EndName><ScalingFactor>1000</ScalingFactor></QuantityMapping>
      </Quantities>
    </DeviceType>
    <DeviceType>
      <Name>Default</Name>
      <Quantities>
        <QuantityMapping><StartName>kWh del</StartName><EndName>ActiveEnergy</EndName><ScalingFactor>1</ScalingFactor></QuantityMapping>
      </Quantities>
    </DeviceType>
    <DeviceType>
      <Name>Spare</Name>
      <Quantities />
    </DeviceType>
    <DeviceType>
      <Name>ION7650</Name>
      <Quantities>
        <QuantityMapping><StartName>I a</StartName><EndName>CurrentA</EndName><ScalingFactor>1</ScalingFactor></QuantityMapping>
      </Quantities>
    </DeviceType>
  </DeviceTypes>
</ExtractionProfile>";

        /// <summary>
        /// xUnit builds a new instance for each test, so this makes sure the shared recording log
        /// exists before every test body runs.
        /// </summary>
        public CloudPartsTests()
        {
            CloudTestHost.EnsureLog();
        }

        // ---- Proxy address and secrets ----

        [Fact]
        public void ProxyAddress_IsReadWithOrWithoutScheme()
        {
            Assert.Equal("127.0.0.1:3128", new ProxyAddressParser("http://127.0.0.1:3128").Address);
            Assert.Equal("127.0.0.1:3128", new ProxyAddressParser("127.0.0.1:3128").Address);
            Assert.Equal("localhost:3128", new ProxyAddressParser("localhost:3128").Address);
            Assert.Equal("127.0.0.1:80", new ProxyAddressParser("http://127.0.0.1").Address);
        }

        /// <summary>
        /// The test expects every rejection to be a UriFormatException, whether the port is bad or
        /// the host is.
        /// </summary>
        [Fact]
        public void ProxyAddress_WithoutAValidHostOrPort_IsRefused()
        {
            // A port that is not a number.
            Assert.Throws<UriFormatException>(() => new ProxyAddressParser("localhost:port"));
            // A port of 0 and a port of 65536 fall just outside the valid 1 to 65535 range.
            Assert.Throws<UriFormatException>(() => new ProxyAddressParser("localhost", 0));
            Assert.Throws<UriFormatException>(() => new ProxyAddressParser("localhost", 65536));
            // A host name containing a space.
            Assert.Throws<UriFormatException>(() => new ProxyAddressParser("bad host", 3128));
        }

        [Fact]
        public void SecureStringHolder_GivesTheTextOnlyInsideAccess_AndACopyOutlivesTheOriginal()
        {
            const string Secret = "HostName=127.0.0.1;DeviceId=site-1;SharedAccessKey=c2VjcmV0";
            SecureStringHolder copy;
            // The copy is made inside the using block, so the original is disposed before the copy
            // is ever read.
            using (var holder = new SecureStringHolder(Secret))
                copy = new SecureStringHolder(holder);

            string seen = null;
            // The text is only handed to the callback given to Access. It is captured here to
            // compare it after the holder is disposed.
            using (copy)
                copy.Access(text => seen = text);

            Assert.Equal(Secret, seen);
            Assert.Throws<ArgumentNullException>(() => SecureStringHolder.Convert(null));
        }

        // ---- Logging ----

        [Fact]
        public void CloudLog_CountsAndCachesEntries_ButKeepsVerboseOutOfTheCache()
        {
            var log = CloudTestHost.EnsureLog();
            CloudLog.ReadLogEntryCache();
            log.Clear();
            // The warning count is a static that lives across tests, so the test records it first
            // and then checks the increase rather than an absolute value.
            var warnings = CloudLog.WarningCount;

            CloudLog.WriteWarning("Parts", "warning one");
            CloudLog.WriteVerbose("Parts", "diagnostic one");
            CloudLog.Write(CloudLogPriority.Verbose, "Parts", "verbose one", null);

            Assert.Equal(warnings + 1, CloudLog.WarningCount);
            Assert.Equal(new[] { "warning one", "diagnostic one", "verbose one" },
                log.Entries.Where(e => e.Target == "Parts").Select(e => e.Message));

            var cached = CloudLog.ReadLogEntryCache().Where(e => e.Target == "Parts").ToList();
            Assert.Equal(new[] { "warning one", "diagnostic one" }, cached.Select(e => e.Message));
            Assert.Equal(new[] { CloudLogPriority.Warning, CloudLogPriority.Diagnostic }, cached.Select(e => e.Priority).ToArray());
            Assert.DoesNotContain(CloudLog.ReadLogEntryCache(), e => e.Target == "Parts");
        }

        [Fact]
        public void LogEntryCache_KeepsTheNewestEntries()
        {
            // With a cache size of 2, adding a third entry pushes out the oldest.
            var cache = new CloudLogEntryCache { CacheSize = 2 };
            cache.Add(CloudLogPriority.Information, "t", "first");
            cache.Add(CloudLogPriority.Error, "t", "second");
            cache.Add(CloudLogPriority.Warning, "t", "third");

            var kept = cache.Read(false);
            Assert.Equal(new[] { "second", "third" }, kept.Select(e => e.Message));
            // The ids count from 0 in order of adding: "first" got 0 and was dropped, so the two
            // kept entries carry 1 and 2.
            Assert.Equal(new long[] { 1, 2 }, kept.Select(e => e.Id));
            Assert.Equal(2, cache.Count);

            cache.Read();
            Assert.Equal(0, cache.Count);
        }

        [Fact]
        public void PeriodicLogger_WritesAMessageOnce_ThenHowOftenItRepeated()
        {
            var log = CloudTestHost.EnsureLog();
            log.Clear();
            // A unique target keeps this test's entries apart from anything else in the shared
            // log.
            var target = "Periodic " + Guid.NewGuid().ToString("N");

            using (var logger = new PeriodicMessageLogger(target, TimeSpan.FromMilliseconds(100)))
            {
                // The first occurrence is written at once. The next two identical warnings inside
                // the 100 ms period are only counted, which gives "repeated 2 times" in the
                // summary.
                logger.WriteWarning("queue is full");
                logger.WriteWarning("queue is full");
                logger.WriteWarning("queue is full");
                // A different message is not held back by the pending repeat and is written at
                // once.
                logger.WriteError("disk is full");

                // Polls for up to 5 seconds until the summary shows up.
                var until = DateTime.UtcNow.AddSeconds(5);
                while (!log.Contains("The message 'queue is full' has been repeated 2 times.") && DateTime.UtcNow < until)
                    Thread.Sleep(20);
                // The extra wait lets a possible further period pass, so the exact three-entry
                // check below would catch a summary written twice.
                Thread.Sleep(250);
            }

            var written = log.Entries.Where(e => e.Target == target).ToList();
            Assert.Equal(new[] { "queue is full", "disk is full", "The message 'queue is full' has been repeated 2 times." },
                written.Select(e => e.Message));
            // The summary itself is logged at Information priority, whatever the priority of the
            // message it counts.
            Assert.Equal(new[] { CloudLogPriority.Warning, CloudLogPriority.Error, CloudLogPriority.Information },
                written.Select(e => e.Priority).ToArray());
        }

        [Fact]
        public void PeriodicLogger_WritesTheSummaryAgain_WhenAMessageRepeatsAsOftenInTheNextPeriod()
        {
            var log = CloudTestHost.EnsureLog();
            var target = "Periodic " + Guid.NewGuid().ToString("N");
            // The log is not cleared here. The unique target alone picks out this test's entries.
            Func<List<string>> written = () => log.Entries.Where(e => e.Target == target).Select(e => e.Message).ToList();

            using (var logger = new PeriodicMessageLogger(target, TimeSpan.FromMilliseconds(100)))
            {
                // First write goes out. The second is counted, giving a "repeated 1 times" summary
                // after the first period.
                logger.WriteWarning("queue is full");
                logger.WriteWarning("queue is full");
                NativeAgentHost.WaitFor(() => written().Count >= 2, "the first summary");
                // In the next period the message is not written again in full. It is only counted,
                // and a second summary with the count 1 follows.
                logger.WriteWarning("queue is full");
                NativeAgentHost.WaitFor(() => written().Count >= 3, "the second summary");
            }

            Assert.Equal(new[] { "queue is full", "The message 'queue is full' has been repeated 1 times.", "The message 'queue is full' has been repeated 1 times." },
                written());
        }

        [Fact]
        public void DiagnosticTraceLogWriter_WritesToTheTrace()
        {
            var listener = new RecordingTraceListener();
            // Trace.Listeners is process-wide, so the listener is removed in finally even when
            // Write throws.
            Trace.Listeners.Add(listener);
            try
            {
                new DiagnosticTraceLogWriter().Write(CloudLogPriority.Warning, "DSP Client", "agent is offline", new InvalidOperationException("no route"));
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }

            // Expected layout: target, a colon, the priority letter in brackets, then the message.
            // The exception follows as a second trace call prefixed by the target.
            Assert.Equal("DSP Client: [W] agent is offline", listener.Lines[0]);
            Assert.StartsWith("DSP Client: System.InvalidOperationException: no route", listener.Lines[1]);
        }

        // ---- Settings manager ----

        [Fact]
        public void SettingsManager_RaisesChangedForAnotherThread_WhileAHandlerIsRunning()
        {
            // "entered" tells the main thread the handler for "a" is running. "gate" keeps that
            // handler blocked until the finally block releases it.
            var entered = new ManualResetEventSlim();
            var gate = new ManualResetEventSlim();
            var seen = new List<string>();
            using (var manager = new CloudAgentSettingsManager(new MemorySettingProvider()))
            {
                manager.Changed += (s, e) =>
                {
                    // Both threads add to this list, so every access to it is locked.
                    lock (seen) seen.AddRange(e.Settings);
                    if (e.Settings.Contains("a"))
                    {
                        entered.Set();
                        // The 10-second timeout stops a failing test from hanging forever.
                        gate.Wait(TimeSpan.FromSeconds(10));
                    }
                };

                // SetValue("a") runs on a pool thread so that its Changed handler can block there.
                var first = Task.Run(() => manager.SetValue("a", 1));
                try
                {
                    Assert.True(entered.Wait(TimeSpan.FromSeconds(5)), "the handler for 'a' runs");
                    manager.SetValue("b", 2); // on this thread, while the handler for 'a' still runs on the other
                    // The test expects "b" to have been raised while the handler for "a" is still
                    // blocked on the gate.
                    lock (seen) Assert.Equal(new[] { "a", "b" }, seen);
                }
                finally
                {
                    // Releasing the gate and waiting for the first task keeps the pool thread from
                    // still running inside the handler when the manager is disposed.
                    gate.Set();
                    first.Wait();
                }
            }
        }

        // ---- Extraction profiles ----

        [Fact]
        public void PalProfile_IsLoadedIntoAnExtractionTemplate()
        {
            // Load takes a file path, so the profile is written to a uniquely named temporary file
            // and deleted in finally.
            var path = Path.Combine(Path.GetTempPath(), "pal-profile-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(path, PalProfile);
            JObject template;
            try
            {
                template = PalExtractionProfileParser.Load(path).GetExtractionTemplate();
            }
            finally
            {
                File.Delete(path);
            }

            Assert.Equal(PalExtractionProfileParser.PalIdentifier, (string)template[TemplateProperties.Id]);
            Assert.Equal(PalExtractionProfileParser.ParserVersion, (string)template[TemplateProperties.Version]);

            var entries = template[TemplateProperties.Entries].ToObject<Dictionary<string, List<QuantityMapping>>>();
            // Keys come in order of first appearance. The repeated name appears once, and the
            // empty Spare type still gets a key.
            Assert.Equal(new[] { "ION7650", "Default", "Spare" }, entries.Keys);
            // The merged entry holds the first listing's two mappings followed by the last
            // listing's one.
            Assert.Equal(new[] { "Vln a", "kW tot", "I a" }, entries["ION7650"].Select(m => m.OriginId));
            Assert.Equal(new[] { "VoltageAN", "ActivePower", "CurrentA" }, entries["ION7650"].Select(m => m.TargetId));
            // Index 1 is the "kW tot" mapping, whose factor in the profile is 1000.
            Assert.Equal(1000d, entries["ION7650"][1].ScalingFactor);
            Assert.Empty(entries["Spare"]);
        }

        [Fact]
        public void PalProfile_ScalingFactorsAreReadInvariantly_WhateverTheCulture()
        {
            var culture = CultureInfo.CurrentCulture;
            // German formatting uses a comma as the decimal separator. A culture-dependent parse
            // would therefore misread "0.001", so this culture makes the test sensitive to that.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // Only the second mapping's factor is changed, from 1000 to 0.001, before parsing.
                var mappings = PalExtractionProfileParser.Parse(PalProfile.Replace("<ScalingFactor>1000<", "<ScalingFactor>0.001<")).GetDeviceTypeQuantityMappings();
                Assert.Equal(0.001, mappings["ION7650"][1].ScalingFactor);
            }
            finally { CultureInfo.CurrentCulture = culture; }
        }

        [Fact]
        public void ExtractTags_AreBuiltPerSourceFromItsDeviceType_OrTheDefault()
        {
            var site = new SiteInformation();
            // "Main" uses the twice-listed type, so it gets all three merged measures.
            site.TagMetadata.Set("source", "Main", "device-type", "ION7650");
            // This type is not in the profile, so "Feeder" falls back to the Default mappings.
            site.TagMetadata.Set("source", "Feeder", "device-type", "PM8000");
            // The Spare type has no mappings, so this source gives no tags.
            site.TagMetadata.Set("source", "Spare", "device-type", "Spare");
            // A source with no "device-type" metadata gives no tags at all, not even from Default.
            site.TagMetadata.Set("source", "Unknown", "model", "x");
            var template = new ExtractTemplate
            {
                Entries = (JObject)PalExtractionProfileParser.Parse(PalProfile).GetExtractionTemplate()[TemplateProperties.Entries]
            };

            var keys = new ExtractTagListBuilder().GetExtractTags(site, template).Select(t => t.Key);

            // Each key is the original measure name, then "@", then the source name.
            Assert.Equal(new[] { "Vln a@Main", "kW tot@Main", "I a@Main", "kWh del@Feeder" }, keys);
            Assert.Empty(new ExtractTagListBuilder().GetExtractTags(new SiteInformation(), template));
        }

        [Fact]
        public void TagKeys_AreParsedAsMeasureAtSource_AndComparedOrdinally()
        {
            var parser = new SourceMeasureTagParser();
            // SetKey splits at "@" into the measure before it and the source after it.
            Assert.True(parser.SetKey("kW tot@Main"));
            Assert.Equal(("kW tot", "Main", "kW tot@Main"), (parser.Measure, parser.Source, parser.Key));

            Assert.False(parser.SetKey("@Main"));
            Assert.False(parser.SetKey("kW tot@"));
            Assert.False(parser.SetKey("kW tot"));
            Assert.Equal("kW tot@Main", parser.Key);
            // A measure that is only whitespace counts as missing.
            Assert.Throws<ArgumentNullException>(() => parser.SetSourceMeasure("Main", " "));

            var tags = new IExtractTag[] { new SimpleExtractTag { Key = "b@Main" }, null, new SimpleExtractTag { Key = "B@Main" }, new SimpleExtractTag { Key = "a@Main" } };
            Array.Sort(tags, new ExtractTagComparer());
            // Nulls sort first, then keys are compared ordinally by character code: "B" (0x42)
            // comes before "a" (0x61), which comes before "b".
            Assert.Equal(new[] { null, "B@Main", "a@Main", "b@Main" }, tags.Select(t => t?.Key));
        }

        // ---- Local file sender ----

        [Fact]
        public void LocalFileSender_WritesEachTaggedPayloadAndEachMessageToAFile()
        {
            var folder = Path.Combine(Path.GetTempPath(), "cloud-files-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                var sender = new CloudDataLocalFileSender(folder);
                var data = new CloudDataMessage();
                data.Payload.Add(Payload("kW@Main", 2));
                data.Payload.Add(Payload("kW@Feeder", 1));
                // A payload without a tag and one with no readings (next line) produce no file, so
                // the four payloads give only two files.
                data.Payload.Add(Payload(null, 1));
                data.Payload.Add(Payload("kW@Spare", 0));
                sender.Send(data);

                var main = Directory.GetFiles(folder, "kW@Main_TimeSeries_*.json").Single();
                // Each file holds a data message wrapping just the one payload of its tag, with
                // both of that payload's readings.
                var written = JsonConvert.DeserializeObject<CloudDataMessage>(File.ReadAllText(main));
                Assert.Equal(2, written.Payload.Single().Readings.Count);
                Assert.Equal(2, Directory.GetFiles(folder).Length);

                var generic = new CloudGenericMessage("text/plain", "hello");
                sender.Send(generic);
                var genericFile = Directory.GetFiles(folder, "Generic_*.json").Single();
                // The generic payload is stored as JSON text, so the plain string comes back as a
                // quoted JSON string.
                Assert.Equal("\"hello\"", JsonConvert.DeserializeObject<CloudGenericMessage>(File.ReadAllText(genericFile)).Payload);
                // The test expects one confirmed message at this point and the confirm time to
                // match the last send time.
                Assert.Equal(1, sender.MessagesConfirmed);
                Assert.Equal(sender.LastSendTime, sender.LastConfirmTime);

                // Upload writes the given content unchanged into a file whose name starts with the
                // given name.
                sender.Upload("diagnostics", "{\"ok\":true}");
                Assert.Equal("{\"ok\":true}", File.ReadAllText(Directory.GetFiles(folder, "diagnostics_*.json").Single()));
            }
            finally
            {
                Directory.Delete(folder, true);
            }

            Assert.Throws<ArgumentException>(() => new CloudDataLocalFileSender(folder));
        }

        // ---- Asynchronous dispatcher ----

        [Fact]
        public async Task AsyncDispatcher_RunsAsyncThenSyncThenCatchAllHandlers()
        {
            // The dispatcher gets a factory for its fragment state. Here it always returns one
            // freshly reset state object.
            var state = MessageDefragmenter.Reset(new MessageFragmentState());
            var dispatcher = new MessageDispatcherAsync(() => state);
            var seen = new List<string>();
            var raised = new List<string>();
            // MessageReceived is raised for every message, whether a handler took it or not.
            dispatcher.MessageReceived += (s, e) => raised.Add(e.ContentType);
            dispatcher.AddAsyncHandler("Command", async d => { await Task.Yield(); seen.Add("async " + d.ContentType); });
            dispatcher.AddHandler("Heartbeat", d => seen.Add("sync " + d.ContentType));
            // The catch-all handler only gets content types that have no handler of their own,
            // such as "Telemetry".
            dispatcher.AddAsyncHandler(MessageDispatcher.AnyContentType, d => { seen.Add("any " + d.ContentType); return Task.CompletedTask; });

            await dispatcher.ReceivedAsync(Message("Command"));
            await dispatcher.ReceivedAsync(Message("Heartbeat"));
            await dispatcher.ReceivedAsync(Message("Telemetry"));

            Assert.Equal(new[] { "async Command", "sync Heartbeat", "any Telemetry" }, seen);
            Assert.Equal(new[] { "Command", "Heartbeat", "Telemetry" }, raised);
            // The test expects a handler for the "Fragment" content type to be refused, as well as
            // a second handler for "Command" on the next line.
            Assert.Throws<ArgumentException>(() => dispatcher.AddAsyncHandler("Fragment", d => Task.CompletedTask));
            Assert.Throws<ArgumentException>(() => dispatcher.AddAsyncHandler("Command", d => Task.CompletedTask));

            // a message that came in fragments goes to its async handler once it is recovered
            var fragmenter = new MessageFragmenter(JObject.Parse(Message("Command")), 20);
            // With a 20-byte limit the message splits into several fragments. The async handler
            // runs only once the last fragment has rebuilt the message.
            while (fragmenter.Next())
                await dispatcher.ReceivedAsync(fragmenter.CurrentFragment);
            Assert.True(fragmenter.Count > 1);
            Assert.Equal("async Command", seen.Last());
        }

        [Fact]
        public async Task AsyncDispatcher_LogsAContentTypeWithoutAHandlerOnce_AndIgnoresAPayloadWithoutOne()
        {
            var log = new RecordingLogWriter();
            var state = MessageDefragmenter.Reset(new MessageFragmentState());
            var dispatcher = new MessageDispatcherAsync(() => state);
            // The local log writer records the dispatcher's own messages, which keeps them out of
            // the shared log.
            dispatcher.SetLocalLogWriter(log);

            await dispatcher.ReceivedAsync(Message("Telemetry"));
            await dispatcher.ReceivedAsync(Message("Telemetry"));
            // JSON without a content type and whitespace-only text are dropped without a log
            // entry. That is why a single entry remains.
            await dispatcher.ReceivedAsync("{\"generated-at\":\"2024-01-01T00:00:00Z\"}");
            await dispatcher.ReceivedAsync(" ");

            Assert.Equal(new[] { "Telemetry" }, dispatcher.GetUnknownContentTypes());
            Assert.Equal("Recieved message with content type 'Telemetry' that did not have a handler.", log.Entries.Single().Message);
        }

        // ---- helpers ----

        private static string Message(string contentType)
        {
            // The content type is pasted in without escaping, so callers pass plain names only.
            return "{\"content-type\":\"" + contentType + "\",\"generated-at\":\"2024-01-01T00:00:00Z\"}";
        }

        private static TimeSeriesPayload Payload(string tag, int readings)
        {
            // Reading i is stamped i minutes after the start with value 1.5 times i, so payloads
            // of one tag never repeat a timestamp.
            var payload = new TimeSeriesPayload { Tag = tag };
            for (var i = 0; i < readings; i++)
                payload.Readings.Add(new TimeSeriesReading(new DateTime(2024, 1, 1, 0, i, 0, DateTimeKind.Utc), 1.5 * i));
            return payload;
        }

        /// <summary>
        /// Records both Write and WriteLine calls as separate lines, so the test can check each
        /// trace call whichever method the writer uses.
        /// </summary>
        private sealed class RecordingTraceListener : TraceListener
        {
            public List<string> Lines { get; } = new List<string>();

            public override void Write(string message)
            {
                Lines.Add(message);
            }

            public override void WriteLine(string message)
            {
                Lines.Add(message);
            }
        }
    }
}
