using System;
using System.Diagnostics;

namespace DraveDex.Cloud.Core
{
    /// <summary>
    /// Provides an implementation of a log writer for diagnostic traces.
    /// </summary>
    public class DiagnosticTraceLogWriter : ILogWriter
    {
        /// <summary>
        /// Writes the given message text to the diagnostic trace system.
        /// </summary>
        /// <param name="priority">
        /// Priority level of the message.
        /// </param>
        /// <param name="target">
        /// Target, or category, of the message.
        /// </param>
        /// <param name="message">
        /// Text to write.
        /// </param>
        /// <param name="exception">
        /// Exception that caused the trace.
        /// </param>
        public void Write(CloudLogPriority priority, string target, string message, Exception exception)
        {
            // Only the first character of the priority name is written, so priorities sharing a
            // first letter print the same tag. The target is the trace category.
            Trace.WriteLine($"[{priority.ToString()[0]}] {message}", target);

            if (exception != null)
            {
                // The full ToString output, including the stack trace, goes on a separate trace
                // line.
                Trace.WriteLine(exception.ToString(), target);
            }
        }
    }
}
