/*
 * Certificate key types, ECC as 0 and RSA as 1, written to JSON by name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace AgentWrapper
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum IotHubAgentCertType
    {
        IOTHUBAGENT_CERT_ECC = 0,
        IOTHUBAGENT_CERT_RSA
    };
}
