namespace Framework.Interfaces.Faults
{
	public static class NamespaceInfo
    {
        /// <summary>
        /// Constant fault namespaces string containing the local overall fault namespace name.
        /// </summary>
        public const string LocalName = "Faults";

		/// <summary>
		/// UriVersion1 followed by LocalName. Editing either changes the fault namespace clients
		/// see.
		/// </summary>
		public const string NamespaceV1 = VersionInfo.UriVersion1 + LocalName;
    }
}
