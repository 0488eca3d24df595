namespace ValreNex.Messaging
{
    /// <summary>
    /// Defines the methods that a client needs in order to register a queue with a router.
    /// </summary>
    public interface IClientRegister
    {
        /// <summary>
        /// Gets or sets whether the registration should be automatically retried if it fails the
        /// first time.
        /// </summary>
        bool RetryFailedRegistration { get; set; }

        /// <summary>
        /// Gets or sets the minimum interval in minutes between registration attempts, if 
        /// <see cref="RetryFailedRegistration" /> is true.
        /// </summary>
        int RetryIntervalMinutes { get; set; }

        /// <summary>
        /// Gets or sets the minimum number of registration attempts between logging the failure.
        /// </summary>
        int LogFailureCount { get; set; }

        /// <summary>
        /// Gets a value indicating whether this queue has been successfully registered.
        /// </summary>
        bool Registered { get; }

        /// <summary>
        /// Register as a client of the source queue.
        /// </summary>
        void Register();

        /// <summary>
        /// Unregister as a client of the source queue.
        /// </summary>
        void Unregister();
    }
}
