/*
 * Builds a single bulk data request from command-line arguments and sends it to the cloud.
 * Arguments 0 and 1 give the content type and tag, and arguments 2 and 3 give an optional time
 * window. ParseDateTimeArguments fills StartTimeUtc and EndTimeUtc, so it has to run before the
 * request is built from them. The send result is not checked, so once the arguments pass, the
 * command reports Success.
 */
using ValreNex.SystemLog;
using DraveDex.Cloud.Core.Commands;
using DraveDex.Cloud.Core.Models;
using System;
using System.Diagnostics.CodeAnalysis;

namespace DraveDex.Cloud.Agent.Pme.DataUtility.Commands
{
    /// <summary>
    /// Send bulk data message command to cloud.
    /// </summary>
    public class SendBulkDataCommand : DataUtilityCommand
    {
        /// <summary>
        /// Gets the starting time for the bulk data request.
        /// </summary>
        public DateTime StartTimeUtc { get; private set; }

        /// <summary>
        /// Gets the ending time for the bulk data request.
        /// </summary>
        public DateTime EndTimeUtc { get; private set; }

        /// <summary>
        /// Command implementation method.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.Console.WriteLine(System.String)")]
        protected override DataUtilityResult ExecuteCommand()
        {
            var contentType = GetArgument(0);
            var tag = GetArgument(1);
            if (string.IsNullOrWhiteSpace(contentType) || string.IsNullOrWhiteSpace(tag))
            {
                Console.WriteLine("Bulk data command requires content-type and tag arguments.");
                return DataUtilityResult.Usage;
            }

            // A false result means a message has already been printed, so only Usage is returned.
            if (!ParseDateTimeArguments())
                return DataUtilityResult.Usage;

            // TriggerAction here is only the program's log target, without a user name.
            var command = new BulkDataCommand()
            {
                TriggerAction = Program.LogTarget,
                Requests = 
                {
                    new BulkDataRequest()
                    {
                        ContentType = contentType,
                        Tag = tag,
                        StartTime = StartTimeUtc.FormatTimestamp(),
                        EndTime = EndTimeUtc.FormatTimestamp()
                    }
                }
            };
            Console.WriteLine(string.Format("Requesting {0}", command.Requests[0]));
            
            using (var messenger = new CloudCommandMessenger())
            {
                // This just sends the command, so it will be "pending." No response is evaluated.
                messenger.SendCommands(command);
            }
            // Success does not depend on what SendCommands returns. Exceptions from the messenger
            // propagate out of this method instead.
            return DataUtilityResult.Success;
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.Console.WriteLine(System.String)")]
        private bool ParseDateTimeArguments()
        {
            // The defaults cover the 24 hours before now. Run at 12:00 UTC, the window is 12:00
            // UTC yesterday to 12:00 UTC today.
            EndTimeUtc = DateTime.UtcNow;
            StartTimeUtc = EndTimeUtc.AddDays(-1);

            DateTime parsedTime;
            var startTimeString = GetArgument(2);
            var endTimeString = GetArgument(3);
            // When an end argument is given, both strings must parse, and a missing start then
            // fails TryParse and prints the start message. TryParse uses the current culture, and
            // the parsed values are stored as they come, with no time-zone conversion despite the
            // property names.
            if (endTimeString != null)
            {
                if (!DateTime.TryParse(startTimeString, out parsedTime))
                {
                    Console.WriteLine(string.Format("Start date does not represent a date time: '{0}'", startTimeString));
                    return false;
                }
                StartTimeUtc = parsedTime;
                if (!DateTime.TryParse(endTimeString, out parsedTime))
                {
                    Console.WriteLine(string.Format("End date does not represent a date time: '{0}'", endTimeString));
                    return false;
                }
                EndTimeUtc = parsedTime;
            }
            else if (startTimeString != null)
            {
                if (!DateTime.TryParse(startTimeString, out parsedTime))
                {
                    Console.WriteLine(string.Format("Start date does not represent a date time: '{0}'", startTimeString));
                    return false;
                }
                StartTimeUtc = parsedTime;
                EndTimeUtc = StartTimeUtc.AddDays(1);
            }
            return true;
        }
    }
}
