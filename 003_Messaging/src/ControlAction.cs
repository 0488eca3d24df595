namespace ValreNex.Messaging
{
    /// <summary>
    /// Represents the possible values for control messages.
    /// </summary>
    public enum ControlAction
    {
        /// <summary>
        /// No action has been requested.
        /// </summary>
        None = 0,

        /// <summary>
        /// A <see cref="ClientRegistration"/> object has been posted.
        /// </summary>
        Register = 1,

        /// <summary>
        /// A <see cref="ClientRegistration"/> object has been removed.
        /// </summary>
        Unregister = 2,

        /// <summary>
        /// A <see cref="IDataMessageFilter"/> object has been posted.
        /// </summary>
        Filter = 3
    }
}
