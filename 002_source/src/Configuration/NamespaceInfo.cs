/*
 * Supplies the configuration service contract namespace: the version-1 URI followed by LocalName.
 */
namespace Framework.Interfaces.Configuration
{
    public static class NamespaceInfo
    {
		public const string LocalName = "Configuration";

		public const string NamespaceV1 = VersionInfo.UriVersion1 + LocalName;
    }
}
