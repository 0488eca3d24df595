namespace DraveDex.Cloud.Agent.Pme
{
    // Changing names of these members will break compatibility, as they are located in registry.
    /// <summary>
    /// Contains string values that designation ION registry key locations.
    /// </summary>
    public abstract class RegistryStrings
    {
        /// <summary>
        /// These values are looked up as names in the registry. Changing a string value loses any
        /// setting already stored under the old name, even if the member keeps its name.
        /// </summary>
        public const string Subkey = "Cloud Agent";
        public const string OptIn = "AllowConnection";

        #region importer strings
        public const string ExtractFilePath = "ExtractFilePath";
        public const string DiagnosticFilePath = "DiagnosticFilePath";
        /// <summary>
        /// The member name differs from the stored name "PALMapLocation". Only the string value has
        /// to stay fixed.
        /// </summary>
        public const string PalExtractMapLocation = "PALMapLocation";
        #endregion

        #region Connection
        public const string SiteIdentifier = "SiteIdentifier";
        public const string SiteKey = "SiteKey";
        public const string DspConnectionString = "DspConnectionString";
        public const string RegistrationEndpoint = "RegistrationEndpoint";
        public const string VerboseLogging = "VerboseLogging";
        #endregion

        #region Registration
        public const string RegistrationData = "RegistrationData";
        #endregion

        #region Relay
        public const string ProxyAddress = "ProxyAddress";
        #endregion
    }
}
