// Stand-in for the maker's ValreNex.SystemLog library: a small logger that writes entries at or above
// its threshold to the console, the application's log file and the system log file, as its mode says.
using System;
using System.Configuration;
using System.Globalization;
using System.IO;

namespace ValreNex.SystemLog
{
    public static class Logger
    {
        [Flags]
        public enum LoggingMode
        {
            None = 0,
            Console = 1,
            ApplicationLogfile = 2,
            EventLog = 4,
            Diagnostic = 8,
            System = EventLog,
            SingleApplicationLogfileAndEventLog = ApplicationLogfile | EventLog,
            All = Console | ApplicationLogfile | EventLog
        }

        private static readonly object s_Lock = new object();
        private static LoggingMode s_Mode;
        private static string s_LogName;
        private static LogPriority s_Threshold = LogPriority.Warning;

        public static string ApplicationName { get; set; }

        /// <summary>The folder of the log files: the LogFolder setting, else the program's folder.</summary>
        public static string LogFolder =>
            ConfigurationManager.AppSettings["LogFolder"] ?? AppDomain.CurrentDomain.BaseDirectory;

        public static void Initialize(string applicationName, string logName, LoggingMode mode)
        {
            ApplicationName = applicationName;
            s_LogName = logName;
            s_Mode = mode;
        }

        public static void Initialize(string applicationName, string logName, LoggingMode mode, LogCategory category)
        {
            Initialize(applicationName, logName, mode);
        }

        public static void Reset()
        {
            ApplicationName = null;
            s_LogName = null;
            s_Mode = LoggingMode.None;
            s_Threshold = LogPriority.Warning;
        }

        public static void SetThreshold(LogPriority threshold)
        {
            s_Threshold = threshold;
        }

        public static void WriteInformation(string message)
        {
            Write(LogPriority.Informational, ApplicationName, LogCategory.ServiceError, message, null);
        }

        public static void WriteInformation(string target, string format, params object[] args)
        {
            WriteInformation(null, target, format, args);
        }

        public static void WriteInformation(Exception exception, string target, string format, params object[] args)
        {
            Write(LogPriority.Informational, target, LogCategory.Application, Format(format, args), exception);
        }

        public static void WriteDiagnostic(string message)
        {
            Write(LogPriority.DiagnosticEvent, ApplicationName, LogCategory.Application, message, null);
        }

        public static void WriteDiagnostic(string target, string format, params object[] args)
        {
            WriteDiagnostic(null, target, format, args);
        }

        public static void WriteDiagnostic(Exception exception, string target, string format, params object[] args)
        {
            Write(LogPriority.DiagnosticEvent, target, LogCategory.Application, Format(format, args), exception);
        }

        public static void Write(LogPriority priority, string target, string message)
        {
            Write(priority, target, LogCategory.Application, message, null);
        }

        public static void Write(LogPriority priority, string target, string message, Exception exception)
        {
            Write(priority, target, LogCategory.Application, message, exception);
        }

        public static void Write(LogPriority priority, string target, LogCategory category, string message)
        {
            Write(priority, target, category, message, null);
        }

        public static void Write(LogPriority priority, string target, LogCategory category, string message, Exception exception)
        {
            if (priority < s_Threshold)
            {
                return;
            }

            string line = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss} {1} [{2}] {3}: {4}{5}",
                DateTime.Now, priority, category, target, message,
                exception == null ? string.Empty : Environment.NewLine + exception);
            lock (s_Lock)
            {
                if ((s_Mode & LoggingMode.Console) != 0)
                {
                    System.Console.WriteLine(line);
                }
                if ((s_Mode & (LoggingMode.ApplicationLogfile | LoggingMode.Diagnostic)) != 0)
                {
                    Append(ApplicationName, line);
                }
                if ((s_Mode & LoggingMode.EventLog) != 0)
                {
                    Append(s_LogName, ApplicationName + ": " + line);
                }
            }
        }

        private static string Format(string format, object[] args)
        {
            return args == null || args.Length == 0 ? format : string.Format(CultureInfo.CurrentCulture, format, args);
        }

        private static void Append(string name, string line)
        {
            Directory.CreateDirectory(LogFolder);
            File.AppendAllText(Path.Combine(LogFolder, (name ?? "System") + ".log"), line + Environment.NewLine);
        }
    }
}
