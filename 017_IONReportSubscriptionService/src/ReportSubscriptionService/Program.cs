/*
 * Entry point that either registers or unregisters the Windows service and exits, or builds
 * ReportSubscriptionService and runs it. Registration is decided from the first argument alone,
 * before any other parsing. Otherwise the command line is parsed, and the service object is
 * created with app.config values, a refresh override from the command line and logger setup. It
 * then runs either under the service control manager or in console mode until Enter is pressed.
 */
using System;
using System.ServiceProcess;
using ValreNex.Apps.Services;
using ValreNex.Utilities;
using ConfigurationKeyType=ValreNex.Utilities.ConfigurationKeyType;
using SystemLog = ValreNex.SystemLog;

namespace ReportSubscriptionService
{
    static class Program
    {
        #region Command Line Arguments

        /// <summary>
        /// Option names for the command-line parser: c runs console mode, log sets the threshold,
        /// refresh overrides polling, and pause waits for Enter before exit.
        /// </summary>
        private const string c_ArgumentConsole = "c";
        private const string c_ArgumentLog = "log";
        private const string c_ArgumentRefresh = "refresh";
        private const string c_ArgumentPause = "pause";

        /// <summary>
        /// Default log option, which selects Warning; Warning is also GetLogThreshold's fallback.
        /// </summary>
        private const string c_DefaultLogValue = "w";

        #endregion

        #region Service Configuration Names

        private const int c_DefaultRefreshSeconds = 60;

        /// <summary>
        /// These attributes describe each configuration key with its type, unit and default. The
        /// refresh, stop-timeout and dump defaults are also the fallbacks passed to Configurator in
        /// LoadAppConfigSettings.
        /// </summary>
        [ConfigurationKey("StatusRefreshSeconds",
            "Controls how often the service checks for new report triggers.",
            ConfigurationKeyType.Int32, "seconds", c_DefaultRefreshSeconds)]
        private const string c_ConfigKey_StatusRefreshSeconds = "StatusRefreshSeconds";

        private const int c_DefaultStopTimeoutSeconds = 30;

        [ConfigurationKey("StopTimeoutSeconds", "Controls how much time service has to complete reports on exit.",
            ConfigurationKeyType.Int32, "seconds", c_DefaultStopTimeoutSeconds)]
        private const string c_ConfigKey_StopTimeoutSeconds = "StopTimeoutSeconds";
           
        private const int c_DefaultMaxNumberOfRunningReports = 5;

        [ConfigurationKey("MaxNumberOfRunningReports", "Controls how many reports can run at the same time.",
            ConfigurationKeyType.Int32, "instances", c_DefaultMaxNumberOfRunningReports)]
        private const string c_ConfigKey_MaxNumberOfRunningReports = "MaxNumberOfRunningReports";

        private const bool c_DefaultDumpMemoryOnUnhandledClrException = false;

        [ConfigurationKey("DumpMemoryOnUnhandledClrException", "Controls if memory dump will be written in case of a process crash due to unhandled CLR Exception.",
            ConfigurationKeyType.Boolean, c_DefaultDumpMemoryOnUnhandledClrException)]
        private const string c_ConfigKey_DumpMemoryOnUnhandledClrException = "DumpMemoryOnUnhandledClrException";

        #endregion

        private const string c_ApplicationName = "Report Subscription Service";

        #region Public Constants

        /// <summary>
        /// Name used to register and unregister the service; the unhandled exception handler gets
        /// c_ServiceName instead.
        /// </summary>
        public const string c_ComponentName = "IONRS";

        public const string c_ServiceName = "IONReportSubscription";
        public const string c_DisplayName = "Report Subscription Service";
        private const string cServiceDescription = "Manages report schedules";

        #endregion

        #region Private Fields
        /// <summary>
        /// Accepted values for the log option, in the same order as the cases in GetLogThreshold.
        /// </summary>
        private static readonly string[] s_ArgumentLogValues = {"d", "i", "w", "e", "c"};
        private static ValreNex.Apps.Services.ReportSubscriptionService s_subscriptionService;
        /// <summary>
        /// Receives trace output from ServiceRegistrar during install and uninstall.
        /// </summary>
        private static TraceListeningConsole s_TraceConsole = new TraceListeningConsole();
        private static CommandLine s_CommandLine = null;
        /// <summary>
        /// Holds Warning until SetupLogger replaces it with the parsed option.
        /// </summary>
        private static SystemLog.LogPriority s_LogThreshold = SystemLog.LogPriority.Warning;
        private static bool s_DumpMemoryOnUnhandledClrException;

        #endregion

        private static int Main(string[] args)
        {
            //If we're told to register as a service (or unregister it), then we need to do this and exit, right away.
            if (args.Length > 0)
            {
                string firstArg = args[0];
                // A single leading - or / is stripped, so -service, /service and service are all
                // accepted.
                if (firstArg.StartsWith("-", StringComparison.InvariantCultureIgnoreCase) ||
                    firstArg.StartsWith("/", StringComparison.InvariantCultureIgnoreCase))
                    firstArg = firstArg.Remove(0, 1);

                if (firstArg.StartsWith("service", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Example: /service[DepA] becomes [DepA] once the prefix is removed, then DepA
                    // after trimming. The whole bracketed text is passed as one dependency entry.
                    firstArg = firstArg.Remove(0, "service".Length);

                    // The service may need to start other services (dependency order).
                    // Service args may be specified in this command.
                    if (firstArg.Length > 0)
                    {
                        firstArg = firstArg.TrimStart('[');
                        firstArg = firstArg.TrimEnd(']');
                    }
                    // Exit code -1 reports a failed install and 0 a success; no service runs in
                    // this mode.
                    if (!RegisterService(new string[] { firstArg }))
                    {
                        return -1;
                    }

                    return 0;
                }

                // Compared against the whole argument, ignoring case, after the prefix is
                // stripped.
                if (EqualsAnyIgnoreCase(firstArg, new[] { "unregserver", "unregservice" }))
                {
                    if (!UnregisterService())
                        return -1;

                    return 0;
                }
            }

            #region Determine settings based on command line arguments

            s_CommandLine = GetCommandLine();

            // A false result ends the process with exit code 0 without creating the service.
            bool argsOk = s_CommandLine.ProcessArguments(args,  c_ApplicationName, true);
            if (!argsOk)
                return 0;

            #endregion

            // Must follow GetCommandLine, because the settings and logger setup read
            // s_CommandLine.
            SetupSubscriptionMonitorObject();

            // setup the handling of unhandled exceptions for the service
            UnhandledExceptionHandler.EnableHandling(c_ServiceName, isService: true, dumpMemoryOnUnhandledClrException: s_DumpMemoryOnUnhandledClrException);

            // Console mode calls OnStart and OnStop through the public wrappers. Otherwise
            // ServiceBase.Run blocks until the service control manager stops the service.
            if ((bool) s_CommandLine[c_ArgumentConsole].TypedValue)
            {
                s_subscriptionService.StartService(args);
                
                Console.WriteLine(ResourceStrings.PressEnterToStopApplication);
                Console.ReadLine();

                s_subscriptionService.StopService();
            }
            else
                ServiceBase.Run(s_subscriptionService);


            // Pause applies in both modes, after the service has stopped.
            if (s_CommandLine[c_ArgumentPause].Present)
            {
                Console.WriteLine(ResourceStrings.PressEnterToExit);
                Console.ReadLine();
            }

            return 0;
        }

        private static void SetupLogger()
        {
            // Checks Present rather than the parsed value, so any appearance of the console option
            // selects LoggingMode.All.
            SystemLog.Logger.LoggingMode loggingMode = s_CommandLine[c_ArgumentConsole].Present ?
                                                        SystemLog.Logger.LoggingMode.All :
                                                        SystemLog.Logger.LoggingMode.System;

            s_LogThreshold = GetLogThreshold();

            s_subscriptionService.SetupLogger(c_ApplicationName, loggingMode, s_LogThreshold);
        }

        private static void SetupSubscriptionMonitorObject()
        {
            // Order matters: app.config values come first and command-line overrides second, so a
            // refresh option wins over app.config.
            s_subscriptionService = new ValreNex.Apps.Services.ReportSubscriptionService();

            // load defaults from app.config
            LoadAppConfigSettings();

            // modify from command line arguments
            ApplyCommandLineSettings();

            // setup logging
            SetupLogger();
        }

        private static SystemLog.LogPriority GetLogThreshold()
        {
            SystemLog.LogPriority threshold = SystemLog.LogPriority.Warning;
            // The value is lowercased first, so -log E selects Error, and an unrecognized value
            // keeps Warning.
            switch (s_CommandLine[c_ArgumentLog].Value.ToLowerInvariant())
            {
                case "d":
                    threshold = SystemLog.LogPriority.DiagnosticSuccess;
                    break;

                case "i":
                    threshold = SystemLog.LogPriority.InformationSuccess;
                    break;

                case "w":
                    threshold = SystemLog.LogPriority.Warning;
                    break;

                case "e":
                    threshold = SystemLog.LogPriority.Error;
                    break;

                case "c":
                    threshold = SystemLog.LogPriority.CriticalError;
                    break;

                default:
                    break;
            }
            return threshold;
        }

        private static void LoadAppConfigSettings()
        {
            // Missing keys fall back to the same 60 and 30 second defaults the service fields
            // start with.
            s_subscriptionService.RefreshSeconds = Configurator.GetInt32(c_ConfigKey_StatusRefreshSeconds,
                                                                            c_DefaultRefreshSeconds);
            s_subscriptionService.StopTimeoutSeconds = Configurator.GetInt32(c_ConfigKey_StopTimeoutSeconds,
                                                                             c_DefaultStopTimeoutSeconds);
            s_subscriptionService.MaxNumberOfRunningReports = 1; // This service is limited to a single report running due to limitations in how Crystal reports can be used inside services.
            // Read here because Main passes this flag to UnhandledExceptionHandler.EnableHandling
            // after setup.
            s_DumpMemoryOnUnhandledClrException = Configurator.GetBool(c_ConfigKey_DumpMemoryOnUnhandledClrException, c_DefaultDumpMemoryOnUnhandledClrException);
        }

        // Extract command line data
        private static void ApplyCommandLineSettings()
        {
            if (s_CommandLine[c_ArgumentRefresh].Present)
            {
                // TypedValue is an int from the integer argument type; the monitor loop later
                // raises a value below 1 to 1.
                s_subscriptionService.RefreshSeconds = (int) s_CommandLine[c_ArgumentRefresh].TypedValue;
            }
        }

        private static CommandLine GetCommandLine()
        {
            // Each argument pairs a name with a typed parser and help text; the log option accepts
            // only s_ArgumentLogValues and defaults to w.
            CommandLine cl = new CommandLine(new CommandLineArgument[]{
                                            new CommandLineArgument(c_ArgumentConsole,
                                                new CommandLineArgumentTypeBoolean(),
                                                "Runs the service in application mode, not as a service. This allows its operation to be monitored."),

                                            new CommandLineArgument(c_ArgumentLog,
                                                new CommandLineArgumentTypeOption(s_ArgumentLogValues, c_DefaultLogValue),
                                                "Sets the minimum event priority that will be written to the system log as follows: d=Diagnostic, i=Information, w=Warning, e=Error, c=Critical"),

                                            new CommandLineArgument(c_ArgumentRefresh,
                                                new CommandLineArgumentTypeInteger(c_DefaultRefreshSeconds),
                                                "Sets the refresh period (in seconds) for checking for new report triggers. Overrides the app.config setting."),

                                            new CommandLineArgument(c_ArgumentPause, new CommandLineArgumentTypeBoolean(),
                                                "Causes the application to pause before exiting. Only use for debugging.")
                                        });
            return cl;
        }


        #region Service Registration

        private static bool RegisterService(string[] serviceDependencies)
        {
            // Installs with automatic startup and no account name, passing the dependencies parsed
            // in Main.
            return ServiceRegistrar.Install(
                            c_ComponentName,
                            c_DisplayName,
                            cServiceDescription,
                            serviceDependencies,
                            null /* user name */,
                            ServiceRegistrar.StartupType.Auto,
                            s_TraceConsole);
        }

        private static bool UnregisterService()
        {
            return ServiceRegistrar.Uninstall(c_ComponentName, s_TraceConsole);
        }

        /// <summary>
        /// Uses a culture-invariant comparison that ignores case; it returns on the first match and
        /// returns false for an empty list.
        /// </summary>
        private static bool EqualsAnyIgnoreCase(string input, string[] match)
        {
            foreach (string m in match)
            {
                if (String.Compare(input, m, true,
                                    System.Globalization.CultureInfo.InvariantCulture) == 0)
                    return true;
            }

            return false;
        }

        #endregion
    }
}
