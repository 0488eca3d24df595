namespace SoftwareAlarms.Core.Model
{
    /// <summary>
    /// Alarm Mode types
    /// </summary>
    [System.Flags]
    public enum SetPointMode
    {
        /// <summary>
        /// Fixed Value.
        /// </summary>
        FixedSetPoint = 0,

        /// <summary>
        /// Relative Range Value.
        /// </summary>
        RelativeSetPoint = 1,

        /// <summary>
        /// Digital Alarm Value.
        /// </summary>
        DigitalSetPoint = 2,

        /// <summary>
        /// Communication Status Alarm Value
        /// </summary>
        CommunicationStatus = 4,
    }
}
