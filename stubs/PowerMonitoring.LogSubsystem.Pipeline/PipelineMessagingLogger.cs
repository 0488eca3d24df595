// Stand-in for the maker's PowerMonitoring.LogSubsystem.Pipeline library: the message bus's log, written to the
// system log.
using System;
using ValreNex.Messaging;
using ValreNex.SystemLog;

namespace PowerMonitoring.LogSubsystem.Pipeline
{
    public class PipelineMessagingLogger : IMessagingLogger
    {
        public void Write(MessageLogPriority priority, string target, string message, Exception exception)
        {
            ValreNex.SystemLog.Logger.Write(ToSystemPriority(priority), target, LogCategory.Application, message, exception);
        }

        private static LogPriority ToSystemPriority(MessageLogPriority priority)
        {
            switch (priority)
            {
                case MessageLogPriority.Diagnostic:
                    return LogPriority.DiagnosticEvent;
                case MessageLogPriority.Warning:
                    return LogPriority.WarningEvent;
                case MessageLogPriority.Error:
                    return LogPriority.ErrorEvent;
                default:
                    return LogPriority.InformationalEvent;
            }
        }
    }
}
