/*
 * Derives the diagnostic namespace by appending LocalName to the version-1 URI.
 */
namespace Framework.Interfaces.Diagnostic
{
	public static class NamespaceInfo
    {
        public const string LocalName = "Diagnostic";

		public const string NamespaceV1 = VersionInfo.UriVersion1 + LocalName;
    }
}
