using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Messaging;

using DraveDex.Cloud.Agent.Pme;
using DraveDex.Cloud.Agent.Pme.DataUtility;
using DraveDex.Cloud.Agent.Pme.Diagnostics;
using DraveDex.Cloud.Agent.Pme.Service;
using DraveDex.Cloud.Core.Commands;
using DraveDex.Cloud.Core.Diagnostics;
using DraveDex.Cloud.Core.Models;

using Microsoft.Win32;

using Newtonsoft.Json.Linq;

using SE.Communications.Diagnostics;

using ValreNex.Messaging;

using Xunit;

namespace CloudAgent.Tests
{
    /// <summary>
    /// The agent service (012) run in console mode as the program it is, from the test bin folder, on a registry
    /// of its own (MONO_REGISTRY_PATH); the queues it reads are this machine's cloudagent queues on the queue server.
    /// </summary>
    [Collection(CloudStaticCollection.Name)]
    public class AgentServiceTests
    {
        private static readonly TimeSpan Patience = TimeSpan.FromSeconds(20);

        /// <summary>
        /// -cloudreg stores the site identifier and the encrypted connection string and allows the connection;
        /// -cloudunreg clears the connection string and disallows it, keeping the site identifier.
        /// </summary>
        [Fact]
        public void CloudReg_StoresTheRegistration_AndCloudUnreg_ClearsIt()
        {
            const string connection = "HostName=hub.example;DeviceId=site;SharedAccessKey=c2VjcmV0";
            string siteUrn = new PmeSiteIdentifier(Guid.NewGuid()).Value;
            using (var registry = new ChildRegistry())
            {
                using (var run = CloudPrograms.Run(CloudPrograms.Service, registry, "-cloudreg", connection, siteUrn))
                {
                    Assert.Contains("Initializing message queues.", run.Output);
                    Assert.Equal(0, run.ExitCode);
                }

                Assert.Equal(siteUrn, registry.Get(ChildRegistry.AgentKey, "SiteIdentifier"));
                Assert.Equal("1", registry.Get(ChildRegistry.AgentKey, "AllowConnection"));
                string stored = registry.Get(ChildRegistry.AgentKey, "DspConnectionString");
                Assert.False(string.IsNullOrEmpty(stored));
                // The stored value must be Base64 (FromBase64String throws otherwise), and the
                // decoded bytes must not carry the key name in plain text.
                Assert.DoesNotContain("SharedAccessKey", System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(stored)));

                using (var run = CloudPrograms.Run(CloudPrograms.Service, registry, "-cloudunreg"))
                    Assert.Equal(0, run.ExitCode);

                Assert.Equal("0", registry.Get(ChildRegistry.AgentKey, "AllowConnection"));
                Assert.True(string.IsNullOrEmpty(registry.Get(ChildRegistry.AgentKey, "DspConnectionString")));
                Assert.Equal(siteUrn, registry.Get(ChildRegistry.AgentKey, "SiteIdentifier"));
            }
        }

        [Fact]
        public void CloudReg_WithAnIdentifierThatIsNoUrn_StoresNoConnection()
        {
            using (var registry = new ChildRegistry())
            {
                using (var run = CloudPrograms.Run(CloudPrograms.Service, registry, "-cloudreg", "HostName=hub.example", "site-1"))
                    Assert.Contains("Manual registration did not complete successfully: Identifier was not in a valid format.", run.Output);

                // Null rather than empty: the value is never written when the identifier is
                // rejected.
                Assert.Null(registry.Get(ChildRegistry.AgentKey, "DspConnectionString"));
                Assert.True(string.IsNullOrEmpty(registry.Get(ChildRegistry.AgentKey, "SiteIdentifier")));
            }
        }

        /// <summary>
        /// Started, the service's first cycle runs at once: the licence check (in a 64-bit process, the data utility's
        /// "check", which the licence refuses), the RegistrationMonitor (not licensed, so no client), and the
        /// CloudDataForwarder, which consumes what waits on the data and control queues (with no client, it drops it).
        /// Enter stops the service.
        /// </summary>
        [Fact]
        public void Started_RefusesWithoutLicence_AndItsForwarderConsumesTheQueues()
        {
            // A fresh token per run keeps messages left over from earlier runs from matching.
            string token = "E1-" + Guid.NewGuid().ToString("N");
            QueueIdentity queues = ServiceQueues();
            using (var writer = new QueueWriter(queues.GetPath(QueueType.Data)))
                writer.SendMessage(new DataMessage { Payload = new CloudDataQualityMessage { Details = token }, Operation = OperationType.Insert });
            using (var writer = new QueueWriter(queues.GetPath(QueueType.Control)))
                writer.SendMessage(LocalCommandMessage.Create(new PingCommand { Message = token }));

            using (var registry = new ChildRegistry())
            {
                // A free port keeps this service's diagnostics server from colliding with one
                // already listening.
                registry.Set(ChildRegistry.ProductKey, "CloudAgentDiagnosticPort", CloudPrograms.FreePort());
                using (var run = CloudPrograms.Start(CloudPrograms.Service, registry, "-c", "-log", "d"))
                {
                    run.WaitForOutput("Cloud Agent: Listening on message queue.", Patience);
                    // Gives the forwarder time to consume what was queued before Enter stops the
                    // service.
                    System.Threading.Thread.Sleep(2000); // the forwarder reads what waits at once
                    run.PressEnter();
                    run.WaitForExit(Patience);

                    Assert.Equal(0, run.ExitCode);
                    Assert.Contains("Running out of process license check: Cloud.Agent.Pme.DataUtility.exe check", run.Output);
                    Assert.Contains("License check command encountered an error: System.InvalidOperationException: Licensing information cannot be accessed from a 64bit process.", run.Output);
                    Assert.Contains("Cloud agent license is not available.", run.Output);
                    Assert.Contains("Agent cannot execute.", run.Output);
                    Assert.Contains("Service stopped.", run.Output);
                    Assert.DoesNotContain("Could not process a message", run.Output);
                }
                Assert.Null(registry.Get(ChildRegistry.AgentKey, "RegistrationData"));
            }

            // Draining here also empties both queues, so no test that follows finds these
            // messages.
            Assert.DoesNotContain(Drain(queues.GetPath(QueueType.Data)),
                body => ((body as DataMessage)?.Payload as CloudDataQualityMessage)?.Details == token);
            Assert.DoesNotContain(Drain(queues.GetPath(QueueType.Control)),
                body => ((body as LocalCommandMessage)?.Payload as string)?.Contains(token) == true);
        }

        /// <summary>
        /// The data utility's cloud commands go to the service's control queue as one local command message each.
        /// </summary>
        [Fact]
        public void DataUtilityCloudCommands_ReachTheServicesControlQueue()
        {
            string token = "E1-" + Guid.NewGuid().ToString("N");
            string control = ServiceQueues().GetPath(QueueType.Control);
            // Empties the queue first so that only the two commands sent below are counted.
            Drain(control);
            using (var registry = new ChildRegistry())
            {
                using (var run = CloudPrograms.Run(CloudPrograms.DataUtility, registry, "ping", token))
                    Assert.Equal((int)DataUtilityResult.Success, run.ExitCode);
                using (var run = CloudPrograms.Run(CloudPrograms.DataUtility, registry, "bulk", "TimeSeries", "kW@" + token))
                {
                    Assert.Equal((int)DataUtilityResult.Success, run.ExitCode);
                    Assert.Contains("Requesting TimeSeries for [kW@" + token + "]", run.Output);
                }
            }

            // The cast throws if anything other than a LocalCommandMessage reaches the queue
            // meanwhile.
            string[] commands = Drain(control).Select(body => (string)((LocalCommandMessage)body).Payload).ToArray();
            Assert.Equal(2, commands.Length);
            // The utility runs one after the other, so ping is expected first and bulk second.
            Assert.Contains("\"Ping\"", commands[0]);
            Assert.Contains(token, commands[0]);
            Assert.Contains("\"BulkData\"", commands[1]);
            Assert.Contains("kW@" + token, commands[1]);
        }

        /// <summary>
        /// The data utility's "diag" reads the running service's diagnostics server (at the registry's port).
        /// The service is started with the setting DelayedStart, so that its first cycle (and the forwarder's reading of
        /// the queues) waits the 60 s interval: once this Mono process has opened the queues, MessageQueue.Exists holds
        /// for them and the "Message Queues" table calls MSMQ's native MQMgmtGetInfo (mqrt.dll), which Mono lacks.
        /// </summary>
        [Fact]
        public void Running_ServesDiagnostics_ThatDiagReads()
        {
            string siteKey = Guid.NewGuid().ToString();
            string delayed = "CloudAgent.Pme.Service.DelayedStart.exe";
            string folder = CloudPrograms.Folder;
            // The service runs under a second name so that a config of its own can carry
            // DelayedStart while the shared service config stays untouched; the finally block
            // deletes both copies.
            File.Copy(Path.Combine(folder, CloudPrograms.Service), Path.Combine(folder, delayed), true);
            // The setting goes in by text replacement, so it depends on the config holding the
            // literal "<appSettings>" tag; without it nothing is added and the service starts its
            // first cycle at once.
            File.WriteAllText(Path.Combine(folder, delayed + ".config"),
                File.ReadAllText(Path.Combine(folder, CloudPrograms.Service + ".config"))
                    .Replace("<appSettings>", "<appSettings><add key=\"DelayedStart\" value=\"true\" />"));
            try
            {
                using (var registry = new ChildRegistry())
                {
                    registry.Set(ChildRegistry.ProductKey, "CloudAgentDiagnosticPort", CloudPrograms.FreePort());
                    registry.Set(ChildRegistry.AgentKey, "SiteIdentifier", new PmeSiteIdentifier(new Guid(siteKey)).Value);
                    using (var service = CloudPrograms.Start(delayed, registry, "-c"))
                    {
                        service.WaitForOutput("Cloud Agent Service is running.", Patience);
                        using (var diag = CloudPrograms.Run(CloudPrograms.DataUtility, registry, "diag"))
                        {
                            Assert.True((int)DataUtilityResult.Success == diag.ExitCode, diag.Output);
                            // The JSON array is taken from the first '[' on, so text written
                            // before it is skipped; with no '[' at all, IndexOf gives -1 and
                            // Substring throws.
                            var tables = JArray.Parse(diag.Output.Substring(diag.Output.IndexOf('[')));
                            Assert.Equal(new[] { "Agent Status", "Cloud Messages", "Message Queues", "Connection State" },
                                tables.Select(t => (string)t["GroupName"]));
                            // Each row is read as a name at index 0 and a value at index 1; a
                            // repeated name makes ToDictionary throw.
                            var status = tables[0]["Data"].ToDictionary(row => (string)row[0], row => (string)row[1]);
                            // The diagnostics show the bare Guid, not the URN stored in the
                            // registry.
                            Assert.Equal(siteKey, status["Site ID"]);
                            Assert.Equal("False", status["Allow Connection"]);
                        }

                        service.PressEnter();
                        service.WaitForExit(Patience);
                        Assert.Equal(0, service.ExitCode);
                    }
                }
            }
            finally
            {
                File.Delete(Path.Combine(folder, delayed));
                File.Delete(Path.Combine(folder, delayed + ".config"));
            }
        }

        /// <summary>
        /// diagnostics.json: the service writes it only once a cloud client runs, behind the licence, so this starts
        /// there: the service's DiagnosticFileWriter over the agent's diagnostic tables, at the registry's
        /// DiagnosticFilePath (set for the test and restored). It writes only when the tables change.
        /// </summary>
        [Fact]
        public void DiagnosticFileWriter_WritesTheTables_OnlyWhenTheyChange()
        {
            const string agentKey = @"SOFTWARE\ValreNex\Cloud Agent";
            string folder = Path.Combine(Path.GetTempPath(), "cloudagent-diag-" + Guid.NewGuid().ToString("N"));
            string file = Path.Combine(folder, "diagnostics.json");
            bool keyExisted;
            object previous;
            // Whether the key existed, and its previous value, are noted so the finally block can
            // put the machine registry back as it was.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(agentKey))
            {
                keyExisted = key != null;
                previous = key?.GetValue("DiagnosticFilePath");
            }

            var configuration = new AgentConfiguration();
            try
            {
                configuration.SetDiagnosticDataFilePath(file);
                CloudConnectionDiagnostics.Update(false, "E1 not connected");
                var writer = new DiagnosticFileWriter(() => new List<DiagnosticData>
                {
                    new CloudMessageDiagnosticSource().Read(),
                    new CloudAgentConnectionDiagnosticSource().Read()
                });

                writer.UpdateDiagnostics();
                var written = JObject.Parse(File.ReadAllText(file));
                Assert.NotNull((string)written["updateTimeUtc"]);
                Assert.Equal("E1 not connected", (string)written["diagnostics"][1]["Data"][0][1]);

                // With the tables unchanged, the next update must not write the file again.
                File.Delete(file);
                writer.UpdateDiagnostics();
                Assert.False(File.Exists(file));

                CloudConnectionDiagnostics.Update(true, "E1 connected");
                writer.UpdateDiagnostics();
                Assert.Equal("E1 connected", (string)JObject.Parse(File.ReadAllText(file))["diagnostics"][1]["Data"][0][1]);
            }
            finally
            {
                // Resets the static connection diagnostics to their default for later tests; the
                // collection keeps tests that share this state from running in parallel.
                CloudConnectionDiagnostics.Update(false, "Unknown");
                // The key did not exist before, so it is removed whole; false means no exception
                // if it is already gone.
                if (!keyExisted)
                    Registry.LocalMachine.DeleteSubKeyTree(agentKey, false);
                else
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(agentKey, true))
                    {
                        if (previous == null)
                            key.DeleteValue("DiagnosticFilePath", false);
                        else
                            key.SetValue("DiagnosticFilePath", previous);
                    }
                // The folder exists only if the writer created it.
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
        }

        /// <summary>The service's queues: this machine's, on the host its configuration names (LocalQueueHost).</summary>
        private static QueueIdentity ServiceQueues()
        {
            string host = System.Configuration.ConfigurationManager
                .OpenExeConfiguration(Path.Combine(CloudPrograms.Folder, CloudPrograms.Service))
                .AppSettings.Settings["LocalQueueHost"].Value;
            // Same component and host as the service, so the test reads and writes the very queues
            // the service uses.
            return new QueueIdentity(CloudDataForwarder.QueueIdentity.Component, host);
        }

        /// <summary>Takes every waiting message of a queue and gives their bodies (null for one that cannot be read).</summary>
        private static IList<object> Drain(string path)
        {
            var bodies = new List<object>();
            // The formatter must match the one the messages were sent with; otherwise reading Body
            // fails and Body() returns null.
            using (var queue = new MessageQueue(path) { Formatter = new BinaryMessageFormatter() })
            {
                while (true)
                {
                    try
                    {
                        // A receive that times out throws MessageQueueException, which ends the
                        // loop.
                        using (Message message = queue.Receive(TimeSpan.FromMilliseconds(300)))
                            bodies.Add(Body(message));
                    }
                    catch (MessageQueueException)
                    {
                        return bodies; // the receive timed out: the queue is empty
                    }
                }
            }
        }

        /// <summary>
        /// Returns null instead of throwing, so one unreadable message does not stop the drain.
        /// </summary>
        private static object Body(Message message)
        {
            try
            {
                return message.Body;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
