// Stand-in for the maker's ValreNex.SystemLog library: the sink that a program registers for the
// framework's ILogger (in its "unity" configuration section); it writes the framework's log entries
// to the system log.
using System;
using Framework.Interfaces.Diagnostic;

namespace ValreNex.SystemLog
{
    public class SystemLogWriter : ILogger
    {
        public void Log(LogEntry entry)
        {
            if (entry == null)
            {
                throw new ArgumentNullException("entry");
            }

            Logger.Write(ToSystemPriority(entry.Priority), entry.Location, LogCategory.Application, entry.Message, entry.ExtendedInformation as Exception);
        }

        private static LogPriority ToSystemPriority(Framework.Interfaces.Diagnostic.LogPriority priority)
        {
            switch (priority)
            {
                case Framework.Interfaces.Diagnostic.LogPriority.Error:
                    return LogPriority.Error;
                case Framework.Interfaces.Diagnostic.LogPriority.Warning:
                    return LogPriority.Warning;
                case Framework.Interfaces.Diagnostic.LogPriority.Information:
                    return LogPriority.Informational;
                default:
                    return LogPriority.DiagnosticSuccess;
            }
        }
    }
}
