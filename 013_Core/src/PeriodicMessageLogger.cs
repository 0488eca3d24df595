using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;

namespace DraveDex.Cloud.Core
{
    /// <summary>
    /// Provides support for periodic logging of messages.
    /// </summary>
    /// <remarks>
    /// This logger can be used to gather repetitive messages that would spam the logs if logged individually into 
    /// single summary entries.
    /// </remarks>
    /// <seealso cref="IDisposable" />
    public sealed class PeriodicMessageLogger : IDisposable
    {
        private readonly Timer _timer;

        /// <summary>
        /// Gets the target used for generating log entries.
        /// </summary>
        public string Target { get; }

        /// <summary>
        /// Gets the time period that governs log generation.
        /// </summary>
        public TimeSpan Period { get; }

        /// <summary>
        /// The set of messages being tracked within the defined period (key) and the duplicate count 
        /// since last log entry (value).
        /// </summary>
        private readonly Dictionary<string, int> _tracker = new Dictionary<string, int>();

        /// <summary>
        /// Initializes a new instance of the <see cref="PeriodicMessageLogger"/> class
        /// using the specified log <paramref name="target"/> and <paramref name="period"/>.
        /// </summary>
        /// <param name="target">
        /// Category of the message for the logger.
        /// </param>
        /// <param name="period">
        /// Period of time that groups individual messages for reporting.
        /// </param>
        public PeriodicMessageLogger(string target, TimeSpan period)
        {
            Target = target;
            Period = period;

            // One-shot timer: the first check runs one period after construction and each callback
            // reschedules itself, so checks never overlap however slow logging is. The period must
            // be non-negative or -1 ms.
            _timer = new Timer(CheckLogMessages, null, period, Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// Performs a thread-safe write of the given priority, text, and optional exception.
        /// </summary>
        /// <param name="priority">
        /// Priority level of the log message (initial details only).
        /// </param>
        /// <param name="logText">
        /// Text of the log message (initial details only).
        /// </param>
        /// <param name="exception">
        /// Exception related to the log message (initial details only).
        /// </param>
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed")]
        public void Write(CloudLogPriority priority, string logText, Exception exception = null)
        {
            // CloudLog.Write is called inside the lock, so concurrent writers wait for it.
            lock (_tracker)
            {
                // Only the first occurrence of an exact text is logged with its priority and
                // exception. Keys are never removed, so later occurrences are only counted for the
                // life of the logger; for example, five writes in one period give one entry, then
                // "repeated 4 times". A null logText throws, as Dictionary rejects null keys.
                if (!_tracker.ContainsKey(logText))
                {
                    CloudLog.Write(priority, Target, logText, exception);
                    _tracker[logText] = 0;
                }
                else
                {
                    // The priority and exception of repeats are dropped.
                    _tracker[logText] = _tracker[logText] + 1;
                }
            }
        }

        /// <summary>
        /// Performs a thread-safe write of the given information text using the specified exception.
        /// </summary>
        /// <param name="logText">
        /// Text of the log message (initial details only).
        /// </param>
        /// <param name="exception">
        /// Exception related to the log message (initial details only).
        /// </param>
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed")]
        public void WriteInformation(string logText, Exception exception = null)
        {
            Write(CloudLogPriority.Information, logText, exception);
        }

        /// <summary>
        /// Performs a thread-safe write of the given error text using the specified exception.
        /// </summary>
        /// <param name="logText">
        /// Text of the log message (initial details only).
        /// </param>
        /// <param name="exception">
        /// Exception related to the log message (initial details only).
        /// </param>
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed")]
        public void WriteError(string logText, Exception exception = null)
        {
            Write(CloudLogPriority.Error, logText, exception);
        }

        /// <summary>
        /// Performs a thread-safe write of the given diagnostic text using the specified exception.
        /// </summary>
        /// <param name="logText">
        /// Text of the log message (initial details only).
        /// </param>
        /// <param name="exception">
        /// Exception related to the log message (initial details only).
        /// </param>
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed")]
        public void WriteDiagnostic(string logText, Exception exception = null)
        {
            Write(CloudLogPriority.Diagnostic, logText, exception);
        }

        /// <summary>
        /// Performs a thread-safe write of the given warning text using the specified exception.
        /// </summary>
        /// <param name="logText">
        /// Text of the log message (initial details only).
        /// </param>
        /// <param name="exception">
        /// Exception related to the log message (initial details only).
        /// </param>
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed")]
        public void WriteWarning(string logText, Exception exception = null)
        {
            Write(CloudLogPriority.Warning, logText, exception);
        }

        /// <summary>
        /// Gets all pending messages to log.
        /// </summary>
        /// <param name="state">
        /// Internal state of the timer.
        /// </param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void CheckLogMessages(object state)
        {
            try
            {
                lock (_tracker)
                {
                    // Keys is copied because assigning values while enumerating it can invalidate
                    // the enumerator.
                    foreach (var key in _tracker.Keys.ToArray())
                    {
                        if (_tracker[key] != 0)
                        {
                            // Summaries are always Information, whatever the original priority;
                            // texts with no repeats this period are not mentioned.
                            CloudLog.Write(CloudLogPriority.Information, Target, $"The message '{key}' has been repeated {_tracker[key]} times.", null);
                            // The key stays with count 0, so the next summary counts only repeats
                            // from the next period.
                            _tracker[key] = 0;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // swallow the exception because we don't control of the logging will act in this context
                // and the timer will lose its reference to the callback preventing further entries from
                // being logged
            }

            try
            {
                // Rescheduled outside the first try so a logging failure still leaves later checks
                // scheduled.
                _timer.Change(Period, Timeout.InfiniteTimeSpan);
            }
            catch (ObjectDisposedException)
            {
                // the logger has been disposed; no further entries are scheduled
            }
        }

        /// <summary>
        /// Stops the timer on this periodic message logger.
        /// </summary>
        public void Dispose()
        {
            // Repeats counted since the last check are never reported after this, though Write
            // still logs texts not seen before.
            _timer.Dispose();
        }
    }
}
