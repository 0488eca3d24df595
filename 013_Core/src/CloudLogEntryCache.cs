/*
 * Keeps the most recent log entries in a list capped at CacheSize, dropping the oldest first. Each
 * entry gets a sequence id and a UTC timestamp. Add and Read lock on the list, and Read returns a
 * snapshot array, optionally clearing the list.
 */
using System;
using System.Collections.Generic;

using DraveDex.Cloud.Core.Models;

namespace DraveDex.Cloud.Core
{
    public sealed class CloudLogEntryCache
    {
        private const int DEFAULT_CACHE_SIZE = 500;

        /// <summary>
        /// Checked only during Add, so lowering it trims the list at the next entry. A value of
        /// zero or less leaves the list empty after every Add.
        /// </summary>
        public int CacheSize { get; set; } = DEFAULT_CACHE_SIZE;

        public int Count { get { return _logEntryCache.Count; }  }

        public void Clear()
        {
            _logEntryCache.Clear();
        }

        public void Add(CloudLogPriority priority, string target, string logText)
        {
            // Entries whose priority is ordered below Diagnostic are discarded and do not use up
            // an id.
            if (priority < CloudLogPriority.Diagnostic)
                return;

            var cacheEntry = new CloudAgentLogEntry
            {
                Id = _nextEntryId++,
                Priority = priority,
                Timestamp = DateTime.UtcNow.FormatTimestamp(),
                Target = target,
                Message = logText
            };

            lock (_logEntryCache)
            {
                _logEntryCache.Add(cacheEntry);

                // With the default size of 500, adding the 501st entry removes entry 0, so the
                // list always holds the newest 500.
                while (_logEntryCache.Count > this.CacheSize)
                    _logEntryCache.RemoveAt(0);
            }
        }

        public IList<CloudAgentLogEntry> Read()
        {
            return Read(true);
        }

        public IList<CloudAgentLogEntry> Read(bool clearAfterRead)
        {
            IList<CloudAgentLogEntry> logCopy;

            lock (_logEntryCache)
            {
                // The copy is taken under the same lock as the optional clear, so no entry can be
                // added in between and lost.
                logCopy = _logEntryCache.ToArray();

                if (clearAfterRead)
                    _logEntryCache.Clear();
            }

            return logCopy;
        }

        private readonly List<CloudAgentLogEntry> _logEntryCache = new List<CloudAgentLogEntry>();

        private long _nextEntryId;
    }
}
