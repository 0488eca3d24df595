namespace DraveDex.Cloud.Agent.Dsp
{
    using System;
    using global::AgentWrapper;

    internal static class AgentExtensions
    {
        public static string GetMessage(this IotHubAgentError errorCode)
        {
            var message = "Unknown Error Code";
            switch (errorCode)
            {
                case IotHubAgentError.Ok:
                    message = "OK";
                    break;

                case IotHubAgentError.Error:
                    message = "Unspecified Error";
                    break;

                case IotHubAgentError.InvalidArgument:
                    message = "Invalid Argument";
                    break;

                case IotHubAgentError.NotEnoughMemory:
                    message = "Not Enough Memory";
                    break;

                case IotHubAgentError.MessageTooLarge:
                    message = "Message Too Large";
                    break;

                case IotHubAgentError.Destroyed:
                    message = "Message Destroyed (Shutting Down)";
                    break;

                case IotHubAgentError.Timeout:
                    message = "Timeout";
                    break;

                case IotHubAgentError.Abandon:
                    message = "Abandon";
                    break;

                case IotHubAgentError.Reject:
                    message = "Reject";
                    break;

                case IotHubAgentError.IllegalState:
                    message = "Illegal State";
                    break;
            }

            return message;
        }

        public static string GetMessage(this IotHubAgentConnectionReason reason)
        {
            switch (reason)
            {
                case IotHubAgentConnectionReason.Ok:
                    return "Ok";

                case IotHubAgentConnectionReason.ExpiredSasToken:
                    return "Expired SAS Token";

                case IotHubAgentConnectionReason.DeviceDisabled:
                    return "Device Disabled";

                case IotHubAgentConnectionReason.BadCredential:
                    return "Bad Credentials";

                case IotHubAgentConnectionReason.RetryExpired:
                    return "Retry Expired";

                case IotHubAgentConnectionReason.NoNetwork:
                    return "No Network";

                case IotHubAgentConnectionReason.CommunicationError:
                    return "Communication Error";

                case IotHubAgentConnectionReason.Unknown:
                    return "Unknown";

                default:
                    return reason.ToString();
            }
        }
    }
}
