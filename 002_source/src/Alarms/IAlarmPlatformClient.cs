namespace Framework.Interfaces.Alarms
{
    /// <summary>
    /// Represents a driver platform client interface to be used with the alarm transport services.
    /// </summary>
    public interface IAlarmPlatformClient
    {
        /// <summary>
        /// Connects the specified driver implementing <see cref="IAlarmPlatformClient"/> to the current instance of
        /// <see cref="IAlarmClientRelay"/>.
        /// </summary>
        /// <param name="alarmClientRelay">An instance of a class implementing the <see cref="IAlarmClientRelay"/>
        /// interface.</param>
        void Connect(IAlarmClientRelay alarmClientRelay);
    }
}
