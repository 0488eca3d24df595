/*
 * Exercises DspPlatformClient end to end against a native agent that works through a temporary
 * folder. Files under sent and blobs record what was sent and uploaded, files placed in inbox
 * arrive as commands, and an offline file drops the connection. NativeAgentHost lazily creates one
 * client per process under a lock, after setting the environment variables the agent reads, and
 * registers the folder's removal at exit. Each test starts the shared client, polls log lines or
 * message counters until the expected state appears, and stops the client in finally. The
 * collection attribute keeps these tests from running in parallel with other tests that share
 * static state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading;

using AgentWrapper;
using DraveDex.Cloud.Agent.Dsp;
using DraveDex.Cloud.Agent.Dsp.Adapter;
using DraveDex.Cloud.Core;
using DraveDex.Cloud.Core.Commands;
using DraveDex.Cloud.Core.Models;

using Xunit;

namespace CloudAgent.Tests
{
    /// <summary>
    /// The one DspPlatformClient of the test process: its static constructor loads and initializes the native agent
    /// (the stand-in under stubs/IotHubAgent) and only one instance may exist, so every test that needs it takes it
    /// from here. The agent's folder is set before the agent is initialized.
    /// </summary>
    public static class NativeAgentHost
    {
        /// <summary>
        /// Guards the lazy creation so that two concurrent first accesses cannot construct two
        /// clients.
        /// </summary>
        private static readonly object Sync = new object();
        private static DspPlatformClient _client;

        /// <summary>
        /// A unique temporary folder for each run, so records left by other runs never mix into
        /// Sent().
        /// </summary>
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "iothubAgent-tests-" + Guid.NewGuid().ToString("N"));

        public static DspPlatformClient Client
        {
            get
            {
                lock (Sync)
                {
                    if (_client != null) return _client;
                    CloudTestHost.EnsureLog();
                    // Set before the client is constructed, because its static constructor
                    // initializes the agent.
                    Environment.SetEnvironmentVariable("IOTHUBAGENT_FOLDER", Folder);
                    Environment.SetEnvironmentVariable("IOTHUBAGENT_POLL_MS", "50");
                    // An IOException during deletion is ignored, so cleanup at unload or exit does
                    // not fail the run.
                    EventHandler removeFolder = (s, e) => { try { Directory.Delete(Folder, true); } catch (IOException) { } };
                    AppDomain.CurrentDomain.DomainUnload += removeFolder;
                    AppDomain.CurrentDomain.ProcessExit += removeFolder;
                    return _client = new DspPlatformClient();
                }
            }
        }

        public static SecureString ConnectionString()
        {
            var s = new SecureString();
            // Built one character at a time because SecureString has no constructor that takes a
            // string.
            foreach (var c in "HostName=127.0.0.1;DeviceId=transport-test;SharedAccessKey=c3RhbmQtaW4=") s.AppendChar(c);
            return s;
        }

        /// <summary>The payloads the agent recorded as sent, in the order it sent them.</summary>
        public static string[] Sent() => Directory.GetFiles(Path.Combine(Folder, "sent"), "*.msg").OrderBy(f => f, StringComparer.Ordinal).Select(File.ReadAllText).ToArray();

        /// <summary>
        /// Polls every 20 ms and throws TimeoutException, naming what was awaited, once 10 seconds
        /// have passed; the condition runs on the calling thread.
        /// </summary>
        public static void WaitFor(Func<bool> condition, string what)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.Elapsed > TimeSpan.FromSeconds(10)) throw new TimeoutException("Waited in vain for " + what);
                Thread.Sleep(20);
            }
        }
    }

    [Collection(CloudStaticCollection.Name)]
    public class TransportTests
    {
        /// <summary>
        /// Both are shared across tests: the log keeps entries from earlier tests, hence the marks
        /// passed to LoggedSince, and the client is the process-wide instance.
        /// </summary>
        private readonly RecordingLogWriter _log = CloudTestHost.EnsureLog();
        private readonly DspPlatformClient _client = NativeAgentHost.Client;

        /// <summary>
        /// Entries logged after the index mark, copied into a list so that later checks work on a
        /// snapshot.
        /// </summary>
        private List<RecordingLogWriter.Entry> LoggedSince(int mark) => _log.Entries.Skip(mark).ToList();

        [Fact]
        public void PlatformClientSendsUploadsAndReceivesCommandsThroughTheNativeAgent()
        {
            var commands = new List<CloudCommandEventArgs>();
            var uploads = new List<FileUploadEventArgs>();
            // The callbacks may be raised off the test thread, hence the locks around both lists,
            // here and in the waits.
            _client.CommandReceived = (s, e) => { lock (commands) commands.Add(e); };
            _client.FileUploadComplete = (s, e) => { lock (uploads) uploads.Add(e); };
            var mark = _log.Entries.Count;
            // Counted before Start because the folder keeps messages from earlier tests; only the
            // messages after this index are searched for startup and shutdown.
            var sentBefore = NativeAgentHost.Sent().Length;

            _client.Start(NativeAgentHost.ConnectionString());
            try
            {
                NativeAgentHost.WaitFor(() => LoggedSince(mark).Any(e => e.Message.StartsWith("Agent connection update: Connected.")), "the connection");

                _client.Send(new CloudGenericMessage("Note", new { text = "carried by the agent" }));
                // Equal counters mean that every message sent so far, the startup message
                // included, has been confirmed.
                NativeAgentHost.WaitFor(() => _client.MessagesConfirmed == _client.MessagesSent && NativeAgentHost.Sent().Any(m => m.Contains("carried by the agent")), "the confirmation");
                Assert.Contains(NativeAgentHost.Sent().Skip(sentBefore), m => m.Contains("TransportStartup"));

                _client.Upload("report.json", "{\"rows\":3}");
                NativeAgentHost.WaitFor(() => { lock (uploads) return uploads.Count == 1; }, "the upload");
                Assert.True(uploads[0].Success);
                Assert.Equal("report.json", uploads[0].FileName);
                Assert.Equal("{\"rows\":3}", File.ReadAllText(Directory.GetFiles(Path.Combine(NativeAgentHost.Folder, "blobs"), "*_report.json").Single()));

                var inbox = Path.Combine(NativeAgentHost.Folder, "inbox");
                // Written under a dot name and then renamed, so the inbox shows the file under the
                // name ping only once its content is complete.
                File.WriteAllText(Path.Combine(inbox, ".ping"), "{\"data\":{\"content-type\":\"Command\",\"commands\":[{\"name\":\"Ping\",\"correlation-id\":\"c-1\"}]}}");
                File.Move(Path.Combine(inbox, ".ping"), Path.Combine(inbox, "ping"));
                NativeAgentHost.WaitFor(() => { lock (commands) return commands.Count == 1; }, "the command");
                Assert.Equal("Ping", (string)commands[0].Commands.Single()["name"]);
                // The agent moving the file into received shows that the command was accepted, not
                // only passed to the callback.
                NativeAgentHost.WaitFor(() => File.Exists(Path.Combine(NativeAgentHost.Folder, "received", "ping")), "the accepted command");
            }
            finally
            {
                // Stopped in finally so that a failed assertion does not leave the shared client
                // running for the next test.
                _client.Stop(TimeSpan.FromSeconds(5));
            }

            // Stopping produces a shutdown message, which the agent records in sent like any other
            // message.
            Assert.Contains(NativeAgentHost.Sent().Skip(sentBefore), m => m.Contains("TransportShutdown"));
            NativeAgentHost.WaitFor(() => LoggedSince(mark).Any(e => e.Message.StartsWith("Agent connection update: Disconnected.")), "the disconnection");
            var logged = LoggedSince(mark);
            // The agent's log lines keep the level their text names: INFO as Information, DEBUG demoted to Verbose.
            Assert.Contains(logged, e => e.Target == "NativeAgent" && e.Priority == CloudLogPriority.Information && e.Message.Contains("IOTHUBAGENT_LOGGER_LEVEL_INFO"));
            Assert.Contains(logged, e => e.Target == "NativeAgent" && e.Priority == CloudLogPriority.Verbose && e.Message.Contains("IOTHUBAGENT_LOGGER_LEVEL_DEBUG"));
        }

        [Fact]
        public void LostConnectionIsReportedWithItsReasonAndHoldsMessagesUntilItIsBack()
        {
            var offline = Path.Combine(NativeAgentHost.Folder, "offline");
            var mark = _log.Entries.Count;
            _client.Start(NativeAgentHost.ConnectionString());
            try
            {
                NativeAgentHost.WaitFor(() => LoggedSince(mark).Any(e => e.Message.StartsWith("Agent connection update: Connected.")), "the connection");
                NativeAgentHost.WaitFor(() => _client.MessagesConfirmed == _client.MessagesSent, "the startup messages");

                // The offline file makes the agent drop the connection with the reason No Network;
                // deleting it brings the connection back.
                File.WriteAllText(offline, "");
                NativeAgentHost.WaitFor(() => LoggedSince(mark).Any(e => e.Message == "Agent connection update: Disconnected. Reason: No Network."), "the lost connection");
                _client.Send(new CloudGenericMessage("Note", new { text = "held while offline" }));
                // Gives the agent time to send if it were going to; the note must stay unconfirmed
                // and unrecorded while offline.
                Thread.Sleep(200);
                Assert.True(_client.MessagesConfirmed < _client.MessagesSent);
                Assert.DoesNotContain(NativeAgentHost.Sent(), m => m.Contains("held while offline"));

                File.Delete(offline);
                NativeAgentHost.WaitFor(() => _client.MessagesConfirmed == _client.MessagesSent, "the held message");
                Assert.Contains(NativeAgentHost.Sent(), m => m.Contains("held while offline"));
            }
            finally
            {
                // Repeated here so that a failure partway through cannot leave the agent offline;
                // File.Delete does not throw when the file is already gone.
                File.Delete(offline);
                _client.Stop(TimeSpan.FromSeconds(5));
            }
        }

        [Fact]
        public void StoppedClientRefusesUploadsWithTheAgentsErrorAndDoesNotStopAgain()
        {
            var mark = _log.Entries.Count;

            // This test does not start the client, so the agent rejects the upload with
            // ILLEGAL_STATE and the client turns that into DspIotAgentException.
            var error = Assert.Throws<DspIotAgentException>(() => _client.Upload("late.json", "{}"));
            Assert.Equal((int)IotHubAgentError.IOTHUBAGENT_ILLEGAL_STATE, error.ErrorCode);
            Assert.Equal("Could not upload message. (Illegal State)", error.Message);

            // Stopping a client that is not running only logs a message and does not throw.
            _client.Stop(TimeSpan.FromSeconds(1));
            Assert.Contains(LoggedSince(mark), e => e.Message == "Client may already be stopped. (Stopped)");
        }

        [Fact]
        public void AgentErrorCodesReadAsTheirMessages()
        {
            Assert.Equal("Message Too Large", new SendConfirmedEventArgs("m", IotHubAgentError.IOTHUBAGENT_INVALID_SIZE).ResultText);
            Assert.Equal("Message Destroyed (Shutting Down)", new FileUploadResponseEventArgs("f", IotHubAgentError.IOTHUBAGENT_DESTROY).ResultText);
            // An error value the enum does not name reads as the generic text.
            Assert.Equal("Unknown Error Code", new SendConfirmedEventArgs("m", (IotHubAgentError)42).ResultText);
        }
    }
}
