/*
 * Static logging facade used throughout the core. Every Write goes to the ILogWriter installed by
 * Initialize, then bumps a per-priority counter and stores the entry in a shared in-memory cache
 * that can be read back, and cleared by default. Initialize must be called before the first write,
 * because Instance throws until a writer is set.
 */
using System;
using System.Collections.Generic;

using DraveDex.Cloud.Core.Models;

namespace DraveDex.Cloud.Core
{
    public static class CloudLog
    {
        private static readonly CloudLogEntryCache Cache = new CloudLogEntryCache();

        /// <summary>
        /// Running totals of entries written through Write, one per priority. Nothing here resets
        /// them; they are public setters, so callers can.
        /// </summary>
        public static int ErrorCount { get; set; }
        public static int WarningCount { get; set; }
        public static int InformationCount { get; set; }
        public static int DiagnosticCount { get; set; }

        private static ILogWriter _logger;

        /// <summary>
        /// Can be called again to replace the writer, and that replacement affects every later
        /// write.
        /// </summary>
        public static void Initialize(ILogWriter logger)
        {
            if (null == logger)
                throw new ArgumentNullException("logger");

            _logger = logger;
        }

        public static ILogWriter Instance
        {
            get
            {
                if (null == _logger)
                    throw new InvalidOperationException("Cloud Agent Core Logger is not initialized.");

                return _logger;
            }
        }

        public static void Write(CloudLogPriority priority, string target, string logText, Exception exception)
        {
            // The writer runs first. If it throws, the counters and the cache are not updated for
            // that entry.
            Instance.Write(priority, target, logText, exception);

            UpdateCounts(priority);
            StoreLogEntry(priority, target, logText);
        }

        public static void WriteVerbose(string target, string toLog)
        {
            Write(CloudLogPriority.Diagnostic, target, toLog, null);
        }

        public static void WriteVerbose(string target, string toLog, Exception exception)
        {
            Write(CloudLogPriority.Diagnostic, target, toLog, exception);
        }

        public static void WriteInformation(string target, string toLog)
        {
            Write(CloudLogPriority.Information, target, toLog, null);
        }

        public static void WriteInformation(string target, string toLog, Exception exception)
        {
            Write(CloudLogPriority.Information, target, toLog, exception);
        }

        public static void WriteWarning(string target, string toLog)
        {
            Write(CloudLogPriority.Warning, target, toLog, null);
        }

        public static void WriteWarning(string target, string toLog, Exception exception)
        {
            Write(CloudLogPriority.Warning, target, toLog, exception);
        }

        public static void WriteError(string target, string toLog)
        {
            Write(CloudLogPriority.Error, target, toLog, null);
        }

        public static void WriteError(string target, string toLog, Exception exception)
        {
            Write(CloudLogPriority.Error, target, toLog, exception);
        }

        private static void UpdateCounts(CloudLogPriority priority)
        {
            // Priorities other than these four are written and cached, but not counted.
            switch (priority)
            {
                case CloudLogPriority.Diagnostic:

                    DiagnosticCount++;

                    break;

                case CloudLogPriority.Information:

                    InformationCount++;

                    break;

                case CloudLogPriority.Warning:

                    WarningCount++;

                    break;

                case CloudLogPriority.Error:

                    ErrorCount++;

                    break;
            }
        }

        private static void StoreLogEntry(CloudLogPriority priority, string target, string logText)
        {
            Cache.Add(priority, target, logText);
        }

        /// <summary>
        /// Reading with no argument also empties the cache, so two consecutive calls do not return
        /// the same entries.
        /// </summary>
        public static IList<CloudAgentLogEntry> ReadLogEntryCache()
        {
            return ReadLogEntryCache(true);
        }

        public static IList<CloudAgentLogEntry> ReadLogEntryCache(bool clearAfterRead)
        {
            return Cache.Read(clearAfterRead);
        }
    }
}
