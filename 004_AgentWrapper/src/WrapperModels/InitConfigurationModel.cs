/*
 * Collects agent start-up settings and one callback slot per agent event. The constructor creates
 * every slot, and their setters are private, so no callback property is ever null; callers fill in
 * each slot's CallBack and, for AgentCallbackModel slots, its Enable flag. Log, Confirmation and
 * MessageReceived use the base model and so have no Enable flag.
 */
using System;
using AgentWrapper.AgentStructs;

namespace AgentWrapper.WrapperModels
{
    public class InitConfigurationModel
    {
        public InitConfigurationModel()
        {
            // Logging and connection-status reporting start enabled; every other
            // AgentCallbackModel slot starts with Enable at its default of false.
            EnableLogs = true;
            ConnectionStatus = new AgentCallbackModel<Action<IotHubAgentConnectionState, IotHubAgentConnectionReason>>()
            {
                Enable = true
            };
            Reboot = new AgentCallbackModel<Func<IotHubAgentError>>();
            // SetTime receives the time as a DateTime, and GetConnectivity fills in the
            // ConnectivityModel it is given.
            SetTime = new AgentCallbackModel<Func<DateTime, IotHubAgentError>>();
            GetConnectivity = new AgentCallbackModel<Func<ConnectivityModel, IotHubAgentError>>();
            // Firmware check and download callbacks both take a string, while install takes no
            // argument.
            FirmwareUpdateCheck = new AgentCallbackModel<Func<string, IotHubAgentError>>();
            FirmwareUpdateDownload = new AgentCallbackModel<Func<string, IotHubAgentError>>();
            FirmwareUpdateInstall = new AgentCallbackModel<Func<IotHubAgentError>>();
            Log = new AgentCallbackBaseModel<Action<string>>();
            Confirmation = new AgentCallbackBaseModel<Action<AgentMessageId, IotHubAgentError>>();
            MessageReceived = new AgentCallbackBaseModel<Func<AgentMessageModel, IotHubAgentError>>();
            FileUploadCompleted = new AgentCallbackModel<Action<string, IotHubAgentError>>();
        }

        /// <summary>
        /// Stays null unless the caller sets it; the constructor gives it no default.
        /// </summary>
        public string TimeServiceUrl { get; set; }

        public bool EnableLogs { get; set; }

        public AgentCallbackModel<Action<IotHubAgentConnectionState, IotHubAgentConnectionReason>> ConnectionStatus { get; private set; }

        public AgentCallbackModel<Func<IotHubAgentError>> Reboot { get; private set; }

        public AgentCallbackModel<Func<DateTime, IotHubAgentError>> SetTime { get; private set; }

        public AgentCallbackModel<Func<ConnectivityModel, IotHubAgentError>> GetConnectivity { get; private set; }

        public AgentCallbackModel<Func<string, IotHubAgentError>> FirmwareUpdateCheck { get; private set; }

        public AgentCallbackModel<Func<string, IotHubAgentError>> FirmwareUpdateDownload { get; private set; }

        public AgentCallbackModel<Func<IotHubAgentError>> FirmwareUpdateInstall { get; private set; }
        
        public AgentCallbackBaseModel<Action<string>> Log { get; private set; }

        public AgentCallbackBaseModel<Action<AgentMessageId, IotHubAgentError>> Confirmation { get; private set; }

        public AgentCallbackBaseModel<Func<AgentMessageModel, IotHubAgentError>> MessageReceived { get; private set; }

        public AgentCallbackModel<Action<string, IotHubAgentError>> FileUploadCompleted { get; private set; }
    }
}
