/*
 * Pairs one LocalName with each version URI; the bus service contract binds to the version-2
 * result.
 */
namespace Framework.Interfaces.DataSourceBus
{
	public static class NamespaceInfo
    {
		public const string LocalName = "DataSourceBus";

		public const string NamespaceV1 = VersionInfo.UriVersion1 + LocalName;

		public const string NamespaceV2 = VersionInfo.UriVersion2 + LocalName;
    }
}
