using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using AgentWrapper.WrapperModels;
using Newtonsoft.Json.Linq;
using DraveDex.Cloud.Agent.Dsp.Adapter;
using DraveDex.Cloud.Core;
using DraveDex.Cloud.Core.Commands;
using DraveDex.Cloud.Core.Configuration;
using DraveDex.Cloud.Core.Diagnostics;
using DraveDex.Cloud.Core.Models;
using DraveDex.Cloud.Core.Transport;

namespace DraveDex.Cloud.Agent.Dsp
{
    /// <summary>
    /// Sends and receives messages to the Data Service Platform.
    /// </summary>
    public sealed class DspPlatformClient : ICloudDataClient, IMessageTransport
    {
        #region Constants

        private const string LOG_TARGET = "DSP Client";

        /// <summary>
        /// Agent setting representing the timeout in seconds for reconnect operations.
        /// </summary>
        private const string RECONNECT_TIMEOUT_SETTING = "ConnectionTimeoutSeconds";

        private const int DEFAULT_RECONNECT_TIMEOUT_SECONDS = 60;
        private const int MAXIMUM_RECONNECT_TIMEOUT_SECONDS = 300;

        /// <summary>
        /// Agent setting representing the number of seconds to delay for reconnect operations.
        /// </summary>
        private const string RECONNECT_DELAY_SETTING = "ReconnectDelaySeconds";

        private const int DEFAULT_RECONNECT_DELAY_SECONDS = 5;
        private const int MAXIMUM_RECONNECT_DELAY_SECONDS = 120;

        /// <summary>
        /// Agent setting representing the maximum number of bytes in the send queue.
        /// </summary>
        /// <remarks>
        /// This value limits the size of cloud messages directory. Use this value to prevent
        /// the agent from using too much disk space.
        /// </remarks>
        private const string PENDING_MESSAGE_BYTES_SETTING = "MaximumPendingMessageBytes";

        /// <summary>
        /// This limit (1gb) is for millions of sent messages, but no pending messages.
        /// The pending message byte count could be increased for pending messages.
        /// Pending messages are removed from the SDK cache after they've been confirmed.
        /// </summary>
        private const int DEFAULT_PENDING_MESSAGE_BYTES = 1024 * 1024 * 1024;
        /// <summary>
        /// 300 * 1024 = 307,200 bytes is the lowest accepted pending byte limit.
        /// </summary>
        private const int MINIMUM_PENDING_MESSAGE_BYTES = 300 * 1024;
        /// <summary>
        /// This stays below int.MaxValue (2,147,483,647) because the limit is an int. The default
        /// of 1024^3 = 1,073,741,824 also fits.
        /// </summary>
        private const int MAXIMUM_PENDING_MESSAGE_BYTES = 1900000000;

        #endregion

        #region Fields

        private CloudMessageLimiter _pendingMessageLimiter;

        private readonly MessageDispatcher _dispatcher;
        private readonly IMessageFragmentState _fragmentState;
        private DspConnectionHeartbeat _heartbeat;
        private static NativeAgentLogger _nativeAgentLog;
        private readonly MessageUploader _messageUploader;
        private readonly TransportControllerManager _transportController;
        private int _messagesDroppedFromExcessPendingBytes;
        private static string _proxyHost;
        private static int _proxyPort;
        private string _trigger;
        private static bool _created;
        private int _reconnectCount;

        #endregion

        #region Static Constructor

        static DspPlatformClient()
        {
            // The adapter is static and can send log messages at any time.
            IotAgentAdapter.LogMessage += DspAgent_LogMessage;

            // Native log can be deleted. Some external systems create log directories.
            // So the initialize needs to re-create the log directory prior to being used.
            IotAgentAdapter.Initialize();
        }

        public static void SetNativeAgentLogDirectory(string path)
        {
            // Until this is called, native agent log events are written to CloudLog.
            _nativeAgentLog = new NativeAgentLogger(path);
        }

        #endregion

        #region Constructors

        [SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "DspPlatformClient")]
        public DspPlatformClient()
        {
            // The flag is static and is set only at the end of a successful constructor. A
            // constructor that throws leaves it false, and Dispose clears it so a new instance can
            // be created.
            if (_created)
            {
                throw new InvalidOperationException(string.Format("Only once instance of {0} may exist in a process.", nameof(DspPlatformClient)));
            }

            try
            {
                // Automatically setup a fragment state implementation with partial obj cache cleanup.
                _fragmentState = MessageDefragmenter.Reset(new MessageFragmentState());
                // The dispatcher gets a delegate and reads the single fragment state owned by this
                // instance.
                _dispatcher = new MessageDispatcher(GetFragmentState);
                _dispatcher
                    .AddHandler("Command", ProcessCommandMessage)
                    .AddHandler("*", LogInvalidMessageReceived);
                _messageUploader = new MessageUploader(this);
                _transportController = new TransportControllerManager(this);

                IotAgentAdapter.SendConfirmed += MessageSendConfirmed;
                IotAgentAdapter.MessageReceived += MessageReceived;
                IotAgentAdapter.FileUploadResponse += AgentFileUploadComplete;
                IotAgentAdapter.ConnectionStatusChange += AgentConnectionStatusChange;
                // The proxy is read in the constructor, so SetProxy must be called before the
                // instance is created. Otherwise the system proxy probe is used.
                ConfigureProxy();

                // The limiter exists before the Changed handler is attached, so a settings change
                // always finds one to replace.
                UpdatePendingMessageLimit();

                CloudAgentSettings.Changed += CloudAgentSettingsOnChanged;

                MessageLimitActive = false; // This property works like an event handler to avoid spamming the logs.

                _created = true;
            }
            catch (DspClientException)
            {
                // DspClientException is rethrown unchanged so that it is not wrapped twice by the
                // general handler below.
                throw;
            }
            catch (Exception e)
            {
                throw new DspClientException(string.Format("Could not initialize cloud agent: {0}", e.Message), e);
            }
        }


        private void CloudAgentSettingsOnChanged(object sender, CloudSettingsChangedEventArgs e)
        {
            if (e == null) throw new ArgumentNullException("e");

            // Only these two settings are reacted to. A change to the reconnect delay is picked up
            // the next time GetReconnectDelay is read.
            if (e.AnySettingChanged(PENDING_MESSAGE_BYTES_SETTING,
                RECONNECT_TIMEOUT_SETTING))
            {
                UpdatePendingMessageLimit();
                GetReconnectTimeout();
            }
        }

        public static void SetProxy(string proxyAddress)
        {
            var proxy = new ProxyAddressParser(proxyAddress);
            _proxyHost = proxy.Host;
            _proxyPort = proxy.Port;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The default time used when stopping the cloud agent.
        /// </summary>
        public static TimeSpan DefaultMessageConfirmTimeout
        {
            get
            {
                // This 15 second value is also the wait for the shutdown data quality message in
                // CloseDspConnection.
                return TimeSpan.FromSeconds(15);
            }
        }

        public DateTime LastSendTime { get; private set; }

        public DateTime LastConfirmTime { get; private set; }

        public long MessagesSent { get; private set; }

        public long MessagesConfirmed { get; private set; }

        public ICloudMessageDiagnostics Diagnostics { get; set; }

        /// <summary>
        /// Gets and sets an object that can intercept cloud message data.
        /// </summary>
        /// <remarks>
        /// When the message transport sends or receives cloud messages, this
        /// logger object will receive a callback. It is intended to help
        /// diagnose message flow and payload issues.
        /// </remarks>
        public static ICloudMessageLogger MessageLogger { get; set; }

        public bool MessageLimitActive { get; private set; } // Helps indicate in the logs when to show a message.

        public void Start(SecureString connectionString)
        {
            Start(connectionString, null);
        }

        public void Start(SecureString connectionString, string trigger)
        {
            try
            {
                _trigger = trigger;

                // Credentials must be set before the connection is opened.
                IotAgentAdapter.SetCredentials(connectionString);
                OpenDspConnection(false);

                CloudLog.WriteVerbose(LOG_TARGET, "Started platform cloud agent.");
            }
            catch (Exception e)
            {
                // A connection that is not established in time is only logged in OpenDspConnection
                // and does not throw here.
                throw new DspClientException(string.Format("Could not start cloud agent: {0}", e.Message), e);
            }
        }

        public void Send(CloudAgentMessage message)
        {
            if (message == null) throw new ArgumentNullException("message");

            // Every non-null TelemetryClientMessage is treated as handled and never sent, even
            // when its payload matches none of the keywords. Keywords are trimmed and compared
            // without regard to case.
            if (ProcessTelemetryClientMessage(message as TelemetryClientMessage))
            {
                return;
            }
            // Messages refused by the limiter are dropped and only counted. The count is reported
            // and reset when the limiter becomes inactive.
            if (!CheckPendingMessageLimit())
            {
                _messagesDroppedFromExcessPendingBytes++;
                return;
            }

            _transportController.Send(message);
        }

        /// <summary>
        /// Performs additional processing for messages of TelemetryClientMessage type.
        /// The message is processed if this method returns true, otherwise the
        /// message should be sent normally using the transport controller manager.
        /// </summary>
        /// <param name="message">The message. May be null.</param>
        /// <returns>True if the message has been handled, otherwise false.</returns>
        private bool ProcessTelemetryClientMessage(TelemetryClientMessage message)
        {
            if (message == null) return false;

            CloudLog.WriteInformation(LOG_TARGET, string.Format("Received telemetry client message: '{0}'.", message.Payload));

            var content = message.Payload?.Trim() ?? string.Empty;

            if ("DisableConfirmations".Equals(content, StringComparison.OrdinalIgnoreCase))
            {
                IotAgentAdapter.DisableMessageConfirmation = true;
                CloudLog.WriteInformation(LOG_TARGET, "Disabled message confirmations.");
            }

            if ("EnableConfirmations".Equals(content, StringComparison.OrdinalIgnoreCase))
            {
                IotAgentAdapter.DisableMessageConfirmation = false;
                CloudLog.WriteInformation(LOG_TARGET, "Enabled message confirmations.");
            }

            if ("ResetPendingMessageCounter".Equals(content, StringComparison.OrdinalIgnoreCase))
            {
                CloudLog.WriteInformation(LOG_TARGET, "Reset pending message counter.");
                IotAgentAdapter.ResetPendingMessageBytes();
                Diagnostics?.UpdatePendingMessages(IotAgentAdapter.PendingMessagesTotalBytes, IotAgentAdapter.PendingMessageCount);
            }

            return true;
        }

        /// <summary>
        /// Sends a data quality message with the given <paramref name="reason"/>.
        /// The agent must be running in order for this message to be sent.
        /// This method does not wait for messages to be sent (confirmation).
        /// If the status message payload needs to be logged after the flush
        /// call, use <see cref="SendDataQualityMessage(DataQualityReason, string, TimeSpan)"/> instead.
        /// </summary>
        /// <param name="reason">The reason for the message.</param>
        /// <param name="details">A human readable description of the reason. Should relate to current context.</param>
        private void SendDataQualityMessage(DataQualityReason reason, string details)
        {
            SendDataQualityMessage(reason, details, TimeSpan.Zero);
        }

        /// <summary>
        /// Sends a data quality message with the given <paramref name="reason"/>.
        /// The agent must be running in order for this message to be sent.
        /// This version of the method waits for the message to be sent and
        /// confirmed before returning to the caller. This method is intended
        /// for use only when the composed message content can be logged while this
        /// method is blocking.
        /// </summary>
        /// <param name="reason">The reason for the message.</param>
        /// <param name="details">A human readable description of the reason. Should relate to current context.</param>
        /// <param name="confirmationWait">The amount of time to wait for message confirmation.</param>
        private void SendDataQualityMessage(DataQualityReason reason, string details, TimeSpan confirmationWait)
        {
            // When the agent is not running, the message is skipped silently. The private
            // Send(string) throws in the same situation.
            if (IotAgentAdapter.State != AgentState.Running) return;

            var message = new CloudDataQualityMessage
            {
                Reason = reason,
                Details = details,
            };

            CloudLog.WriteInformation(LOG_TARGET, message.Details);
            _transportController.Send(message);

            // TimeSpan.Zero, or any negative value, means the call does not wait for confirmation.
            if (confirmationWait > TimeSpan.Zero)
            {
                IotAgentAdapter.WaitForPendingMessages(confirmationWait);
            }
        }

        /// <summary>
        /// Sends a message to the cloud via a file upload.
        /// </summary>
        /// <param name="message">The pipeline message.</param>
        public void Upload(CloudAgentMessage message)
        {
            // An upload refused by the limiter returns without adding to the dropped message
            // count.
            if (!CheckPendingMessageLimit()) return;

            var uploadSize = _messageUploader.Upload(message);
            Diagnostics?.Upload(message, uploadSize);
        }

        public void Upload(string fileName, string content)
        {
            if (string.IsNullOrWhiteSpace(fileName)) throw new ArgumentNullException("fileName");
            if (content == null) throw new ArgumentNullException("content");

            var payload = Encoding.UTF8.GetBytes(content);

            try
            {
                IotAgentAdapter.UploadFile(fileName, payload);
                MessageLogger?.Success(MessageDirection.Upload, fileName, content);

                // Pipeline uploads are recorded by their callers with the message object, so
                // recording them here would count them twice.
                if (MessageUploader.IsMessageUpload(fileName)) return; // Pipeline message, do not record.

                // content.Length counts characters, while payload.Length counts the bytes actually
                // uploaded.
                Diagnostics?.Upload(fileName, content.Length);
            }
            catch (DspIotAgentException)
            {
                MessageLogger?.Fail(MessageDirection.Upload, fileName, content);
                throw;
            }
        }

        public void Stop(TimeSpan pendingMessageTimeout, DataQualityReason reason)
        {
            // Stop returns early when the agent is not running, and Dispose still continues with
            // its cleanup after that.
            if (IotAgentAdapter.State != AgentState.Running)
            {
                CloudLog.WriteVerbose(LOG_TARGET, string.Format("Client may already be stopped. ({0})", IotAgentAdapter.State));
                return;
            }

            CloudLog.WriteVerbose(LOG_TARGET, "Waiting for pending messages ...");

            // Send outstanding messages and wait for all messages to be confirmed.
            _transportController.Flush();
            var pendingMessageCount = IotAgentAdapter.WaitForPendingMessages(pendingMessageTimeout);
            CloudLog.WriteVerbose(LOG_TARGET, string.Format("Wait completed with {0} messages outstanding.", pendingMessageCount));

            // Closing sends a data quality message with the given reason and waits up to
            // DefaultMessageConfirmTimeout for it.
            CloseDspConnection(reason);
        }

        public void Stop(TimeSpan pendingMessageTimeout)
        {
            Stop(pendingMessageTimeout, DataQualityReason.TransportShutdown);
        }

        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "_heartbeat")]
        public void Dispose()
        {
            // Stopping comes first so pending messages are flushed while the event handlers are
            // still attached.
            Stop(DefaultMessageConfirmTimeout);

            _heartbeat?.Dispose();


            IotAgentAdapter.SendConfirmed -= MessageSendConfirmed;
            IotAgentAdapter.MessageReceived -= MessageReceived;
            IotAgentAdapter.FileUploadResponse -= AgentFileUploadComplete;

            _transportController.Dispose();

            _created = false;
        }

        #endregion

        #region Events

        public EventHandler<CloudCommandEventArgs> CommandReceived { get; set; }

        public EventHandler<FileUploadEventArgs> FileUploadComplete { get; set; }

        #endregion

        #region Event Handling

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private static void ConfigureProxy()
        {
            // A host set explicitly through SetProxy takes precedence. The system settings are
            // probed only when no host is set.
            if (string.IsNullOrWhiteSpace(_proxyHost)) ProbeNetworkProxySettings();

            if (string.IsNullOrWhiteSpace(_proxyHost)) return;

            try
            {
                IotAgentAdapter.SetProxy(_proxyHost, _proxyPort, null, null);
                CloudLog.WriteInformation(LOG_TARGET, string.Format("Proxy configured: {0}:{1}", _proxyHost, _proxyPort));
            }
            catch (Exception e)
            {
                CloudLog.WriteInformation(LOG_TARGET, string.Format("Could not configure proxy: {0}", e.Message), e);
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private static void ProbeNetworkProxySettings()
        {
            if (CoreExtensions.IsSettingActive("DisableProxyAutoConfigure")) return;

            try
            {
                var defaultProxy = WebRequest.GetSystemWebProxy();
                var testUri = new Uri("https://proxy-probe.azure-devices.net");
                var testProxy = defaultProxy.GetProxy(testUri);

                // A proxy server returns itself if there is no proxy for a given address, oddly.
                if (testProxy.Equals(testUri)) return;

                SetProxy(testProxy.ToString());
            }
            catch (Exception e)
            {
                CloudLog.WriteInformation(LOG_TARGET, string.Format("Could not probe proxy settings: {0}", e.Message), e);
            }
        }

        private void AgentFileUploadComplete(object sender, FileUploadResponseEventArgs e)
        {
            // Any result other than IOTHUBAGENT_OK is treated as a failed upload.
            var succeeded = e.Result == AgentWrapper.IotHubAgentError.IOTHUBAGENT_OK;

            Diagnostics?.ConfirmUpload(succeeded);

            // Responses belonging to the message uploader are consumed there. Only other uploads
            // raise FileUploadComplete.
            if (_messageUploader.ProcessResponse(e)) return;

            var args = new FileUploadEventArgs(e.FileName, succeeded, e.ResultText);
            FileUploadComplete?.Invoke(this, args);
        }

        private void MessageReceived(object sender, MessageReceivedEventArgs e)
        {
            // The log preview is capped at 2048 characters. The full payload is still dispatched.
            var preview = CoreExtensions.SummarizeMessage(Encoding.UTF8.GetString(e.Message.Payload), 2048);
            CloudLog.WriteVerbose(LOG_TARGET, string.Format("Received message from cloud: {0}", preview));

            OnMessageReceived(e.Message);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void OnMessageReceived(AgentMessageModel message)
        {
            // The content is initialised so the catch block can log whatever was decoded. If
            // decoding itself fails, an empty string is logged.
            var content = string.Empty;
            try
            {
                content = Encoding.UTF8.GetString(message.Payload);

                if (string.IsNullOrWhiteSpace(content))
                {
                    CloudLog.WriteVerbose(LOG_TARGET, "Received message with an empty payload.");
                    return;
                }

                // Invalid JSON throws here and reaches the catch block below. Only the text of the
                // "data" property is passed to the dispatcher.
                var data = JObject.Parse(content).Property("data");

                if (data == null)
                {
                    CloudLog.WriteInformation(LOG_TARGET, "Received message does not contain a \"data\" property.");
                    return;
                }

                var payload = data.Value.ToString();
                _dispatcher.Received(payload);
                MessageLogger?.Success(MessageDirection.Receive, message.Id, payload);
            }
            catch (Exception e)
            {
                CloudLog.WriteError(LOG_TARGET, string.Format("Problem occurred while processing received messages: {0}.", e.Message), e);
                MessageLogger?.Fail(MessageDirection.Receive, message.Id, content);
            }
        }

        private void ProcessCommandMessage(DispatchData dispatchData)
        {
            var commands = CloudCommandParser.ParseCommandMessage(dispatchData.JsonObject);

            if (commands == null)
            {
                CloudLog.WriteInformation(LOG_TARGET, string.Format("Could not parse command message: {0}", dispatchData.Payload));
                return;
            }

            var args = new CloudCommandEventArgs(commands.ToArray());

            TrackReceivedCommands(dispatchData, args);

            CommandReceived?.Invoke(this, args);

            // Unknown commands are answered only after the CommandReceived handlers have run.
            HandleUnknownCommandResponses(args);
        }

        private static void LogInvalidMessageReceived(DispatchData invalidDispatch)
        {
            CloudLog.WriteInformation(LOG_TARGET, string.Format("Received message that was not a command: {0}", invalidDispatch.Payload));
        }

        private IMessageFragmentState GetFragmentState()
        {
            return _fragmentState;
        }

        private void TrackReceivedCommands(DispatchData dispatchData, CloudCommandEventArgs args)
        {
            Diagnostics?.Received(dispatchData.ContentType, dispatchData.GeneratedAt, dispatchData.Payload.Length);

            foreach (var command in args.Commands)
            {
                var commandName = command["name"].ToString();
                if (string.IsNullOrWhiteSpace(commandName)) continue;

                Diagnostics?.Received(string.Format("{0}:{1}", "Command", commandName), DateTime.UtcNow, 0);
            }
        }

        private void HandleUnknownCommandResponses(CloudCommandEventArgs args)
        {
            if (args.Unknown.Count == 0) return;

            var message = new CloudCommandResponseMessage();

            foreach (var unknown in args.Unknown)
            {
                message.Responses.Add(new CloudCommandResponse(unknown));
            }

            // The response goes through the public Send, so it is subject to the pending message
            // limit and can be dropped.
            Send(message);
        }

        private void MessageSendConfirmed(object sender, SendConfirmedEventArgs e)
        {
            CloudLog.WriteVerbose(LOG_TARGET, string.Format("Confirmation for message {0}: {1}", e.MessageId, e.ResultText));

            var succeeded = e.Result == AgentWrapper.IotHubAgentError.IOTHUBAGENT_OK;

            // The time is updated on every confirmation, but MessagesConfirmed only counts
            // successful ones.
            LastConfirmTime = DateTime.UtcNow;

            Diagnostics?.ConfirmSend(succeeded);
            Diagnostics?.UpdatePendingMessages(IotAgentAdapter.PendingMessagesTotalBytes, IotAgentAdapter.PendingMessageCount);

            if (succeeded)
            {
                MessagesConfirmed += 1;
            }
        }

        private static string _lastConnectionStatusMessage;
        private static bool _lastStatusWasToken;

        private static void AgentConnectionStatusChange(object sender, ConnectionStatusEventArgs e)
        {
            Trace.WriteLine("Connection status change", "CloudAgent");

            CloudConnectionDiagnostics.Update(e.IsConnected, e.Reason.GetMessage());

            var logPriority = CloudLogPriority.Warning;

            Trace.WriteLine(string.Format("Was last status change for SAS token: {0}", _lastStatusWasToken), "CloudAgent");

            // An expired SAS token report sets this flag. The next status report is logged as
            // verbose if it says connected, and as a warning otherwise. The flag is then cleared.
            if (_lastStatusWasToken)
            {
                // This is a bit of a hack, but there is a specific pattern we are looking for.
                // If the first connection status report fails because of the _previous_ SAS token state
                // expiration, then it's just an internal state issue and shouldn't be a cause for alarm.
                logPriority = e.State == AgentWrapper.IotHubAgentConnectionState.IOTHUBAGENT_CONNECTED
                    ? CloudLogPriority.Verbose
                    : CloudLogPriority.Warning;
                // The flag applies to one following report only.
                _lastStatusWasToken = false;
            }

            Trace.WriteLine(string.Format("Status change reason: {0}", e.Reason), "CloudAgent");

            // This check runs after the flag handling, so consecutive expired-token reports stay
            // verbose and keep the flag set.
            if (e.Reason == AgentWrapper.IotHubAgentConnectionReason.IOTHUBAGENT_CONNECTION_EXPIRED_SAS_TOKEN)
            {
                logPriority = CloudLogPriority.Verbose;
                _lastStatusWasToken = true;
            }

            var connectionState = e.IsConnected ? "Connected" : "Disconnected";
            var reason = e.IsConnected ? string.Empty : string.Format("Reason: {0}.", e.Reason.GetMessage());

            var logMessage = string.Format("Agent connection update: {0}. {1}", connectionState, reason);

            Trace.WriteLine(string.Format("Status change message: {0}", logMessage), "CloudAgent");
            Trace.WriteLine(string.Format("Last status change message: {0}", _lastConnectionStatusMessage), "CloudAgent");

            // The comparison covers the full text, including the reason. Two disconnects with
            // different reasons are both logged at the higher priority.
            if (_lastConnectionStatusMessage == logMessage)
            {
                logPriority = CloudLogPriority.Verbose; // dampen redundant status updates
            }

            Trace.WriteLine(string.Format("Status change log priority: {0}", logPriority), "CloudAgent");

            _lastConnectionStatusMessage = logMessage;
            CloudLog.Write(logPriority, LOG_TARGET, logMessage, null);
        }

        private void Send(string payload)
        {
            if (IotAgentAdapter.State != AgentState.Running)
            {
                throw new DspClientException("Message cannot be sent unless agent is running.");
            }

            // This SDK treats the payload like a byte array, at least in the C# wrapper. If the Cloud
            // adapter makes any assumptions about the encoding, this needs to be set accordingly.
            var rawPayload = Encoding.UTF8.GetBytes(payload);

            // Each message gets a new GUID, which identifies it in the send logs and the
            // MessageLogger callbacks.
            var message = new AgentMessageModel { Id = Guid.NewGuid().ToString(), Payload = rawPayload };

            try
            {
                IotAgentAdapter.SendMessage(message);
                CloudLog.WriteVerbose(LOG_TARGET, string.Format("Sent agent message {0} {1} chars", message.Id, payload.Length));

                LastSendTime = DateTime.UtcNow;
                MessagesSent++;
                MessageLogger?.Success(MessageDirection.Send, message.Id, payload);
            }
            catch (DspIotAgentException)
            {
                MessageLogger?.Fail(MessageDirection.Send, message.Id, payload);
                throw;
            }
        }

        private static void DspAgent_LogMessage(object sender, LogEventArgs args)
        {
            if (args == null) throw new ArgumentNullException("args");
            // When the native log accepts the event, it is not forwarded to CloudLog. Without a
            // native log, every event is forwarded.
            if (_nativeAgentLog?.Write(args) == true) return;

            // Formats the SDK log event message using the available C# parameters and native log state.
            var formattedMessage = GetLogEventMessage(args);
            CloudLog.Write(GetCloudLogPriority(args), args.Source.ToString(), formattedMessage, args.Error);
        }

        private static string GetLogEventMessage(LogEventArgs args)
        {
            var message = _nativeAgentLog?.IncludeNativeFileDetails == true
                ? string.Format("{0} [{1}] {2}", args.Message, args.State, args.FileInfo)
                : string.Format("{0} [{1}]", args.Message, args.State);
            return message.Trim();
        }

        #endregion

        #region Internals

        private void CloseDspConnection(DataQualityReason reason)
        {
            // Stop the heartbeat first because the connection heartbeat relies on the agent state.
            if (_heartbeat != null)
            {
                // The handler is detached before disposal so that this instance stops reacting to
                // a heartbeat it no longer owns.
                _heartbeat.ConnectionFailed -= ConnectionHeartbeatFailed;
                _heartbeat.Dispose();
                _heartbeat = null;
            }

            // Announce that we are going offline, with the optional logic to prevent loops
            // for failed(offline) send heartbeat reason codes.
            if (reason != DataQualityReason.ConnectionHeartbeat)
            {
                SendDataQualityMessage(reason, "The agent is stopping.", DefaultMessageConfirmTimeout);
            }

            // If the stop does not finish within the reconnect timeout, ActionComplete stays false
            // and only a warning is logged.
            var connectionGuard = new IotAgentThreadGuard(GetReconnectTimeout());
            connectionGuard.Stop();

            if (!connectionGuard.ActionComplete)
            {
                CloudLog.WriteWarning(LOG_TARGET, "Disconnect operation was not completed. Cloud agent may not be operational.");
            }
        }

        private void OpenDspConnection(bool isHeartbeatRecovery)
        {
            // Counters and timestamps restart on every open, including heartbeat reconnects.
            LastSendTime = DateTime.MinValue;
            MessagesSent = 0L;

            LastConfirmTime = DateTime.MinValue;
            MessagesConfirmed = 0L;

            // Active agent needs to process events and complete asynchronous callbacks.
            var connectionGuard = new IotAgentThreadGuard(GetReconnectTimeout());
            connectionGuard.Start();

            // On failure, no heartbeat is created, so no ConnectionHeartbeatFailed reconnect can
            // follow from this call.
            if (IotAgentAdapter.State != AgentState.Running)
            {
                CloudLog.WriteWarning(LOG_TARGET, "Agent connection was not established in a timely manner. Cloud agent is not connected.");
                return;
            }

            // The startup announcement does not wait for confirmation.
            SendDataQualityMessage(DataQualityReason.TransportStartup, isHeartbeatRecovery ? "The agent is reconnecting." : "The agent is starting.");
            _heartbeat = new DspConnectionHeartbeat(this, _trigger);
            _heartbeat.ConnectionFailed += ConnectionHeartbeatFailed;
        }

        private static TimeSpan GetReconnectTimeout()
        {
            // The default and the lower bound are both 60 seconds, and the upper bound is 300.
            var timeoutSeconds = CloudAgentSettings.GetValue<int>(RECONNECT_TIMEOUT_SETTING,
                DEFAULT_RECONNECT_TIMEOUT_SECONDS,
                DEFAULT_RECONNECT_TIMEOUT_SECONDS,
                MAXIMUM_RECONNECT_TIMEOUT_SECONDS);

            return TimeSpan.FromSeconds(timeoutSeconds);
        }

        private static TimeSpan GetReconnectDelay()
        {
            // The default and the lower bound are both 5 seconds, and the upper bound is 120.
            var delaySeconds = CloudAgentSettings.GetValue(RECONNECT_DELAY_SETTING, DEFAULT_RECONNECT_DELAY_SECONDS, DEFAULT_RECONNECT_DELAY_SECONDS, MAXIMUM_RECONNECT_DELAY_SECONDS);
            return TimeSpan.FromSeconds(delaySeconds);
        }

        private void UpdatePendingMessageLimit()
        {
            var active = CloudAgentSettings.GetValue(PENDING_MESSAGE_BYTES_SETTING, DEFAULT_PENDING_MESSAGE_BYTES,
                MINIMUM_PENDING_MESSAGE_BYTES, MAXIMUM_PENDING_MESSAGE_BYTES);

            var newLimiter = new CloudMessageLimiter(active);

            // The old limiter is detached so that its state changes stop raising data quality
            // messages. The new limiter starts without the old one's active state.
            if (_pendingMessageLimiter != null)
            {
                _pendingMessageLimiter.ActiveChanged -= PendingMessageLimitStateChanged;
            }

            newLimiter.ActiveChanged += PendingMessageLimitStateChanged;

            _pendingMessageLimiter = newLimiter;
        }

        private void PendingMessageLimitStateChanged(object sender, EventArgs e)
        {
            // Only limiters created in UpdatePendingMessageLimit subscribe here, so the cast
            // holds.
            var limiter = (CloudMessageLimiter)sender;

            if (limiter.Active)
            {
                SendDataQualityMessage(DataQualityReason.LimitPendingMessageBytes,
                    string.Format("The maximum size of pending messages ({0} bytes) has been reached.", limiter.PickupBytes));
            }
            else
            {
                // The report is sent before the counter is reset, so it carries the number dropped
                // while the limit was active.
                SendDataQualityMessage(DataQualityReason.LimitPendingMessageBytes,
                    string.Format("Pending messages have been cleared. {0} messages were not sent.", _messagesDroppedFromExcessPendingBytes));
                _messagesDroppedFromExcessPendingBytes = 0;
            }

            Diagnostics?.UpdatePendingMessages(IotAgentAdapter.PendingMessagesTotalBytes, IotAgentAdapter.PendingMessageCount);
        }

        private bool CheckPendingMessageLimit()
        {
            // With no limiter, sending is allowed.
            var pendingMessageState = _pendingMessageLimiter?.CheckLimit(IotAgentAdapter.PendingMessagesTotalBytes) ?? true;

            Diagnostics?.UpdatePendingMessages(IotAgentAdapter.PendingMessagesTotalBytes, IotAgentAdapter.PendingMessageCount);

            return pendingMessageState;
        }

        private void ConnectionHeartbeatFailed(object sender, EventArgs e)
        {
            // The count only grows during the lifetime of this instance.
            CloudLog.WriteInformation(LOG_TARGET, string.Format("Cloud connection heartbeat timed out. Attempting reconnect {0}.", ++_reconnectCount));

            // Close the connection if it was left open
            if (IotAgentAdapter.State == AgentState.Running)
            {
                // Stop heartbeat, cannot send data quality (no point).
                CloudLog.WriteVerbose(LOG_TARGET, "Reconnect: closing cloud connection.");
                CloseDspConnection(DataQualityReason.ConnectionHeartbeat);
            }

            // Connection agent will be in a shutting-down state until native
            // resources complete. So the agent must be allowed to become stopped
            // before further invoke methods are called.
            var closeTimeout = GetReconnectTimeout();
            var closeTimer = Stopwatch.StartNew();
            var agentClosed = true;

            // The loop relies on the order of AgentState: any state above Stopped counts as still
            // closing. It polls every 100 ms for up to the reconnect timeout (60 to 300 seconds).
            while (IotAgentAdapter.State > AgentState.Stopped)
            {
                if (closeTimer.Elapsed > closeTimeout)
                {
                    CloudLog.WriteInformation(LOG_TARGET, string.Format("Reconnect: cloud connection was not closed after {0} seconds. Agent state: {1}.",
                        closeTimeout.TotalSeconds, IotAgentAdapter.State));
                    agentClosed = false;
                    break;
                }

                System.Threading.Thread.Sleep(100);
            }

            // If the agent never reached Stopped, no new connection is opened. Because the
            // heartbeat was already discarded, nothing shown here schedules another attempt.
            if (!agentClosed) return; // Do not allow additional calls.

            // This blocks the thread raising the heartbeat failure for 5 to 120 seconds before
            // reopening.
            System.Threading.Thread.Sleep(GetReconnectDelay());

            // Open a new connection.
            CloudLog.WriteVerbose(LOG_TARGET, "Reconnect: opening cloud connection.");
            OpenDspConnection(true);
        }

        private static CloudLogPriority GetCloudLogPriority(LogEventArgs args)
        {
            switch (args.Level)
            {
                case AgentWrapper.LoggerLevelEnum.IOTHUBAGENT_LOGGER_LEVEL_TRACE:
                    return CloudLogPriority.Verbose;
                case AgentWrapper.LoggerLevelEnum.IOTHUBAGENT_LOGGER_LEVEL_DEBUG:
                    // Debug events from the native agent are demoted to verbose, while debug
                    // events from other sources are raised to warning.
                    return args.Source == IotAgentLogSource.NativeAgent
                        ? CloudLogPriority.Verbose // demote to verbose
                        : CloudLogPriority.Warning;
                case AgentWrapper.LoggerLevelEnum.IOTHUBAGENT_LOGGER_LEVEL_ERROR:
                    return CloudLogPriority.Error;
                case AgentWrapper.LoggerLevelEnum.IOTHUBAGENT_LOGGER_LEVEL_INFO:
                    return CloudLogPriority.Information;
                // Levels not listed here are logged as warnings.
                default:
                    return CloudLogPriority.Warning;
            }
        }
        #endregion

        #region IMessageTransport
        void IMessageTransport.SendTelemetry(CloudAgentMessage message, string serializedMessage)
        {
            // Callers may pass null to have the message serialized here.
            if (serializedMessage == null) serializedMessage = MessageSerializer.Serialize(message, false);

            Send(serializedMessage);
            // The recorded size is in characters, not UTF-8 bytes. For example, "é" is 1 char but
            // 2 bytes.
            Diagnostics?.Sent(message, serializedMessage.Length);
        }

        void IMessageTransport.FileUpload(CloudAgentMessage message, string serializedMessage)
        {
            // Upload the file outside of the _messageUploader for statistics collections.
            // The message property may be null if there is a conversion error somewhere.
            if (serializedMessage == null)
            {
                Upload(message); // Attempts to serialize it again. Fix the source of the serialization issue.
                return;
            }

            var fileName = MessageUploader.GetUploadFileName(message);
            // This path does not go through the pending limit check that Upload(message) applies.
            Upload(fileName, serializedMessage);
            Diagnostics?.Upload(message, serializedMessage.Length);
        }
        #endregion
    }
}
