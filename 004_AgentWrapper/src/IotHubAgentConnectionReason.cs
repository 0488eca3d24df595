/*
 * Reasons reported with a connection status change, numbered from 0 for OK up to 7 for UNKNOWN in
 * declaration order; StringEnumConverter makes JSON carry the member names instead of these
 * numbers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace AgentWrapper
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum IotHubAgentConnectionReason
    {
        IOTHUBAGENT_CONNECTION_OK = 0,
        IOTHUBAGENT_CONNECTION_EXPIRED_SAS_TOKEN,
        IOTHUBAGENT_CONNECTION_DEVICE_DISABLED,
        IOTHUBAGENT_CONNECTION_BAD_CREDENTIALS,
        IOTHUBAGENT_CONNECTION_RETRY_EXPIRED,
        IOTHUBAGENT_CONNECTION_NO_NETWORK,
        IOTHUBAGENT_CONNECTION_COMMUNICATION_ERROR,
        IOTHUBAGENT_CONNECTION_UNKNOWN
    };
}
