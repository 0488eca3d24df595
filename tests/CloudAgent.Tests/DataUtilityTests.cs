/*
 * Runs the data utility under mono as a child process and checks its exit code and console output
 * against what each command should print. Each test creates a ChildRegistry, a temporary folder
 * laid out the way MONO_REGISTRY_PATH expects, seeds it with values, and checks afterwards which
 * values the program stored. CloudPrograms builds the mono command line and points the child at
 * that registry. ProgramRun starts the child, gathers its standard output and error into one text,
 * and lets a test wait for the child to end or for given text to appear. Run closes the child's
 * input and waits up to 30 seconds before the exit code is read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

using DraveDex.Cloud.Agent.Pme.DataUtility;

using Xunit;

namespace CloudAgent.Tests
{
    /// <summary>
    /// The data utility (011) run as the program it is, from the test bin folder, each run on a registry of its
    /// own (MONO_REGISTRY_PATH). Its exit code is DataUtilityResult: Success 0, Usage 1 (the service's
    /// "InvalidCommand"), Fail 2.
    /// </summary>
    public class DataUtilityTests
    {
        /// <summary>
        /// The Dump test writes this value into the agent key and expects it back verbatim after
        /// "Site Identifier:".
        /// </summary>
        private const string SiteUrn = "urn:dev:ops:001100-PME-0123456789abcdef0123456789abcdef";

        [Fact]
        public void Help_ShowsTheUsage_WithTheUsageResult()
        {
            using (var registry = new ChildRegistry())
            using (var run = CloudPrograms.Run(CloudPrograms.DataUtility, registry, "help"))
            {
                // Asking for help counts as a usage result, not as success.
                Assert.Equal((int)DataUtilityResult.Usage, run.ExitCode);
                Assert.Contains("Usage:", run.Output);
                Assert.Contains("register             Registers the cloud agent with cloud services.", run.Output);
            }
        }

        [Fact]
        public void UnknownWord_IsNoCloudCommand_AndGivesTheUsageResult()
        {
            using (var registry = new ChildRegistry())
            using (var run = CloudPrograms.Run(CloudPrograms.DataUtility, registry, "frobnicate"))
            {
                // An unrecognized word is reported as a usage error, with the same exit code as
                // help.
                Assert.Equal((int)DataUtilityResult.Usage, run.ExitCode);
                Assert.Contains("The command was not recognized or was incorrect.", run.Output);
            }
        }

        [Fact]
        public void CloudCommandWithABadArgument_IsNotSent_AndGivesTheUsageResult()
        {
            using (var registry = new ChildRegistry())
            using (var run = CloudPrograms.Run(CloudPrograms.DataUtility, registry, "setting", "NoValue"))
            {
                // A setting argument without "=" is rejected while it is parsed. Because the
                // command is never sent, the send-failure text must be absent.
                Assert.Equal((int)DataUtilityResult.Usage, run.ExitCode);
                Assert.Contains("The Setting assignment argument must be name=value", run.Output);
                Assert.DoesNotContain("Could not send command", run.Output);
            }
        }

        [Fact]
        public void Dump_ShowsTheRegistrySettings()
        {
            using (var registry = new ChildRegistry())
            {
                // Stored as an int, a DWORD value; the dump shows it as "Opted In: True".
                registry.Set(ChildRegistry.AgentKey, "AllowConnection", 1);
                registry.Set(ChildRegistry.AgentKey, "SiteIdentifier", SiteUrn);
                registry.Set(ChildRegistry.AgentKey, "RegistrationEndpoint", "http://127.0.0.1:9/register");

                using (var run = CloudPrograms.Run(CloudPrograms.DataUtility, registry, "dump"))
                {
                    Assert.Equal((int)DataUtilityResult.Success, run.ExitCode);
                    Assert.Contains("Opted In:             True", run.Output);
                    Assert.Contains("Registered:           False", run.Output);
                    Assert.Contains("Registration Address: http://127.0.0.1:9/register", run.Output);
                    Assert.Contains("Site Identifier:      " + SiteUrn, run.Output);
                    // Only three values are seeded, so the test expects Registered and Connection
                    // String to both show False.
                    Assert.Contains("Connection String:    False", run.Output);
                }
            }
        }

        /// <summary>
        /// The licence stays in force: in a 64-bit process PmeLicense refuses by throwing, the program fails, and no
        /// registration data is stored.
        /// </summary>
        [Fact]
        public void Check_IsRefusedByTheLicence_AndStoresNoRegistrationData()
        {
            using (var registry = new ChildRegistry())
            using (var run = CloudPrograms.Run(CloudPrograms.DataUtility, registry, "check"))
            {
                // The licence check throws in a 64-bit process, so check ends with the Fail code.
                Assert.Equal((int)DataUtilityResult.Fail, run.ExitCode);
                Assert.Contains("Licensing information cannot be accessed from a 64bit process", run.Output);
                // Get returns null when neither the key file nor the value exists, so this proves
                // nothing was written.
                Assert.Null(registry.Get(ChildRegistry.AgentKey, "RegistrationData"));
            }
        }

        /// <summary>
        /// Registration is refused unlicensed; -verbose lowers the log threshold so the program says why.
        /// </summary>
        [Fact]
        public void Register_IsRefusedUnlicensed_AndVerboseSaysWhy()
        {
            using (var registry = new ChildRegistry())
            {
                // Without -verbose the refusal reason stays below the log threshold, so only the
                // exit code shows the failure.
                using (var quiet = CloudPrograms.Run(CloudPrograms.DataUtility, registry, "register"))
                {
                    Assert.Equal((int)DataUtilityResult.Fail, quiet.ExitCode);
                    Assert.DoesNotContain("Agent registered", quiet.Output);
                }

                // -verbose comes before the command word.
                using (var verbose = CloudPrograms.Run(CloudPrograms.DataUtility, registry, "-verbose", "register"))
                {
                    Assert.Equal((int)DataUtilityResult.Fail, verbose.ExitCode);
                    Assert.Contains("System is not licensed. No information will be transmitted.", verbose.Output);
                    Assert.Contains("Agent registered: False", verbose.Output);
                }

                // Neither run stored a connection string in the shared registry.
                Assert.Null(registry.Get(ChildRegistry.AgentKey, "DspConnectionString"));
            }
        }

        [Fact]
        public void Diag_WithoutARunningService_FailsSayingNoServerAnswers()
        {
            using (var registry = new ChildRegistry())
            {
                // The port was free a moment ago and nothing is started on it, so diag finds no
                // server there.
                int port = CloudPrograms.FreePort();
                // The diagnostic port is read from the product key, one level above the agent key,
                // and is stored as an int.
                registry.Set(ChildRegistry.ProductKey, "CloudAgentDiagnosticPort", port);

                using (var run = CloudPrograms.Run(CloudPrograms.DataUtility, registry, "diag"))
                {
                    Assert.Equal((int)DataUtilityResult.Fail, run.ExitCode);
                    Assert.Contains("No diagnostic server answers at 127.0.0.1:" + port, run.Output);
                }
            }
        }
    }

    /// <summary>
    /// Mono's registry for a child process: the folder MONO_REGISTRY_PATH names, one values.xml per key (key folders in
    /// lower case), removed on Dispose.
    /// </summary>
    internal sealed class ChildRegistry : IDisposable
    {
        /// <summary>
        /// The key paths are lower case because the key folders are kept in lower case.
        /// </summary>
        public const string ProductKey = @"software\valrenex";
        public const string AgentKey = @"software\valrenex\cloud agent";

        public ChildRegistry()
        {
            // A new GUID for each instance keeps every test's registry separate from the others.
            Root = Path.Combine(Path.GetTempPath(), "cloudagent-registry-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
        }

        public string Root { get; }

        /// <summary>Writes a string or an int (DWORD) value of a key under HKEY_LOCAL_MACHINE.</summary>
        public void Set(string key, string name, object value)
        {
            string file = ValuesFile(key);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // Loads the existing file, or starts an empty root element named values.
            XDocument document = File.Exists(file) ? XDocument.Load(file) : new XDocument(new XElement("values"));
            // Removes any value with exactly this name, so Set replaces rather than duplicates.
            // Get, by contrast, matches names ignoring case.
            document.Root.Elements("value").Where(v => (string)v.Attribute("name") == name).Remove();
            // Only int is typed as int; everything else is stored as a string through
            // Convert.ToString. Set(key, "AllowConnection", 1) writes a value element with name
            // AllowConnection, type int and text 1.
            document.Root.Add(new XElement("value", new XAttribute("name", name),
                new XAttribute("type", value is int ? "int" : "string"), Convert.ToString(value)));
            document.Save(file);
        }

        /// <summary>The stored text of a value (base64 for binary values), or null when the value is absent.</summary>
        public string Get(string key, string name)
        {
            string file = ValuesFile(key);
            if (!File.Exists(file))
                return null;
            // Returns the text of the first value whose name matches ignoring case, or null if
            // there is none.
            return XDocument.Load(file).Root.Elements("value")
                .Where(v => string.Equals((string)v.Attribute("name"), name, StringComparison.OrdinalIgnoreCase))
                .Select(v => v.Value).FirstOrDefault();
        }

        private string ValuesFile(string key)
        {
            // Each backslash-separated part of the key becomes a folder under Root/LocalMachine,
            // and the values.xml file goes in the last folder.
            return Path.Combine(Root, "LocalMachine", key.Replace('\\', Path.DirectorySeparatorChar), "values.xml");
        }

        public void Dispose()
        {
            try
            {
                // Deletes recursively. An IOException is ignored so cleanup never fails a test;
                // other exceptions still propagate.
                Directory.Delete(Root, true);
            }
            catch (IOException)
            {
            }
        }
    }

    /// <summary>The two programs, started with Mono from the test bin folder (where both land, with their configs).</summary>
    internal static class CloudPrograms
    {
        public const string DataUtility = "Cloud.Agent.Pme.DataUtility.exe";
        public const string Service = "CloudAgent.Pme.Service.exe";

        /// <summary>
        /// The test domain's base folder, which is both the working directory and the place the
        /// program names are resolved from.
        /// </summary>
        public static string Folder => AppDomain.CurrentDomain.BaseDirectory;

        public static ProgramRun Start(string program, ChildRegistry registry, params string[] args)
        {
            // The program name goes to mono as its first argument, followed by the test's
            // arguments, each quoted as needed. All three standard streams are redirected.
            var startInfo = new ProcessStartInfo("mono")
            {
                Arguments = string.Join(" ", new[] { program }.Concat(args).Select(Quote)),
                WorkingDirectory = Folder,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // The child reads and writes its registry under this folder instead of the default
            // one.
            startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry.Root;
            return new ProgramRun(startInfo);
        }

        /// <summary>Runs the program to its end (its input closed at once).</summary>
        public static ProgramRun Run(string program, ChildRegistry registry, params string[] args)
        {
            ProgramRun run = Start(program, registry, args);
            // Closing input first means a program that reads the console sees end of input instead
            // of waiting.
            run.CloseInput();
            run.WaitForExit(TimeSpan.FromSeconds(30));
            return run;
        }

        public static int FreePort()
        {
            // Port 0 asks the system for any free loopback port, and stopping the listener
            // releases it again.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static string Quote(string argument)
        {
            // An argument that is empty or holds a space or a quote is wrapped in double quotes,
            // with inner double quotes escaped by a backslash. For example, name=a b becomes
            // "name=a b", and an empty argument becomes "".
            return argument.Length > 0 && argument.IndexOfAny(new[] { ' ', '"', '\'' }) < 0
                ? argument
                : "\"" + argument.Replace("\"", "\\\"") + "\"";
        }
    }

    /// <summary>A started program: its output (standard output and error together) and its end.</summary>
    internal sealed class ProgramRun : IDisposable
    {
        private readonly Process _process;
        private readonly StringBuilder _output = new StringBuilder();

        public ProgramRun(ProcessStartInfo startInfo)
        {
            // The handlers are attached before Start, and asynchronous reading begins only after
            // Start. Both streams append to one builder, so their lines interleave in the order
            // they arrive.
            _process = new Process { StartInfo = startInfo };
            _process.OutputDataReceived += (s, e) => Append(e.Data);
            _process.ErrorDataReceived += (s, e) => Append(e.Data);
            _process.Start();
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
        }

        public string Output
        {
            // Locked because the read handlers append on other threads.
            get { lock (_output) return _output.ToString(); }
        }

        /// <summary>
        /// Valid only after the process has exited, which Run ensures. Before that, Process throws.
        /// </summary>
        public int ExitCode => _process.ExitCode;

        private void Append(string line)
        {
            // Null data marks the end of a stream and is not recorded.
            if (line != null)
                lock (_output) _output.AppendLine(line);
        }

        /// <summary>Waits until the output holds the text; fails the test with the output when it does not come.</summary>
        public void WaitForOutput(string text, TimeSpan timeout)
        {
            var watch = Stopwatch.StartNew();
            while (!Output.Contains(text))
            {
                // Fails either when the time runs out or when the process has ended without the
                // text. Assert.True(false) throws, which ends the loop.
                if (watch.Elapsed > timeout || _process.HasExited && !Output.Contains(text))
                    Assert.True(false, $"'{text}' did not appear in the output:{Environment.NewLine}{Output}");
                Thread.Sleep(50);
            }
        }

        /// <summary>Presses Enter (what stops a console-mode service).</summary>
        public void PressEnter()
        {
            // Flushes so that the child receives the empty line at once.
            _process.StandardInput.WriteLine();
            _process.StandardInput.Flush();
        }

        public void CloseInput()
        {
            _process.StandardInput.Close();
        }

        public void WaitForExit(TimeSpan timeout)
        {
            if (!_process.WaitForExit((int)timeout.TotalMilliseconds))
            {
                // Kills the process first so that it does not outlive the failed test, then fails
                // with the output gathered so far.
                _process.Kill();
                Assert.True(false, $"The program did not end within {timeout}:{Environment.NewLine}{Output}");
            }
            _process.WaitForExit(); // the output is read to its end
        }

        public void Dispose()
        {
            try
            {
                // Kills a child that is still running. The InvalidOperationException catch keeps
                // Dispose from throwing when the process state cannot be queried.
                if (!_process.HasExited)
                    _process.Kill();
            }
            catch (InvalidOperationException)
            {
            }
            _process.Dispose();
        }
    }
}
