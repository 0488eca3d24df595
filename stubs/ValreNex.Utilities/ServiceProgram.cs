// Stand-in for the maker's ValreNex.Utilities library: the entry program of a product service. It registers or
// unregisters the service (-service[dep,...], -unregserver / -unregservice, through ServiceRegistrar), or runs it:
// under a service host (mono-service, or a non-interactive Windows process) as a ServiceBase, otherwise in
// console mode until Enter, SIGINT (Ctrl+C) or SIGTERM (-c forces console mode; -log d|i|w|e|c sets the system log threshold).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using ValreNex.SystemLog;

namespace ValreNex.Utilities
{
    public abstract class ServiceProgram
    {
        private const string ConsoleArgument = "c";
        private const string LogArgument = "log";

        protected abstract LogCategory SystemLogCategory { get; }

        protected abstract string ServiceName { get; }

        protected abstract string ServiceDisplayName { get; }

        protected abstract string ServiceDescription { get; }

        protected abstract PmServiceBase CreateService();

        /// <summary>Called with the arguments before the service starts in console mode; false ends the program there.</summary>
        protected virtual bool OnConsoleModeStart(string[] args)
        {
            return true;
        }

        /// <summary>Further arguments the program takes, with their descriptions, for the usage text.</summary>
        protected virtual IDictionary<string, string> GetAdditionalArguments()
        {
            return new Dictionary<string, string>();
        }

        /// <summary>Called once the service has been registered.</summary>
        protected virtual void OnServiceRegistered()
        {
        }

        /// <summary>
        /// Runs the program. Outside a service host it then ends the process with its exit code (0, or -1 for a
        /// failed registration or bad arguments): message queues the service used leave threads that would keep it alive.
        /// </summary>
        public int Main(string[] args)
        {
            bool underServiceHost;
            int exitCode = Run(args ?? new string[0], out underServiceHost);
            Environment.ExitCode = exitCode;
            if (!underServiceHost)
            {
                Environment.Exit(exitCode);
            }
            return exitCode;
        }

        private int Run(string[] args, out bool underServiceHost)
        {
            underServiceHost = false;
            string first = args.Length > 0 ? StripSwitch(args[0]) : null;
            if (first != null && first.StartsWith("service", StringComparison.OrdinalIgnoreCase))
            {
                InitializeLog(true, LogPriority.Warning);
                return RegisterService(first.Substring("service".Length)) ? 0 : -1;
            }
            if (first != null && (Is(first, "unregserver") || Is(first, "unregservice")))
            {
                return ServiceRegistrar.Uninstall(ServiceName, new TraceListeningConsole()) ? 0 : -1;
            }
            if (first != null && (Is(first, "?") || Is(first, "h") || Is(first, "help")))
            {
                Console.WriteLine(GetUsage());
                return 0;
            }

            bool consoleMode;
            LogPriority threshold;
            string[] serviceArgs = TakeProgramArguments(args, out consoleMode, out threshold);
            if (serviceArgs == null)
            {
                Console.WriteLine(GetUsage());
                return -1;
            }

            consoleMode = consoleMode || !IsStartedByServiceHost();
            underServiceHost = !consoleMode;
            InitializeLog(consoleMode, threshold);
            UnhandledExceptionHandler.EnableHandling(ServiceName, !consoleMode, false);

            if (!consoleMode)
            {
                PmServiceBase service = CreateService();
                service.ServiceName = ServiceName;
                ServiceBase.Run(service);
                return 0;
            }

            if (!OnConsoleModeStart(serviceArgs))
            {
                return 0;
            }

            RunInConsole(serviceArgs);
            return 0;
        }

        /// <summary>The system log: to the console and log files in console mode, to the system log file as a service.</summary>
        private void InitializeLog(bool consoleMode, LogPriority threshold)
        {
            Logger.Initialize(ServiceDisplayName, "System",
                consoleMode ? Logger.LoggingMode.All : Logger.LoggingMode.System, SystemLogCategory);
            Logger.SetThreshold(threshold);
        }

        private void RunInConsole(string[] args)
        {
            using (var stop = new ManualResetEvent(false))
            using (PmServiceBase service = CreateService())
            {
                service.ServiceName = ServiceName;
                ConsoleCancelEventHandler cancel = (sender, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                Console.CancelKeyPress += cancel;
                WatchTerminationSignals(stop);

                service.StartService(args);
                Console.WriteLine("{0} is running. Press Enter to stop it.", ServiceDisplayName);

                // With its input closed (a run in the background) the service runs until SIGINT or SIGTERM.
                StartBackground(() =>
                {
                    if (Console.ReadLine() != null)
                    {
                        stop.Set();
                    }
                });

                stop.WaitOne();
                Console.CancelKeyPress -= cancel;
                Console.WriteLine("Stopping {0}.", ServiceDisplayName);
                service.StopService();
            }
        }

        /// <summary>On Mono, SIGINT and SIGTERM (through Mono.Posix's UnixSignal) stop a console-mode service.</summary>
        private static void WatchTerminationSignals(EventWaitHandle stop)
        {
            const string Posix = ", Mono.Posix, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756";
            Type signalType = Type.GetType("Mono.Unix.UnixSignal" + Posix);
            Type signumType = Type.GetType("Mono.Unix.Native.Signum" + Posix);
            if (signalType == null || signumType == null)
            {
                return;
            }

            Array signals = Array.CreateInstance(signalType, 2);
            signals.SetValue(Activator.CreateInstance(signalType, Enum.Parse(signumType, "SIGINT")), 0);
            signals.SetValue(Activator.CreateInstance(signalType, Enum.Parse(signumType, "SIGTERM")), 1);
            MethodInfo waitAny = signalType.GetMethod("WaitAny", new[] { signals.GetType(), typeof(int) });
            StartBackground(() =>
            {
                waitAny.Invoke(null, new object[] { signals, -1 });
                stop.Set();
            });
        }

        private static void StartBackground(ThreadStart work)
        {
            new Thread(work) { IsBackground = true }.Start();
        }

        private bool RegisterService(string dependencyList)
        {
            string[] dependencies = dependencyList.Trim('[', ']')
                .Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(d => d.Trim())
                .Where(d => d.Length > 0)
                .ToArray();

            if (!ServiceRegistrar.Install(ServiceName, ServiceDisplayName, ServiceDescription, dependencies, null,
                ServiceRegistrar.StartupType.Auto, new TraceListeningConsole()))
            {
                return false;
            }

            OnServiceRegistered();
            return true;
        }

        /// <summary>
        /// Takes -c and -log &lt;d|i|w|e|c&gt; out of the arguments and returns the others, in order, for the service;
        /// null when -log has no valid value.
        /// </summary>
        private static string[] TakeProgramArguments(string[] args, out bool consoleMode, out LogPriority threshold)
        {
            consoleMode = false;
            threshold = LogPriority.Warning;
            var others = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                string name = StripSwitch(args[i]);
                if (name != args[i] && Is(name, ConsoleArgument))
                {
                    consoleMode = true;
                }
                else if (name != args[i] && Is(name, LogArgument))
                {
                    if (i + 1 >= args.Length || !TryGetThreshold(args[++i], out threshold))
                    {
                        return null;
                    }
                }
                else
                {
                    others.Add(args[i]);
                }
            }
            return others.ToArray();
        }

        private static bool TryGetThreshold(string value, out LogPriority threshold)
        {
            switch ((value ?? string.Empty).ToLowerInvariant())
            {
                case "d":
                    threshold = LogPriority.DiagnosticSuccess;
                    return true;
                case "i":
                    threshold = LogPriority.InformationSuccess;
                    return true;
                case "w":
                    threshold = LogPriority.Warning;
                    return true;
                case "e":
                    threshold = LogPriority.Error;
                    return true;
                case "c":
                    threshold = LogPriority.CriticalError;
                    return true;
                default:
                    threshold = LogPriority.Warning;
                    return false;
            }
        }

        /// <summary>
        /// True when a service host runs the program: mono-service (which sets ServiceBase's RunService hook)
        /// or, on Windows, the service manager (a non-interactive process).
        /// </summary>
        private static bool IsStartedByServiceHost()
        {
            if (Type.GetType("Mono.Runtime") == null)
            {
                return !Environment.UserInteractive;
            }

            FieldInfo hook = typeof(ServiceBase).GetField("RunService", BindingFlags.Static | BindingFlags.NonPublic);
            return hook != null && hook.GetValue(null) != null;
        }

        private string GetUsage()
        {
            var lines = new List<string>
            {
                string.Format(CultureInfo.InvariantCulture, "{0} ({1}): {2}", ServiceDisplayName, ServiceName, ServiceDescription),
                "Arguments:",
                "  -service[dependency,...]\tRegister the service.",
                "  -unregservice\tUnregister the service.",
                "  -c\tRun in console mode (the default outside a service host).",
                "  -log d|i|w|e|c\tLowest priority written to the system log: Diagnostic, Information, Warning (default), Error, Critical."
            };
            lines.AddRange(GetAdditionalArguments().Select(a => "  " + a.Key + "\t" + a.Value));
            return string.Join(Environment.NewLine, lines);
        }

        private static string StripSwitch(string arg)
        {
            return arg.Length > 1 && (arg[0] == '-' || arg[0] == '/') ? arg.Substring(1) : arg;
        }

        private static bool Is(string value, string name)
        {
            return string.Equals(value, name, StringComparison.OrdinalIgnoreCase);
        }
    }
}
