/*
 * Provides a process-wide static front for one IMessagingLogger. Initialize stores the logger, and
 * each Write helper fixes a priority and forwards to it through Instance. Initialize must run
 * before any write, because Instance throws InvalidOperationException while no logger is stored.
 * Calling Initialize again replaces the stored logger.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace ValreNex.Messaging
{
    public static class Logger
    {
        private static IMessagingLogger _logger;

        /// <summary>
        /// Rejects null, so once any call succeeds, Instance cannot return to the uninitialized
        /// state.
        /// </summary>
        public static void Initialize(IMessagingLogger logger)
        {
            if (logger == null)
                throw new ArgumentNullException(nameof(logger));

            _logger = logger;
        }

        public static IMessagingLogger Instance
        {
            get
            {
                if (_logger == null)
                    throw new InvalidOperationException("Messaging Logger is not initialized.");

                return _logger;
            }
        }

        /// <summary>
        /// Every helper below ends here or at Instance, so all of them share the same uninitialized
        /// check.
        /// </summary>
        public static void Write(MessageLogPriority priority, string target, string logThis, Exception exception)
        {
            Instance.Write(priority, target, logThis, exception);
        }

        public static void WriteInformation(string target, string logThis)
        {
            // Calls Instance directly rather than Write; the effect is the same: Information
            // priority with no exception.
            Instance.Write(MessageLogPriority.Information, target, logThis, null);
        }

        public static void WriteWarning(string target, string logThis, Exception exception)
        {
            Write(MessageLogPriority.Warning, target, logThis, exception);
        }

        public static void WriteWarning(string target, string logThis)
        {
            Write(MessageLogPriority.Warning, target, logThis, null);
        }

        public static void WriteError(string target, string logThis, Exception exception)
        {
            Write(MessageLogPriority.Error, target, logThis, exception);
        }

        public static void WriteError(string target, string logThis)
        {
            Write(MessageLogPriority.Error, target, logThis, null);
        }

        public static void WriteDiagnostic(string target, string logThis)
        {
            Write(MessageLogPriority.Diagnostic, target, logThis, null);
        }

        public static void WriteDiagnostic(string target, string logThis, Exception exception)
        {
            Write(MessageLogPriority.Diagnostic, target, logThis, exception);
        }
    }
}
