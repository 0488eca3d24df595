/*
 * Keeps an on-disk copy of each outgoing message until it is confirmed. Sent writes the payload to
 * "<id>.json" in an existing folder, Confirmed deletes that file, and ProcessRetainedMessages
 * replays the files still present, oldest creation time first. Sent and Confirmed report I/O
 * failure by returning false instead of throwing, and each logs only its first failure per
 * instance. Replay deletes nothing, so a file stays until Confirmed succeeds for its id.
 */
namespace DraveDex.Cloud.Agent.Dsp
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Text;

    public class AgentMessageTracker
    {
        private const string LOG_TARGET = "Message Tracker";

        private const string FILENAME_PATTERN = "{0}.json";

        private readonly DirectoryInfo _directory;

        /// <summary>
        /// These flags are never cleared, so after the first logged failure any later failures of
        /// that operation stay silent for the life of the instance.
        /// </summary>
        private bool _sendExceptionLogged;
        private bool _confirmExceptionLogged;

        /// <summary>
        /// The folder must already exist and is not created here. A blank path throws
        /// ArgumentNullException and a missing folder throws ArgumentException.
        /// </summary>
        public AgentMessageTracker(string storageFolder)
        {
            if (string.IsNullOrWhiteSpace(storageFolder))
            {
                throw new ArgumentNullException(nameof(storageFolder));
            }

            StorageFolder = storageFolder;
            _directory = new DirectoryInfo(storageFolder);
            if (!_directory.Exists)
            {
                throw new ArgumentException("The storage folder does not exist.", nameof(storageFolder));
            }
        }

        public string StorageFolder { get; }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool Sent(string id, string payload)
        {
            if (payload == null)
            {
                throw new ArgumentNullException(nameof(payload));
            }

            var name = BuildFileName(id);
            var full = Path.Combine(StorageFolder, name);

            try
            {
                // An existing file for the id is left untouched and still counts as success, so
                // sending the same id twice keeps the first payload.
                if (File.Exists(full))
                {
                    return true;
                }

                File.WriteAllText(full, payload, Encoding.UTF8);
                return true;
            }
            catch (Exception e)
            {
                if (!_sendExceptionLogged)
                {
                    Core.CloudLog.WriteError(LOG_TARGET, $"Could not retain message: {e.Message}", e);
                    _sendExceptionLogged = true;
                }

                return false;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool Confirmed(string id)
        {
            var name = BuildFileName(id);
            var full = Path.Combine(StorageFolder, name);

            // A missing file is treated as already confirmed, so confirming an unknown or repeated
            // id returns true.
            if (!File.Exists(full))
            {
                return true;
            }

            try
            {
                File.Delete(full);

                return true;
            }
            catch (Exception e)
            {
                if (!_confirmExceptionLogged)
                {
                    Core.CloudLog.WriteError(LOG_TARGET, $"Could not remove confirmed message: {e.Message}", e);
                    _confirmExceptionLogged = true;
                }

                return false;
            }
        }

        public void ProcessRetainedMessages(Action<string, string> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            // Files are ordered by creation time, so replay follows the order in which Sent
            // created them.
            var items = _directory.GetFiles("*.json").OrderBy(f => f.CreationTimeUtc);
            var count = 0;
            var success = false;
            // An exception from reading a file or from the action stops the loop and propagates.
            // The finally block still logs how many files were handled, with success false.
            try
            {
                foreach (var item in items)
                {
                    var id = Path.GetFileNameWithoutExtension(item.Name);
                    var content = File.ReadAllText(item.FullName, Encoding.UTF8);
                    action(id, content);
                    count++;
                }

                success = true;
            }
            finally
            {
                Core.CloudLog.WriteVerbose(LOG_TARGET, $"Processed {count} messages. Processing completed successfully: {success}.");
            }
        }

        /// <summary>
        /// Blank ids throw ArgumentNullException, which Sent and Confirmed do not catch because
        /// they call this before their try blocks. For example, id "m1" maps to "m1.json".
        /// </summary>
        private static string BuildFileName(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentNullException(nameof(id));
            }

            return string.Format(FILENAME_PATTERN, id);
        }
    }
}
