using System;

namespace DraveDex.Cloud.Core
{
    /// <summary>
    /// Writes a message to the <see cref="CloudLog"/> once: later messages are held back until <see cref="Reset"/>,
    /// so that a condition that repeats is logged when it starts and not on every repeat.
    /// </summary>
    public class SingleMessageLogger
    {
        private readonly object _lock = new object();
        private bool _logged;

        public SingleMessageLogger(string target)
        {
            Target = target;
        }

        public string Target { get; }

        /// <summary>
        /// Lets the next message be written.
        /// </summary>
        public void Reset()
        {
            lock (_lock)
            {
                _logged = false;
            }
        }

        /// <summary>
        /// Writes the message unless one was written since the last reset; returns whether it was written.
        /// </summary>
        public bool Write(CloudLogPriority priority, string message, Exception exception = null)
        {
            lock (_lock)
            {
                if (_logged)
                    return false;

                _logged = true;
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
