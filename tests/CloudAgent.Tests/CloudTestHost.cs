/*
 * Gives the cloud tests a single shared log writer and fresh in-memory settings for the
 * process-wide CloudLog and CloudAgentSettings. UseSettings calls EnsureLog first, so the log is
 * installed before the settings provider is replaced. The recording writer and the provider lock
 * each store they own, so reads return copies that later writes do not change. Tests that use this
 * static state join CloudStaticCollection so that they run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security;

using DraveDex.Cloud.Core;
using DraveDex.Cloud.Core.Configuration;

using Xunit;

namespace CloudAgent.Tests
{
    /// <summary>
    /// The host's part for the cloud tests: CloudLog is initialized once, with a writer that records what it is given.
    /// </summary>
    public static class CloudTestHost
    {
        /// <summary>
        /// Serializes EnsureLog so that two tests never call CloudLog.Initialize at the same
        /// moment.
        /// </summary>
        private static readonly object Sync = new object();

        /// <summary>
        /// There is one writer for the whole process, and every EnsureLog call passes this same
        /// instance, so entries from all tests build up until Clear is called.
        /// </summary>
        public static RecordingLogWriter Log { get; } = new RecordingLogWriter();

        public static RecordingLogWriter EnsureLog()
        {
            lock (Sync)
            {
                // Initialize runs on every call, not only the first, and always with the same Log.
                CloudLog.Initialize(Log);
                return Log;
            }
        }

        /// <summary>
        /// Gives CloudAgentSettings a fresh in-memory provider holding the given name/value pairs.
        /// </summary>
        public static MemorySettingProvider UseSettings(params string[] nameValuePairs)
        {
            EnsureLog();
            var provider = new MemorySettingProvider();
            // Reads the arguments two at a time and drops an unpaired last name: ("A", "1", "B")
            // stores only A=1. If a name repeats, the later value wins.
            for (var i = 0; i + 1 < nameValuePairs.Length; i += 2)
                provider.Settings[nameValuePairs[i]] = nameValuePairs[i + 1];

            // Each call installs a new provider, so values set by earlier tests are gone.
            CloudAgentSettings.Initialize(provider);
            return provider;
        }
    }

    /// <summary>
    /// The settings store a host gives CloudAgentSettings (the product keeps them in the registry), held in memory.
    /// </summary>
    public sealed class MemorySettingProvider : ICloudAgentSettingProvider
    {
        /// <summary>
        /// The dictionaries are public so that tests can seed them directly. The provider's own
        /// methods lock each dictionary on itself.
        /// </summary>
        public Dictionary<string, string> Settings { get; } = new Dictionary<string, string>();
        public Dictionary<string, string> Addresses { get; } = new Dictionary<string, string>();
        public Dictionary<string, string> Tokens { get; } = new Dictionary<string, string>();

        public string GetValue(string settingName)
        {
            // A missing name gives null rather than an exception.
            lock (Settings) return Settings.TryGetValue(settingName, out var v) ? v : null;
        }

        public void SetValue(string settingName, string value)
        {
            lock (Settings) Settings[settingName] = value;
        }

        public SecureString GetAccessToken(string tokenName)
        {
            lock (Tokens)
            {
                if (!Tokens.TryGetValue(tokenName, out var token))
                    return null;
                // Each call builds a new SecureString by copying the token one character at a
                // time. An absent name gives null, and an empty token gives an empty SecureString.
                var secure = new SecureString();
                foreach (var c in token)
                    secure.AppendChar(c);
                return secure;
            }
        }

        public void SetAccessToken(string tokenName, string token)
        {
            lock (Tokens) Tokens[tokenName] = token;
        }

        public string GetAddress(string addressName)
        {
            lock (Addresses) return Addresses.TryGetValue(addressName, out var v) ? v : null;
        }

        public void SetAddress(string addressName, string address)
        {
            lock (Addresses) Addresses[addressName] = address;
        }

        public ReadOnlyCollection<string> ListTokens()
        {
            // Returns only the token names, copied into a new list, so a later SetAccessToken does
            // not change what the caller holds.
            lock (Tokens) return new ReadOnlyCollection<string>(Tokens.Keys.ToList());
        }

        public ReadOnlyDictionary<string, string> ListAddresses()
        {
            // Copies the dictionary before wrapping it, so the returned view is a snapshot, not a
            // live view.
            lock (Addresses) return new ReadOnlyDictionary<string, string>(new Dictionary<string, string>(Addresses));
        }

        public ReadOnlyDictionary<string, string> ListSettings()
        {
            lock (Settings) return new ReadOnlyDictionary<string, string>(new Dictionary<string, string>(Settings));
        }
    }

    public sealed class RecordingLogWriter : ILogWriter
    {
        /// <summary>
        /// Guarded by a lock on itself in Write, Entries and Clear.
        /// </summary>
        private readonly List<Entry> _entries = new List<Entry>();

        public sealed class Entry
        {
            public CloudLogPriority Priority;
            public string Target;
            public string Message;
            public Exception Exception;

            public override string ToString()
            {
                // Formats as "priority target: message", followed by " | " and the exception
                // message when there is an exception.
                return Priority + " " + Target + ": " + Message + (Exception == null ? "" : " | " + Exception.Message);
            }
        }

        public void Write(CloudLogPriority priority, string target, string message, Exception exception)
        {
            lock (_entries)
                _entries.Add(new Entry { Priority = priority, Target = target, Message = message, Exception = exception });
        }

        public IList<Entry> Entries
        {
            // Returns a new copy on each read, so enumerating it is unaffected by later writes.
            get { lock (_entries) return _entries.ToList(); }
        }

        public bool Contains(string text)
        {
            // Searches only the messages, not targets or exceptions, and skips null messages. The
            // match is a case-sensitive substring test.
            return Entries.Any(e => e.Message != null && e.Message.Contains(text));
        }

        public void Clear()
        {
            lock (_entries)
                _entries.Clear();
        }
    }

    /// <summary>
    /// Tests that change process-wide static state (CloudLog, settings, the native agent) run one at a time.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class CloudStaticCollection
    {
        /// <summary>
        /// Collection attributes refer to this name to place a test class in the serialized
        /// collection.
        /// </summary>
        public const string Name = "Cloud static state";
    }
}
