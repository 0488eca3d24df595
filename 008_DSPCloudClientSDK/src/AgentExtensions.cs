/*
 * Translates status values from the native agent wrapper into short readable phrases through two
 * extension methods, one for operation error codes and one for connection reasons. Both are plain
 * switches with no shared state.
 */
namespace DraveDex.Cloud.Agent.Dsp
{
    using System;
    using global::AgentWrapper;

    internal static class AgentExtensions
    {
        /// <summary>
        /// Each named case overwrites the preset text. A value with no case, such as a numeric cast
        /// outside the enum, leaves the result as "Unknown Error Code" rather than echoing the
        /// value.
        /// </summary>
        public static string GetMessage(this IotHubAgentError errorCode)
        {
            var message = "Unknown Error Code";
            switch (errorCode)
            {
                case IotHubAgentError.IOTHUBAGENT_OK:
                    message = "OK";
                    break;

                case IotHubAgentError.IOTHUBAGENT_KO:
                    message = "Unspecified Error";
                    break;

                case IotHubAgentError.IOTHUBAGENT_INVALID_ARG:
                    message = "Invalid Argument";
                    break;

                case IotHubAgentError.IOTHUBAGENT_NOT_ENOUGH_MEMORY:
                    message = "Not Enough Memory";
                    break;

                case IotHubAgentError.IOTHUBAGENT_INVALID_SIZE:
                    message = "Message Too Large";
                    break;

                case IotHubAgentError.IOTHUBAGENT_DESTROY:
                    message = "Message Destroyed (Shutting Down)";
                    break;

                case IotHubAgentError.IOTHUBAGENT_TIMEOUT:
                    message = "Timeout";
                    break;

                case IotHubAgentError.IOTHUBAGENT_ABANDON:
                    message = "Abandon";
                    break;

                case IotHubAgentError.IOTHUBAGENT_REJECT:
                    message = "Reject";
                    break;

                case IotHubAgentError.IOTHUBAGENT_ILLEGAL_STATE:
                    message = "Illegal State";
                    break;
            }

            return message;
        }

        /// <summary>
        /// Returns straight from each case instead of assigning a preset, so this overload has no
        /// fixed fallback phrase.
        /// </summary>
        public static string GetMessage(this IotHubAgentConnectionReason reason)
        {
            switch (reason)
            {
                case IotHubAgentConnectionReason.IOTHUBAGENT_CONNECTION_OK:
                    return "Ok";

                case IotHubAgentConnectionReason.IOTHUBAGENT_CONNECTION_EXPIRED_SAS_TOKEN:
                    return "Expired SAS Token";

                case IotHubAgentConnectionReason.IOTHUBAGENT_CONNECTION_DEVICE_DISABLED:
                    return "Device Disabled";

                case IotHubAgentConnectionReason.IOTHUBAGENT_CONNECTION_BAD_CREDENTIALS:
                    return "Bad Credentials";

                case IotHubAgentConnectionReason.IOTHUBAGENT_CONNECTION_RETRY_EXPIRED:
                    return "Retry Expired";

                case IotHubAgentConnectionReason.IOTHUBAGENT_CONNECTION_NO_NETWORK:
                    return "No Network";

                case IotHubAgentConnectionReason.IOTHUBAGENT_CONNECTION_COMMUNICATION_ERROR:
                    return "Communication Error";

                case IotHubAgentConnectionReason.IOTHUBAGENT_CONNECTION_UNKNOWN:
                    return "Unknown";

                // Unlisted reasons fall back to the enum's own name, or to its number when it is
                // undefined. For example, (IotHubAgentConnectionReason)42 becomes "42", whereas
                // the error-code overload hides the value.
                default:
                    return reason.ToString();
            }
        }
    }
}
