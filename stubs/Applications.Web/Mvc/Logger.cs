// Stand-in for the maker's web framework (Applications.Web): the web applications' logger. It writes to the system log
// (ValreNex.SystemLog) when the host has initialized it, else to System.Diagnostics.Trace (web.config can route the trace).
using System;
using System.Diagnostics;
using System.Globalization;
using SystemLog = ValreNex.SystemLog.Logger;
using SystemLogCategory = ValreNex.SystemLog.LogCategory;
using SystemLogPriority = ValreNex.SystemLog.LogPriority;

namespace Applications.Web.Mvc
{
    public sealed class Logger
    {
        private const string DefaultSource = "Applications.Web";

        private Logger()
        {
        }

        /// <summary>Gets the logger.</summary>
        public static Logger Instance { get; } = new Logger();

        /// <summary>
        /// Logs an error.
        /// </summary>
        /// <param name="exception">The exception that caused the error, or <c>null</c>.</param>
        /// <param name="source">What logs the error (a service name, a controller), or <c>null</c>.</param>
        /// <param name="format">The message, a composite format string of <paramref name="args"/>.</param>
        /// <param name="args">The values of the message's format items.</param>
        public void LogError(Exception exception, object source, string format, params object[] args)
        {
            string message = args == null || args.Length == 0 ? format : string.Format(CultureInfo.CurrentCulture, format, args);
            string target = GetSourceName(source);
            if (SystemLog.ApplicationName != null)
            {
                SystemLog.Write(SystemLogPriority.Error, target, SystemLogCategory.Application, message, exception);
            }
            else
            {
                Trace.TraceError("{0}: {1}{2}", target, message, exception == null ? string.Empty : Environment.NewLine + exception);
            }
        }

        private static string GetSourceName(object source)
        {
            if (source == null)
            {
                return DefaultSource;
            }
            return source as string ?? source.GetType().FullName;
        }
    }
}
