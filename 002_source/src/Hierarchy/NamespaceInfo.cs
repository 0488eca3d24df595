namespace Framework.Interfaces.Hierarchy
{
    /// <summary>
    /// Namespace uri and local name that WCF service uses.  Used to avoid magic strings.
    /// </summary>
    public static class NamespaceInfo
    {
        /// <summary>
        /// Namespace for WCF services
        /// </summary>
        public const string NamespaceV1 = "http://platform.example/power/services/2012/01/Hierarchy";

        /// <summary>
        /// Local name for WCF services
        /// </summary>
        public const string LocalName = "Hierarchy";
    }
}
