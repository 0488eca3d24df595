namespace DraveDex.Cloud.Core.Models
{
    /// <summary>
    /// Provides a means of conveying information on the reason for the bad quality
    /// </summary>
    public enum DataQualityReason
    {
        /// <summary>
        /// Indicates the reason for the data not to be good is unknown
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Indicates the data is in the meter because the agent as just connected.
        /// This uncertain reason is sent if the connection to the originating data is found to be bad
        /// or no information is available to know what the value of the data is at the time if the
        /// missing information.
        /// </summary>
        AgentConnect = 1,

        /// <summary>
        /// Indicates the data is in the meter because the agent as just disconnected.
        /// This uncertain reason is sent if the connection to the originating data is bad.
        /// or no information is available to know what the value of the data is at the time if the
        /// missing information.
        /// </summary>
        AgentDisconnect = 2,

        /// <summary>
        /// Indicates the data is in the meter because the agent as was interrupted.
        /// This uncertain reason is sent if the connection to the originating data is bad.
        /// or no information is available to know what the value of the data is at the time if the
        /// missing information.
        /// </summary>
        Interruption = 3,

        /// <summary>
        /// Indicates the data is in the meter because the agent as was inhibited from
        /// recording the value.
        /// This uncertain reason is sent if the connection to the originating data is bad.
        /// or no information is available to know what the value of the data is at the time if the
        /// missing information.
        /// </summary>
        Inhibited = 4,

        /// <summary>
        /// Indicates the data quality is affected by an agent error.
        /// </summary>
        AgentError = 5,

        /// <summary>
        /// Indicates the data was recorded as a heartbeat.
        /// </summary>
        Heartbeat = 6,

        /// <summary>
        /// Values are explicit and run from 0 through 14 with no gaps; Unknown (0) is what an unset
        /// field holds. A new member should take the next free number so existing ones keep their
        /// meaning.
        /// </summary>
        Diversion = 7,

        Failure = 8,

        Error = 9,

        Scheduled = 10,

        TransportStartup = 11,

        TransportShutdown = 12,

        ConnectionHeartbeat = 13,

        LimitPendingMessageBytes = 14
    }
}
