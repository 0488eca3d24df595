namespace Framework.Interfaces.Inventory
{
    /// <summary>
    /// HostingTypeName provides the valid options for hosting a service
    /// </summary>
    public static class HostingTypeName
    {
        /// <summary>
        /// Each value equals its constant name, so both compare like enum names.
        /// </summary>
        public const string WebService = "WebService";
        public const string WorkerService = "WorkerService";
    }
}
