using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using AgentWrapper;
using AgentWrapper.AgentStructs;
using AgentWrapper.WrapperModels;
using DraveDex.Cloud.Core;

namespace DraveDex.Cloud.Agent.Dsp.Adapter
{
    internal static class IotAgentAdapter
    {
        #region Events

        #region MessageReceived

        public static event EventHandler<MessageReceivedEventArgs> MessageReceived;

        #endregion

        #region SendConfirmed

        public static event EventHandler<SendConfirmedEventArgs> SendConfirmed;

        #endregion

        #region FileUploadResponse

        public static event EventHandler<FileUploadResponseEventArgs> FileUploadResponse;

        #endregion

        #region ConnectionStatusChange

        public static event EventHandler<ConnectionStatusEventArgs> ConnectionStatusChange;

        #endregion

        #region LogMessage

        public static event EventHandler<LogEventArgs> LogMessage;

        #endregion

        #region PendingMessageBytes

        /// <summary>
        /// Include all messages and their size that are waiting for
        /// confirmation that the message has been sent.
        /// </summary>
        private static readonly ConcurrentDictionary<string, int> AwaitingConfirmation = new ConcurrentDictionary<string, int>();

        public static int PendingMessagesTotalBytes { get; private set; } = 0;

        internal static void ResetPendingMessageBytes()
        {
            PendingMessagesTotalBytes = 0;
            AwaitingConfirmation.Clear();
        }

        #endregion


        #endregion

        #region Attributes

        private static readonly object AgentLock = new object();
        private static InitConfigurationModel _agentServiceConfiguration;
        private static SecureStringHolder _connectionStringHolder;

        #endregion
#if DEBUG
        internal static bool DisableMessageConfirmation { get; set; }
#else
        internal static bool DisableMessageConfirmation { get; set; }
#endif

        #region Public Api

        public static AgentState State => ConvertState(AgentService.GetState());

        public static void SetCredentials(System.Security.SecureString credentials)
        {
            if (credentials == null)
            {
                throw new ArgumentNullException(nameof(credentials));
            }

            lock (AgentLock)
            {
                if (_connectionStringHolder != null) return;
                _connectionStringHolder = new SecureStringHolder(credentials);
            }
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters",
            MessageId ="DraveDex.Cloud.Agent.Dsp.Adapter.IotAgentAdapter.CheckDspAgentResult(AgentWrapper.IotHubAgentError,System.String)")]
        public static void Start()
        {
            lock (AgentLock)
            {
                Initialize();
                var result = IotHubAgentError.IOTHUBAGENT_KO;
                if (_connectionStringHolder == null)
                {
                    throw new InvalidOperationException("Iot Hub credentials have not been set.");
                }

                _connectionStringHolder.Access(s => result = AgentService.Start(s));
                CheckDspAgentResult(result, "Starting Agent Service");
            }

        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "DraveDex.Cloud.Agent.Dsp.Adapter.IotAgentAdapter.Log(System.String,AgentWrapper.LoggerLevelEnum)")]
        public static void Stop(TimeSpan pendingMessageTimeout)
        {
            lock (AgentLock)
            {
                Log($"Stopping agent with {AwaitingConfirmation.Count} messages ({PendingMessagesTotalBytes} bytes) awaiting confirmation.", LoggerLevelEnum.IOTHUBAGENT_LOGGER_LEVEL_DEBUG);
                var stillWaiting = WaitForPendingMessages(pendingMessageTimeout);
                if (stillWaiting > 0)
                {
                    Log($"Stop timed out with {stillWaiting} messages awaiting confirmation.", LoggerLevelEnum.IOTHUBAGENT_LOGGER_LEVEL_DEBUG);
                }
                AgentService.Stop();
                Log("Native agent shutdown complete.", LoggerLevelEnum.IOTHUBAGENT_LOGGER_LEVEL_DEBUG);
            }
        }

        public static int WaitForPendingMessages(TimeSpan timeout)
        {
            if (PendingMessageCount > 0 && timeout > TimeSpan.Zero)
            {
                var sw = Stopwatch.StartNew();
                while (PendingMessageCount > 0 && sw.Elapsed < timeout)
                {
                    Thread.Sleep(50);
                }
            }
            return PendingMessageCount;
        }

        public static int PendingMessageCount
        {
            get
            {
                lock (AwaitingConfirmation)
                {
                    return AwaitingConfirmation.Count;
                }
            }
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "DraveDex.Cloud.Agent.Dsp.Adapter.IotAgentAdapter.CheckDspAgentResult(AgentWrapper.IotHubAgentError,System.String)")]
        public static void Initialize()
        {
            if (_agentServiceConfiguration != null) return; // Already initialized.
            lock (AgentLock)
            {
                if (_agentServiceConfiguration != null) return;  // Already initialized.
                var config = GetAgentServiceConfiguration();
                CheckDspAgentResult(AgentService.Init(config), "Initialize Agent Service");
                _agentServiceConfiguration = config;
            }
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "DraveDex.Cloud.Agent.Dsp.Adapter.IotAgentAdapter.CheckDspAgentResult(AgentWrapper.IotHubAgentError,System.String)")]
        public static void SendMessage(AgentMessageModel model)
        {
            if (model == null) throw new ArgumentNullException(nameof(model));
            
            lock (AgentLock)
            {
                if (AgentService.GetState() != IotHubAgentState.IOTHUBAGENT_RUNNING)
                {
                    // Rather allow the messages to be queued than try to force
                    // start the agent.  If the state is DspIotHubAgentStop, then
                    // the agent will manually have to be started as it assumes
                    // something bad has happened.
                    return;
                }

                CheckDspAgentResult(AgentService.SendMessage(model), "Could not send message.");
                RegisterPendingMessage(model);
            }
        }


        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "DraveDex.Cloud.Agent.Dsp.Adapter.IotAgentAdapter.CheckDspAgentResult(AgentWrapper.IotHubAgentError,System.String)")]
        public static void UploadFile(string remoteName, byte[] data)
        {
            lock (AgentLock)
            {
                CheckDspAgentResult(AgentService.UploadBlob(data, remoteName), "Could not upload message.");
            }
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "DraveDex.Cloud.Agent.Dsp.Adapter.IotAgentAdapter.CheckDspAgentResult(AgentWrapper.IotHubAgentError,System.String)")]
        public static void SetProxy(string server, int port, string username = null, string password = null)
        {
            var config = new ProxyConfiguration
            {
                host_address = server,
                port = port,
                username = username,
                password = password
            };

            CheckDspAgentResult(AgentService.SetProxy(config), "Could not set proxy.");
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Creates an agent wrapper configuration instance.
        /// </summary>
        /// <returns></returns>
        private static InitConfigurationModel GetAgentServiceConfiguration()
        {
            var config = new InitConfigurationModel
            {
                // AgentWrapper does not consume NuGet package logs so this has to be turned off.
                EnableLogs = false,
                Log = { CallBack = AgentLogCallback },
                FirmwareUpdateCheck = { Enable = false },
                FirmwareUpdateDownload = { Enable = false },
                FirmwareUpdateInstall = { Enable = false },
                Reboot = { Enable = false },
                TimeServiceUrl = null,
                SetTime = { Enable = false},
                GetConnectivity = { Enable = false },
                ConnectionStatus = { Enable = true, CallBack =  DispatchConnectionStatus },
                FileUploadCompleted = { Enable = true, CallBack = DispatchFileUploadCompleted },
                MessageReceived = { CallBack = DispatchMessageReceived },
                Confirmation = { CallBack = DispatchConfirmation }
            };
            return config;
        }

        private static void Log(string logText, LoggerLevelEnum level, Exception error = null)
        {
            var state = ConvertState(AgentService.GetState());
            LogMessage?.Invoke(EventSource, new LogEventArgs(IotAgentLogSource.DspAgent, level, logText, state) { Error = error });
        }

        // ReSharper disable once InconsistentNaming
        private static readonly object EventSource = new object();

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private static void AgentLogCallback(string message)
        {
            try
            {
                var state = ConvertState(AgentService.GetState());
                var level = GetLoggerLevelFromMessage(message);
                LogMessage?.Invoke(EventSource, new LogEventArgs(IotAgentLogSource.NativeAgent, level, message, state));
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"Could not log message '{message}' because: {ex.Message}");
            }
        }


        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private static void DispatchConfirmation(AgentMessageId messageId, IotHubAgentError result)
        {
            try
            {
                if (DisableMessageConfirmation) return;
                ConfirmPendingMessage(messageId);

                SendConfirmed?.Invoke(EventSource, new SendConfirmedEventArgs(messageId.Id, result));
            }
            catch (Exception ex)
            {
                Log($"Problem occurred while handling message confirmation event: {ex.Message}", LoggerLevelEnum.IOTHUBAGENT_LOGGER_LEVEL_ERROR, ex);
            }
        }

        private static void RegisterPendingMessage(AgentMessageModel model)
        {
            lock (AwaitingConfirmation)
            {
                var size = model.Payload?.Length ?? 0;
                var success = AwaitingConfirmation.TryAdd(model.Id, size);
                if (success)
                {
                    PendingMessagesTotalBytes += size;
                }
            }
        }

        private static void ConfirmPendingMessage(AgentMessageId messageId)
        {
            lock (AwaitingConfirmation)
            {
                if (AwaitingConfirmation.TryRemove(messageId.Id, out var size))
                {
                    DecrementPendingMessageBytes(size);
                }
            }
        }

        private static void DecrementPendingMessageBytes(int size)
        {
            PendingMessagesTotalBytes -= size;
            if (PendingMessagesTotalBytes < 0)
            {
                PendingMessagesTotalBytes = 0;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private static IotHubAgentError DispatchMessageReceived(AgentMessageModel messageModel)
        {
            try
            {
                MessageReceived?.Invoke(EventSource, new MessageReceivedEventArgs(messageModel));
                return IotHubAgentError.IOTHUBAGENT_OK;
            }
            catch (Exception ex)
            {
                Log($"Problem occurred handling message received event: {ex.Message}", LoggerLevelEnum.IOTHUBAGENT_LOGGER_LEVEL_ERROR, ex);
                return IotHubAgentError.IOTHUBAGENT_KO;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private static void DispatchFileUploadCompleted(string remoteName, IotHubAgentError result)
        {
            try
            {
                FileUploadResponse?.Invoke(EventSource, new FileUploadResponseEventArgs(remoteName, result));
            }
            catch (Exception ex)
            {
                Log($"Problem occurred handling file upload complete event: {ex.Message}", LoggerLevelEnum.IOTHUBAGENT_LOGGER_LEVEL_ERROR, ex);
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private static void DispatchConnectionStatus(IotHubAgentConnectionState state, IotHubAgentConnectionReason reason)
        {
            try
            {
                ConnectionStatusChange?.Invoke(EventSource, new ConnectionStatusEventArgs(state, reason));
            }
            catch (Exception ex)
            {
                Log($"Problem occurred handling connection status event: {ex.Message}", LoggerLevelEnum.IOTHUBAGENT_LOGGER_LEVEL_ERROR, ex);
            }
        }

        private static void CheckDspAgentResult(IotHubAgentError result, string message)
        {
            if (result == IotHubAgentError.IOTHUBAGENT_OK) return;
            throw DspIotAgentException.Create(message, result);
        }


        private static LoggerLevelEnum GetLoggerLevelFromMessage(string text)
        {
            var level = LoggerLevelEnum.IOTHUBAGENT_LOGGER_LEVEL_ERROR;
            if (string.IsNullOrWhiteSpace(text)) return level;

            var codes = Enum.GetValues(typeof(LoggerLevelEnum));
            foreach (var code in codes)
            {
                if (text.IndexOf(code.ToString(), StringComparison.OrdinalIgnoreCase) < 0) continue;
                level = (LoggerLevelEnum) code;
                break;
            }
            return level;
        }


        private static AgentState ConvertState(IotHubAgentState nativeState)
        {
            switch (nativeState)
            {
                case IotHubAgentState.IOTHUBAGENT_NOT_LOADED:
                    return AgentState.Shutdown;
                case IotHubAgentState.IOTHUBAGENT_STOPPED:
                    return AgentState.Stopped;
                case IotHubAgentState.IOTHUBAGENT_RUNNING:
                    return AgentState.Running;
                default:
                    return AgentState.Unknown;
            }
        }

        #endregion

    }
}
