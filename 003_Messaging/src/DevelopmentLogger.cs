/*
 * Logs messaging output to the console and keeps the arguments of the most recent Write call in
 * public properties, so callers can check what was logged last. Each call writes one formatted
 * line, then the exception text when one is given.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace ValreNex.Messaging
{
    public class DevelopmentLogger : IMessagingLogger
    {
        public MessageLogPriority LastPriority { get; private set; }
        public string LastTarget { get; private set; }
        public string LastMessage { get; private set; }
        public Exception LastException { get; private set; }

        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "ValreNex.Messaging.DevelopmentLogger.WriteDebug(System.String)")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "ValreNex.Messaging.DevelopmentLogger.WriteConsole(System.String)")]
        public void Write(MessageLogPriority priority, string target, string message, Exception exception)
        {
            // These are overwritten on every call. A call without an exception sets LastException
            // back to null.
            LastPriority = priority;
            LastTarget = target;
            LastMessage = message;
            LastException = exception;

            // For example, target "Reader", priority Warning and message "late" give "Reader
            // (Warning): late".
            string logMessage = string.Format("{0} ({1}): {2}", target, priority, message);
            WriteConsole(logMessage);
            WriteDebug(logMessage);
            // Exception details follow the summary line only when an exception was passed.
            if (exception == null)
                return;

            WriteConsole(exception.ToString());
            WriteDebug(exception.ToString());
        }

        private static void WriteConsole(string message)
        {
            Console.WriteLine(message);
        }

        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "message")]
        private static void WriteDebug(string message)
        {
        }
    }
}
