// Stand-in for the maker's ValreNex.IONServices library: the services' diagnostic message hub. Each message
// (identifier, level, text, exception) goes to the Published event's subscribers and to System.Diagnostics.Trace;
// verbose messages only while VerboseEnabled is on (appSettings "MessageHub.Verbose", off by default).
using System;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;

namespace ValreNex.IONServices
{
    public enum MessageLevel
    {
        Verbose,
        Information,
        Error,
    }

    public sealed class HubMessage : EventArgs
    {
        public HubMessage(string identifier, MessageLevel level, string text, Exception exception)
        {
            Identifier = identifier;
            Level = level;
            Text = text;
            Exception = exception;
            TimestampUtc = DateTime.UtcNow;
        }

        public string Identifier { get; }

        public MessageLevel Level { get; }

        public string Text { get; }

        public Exception Exception { get; }

        public DateTime TimestampUtc { get; }

        public override string ToString()
        {
            string text = string.Format(CultureInfo.InvariantCulture, "{0:o} {1} [{2}] {3}", TimestampUtc, Level, Identifier, Text);
            return Exception == null ? text : text + Environment.NewLine + Exception;
        }
    }

    public static class MessageHub
    {
        private static bool? s_Verbose;

        /// <summary>Raised for each message sent.</summary>
        public static event EventHandler<HubMessage> Published;

        /// <summary>Whether verbose messages are sent; read from appSettings "MessageHub.Verbose" until set.</summary>
        public static bool VerboseEnabled
        {
            get
            {
                if (!s_Verbose.HasValue)
                {
                    bool verbose;
                    s_Verbose = bool.TryParse(ConfigurationManager.AppSettings["MessageHub.Verbose"], out verbose) && verbose;
                }
                return s_Verbose.Value;
            }
            set { s_Verbose = value; }
        }

        public static void Send(string identifier, string format, params object[] args)
        {
            Publish(identifier, MessageLevel.Information, null, format, args);
        }

        public static void SendVerbose(string identifier, string format, params object[] args)
        {
            if (VerboseEnabled)
            {
                Publish(identifier, MessageLevel.Verbose, null, format, args);
            }
        }

        public static void SendError(string identifier, Exception exception, string format, params object[] args)
        {
            Publish(identifier, MessageLevel.Error, exception, format, args);
        }

        /// <summary>Sends nothing when there is neither text nor exception.</summary>
        private static void Publish(string identifier, MessageLevel level, Exception exception, string format, object[] args)
        {
            if (string.IsNullOrEmpty(format) && exception == null)
            {
                return;
            }

            string text = format ?? string.Empty;
            if (args != null && args.Length > 0)
            {
                text = string.Format(CultureInfo.InvariantCulture, text, args);
            }

            var message = new HubMessage(identifier, level, text, exception);
            if (level == MessageLevel.Error)
            {
                Trace.TraceError(message.ToString());
            }
            else
            {
                Trace.WriteLine(message.ToString());
            }
            Published?.Invoke(null, message);
        }
    }
}
