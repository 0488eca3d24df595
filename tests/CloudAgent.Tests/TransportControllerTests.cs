/*
 * Runs xUnit checks against the sending side and its recovery: the transport controller manager
 * that sends some messages at once, uploads oversized ones and bundles small time series until a
 * flush or a size target; the message limiter; the splitter, fragmenter and defragmenting
 * dispatcher; the serializer's compression; and the heartbeat with the connection recovery
 * manager. RecordingTransport and RecordingSender stand in for the network and record each message
 * together with how it was sent. RecordingSender can also throw on send or hold back reads of its
 * counts until a test releases them. Background work is awaited by polling with WaitFor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using DraveDex.Cloud.Agent.Dsp;
using DraveDex.Cloud.Core;
using DraveDex.Cloud.Core.Models;
using DraveDex.Cloud.Core.Transport;

using Newtonsoft.Json.Linq;

using Xunit;

namespace CloudAgent.Tests
{
    /// <summary>
    /// The transport controllers batch and send, messages split, fragment and come back whole,
    /// and a lost connection is noticed by the heartbeat and reconnected by the recovery manager.
    /// </summary>
    [Collection(CloudStaticCollection.Name)]
    public class TransportControllerTests
    {
        /// <summary>
        /// Makes sure the shared recording log exists before each test, since xUnit builds a new
        /// instance per test.
        /// </summary>
        public TransportControllerTests()
        {
            CloudTestHost.EnsureLog();
        }

        // ---- transport controller manager ----

        [Fact]
        public void Manager_CollectsSmallTimeSeries_SendsOthersAtOnce_UploadsWhatIsTooBig_AndFlushesTheBundle()
        {
            var transport = new RecordingTransport();
            using (var manager = new TransportControllerManager(transport))
            {
                // Small time series with no correlation id are only collected, so nothing reaches
                // the transport until the flush.
                manager.Send(TimeSeries("kW@Main", 3));
                manager.Send(TimeSeries("kW@Feeder", 2));
                manager.Send(TimeSeries("kW@Main", 1));
                Assert.Empty(transport.Sent);

                var events = new CloudEventMessage();
                events.Payload.Add(new EventPayload("Breaker@Main", DateTime.UtcNow));
                // Event messages go out as telemetry at once.
                manager.Send(events);
                // A 300,000-character payload is too big for telemetry, so it goes out as a file
                // upload instead.
                manager.Send(new CloudGenericMessage("text/plain", new string('x', 300000)));

                manager.Flush();
            }

            Assert.Equal(new[] { "telemetry Event", "upload Generic", "telemetry TimeSeries" },
                transport.Sent.Select(s => s.Kind + " " + s.Message.ContentType));

            var bundle = (CloudDataMessage)transport.Sent[2].Message;
            // The trigger action counts the merged messages: three time series were sent, so
            // "Bundled (3)".
            Assert.Equal("Bundled (3)", bundle.TriggerAction);
            Assert.Equal(new[] { "kW@Main", "kW@Feeder" }, bundle.Payload.Select(p => p.Tag));
            // Payloads of the same tag are merged in order of first appearance: kW@Main has 3 + 1
            // = 4 readings and kW@Feeder has 2.
            Assert.Equal(new[] { 4, 2 }, bundle.Payload.Select(p => p.Readings.Count));
            // The bundle and the event message each carry sequence 1, so each content type keeps
            // its own counter starting at 1.
            Assert.Equal(1, bundle.Sequence);
            // The bundle was serialized without compression.
            Assert.Equal(MessageSerializer.Serialize(bundle, false), transport.Sent[2].Serialized);
            Assert.Equal(1, ((CloudEventMessage)transport.Sent[0].Message).Sequence);
        }

        [Fact]
        public void Manager_SendsTimeSeriesAtOnce_WhenCorrelatedOrAboveTheTarget()
        {
            var transport = new RecordingTransport();
            using (var manager = new TransportControllerManager(transport))
            {
                var answer = TimeSeries("kW@Main", 1);
                // A message that answers a request bypasses collection.
                answer.CorrelationId = "request-7";
                manager.Send(answer);
                // 500 readings pass the telemetry target on their own, so this message is sent at
                // once too.
                manager.Send(TimeSeries("kWh@Main", 500));

                Assert.Equal(2, transport.Sent.Count);
                var first = (CloudDataMessage)transport.Sent[0].Message;
                var second = (CloudDataMessage)transport.Sent[1].Message;
                Assert.Equal("request-7", first.CorrelationId);
                Assert.Equal(500, second.Payload.Single().Readings.Count);
                Assert.Equal(new[] { 1, 2 }, new[] { first.Sequence, second.Sequence });
                // Time series sent at once and in sequence share one sequence set, numbered 1 and
                // 2.
                Assert.Equal(first.SequenceSet, second.SequenceSet);
            }
        }

        [Fact]
        public void Manager_SendsTheCollectionBeforeItPassesTheTarget_AndLosesNoReading()
        {
            int target;
            // A throwaway controller reports the default target in bytes for the assertions below.
            using (var probe = new TimeSeriesTransportController(new RecordingTransport()))
                target = probe.TelemetryTargetBytes;

            var transport = new RecordingTransport();
            using (var manager = new TransportControllerManager(transport))
            {
                // 40 messages of 20 readings make 800 readings in all, which is more than one
                // bundle can hold.
                for (var i = 0; i < 40; i++)
                    manager.Send(TimeSeries("kW@Meter" + i, 20));

                // Bundles must go out during the sends, before Flush is ever called.
                Assert.True(transport.Sent.Count >= 2, "bundles are sent before the flush");
                manager.Flush();
            }

            var bundles = transport.Sent.Select(s => (CloudDataMessage)s.Message).ToList();
            Assert.All(bundles, b => Assert.StartsWith("Bundled (", b.TriggerAction));
            // No bundle's serialized text may exceed the target, so a bundle is sent before the
            // next message would push it over.
            Assert.All(transport.Sent, s => Assert.True(s.Serialized.Length <= target, s.Serialized.Length + " > " + target));
            // Every reading reaches the transport exactly once across all bundles.
            Assert.Equal(800, bundles.Sum(b => b.Payload.Sum(p => p.Readings.Count)));
            // The bundle sequences run 1, 2, 3 and so on with no gap.
            Assert.Equal(Enumerable.Range(1, bundles.Count), bundles.Select(b => b.Sequence));
        }

        [Fact]
        public void Manager_SendsSiteInformationAsACompressedFileUpload()
        {
            var transport = new RecordingTransport();
            var site = new SiteInformation { Id = "site-1" };
            for (var i = 0; i < 100; i++)
                site.Tags.Add(new SiteTag { Key = "kW@Meter" + i });

            using (var manager = new TransportControllerManager(transport))
                manager.Send(site);

            var sent = transport.Sent.Single();
            Assert.Equal("upload", sent.Kind);
            // Site information goes out as a compressed upload, and it deserializes back with all
            // 100 tags.
            Assert.True(sent.Serialized.IsCompressed());
            Assert.Equal(100, MessageSerializer.Deserialize<SiteInformation>(sent.Serialized).Tags.Count);
        }

        [Fact]
        public void Manager_RejectsAMessageOfTheWrongTypeForItsContentType()
        {
            using (var manager = new TransportControllerManager(new RecordingTransport()))
            {
                // The content type "Event" expects a CloudEventMessage, so the base message type
                // with that content type is refused.
                var ex = Assert.Throws<ArgumentException>(() => manager.Send(new CloudAgentMessage("Event")));
                Assert.Contains("Expected message of type CloudEventMessage but got CloudAgentMessage", ex.Message);
            }
        }

        [Fact]
        public void Manager_FlushGoesOnPastAControllerThatFails()
        {
            var log = CloudTestHost.EnsureLog();
            var transport = new RecordingTransport();
            using (var manager = new TransportControllerManager(transport))
            {
                // A controller for the "Broken" content type that reports a pending collection and
                // throws on Flush.
                manager.Set(new FailingController());
                manager.Send(TimeSeries("kW@Main", 1));

                // Flush must log the failing controller and still flush the time series
                // controller, so the collected message is sent.
                manager.Flush();
            }

            Assert.Equal("TimeSeries", transport.Sent.Single().Message.ContentType);
            Assert.True(log.Contains("Could not flush transport controller FailingController"));
        }

        [Fact]
        public void MessageLimiter_HoldsBackAboveThePickup_UntilBelowTheDropout()
        {
            // The limiter starts holding messages back above the pickup of 1000. It only lets them
            // pass again once the value drops below 800.
            var limiter = new CloudMessageLimiter(1000);
            var changes = 0;
            limiter.ActiveChanged += (s, e) => changes++;

            // Exactly 1000 still passes. 1001 is above the pickup and switches the limiter on.
            Assert.True(limiter.CheckLimit(1000));
            Assert.False(limiter.CheckLimit(1001));
            Assert.False(limiter.CheckLimit(5000));
            // 800 is not below the dropout, so messages are still held back and no second change
            // is raised.
            Assert.False(limiter.CheckLimit(800));
            Assert.Equal(1, changes);
            // 799 is below the dropout, which switches the limiter off and raises the second
            // ActiveChanged.
            Assert.True(limiter.CheckLimit(799));
            Assert.Equal(2, changes);
            Assert.False(limiter.Active);

            // A pickup of zero is refused.
            Assert.Throws<ArgumentOutOfRangeException>(() => new CloudMessageLimiter(0));
        }

        // ---- split, fragment, reassemble, read ----

        [Fact]
        public void SplitFragmentedMessages_ComeBackWhole_ThroughTheDispatcherAndPayloadReader()
        {
            var message = TimeSeries("kWh@Main", 10000);
            message.CorrelationId = "bulk-1";
            message.TriggerAction = "BulkData";

            // 10,000 readings are cut into parts of at most 4500: 4500, 4500 and 1000.
            var parts = MessageSplitter.Split(message).Cast<CloudDataMessage>().ToList();
            Assert.Equal(new[] { 4500, 4500, 1000 }, parts.Select(p => p.Payload.Single().Readings.Count));
            // Each part keeps the correlation id and trigger action of the whole message.
            Assert.All(parts, p => Assert.Equal(("bulk-1", "BulkData"), (p.CorrelationId, p.TriggerAction)));

            var state = MessageDefragmenter.Reset(new MessageFragmentState());
            var received = new List<string>();
            var dispatcher = new MessageDispatcher(() => state);
            dispatcher.AddHandler("TimeSeries", d => received.Add(d.Payload));

            foreach (var part in parts)
            {
                // Each part is fragmented with a 30,000-byte limit, which gives more than one
                // fragment per part.
                var fragmenter = new MessageFragmenter(part, 30000);
                var fragments = new List<string>();
                while (fragmenter.Next())
                    fragments.Add(fragmenter.CurrentFragment);

                Assert.True(fragments.Count > 1);
                // Reversing the fragments shows the dispatcher rebuilds a message whatever order
                // its fragments arrive in.
                fragments.Reverse(); // order of arrival does not matter
                fragments.ForEach(dispatcher.Received);
            }

            // The handler gets each part's serialized text, exactly as it was before fragmenting.
            Assert.Equal(parts.Select(p => MessageSerializer.Serialize(p)), received);
            var reader = new PayloadReader(received[1]);
            Assert.Equal("TimeSeries", reader.ContentType);
            var back = reader.Convert<CloudDataMessage>();
            Assert.Equal("bulk-1", back.CorrelationId);
            Assert.Equal("kWh@Main", back.Payload.Single().Tag);
            // The read values are converted to double and boxed, so both sequences compare as
            // objects of the same type.
            Assert.Equal(parts[1].Payload[0].Readings.Select(r => r.Value), back.Payload[0].Readings.Select(r => (object)Convert.ToDouble(r.Value)));
        }

        [Fact]
        public void Serializer_CompressesOnlyLargeMessagesOfTypesThatMayBeCompressed()
        {
            // 5000 characters are large enough to compress, while the single character on the next
            // line is not.
            var large = new CloudGenericMessage("text/plain", new string('x', 5000));
            var small = new CloudGenericMessage("text/plain", "x");

            var compressed = MessageSerializer.Serialize(large);
            Assert.True(compressed.IsCompressed());
            Assert.Equal(large.Payload, MessageSerializer.Deserialize<CloudGenericMessage>(compressed).Payload);

            // Passing false turns compression off even for a large message.
            Assert.False(MessageSerializer.Serialize(large, false).IsCompressed());
            Assert.False(MessageSerializer.Serialize(small).IsCompressed());
            // Time series are never compressed, even with 500 readings.
            Assert.False(MessageSerializer.Serialize(TimeSeries("kW@Main", 500)).IsCompressed());
        }

        [Fact]
        public void Serializer_RejectsTextThatIsNoMessage()
        {
            // Text that is not JSON and truncated JSON both give a FormatException.
            Assert.Throws<FormatException>(() => MessageSerializer.Deserialize<CloudGenericMessage>("not a message"));
            Assert.Throws<FormatException>(() => MessageSerializer.Deserialize<CloudGenericMessage>("{\"content-type\":"));
            // A null text gives a null message, not an exception.
            Assert.Null(MessageSerializer.Deserialize<CloudGenericMessage>(null));
        }

        [Fact]
        public void Serializer_ReadsPlainJsonThatStartsWithWhitespace()
        {
            var message = new CloudGenericMessage("text/plain", "x");
            // Leading CR, LF and spaces must not stop uncompressed JSON from being read.
            var text = "\r\n  " + MessageSerializer.Serialize(message, false);

            Assert.Equal(message.Payload, MessageSerializer.Deserialize<CloudGenericMessage>(text).Payload);
        }

        [Fact]
        public void Splitter_LeavesMessagesWithinTheLimitOrWithoutASplitter_AndSplitsEventsByCount()
        {
            var within = TimeSeries("kW@Main", 4500);
            // A message within the limit comes back as the same instance, not a copy.
            Assert.Same(within, MessageSplitter.Split(within).Single());

            var generic = new CloudGenericMessage("text/plain", "x");
            Assert.False(MessageSplitter.CanSplit(generic));
            // A message type with no splitter also comes back unchanged.
            Assert.Same(generic, MessageSplitter.Split(generic).Single());
            Assert.True(MessageSplitter.CanSplit(new CloudHeartbeatMessage()));

            var events = new CloudEventMessage();
            for (var i = 0; i < 1200; i++)
                events.Payload.Add(new EventPayload("Breaker@Main", DateTime.UtcNow));
            // 1200 events are cut into parts of at most 500: 500, 500 and 200.
            Assert.Equal(new[] { 500, 500, 200 },
                MessageSplitter.Split(events).Cast<CloudEventMessage>().Select(m => m.Payload.Count));
        }

        [Fact]
        public void Fragmenter_SendsASmallMessageAsItIs_AndRefusesWhatItCannotFragment()
        {
            var small = new CloudGenericMessage("text/plain", "x");
            var fragmenter = new MessageFragmenter(small);
            Assert.True(fragmenter.Next());
            // A message that fits in one fragment goes out as its plain serialized text, not
            // wrapped.
            Assert.Equal(MessageSerializer.Serialize(small), fragmenter.CurrentFragment);
            Assert.False(fragmenter.Next());
            Assert.Equal(1, fragmenter.Count);

            // A fragment message cannot be fragmented again, and JSON without a content type (next
            // line) is refused.
            Assert.Throws<ArgumentException>(() => new MessageFragmenter(new CloudFragmentMessage()));
            Assert.Throws<ArgumentException>(() => new MessageFragmenter(Newtonsoft.Json.Linq.JObject.Parse("{\"a\":1}")));
            // A limit of zero bytes is out of range.
            Assert.Throws<ArgumentOutOfRangeException>(() => new MessageFragmenter(small, 0));

            var json = JObject.Parse("{\"content-type\":\"Generic\",\"payload\":\"x\"}");
            // A raw JObject with a content type is accepted like a message object.
            var jsonFragmenter = new MessageFragmenter(json);
            Assert.True(jsonFragmenter.Next());
            Assert.Equal(MessageSerializer.Serialize(json), jsonFragmenter.CurrentFragment);
            Assert.Equal(1, jsonFragmenter.Count);
            // JSON whose content type is "Fragment" is refused as well.
            Assert.Throws<ArgumentException>(() => new MessageFragmenter(JObject.Parse("{\"content-type\":\"Fragment\"}")));
        }

        [Fact]
        public void Fragmenter_KeepsEachFragmentWithinTheLimitInBytesSent_ForQuotedAndNonAsciiText()
        {
            // The tag mixes quotes, which need escaping, with non-ASCII characters of two to four
            // UTF-8 bytes. Counting characters instead of sent bytes would overshoot the limit.
            var message = TimeSeries("\"Zähler\" \U0001F50C €", 100); // time series go out uncompressed
            var fragments = Fragments(message, 1000);

            // Each fragment's data string is written back as JSON, escapes included. Its UTF-8
            // byte count minus 2 for the surrounding quotes must not exceed the 1000-byte limit.
            Assert.All(fragments, f => Assert.True(Encoding.UTF8.GetByteCount(JObject.Parse(f)["data"].ToString(Newtonsoft.Json.Formatting.None)) - 2 <= 1000));
            var state = MessageDefragmenter.Reset(new MessageFragmentState());
            var received = new List<string>();
            var dispatcher = new MessageDispatcher(() => state);
            dispatcher.AddHandler("TimeSeries", d => received.Add(d.Payload));
            fragments.ForEach(dispatcher.Received);
            // The rebuilt text equals the original serialized message.
            Assert.Equal(MessageSerializer.Serialize(message), received.Single());
        }

        [Fact]
        public void Dispatcher_IgnoresARepeatedFragment_AndStartsAgainOnAnotherMessage()
        {
            var state = MessageDefragmenter.Reset(new MessageFragmentState());
            var received = new List<string>();
            var dispatcher = new MessageDispatcher(() => state);
            dispatcher.AddHandler("Generic", d => received.Add(d.Payload));

            var first = Fragments(Generic('a'), 1000);
            var second = Fragments(Generic('b'), 1000);

            dispatcher.Received(first[0]);
            // A second copy of the same fragment is ignored, so only one fragment is held.
            dispatcher.Received(first[0]);
            Assert.Equal(1, state.FragmentCount);

            // A fragment of another message drops the first message's held fragment, so the count
            // stays at 1.
            dispatcher.Received(second[0]); // another message: the first is dropped
            Assert.Equal(1, state.FragmentCount);
            second.Skip(1).ToList().ForEach(dispatcher.Received);

            // Only the second message reaches the handler. Generic is deterministic, so building
            // it again gives the same payload.
            Assert.Equal(Generic('b').Payload, MessageSerializer.Deserialize<CloudGenericMessage>(received.Single()).Payload);
        }

        [Fact]
        public void Dispatcher_ResetsAndWarns_WhenAMessageHasTooManyFragments()
        {
            var log = new RecordingLogWriter();
            var state = MessageDefragmenter.Reset(new MessageFragmentState());
            var received = new List<string>();
            var dispatcher = new MessageDispatcher(() => state);
            dispatcher.SetLocalLogWriter(log);
            dispatcher.AddHandler("Generic", d => received.Add(d.Payload));

            // A 300-byte limit cuts the roughly 3.5 kB compressed text into more than eight
            // fragments, which the test expects to be too many.
            var fragments = Fragments(Generic('a'), 300);
            Assert.True(fragments.Count > 8);
            fragments.ForEach(dispatcher.Received);

            // The dispatcher resets instead of delivering, logs a warning through the local
            // writer, and the handler never runs.
            Assert.Empty(received);
            Assert.True(log.Contains("Resetting message dispatcher state"));
        }

        // ---- heartbeat and connection recovery ----

        [Fact]
        public void LostConnection_ReportedByTheHeartbeat_IsReconnectedByTheRecoveryManager()
        {
            // Messages were sent, but the last confirmation is two hours old: the connection is lost.
            // The first beat runs at once: it reads the counts only after the handler is attached.
            var sender = new RecordingSender { MessagesSent = 10, MessagesConfirmed = 10, LastConfirmTime = DateTime.UtcNow.AddHours(-2), CountsHeld = new ManualResetEventSlim() };
            // Records the order in which the recovery manager calls close and open.
            var calls = new List<string>();
            var reopened = new ManualResetEventSlim();
            // The recovery manager's open callback builds the heartbeat for the reconnected link
            // and stores it here.
            DspConnectionHeartbeat next = null;

            var recovery = new ConnectionRecoveryManager(
                () =>
                {
                    calls.Add("open");
                    // The counts are reset on reopen, so the new heartbeat sees a fresh link and
                    // reports it alive.
                    sender.MessagesSent = 0;
                    sender.MessagesConfirmed = 0;
                    next = new DspConnectionHeartbeat(sender);
                    reopened.Set();
                },
                () => calls.Add("close"))
            {
                // No delay, so the reconnect starts as soon as recovery is requested.
                ReconnectDelay = TimeSpan.Zero
            };

            using (var heartbeat = new DspConnectionHeartbeat(sender))
            {
                // The handler is attached before the counts are released, so the first beat's
                // failure always reaches the recovery manager.
                heartbeat.ConnectionFailed += (s, e) => recovery.RecoverConnection();
                // Releasing the counts lets the first beat read MessagesSent. CountsHeld stays
                // set, so the new heartbeat's reads do not block.
                sender.CountsHeld.Set();
                Assert.True(reopened.Wait(TimeSpan.FromSeconds(10)), "reconnected");
                Assert.False(heartbeat.ConnectionAlive);
            }

            using (next)
            {
                var beat = WaitFor(() => sender.Messages.OfType<CloudHeartbeatMessage>().FirstOrDefault());
                // The new heartbeat's first beat has sequence 0.
                Assert.Equal(0, beat.Sequence);
                Assert.True(next.ConnectionAlive);
            }

            // The recovery manager closes before it opens.
            Assert.Equal(new[] { "close", "open" }, calls);
            // The failed heartbeat sent no beat, so the only message is the new heartbeat's first
            // one.
            Assert.Single(sender.Messages);
            Assert.Equal(1, recovery.TotalReconnectCount);
        }

        [Fact]
        public void Heartbeat_OfALiveConnection_CarriesTheLogEntriesAndCounts()
        {
            // Drains the log cache, so the next beat carries the marker without older entries
            // crowding it.
            CloudLog.ReadLogEntryCache();
            CloudLog.WriteWarning("Heartbeat test", "marker for the heartbeat");
            var sender = new RecordingSender { MessagesSent = 3 }; // sent, not yet confirmed, but recently

            using (var heartbeat = new DspConnectionHeartbeat(sender))
            {
                var beat = WaitFor(() => sender.Messages.OfType<CloudHeartbeatMessage>().FirstOrDefault());
                Assert.True(heartbeat.ConnectionAlive);
                Assert.Contains(beat.LogEntries, e => e.Message == "marker for the heartbeat" && e.Priority == CloudLogPriority.Warning);
                // The beat's properties are the three log counters, sorted here because dictionary
                // order is not fixed.
                Assert.Equal(new[] { "LogErrorCount", "LogInformationCount", "LogWarningCount" }, beat.Properties.Keys.OrderBy(k => k));
                Assert.Equal(heartbeat.StartTimeUtc.FormatTimestamp(), beat.StartTime);
                // The first beat used sequence 0, so the next one will be 1.
                Assert.Equal(1, heartbeat.NextSequence);
            }
        }

        [Fact]
        public void Heartbeat_ThatCannotBeSent_IsLogged()
        {
            var log = CloudTestHost.EnsureLog();
            // Every Send throws this exception.
            var sender = new RecordingSender { SendFailure = new InvalidOperationException("agent is not running") };

            using (var heartbeat = new DspConnectionHeartbeat(sender))
            {
                var entry = WaitFor(() => log.Entries.FirstOrDefault(e => e.Message == "Could not send heartbeat message: agent is not running"));
                // A beat that cannot be sent is logged at Important priority with the exception
                // message.
                Assert.Equal(CloudLogPriority.Important, entry.Priority);
                // A failed send alone does not mark the connection as dead.
                Assert.True(heartbeat.ConnectionAlive);
            }
        }

        [Fact]
        public async Task Recovery_IgnoresRequestsWhileReconnecting()
        {
            var opened = 0;
            var closed = 0;
            // The 100 ms delay keeps the first reconnect in progress while the second request
            // arrives.
            var recovery = new ConnectionRecoveryManager(() => opened++, () => closed++) { ReconnectDelay = TimeSpan.FromMilliseconds(100) };

            var first = recovery.RecoverConnection();
            Assert.True(recovery.IsReconnectInProgress);
            // The second request finishes without reconnecting because one is already running.
            await recovery.RecoverConnection();
            await first;

            // Both requests are counted, but only one reconnect takes place, with one close and
            // one open.
            Assert.Equal(2, recovery.ReconnectRequestCount);
            Assert.Equal(1, recovery.TotalReconnectCount);
            Assert.Equal(new[] { 1, 1 }, new[] { closed, opened });
            Assert.False(recovery.IsReconnectInProgress);
        }

        [Fact]
        public async Task Recovery_CoolsDownAfterTooManyReconnects()
        {
            var opened = 0;
            var recovery = new ConnectionRecoveryManager(() => opened++, () => { })
            {
                // A limit of 1 means the second reconnect in a row already passes it.
                ReconnectDelay = TimeSpan.Zero,
                ConsecutiveReconnectLimit = 1,
                ReconnectCoolDownDuration = TimeSpan.FromMilliseconds(50),
            };

            await recovery.RecoverConnection();
            // The second request passes the limit, so it waits the 50 ms cool-down and then
            // reconnects.
            await recovery.RecoverConnection(); // over the limit: waits out the cool down, then reconnects
            Assert.Equal(2, opened);

            // A 10-minute cool-down is now still running, so the next request is skipped without
            // opening.
            recovery.ReconnectCoolDownDuration = TimeSpan.FromMinutes(10);
            Assert.True(recovery.IsCoolingDown);
            await recovery.RecoverConnection();

            Assert.Equal(2, opened);
            Assert.Equal(2, recovery.TotalReconnectCount);
            // The consecutive count goes back to 0, while the total stays at 2.
            Assert.Equal(0, recovery.CurrentReconnectCount);
        }

        [Fact]
        public async Task Recovery_LogsFailuresToCloseOrOpen_AndDoesNothingWhenDisabled()
        {
            var log = CloudTestHost.EnsureLog();
            // Both callbacks throw, to show each failure is logged and the reconnect still ends.
            var recovery = new ConnectionRecoveryManager(
                () => throw new InvalidOperationException("open failed"),
                () => throw new InvalidOperationException("close failed")) { ReconnectDelay = TimeSpan.Zero };

            await recovery.RecoverConnection();
            Assert.Contains(log.Entries, e => e.Priority == CloudLogPriority.Error && e.Message == "Could not close connection: close failed");
            Assert.Contains(log.Entries, e => e.Priority == CloudLogPriority.Error && e.Message == "Could not open connection: open failed");
            // A failed reconnect still clears the in-progress flag, so later requests are not
            // ignored.
            Assert.False(recovery.IsReconnectInProgress);

            recovery.Enabled = false;
            log.Clear();
            await recovery.RecoverConnection();
            await recovery.RecoverConnection();
            // Requests made while disabled are not counted: the count stays at 1, from the request
            // before disabling.
            Assert.Equal(1, recovery.ReconnectRequestCount);
            // Two requests while disabled give a single log entry.
            Assert.Single(log.Entries, e => e.Message == "Connection recovery requested while inactive.");
        }

        // ---- helpers ----

        private static CloudDataMessage TimeSeries(string tag, int readings)
        {
            var payload = new TimeSeriesPayload { Tag = tag };
            var start = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            for (var i = 0; i < readings; i++)
                payload.Readings.Add(new TimeSeriesReading(start.AddMinutes(i), 100.25 + i));

            var message = new CloudDataMessage();
            message.Payload.Add(payload);
            return message;
        }

        /// <summary>A generic message whose text does not compress much (about 3.5 kB once compressed).</summary>
        private static CloudGenericMessage Generic(char mark)
        {
            // Seeding with the mark makes the text repeatable, so building the same message twice
            // gives the same payload.
            var random = new Random(mark);
            // 2500 random bytes as two hex digits each give 5000 characters after the mark.
            var text = mark + string.Concat(Enumerable.Range(0, 2500).Select(i => random.Next(256).ToString("x2")));
            return new CloudGenericMessage("text/plain", text);
        }

        private static List<string> Fragments(CloudAgentMessage message, int maxBytes)
        {
            // Collects every fragment in order by stepping Next until it returns false.
            var fragmenter = new MessageFragmenter(message, maxBytes);
            var fragments = new List<string>();
            while (fragmenter.Next())
                fragments.Add(fragmenter.CurrentFragment);
            return fragments;
        }

        /// <summary>
        /// Polls every 20 ms for up to 10 seconds until the probe returns a value, then asserts it
        /// is not null.
        /// </summary>
        private static T WaitFor<T>(Func<T> probe) where T : class
        {
            var until = DateTime.UtcNow.AddSeconds(10);
            T value;
            while ((value = probe()) == null && DateTime.UtcNow < until)
                Thread.Sleep(20);
            Assert.NotNull(value);
            return value;
        }

        private sealed class RecordingTransport : IMessageTransport
        {
            /// <summary>
            /// Records, in call order, whether each message went as telemetry or as an upload,
            /// along with its serialized text.
            /// </summary>
            public List<(string Kind, CloudAgentMessage Message, string Serialized)> Sent { get; } =
                new List<(string, CloudAgentMessage, string)>();

            public void SendTelemetry(CloudAgentMessage message, string serializedMessage)
            {
                Sent.Add(("telemetry", message, serializedMessage));
            }

            public void FileUpload(CloudAgentMessage message, string serializedMessage)
            {
                Sent.Add(("upload", message, serializedMessage));
            }
        }

        /// <summary>
        /// Serves the flush test with a Flush that always throws; Send does nothing.
        /// </summary>
        private sealed class FailingController : ITransportController
        {
            public string ContentType => "Broken";
            public int TelemetryMaximumSize { get; set; }
            public int TelemetryTargetBytes { get; set; }
            public TimeSpan CollectionTimeout { get; set; }
            public bool IsCollectionPending => true;
            public int CollectionSize => 1;

            public void Send(CloudAgentMessage message)
            {
            }

            public void Flush()
            {
                throw new InvalidOperationException("flush failed");
            }
        }

        private sealed class RecordingSender : ICloudDataSender
        {
            private readonly List<CloudAgentMessage> _messages = new List<CloudAgentMessage>();

            public Exception SendFailure { get; set; }

            public IList<CloudAgentMessage> Messages
            {
                // The heartbeat adds messages from its own thread, so reads return a copy taken
                // under the lock.
                get { lock (_messages) return _messages.ToList(); }
            }

            public void Send(CloudAgentMessage message)
            {
                // When a failure is set, it is thrown before the message is recorded, so a failed
                // send leaves no trace.
                if (SendFailure != null)
                    throw SendFailure;
                lock (_messages)
                    _messages.Add(message);
            }

            public void Upload(CloudAgentMessage message)
            {
                // Uploads are recorded the same way as sends.
                Send(message);
            }

            public void Upload(string fileName, string content)
            {
                throw new NotSupportedException();
            }

            public DateTime LastSendTime { get; set; }
            public DateTime LastConfirmTime { get; set; }
            public ManualResetEventSlim CountsHeld { get; set; }
            private long _messagesSent;
            public long MessagesSent
            {
                // When CountsHeld is set to an unsignalled event, reading the count blocks until
                // the test signals it.
                get { CountsHeld?.Wait(); return _messagesSent; }
                set { _messagesSent = value; }
            }
            public long MessagesConfirmed { get; set; }
        }
    }
}
