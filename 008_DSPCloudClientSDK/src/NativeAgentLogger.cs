using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using AgentWrapper;
using DraveDex.Cloud.Core;
using DraveDex.Cloud.Agent.Dsp.Adapter;

namespace DraveDex.Cloud.Agent.Dsp
{
    /// <summary>
    /// Saves native agent logs to to a local file.
    /// </summary>
    public class NativeAgentLogger
    {
        /// <summary>
        /// Buffered log event queue
        /// </summary>
        private readonly ConcurrentQueue<String> _pendingOutputQueue = new ConcurrentQueue<string>();
        /// <summary>
        /// RegEx to remove excess white spaces from log lines
        /// </summary>
        private readonly Regex _entryCleaner = new Regex(@"\s+", RegexOptions.Compiled);

        /// <summary>
        /// The log target
        /// </summary>
        private const String LOG_TARGET = "Native Agent Logs";

        /// <summary>
        /// The default log file size (2 MB)
        /// </summary>
        private const Int32 DEFAULT_LOG_FILE_SIZE = 2097152;

        /// <summary>
        /// The default number of lines to trim from log when size is exceeded
        /// </summary>
        private const Int32 DEFAULT_TRIM_LINES = 1000;

        /// <summary>
        /// The maximum failures in row to allow log to append, after which we'll deactivate it to remove LOTS of logging noise
        /// </summary>
        private const Int32 MAX_WRITE_FAILURES = 100;

        /// <summary>
        /// The timestamp format (main things is to keep sub-seconds from showing up)
        /// </summary>
        private const String TIMESTAMP_FORMAT = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// The log file information
        /// </summary>
        private FileInfo _logFileInfo;

        /// <summary>
        /// The log file name.
        /// </summary>
        public const String LogFileName = "DspIotHub.log";

        /// <summary>
        /// Gets or sets a value indicating whether to include native file details from where in code the log is recorded (may make logs cluttered)
        /// </summary>
        /// <value>
        ///   <c>true</c> if include native file details; otherwise, <c>false</c>.
        /// </value>
        public Boolean IncludeNativeFileDetails { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to copy native agent logs to trace output. Requires
        /// user opt-in via the TraceNativeAgentLogs config 
        /// key.
        /// </summary>
        /// <value>
        ///   <c>true</c> if logs will be written to Trace as well; otherwise, <c>false</c>.
        /// </value>
        public Boolean WriteToTrace { get; set; }

        /// <summary>
        /// Gets or sets the maximum size of the log file (in bytes). File is trimmed when size exceeds this.
        /// </summary>
        /// <value>
        /// The size of the maximum log.
        /// </value>
        public Int32 MaxLogSize { get; set; }

        /// <summary>
        /// Gets or sets the number of lines to trim when max log size has been exceeded.
        /// </summary>
        /// <value>
        /// The number of lines to trim.
        /// </value>
        public Int32 NumberOfLinesToTrim { get; set; }

        /// <summary>
        /// Gets or sets the log file directory. Must be set or you will never receive logs from native agent.
        /// </summary>
        /// <value>
        /// The log file directory.
        /// </value>
        public String LogFileDirectory { get; set; }

        /// <summary>
        /// Gets the number of failed write count. Mainly to prevent use from filling file system
        /// if we cannot write for permissions reasons.
        /// </summary>
        /// <value>
        /// The failed count.
        /// </value>
        public Int32 FailedWriteCount { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="NativeAgentLogger"/> class.
        /// </summary>
        /// <param name="logFileDirectory">The log file directory.</param>
        public NativeAgentLogger(String logFileDirectory)
        {
            // The file size limit defaults to 2097152 bytes (2 MB) and the trim count defaults to
            // 1000 lines.
            MaxLogSize = CoreExtensions.ReadSetting("NativeLogFileSize",
                DEFAULT_LOG_FILE_SIZE);
            NumberOfLinesToTrim = CoreExtensions.ReadSetting("NativeLogTrimLines",
                DEFAULT_TRIM_LINES);
            IncludeNativeFileDetails =
                CoreExtensions.IsSettingActive("NativeAgentLogDetails");
            WriteToTrace = CoreExtensions.IsSettingActive("TraceNativeAgentLogs");
            LogFileDirectory = logFileDirectory;
            // This must run after LogFileDirectory is assigned, because it reads that property.
            InitializeLogFile();
        }

        /// <summary>
        /// Initializes the log file.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void InitializeLogFile()
        {
            // With no directory, _logFileInfo stays null. Write then still copies to Trace but
            // never touches a file, and it returns false.
            if (String.IsNullOrWhiteSpace(LogFileDirectory))
            {
                return;
            }

            try
            {
                Directory.CreateDirectory(LogFileDirectory);

                string fileName = Path.Combine(LogFileDirectory, LogFileName);
                _logFileInfo = new FileInfo(fileName);

                if (!_logFileInfo.Exists)
                {
                    //create file
                    File.WriteAllText(fileName, String.Empty);
                    // FileInfo caches Exists and Length when first queried, so it is refreshed
                    // after the file is created.
                    _logFileInfo.Refresh();
                }
            }
            catch (Exception e)
            {
                CloudLog.WriteInformation(LOG_TARGET,
                    String.Format("Could not create native agent log folder '{0}': {1}", LogFileDirectory,
                        e.Message));
                // After a setup failure, file logging stays off for this instance; it is never
                // retried.
                _logFileInfo = null;
            }
        }

        /// <summary>
        /// Writes native agent log event to log. Log is rejected if it did not originate
        /// with native agent.
        /// </summary>
        /// <param name="logEvent">The log event.</param>
        /// <returns><c>true</c>if event had been logged, <c>false</c> if log was ignored or target file is
        /// not available.</returns>
        public Boolean Write(LogEventArgs logEvent)
        {
            // The null-conditional operator turns a null event into a null source. That is not
            // NativeAgent, so the event is rejected instead of throwing.
            if (logEvent?.Source != IotAgentLogSource.NativeAgent)
            {
                return false;
            }

            String message = GetLogEventMessage(logEvent);

            // Trace output happens before the file check, so tracing keeps working when the file
            // is unavailable or has been disabled.
            if (WriteToTrace)
            {
                Trace.WriteLine(message, "DspIotHub");
            }

            if (_logFileInfo == null)
            {
                return false;
            }

            // The file is only checked for trimming after an append succeeds.
            if (AppendLogEntry(message))
            {
                TrimLogFile();
            }

            return true;
        }

        /// <summary>
        /// Appends the log entry to existing file.
        /// </summary>
        /// <param name="entry">The entry.</param>
        /// <returns><c>true</c> if success, <c>false</c> if file write operation was not possible.</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private Boolean AppendLogEntry(string entry)
        {
            //queue log line to be appended to file - log entries may arrive on multiple threads
            //and if we just write the file, we may actually corrupt it.
            _pendingOutputQueue.Enqueue(entry);
            // The entry is queued before the write is attempted. If the write throws, entries not
            // yet written stay queued and go out with the next successful append.
            try
            {
                using (StreamWriter streamWrite = _logFileInfo.AppendText())
                {                    
                    //pull queued events from queue and save them to file
                    String pending;
                    // One call may write entries queued by other threads. File order follows
                    // dequeue order.
                    while (_pendingOutputQueue.TryDequeue(out pending))
                    {
                        streamWrite.WriteLine(pending);
                    }
                }

                //reset failed count
                FailedWriteCount = 0;
                return true;
            }
            catch (Exception e)
            {
                // Only the first failure in a run is logged, so a broken file does not produce a
                // log line for every entry.
                if (FailedWriteCount == 0)
                {
                    CloudLog.WriteInformation(LOG_TARGET,
                        string.Format("Cannot write native agent log message to file '{0}': {1}",
                            _logFileInfo.FullName,
                            e.Message), e);
                }

                //bump this up, or else...
                FailedWriteCount++;

                //to prevent from trying to write the entire time and causing all sorts of
                //havoc, deactivate log if too many errors
                if (FailedWriteCount > MAX_WRITE_FAILURES)
                {
                    // Any successful append resets the counter. After more than 100 consecutive
                    // failures (the 101st), file logging is turned off for this instance.
                    CloudLog.WriteInformation(LOG_TARGET,
                        string.Format("Native agent log write failed {0} times. Disabling native agent log.",
                            FailedWriteCount), e);
                    // A null file makes Write return false and makes TrimLogFile return early from
                    // now on.
                    _logFileInfo = null;
                }

                return false;
            }
        }

        /// <summary>
        /// Trims the log file.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void TrimLogFile()
        {
            if (_logFileInfo == null)
            {
                return;
            }

            // Length is cached, so the file is refreshed to see the size after the append.
            _logFileInfo.Refresh();

            // The limit is in bytes, but the trim removes a fixed number of lines from the start.
            // For example, 1000 lines of about 100 characters frees about 100 KB. The file can
            // stay over the limit and be trimmed again on the next write.
            if (_logFileInfo.Length > MaxLogSize)
            {
                string trimStep = "starting trim operation";
                string tempFile = null;
                try
                {
                    string logFileName = _logFileInfo.FullName;
                    // GetTempFileName creates an empty file, which WriteAllLines then overwrites.
                    tempFile = Path.GetTempFileName();

                    // ReadLines is lazy. WriteAllLines reads the original file completely before
                    // it is deleted. If the file has fewer lines than the trim count, the result
                    // is an empty file.
                    var linesToKeep = File.ReadLines(logFileName).Skip(NumberOfLinesToTrim);

                    //write lines to temp file
                    trimStep = "write to temp file";
                    File.WriteAllLines(tempFile, linesToKeep);

                    trimStep = "delete original file";
                    // File.Move fails when the destination exists, so the original file is deleted
                    // first.
                    File.Delete(logFileName);

                    trimStep = "move trimmed file";
                    File.Move(tempFile, logFileName);

                    trimStep = "delete temp file";
                    File.Delete(tempFile);
                }
                catch (Exception e)
                {
                    CloudLog.WriteInformation(LOG_TARGET,
                        String.Format("A problem occurred during log file trim while {0}: {1}",
                            trimStep,
                            e.Message), e);
                }
                finally
                {
                    // This removes a temp file left behind when a step failed before the move.
                    // Errors during this cleanup are ignored.
                    if (tempFile != null && File.Exists(tempFile))
                    {
                        try
                        {
                            File.Delete(tempFile);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    // The refresh keeps the cached FileInfo in line with the replacement file.
                    _logFileInfo.Refresh();
                }
            }
        }

        /// <summary>
        /// Gets the log event message.
        /// </summary>
        /// <param name="args">The <see cref="LogEventArgs"/> instance containing the event data.</param>
        /// <returns>String that can be written to output device.</returns>
        private string GetLogEventMessage(LogEventArgs args)
        {
            // The time is UTC, truncated to whole seconds.
            string timestamp = DateTime.UtcNow.ToString(TIMESTAMP_FORMAT);
            var priorityIndicator = GetPriorityIndicator(args.Level);
            string entry = IncludeNativeFileDetails
                ? String.Format("{0} [{1}][{2}] {3} ({4}) {5}", timestamp, priorityIndicator, args.Source,
                    args.Message,
                    args.State, args.FileInfo)
                : String.Format("{0} [{1}][{2}] {3} ({4})", timestamp, priorityIndicator, args.Source,
                    args.Message, args.State);

            // Runs of whitespace, including line breaks, collapse to one space, so each entry
            // stays on one line. For example, "a\r\n  b" becomes "a b".
            entry = _entryCleaner.Replace(entry, " ");
            // Trim removes the trailing space left when FileInfo is empty.
            return entry.Trim();
        }

        /// <summary>
        /// Gets the priority indicator.
        /// </summary>
        /// <param name="level">The native log level.</param>
        /// <returns>3 character indicator</returns>
        private static string GetPriorityIndicator(LoggerLevelEnum level)
        {
            // Every result is three characters long, and unlisted levels map to "UNK".
            switch (level)
            {
                case LoggerLevelEnum.IOTHUBAGENT_LOGGER_LEVEL_DEBUG:
                    return "DBG";
                case LoggerLevelEnum.IOTHUBAGENT_LOGGER_LEVEL_INFO:
                    return "INF";
                case LoggerLevelEnum.IOTHUBAGENT_LOGGER_LEVEL_ERROR:
                    return "ERR";
                case LoggerLevelEnum.IOTHUBAGENT_LOGGER_LEVEL_DISABLED:
                    return "DIS";
                default:
                    return "UNK";
            }
        }
    }
}
