namespace Framework.Interfaces
{
    /// <summary>
    /// Provides version information constants used by the namespaces and asmx
    /// URI's of the power services.  Instead of creating an NamespaceInfo class
    /// for all namespaces used in the power services, we have opted to create
    /// one VersionInfo class which will return the namespace information for all
    /// the namespaces we use.
    /// </summary>
    public static class VersionInfo
    {
        //Note: we should always add breaking changes to the following namespace
		//because namespace versions are not tracked by comm plug-ins.
        /// <summary>
        /// The root version 1 URI.
        /// <br/>
        /// Version 1 services:
        /// - There are no differences in v1 services, v1 was the first version of the power services.
        /// </summary>
        public const string RootUri = "http://power-platform.example/power/services/";

		/// <summary>
		/// The version 1 URI.
		/// </summary>
		public const string UriVersion1 = "http://power-platform.example/power/services/2012/01/";

		/// <summary>
		/// The version 2 URI.
		/// </summary>
		public const string UriVersion2 = "http://power-platform.example/power/services/2013/06/";
    }
}
