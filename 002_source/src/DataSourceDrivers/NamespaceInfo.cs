/*
 * Forms the namespace shared by the driver service contracts: the version-1 URI plus LocalName.
 */
namespace Framework.Interfaces.DataSourceDrivers
{
	public static class NamespaceInfo
    {
		public const string LocalName = "DataSourceDrivers";

		public const string NamespaceV1 = VersionInfo.UriVersion1 + LocalName;
    }
}
