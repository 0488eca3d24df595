namespace Framework.Common.Factory
{
    /// <summary>
    /// List of supported target lifetimes.
    /// </summary>
    public enum FactoryTargetLifetime
    {
        /// <summary>
        /// A new instance of the factory target will be created per resolve method call.
        /// </summary>
        Transient,

        /// <summary>
        /// A unique instance of the factory target will be created per unique thread.
        /// </summary>
        Thread,

        /// <summary>
        /// The factory target will be implemented as singleton.
        /// </summary>
        Singleton
    }
}
