namespace AgentWrapper
{
    using Utilities;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    /// <summary>
    /// The native side exchanges these as integers, so declaration order fixes each value and must
    /// match the native enum. StringEnumConverter writes the member names to JSON, not the numbers.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum IotHubAgentConnectionState
    {
        IOTHUBAGENT_CONNECTED,                      //!< InitiatingEchange success
        IOTHUBAGENT_DISCONNECTED                    //!< Not Connected
    }

    /// <summary>
    /// Returned by most exports and callbacks; OK is 0, so reordering would change what success
    /// looks like on the native side.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum IotHubAgentError
    {
        IOTHUBAGENT_OK,                             //!< Success
        IOTHUBAGENT_KO,                             //!< oops
        IOTHUBAGENT_INVALID_ARG,                    //!< arg are invalid
        IOTHUBAGENT_NOT_ENOUGH_MEMORY,              //!< not enough memory to do the asked action
        IOTHUBAGENT_INVALID_SIZE,                   //!< a parameter has an invalid size
        IOTHUBAGENT_DESTROY,                        //!< we try to destroy IotHubAgent
        IOTHUBAGENT_TIMEOUT,                        //!< a timeout was trigger while waiting for a response
        IOTHUBAGENT_ABANDON,                        //!< an action was abandon
        IOTHUBAGENT_REJECT,                         //!< the internal process reject the current action
        IOTHUBAGENT_ILLEGAL_STATE,                  //!< the state of the IoT Hub agent doesn't allow to do the require action
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum IotHubAgentState
    { 
        IOTHUBAGENT_SHUTDOWN,                       //!< The IoT Hub agent are shutdown and should not be used
        IOTHUBAGENT_STOPPED,                        //!< the IoT Hub agent is stopped there is no action enable
        IOTHUBAGENT_RUNNING,                        //!< the IoT Hub agent is running
        /// <summary>
        /// NOT_LOADED is 3, after RUNNING; inserting a member before it would shift its value.
        /// </summary>
        IOTHUBAGENT_NOT_LOADED,                     //!< the IoT Hub agent library is not loaded
    }

    /// <summary>
    /// Values do not follow verbosity: TRACE is 4, placed after DISABLED at 3.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum LoggerLevelEnum
    {
        IOTHUBAGENT_LOGGER_LEVEL_DEBUG,             //!< Debug level for printing
        IOTHUBAGENT_LOGGER_LEVEL_INFO,              //!< Info level for printing
        IOTHUBAGENT_LOGGER_LEVEL_ERROR,             //!< Error level for printing
        IOTHUBAGENT_LOGGER_LEVEL_DISABLED,          //!< Logging is disabled
        IOTHUBAGENT_LOGGER_LEVEL_TRACE,             //!< Trace level for printing
    }

    /// <summary>
    /// Values are explicit, so members can be reordered without changing what crosses the native
    /// boundary. JSON output still uses the member names through StringEnumConverter, not the
    /// StringValue texts.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum NetworkBearer
    {
        [StringValue("UNKNOWN")]
        IOTHUBAGENT_NETWORK_BEARER_UNKNOWN = 0,
        [StringValue("GSM_CELLULAR_NETWORK")]
        IOTHUBAGENT_NETWORK_BEARER_GSM_CELLULAR_NETWORK = 1,
        [StringValue("TD_SCDMA_CELLULAR_NETWORK")]
        IOTHUBAGENT_NETWORK_BEARER_TD_SCDMA_CELLULAR_NETWORK = 2,
        [StringValue("WCDMA_CELLULAR_NETWORK")]
        IOTHUBAGENT_NETWORK_BEARER_WCDMA_CELLULAR_NETWORK = 3,
        [StringValue("CDMA2000_CELLULAR_NETWORK")]
        IOTHUBAGENT_NETWORK_BEARER_CDMA2000_CELLULAR_NETWORK = 4,
        [StringValue("WIMAX_CELLULAR_NETWORK")]
        IOTHUBAGENT_NETWORK_BEARER_WIMAX_CELLULAR_NETWORK = 5,
        [StringValue("LTE_TDD_CELLULAR_NETWORK")]
        IOTHUBAGENT_NETWORK_BEARER_LTE_TDD_CELLULAR_NETWORK = 6,
        [StringValue("LTE_FDD_CELLULAR_NETWORK")]
        IOTHUBAGENT_NETWORK_BEARER_LTE_FDD_CELLULAR_NETWORK = 7,
        [StringValue("WLAN_NETWORK")]
        IOTHUBAGENT_NETWORK_BEARER_WLAN_NETWORK = 8,
        [StringValue("BLUETOOTH_NETWORK")]
        IOTHUBAGENT_NETWORK_BEARER_BLUETOOTH_NETWORK = 9,
        [StringValue("IEEE_802_15_4_NETWORK")]
        IOTHUBAGENT_NETWORK_BEARER_IEEE_802_15_4_NETWORK = 10,
        [StringValue("ETHERNET")]
        IOTHUBAGENT_NETWORK_BEARER_ETHERNET = 11,
        [StringValue("DSL")]
        IOTHUBAGENT_NETWORK_BEARER_DSL = 12,
        [StringValue("PLC")]
        IOTHUBAGENT_NETWORK_BEARER_PLC = 13
    }
}
