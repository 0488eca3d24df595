namespace Framework.Common.DataAccess
{
    /// <summary>
    /// List of the storage destination identifiers.
    /// </summary>
    public static class StorageIdentifier
    {
        /// <summary>
        /// These values are the storage identifier names passed to IStorageConfiguration. Changing
        /// a value changes which configured storage it resolves to.
        /// </summary>
        public const string Configuration = "Configuration";

        public const string Inventory = "Inventory";

        public const string Internationalization = "Internationalization";

        public const string DataSourceBus = "DataSourceBus";

        public const string Metadata = "Metadata";

        public const string Library = "Library";

        /// <summary>
        /// The command timeout in seconds used when none is configured.
        /// </summary>
        public const int DefaultCommandTimeoutSeconds = 300;
    }
}
