/*
 * Writes a copy of each message's content to its own file in LogDirectory while Enabled is set.
 * Each file is named by UTC second, direction code, sanitized message id and an optional failure
 * suffix. The folder is created on the first enabled write and then remembered as ready. Any
 * failure to create the folder or write a file logs the problem and switches Enabled off, so
 * logging stays off until a caller sets it again.
 */
namespace DraveDex.Cloud.Agent.Dsp
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Text;
    using Core;
    using Core.Diagnostics;

    public class CloudMessageLogger : ICloudMessageLogger
    {
        private const string LOG_TARGET = "Message Logger";

        private static readonly char[] InvalidFileChars = Path.GetInvalidFileNameChars();

        /// <summary>
        /// Set once the directory has been created, so later writes skip CreateDirectory. It is
        /// never cleared.
        /// </summary>
        private bool _ready;

        public bool Enabled { get; set; }

        public string LogDirectory { get; private set; }

        public CloudMessageLogger(string directory)
        {
            LogDirectory = directory;
        }

        public void Success(MessageDirection direction, string messageId, string content)
        {
            Write(direction, messageId, content, false);
        }

        public void Fail(MessageDirection direction, string messageId, string content)
        {
            Write(direction, messageId, content, true);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void Write(MessageDirection direction, string messageId, string content, bool failed)
        {
            // Runs before the Enabled check, so a failure to create the folder turns logging off
            // before any write is attempted.
            PrepareLogDirectory();
            if (!Enabled)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(messageId))
            {
                return;
            }

            var fullName = string.Empty;
            try
            {
                var directionIndicator = GetDirectionIndicator(direction);
                var failedIndicator = failed ? "--FAILED" : string.Empty;
                var id = SanitizeMessageId(messageId);
                // For example, Fail(AppToAgent, "a/b", ...) produces
                // "<yyyyMMddHHmmss>-tx-a_b--FAILED.json". Two writes with the same direction and
                // id in the same second get the same name, and the later one overwrites the
                // earlier.
                var name = $"{DateTime.UtcNow:yyyyMMddHHmmss}-{directionIndicator}-{id}{failedIndicator}.json";
                fullName = Path.Combine(LogDirectory, name);
                // Null content is written as an empty file.
                File.WriteAllText(fullName, content ?? string.Empty, Encoding.UTF8);
            }
            catch (Exception e)
            {
                CloudLog.WriteInformation(LOG_TARGET, $"Could not write message log file '{fullName}': {e.Message}", e);
                Enabled = false;
            }
        }

        /// <summary>
        /// Replaces every character the platform forbids in file names with an underscore, so an id
        /// containing a slash stays a single file name.
        /// </summary>
        private static string SanitizeMessageId(string input)
        {
            foreach (var c in InvalidFileChars)
            {
                input = input.Replace(c, '_');
            }

            return input;
        }

        private static string GetDirectionIndicator(MessageDirection direction)
        {
            switch (direction)
            {
                case MessageDirection.AppToCloud:
                    return "oo";

                case MessageDirection.AppToAgent:
                    return "tx";

                case MessageDirection.AgentFromApp:
                    return "rx";

                case MessageDirection.AgentToCloud:
                    return "up";

                // Directions without a case are marked "00" instead of failing the write.
                default:
                    return "00";
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void PrepareLogDirectory()
        {
            if (!Enabled)
            {
                return;
            }

            if (_ready)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(LogDirectory))
            {
                return;
            }

            try
            {
                Directory.CreateDirectory(LogDirectory);
                _ready = true;
            }
            catch (Exception e)
            {
                CloudLog.WriteInformation(LOG_TARGET, $"Could not create message log folder '{LogDirectory}': {e.Message}", e);
                Enabled = false;
            }
        }
    }
}
