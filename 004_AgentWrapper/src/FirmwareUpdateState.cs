/*
 * Firmware update progress states numbered 0 to 2, which StringEnumConverter writes to JSON by
 * member name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace AgentWrapper
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum FirmwareUpdateState
    {
        IOTHUBAGENT_UPDATE_STATE_NONE = 0,
        IOTHUBAGENT_UPDATE_STATE_DOWNLOADING_IMAGE = 1,
        IOTHUBAGENT_UPDATE_STATE_IMAGE_DOWNLOADED = 2
    };
}
