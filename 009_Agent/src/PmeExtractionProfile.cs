/*
 * Holds the requested source/measurement tags in memory, loaded from a JSON array file whose path
 * comes from the agent configuration. Initialize resolves the path, creates its directory, loads
 * the file and can start a file watcher. Each file change restarts a half-second timer whose
 * callback reloads the whole file, so a burst of writes causes one reload. IsRequested checks a
 * case-insensitive dictionary by key, or returns true for everything when the send-all setting,
 * re-read whenever it changes, is on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ValreNex.Configuration;
using ValreNex.SystemLog;
using DraveDex.Cloud.Core;
using DraveDex.Cloud.Core.Configuration;
using DraveDex.Cloud.Core.ExtractionProfile;

namespace DraveDex.Cloud.Agent.Pme
{
    public sealed class PmeExtractionProfile : CloudAgentSettingsConsumer, IExtractionProfile, IDisposable
    {
        private const string LOG_TARGET = "Cloud Agent Extraction Profile";
        private string _extractProfileFullPath;
        private const string SEND_ALL_TAGS_KEY = "ExtractionProfileSendAllTags";

        private readonly IProductRegistry _registry;
        /// <summary>
        /// Reloads replace this whole dictionary reference rather than clearing and refilling it.
        /// </summary>
        private Dictionary<string, PmeExtractTag> _tags = new Dictionary<string, PmeExtractTag>(StringComparer.InvariantCultureIgnoreCase);
        private readonly SingleMessageLogger _singleLogger = new SingleMessageLogger(LOG_TARGET);
        private FileSystemWatcher _watcher;
        /// <summary>
        /// Created stopped in the constructor. The change handler arms it, and its callback disarms
        /// it before reloading.
        /// </summary>
        private readonly Timer _fileUpdateTimer;
        /// <summary>
        /// Stays false until Initialize(bool, bool) sets it, so messages written earlier are
        /// dropped unless they carry an exception.
        /// </summary>
        private bool _enableLogging;
        private bool _initialized;

        /// <summary>
        /// Local time of the last successful load, DateTime.MinValue until then. UpdateCount counts
        /// such loads.
        /// </summary>
        public DateTime LastProfileUpdate { get; private set; }
        public int UpdateCount { get; private set; }

        public int TagCount
        {
            get { return _tags.Count; }
        }

        public bool EnableAllTags { get; set; }

        public PmeExtractionProfile()
            : this(new ProductRegistry())
        {
        }

        public PmeExtractionProfile(IProductRegistry registry)
        {
            if (registry == null)
            {
                throw new ArgumentNullException("registry");
            }
            _registry = registry;
            LastProfileUpdate = DateTime.MinValue;
            _fileUpdateTimer = new Timer(FileUpdateTimerCallback, null, Timeout.Infinite, Timeout.Infinite);

            // now pull the configuration settings out
            ReadConfigurationSettings();
        }

        private void ReadConfigurationSettings()
        {
            EnableAllTags = CloudAgentSettings.GetValue(SEND_ALL_TAGS_KEY, false, false);
        }

        public IEnumerable<IExtractTag> GetRequestedTags()
        {
            return _tags.Values;
        }

        public bool IsRequested(IExtractTag tag)
        {
            if (tag == null)
            {
                throw new ArgumentNullException("tag");
            }
            if (EnableAllTags)
            {
                return true;
            }
            return _tags.ContainsKey(tag.Key);
        }

        public bool IsRequested(string sourceName, string measurement)
        {
            var tag = new PmeExtractTag(sourceName, measurement);
            return IsRequested(tag);
        }

        /// <summary>
        /// Overwrites the profile file with the tags as an indented JSON array of their public
        /// properties. Does nothing if no usable path resolves. With change detection on, this
        /// write itself triggers a reload about half a second later.
        /// </summary>
        public void SaveExtractTags(IEnumerable<PmeExtractTag> tags)
        {
            if (tags == null)
            {
                throw new ArgumentNullException("tags");
            }
            if (!ValidateExtractionProfilePath())
            {
                return;
            }
            using (StreamWriter writer = new StreamWriter(_extractProfileFullPath))
            {
                JsonSerializer serializer = new JsonSerializer
                {
                    Formatting = Formatting.Indented
                };
                serializer.Serialize(writer, tags);
            }
        }

        private void SetFileWatcher()
        {
            _watcher = new FileSystemWatcher();
            _watcher.Path = Path.GetDirectoryName(_extractProfileFullPath);
            _watcher.Filter = Path.GetFileName(_extractProfileFullPath);
            _watcher.Changed += OnExtractProfileChanged;
            _watcher.Created += OnExtractProfileChanged;
            _watcher.EnableRaisingEvents = true; // this uses Windows native hooks, so it avoids polling
        }

        /// <summary>
        /// A period of 0 makes the timer fire once per arming.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.Console.WriteLine(System.String)")]
        void OnExtractProfileChanged(object source, FileSystemEventArgs e)
        {
            // wait for half a second then fire the file updated event once (this timer is restarted every time the event fires)
            _fileUpdateTimer.Change(500, 0);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.Console.WriteLine(System.String)")]
        void FileUpdateTimerCallback(object notUsed)
        {
            // A due time of -1 disarms the timer. A change arriving during the load re-arms it and
            // causes another reload.
            _fileUpdateTimer.Change(-1, 0);
            WriteToLog(LogPriority.Debug, "Extract profile updated. Reloading extract settings.");
            // This runs on a thread-pool thread, where an unhandled exception would end the
            // process, so failures are logged instead.
            try
            {
                LoadExtractItems();
            }
            catch (Exception ex)
            {
                _singleLogger.Write(CloudLogPriority.Error, 
                    string.Format("Could not load extract items after file update: {0}", ex.Message), ex);
            }
        }

        /// <summary>
        /// Merges into the current set in place, with a later tag replacing one whose key matches
        /// ignoring case. The file is neither read nor written.
        /// </summary>
        public void Initialize(IEnumerable<PmeExtractTag> tags)
        {
            if (tags == null)
            {
                throw new ArgumentNullException("tags");
            }
            foreach (var tag in tags)
            {
                _tags[tag.Key] = tag;
            }
        }

        /// <summary>
        /// Looks the path up from the agent configuration on first need and retries the lookup on
        /// each call while it is still blank. Returns false, logging once, when no path is
        /// configured or its directory can't be used.
        /// </summary>
        private bool ValidateExtractionProfilePath()
        {
            if (string.IsNullOrWhiteSpace(_extractProfileFullPath))
            {
                // try re-reading the configuration before giving up
                var configRetrieval = new AgentConfiguration(_registry);
                _extractProfileFullPath = configRetrieval.ExtractItemFilePath;
                if (string.IsNullOrWhiteSpace(_extractProfileFullPath))
                {
                    WriteToLogOnce(ref _loggedMissingProfilePath, LogPriority.Critical, "Extract profile path is not configured.");
                    return false;
                }
            }
            return CreateExtractionProfileDirectory();
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private bool CreateExtractionProfileDirectory()
        {
            if (string.IsNullOrWhiteSpace(_extractProfileFullPath))
            {
                throw new InvalidOperationException("Extract profile path is not set.");
            }
            string extractProfileDirectoryPath = System.IO.Path.GetDirectoryName(_extractProfileFullPath);
            // GetDirectoryName yields null or empty for a root path or a bare file name, so such
            // paths are rejected.
            if (string.IsNullOrWhiteSpace(extractProfileDirectoryPath))
            {
                WriteToLogOnce(ref _loggedMissingProfileDirectory, LogPriority.Critical, "Extract profile path does not have a directory.");
                return false;
            }
            try
            {
                System.IO.Directory.CreateDirectory(extractProfileDirectoryPath);
            }
            catch (Exception ex)
            {
                WriteToLogOnce(ref _loggedCannotCreateProfileDirectory, LogPriority.Critical,
                    string.Format("Extract profile directory does not exist and cannot be created: {0}", ex.Message), ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Static, so all instances share it. It keeps the same parse error from being logged again
        /// until a parse succeeds or a different error appears.
        /// </summary>
        private static string _lastParseException = null;
        /// <summary>
        /// The logging switch updates on every call, but the rest runs only once. If the path fails
        /// validation, initialization isn't recorded, so a later call tries again. A missing file
        /// is not an error: loading is skipped, and the watcher also reacts to the file being
        /// created.
        /// </summary>
        public void Initialize(bool enableChangeDetection, bool enableLogging)
        {
            _enableLogging = enableLogging;
            if (_initialized)
            {
                return;
            }
            WriteToLog(LogPriority.Debug, "Initializing extract profile.");
            if (!ValidateExtractionProfilePath())
            {
                return;
            }
            LoadExtractItems();
            if (enableChangeDetection)
            {
                SetFileWatcher();
            }
            _initialized = true;
            WriteToLog(LogPriority.Critical, "Extract profile initialization completed.");
        }

        public void Initialize()
        {
            Initialize(true, true);
        }

        /// <summary>
        /// Static one-shot flags for WriteToLogOnce, shared by all instances, so each of these
        /// messages is logged at most once.
        /// </summary>
        private static bool _loggedMissingProfilePath;
        private static bool _loggedMissingProfileDirectory;
        private static bool _loggedCannotCreateProfileDirectory;
        /// <summary>
        /// A missing or unparsable file leaves the current set untouched. Otherwise each entry is
        /// deserialized through the tag's public setters, and its Key is used as stored rather than
        /// rebuilt. Entries without non-blank Source, Measurement and Key are skipped, and
        /// duplicate keys keep the last entry. The finished dictionary then replaces the live one
        /// in a single assignment.
        /// </summary>
        private void LoadExtractItems()
        {
            if (File.Exists(_extractProfileFullPath))
            {
                WriteToLog(LogPriority.Critical, string.Format("Refreshing extraction profile from '{0}'", _extractProfileFullPath));
                JArray rawEntries = GetProfileContents();
                if (rawEntries == null)
                {
                    return;
                }
                var tags = new Dictionary<string, PmeExtractTag>(StringComparer.InvariantCultureIgnoreCase);
                PmeExtractTag firstTag = null;
                foreach (JToken rawTag in rawEntries)
                {
                    var tag = rawTag.ToObject<PmeExtractTag>();
                    if (tag.IsValid())
                    {
                        tags[tag.Key] = tag;
                        firstTag = firstTag ?? tag;
                    }
                }
                _tags = tags;
                LastProfileUpdate = System.DateTime.Now;
                UpdateCount++;
                
                // ToString returns the first valid tag's key; with no valid tags the parentheses
                // are empty.
                WriteToLog(LogPriority.Debug, string.Format("Monitoring {0} tags ({1}).", _tags.Count, firstTag));   
            }
        }

        private JArray GetProfileContents()
        {
            try
            {
                var jobj = JArray.Parse(File.ReadAllText(_extractProfileFullPath));
                _lastParseException = null;
                return jobj;
            }
            catch (JsonReaderException ex)
            {
                // Only JSON errors are handled here. An I/O error from reading the file reaches
                // the caller.
                if (_lastParseException != ex.Message)
                {
                    _lastParseException = ex.Message;
                    WriteToLog(LogPriority.Critical,
                        string.Format("Could not load extract profile from {0}': {1}", _extractProfileFullPath,
                            _lastParseException));
                }
                return null;
            }
        }

        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "_watcher")]
        public void Dispose()
        {
            if (_watcher != null)
            {
                _watcher.Dispose();
            }
            _fileUpdateTimer.Dispose();
        }

        /// <summary>
        /// Logs only while the flag is false, then sets it through ref, so the caller's static
        /// field remembers across calls.
        /// </summary>
        private void WriteToLogOnce(ref bool flag, LogPriority priority, string msg, Exception exception = null)
        {
            if (!flag)
            {
                WriteToLog(priority, msg, exception);
                flag = true;
            }
        }

        private void WriteToLog(LogPriority priority, string msg, Exception exception = null)
        {
            // Messages carrying an exception are written even with logging disabled.
            if (_enableLogging || exception != null)
            {
                Logger.Write(priority, LOG_TARGET, LogCategory.Normal, msg, exception);
            }
        }

        protected override void OnCloudAgentSettingsChanged(CloudSettingsChangedEventArgs args)
        {
            // Re-reads settings only when the send-all key changed; the base handler always runs.
            if (args != null && args.AnySettingChanged(SEND_ALL_TAGS_KEY))
            {
                ReadConfigurationSettings();
                WriteToLog(LogPriority.Critical, string.Format("Send All Tags set to: {0}", EnableAllTags));
            }
            base.OnCloudAgentSettingsChanged(args);
        }
    }
}
