using System;
using System.Diagnostics.CodeAnalysis;
using ValreNex.Messaging;
using ValreNex.SystemLog;
using DraveDex.Cloud.Core;
using DraveDex.Cloud.Core.Configuration;
using DraveDex.Cloud.Core.Transport;
using PowerMonitoring.LogSubsystem.Pipeline;
using MessagingLogger = PowerMonitoring.LogSubsystem.Pipeline.PipelineMessagingLogger;

namespace DraveDex.Cloud.Agent.Pme
{
    /// <summary>
    ///     Bridge between the Power Monitoring Expert shared libraries and the Cloud Agent.
    /// </summary>
    public static class PmeBridge
    {
        /// <summary>
        /// Whether the system log has been connected.
        /// </summary>
        private static bool _systemLogConnected;

        /// <summary>
        /// Whether the settings provider has been attached.
        /// </summary>
        private static bool _agentSettingsInitialized;

        /// <summary>
        /// Whether the messaging subsystem has been initialized.
        /// </summary>
        private static bool _messagingInitialized;

        /// <summary>
        /// Connects without changing the system log application name.
        /// </summary>
        public static void ConnectSystemLog()
        {
            ConnectSystemLog(null);
        }

        public static void InitializeAgentSettings()
        {
            // Each setup method here runs once per process. Later calls return at once, even with
            // different arguments.
            if (_agentSettingsInitialized)
            {
                return;
            }
            // The flag is set only after Initialize returns, so a call that throws can be retried.
            CloudAgentSettings.Initialize(new PmeCloudAgentSettings());
            _agentSettingsInitialized = true;
        }

        /// <summary>
        ///     Initializes the messaging subsystem.
        /// </summary>
        public static void InitializeMessaging()
        {
            if (_messagingInitialized)
            {
                return;
            }

            // The flag is set only after both the configuration and the logger are in place.
            Configurator.Initialize(new MessagingConfiguration());
            ValreNex.Messaging.Logger.Initialize(new MessagingLogger());
            _messagingInitialized = true;
        }

        /// <summary>
        ///     Hooks up the CloudLog to the PMX system log.
        /// </summary>
        /// <param name="applicationName">The name recorded in the event log.</param>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "This is unsealed log writer.")]
        public static void ConnectSystemLog(string applicationName)
        {
            // Once connected, a second call's applicationName is ignored.
            if (_systemLogConnected)
            {
                return;
            }

            // A blank name keeps the existing application name.
            if (!string.IsNullOrWhiteSpace(applicationName))
            {
                ValreNex.SystemLog.Logger.ApplicationName = applicationName;
            }

            CloudLog.Initialize(new SystemLogWriter());
            _systemLogConnected = true;
        }

        /// <summary>
        /// System log implementation class of <see cref="ILogWriter"/>.
        /// </summary>
        /// <seealso cref="ILogWriter" />
        private class SystemLogWriter : ILogWriter
        {
            /// <summary>
            ///     Logs the specified message.
            /// </summary>
            /// <param name="priority">The priority.</param>
            /// <param name="target">The target.</param>
            /// <param name="message">The message.</param>
            /// <param name="exception">The exception.</param>
            public void Write(CloudLogPriority priority, string target, string message, Exception exception)
            {
                // Every entry is written under LogCategory.Application, whatever its target.
                ValreNex.SystemLog.Logger.Write(Convert(priority), target, LogCategory.Application, message, exception);
            }


            /// <summary>
            ///     Converts the specified log priority into the PMX log priority.
            /// </summary>
            /// <param name="input">The input.</param>
            /// <returns> The PMX log priority.</returns>
            private static LogPriority Convert(CloudLogPriority input)
            {
                switch (input)
                {
                    // Diagnostic and Verbose both map to DiagnosticEvent, so the system log cannot
                    // tell them apart.
                    case CloudLogPriority.Diagnostic:
                    case CloudLogPriority.Verbose:
                        return LogPriority.DiagnosticEvent;
                    case CloudLogPriority.Informational:
                        return LogPriority.InformationalEvent;
                    case CloudLogPriority.Warning:
                        return LogPriority.WarningEvent;
                    case CloudLogPriority.Error:
                        return LogPriority.ErrorEvent;
                    // Any priority not listed is logged as informational.
                    default:
                        return LogPriority.InformationalEvent;
                }
            }
        }
    }
}
