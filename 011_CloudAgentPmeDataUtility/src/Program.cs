/*
 * Console entry point that sets up logging and messaging, strips program options, and runs the
 * sub-command named by the first remaining argument. Run initializes the logger and the PME bridge
 * and lets ProcessProgramOptions lower the log threshold. It then chooses an IDataUtilityCommand
 * with GetCommand, subscribes HandleCommandMessage to its CommandMessage event, and executes it
 * with the rest of the arguments. The resulting DataUtilityResult, cast to int, becomes the
 * process exit code, and Main ends the process explicitly.
 */
using ValreNex.SystemLog;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;

namespace DraveDex.Cloud.Agent.Pme.DataUtility
{
    /// <summary>
    /// Encapsulates the program, allowing for Main() to process all args.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Used as the logger's target name, as the log target for messages raised by commands, and
        /// as the start of the TriggerAction text stamped on cloud commands.
        /// </summary>
        public const string LogTarget = "Cloud Agent Data Utility";
        
        /// <summary>
        /// Main entry point for this console utility program.
        /// Parses the command line for the program and routes it to the appropriate
        /// sub-command.
        /// </summary>
        /// <param name="args">Command line arguments.</param>
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.Console.WriteLine(System.String)")]
        private static int Main(string[] args)
        {
            // A process that opened a message queue ends with Environment.Exit (Mono's queue client keeps threads up);
            // off Windows it ends at once, as Mono's runtime cleanup can wait for ever on the client's connection thread.
            int result = Run(args);
            // _exit ends the process without flushing managed buffers, so both console writers are
            // flushed first, or pending output would be lost.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                Console.Out.Flush();
                Console.Error.Flush();
                _exit(result);
            }
            // Elsewhere, Environment.Exit ends the process with the same code, so the return below
            // it is not reached.
            Environment.Exit(result);
            return result;
        }

        /// <summary>
        /// Binds to the C library's _exit, which terminates at once without running managed
        /// cleanup. It is called only on Unix.
        /// </summary>
        [DllImport("libc")]
        private static extern void _exit(int status);

        private static int Run(string[] args)
        {
            Logger.Initialize(LogTarget, "Utility", Logger.LoggingMode.Diagnostic | Logger.LoggingMode.Console, LogCategory.CloudAgent);
            // The threshold is set to Warning before options are read, so a -verbose option
            // processed afterwards can lower it to Debug without being overwritten.
            Logger.SetThreshold(LogPriority.Warning);
            // Allow the PME bridge to also share the console logging, etc.
            PmeBridge.ConnectSystemLog(LogTarget);
            PmeBridge.InitializeMessaging();

            IList<string> arguments = ProcessProgramOptions(args);
            // An empty command line, or one holding only -verbose, prints the usage text and exits
            // with Usage.
            if (arguments.Count == 0)
            {
                ShowHelp();
                return (int)DataUtilityResult.Usage;
            }

            try
            {
                // Command words are lower-cased, so "Bulk" and "BULK" both select the bulk
                // command.
                var command = arguments[0].ToLowerInvariant();
                var subtool = GetCommand(command);
                if (subtool == null)
                {
                    Console.WriteLine(string.Format("Could not find command for: {0}", command));
                    return (int)DataUtilityResult.Usage;
                }
                else
                {
                    // The handler is attached before Execute so that messages raised while the
                    // command runs are printed and logged. The command word itself is dropped, so
                    // for "bulk TimeSeries kW@M1" the command receives "TimeSeries" and "kW@M1".
                    subtool.CommandMessage += HandleCommandMessage;
                    var subArgs = arguments.Skip(1).ToList();
                    return (int)subtool.Execute(subArgs);
                }
            }
            catch (Exception ex)
            {
                // Prints the full exception, including its stack trace, and exits with Fail.
                // Nothing is written to the log here.
                Console.WriteLine(ex);
                return (int)DataUtilityResult.Fail;
            }
        }

        private static void HandleCommandMessage(object sender, CommandMessageEventArgs e)
        {
            // A help request prints the usage text followed by the message and is not logged. Any
            // other message is printed along with its exception, if any, and logged at the
            // priority the command chose.
            if (e.ShowHelp)
            {
                ShowHelp();
                Console.WriteLine(e.Message);
            }
            else
            {
                Console.WriteLine(e.Message);
                if (e.Exception != null)
                {
                    Console.WriteLine(e.Exception);
                }
                Logger.Write(e.Priority, LogTarget, LogCategory.CloudAgent, e.Message, e.Exception);
            }
        }

        /// <summary>
        /// Locates/creates the subtool to execute for the given command.
        /// </summary>
        private static IDataUtilityCommand GetCommand(string command)
        {
            // Every word not listed here, including cloud command words such as info or ping from
            // the help text, goes to SendCloudCommand along with that word.
            switch (command)
            {
                case "extract": return new Commands.ExtractDataCommand();
                case "register": return new Commands.RegisterCommand();
                case "check": return new Commands.CheckLicenseCommand();
                case "dump": return new Commands.DumpAgentConfigurationCommand();
                case "diag": return new Commands.DiagnosticDisplayCommand();
                case "bulk": return new Commands.SendBulkDataCommand();
                case "h":
                case "help": return new HelpCommand();
                default: return new Commands.SendCloudCommand(command);
            }
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.Console.WriteLine(System.String)")]
        [SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "SourceSettings")]
        [SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "TimeSeries")]
        [SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "BulkDataRequest")]
        [SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "diag")]
        [SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "CloudAgentDataUtility")]
        private static void ShowHelp()
        { 
            // FriendlyName of the default application domain is normally the executable's file
            // name, so the usage line shows that name.
            string commandName = AppDomain.CurrentDomain.FriendlyName;
            Console.WriteLine("Usage:");
            Console.WriteLine(string.Format("  {0} <command> [options]", commandName));
            Console.WriteLine();
            Console.WriteLine("  Commands:");
            Console.WriteLine("    info                 Sends site information to cloud.");
            Console.WriteLine("    tags <file>          Sends new tag list to agent from file.");
            Console.WriteLine("                         <file> is a text file containing one tag per line. ");
            Console.WriteLine("                         Tag is measurement@source. Comment lines start with #.");
            Console.WriteLine("    register             Registers the cloud agent with cloud services.");
            Console.WriteLine("    check                Performs a license check for the cloud agent.");
            Console.WriteLine("    dump                 Displays cloud agent registry settings.");
            Console.WriteLine("    extract <minutes>    Extracts data from PME using PAL Extraction utility.");
            Console.WriteLine("                         <minutes> is the number of minutes of data to extract.");
            Console.WriteLine("    diag                 Displays cloud agent diagnostic tables in JSON format.");
            Console.WriteLine("    reset                Resets cloud agent diagnostic counters.");
            Console.WriteLine("    requests <file>      Requests bulk data.");
            Console.WriteLine("                         <file> contains a serialized array of BulkDataRequest.");
            Console.WriteLine("    bulk <type> <tag> <start> <end>");
            Console.WriteLine("                         Bulk data request to cloud.");
            Console.WriteLine("                         <type> Content type (TimeSeries,Event,Waveform,SourceSettings)");
            Console.WriteLine("                         <tag>  Tag for series, event, or waveform.");
            Console.WriteLine("                         <start> Start time (optional, defaults to preceding 24h).");
            Console.WriteLine("                         <end>   End time (optional, defaults to +24h after start.");
            Console.WriteLine("    setting name=value   Updates cloud agent setting.");
            Console.WriteLine("    address name=value   Updates cloud agent web service address.");
            Console.WriteLine("    token name=value     Updates cloud agent access token.");
            Console.WriteLine("    config               Requests cloud agent configuration (sent to cloud).");
            Console.WriteLine();
        }

        /// <summary>
        /// Split the command line parameters into the program options (arguments
        /// to the program itself) and the "command" the user wants the program to
        /// execute.
        /// 
        /// A "command" starts with the first string in the command line that does not
        /// start with '-'. The program will use the subsequent arguments to the executable
        /// to pass as command parameters to the command it executes.
        /// </summary>
        private static string[] ProcessProgramOptions(string[] args)
        {
            // A null array is treated like an empty command line.
            if (args == null)
            {
                return new string[0];
            }

            var toolArgs = new List<string>();
            foreach(var s in args)
            {
                // Only the exact, case-sensitive string -verbose is removed, and every other
                // argument, including other dash-prefixed ones, is kept in order. For "-verbose
                // tags list.txt" the result is "tags" and "list.txt", with the threshold at Debug.
                if (s == "-verbose")
                {
                    Logger.SetThreshold(LogPriority.Debug);
                }
                else
                {
                    toolArgs.Add(s);
                }
            }

            return toolArgs.ToArray();
        }
    }
}
