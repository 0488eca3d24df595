/*
 * Tests the cloud agent's registration, command handlers, settings and logging by calling the
 * classes that do the work past the licence check. Tests that touch the agent's registry key wrap
 * themselves in AgentRegistry, which saves the key, empties it, and puts it back on dispose.
 * Commands reach a CloudCommandDispatcher through RecordingCloudSender. It serializes one command
 * into a Command payload, parses it back, and queues everything the handlers send, so a test can
 * wait up to ten seconds for a given message. Tests that need fresh static state or their own
 * appSettings run a MarshalByRefObject probe inside a ProbeDomain and get back plain strings.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security;
using System.Text;
using System.Threading.Tasks;

using DraveDex.Cloud.Agent.Pme;
using DraveDex.Cloud.Agent.Pme.Commands;
using DraveDex.Cloud.Core;
using DraveDex.Cloud.Core.Commands;
using DraveDex.Cloud.Core.Configuration;
using DraveDex.Cloud.Core.Diagnostics;
using DraveDex.Cloud.Core.Models;
using DraveDex.Cloud.Core.Registration;
using DraveDex.Cloud.Core.Transport;

using IonDataApi;
using IonDataApi.Core.Bursts;
using IonDataApi.Core.IonQuantities;
using IonDataApi.Core.IonSources;
using IonDataApi.Core.Waveforms;

using Microsoft.Win32;

using Newtonsoft.Json.Linq;

using RegistrationEndpoint;

using ValreNex.Configuration;
using ValreNex.Messaging;
using ValreNex.Security.Cryptography;
using ValreNex.Security.Cryptography.SymmetricEncryption;
using ValreNex.SystemLog;

using Xunit;

namespace CloudAgent.Tests
{
    /// <summary>
    /// Behind the licence: the licence manager stand-in refuses, so each job starts at the class that does the
    /// work once the licence check has passed. The agent keeps its state under HKLM\SOFTWARE\ValreNex\Cloud Agent
    /// (Mono's registry), which each test saves first and puts back after.
    /// </summary>
    [Collection(CloudStaticCollection.Name)]
    public class AgentBehindLicenceTests
    {
        /// <summary>
        /// Fixed UTC instant used for burst and waveform trigger times and point timestamps, so the
        /// formatted trigger time in the burst message can be compared exactly.
        /// </summary>
        private static readonly DateTime T0 = new DateTime(2024, 5, 1, 10, 0, 0, DateTimeKind.Utc);

        /// <summary>The registration manager's own steps, which RegisterAgentAsync takes once the site is licensed.</summary>
        private sealed class SteppedRegistrationManager : PmeRegistrationManager
        {
            /// <summary>
            /// Each wrapper calls one protected step of the base class, so the test can run the
            /// steps after the licence gate in order. Site() must run first, because Payload()
            /// takes the identifier it returns.
            /// </summary>
            public SiteIdentifier Site() => InitializeSiteIdentifier();
            public RegistrationPayload Payload(SiteIdentifier site) => GetRegistrationPayload(site);
            public void Save(SecureString connectionString) => SaveConnectionString(connectionString);
        }

        /// <summary>
        /// Order matters here: the registry is emptied before the server starts, and on leaving,
        /// the server is disposed before the key is restored.
        /// </summary>
        [Fact]
        public async Task Registration_behind_the_licence_stores_the_connection_string_encrypted()
        {
            using (AgentRegistry.Cleared())
            using (var endpoint = new RegistrationServer())
            {
                // The log is cleared after the settings are applied, so the Contains check below
                // sees only messages from this test's gated call.
                var log = CloudTestHost.EnsureLog();
                CloudTestHost.UseSettings();
                log.Clear();
                var configuration = new AgentConfiguration();
                configuration.SetPmeDataUploadEnabled(true);
                AgentRegistry.Set("RegistrationEndpoint", endpoint.Address);
                var manager = new SteppedRegistrationManager();

                // The gate: no registration data (the licence refuses), so nothing is posted.
                await manager.RegisterAgentAsync();
                // Not licensed and no request on the endpoint shows the gated call stopped before
                // posting anything.
                Assert.False(manager.IsLicensed);
                Assert.Empty(endpoint.Requests);
                Assert.True(log.Contains("Required registration data is not available. Cannot register the agent."));

                // Behind it: the GUID site URN kept in the registry, the payload, the endpoint's answer, the stored string.
                var site = manager.Site();
                // Site() keeps its identifier where AgentConfiguration reads it, so equal values
                // show it reached the registry.
                Assert.Equal(site.Value, configuration.SiteIdentifier.Value);
                Assert.Equal(("PME", PmeSiteIdentifier.PmeOrgUnit), (site.ProductClass, site.OrgUnit));
                var helper = new RegistrationHelper(endpoint.Address);
                // The helper posts the payload to the local server. The server answers with a
                // connection string built from the site value, which the helper exposes as
                // ConnectionString.
                Assert.Equal(RegistrationResult.Success, await helper.RegisterAsync(manager.Payload(site)));
                // Save is the step that writes the string encrypted under the agent key; the
                // checks below read it back from there.
                manager.Save(helper.ConnectionString);

                // Single also proves that only the helper's request reached the endpoint, since
                // the gated call posted none.
                var posted = JObject.Parse(endpoint.Requests.Single());
                Assert.Equal((site.Value, "PME Cloud Agent"), ((string)posted["SiteId"], (string)posted["DeviceType"]));
                var expected = RegistrationServer.ConnectionStringFor(site.Value);
                var stored = new ProductRegistry().GetRegistryValue<byte[]>("Cloud Agent", "DspConnectionString", null);
                // The stored bytes are decoded both as UTF-8 and as UTF-16, so the plain string
                // must appear in neither encoding.
                Assert.DoesNotContain(expected, Encoding.UTF8.GetString(stored) + Encoding.Unicode.GetString(stored));
                // Decrypting with the "Other" key name gives back the exact string the server
                // issued.
                Assert.Equal(expected, CryptoProvider.DecryptAsSecureString(stored, "Other").SecureStringToString());
                Assert.True(manager.IsSiteRegistered);
                // AgentConfiguration reads the same value back decrypted, so readers of the
                // configuration see the plain string.
                Assert.Equal(expected, configuration.ConnectionString);
            }
        }

        /// <summary>
        /// Runs in a domain whose configuration names the queue host (LocalQueueHost=localhost, as the programs' do):
        /// the forwarder listens on the control queue, and the service's part hands what arrives to a dispatcher.
        /// </summary>
        public sealed class LocalCommandProbe : MarshalByRefObject
        {
            /// <summary>
            /// Any exception becomes the single returned element, so a failure inside the other
            /// domain appears as text in the test's assertion instead of breaking the call across
            /// domains.
            /// </summary>
            public string[] Run()
            {
                try
                {
                    return Dispatch();
                }
                catch (Exception e)
                {
                    return new[] { e.ToString() };
                }
            }

            private static string[] Dispatch()
            {
                // Settings and messaging are set up in this domain first, because the forwarder
                // and the messenger below depend on them.
                CloudTestHost.UseSettings();
                PmeBridge.InitializeMessaging();
                var sender = new RecordingCloudSender();
                // The log file is created before the dispatcher, so the ping handler's log line is
                // written to this file and WaitFor can find it.
                using (var systemLog = new SystemLogFile())
                using (var dispatcher = new CloudCommandDispatcher(sender, new CloudCommandParser()))
                using (var forwarder = new CloudDataForwarder())
                {
                    // Handlers are added before the forwarder starts, so a command that arrives at
                    // once already has a handler.
                    dispatcher.AddHandlers(new ImmediateDataCommandHandler(), new PingCommandHandler());
                    string user = null;
                    // Records the sender's user name and hands the commands to the dispatcher
                    // under the source name "Local Request", with an empty list of unknown
                    // commands.
                    forwarder.LocalCommandReceived += (s, e) =>
                    {
                        // PmeAgentService.LocalCommandReceived: the commands go to the client's dispatcher as a local request.
                        user = e.UserName;
                        dispatcher.Dispatch(new CommandSet("Local Request", e.Commands, new List<UnknownCommand>()));
                    };
                    forwarder.Start();

                    var immediate = new ImmediateDataCommand();
                    // The ping message embeds the other command's correlation id, so the log line
                    // WaitFor looks for is unique to this run.
                    var ping = new PingCommand { Message = "HELLO-" + immediate.CorrelationId };
                    // The messenger is disposed right after it sends both commands in one call.
                    using (var messenger = new CloudCommandMessenger()) // what the data utility sends with
                        messenger.SendCommands(immediate, ping);

                    // Each NextResponse consumes the messages it skips. The immediate-data
                    // response is therefore taken first, and the ping response is looked for among
                    // what follows.
                    var answer = sender.NextResponse(r => r.CorrelationId == immediate.CorrelationId);
                    var pinged = sender.NextResponse(r => r.CorrelationId == ping.CorrelationId);
                    systemLog.WaitFor("Received ping command. Message: " + ping.Message);
                    // The user name is turned into "same user" when it matches the current user,
                    // so the expected array does not depend on who runs the tests.
                    return new[] { answer.Name, answer.Status, answer.Details, pinged.Name, pinged.Status, user == ExtensionMethods.GetUserName() ? "same user" : user };
                }
            }
        }

        [Fact]
        public void Local_command_on_the_control_queue_reaches_the_dispatcher()
        {
            // The domain's configuration names localhost as the queue host, which the forwarder
            // and the messenger need in order to meet on the control queue.
            using (var domain = new ProbeDomain(("LocalQueueHost", "localhost")))
            {
                var result = domain.Create<LocalCommandProbe>().Run();

                // Locally, immediate data answers ERROR with "Not supported" while the ping is
                // answered OK, and the forwarder reports the test's own user.
                Assert.Equal(new[] { "ImmediateData", "ERROR", "Not supported", "Ping", "OK", "same user" }, result);
            }
        }

        [Fact]
        public void Tag_list_is_written_to_tags_json_and_bulk_data_is_read_from_the_data_store()
        {
            // The finally block runs before the folder and the registry key are disposed, so
            // DataStore is emptied even when an assertion fails.
            using (AgentRegistry.Cleared())
            using (var folder = new TempFolder())
            try
            {
                CloudTestHost.UseSettings();
                // The tags file sits in a CloudAgent subfolder that does not exist yet; TempFolder
                // creates only the top folder.
                var tagsFile = Path.Combine(folder.Path, "CloudAgent", "tags.json");
                new AgentConfiguration().SetExtractItemFilePath(tagsFile);
                // The store is filled under its SyncRoot lock, and cleared first so entries from
                // other tests cannot appear in the bulk answers.
                lock (DataStore.SyncRoot)
                {
                    DataStore.Clear();
                    // One burst from Site.Meter with a single "Vln a" series of two points, 230.5
                    // and 231, one second apart from T0.
                    DataStore.Bursts.Add(new Burst
                    {
                        Id = 7, Source = new IonSource { SourceId = 1, SystemName = "Site.Meter" }, TriggerTimeUtc = T0,
                        Series = { new BurstSeries { Quantity = new IonQuantity { Id = 2, SystemName = "Vln a" },
                            DataPoints = { new BurstDataPoint { TimestampUtc = T0, Value = 230.5 }, new BurstDataPoint { TimestampUtc = T0.AddSeconds(1), Value = 231 } } } }
                    });
                    // One waveform of two samples at 3840 Hz; the samples come back as floats in
                    // the message.
                    DataStore.Waveforms.Add(new BasicWaveform
                    {
                        Source = "Site.Meter", Measurement = "V1 Waveform", TriggerTimeUtc = T0, TimeOfFirstPointUtc = T0,
                        SamplingFrequency = 3840, Samples = { 0, 1.5 }
                    });
                }

                var sender = new RecordingCloudSender();
                using (var dispatcher = new CloudCommandDispatcher(sender, new CloudCommandParser()))
                {
                    dispatcher.AddHandlers(new UpdateTagListCommandHandler(), new BulkDataCommandHandler());

                    // Tag keys have the form "measurement@source", and the handler splits each key
                    // into its two halves.
                    var tagList = new UpdateTagListCommand { TagKeys = { "Vln a@Site.Meter", "Burst RMS Data@Site.Meter" } };
                    sender.Dispatch(dispatcher, tagList);
                    var updated = sender.NextResponse(r => r.CorrelationId == tagList.CorrelationId);
                    // TagCount is reported as the string "2", one for each key sent.
                    Assert.Equal(("OK", "2"), (updated.Status, updated.Properties["TagCount"]));
                    var written = JArray.Parse(File.ReadAllText(tagsFile));
                    // The file is a JSON array in the order the keys were sent; its first entry
                    // holds Source "Site.Meter" and Measurement "Vln a".
                    Assert.Equal(new[] { "Vln a@Site.Meter", "Burst RMS Data@Site.Meter" }, written.Select(t => (string)t["Key"]));
                    Assert.Equal(("Site.Meter", "Vln a"), ((string)written[0]["Source"], (string)written[0]["Measurement"]));

                    // Three requests: two are served from the data store, and Harmonics has no
                    // bulk reader.
                    var bulk = new BulkDataCommand
                    {
                        Requests =
                        {
                            Request("Burst RMS Data@Site.Meter", "BurstRms"),
                            Request("V1 Waveform@Site.Meter", "Waveform"),
                            Request("Vln a@Site.Meter", "Harmonics")
                        }
                    };
                    sender.Dispatch(dispatcher, bulk);

                    // Next takes strictly the next message, so the expected order is the burst
                    // message, then the waveform message, then the two responses.
                    var bursts = sender.Next<CloudBurstRmsMessage>();
                    Assert.Equal((bulk.CorrelationId, "BulkDataRequest"), (bursts.CorrelationId, bursts.TriggerAction));
                    var burst = Assert.Single(bursts.Payload);
                    Assert.Equal(("Vln a@Site.Meter", T0.FormatTimestamp()), (burst.Tag, burst.TriggerTime));
                    Assert.Equal(new object[] { 230.5, 231d }, burst.Readings.Select(r => r.Value));
                    var waveform = Assert.Single(sender.Next<CloudWaveformMessage>().Payload);
                    Assert.Equal(("V1 Waveform@Site.Meter", 3840d), (waveform.Tag, waveform.SamplingFrequency));
                    Assert.Equal(new[] { 0f, 1.5f }, waveform.Samples);
                    // Both responses carry the bulk command's correlation id: first NOTSUPPORTED
                    // for the Harmonics request, then OK for the command as a whole.
                    var notSupported = sender.NextResponse(r => r.CorrelationId == bulk.CorrelationId);
                    Assert.Equal(("NOTSUPPORTED", "Bulk data is not supported for Harmonics."), (notSupported.Status, notSupported.Details));
                    Assert.Equal("OK", sender.NextResponse(r => r.CorrelationId == bulk.CorrelationId).Status);

                    // Events, time series and source settings are read from ION_Data through SqlConnection: no database here.
                    var events = new BulkDataCommand { Requests = { Request("Device Event Log@Site.Meter", "Event") } };
                    sender.Dispatch(dispatcher, events);
                    // Event data is read through a SqlConnection. With no ION_Data connection
                    // string configured, the whole command answers ERROR with that reason.
                    var refused = sender.NextResponse(r => r.CorrelationId == events.CorrelationId);
                    Assert.Equal(("ERROR", "Could not process command BulkData: No connection string is configured for 'ION_Data'."),
                        (refused.Status, refused.Details));
                }
            }
            finally
            {
                DataStore.Clear();
            }
        }

        [Fact]
        public void System_discovery_reads_the_site_then_stops_at_the_product_database()
        {
            using (AgentRegistry.Cleared())
            {
                CloudTestHost.UseSettings();
                // A new site identifier is stored, so discovery gets past reading the site and
                // fails only at the database.
                new AgentConfiguration().SetSiteIdentifier(new PmeSiteIdentifier(Guid.NewGuid()));

                // What SiteInformationGenerator gathers before it opens the database: the installation's facts.
                var facts = new Dictionary<string, string>();
                // Add fills the dictionary with the host name, the runtime version and the
                // operating system string, which are checked against the same values read here.
                new InstallationInformation().Add(facts);
                Assert.Equal(Dns.GetHostName(), facts["HostName"]);
                Assert.Equal(Environment.Version.ToString(), facts["Framework"]);
                Assert.Contains(Environment.OSVersion.VersionString, facts["OS"]);

                // Then it reads the data source signature from ApplicationModules through SqlConnection: not configured here.
                var sender = new RecordingCloudSender();
                using (var dispatcher = new CloudCommandDispatcher(sender, new CloudCommandParser()))
                {
                    dispatcher.AddHandlers(new SystemDiscoveryCommandHandler());
                    var discovery = new SystemDiscoveryCommand();
                    sender.Dispatch(dispatcher, discovery);

                    var answer = sender.NextResponse(r => r.CorrelationId == discovery.CorrelationId);
                    // The data source signature needs ApplicationModules, which has no connection
                    // string here, so the command answers ERROR.
                    Assert.Equal(("ERROR", "Could not process command SystemDiscovery: No connection string is configured for 'ApplicationModules'."),
                        (answer.Status, answer.Details));
                    // The answer is sent without any SiteInformation message, since discovery
                    // stops before building one.
                    Assert.Empty(sender.Messages.OfType<SiteInformation>());
                }
            }
        }

        [Fact]
        public void Diagnostics_request_uploads_the_message_statistics_until_they_are_reset()
        {
            CloudTestHost.UseSettings();
            // The diagnostic is a shared instance, so it is reset first; otherwise counts left by
            // other tests would show in the upload.
            CloudMessageDiagnostic.Instance.Reset();
            // Records exactly one Telemetry send, so the uploaded statistics have one entry to
            // show.
            CloudMessageDiagnostic.Instance.Sent("Telemetry", T0, 120);
            var sender = new RecordingCloudSender();
            using (var dispatcher = new CloudCommandDispatcher(sender, new CloudCommandParser()))
            {
                dispatcher.AddHandlers(new DiagnosticRequestCommandHandler(), new DiagnosticResetCommandHandler());
                var request = new DiagnosticsRequestCommand { Targets = { "MessageStatistics" } };
                sender.Dispatch(dispatcher, request);
                Assert.Equal("OK", sender.NextResponse(r => r.CorrelationId == request.CorrelationId).Status);
                // A successful request uploads one file named Diagnostics.json, whose JSON text
                // names the recorded message type.
                var upload = Assert.Single(sender.Uploads);
                Assert.Equal("Diagnostics.json", upload.Key);
                Assert.Contains("Telemetry", upload.Value);

                var reset = new DiagnosticsResetCommand { Targets = { "MessageStatistics" } };
                sender.Dispatch(dispatcher, reset);
                Assert.Equal("OK", sender.NextResponse(r => r.CorrelationId == reset.CorrelationId).Status);
                var again = new DiagnosticsRequestCommand { Targets = { "MessageStatistics" } };
                sender.Dispatch(dispatcher, again);
                // Only waits for the answer, so the upload count below is read after the handler
                // has finished.
                sender.NextResponse(r => r.CorrelationId == again.CorrelationId);
                // Still one upload: after the reset, the second request leaves nothing new in
                // Uploads.
                Assert.Single(sender.Uploads);
            }
        }

        [Fact]
        public void Agent_configuration_commands_keep_tokens_encrypted_in_the_registry()
        {
            using (AgentRegistry.Cleared())
            {
                CloudTestHost.EnsureLog();
                // The agent's own settings class is installed so that updates land in the
                // registry. The finally block puts the test settings back even if an assertion
                // fails.
                CloudAgentSettings.Initialize(new PmeCloudAgentSettings());
                try
                {
                    var sender = new RecordingCloudSender();
                    using (var dispatcher = new CloudCommandDispatcher(sender, new CloudCommandParser()))
                    {
                        dispatcher.AddHandlers(new UpdateAgentConfigurationCommandHandler(), new ReadAgentConfigurationCommandHandler());
                        var update = new UpdateAgentConfigurationCommand
                        {
                            Settings = { ["MessageLimit"] = "5" },
                            Addresses = { ["Hub"] = "https://hub.example" },
                            Tokens = { ["HubKey"] = "s3cret-token" }
                        };
                        sender.Dispatch(dispatcher, update);
                        Assert.Equal("OK", sender.NextResponse(r => r.CorrelationId == update.CorrelationId).Status);

                        var registry = new ProductRegistry();
                        // Plain settings are kept as strings under the Settings subkey.
                        Assert.Equal("5", registry.GetRegistryValue<string>(@"Cloud Agent\Settings", "MessageLimit", null));
                        // Tokens are kept as bytes under the Tokens subkey; the next two lines
                        // show the value is encrypted and can be decrypted back.
                        var token = registry.GetRegistryValue<byte[]>(@"Cloud Agent\Tokens", "HubKey", null);
                        Assert.DoesNotContain("s3cret-token", Encoding.UTF8.GetString(token) + Encoding.Unicode.GetString(token));
                        Assert.Equal("s3cret-token", CryptoProvider.DecryptAsSecureString(token, "Other").SecureStringToString());

                        var read = new ReadAgentConfigurationCommand();
                        sender.Dispatch(dispatcher, read);
                        var answer = Assert.IsType<ReadAgentConfigurationResponse>(sender.NextResponse(r => r.CorrelationId == read.CorrelationId));
                        Assert.Equal(("5", "https://hub.example"), (answer.Settings["MessageLimit"], answer.Addresses["Hub"]));
                        // The read answer lists token names only, never their values.
                        Assert.Equal(new[] { "HubKey" }, answer.Tokens);
                    }
                }
                finally
                {
                    CloudTestHost.UseSettings();
                }
            }
        }

        /// <summary>
        /// Builds a bulk request for one tag and content type over a two-hour window that contains
        /// T0, so the burst and the waveform fall inside it.
        /// </summary>
        private static BulkDataRequest Request(string tag, string contentType)
        {
            return new BulkDataRequest { Tag = tag, ContentType = contentType, StartTime = "2024-05-01T09:00:00", EndTime = "2024-05-01T11:00:00" };
        }
    }

    /// <summary>
    /// PmeCloudAgentSettings reads the registry, then the program's appSettings; CloudLog, connected by PmeBridge,
    /// writes to the system log stand-in. Run in an application domain of its own: PmeBridge connects once per domain,
    /// and the domain gets a configuration file with the appSettings (and LogFolder) the test gives it.
    /// </summary>
    [Collection(CloudStaticCollection.Name)]
    public class AgentSettingsAndLogTests
    {
        /// <summary>
        /// Runs inside a ProbeDomain and returns the requested setting values in order, followed by
        /// the text of the log file the probe writes.
        /// </summary>
        public sealed class SettingsAndLogProbe : MarshalByRefObject
        {
            public string[] Run(params string[] settingNames)
            {
                var settings = new PmeCloudAgentSettings();
                var values = settingNames.Select(settings.GetValue).ToList();

                // The logger is set to write a file named after the probe, with a Debug threshold
                // so the verbose entry is kept. It must be initialized before ConnectSystemLog
                // links CloudLog to it.
                ValreNex.SystemLog.Logger.Initialize("Cloud Agent Probe", null, ValreNex.SystemLog.Logger.LoggingMode.ApplicationLogfile);
                ValreNex.SystemLog.Logger.SetThreshold(LogPriority.Debug);
                PmeBridge.ConnectSystemLog();
                CloudLog.WriteWarning("Probe Target", "CloudLog reaches the system log.");
                CloudLog.WriteVerbose("Probe Target", "A verbose entry.");
                // LogFolder comes from the domain's appSettings, which ProbeDomain points at its
                // temporary folder.
                values.Add(File.ReadAllText(Path.Combine(ValreNex.SystemLog.Logger.LogFolder, "Cloud Agent Probe.log")));
                return values.ToArray();
            }
        }

        [Fact]
        public void Settings_come_from_the_registry_then_appSettings_and_CloudLog_reaches_the_system_log()
        {
            using (AgentRegistry.Cleared())
            {
                // ProbeBoth is also given in appSettings below, so the result shows the registry
                // value wins.
                new PmeCloudAgentSettings().SetValue("ProbeBoth", "from-registry");
                // Flushed so the other domain reads the value from the registry's files.
                AgentRegistry.Flush(@"Cloud Agent\Settings");
                using (var domain = new ProbeDomain(("ProbeBoth", "from-app-config"), ("ProbeAppOnly", "app-only")))
                {
                    var result = domain.Create<SettingsAndLogProbe>().Run("ProbeBoth", "ProbeAppOnly", "ProbeNowhere");

                    // A name found in neither place gives null.
                    Assert.Equal(new[] { "from-registry", "app-only", null }, result.Take(3));
                    // A CloudLog warning becomes a WarningEvent line, and a verbose entry becomes
                    // a DiagnosticEvent line.
                    Assert.Contains("WarningEvent [Application] Probe Target: CloudLog reaches the system log.", result[3]);
                    Assert.Contains("DiagnosticEvent [Application] Probe Target: A verbose entry.", result[3]);
                }
            }
        }
    }

    /// <summary>
    /// An application domain of the test's folder whose configuration file holds the given appSettings, with LogFolder
    /// (the system log stand-in's folder) a temporary folder: its statics (CloudLog, PmeBridge, the agent's queue
    /// identity, the system log) start afresh.
    /// </summary>
    internal sealed class ProbeDomain : IDisposable
    {
        /// <summary>
        /// Holds the generated configuration file and serves as the domain's LogFolder; it is
        /// deleted only after the domain is unloaded.
        /// </summary>
        private readonly TempFolder _folder = new TempFolder();
        private readonly AppDomain _domain;

        /// <summary>
        /// Writes a configuration file of the form configuration/appSettings/add(key, value), with
        /// LogFolder appended after the given pairs.
        /// </summary>
        public ProbeDomain(params (string Key, string Value)[] appSettings)
        {
            var config = Path.Combine(_folder.Path, "probe.config");
            var settings = appSettings.Concat(new[] { ("LogFolder", _folder.Path) })
                .Select(s => new System.Xml.Linq.XElement("add", new System.Xml.Linq.XAttribute("key", s.Item1), new System.Xml.Linq.XAttribute("value", s.Item2)));
            new System.Xml.Linq.XElement("configuration", new System.Xml.Linq.XElement("appSettings", settings)).Save(config);
            // The name is unique to this instance. The domain shares the test's base directory so
            // it can load the test assembly and its references.
            _domain = AppDomain.CreateDomain("Cloud agent probe " + Guid.NewGuid().ToString("N"), null,
                new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
        }

        public T Create<T>() where T : MarshalByRefObject
        {
            // Returns a proxy, so calls on it run inside the other domain; arguments and results
            // cross as serialized values.
            return (T)_domain.CreateInstanceAndUnwrap(typeof(T).Assembly.FullName, typeof(T).FullName);
        }

        public void Dispose()
        {
            // The domain is unloaded before its folder is deleted.
            AppDomain.Unload(_domain);
            _folder.Dispose();
        }
    }

    /// <summary>
    /// The cloud agent's registry key (HKLM\SOFTWARE\ValreNex\Cloud Agent): saved whole when a test begins, emptied,
    /// and put back as it was when the test ends.
    /// </summary>
    internal sealed class AgentRegistry : IDisposable
    {
        public const string KeyPath = @"SOFTWARE\ValreNex\Cloud Agent";

        /// <summary>
        /// Null when the key did not exist at the start, so Dispose then leaves it absent.
        /// </summary>
        private readonly Node _saved;

        /// <summary>
        /// A saved copy of one key: each value as its name, data and kind, and each subkey as a
        /// nested node.
        /// </summary>
        private sealed class Node
        {
            public readonly List<Tuple<string, object, RegistryValueKind>> Values = new List<Tuple<string, object, RegistryValueKind>>();
            public readonly Dictionary<string, Node> Keys = new Dictionary<string, Node>();
        }

        /// <summary>
        /// Saves the whole tree first, then deletes it, so each test starts from an empty agent
        /// key.
        /// </summary>
        private AgentRegistry()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(KeyPath))
                _saved = key == null ? null : Save(key);
            Delete();
        }

        public static AgentRegistry Cleared() => new AgentRegistry();

        public static void Set(string name, string value) => new ProductRegistry().SetValue("Cloud Agent", name, value, true);

        /// <summary>Writes a key to the registry's files now (for a reader in another application domain).</summary>
        public static void Flush(string subkey)
        {
            // Opened writable; if the key is missing, nothing happens.
            using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\ValreNex\" + subkey, true))
                key?.Flush();
        }

        /// <summary>
        /// Deletes whatever the test wrote, then rebuilds the saved tree, so values the test added
        /// do not survive the restore.
        /// </summary>
        public void Dispose()
        {
            Delete();
            if (_saved != null)
            {
                using (var key = Registry.LocalMachine.CreateSubKey(KeyPath))
                    Restore(key, _saved);
            }
        }

        private static void Delete()
        {
            // Checks that the key exists, because DeleteSubKeyTree throws when the key is missing.
            using (var key = Registry.LocalMachine.OpenSubKey(KeyPath))
            {
                if (key == null)
                    return;
            }
            Registry.LocalMachine.DeleteSubKeyTree(KeyPath);
        }

        private static Node Save(RegistryKey key)
        {
            var node = new Node();
            foreach (var name in key.GetValueNames())
                node.Values.Add(Tuple.Create(name, key.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames), key.GetValueKind(name)));
            foreach (var name in key.GetSubKeyNames())
            {
                using (var sub = key.OpenSubKey(name))
                    node.Keys[name] = Save(sub);
            }
            return node;
        }

        /// <summary>
        /// Rebuilds the tree recursively, writing each value with its original kind and creating
        /// subkeys as needed.
        /// </summary>
        private static void Restore(RegistryKey key, Node node)
        {
            foreach (var value in node.Values)
                key.SetValue(value.Item1, value.Item2, value.Item3);
            foreach (var sub in node.Keys)
            {
                using (var child = key.CreateSubKey(sub.Key))
                    Restore(child, sub.Value);
            }
        }
    }

    /// <summary>The system log stand-in writing to a log file of its own (in the program's folder) for one test.</summary>
    internal sealed class SystemLogFile : IDisposable
    {
        /// <summary>
        /// A name unique to each instance, so every test writes its own log file.
        /// </summary>
        private readonly string _name = "Cloud Agent Tests " + Guid.NewGuid().ToString("N");

        public SystemLogFile()
        {
            ValreNex.SystemLog.Logger.Initialize(_name, null, ValreNex.SystemLog.Logger.LoggingMode.ApplicationLogfile);
            ValreNex.SystemLog.Logger.SetThreshold(LogPriority.Debug);
        }

        public string Path => System.IO.Path.Combine(ValreNex.SystemLog.Logger.LogFolder, _name + ".log");

        public string Text
        {
            get
            {
                // Returns empty text while the file is missing or cannot be read, so WaitFor
                // simply tries again.
                try
                {
                    return File.Exists(Path) ? File.ReadAllText(Path) : string.Empty;
                }
                catch (IOException)
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Polls every 50 ms for up to ten seconds. On timeout the assertion message includes the
        /// log text read so far.
        /// </summary>
        public void WaitFor(string text)
        {
            var until = DateTime.UtcNow.AddSeconds(10);
            while (!Text.Contains(text))
            {
                Assert.True(DateTime.UtcNow < until, $"The system log did not say \"{text}\":\n{Text}");
                System.Threading.Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            // The logger is reset before the file is deleted.
            ValreNex.SystemLog.Logger.Reset();
            File.Delete(Path);
        }
    }

    internal sealed class TempFolder : IDisposable
    {
        /// <summary>
        /// The folder is created when the object is built, under the system temp path with a unique
        /// name.
        /// </summary>
        public string Path { get; } = Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "cloudagent-" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose()
        {
            try
            {
                // An IOException during deletion is ignored, so cleanup never fails a test.
                Directory.Delete(Path, true);
            }
            catch (IOException)
            {
            }
        }
    }

    /// <summary>The client's part for a dispatcher: keeps what the handlers and the dispatcher send or upload.</summary>
    internal sealed class RecordingCloudSender : ICloudDataSender
    {
        /// <summary>
        /// _sent is consumed by Next and NextResponse, while _messages keeps every message for
        /// inspection through Messages.
        /// </summary>
        private readonly BlockingCollection<CloudAgentMessage> _sent = new BlockingCollection<CloudAgentMessage>();
        private readonly List<CloudAgentMessage> _messages = new List<CloudAgentMessage>();
        private readonly ConcurrentQueue<KeyValuePair<string, string>> _uploads = new ConcurrentQueue<KeyValuePair<string, string>>();

        public IList<CloudAgentMessage> Messages
        {
            // Returns a copy taken under the lock, so callers can enumerate it while handlers keep
            // sending.
            get { lock (_messages) return _messages.ToList(); }
        }

        public IList<KeyValuePair<string, string>> Uploads => _uploads.ToList();

        /// <summary>
        /// Each message goes into both stores, so it stays visible in Messages after it has been
        /// taken from the queue.
        /// </summary>
        public void Send(CloudAgentMessage message)
        {
            lock (_messages) _messages.Add(message);
            _sent.Add(message);
        }

        public void Upload(CloudAgentMessage message) => throw new NotSupportedException();
        public void Upload(string fileName, string content) => _uploads.Enqueue(new KeyValuePair<string, string>(fileName, content));
        /// <summary>
        /// Fixed values: no test here reads the sender's statistics.
        /// </summary>
        public DateTime LastSendTime => DateTime.MinValue;
        public DateTime LastConfirmTime => DateTime.MinValue;
        public long MessagesSent => 0;
        public long MessagesConfirmed => 0;

        /// <summary>Sends one command to the dispatcher as the cloud does: a Command message with it alone.</summary>
        public void Dispatch(CloudCommandDispatcher dispatcher, CloudCommand command)
        {
            // The command is serialized as the cloud would send it and parsed back through the
            // real parser, so handlers receive what parsing produces. The source is "Cloud
            // Services".
            var payload = new JObject { ["content-type"] = "Command", ["commands"] = new JArray(JObject.FromObject(command)) };
            dispatcher.Dispatch(new CommandSet("Cloud Services", CloudCommandParser.ParseMessagePayload(payload.ToString()), new List<UnknownCommand>()));
        }

        /// <summary>The next message sent (skipping none), which must be of the type.</summary>
        public T Next<T>() where T : CloudAgentMessage
        {
            // Waits up to ten seconds. IsType requires the exact type, so an unexpected message
            // fails the test instead of being skipped.
            Assert.True(_sent.TryTake(out var message, TimeSpan.FromSeconds(10)), $"No {typeof(T).Name} was sent.");
            return Assert.IsType<T>(message);
        }

        /// <summary>The next command response that matches, skipping other messages.</summary>
        public CloudCommandResponse NextResponse(Func<CloudCommandResponse, bool> match)
        {
            var until = DateTime.UtcNow.AddSeconds(10);
            // The remaining time is recomputed on every try and clamped at zero, so the total wait
            // stays about ten seconds.
            while (_sent.TryTake(out var message, until - DateTime.UtcNow > TimeSpan.Zero ? until - DateTime.UtcNow : TimeSpan.Zero))
            {
                // Messages that are not command responses, and responses that do not match, are
                // dropped for good.
                var response = (message as CloudCommandResponseMessage)?.Responses.FirstOrDefault(match);
                if (response != null)
                    return response;
            }
            // Assert.Fail throws, so the return below is never reached.
            Assert.Fail("No matching command response was sent.");
            return null;
        }
    }
}
