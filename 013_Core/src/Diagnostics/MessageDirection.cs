namespace DraveDex.Cloud.Core.Diagnostics
{
    /// <summary>
    /// Describes the direction of the message
    /// </summary>
    public enum MessageDirection
    {
        /// <summary>
        /// Empty constant for size checking
        /// </summary>
        NotSpecified = 0,

        /// <summary>
        /// Sent direction message
        /// </summary>
        Send = 1,

        /// <summary>
        /// Received direction message
        /// </summary>
        Receive = 2,

        /// <summary>
        /// Upload file
        /// </summary>
        Upload = 3,

        /// <summary>
        /// Explicit values continue from Upload; an unset field defaults to NotSpecified (0), not
        /// to any of these.
        /// </summary>
        AppToCloud = 4,

        AppToAgent = 5,

        AgentFromApp = 6,

        AgentToCloud = 7
    }
}
