/*
 * Turns a command word and an optional argument into one cloud agent command object and sends it,
 * reporting the outcome as a DataUtilityResult. Send lower-cases the word and dispatches to a
 * builder method. Each builder reads or checks its argument, fills a core command object and ends
 * in SendCommand, which stamps TriggerAction and hands the command to a CloudCommandMessenger. The
 * setting, address and token builders share ParseAssignment, which prints its own message and
 * throws ArgumentException so they can answer Usage. Any other exception raised under Send is
 * printed, logged and turned into Fail.
 */
using ValreNex.SystemLog;
using DraveDex.Cloud.Core.Commands;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;

namespace DraveDex.Cloud.Agent.Pme.DataUtility
{
    /// <summary>
    /// Helper/extension class for a class that represents a command sending utility.
    /// </summary>
    public static class CloudCommandSender
    {
        /// <summary>
        /// Attempts to send the cloud agent command specified.
        /// </summary>
        /// <param name="command">Command as a string (also specifies what type of command will be sent).</param>
        /// <param name="argument">Optional argument for a command as a string (method of acquiring the argument will depend on the command type given).</param>
        /// <returns><see cref="DataUtilityResult"/>, indicating the result of the operation.</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.Console.WriteLine(System.String)")]
        public static DataUtilityResult Send(string command, string argument)
        {
            // A null, empty or whitespace command word answers Usage at once, with nothing
            // printed.
            if (string.IsNullOrWhiteSpace(command))
                return DataUtilityResult.Usage;

            try
            {
                // Matching is case-insensitive, so "PING" and "Ping" both reach SendPingCommand.
                // An unknown word falls to default and also gives Usage, with no message.
                switch (command.ToLowerInvariant())
                {
                    case "info": return SendSiteDiscoveryCommand();
                    case "tags": return SendUpdateTagsCommand(argument);
                    case "requests": return SendBulkDataCommand(argument);
                    case "ping": return SendPingCommand(argument);
                    case "reset": return SendDiagnosticResetCommand(argument);
                    case "setting": return SendAgentSettingCommand(argument);
                    case "address": return SendAgentAddressCommand(argument);
                    case "token": return SendAgentTokenCommand(argument);
                    case "config": return RequestAgentConfigurationCommand();
                    default: return DataUtilityResult.Usage;
                }
            }
            catch (Exception ex)
            {
                // The console line carries only the exception message, while the log entry carries
                // the whole exception. Exceptions thrown by the builders, such as file, JSON or
                // messenger errors, all end here as Fail.
                Console.WriteLine(string.Format("Could not send command {0}: {1}", command, ex.Message));
                Logger.Write(LogPriority.Error, Program.LogTarget, string.Format("Could not send command {0}.", command), ex);
                return DataUtilityResult.Fail;
            }
        }

        /// <summary>
        /// With no argument the Targets list stays empty. Only null or empty is skipped here, so a
        /// whitespace-only argument is still added as a target, unlike the ping message check.
        /// </summary>
        private static DataUtilityResult SendDiagnosticResetCommand(string target)
        {
            var command = new DiagnosticsResetCommand();
            if (!string.IsNullOrEmpty(target))
                command.Targets.Add(target);

            return SendCommand(command);
        }

        /// <summary>
        /// A null or whitespace message leaves the command's own default Message untouched.
        /// </summary>
        private static DataUtilityResult SendPingCommand(string message)
        {
            var command = new PingCommand();
            if (!string.IsNullOrWhiteSpace(message))
                command.Message = message;

            return SendCommand(command);
        }

        private static DataUtilityResult SendSiteDiscoveryCommand()
        {
            return SendCommand(new SystemDiscoveryCommand());
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.Console.WriteLine(System.String)")]
        private static DataUtilityResult SendUpdateTagsCommand(string filePath)
        {
            // A missing or nonexistent file path answers Usage with a console message rather than
            // Fail, so it counts as bad input, not as a send failure.
            if (string.IsNullOrWhiteSpace(filePath))
            {
                Console.WriteLine("The tags command requires a file argument.");
                return DataUtilityResult.Usage;
            }
            if (!File.Exists(filePath))
            {
                Console.WriteLine(string.Format("The specified file does not exist: {0}", filePath));
                return DataUtilityResult.Usage;
            }

            // Every line of the file becomes a tag key except those whose first character is '#'.
            // For the lines "# meters", "kW@M1", "" and "  #x", the list is "kW@M1", "" and "
            // #x", so blank lines and indented '#' lines are kept.
            var tagsFromFile = File.ReadAllLines(filePath);
            var command = new UpdateTagListCommand() { 
                TagKeys = tagsFromFile.Where(l => !l.StartsWith("#", StringComparison.Ordinal)).ToList() };
            return SendCommand(command);
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.Console.WriteLine(System.String)")]
        private static DataUtilityResult SendBulkDataCommand(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                Console.WriteLine("The bulk data command requires a file argument.");
                return DataUtilityResult.Usage;
            }
            if (!File.Exists(filePath))
            {
                Console.WriteLine(string.Format("The specified file does not exist: {0}", filePath));
                return DataUtilityResult.Usage;
            }

            // The file must hold a JSON array of BulkDataRequest. Malformed JSON throws from the
            // serializer and surfaces through Send as Fail. Both readers are disposed before the
            // command is sent.
            BulkDataRequest[] requests;
            using (var streamReader = new StreamReader(filePath))
            using (var jsonReader = new Newtonsoft.Json.JsonTextReader(streamReader))
            {
                var serializer = new Newtonsoft.Json.JsonSerializer();
                requests = serializer.Deserialize<BulkDataRequest[]>(jsonReader);
            }

            var command = new BulkDataCommand() { Requests = requests };
            return SendCommand(command);
        }

        private static DataUtilityResult RequestAgentConfigurationCommand()
        {
            return SendCommand(new ReadAgentConfigurationCommand());
        }

        /// <summary>
        /// Builds a configuration update holding exactly one setting, and a null value from
        /// ParseAssignment carries the deletion request.
        /// </summary>
        private static DataUtilityResult SendAgentSettingCommand(string assignment)
        {
            try
            {
                Tuple<string, string> nameValue = ParseAssignment("Setting", assignment);
                var command = new UpdateAgentConfigurationCommand();
                command.Settings.Add(nameValue.Item1, nameValue.Item2);
                return SendCommand(command);
            }
            catch (ArgumentException)
            {
                // ParseAssignment has already printed why the argument was rejected, so only the
                // result code is returned. ArgumentNullException derives from ArgumentException
                // and is caught here too.
                return DataUtilityResult.Usage;
            }
        }

        private static DataUtilityResult SendAgentAddressCommand(string assignment)
        {
            try
            {
                Tuple<string, string> nameValue = ParseAssignment("Address", assignment);
                var command = new UpdateAgentConfigurationCommand();
                // Same flow as the setting command, but the pair goes into the Addresses
                // collection.
                command.Addresses.Add(nameValue.Item1, nameValue.Item2);
                return SendCommand(command);
            }
            catch (ArgumentException)
            {
                return DataUtilityResult.Usage;
            }
        }

        private static DataUtilityResult SendAgentTokenCommand(string assignment)
        {
            try
            {
                Tuple<string, string> nameValue = ParseAssignment("Token", assignment);
                var command = new UpdateAgentConfigurationCommand();
                // Same flow again, with the pair placed in Tokens.
                command.Tokens.Add(nameValue.Item1, nameValue.Item2);
                return SendCommand(command);
            }
            catch (ArgumentException)
            {
                return DataUtilityResult.Usage;
            }
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.Console.WriteLine(System.String)")]
        private static Tuple<string, string> ParseAssignment(string configType, string assignment)
        {
            if (string.IsNullOrWhiteSpace(configType))
                throw new ArgumentNullException(configType);

            if (string.IsNullOrWhiteSpace(assignment))
            {
                Console.WriteLine(string.Format("The {0} command requires an assignment argument: name=value", configType));
                throw new ArgumentException(string.Empty);
            }
            
            var words = assignment.Split(new char[] { '=' }, 2);
            if (words.Length != 2)
            {
                Console.WriteLine(string.Format("The {0} assignment argument must be name=value", configType));
                throw new ArgumentException(string.Empty);
            }
            // Both parts are trimmed, so " Timeout = 30 " becomes "Timeout" and "30". The
            // emptiness checks below run on the trimmed text.
            var name = words[0].Trim();
            var value = words[1].Trim();

            // The setting name cannot be empty.
            if (name.Length == 0)
            {
                Console.WriteLine(string.Format("The {0} assignment argument must be name=value", configType));
                throw new ArgumentException(string.Empty);
            }
            // If the value is empty, the setting value will be deleted (set null)
            if (value.Length == 0)
            {
                // For "Timeout=" or "Timeout=   " the notice is printed and the pair is returned
                // with a null value instead of throwing.
                Console.WriteLine(string.Format("No value was provided. {0} '{1}' will be deleted.", configType, name));
                value = null;
            }

            return new Tuple<string, string>(name, value);
        }

        private static DataUtilityResult SendCommand(CloudCommand command)
        {
            // Each call opens and disposes its own messenger, so no connection is kept between
            // commands. TriggerAction reads like "Cloud Agent Data Utility (name)", with the name
            // from GetUserName. The true or false from SendCommands maps straight to Success or
            // Fail.
            var userName = ExtensionMethods.GetUserName();
            using (var messenger = new CloudCommandMessenger())
            {
                command.TriggerAction = string.Format("{0} ({1})", Program.LogTarget, userName);
                return (messenger.SendCommands(command) ? DataUtilityResult.Success : DataUtilityResult.Fail);
            }
        }
    }
}
