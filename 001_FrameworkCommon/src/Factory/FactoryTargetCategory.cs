namespace Framework.Common.Factory
{
    /// <summary>
    /// List of Target Category instance names.
    /// </summary>
    public static class FactoryTargetCategory
    {
        /// <summary>
        /// Target Category specific to the installed production target configuration.
        /// </summary>
        public const string Production = "Production";

        /// <summary>
        /// Target Category specific to the development target configuration, which is used
        /// during unit testing.
        /// </summary>
        public const string Development = "Development";
    }
}
