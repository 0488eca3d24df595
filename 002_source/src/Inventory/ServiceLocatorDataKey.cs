namespace Framework.Interfaces.Inventory
{
    /// <summary>
    /// Contains keys to various data points within service registry
    /// </summary>
    public static class ServiceLocatorDataKey
    {
        /// <summary>
        /// Key used to access the service registry
        /// </summary>
        public const string ServiceRegistry = "ServiceRegistry";
    }
}
