using System;
using System.Collections.Generic;

namespace DraveDex.Cloud.Core
{
    /// <summary>
    /// Writes each message to the <see cref="CloudLog"/> once: a message written before is held back until
    /// <see cref="Reset"/>, so that a condition that repeats is logged when it starts and not on every repeat.
    /// </summary>
    public class SingleMessageLogger
    {
        private readonly object _lock = new object();
        private readonly HashSet<string> _logged = new HashSet<string>();

        public SingleMessageLogger(string target)
        {
            Target = target;
        }

        public string Target { get; }

        /// <summary>
        /// Lets every message be written again.
        /// </summary>
        public void Reset()
        {
            lock (_lock)
            {
                _logged.Clear();
            }
        }

        /// <summary>
        /// Writes the message unless it was written since the last reset; returns whether it was written.
        /// </summary>
        public bool Write(CloudLogPriority priority, string message, Exception exception = null)
        {
            lock (_lock)
            {
                if (!_logged.Add(message ?? string.Empty))
                    return false;
            }

            CloudLog.Write(priority, Target, message, exception);
            return true;
        }

        public bool WriteInformation(string message, Exception exception = null)
        {
            return Write(CloudLogPriority.Information, message, exception);
        }

        public bool WriteWarning(string message, Exception exception = null)
        {
            return Write(CloudLogPriority.Warning, message, exception);
        }

        /// <summary>
        /// Writes the message unless <paramref name="logged"/> says it was written already, and sets it.
        /// </summary>
        public bool WriteInformation(ref bool logged, string message)
        {
            return Write(ref logged, CloudLogPriority.Information, message, null);
        }

        public bool WriteWarning(ref bool logged, string message, Exception exception)
        {
            return Write(ref logged, CloudLogPriority.Warning, message, exception);
        }

        public bool WriteDiagnostic(ref bool logged, string message, Exception exception)
        {
            return Write(ref logged, CloudLogPriority.Diagnostic, message, exception);
        }

        private bool Write(ref bool logged, CloudLogPriority priority, string message, Exception exception)
        {
            if (logged)
                return false;

            logged = true;
            CloudLog.Write(priority, Target, message, exception);
            return true;
        }
    }
}
